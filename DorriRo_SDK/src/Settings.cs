using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DorriRo_SDK
{
    /// <summary>
    /// The user's settings, kept as "Name=value" lines in settings.txt in the user's app data folder.
    /// </summary>
    public class Settings
    {
        private static Settings instance;
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }
                return instance;
            }
        }

        /// <summary>
        /// Where projects are kept.
        /// </summary>
        public string SavePath { get; set; }
        public string VideoDevice { get; set; }
        public string AudioDevice { get; set; }
        public bool UseVMR9 { get; set; }
        /// <summary>
        /// Shows the setup form on the login page until the user turns it off.
        /// </summary>
        public bool AutoShowSetup { get; set; }
        public bool IsSchoolVersion { get; set; }

        public Settings()
        {
            SavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorriRo Plus Projects");
            VideoDevice = "";
            AudioDevice = "";
            AutoShowSetup = true;
        }

        private string FilePath
        {
            get { return Path.Combine(Globals.Instance.MyAppDataFolder, "settings.txt"); }
        }

        /// <summary>
        /// A missing file keeps the defaults; unknown names are ignored.
        /// </summary>
        public void Load()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }
            foreach (var line in File.ReadAllLines(FilePath))
            {
                int i = line.IndexOf('=');
                var property = i > 0 ? GetType().GetProperty(line.Substring(0, i)) : null;
                if (property != null && property.CanWrite)
                {
                    property.SetValue(this, Convert.ChangeType(line.Substring(i + 1), property.PropertyType, CultureInfo.InvariantCulture));
                }
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Globals.Instance.MyAppDataFolder);
            File.WriteAllLines(FilePath, GetType().GetProperties().Where(p => p.CanWrite).Select(p => p.Name + "=" + p.GetValue(this)));
        }
    }
}
