using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using FileServerSDK;
using FileServerSDK.Models;
using NewsMaker2.Utils;
using DorriRo_SDK.Models;

namespace DorriRo_SDK
{
    /// <summary>
    /// Keeps a project's local folder and its folder on the file server in step. Files are matched by
    /// name; a file's server time is the time it was last written here when it was uploaded, and a
    /// downloaded file is given its server time.
    /// </summary>
    public class ProjectSync
    {
        private RemoteProject remoteProject;
        private string localPath;

        public ProjectSync(RemoteProject remoteProject, string localPath)
        {
            this.remoteProject = remoteProject;
            this.localPath = localPath;
        }

        private string Token
        {
            get { return Account.Instance.Token; }
        }

        /// <summary>
        /// Uploads the local files that the server lacks or holds an older version of.
        /// </summary>
        public void UploadProject(BackgroundWorker worker)
        {
            var remoteTimes = new FolderAPI(remoteProject.FileServer, Token).GetListOfFiles(remoteProject.FolderID)
                .ToDictionary(file => file.Name, file => file.CreatedTime);
            var names = Directory.GetFiles(localPath).Select(Path.GetFileName)
                .Where(name => !remoteTimes.ContainsKey(name) || (File.GetLastWriteTimeUtc(Path.Combine(localPath, name)) - remoteTimes[name]).TotalSeconds >= 1)
                .ToList();

            var client = new UploadClient(remoteProject.FileServer, Token);
            if (!client.UploadFiles(names.Select(name => Path.Combine(localPath, name)).ToList(), remoteProject.FolderID, names, worker) && client.Error != null)
                throw client.Error;
        }

        /// <summary>
        /// Downloads the server's files that are new or newer than the local ones (only those named in
        /// fileNames, when given), then transcodes each of those .mp4 here without its .wmv into the .wmv
        /// the engine plays, unless the server holds that .wmv itself.
        /// </summary>
        public void DownloadAndTranscode(BackgroundWorker worker, params string[] fileNames)
        {
            List<RemoteFile> files = new FolderAPI(remoteProject.FileServer, Token).GetListOfFiles(remoteProject.FolderID);
            if (fileNames != null && fileNames.Length > 0)
                files = files.Where(file => fileNames.Contains(file.FileName)).ToList();
            foreach (RemoteFile file in files)
                file.LocalPath = Path.Combine(localPath, file.FileName);

            var client = new DownloadClient(Token);
            List<RemoteFile> downloads = client.GetFilesToDownload(files);
            client.DownloadFiles(downloads, worker, true);
            // What came down, all of it or what came before a cancel, takes its server time.
            foreach (RemoteFile file in downloads.Except(client.GetFilesToDownload(downloads)))
                File.SetLastWriteTimeUtc(file.LocalPath, file.CreatedTime);
            if (worker != null && worker.CancellationPending)
                return;

            // Also an .mp4 that an earlier cancel or failed transcode left without its .wmv.
            foreach (RemoteFile file in files.Where(file => File.Exists(file.LocalPath)))
            {
                string video = Path.ChangeExtension(file.LocalPath, ".wmv");
                if (Path.GetExtension(file.LocalPath).ToLower() != ".mp4" || File.Exists(video) || files.Any(f => f.LocalPath == video))
                    continue;
                var ffmpeg = new FFMPEG(file.LocalPath);
                ffmpeg.GetFileInfo();
                if (!ffmpeg.Transcode(video, 1000, 0, 0, 0))
                {
                    File.Delete(video);
                    throw new Exception("Could not transcode " + file.FileName);
                }
            }
        }
    }
}
