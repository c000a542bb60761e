using System;
using System.Configuration;
using System.IO;

namespace DorriRo_SDK
{
    /// <summary>
    /// Server addresses and folders shared by the SDK and the app. The addresses come from the app's
    /// configuration (appSettings ServerURL, WebServerURL, LatestVersionURL); ServerURL and WebServerURL end
    /// with "/".
    /// </summary>
    public class Globals
    {
        private static Globals instance;
        public static Globals Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Globals();
                }
                return instance;
            }
        }

        public string ServerURL { get; set; }
        public string WebServerURL { get; set; }
        public string LatestVersionURL { get; set; }

        /// <summary>
        /// Data shared by every user of the machine: downloaded stories and the shared offline story list.
        /// </summary>
        public string CommonAppDataFolder { get; set; }
        public string MyAppDataFolder { get; set; }

        public Globals()
        {
            ServerURL = ConfigurationManager.AppSettings["ServerURL"];
            WebServerURL = ConfigurationManager.AppSettings["WebServerURL"];
            LatestVersionURL = ConfigurationManager.AppSettings["LatestVersionURL"];
            CommonAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DorriRo Plus");
            MyAppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorriRo Plus");
        }

        public string StoriesFolder
        {
            get { return Path.Combine(CommonAppDataFolder, "Stories"); }
        }

        public string CommonOfflineStoryFile
        {
            get { return Path.Combine(CommonAppDataFolder, "stories.json"); }
        }

        public string MyOfflineStoryFile
        {
            get { return Path.Combine(MyAppDataFolder, "stories.json"); }
        }
    }
}
