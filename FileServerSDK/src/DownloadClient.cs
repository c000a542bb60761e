using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using FileServerSDK.Models;

namespace FileServerSDK {
    /// <summary>
    /// Fetches server files to their LocalPath, skipping the ones already up to date.
    /// </summary>
    public class DownloadClient {
        string authorizationToken = "";
        public DownloadClient(string token) {
            this.authorizationToken = token;
        }

        /// <summary>
        /// The files missing locally, or created on the server after the local copy was written.
        /// </summary>
        public List<RemoteFile> GetFilesToDownload(List<RemoteFile> files) {
            return files.Where(f => !File.Exists(f.LocalPath) || File.GetLastWriteTimeUtc(f.LocalPath) < f.CreatedTime).ToList();
        }

        /// <summary>
        /// Downloads in order, stopping when the worker is cancelled; a failed download throws.
        /// </summary>
        public void DownloadFiles(List<RemoteFile> files, BackgroundWorker worker, bool reportProgress) {
            for (int i = 0; i < files.Count; i++) {
                if (worker != null && worker.CancellationPending) {
                    return;
                }
                var file = files[i];
                Directory.CreateDirectory(Path.GetDirectoryName(file.LocalPath));
                using (var client = new WebClient()) {
                    if (authorizationToken != "") {
                        client.Headers.Add("Authorization", "Token " + authorizationToken);
                    }
                    client.DownloadFile(file.Url, file.LocalPath);
                }
                if (reportProgress && worker != null) {
                    worker.ReportProgress((i + 1) * 100 / files.Count, "Downloading, please wait...");
                }
            }
        }
    }
}
