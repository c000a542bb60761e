using System.IO;

namespace FileServerSDK.Models
{
    /// <summary>
    /// One upload session: the local file, its remote name, and the server's Guid, offset and link.
    /// </summary>
    public class UploadInfo
    {
        public string ContentPath { get; set; }
        public string RemoteFileName { get; set; }
        public string ContentType { get; set; }
        public long ContentLength { get; set; }
        public long Offset { get; set; }
        public string Guid { get; set; }
        public string Link { get; set; }

        public UploadInfo(string contentPath, string remoteFileName)
        {
            ContentPath = contentPath;
            RemoteFileName = remoteFileName;
            ContentType = "application/octet-stream";
            ContentLength = new FileInfo(contentPath).Length;
        }
    }
}
