/*
 * A speaking-exercise page that loads a per-story project on Enter. Offline, it uses a local guest
 * folder. Online, it finds or creates a remote project and syncs it into a per-user folder, then
 * loads the view model on the UI thread and starts the camera. Selecting a question plays its
 * audio through one shared MediaPlayer, keeping the state at Listening until the audio ends, fails
 * or is stopped. Recording starts when a 3-second storyboard countdown completes, while
 * PrepareRecord runs on a separate thread. Leave stops playback, the camera and audio, and when
 * not moving forward it clears everything loaded, so the next Enter reloads.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using DorriRo_3.Utils;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;
using System.Diagnostics;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Interaction logic for PageSpeak.xaml
    /// </summary>
    public partial class PageSpeak : UserControl, IPageNavigator
    {
        private App app { get { return Application.Current as App; } }
        private MainWindow MainWindow { get { return Window.GetWindow(this) as MainWindow; } }
        private ViewModels.PageSpeakViewModel vm;
        /// <summary>
        /// A single player is reused for every question's audio. Its end or failure always returns
        /// the state to Null through StopListen.
        /// </summary>
        MediaPlayer soundPlayer = new MediaPlayer();

        /// <summary>
        /// The view model becomes the DataContext before InitializeComponent, so bindings created
        /// from the markup see it from the start.
        /// </summary>
        public PageSpeak()
        {
            vm = new ViewModels.PageSpeakViewModel();

            soundPlayer.MediaFailed += soundPlayer_MediaFailed;
            soundPlayer.MediaEnded += soundPlayer_MediaEnded;

            DataContext = vm;
            InitializeComponent();
        }

        /// <summary>
        /// Set by Enter's online path to either the matching existing project or a newly created
        /// one, then used to build app.CurrentProject.
        /// </summary>
        DorriRo_SDK.Models.RemoteProject remoteProject;

        void soundPlayer_MediaFailed(object sender, ExceptionEventArgs e)
        {
            StopListen();
        }

        void soundPlayer_MediaEnded(object sender, EventArgs e)
        {
            StopListen();
        }

        /// <summary>
        /// Returns false when the load reports an error, is cancelled, or throws. Only on success
        /// does it start the camera and mark the page active.
        /// </summary>
        public bool Enter()
        {
            vm.RootGrid = preview;

            try
            {
                ProgressForm dlg = new ProgressForm("", "Loading Project");
                dlg.Owner = this.MainWindow;
                // Work reaches the view model and controls only through Dispatcher.Invoke, which
                // blocks until the UI thread has run each delegate.
                dlg.Work = delegate()
                {
                    // For example, FileID 42 gives "42 - Speak", a guest folder "42 - Speak
                    // (Guest)" and, for user "user1", a per-user folder "42 - Speak (user1)" under
                    // SavePath.
                    string projectName = app.SelectedStory.FileID + " - Speak";
                    string localGuestPath = Path.Combine(Settings.Instance.SavePath, projectName + " (Guest)");

                    if (app.OfflineMode)
                    {
                        string localPath = localGuestPath;
                        if (!Directory.Exists(localPath))
                            Directory.CreateDirectory(localPath);

                        Dispatcher.Invoke(new Action(delegate()
                        {
                            // Segments load only when empty. Leave(false) clears them but
                            // Leave(true) keeps them, so returning after a forward leave only
                            // re-attaches the selected question's engine to preview.
                            if (vm.Segments.Count == 0)
                            {
                                vm.Load(app.SelectedStory.SpeakProjectFile, localPath);

                                listQuestion.UnselectAll();
                            }
                            else
                            {
                                if (vm.SelectedQuestion != null)
                                {
                                    WPFEffects.Engine engine = vm.SelectedQuestion.Segment.Engine;
                                    engine.Attach(preview);
                                    engine.Show();
                                }
                            }
                        }));
                    }
                    else
                    {
                        ProjectAPI api = new ProjectAPI(Account.Instance.Token);
                        var projs = api.GetProjects("");

                        // Matching is by exact name; with duplicates the first wins, and no match
                        // yields null, which leads to creating a new project.
                        remoteProject = projs.Where(p => p.Name == projectName).FirstOrDefault();

                        string localPath = Path.Combine(Settings.Instance.SavePath, projectName + " (" + Account.Instance.UserName + ")");
                        if (!Directory.Exists(localPath))
                            Directory.CreateDirectory(localPath);

                        if (remoteProject != null)
                        {
                            Trace.WriteLine("Found existing speak project");
                            // existing project
                            ProjectSync sync = new ProjectSync(remoteProject, localPath);
                            sync.DownloadAndTranscode(dlg.Worker);
                        }
                        else
                        {
                            remoteProject = api.CreateProject(app.SelectedStory.FileName, projectName);

                            if (Directory.Exists(localGuestPath))
                            {
                                // Only an explicit Yes moves the guest folder. No, or None from
                                // closing the dialog otherwise, leaves the newly created empty
                                // per-user folder in use.
                                MessageBoxResult res = MessageBoxResult.No;

                                Dispatcher.Invoke(new Action(delegate()
                                {
                                    // The progress window is the owner, so the question appears
                                    // above it while the load is in progress.
                                    res = MyDialog.ShowDialog("Open Project", "There is an existing offline Speak project for this story. Do you want to use that project here?", 
                                        MessageBoxButton.YesNo, dlg);
                                }));

                                if (res == MessageBoxResult.Yes)
                                {
                                    try
                                    {
                                        // Directory.Move fails if the target exists, and localPath
                                        // was created above, so it is removed first. A failure is
                                        // traced and ends the load with its error.
                                        System.IO.Directory.Delete(localPath, true);
                                        System.IO.Directory.Move(localGuestPath, localPath);
                                        ProjectSync sync = new ProjectSync(remoteProject, localPath);
                                        // The moved guest content is pushed to the remote project
                                        // that was just created, which starts out empty.
                                        sync.UploadProject(dlg.Worker);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine(ex.Message);
                                        throw;
                                    }
                                }
                            }
                        }
                        Dispatcher.Invoke(new Action(delegate()
                        {
                            // The current project is built on the UI thread before vm.Load, from
                            // whichever remote project was found or created.
                            app.CurrentProject = Project.FromRemote(remoteProject, app.SelectedStory, localPath);

                            if (vm.Segments.Count == 0)
                            {
                                vm.Load(app.SelectedStory.SpeakProjectFile, localPath);

                                listQuestion.UnselectAll();
                            }
                            else
                            {
                                if (vm.SelectedQuestion != null)
                                {
                                    WPFEffects.Engine engine = vm.SelectedQuestion.Segment.Engine;
                                    engine.Attach(preview);
                                    engine.Show();
                                }
                            }
                        }));
                    }
                };
                dlg.Owner = this.MainWindow;
                this.MainWindow.Blur();
                dlg.ShowDialog();
                this.MainWindow.Unblur();
                // An error is checked before cancellation. In both cases the camera is not started
                // and IsPageActive is left unchanged.
                if (dlg.Error != null)
                {
                    app.HandleException(dlg.Error, "Error", this.MainWindow);
                    return false;
                }
                if (dlg.IsCancelled)
                    return false;

                app.StartCamera();
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "PageSpeak_Enter", this.MainWindow);
                return false;
            }

            vm.IsPageActive = true;
            return true;
        }

        /// <summary>
        /// If no question is selected, selecting index 0 raises SelectionChanged, which starts that
        /// question's audio.
        /// </summary>
        public void Entered()
        {
            this.IsEnabled = true;

            if (app.AutoPreview)
                MainWindow.GoToPage("speakPreview");

            if (listQuestion.SelectedValue == null)
                listQuestion.SelectedIndex = 0;
        }

        /// <summary>
        /// Playback, camera and audio stop on every leave and the method always returns true. Only
        /// a backward leave (next false) discards the loaded project content.
        /// </summary>
        public bool Leave(bool next)
        {
            vm.StopPlayback();
            app.StopCamera();
            StopListen();

            vm.IsPageActive = false;

            if (next == false)
            {
                // Unselecting first raises SelectionChanged with a null question, so no audio
                // starts while the lists are being cleared.
                listQuestion.UnselectAll();
                vm.ReleaseEngines();
                vm.Segments.Clear();
                vm.Questions.Clear();
                preview.Children.Clear();
            }
            this.IsEnabled = false;
            return true;
        }

        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The countdown runs on the UI thread while PrepareRecord runs on a new thread.
                // StartRecord fires when the storyboard completes, whether or not PrepareRecord
                // has finished. PrepareRecord errors are only traced.
                StartCountdown();

                Thread thread = new Thread(new ThreadStart(delegate()
                {
                    try
                    {
                        vm.PrepareRecord();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
                    }
                }));
                thread.Start();
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "Speak_RecordClick", this.MainWindow);
            }
        }

        private void btnStopRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                vm.StopRecord();
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "Speak_StopRecord", this.MainWindow);
            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                vm.StartPlayback();
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "Speak_Play", this.MainWindow);
                // A failed start resets the state so the UI does not stay in a playing state.
                vm.State = UIState.Null;
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            vm.StopPlayback();
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            this.MainWindow.GoToPage("speakPreview");
        }

        private void StartCountdown()
        {
            Storyboard sbCountdown = (Storyboard)this.FindResource("SbCountdown");
            // TimeSpan(days, hours, minutes, seconds) here is 3 seconds, overriding any duration
            // the resource declares.
            sbCountdown.Duration = new System.TimeSpan(0, 0, 0, 3);
            sbCountdown.Begin(this);
        }

        private void SbCountdown_Completed(object sender, EventArgs e)
        {
            try { vm.StartRecord(); }
            catch (Exception ex) { Dispatcher.Invoke(new Action(delegate() { app.HandleException(ex, "Recording error", this.MainWindow); })); }
        }

        private void listQuestion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is null when nothing is selected or the item is not a Question, and
            // then no audio starts.
            vm.SelectedQuestion = listQuestion.SelectedValue as Question;

            if (vm.SelectedQuestion != null)
                StartListen();
        }

        private void btnListen_Click(object sender, RoutedEventArgs e)
        {
            // Presses while audio is already playing are ignored, so the clip is not restarted
            // midway.
            if (vm.State != UIState.Listening)
                StartListen();
        }

        private void StartListen()
        {
            if (vm.SelectedQuestion == null)
                return;

            // An empty or missing file plays nothing and leaves the state unchanged. A null path
            // fails File.Exists and is skipped the same way.
            if (vm.SelectedQuestion.AudioFile != "" && File.Exists(vm.SelectedQuestion.AudioFile))
            {
                soundPlayer.Open(new Uri(vm.SelectedQuestion.AudioFile));
                // The position is reset after Open so each listen starts from the beginning of the
                // clip.
                soundPlayer.Position = new System.TimeSpan(0);
                soundPlayer.Play();
                vm.State = UIState.Listening;
            }
        }

        private void btnStopListen_Click(object sender, RoutedEventArgs e)
        {
            StopListen();
        }

        /// <summary>
        /// Errors from Stop are ignored so the state is always reset to Null.
        /// </summary>
        private void StopListen()
        {
            try
            {
                soundPlayer.Stop();
            }
            catch (Exception ex)
            {
            }
            vm.State = UIState.Null;
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
