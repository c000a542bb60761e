/*
 * Device setup dialog: it fills the two combo boxes from the app's device manager and preselects
 * the saved names. On OK it stores the choices, rebuilds the webcam graph and points the record
 * graph at the chosen microphone. Any failure goes to the app's exception handler and keeps the
 * dialog open.
 */
using System;
using System.Windows;
using DorriRo_SDK;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Picks the webcam and the microphone from the devices found at start, keeps them in the
    /// settings and switches the graphs to them.
    /// </summary>
    public partial class SetupForm : Window
    {
        private App app = (App)Application.Current;

        public SetupForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no device manager the lists stay empty, so OK finds no selection and only
            // clears AutoShowSetup and saves.
            if (app.DevicesManager == null)
                return;
            cbVideo.ItemsSource = app.DevicesManager.GetVideoDevicesName();
            cbVideo.SelectedItem = Settings.Instance.VideoDevice;
            cbAudio.ItemsSource = app.DevicesManager.GetAudioDevicesName();
            cbAudio.SelectedItem = Settings.Instance.AudioDevice;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string video = cbVideo.SelectedItem as string;
                // The graph is rebuilt only for a different webcam or when no webcam is up;
                // picking the current one again while it runs changes nothing.
                if (video != null && (video != Settings.Instance.VideoDevice || !app.HasWebcam))
                {
                    Settings.Instance.VideoDevice = video;
                    app.ReleaseWebcam();
                    app.GraphBuilder.SetVideoDevice(video);
                    app.GraphBuilder.BuildGraph(app.WebcamWidth, app.WebcamHeight);
                    app.HasWebcam = true;
                }

                string audio = cbAudio.SelectedItem as string;
                if (audio != null)
                {
                    Settings.Instance.AudioDevice = audio;
                    app.RecordGraph.SetAudioDevice(audio);
                }

                Settings.Instance.AutoShowSetup = false;
                Settings.Instance.Save();
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "Devices Setup", this);
                return;
            }
            DialogResult = true;
        }
    }
}
