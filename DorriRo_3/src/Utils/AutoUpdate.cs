/*
 * Checks a software service for a newer release and installs it. Check compares the reported
 * version with the running assembly's file version and keeps the newer Software record.
 * InstallUpdate depends on that record: it reuses or downloads the installer, verifies its MD5
 * against the record's checksum and launches it. Both work on the shared singleton and its
 * software field, so Check must have found an update before InstallUpdate is called.
 */
using System;
using System.Windows;
using System.IO;

using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

using DorriRo_SDK.Models;
using DorriRo_SDK;
using DorriRo_3.Views.Dialogs;

namespace DorriRo_3.Utils
{
    /// <summary>
    /// 1. Get latest version info
    /// 2. Compare versions
    /// 3. Download installer
    /// 4. Execute installer
    /// </summary>
    public class AutoUpdate
    {
        public bool HasUpdate;

        Software software;

        private static AutoUpdate instance;

        /// <summary>
        /// Created on first access and shared after that.
        /// </summary>
        public static AutoUpdate Instance {
            get {
                if (instance == null) {
                    instance = new AutoUpdate();
                }
                return instance;
            }
        }

        public string LatestVersion {
            get {
                if (software == null) {
                    return "";
                }
                return software.version;
            }
        }

        /// <summary>
        /// Compares dot-separated numeric parts from left to right: 3.2.10 is newer than 3.2.9
        /// since 10 &gt; 9, and 3.2.0 is newer than 3.2 because, when the prefixes are equal, the
        /// longer string wins. A non-numeric part or a null input throws inside the try, is logged,
        /// and counts as not newer.
        /// </summary>
        private bool IsNewer(string ver1, string ver2) {
            try {
                string[] parts1 = ver1.Split('.');
                string[] parts2 = ver2.Split('.');

                for (int i = 0; i < Math.Min(parts1.Length, parts2.Length); i++) {
                    if (int.Parse(parts1[i]) > int.Parse(parts2[i])) {
                        return true;
                    }
                    else if (int.Parse(parts1[i]) < int.Parse(parts2[i])) {
                        return false;
                    }
                }

                if (parts1.Length > parts2.Length) {
                    return true;
                }

                //ver1 is not newer than ver2
                return false;
            }
            catch (Exception ex) {
                Logger.Instance.Log(ex.ToString());
            }

            return false;
        }

        private string GetChecksum(string file) {
            using (FileStream fs = File.OpenRead(file)) {
                MD5 md5 = MD5.Create();
                byte[] hash = md5.ComputeHash(fs);

                // BitConverter gives dashed upper-case hex such as 0A-1B; removing the dashes
                // yields 0A1B, and callers compare case-insensitively by upper-casing both sides.
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }

        /// <summary>
        /// Returns the file version of the running assembly
        /// </summary>
        public string GetCurrentVersion() {
            // Fallback returned when the version info cannot be read; otherwise the result has
            // three parts, major.minor.build, without the revision.
            string curVer = "0.0";
            try {
                Assembly asmCurrent = System.Reflection.Assembly.GetExecutingAssembly();
                AssemblyName assemblyInfo = asmCurrent.GetName();
                FileVersionInfo fvInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
                curVer = fvInfo.FileMajorPart + "." + fvInfo.FileMinorPart + "." + fvInfo.FileBuildPart;
            }
            catch (Exception ex) {
                Logger.Instance.Log(ex.ToString());
            }

            return curVer;
        }

        public void Check(Window splashScreen) {
            Logger.Instance.Log("Check updates...");

            // Reset first, so a failed check or an older version always leaves HasUpdate false.
            HasUpdate = false;

            App app = (App)Application.Current;
            string localPath = app.MyAppTempDir + "version.xml";

            try {
                SoftwareAPI api = new SoftwareAPI();
                // The school edition asks for the school channel; otherwise an empty channel name
                // is sent.
                Software newSoftware = api.GetLatestVersion(Settings.Instance.IsSchoolVersion ? "school" : "");

                string curVer = GetCurrentVersion();

                if (IsNewer(newSoftware.version, curVer)) {
                    HasUpdate = true;

                    // Stored only when newer, so LatestVersion stays empty until an update is
                    // found.
                    software = newSoftware;
                }
            }
            catch (Exception ex) {
                Logger.Instance.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Download the installer & execute it
        /// </summary>
        public bool InstallUpdate(Window owner) {
            Logger.Instance.Log("InstallUpdate");

            App app = (App)Application.Current;

            // Needs the software record from a successful Check; it is null otherwise.
            string fileName = software.url;

            // The file name is the text after the last slash, then after the last equals sign, so
            // a url ending in get?f=Setup.exe gives Setup.exe.
            int pos = fileName.LastIndexOf('/');
            if (pos >= 0) {
                fileName = fileName.Substring(pos+1);
            }
            pos = fileName.LastIndexOf('=');
            if (pos >= 0) {
                fileName = fileName.Substring(pos + 1);
            }
            fileName = Path.GetFileName(fileName);

            string localPath = app.MyAppTempDir + fileName;

            bool needDownload = true;

            // An installer already in the temp folder with a matching checksum is reused without
            // downloading.
            if (File.Exists(localPath)) {
                string chksum = GetChecksum(localPath);
                if (chksum.ToUpper() == software.chksum.ToUpper()) {
                    needDownload = false;
                }
            }

            bool okay = false;

            if (needDownload) {
                bool downloadCanceled = false;

                ProgressForm form = new ProgressForm("Auto Update", "Downloading new installer, please wait");

                form.Work += new Action(() =>
                {
                    WebClient client = new WebClient();

                    client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler((object sender, DownloadProgressChangedEventArgs e) =>
                    {
                        form.Worker.ReportProgress(e.ProgressPercentage);
                    });

                    // The download runs asynchronously while this work loop checks every 100 ms.
                    // It passes on cancel requests and keeps looping until the client is no longer
                    // busy.
                    client.DownloadFileAsync(new Uri(software.url), localPath);

                    while (client.IsBusy) {
                        Thread.Sleep(100);
                        if (form.Worker.CancellationPending) {
                            client.CancelAsync();
                            downloadCanceled = true;
                        }
                    }
                });

                form.Owner = owner;
                form.ShowDialog();

                // A cancelled download deletes the partial file and reports that nothing was
                // installed.
                if (downloadCanceled) {
                    try {
                        File.Delete(localPath);
                    }
                    catch {
                    }
                    return false;
                }

                if (File.Exists(localPath)) {
                    string chksum = GetChecksum(localPath);
                    Trace.WriteLine("chksum: " + chksum + " vs " + software.chksum);
                    // The new file must match the published checksum before it is run; a missing
                    // or mismatched file shows the corrupted-installer message and the method
                    // returns false.
                    if (chksum.ToUpper() == software.chksum.ToUpper()) {
                        okay = true;
                    }
                }
                if (!okay) {
                    MyDialog.ShowDialog("Auto Update", "Auto Update failed. Downloaded installer file is corrupted. Please try to update again next time.", 
                            MessageBoxButton.OK, owner, 0);
                }
            }
            else {
                okay = true;
            }

            if (okay) {
                try {
                    ProcessStartInfo procInfo = new ProcessStartInfo(localPath);
                    // Returning true means only that the installer process was started.
                    Process.Start(procInfo);

                    return true;
                }
			    catch(Exception ex) {
                    app.HandleException(ex, app.AppName + " Error", owner);
                }

            }

            return false;
        }//InstallUpdate

    }

}
