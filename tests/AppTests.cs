/*
 * Checks two start-path behaviours on the real shared singletons. Settings saved under a fresh
 * temporary app data folder come back on a later Load. The update check treats the server's latest
 * version as newer only when it is strictly above the running one.
 */
using System;
using System.IO;
using System.Reflection;
using DorriRo_3.Utils;
using DorriRo_SDK;
using Xunit;

namespace DorriRo.Tests
{
    // Tests that set the shared Account or Globals run here, alone, after the tests that run in parallel.
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection { }

    // The start path of the app (App.InitializeApp, MainWindow's update check) where it is free of WPF.
    [Collection("App")]
    public class AppTests
    {
        [Fact]
        public void SettingsSavedAreLoadedAtTheNextStart()
        {
            // A unique folder per run keeps Save and Load from reading settings left by an earlier
            // run.
            Globals.Instance.MyAppDataFolder = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
            new Settings { VideoDevice = "Cam 2", UseVMR9 = true, AutoShowSetup = false }.Save();

            var settings = new Settings();
            settings.Load();
            Assert.Equal("Cam 2", settings.VideoDevice);
            Assert.True(settings.UseVMR9);
            Assert.False(settings.AutoShowSetup);
        }

        [Fact]
        public void UpdateIsOfferedOnlyForAVersionNewerThanTheApps()
        {
            // IsNewer is non-public, so it is fetched by reflection and invoked on the AutoUpdate
            // singleton.
            var isNewer = typeof(AutoUpdate).GetMethod("IsNewer", BindingFlags.NonPublic | BindingFlags.Instance);
            string current = AutoUpdate.Instance.GetCurrentVersion();
            string[] part = current.Split('.');
            // Bumps the third dot-separated part, so 3.0.5 gives 3.0.6. The current version must
            // have at least three parts, and the third must be numeric.
            string newer = part[0] + "." + part[1] + "." + (int.Parse(part[2]) + 1);
            using (var server = new TestServer())
            {
                Globals.Instance.LatestVersionURL = server.Url + "software/latest";
                foreach (var latest in new[] { newer, current })
                {
                    // The file is rewritten on each pass, so the second request returns the
                    // current version rather than the bumped one.
                    File.WriteAllText(Path.Combine(server.DataDir, "software.json"), "{\"\":{\"version\":\"" + latest + "\",\"chksum\":\"\",\"upgrade_url\":\"\"}}");
                    string version = new SoftwareAPI().GetLatestVersion("").version;
                    // Expects true for the bumped version and false for one equal to the running
                    // version.
                    Assert.Equal(latest == newer, (bool)isNewer.Invoke(AutoUpdate.Instance, new object[] { version, current }));
                }
            }
        }
    }
}
