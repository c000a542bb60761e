/*
 * Runs FileAPI's asynchronous uploads as blocking calls, reporting progress and watching for
 * cancellation through a BackgroundWorker. Event handlers on the FileAPI set local flags, and the
 * calling thread polls those flags every millisecond until the upload completes, fails or is
 * cancelled. Failures are recorded in Error rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.ComponentModel;

namespace FileServerSDK {
    public class UploadClient {

        /// <summary>
        /// Set only by the upload error handlers and never cleared, so it keeps the most recent
        /// failure across calls.
        /// </summary>
        Exception error = null;
        public Exception Error {
            get {
                return error;
            }
        }
        string fileServerUrl;

        string authorizationToken = "";
		public UploadClient(string fileServerUrl, string token) {
            this.fileServerUrl = fileServerUrl;
            this.authorizationToken = token;
        }

        /// <summary>
        /// Returns true only when UploadCompleted fired, and writes url only then. Here worker is
        /// used without a null check, so it must not be null.
        /// </summary>
        public bool UploadFile(string file, string remoteFolder, string remoteFileName, System.ComponentModel.BackgroundWorker worker, ref string url) {
            FileAPI uploadAPI = new FileAPI(fileServerUrl, authorizationToken);
            uploadAPI.UploadProgressUpdated += delegate(object obj, UploadEventArgs args)
            {
                // The fractional progress is scaled by 100, so 0.42 is reported as 42 percent.
                worker.ReportProgress((int)(args.Progress * 100), "Uploading, please wait...");
            };
            bool uploading = true;
            bool success = false;
            uploadAPI.UploadCompleted += delegate(object obj, UploadEventArgs args)
            {
                uploading = false;
                success = true;
            };
            uploadAPI.UploadErrorOccured += delegate(object obj, UploadEventArgs args)
            {
                uploading = false;
                this.error = new Exception(args.Error);
            };

            uploadAPI.UploadAsync(file, remoteFolder, remoteFileName);
            // Loops until a completion or error handler clears uploading. After Cancel the loop
            // exits at once, so success stays false unless completion had already fired.
            while (uploading) {
                Thread.Sleep(1);
                if (worker.CancellationPending) {
                    uploadAPI.Cancel();
                    break;
                }
            }
            
            if (success) {
                url = uploadAPI.ClientFileInfo.Link;
            }
            return success;
        }

        /// <summary>
        /// Files and remoteFileNames are paired by index, and worker may be null. An empty list
        /// returns true without contacting the server.
        /// </summary>
        public bool UploadFiles(List<string> files, string remoteFolder, List<string> remoteFileNames, System.ComponentModel.BackgroundWorker worker) {
            if (worker != null) {
                worker.ReportProgress(0, "Saving files...");
            }

            if (files.Count == 0) {
                return true;
            }
            // Sizes are read from disk before any upload starts, so combined progress can be
            // weighted by bytes.
            List<long> fileSizes = new List<long>();
            foreach (var file in files) {
                var fileInfo = new System.IO.FileInfo(file);
                fileSizes.Add(fileInfo.Length);
            }
            long totalSize = fileSizes.Sum();
            System.Diagnostics.Trace.WriteLine("Total Uploads: " + totalSize);
            {
                // One FileAPI and its handlers serve every file, and the handlers read the
                // captured uploaded and currentFileSize as the loop changes them.
                FileAPI uploadAPI = new FileAPI(fileServerUrl, authorizationToken);
                long uploaded = 0;
                long currentFileSize = 0;
                uploadAPI.UploadProgressUpdated += delegate(object obj, UploadEventArgs args)
                {
                    if (worker != null && totalSize > 0) {
                        // With files of 100 and 200 bytes, while the second is half done: (100 +
                        // 200 * 0.5) * 100 / 300 = 66 percent.
                        worker.ReportProgress((int)((uploaded + currentFileSize * args.Progress) * 100 / totalSize));
                    }
                };
                bool uploading = true;
                bool fileSuccess = false;
                uploadAPI.UploadCompleted += delegate(object obj, UploadEventArgs args)
                {
                    fileSuccess = true;
                    uploading = false;
                };
                uploadAPI.UploadErrorOccured += delegate(object obj, UploadEventArgs args)
                {
                    uploading = false;
                    this.error = new Exception(args.Error);
                };

                for (int i = 0; i < files.Count; i++)
                {
                    string file = files[i]; 
                    currentFileSize = fileSizes[i];
                    string remoteFileName = remoteFileNames[i];
                    // Both flags are reset for each file because the shared handlers leave them
                    // set from the previous one.
                    uploading = true;
                    fileSuccess = false;

                    uploadAPI.UploadAsync(file, remoteFolder, remoteFileName);
                    while (uploading) {
                        Thread.Sleep(1);
                        if (worker != null) {
                            if (worker.CancellationPending) {
                                uploadAPI.Cancel();
                                break;
                            }
                        }
                    }
                    // This is counted even when the file failed or was cancelled, just before the
                    // loop stops.
                    uploaded += currentFileSize;
                    if (worker != null && totalSize > 0)
                    {
                        worker.ReportProgress((int)(uploaded * 100 / totalSize));
                    }
                    if (!fileSuccess) {
                        break;
                    }
                }

                // The loop stops at the first file that did not complete, so this is true only if
                // every file completed.
                return fileSuccess;
            }
        }
    }
}
