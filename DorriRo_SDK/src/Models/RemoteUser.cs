namespace DorriRo_SDK.Models
{
    /// <summary>
    /// A member of one of the user's classes.
    /// </summary>
    public class RemoteUser
    {
        public string Username { get; set; }
        public string Fullname { get; set; }
        public string PhotoURL { get; set; }
        public int ClassID { get; set; }
        public string ClassName { get; set; }
        public AutoDownloadImage AutoImage { get; set; }
    }
}
