/*
 * Lets the signed-in user edit name and email and take a new profile photo from the shared camera,
 * then sends the changes to the server and into the in-memory class lists and current project
 * castings. The camera state at opening is remembered, so the Exit, Escape and OK paths stop the
 * camera only if it was stopped before, leaving a camera that was already running alone. A photo
 * takes two clicks: the first starts the live preview, the second keeps a copy of the current
 * frame. OK closes the dialog only after the upload and profile update succeed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using BranoVio;
using System.IO;
using FileServerSDK;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for AccountDialog.xaml
    /// </summary>
    public partial class AccountDialog : Window
    {
        private App app = App.Current as App;
        private bool cameraRunning = false;
        private BitmapSource snapshot = null;
        private string photoUrl = "";
        private bool cameraWasStopped = true;
        public AccountDialog()
        {
            InitializeComponent();

            
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtEmail.Text = DorriRo_SDK.Account.Instance.Email;
            txtName.Text = DorriRo_SDK.Account.Instance.FullName;
            imgProfile.Source = DorriRo_SDK.Account.Instance.Photo;
            
            txtSchool.Visibility = DorriRo_SDK.Account.Instance.SchoolVisibility;
            txtSchool.Text = "School: " + DorriRo_SDK.Account.Instance.School;
            txtClass.Visibility = DorriRo_SDK.Account.Instance.ClassVisibility;
            txtClass.Text = "Class: " + String.Join(", ", DorriRo_SDK.Account.Instance.ClassNames);

            cameraWasStopped = app.GraphBuilder.IsStopped;
            System.Diagnostics.Trace.WriteLine("cameraWasStopped: " + cameraWasStopped);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            if (cameraWasStopped) app.StopCamera();
            DialogResult = false;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (cameraWasStopped) app.StopCamera();
                DialogResult = false;
            }
        }

        /// <summary>
        /// Returns false, after showing the error, if the upload or the server update failed. The
        /// local account name, email and photo are set before any server call, so they hold the new
        /// values whatever the outcome.
        /// </summary>
        private bool UpdateProfile()
        {
            string tempFile = "";
            if (snapshot != null)
            {
                DorriRo_SDK.Account.Instance.Photo = snapshot;

                // Naming the file by tick count gives each save a fresh name in the temp
                // directory.
                tempFile = Path.Combine(app.MyAppTempDir, DateTime.Now.Ticks + ".png");
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(snapshot));

                FileStream fs = new FileStream(tempFile, FileMode.OpenOrCreate);
                encoder.Save(fs);
                fs.Close();
            }

            DorriRo_SDK.Account.Instance.FullName = txtName.Text;
            DorriRo_SDK.Account.Instance.Email = txtEmail.Text;


            ProgressForm dlg = new ProgressForm("Update Profile", "Updating profile, please wait");
            dlg.Owner = this;
            // Runs inside the progress form; with no new snapshot the photo URL stays empty and
            // the profile update is sent with an empty photo. An empty URL after an upload counts
            // as failure and throws, which skips the profile update.
            dlg.Work += new Action(delegate()
            {
                photoUrl = "";
                if (tempFile != "")
                {
                    UploadClient client = new UploadClient(DorriRo_SDK.Account.Instance.FileServerURL, DorriRo_SDK.Account.Instance.Token);
                    client.UploadFile(tempFile, null, "", dlg.Worker, ref photoUrl);
                    if (photoUrl == "")
                    {
                        throw new Exception("Failed to upload photo");
                    }
                    System.Diagnostics.Trace.WriteLine("Profile image uploaded: " + photoUrl);
                }

                DorriRo_SDK.Account.Instance.UpdateProfile(DorriRo_SDK.Account.Instance.FullName, DorriRo_SDK.Account.Instance.Email, photoUrl);
            });
            dlg.ShowDialog();

            if (dlg.Error != null)
            {
                MyDialog.ShowDialog("Update Profile Error", dlg.Error.Message, MessageBoxButton.OK, this);
                return false;
            }
            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (UpdateProfile())
            {
                if (cameraWasStopped) app.StopCamera();

                // Only a class whose first member is the current user, compared
                // case-insensitively, is updated; other positions are not checked.
                foreach(DorriRo_SDK.Models.RemoteClass cls in app.Classes)
                {
                    if ((cls.Members.Count > 0) && (cls.Members[0].Username.ToLower() == DorriRo_SDK.Account.Instance.UserName.ToLower()))
                    {
                        cls.Members[0].Fullname = DorriRo_SDK.Account.Instance.FullName;
                        // The local file name is the last URL segment, for example a URL ending in
                        // /files/abc.png saves as abc.png in the temp directory.
                        string[] parts = photoUrl.Split('/');
                        if (photoUrl != "")
                            cls.Members[0].AutoImage = new DorriRo_SDK.Models.AutoDownloadImage(photoUrl, Path.Combine(app.MyAppTempDir, parts[parts.Length - 1]), false);
                        // The account photo is set directly, so the new picture shows without
                        // waiting for a download; without a new upload the existing AutoImage just
                        // gets the current photo.
                        cls.Members[0].AutoImage.Image = DorriRo_SDK.Account.Instance.Photo;
                    }
                }

                if (app.CurrentProject != null)
                {
                    //update casting name
                    foreach (DorriRo_SDK.Models.Casting casting in app.CurrentProject.Castings)
                    {
                        if (casting.RemoteUserName.ToLower() == DorriRo_SDK.Account.Instance.UserName.ToLower())
                        {
                            casting.ActorName = DorriRo_SDK.Account.Instance.FullName;
                            casting.Photo = DorriRo_SDK.Account.Instance.Photo;
                        }
                    }
                }

                DialogResult = true;
            }
        }

        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            if (!cameraRunning)
            {
                try
                {
                    // The preview is bound to the observer's frame before the camera starts; if
                    // starting throws, cameraRunning stays false so the next click tries again.
                    imgProfile.Source = app.GraphBuilder.FrameObserver.Frame;
                    app.StartCamera();
                    cameraRunning = true;
                }
                catch (Exception ex)
                {
                    app.HandleException(ex, "CameraClick", this);
                }
            }
            else
            {
                Storyboard sb = this.Resources["sbFlash"] as Storyboard;
                sb.Begin(this);

                // Clone keeps the snapshot fixed while the camera goes on producing frames.
                snapshot = app.GraphBuilder.FrameObserver.Frame.Clone();
                imgProfile.Source = snapshot;
                if (cameraWasStopped) app.StopCamera();
                cameraRunning = false;
            }
        }
    }
}
