/*
 * Runs the web API SDK end to end against an in-process server seeded from the sample data folder.
 * WebApiServer copies that data into the server's fresh data directory, points Globals at it and
 * logs in once. xUnit shares that one fixture across the class, so each test sees the changes
 * other tests made to the copied tables. Results are read back either through the SDK or straight
 * from the JSON table files with Table. The class runs in the App collection because it sets
 * Globals and the Account singleton.
 */
using System;
using System.IO;
using System.Linq;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorriRo.Tests
{
    // The server stand-in with its sample data (stubs/Server/sample), and the SDK pointed at it.
    public class WebApiServer : TestServer
    {
        /// <summary>
        /// Login token of the sample user, taken once in the constructor and reused by every test.
        /// </summary>
        public readonly string Token;

        public WebApiServer()
        {
            // The sample folder is found four levels above the test binaries' directory, so the
            // build output layout must keep that depth.
            string sample = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/Server/sample"));
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the sample folder, so subfolders are
                // recreated under DataDir.
                string copy = DataDir + file.Substring(sample.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Globals.Instance.ServerURL = Url;
            Token = new AccountAPI("ann", "ann123").Login();
        }

        /// <summary>
        /// Reads a table as the server stores it, as name plus .json in DataDir, so tests can check
        /// writes the SDK has no getter for.
        /// </summary>
        public JArray Table(string name)
        {
            return JArray.Parse(File.ReadAllText(Path.Combine(DataDir, name + ".json")));
        }
    }

    [Collection("App")]
    public class DorriRoSDKTests : IClassFixture<WebApiServer>
    {
        readonly WebApiServer server;

        public DorriRoSDKTests(WebApiServer server)
        {
            this.server = server;
        }

        [Fact]
        public void SignInLoadsTheProfileAndAWrongPasswordIsRefused()
        {
            // Login on the Account singleton fills the token, full name, class names and file
            // server address. The file server is expected to be this same server.
            Account.Instance.Login("ann", "ann123");
            Assert.Equal(server.Token, Account.Instance.Token);
            Assert.Equal("Ann Lee", Account.Instance.FullName);
            Assert.Equal(new[] { "Class 2A" }, Account.Instance.ClassNames);
            Assert.Equal(server.Url, Account.Instance.FileServerURL);
            // A wrong password makes Login throw a plain Exception that carries the server's
            // message.
            var refused = Assert.Throws<Exception>(() => new AccountAPI("ann", "wrong").Login());
            Assert.Equal("Wrong user name or password.", refused.Message);
        }

        [Fact]
        public void StoryFilesAreListedWithTheirLinks()
        {
            var files = new StoryAPI(server.Token).GetStoryFiles(1);
            Assert.Contains(files, f => f.FileName == "fox.xml" && f.Url == server.Url + "media/stories/fox.xml");
            Assert.Contains(files, f => f.FileName == "fox/games/EN.txt");
        }

        [Fact]
        public void VideoLikeIsCountedAndOnlyItsOwnerDeletesIt()
        {
            var api = new VideoAPI(server.Token);
            // The sample data starts this video at one like, so one like from this user makes two.
            Assert.Equal(1, api.GetVideo(1).LikeCount);
            api.LikeVideo(1);
            var video = api.GetVideo(1);
            Assert.True(video.Liked);
            Assert.Equal(2, video.LikeCount);
            Assert.False(video.Deletable);
            // The current user does not own the video, so Deletable is false and DeleteVideo
            // throws.
            Assert.Throws<Exception>(() => api.DeleteVideo(1));

            // The owner logs in separately and deletes the video. Fetching the video afterwards
            // throws.
            var owner = new VideoAPI(new AccountAPI("tom", "tom123").Login());
            owner.DeleteVideo(1);
            Assert.Throws<Exception>(() => owner.GetVideo(1));
        }

        [Fact]
        public void ProjectsAreCreatedListedOpenedPublishedAndRemoved()
        {
            var api = new ProjectAPI(server.Token);
            // Single fails unless the sample data holds exactly one invitation.
            var invited = api.GetInvitedProjects().Single();
            Assert.Equal("Class fox play", invited.Name);
            api.OpenProject(invited);
            // Opening the invited project accepts it: the project leaves the invitation list and
            // joins the user's projects.
            Assert.Empty(api.GetInvitedProjects());
            Assert.Contains(api.GetProjects(), p => p.ProjectID == invited.ProjectID);
            var created = api.CreateProject("fox.xml", "New play");
            Assert.Equal("Ann Lee", created.OwnerFullName);
            var listed = api.GetProjects().Single(p => p.ProjectID == created.ProjectID);
            Assert.Equal("New play", listed.Name);
            Assert.Equal("fox.xml", api.GetProject(created.ProjectID).StoryFile);

            api.PublishProject(created);
            // Publishing is checked in the server's videos table, as a row whose project_id is the
            // new project's ID.
            Assert.Contains(server.Table("videos"), v => (long)v["project_id"] == created.ProjectID);

            // Removal is checked through GetProjects, which must no longer list the project.
            api.RemoveProject(created);
            Assert.DoesNotContain(api.GetProjects(), p => p.ProjectID == created.ProjectID);
        }

        [Fact]
        public void CastingNamesAClassmateAndAnActor()
        {
            var api = new ProjectAPI(server.Token);
            // Wraps remote project 1 so that SetCasting can send the castings added below.
            var project = new Project(null, server.DataDir) { RemoteProject = api.GetProject(1) };
            project.Castings.Add(new Casting { Character = new Character { Name = "Fox" }, RemoteUserName = "kim" });
            project.Castings.Add(new Casting { Character = new Character { Name = "Crow" }, ActorName = "Grandpa" });
            api.SetCasting(project);

            var cast = api.GetProject(1);
            // Casting by user name stores both that user name and the user's full name as actor
            // name. Casting by actor name alone leaves the user name as an empty string.
            Assert.Equal("kim", cast.RemoteUserNames["Fox"]);
            Assert.Equal("Kim Park", cast.ActorNames["Fox"]);
            Assert.Equal("Grandpa", cast.ActorNames["Crow"]);
            Assert.Equal("", cast.RemoteUserNames["Crow"]);
        }

        [Fact]
        public void ActivityIsLoggedForTheUser()
        {
            new ActivityAPI(server.Token, "3.0").Log("quiz", 1, "4/5");
            // The last row of the activities table is the entry just logged. The user name comes
            // from the token and the version comes from the constructor.
            var entry = server.Table("activities").Last();
            Assert.Equal("ann quiz 1 4/5 3.0", string.Join(" ", entry["username"], entry["activity"], entry["story_id"], entry["data"], entry["version"]));
        }

        [Fact]
        public void BugReportIsStored()
        {
            new BugsAPI(server.Token, "3.0").Submit("Crash", "trace");
            // The bug report is read back as the last row of the bugs table, with the user name
            // taken from the token.
            var entry = server.Table("bugs").Last();
            Assert.Equal("ann Crash trace 3.0", string.Join(" ", entry["username"], entry["title"], entry["text"], entry["version"]));
        }
    }
}
