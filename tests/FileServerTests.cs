/*
 * Tests the file server SDK against one in-process server shared by the class. UploadClient covers
 * blocking single and multi-file uploads driven by a BackgroundWorker. FileAPI covers event-driven
 * uploads on its own worker thread, with cancel, resume and delete. FolderAPI and DownloadClient
 * list and sync a folder. Client files live in a sibling folder of the server's data directory,
 * and Follow turns FileAPI events into a log that tests compare as an exact sequence.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using FileServerSDK;
using FileServerSDK.Models;
using Xunit;

namespace DorriRo.Tests
{
    public class FileServerTests : IClassFixture<TestServer>
    {
        /// <summary>
        /// Every upload uses this fixed token. The no-token case below expects the server's
        /// authentication error instead.
        /// </summary>
        const string Token = "t0k3n";
        readonly TestServer server;
        readonly string dir;

        public FileServerTests(TestServer server)
        {
            this.server = server;
            // The client folder is DataDir plus -client: next to the server's data folder, not
            // inside it.
            dir = Directory.CreateDirectory(server.DataDir + "-client").FullName;
        }

        string Data(string name, int size)
        {
            var bytes = new byte[size];
            // Seeding Random with the size makes the bytes repeatable, so files of equal size get
            // equal content.
            new Random(size).NextBytes(bytes);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static List<string> Follow(FileAPI api)
        {
            var log = new List<string>();
            // Events may fire on the worker thread, so adds are locked. An entry carries the error
            // when there is one, otherwise the progress to two decimals, for example progress
            // 0.35.
            EventHandler<UploadEventArgs> On(string name) => (s, e) => { lock (log) log.Add(name + " " + (e.Error ?? e.Progress.ToString("0.00"))); };
            api.UploadInitalizing += On("init");
            api.UploadStarted += On("started");
            api.UploadProgressUpdated += On("progress");
            api.UploadCompleted += On("completed");
            api.UploadCanceled += On("canceled");
            api.UploadResuming += On("resuming");
            api.UploadErrorOccured += On("error");
            return log;
        }

        static void Upload(FileAPI api, string file)
        {
            api.UploadAsync(file, null, "");
            // IsBusy turns false before the outcome event: wait for the thread itself
            Thread worker = api.WorkerThread;
            // A null WorkerThread leaves nothing to wait on.
            if (worker != null)
                worker.Join();
        }

        [Fact]
        public void UploadFileReportsProgressAndLinkGivesSameBytes()
        {
            string file = Data("one.bin", 1200000);
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            var progress = new List<int>();
            worker.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            string url = null;
            Assert.True(new UploadClient(server.Url, Token).UploadFile(file, null, "", worker, ref url));
            // 1,200,000 bytes must produce exactly three reports, ending at 100. The download must
            // then return the same bytes through the returned link.
            Assert.Equal(new[] { 43, 87, 100 }, progress);
            Assert.Equal(File.ReadAllBytes(file), new WebClient().DownloadData(url));
        }

        [Fact]
        public void UploadFilesLandInOneFolderAndAreListed()
        {
            var files = new List<string> { Data("a.bin", 600000), Data("b.bin", 10) };
            // The time set here must come back as the listed CreatedTime, so the upload must carry
            // each file's last write time.
            File.SetLastWriteTimeUtc(files[1], new DateTime(2020, 1, 2, 3, 4, 5));
            // Remote names are given in the same order as the files and may include subfolders.
            // Both files land in folder f2.
            Assert.True(new UploadClient(server.Url, Token).UploadFiles(files, "f2", new List<string> { "a.bin", "sub/b.bin" }, null));
            var listed = new FolderAPI(server.Url, Token).GetListOfFiles("f2").ToDictionary(f => f.Name, f => f.CreatedTime);
            Assert.Equal(new[] { "a.bin", "sub/b.bin" }, listed.Keys.OrderBy(k => k));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), listed["sub/b.bin"]);
        }

        // sizes together beyond int range; the worker's cancel stops the upload at once (the files are sparse)
        [Fact]
        public void UploadFilesTakesSizesBeyondIntRange()
        {
            // Two sparse files of 1536 MiB each: 3,221,225,472 bytes together, above int's maximum
            // of 2,147,483,647.
            var files = new List<string> { Path.Combine(dir, "big1.bin"), Path.Combine(dir, "big2.bin") };
            foreach (string file in files)
                using (var stream = File.Create(file))
                    stream.SetLength(1536L << 20);
            var worker = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            var progress = new List<int>();
            worker.ProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
            // Cancellation is requested before the upload begins, so UploadFiles must return
            // false. Any progress it reports must still stay within 0 to 100 despite the large
            // total.
            worker.CancelAsync();
            try
            {
                Assert.False(new UploadClient(server.Url, Token).UploadFiles(files, "f6", new List<string> { "big1.bin", "big2.bin" }, worker));
            }
            finally
            {
                // The files are deleted in finally, so the 3 GiB of sparse files never outlive a
                // failing assertion.
                files.ForEach(File.Delete);
            }
            lock (progress)
                Assert.All(progress, p => Assert.InRange(p, 0, 100));
        }

        [Fact]
        public void CompletedHandlerStartsTheNextUpload()
        {
            string first = Data("g.bin", 600000), second = Data("h.bin", 300);
            var api = new FileAPI(server.Url, Token);
            var links = new List<string>();
            bool restarted = false;
            var completed = new SemaphoreSlim(0);
            // The completion handler starts the second upload from inside the event, so
            // UploadAsync must accept a new upload at that point. Each link is read from
            // ClientFileInfo, which the next upload replaces.
            api.UploadCompleted += (s, e) =>
            {
                links.Add(api.ClientFileInfo.Link);
                if (links.Count == 1)
                    restarted = api.UploadAsync(second, null, "");
                completed.Release();
            };
            api.UploadAsync(first, null, "");
            // Waits once per completion, up to 10 seconds each.
            Assert.True(completed.Wait(10000));
            Assert.True(completed.Wait(10000));
            Assert.True(restarted);
            Assert.Equal(File.ReadAllBytes(first), new WebClient().DownloadData(links[0]));
            Assert.Equal(File.ReadAllBytes(second), new WebClient().DownloadData(links[1]));
        }

        [Fact]
        public void FileApiResumesFromServerOffsetAfterCancelAndReportsServerError()
        {
            string file = Data("c.bin", 1500000);
            var api = new FileAPI(server.Url, Token);
            var log = Follow(api);
            // Follow's handler runs first, so at the first progress report the log holds init,
            // started and progress (three entries) and Cancel is called. Later reports find more
            // than three entries and leave the upload running.
            api.UploadProgressUpdated += (s, e) => { if (log.Count < 4) api.Cancel(); };
            Upload(api, file);
            // Zeroing the local offset shows that resume takes its offset from the server: started
            // then reports 0.35, where the cancel left off.
            api.ClientFileInfo.Offset = 0;
            // A null file resumes the upload held in ClientFileInfo.
            Upload(api, null);
            Assert.Equal(new[] { "init 0.00", "started 0.00", "progress 0.35", "canceled 0.35",
                "resuming 0.00", "started 0.35", "progress 0.70", "progress 1.00", "completed 1.00" }, log);
            Assert.Equal(File.ReadAllBytes(file), new WebClient().DownloadData(api.ClientFileInfo.Link));

            // With an empty token the server refuses at once, so the log shows only init and then
            // the error.
            var noToken = new FileAPI(server.Url, "");
            log = Follow(noToken);
            Upload(noToken, file);
            Assert.Equal(new[] { "init 0.00", "error Authentication credentials were not provided." }, log);
        }

        [Fact]
        public void DeleteFileRemovesTheUpload()
        {
            var api = new FileAPI(server.Url, Token);
            var log = Follow(api);
            Upload(api, Data("d.bin", 100));
            // The first DeleteFile returns true. The link then answers with an HTTP error, and a
            // second delete of the same Guid returns false.
            Assert.True(api.DeleteFile(api.ClientFileInfo.Guid));
            Assert.Throws<WebException>(() => new WebClient().DownloadData(api.ClientFileInfo.Link));
            Assert.False(api.DeleteFile(api.ClientFileInfo.Guid));
            // resuming the deleted file brings the server's error
            Upload(api, null);
            Assert.Equal("error No such file", log.Last());
        }

        [Fact]
        public void DownloadClientFetchesOnlyNewOrChangedFiles()
        {
            var files = new List<string> { Data("e.bin", 700000), Data("f.bin", 20) };
            var up = new UploadClient(server.Url, Token);
            // Remote names nest under 12/book and 12/words. Remote maps each one to a local path
            // under dir/stories.
            up.UploadFiles(files, "f5", new List<string> { "12/book/0.jpg", "12/words/a.mp3" }, null);
            List<RemoteFile> Remote()
            {
                var list = new FolderAPI(server.Url, Token).GetListOfFiles("f5");
                list.ForEach(f => f.LocalPath = Path.Combine(dir, "stories", f.FileName));
                return list;
            }
            var cli = new DownloadClient(Token);
            cli.DownloadFiles(cli.GetFilesToDownload(Remote()), null, true);
            Assert.Equal(File.ReadAllBytes(files[0]), File.ReadAllBytes(Path.Combine(dir, "stories/12/book/0.jpg")));
            // A second pass right after the download finds nothing to fetch, so downloaded files
            // must count as up to date.
            Assert.Empty(cli.GetFilesToDownload(Remote()));

            File.WriteAllText(files[1], "changed");
            // The rewritten file gets a later time and is uploaded again under the same name. Only
            // that file must then be listed as changed.
            File.SetLastWriteTimeUtc(files[1], DateTime.UtcNow.AddMinutes(1));
            up.UploadFiles(files.GetRange(1, 1), "f5", new List<string> { "12/words/a.mp3" }, null);
            var changed = cli.GetFilesToDownload(Remote());
            Assert.Equal(new[] { "12/words/a.mp3" }, changed.Select(f => f.FileName));
            cli.DownloadFiles(changed, null, true);
            Assert.Equal("changed", File.ReadAllText(Path.Combine(dir, "stories/12/words/a.mp3")));
        }
    }
}
