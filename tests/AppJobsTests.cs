using System.ComponentModel;
using System.IO;
using DorriRo_SDK;
using FileServerSDK;
using Xunit;

namespace DorriRo.Tests
{
    // Jobs of the app's dialogs, as they call the SDK (Account and Globals are shared, so they run in the "App" collection).
    [Collection("App")]
    public class AppJobsTests : IClassFixture<WebApiServer>
    {
        readonly WebApiServer server;

        public AppJobsTests(WebApiServer server)
        {
            this.server = server;
        }

        // AccountDialog.UpdateProfile: the photo goes to the file server with no folder or name, then the profile takes its link.
        [Fact]
        public void ProfileTakesTheUploadedPhotoAndTheNewName()
        {
            Account.Instance.Login("kim", "kim123");
            string photo = server.DataDir + "-photo.png";
            File.WriteAllBytes(photo, new byte[] { 137, 80, 78, 71, 1, 2, 3 });
            string url = "";
            new UploadClient(Account.Instance.FileServerURL, Account.Instance.Token)
                .UploadFile(photo, null, "", new BackgroundWorker { WorkerReportsProgress = true }, ref url);
            Account.Instance.UpdateProfile("Kim Park Lee", "kim@school.org", url);

            var json = new AccountAPI(Account.Instance.Token).GetAccount();
            Assert.Equal("Kim Park Lee", (string)json["full_name"]);
            Assert.Equal("kim@school.org", (string)json["email"]);
            Assert.Equal(url, (string)json["photo"]);
        }
    }
}
