using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace FileServerSDK.Models
{
    /// <summary>
    /// A file as a folder listing names it: its name and the time it was created on the server (UTC).
    /// </summary>
    public class RemoteFileInfo
    {
        public string Name { get; set; }
        public DateTime CreatedTime { get; set; }
    }

    /// <summary>
    /// A server file to download: FileName is its "/" path, Url where it is fetched, LocalPath where it goes.
    /// </summary>
    public class RemoteFile : RemoteFileInfo
    {
        public string FileName { get { return Name; } set { Name = value; } }
        public string Url { get; set; }
        public string LocalPath { get; set; }

        /// <summary>
        /// Reads {"name": path, "created_time": "yyyy-MM-dd HH:mm:ss" (UTC)}; the file is at baseUrl + path.
        /// </summary>
        public static RemoteFile FromJson(JToken j, string baseUrl)
        {
            var file = new RemoteFile();
            file.FileName = j["name"].ToString();
            file.CreatedTime = DateTime.ParseExact(j["created_time"].ToString(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
            file.Url = baseUrl + file.FileName;
            return file;
        }
    }
}
