/*
 * Tests project synchronisation and the speak project loader. One ProjectSync uploads a local
 * folder to a RemoteProject's file server folder. Another, on a different local folder, downloads
 * it and turns .mp4 scenes into .wmv, optionally limited to named files. Each test uses its own
 * local folders and FolderID, so tests sharing the class's server do not see each other's files.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using NewsMaker2.Models;
using NewsMaker2.Utils;
using Xunit;

namespace DorriRo.Tests
{
    [Collection("App")]
    public class ProjectTests : IClassFixture<TestServer>
    {
        readonly TestServer server;
        /// <summary>
        /// Shared reporting worker without cancellation, used wherever a run should finish.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };

        public ProjectTests(TestServer server)
        {
            this.server = server;
            // Only fills an empty token, so a token another test in the collection has set is
            // kept.
            if (Account.Instance.Token == "")
                Account.Instance.Token = "t0k3n";
        }

        string Folder(string name)
        {
            return Directory.CreateDirectory(server.DataDir + "-" + name).FullName;
        }

        // A scene recorded here lands in another member's folder, its .mp4 transcoded to the .wmv the engine plays.
        [Fact]
        public void ProjectUploadsThenDownloadsAndTranscodesIntoAnotherFolder()
        {
            var rp = new RemoteProject { FileServer = server.Url, FolderID = "trip" };
            string mine = Folder("mine"), theirs = Folder("theirs");
            File.Copy(Media.Clip("scene.mp4", 1, 160, 120), Path.Combine(mine, "scene1.mp4"));
            File.WriteAllText(Path.Combine(mine, "scene1.xml"), "<faces />");
            new ProjectSync(rp, mine).UploadProject(worker);

            // cancelled once the .mp4 is down, before its transcode; the next download transcodes it
            var cancelling = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            // Cancels at the first progress report. The test expects that report after the .mp4 is
            // down and before the transcode, so no .wmv exists yet.
            cancelling.ProgressChanged += delegate { cancelling.CancelAsync(); };
            new ProjectSync(rp, theirs).DownloadAndTranscode(cancelling, "scene1.mp4");
            Assert.False(File.Exists(Path.Combine(theirs, "scene1.wmv")));
            // Without file names the whole folder is synced, including the .xml checked below.
            new ProjectSync(rp, theirs).DownloadAndTranscode(worker);
            Assert.Equal("<faces />", File.ReadAllText(Path.Combine(theirs, "scene1.xml")));
            var video = new FFMPEG(Path.Combine(theirs, "scene1.wmv"));
            video.GetFileInfo();
            Assert.InRange(video.Duration, 0.9, 1.2);
        }

        // Updating one scene takes its files only; what came down or did not change is not sent up again.
        [Fact]
        public void SceneUpdateTakesItsFilesAndUploadSendsOnlyChanges()
        {
            var rp = new RemoteProject { FileServer = server.Url, FolderID = "changes" };
            string mine = Folder("a"), theirs = Folder("b");
            File.WriteAllText(Path.Combine(mine, "scene1.xml"), "1");
            File.WriteAllText(Path.Combine(mine, "scene2.xml"), "2");
            new ProjectSync(rp, mine).UploadProject(worker);
            // Three scene1 names are requested, but only the .xml exists remotely, so it is the
            // only file that lands.
            new ProjectSync(rp, theirs).DownloadAndTranscode(worker, "scene1.wmv", "scene1.mp4", "scene1.xml");
            Assert.Equal(new[] { "scene1.xml" }, Directory.GetFiles(theirs).Select(Path.GetFileName));

            File.WriteAllText(Path.Combine(theirs, "scene3.xml"), "3");
            // The second folder holds scene1.xml, which it received, and scene3.xml, which is new.
            // Only scene3.xml should go up.
            new ProjectSync(rp, theirs).UploadProject(worker);
            new ProjectSync(rp, mine).UploadProject(worker);
            // Counts the server's .json records under files that mention this folder: two from the
            // first upload plus scene3 makes three.
            Assert.Equal(3, Directory.GetFiles(Path.Combine(server.DataDir, "files"), "*.json").Count(f => File.ReadAllText(f).Contains("\"changes\"")));
        }

        [Fact]
        public void SpeakProjectXmlLoadsIntoSegments()
        {
            string file = Path.Combine(Folder("speak"), "project.xml");
            File.WriteAllText(file, "<project><segment name='intro' type='video' duration='3' />"
                + "<segment name='q1' type='webcam' audio='../Resources/Q1.mp3' /><segment name='end' /></project>");
            // Segment types must be initialised before Load so that type codes map to a
            // SegmentType. A segment with no type attribute gets none.
            SegmentTypes.Instance.Init();
            var project = new NewsMaker2.Models.Project();
            project.Load(file);
            // SavePath is set after Load, and OutputFile still follows it: the segment name plus
            // .wmv under SavePath.
            project.SavePath = Folder("saved");

            Assert.Equal(Path.GetDirectoryName(file), project.FolderPath);
            Assert.Equal(new[] { "video", "webcam", null }, project.Segments.Select(s => s.SegmentType?.Code));
            // The audio path is kept exactly as written in the XML.
            Assert.Equal("../Resources/Q1.mp3", project.Segments[1].SpeakAudioFile);
            Assert.Equal(Path.Combine(project.SavePath, "q1.wmv"), project.Segments[1].OutputFile);
        }
    }
}
