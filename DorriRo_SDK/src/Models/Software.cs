/*
 * Carries a release's version, download URL and checksum, as SoftwareAPI fills them.
 */
namespace DorriRo_SDK.Models
{
    public class Software
    {
        public string version = "";
        public string url = "";
        public string chksum = "";
    }
}
