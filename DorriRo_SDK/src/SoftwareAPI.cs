/*
 * Asks the latest-version endpoint for the newest release, optionally for one sku, and returns its
 * version, upgrade URL and checksum.
 */
using System;
using DorriRo_SDK.Models;
using System.Net;
using Newtonsoft.Json.Linq;

namespace DorriRo_SDK
{
    public class SoftwareAPI : WebAPI
    {
        /// <summary>
        /// Built with an empty username and password. The version request passes an empty token to
        /// NetworkUtils instead.
        /// </summary>
        public SoftwareAPI()
            : base("", "")
        {
        }

        /// <summary>
        /// An empty sku omits the query string. A null reader becomes a WebException, and a reply
        /// that is not JSON becomes a no-connection message. Any of the three keys missing throws
        /// when read.
        /// </summary>
        public Software GetLatestVersion(string sku)
        {
            string url = Globals.Instance.LatestVersionURL;
            if (sku != "")
            {
                url += "?sku=" + sku;
            }
            var reader = NetworkUtils.ReadPage(url, 10, "");
            if (reader == null)
            {
                throw new WebException("Cannot connect to server.");
            }
            string content;
            using (reader)
            {
                content = reader.ReadToEnd();
            }

            JObject json;
            try
            {
                json = JObject.Parse(content);
            }
            catch (Exception)
            {
                throw new Exception("No Internet. Please check your internet connection.");
            }

            return new Software()
            {
                version = json["version"].ToString(),
                chksum = json["chksum"].ToString(),
                url = json["upgrade_url"].ToString(),
            };
        }
    }
}
