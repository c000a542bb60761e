/*
 * Dialog that takes an actor's name and photo for a Casting, using the app's camera for a live
 * preview and snapshots. The camera is started on load and stopped on Exit, OK and window close.
 * The camera button toggles between showing the live frame and freezing a copy of it as the
 * snapshot. OK requires either that snapshot or an existing real photo, then writes the name and
 * photo into the Casting. IsBack lets the caller tell Back apart from Exit, since both end with a
 * false DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using BranoVio;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using DorriRo_SDK.Utils;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for OthersDialog.xaml
    /// </summary>
    public partial class OthersDialog : Window
    {
        /// <summary>
        /// True while imgProfile shows the live camera frame; it decides what the camera button
        /// does next.
        /// </summary>
        private bool cameraRunning = false;
        private System.Windows.Media.Imaging.BitmapSource snapshot;
        private Casting casting;
        private bool isBack = false;
        
        public bool IsBack { get { return isBack; } }

        private App app = (App)App.Current;

        /// <summary>
        /// Passing backButton as false hides the Back area, leaving Exit and OK.
        /// </summary>
        public OthersDialog(Casting casting, bool backButton = true)
        {
            this.casting = casting;
            InitializeComponent();

            if (!backButton)
            {
                this.gridBack.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The account's placeholder photo counts as no photo, so the live camera frame is
                // shown instead.
                if (casting.Photo != null && casting.Photo != Account.Instance.PhotoUnknown)
                {
                    imgProfile.Source = casting.Photo;
                }
                else
                {
                    imgProfile.Source = app.GraphBuilder.FrameObserver.Frame;
                    this.cameraRunning = true;
                }
                // Runs in both branches, so the camera is on even while an existing photo is
                // displayed.
                app.StartCamera();
                txtName.Text = casting.ActorName;
                
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "OthersDialog_Loaded", this);
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            app.StopCamera();
            DialogResult = false;
        }

        /// <summary>
        /// The name and RemoteUserName are set before the photo is saved, so a failed save leaves
        /// them changed while Photo keeps its old value. Without a snapshot the existing photo is
        /// kept.
        /// </summary>
        private bool UpdateCasting()
        {
            try
            {
                casting.RemoteUserName = "";
                casting.ActorName = this.txtName.Text;

                if (this.snapshot != null)
                {
                    this.snapshot.SaveAs(casting.PhotoFile);
                    casting.Photo = this.snapshot;
                }
                return true;
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "UpdateCasting", this);
                return false;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A new snapshot always passes; without one, only a stored photo other than the
            // placeholder does.
            if (snapshot == null)
            {
                if (casting.Photo == null || casting.Photo == Account.Instance.PhotoUnknown)
                {
                    MyDialog.ShowDialog("Photo", "Please take a photo of yourself.", MessageBoxButton.OK, this, 0);
                    return;
                }
            }

            // A photo that could not be saved keeps the dialog open.
            if (!UpdateCasting())
                return;

            app.StopCamera();
            DialogResult = true;
        }

        private void btnCamera_Click(object sender, RoutedEventArgs e)
        {
            if (!cameraRunning)
            {
                try
                {
                    this.imgProfile.Source = app.GraphBuilder.FrameObserver.Frame;
                    cameraRunning = true;
                }
                catch (Exception ex)
                {
                    app.HandleException(ex, "CameraClick", this);
                }
            }
            else
            {
                // Flash
                System.Windows.Media.Animation.Storyboard sbFlash = this.Resources["sbFlash"] as System.Windows.Media.Animation.Storyboard;
                sbFlash.Begin(this);

                // Clone takes a copy of the current frame instead of keeping the live Frame
                // object, and the image then shows that copy rather than the camera feed.
                snapshot = app.GraphBuilder.FrameObserver.Frame.Clone();
                imgProfile.Source = snapshot;
                cameraRunning = false;
            }
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            this.isBack = true;
            this.DialogResult = false;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Back and the window's close button close the dialog too, so the camera stops
            // however it closes.
            app.StopCamera();
        }
    }
}
