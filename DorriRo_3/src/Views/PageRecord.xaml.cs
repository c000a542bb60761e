/*
 * Runs the WPF page where the user picks a scene of the current project, watches the webcam and
 * records, stops, plays back or previews it through a PageRecordViewModel. Navigation calls Enter,
 * then Entered, and later Leave: Enter hooks frame events and starts the camera, Entered selects a
 * scene and starts a background poll for project changes, and Leave stops playback, the camera and
 * the poll. Selecting a scene may first download it in a modal progress dialog, then builds or
 * reattaches the scene's Engine on the preview panel and feeds it webcam and face frames unless it
 * is a cut scene. Recording starts with a three-second countdown storyboard while the view model
 * prepares on a separate thread, and SbCountdown_Completed calls StartRecord.
 */
using DorriRo_SDK;
using DorriRo_SDK.Models;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using WPFEffects;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;
using DorriRo_3.Utils;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Interaction logic for PageRecord.xaml
    /// </summary>
    public partial class PageRecord : UserControl, IPageNavigator
    {
        App app { get { return Application.Current as App; } }
        /// <summary>
        /// Resolved from the visual tree on each access, so it is null until the control is hosted
        /// in a MainWindow; it serves as owner for every dialog here.
        /// </summary>
        MainWindow MainWindow { get { return Window.GetWindow(this) as MainWindow; } }
        /// <summary>
        /// The view model is created with the control and becomes the DataContext before
        /// InitializeComponent, so XAML bindings resolve against it.
        /// </summary>
        PageRecordViewModel vm = new PageRecordViewModel();
        /// <summary>
        /// Passed to PollProjectChanges so the view model can run off the UI thread; Leave requests
        /// cancellation and Entered starts it.
        /// </summary>
        BackgroundWorker workerPoll = new BackgroundWorker();
        /// <summary>
        /// Holds the engine of the most recently selected scene.
        /// </summary>
        Engine engine;

        public PageRecord()
        {
            DataContext = vm;
            InitializeComponent();
            // Required for the CancelAsync call in Leave; BackgroundWorker throws
            // InvalidOperationException on CancelAsync without it.
            workerPoll.WorkerSupportsCancellation = true;
            // Enables ReportProgress on the worker handed to the view model, which would otherwise
            // throw.
            workerPoll.WorkerReportsProgress = true;
            workerPoll.DoWork += new DoWorkEventHandler(workerPoll_DoWork);
        }

        void workerPoll_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread, not the UI thread.
            vm.PollProjectChanges(workerPoll);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public bool Enter()
        {
            vm.HookFrameEvents();
            webcam.Source = app.GraphBuilder.FrameObserver.Frame;
            app.StartCamera();
            System.Diagnostics.Trace.WriteLine("Scene count: " + app.SelectedStory.Scenes.Count);
            vm.Project = app.CurrentProject;
            return true;
        }

        public void Entered()
        {
            IsEnabled = true;            
            // On the first entry nothing is selected, so setting index 0 raises SelectionChanged,
            // which builds the engine; on later entries the kept selection raises no event, so the
            // engine detached in Leave is reattached and shown here.
            if (listScenes.SelectedIndex < 0)
            {
                listScenes.SelectedIndex = 0;
            }
            else
            {
                if (vm.Scene != null && vm.Scene.Engine != null)
                {
                    vm.Scene.Engine.Attach(preview);
                    vm.Scene.Engine.Show();
                }
            }
            btnRecord.Focus();
            workerPoll.RunWorkerAsync();
        }

        public void ReloadProject()
        {
            if (vm.Scene != null && vm.Scene.Engine != null)
            {
                vm.Scene.Engine.Detach();
            }
            // Clearing the selection before restoring the same index makes SelectionChanged fire
            // again for the new project; for example index 2 goes to null and back to 2,
            // rebuilding that scene.
            int selectedIndex = listScenes.SelectedIndex;
            listScenes.SelectedItem = null;
            vm.Project = app.CurrentProject;
            listScenes.SelectedIndex = selectedIndex;
        }

        public bool Leave(bool next)
        {
            vm.StopPlayback();
            app.StopCamera();
            vm.UnhookFrameEvents();            

            if (vm.Scene != null && vm.Scene.Engine != null)
            {
                vm.Scene.Engine.Detach();
            }
            // Leaving forward keeps the selection so Entered can reattach its engine; leaving
            // backward clears it so the next entry reselects index 0.
            if (!next)
            {
                listScenes.SelectedItem = null;
            }

            // Only requests cancellation; the poll ends when the view model sees the flag.
            workerPoll.CancelAsync();
            IsEnabled = false;
            return true;
        }

        private void listScenes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ProjectScene scene = listScenes.SelectedItem as ProjectScene;
            // Selection is cleared by Leave and ReloadProject, and the handler does nothing then.
            if (scene == null)
                return;

            // Keeps exactly one scene flagged ItemSelected.
            foreach (var item in app.CurrentProject.Scenes)
            {
                if (item != scene)
                    item.ItemSelected = false;
            }
            scene.ItemSelected = true;

            vm.StopPlayback();

            if (scene.IsDownloadable)
            {
                // The old engine is released and dropped so a fresh one is built below from the
                // downloaded files.
                if (scene.Engine != null)
                {
                    scene.Engine.Release();
                    scene.Engine = null;
                }

                Views.Dialogs.ProgressForm form = new ProgressForm("Update Scene", "Updating scene, please wait...");
                ProjectSync sync = new ProjectSync(vm.Project.RemoteProject, vm.Project.LocalPath);
                form.Work += new Action(delegate()
                {
                    // Video and XML names come from swapping the output file's extension, e.g.
                    // "take1.avi" gives "take1.mp4" and "take1.xml".
                    string filename = System.IO.Path.GetFileName(scene.OutputFile);
                    string filenameVideo = System.IO.Path.ChangeExtension(filename, ".mp4");
                    string filenameXml = System.IO.Path.ChangeExtension(filename, ".xml");

                    sync.DownloadAndTranscode(
                        form.Worker,
                        filename, filenameVideo, filenameXml);                   
                });
                form.Owner = MainWindow;
                // ShowDialog blocks until the Work delegate finishes; any failure is left in
                // form.Error.
                form.ShowDialog();

                if (form.Error != null)
                {
                    app.HandleException(form.Error, "SceneSelectionChanged", MainWindow);
                }
                else
                {
                    // Only on success is the scene rescanned and IsDownloadable cleared; after a
                    // failure the flag stays set, so selecting the scene again retries the
                    // download.
                    scene.ScanOutput();
                    scene.IsDownloadable = false;
                }
            }

            // The panel is emptied before a new engine builds into it or an existing one
            // reattaches.
            preview.Children.Clear();
            if (scene.Engine == null)
            {
                scene.Engine = new Engine(preview);
                // If LoadLayout throws, the error is reported but the new engine stays assigned
                // and is still shown below.
                try
                {
                    scene.LoadLayout(app.Logo);
                    // Subscribed only where an engine is created, so reselecting a scene whose
                    // engine exists adds no further handler.
                    scene.PlaybackCompleted += (s, a) =>
                    {
                        vm.StopPlayback();
                    };
                }
                catch (Exception ex)
                {
                    app.HandleException(ex, "Record_SceneChanged", MainWindow);
                }
            }
            else
            {
                scene.Engine.Detach();
                scene.Engine.Attach(preview);
            }

            // Cut scenes get no webcam or face frames, no colorize setting and no speaker content.
            if (!scene.Scene.IsCutScene)
            {
                scene.Engine.WebcamFrame = app.GraphBuilder.FrameObserver.Frame;
                scene.Engine.FaceFrame = app.GraphBuilder.FrameObserver.Face;
            }

            scene.Engine.Show();
            engine = scene.Engine;

            if (!scene.Scene.IsCutScene)
            {
                FaceLayer layer = engine.GetLayerByType<FaceLayer>();
                if (layer != null)
                {
                    // The observer's Colorize follows the scene's face layer, or 0 when the layout
                    // has none.
                    app.GraphBuilder.FrameObserver.Colorize = layer.Colorize;
                }
                else
                {
                    app.GraphBuilder.FrameObserver.Colorize = 0;
                }
                speakerControl.SetSceneContent(scene.Scene);
            }

            vm.Scene = scene;
            // Cut scenes and already recorded scenes start playing as soon as they are selected.
            if (scene.Scene.IsCutScene || scene.IsRecorded)
            {
                try
                {
                    vm.StartPlayback();
                }
                catch (Exception ex)
                {
                    app.HandleException(ex, "StartPlayback", MainWindow);
                }
            }
        }

        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            bool isOwner = false;

            try
            {
                // In offline mode the role check is skipped and isOwner stays false.
                if (!app.OfflineMode)
                {
                    isOwner = (Account.Instance.UserName.ToLower() == vm.Project.Owner.ToLower());

                    // A non-owner is blocked only when the casting names a different user; an
                    // empty RemoteUserName lets anyone record.
                    if (!isOwner && vm.Scene.Casting.RemoteUserName != "" && vm.Scene.Casting.RemoteUserName.ToLower() != Account.Instance.UserName.ToLower())
                    {
                        MyDialog.ShowDialog("Record", "This is not your assigned role.", MessageBoxButton.OK, MainWindow);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures during the role check are only traced, and recording continues.
                System.Diagnostics.Trace.WriteLine("btnRecord_Click " + ex.Message);
            }

            // An existing take is overwritten: playback is released before the file is deleted,
            // and if that fails playback is restored and recording aborts.
            if (vm.Scene.IsRecorded)
            {
                if (vm.Scene.Engine != null)
                {
                    try
                    {
                        vm.Scene.ReleasePlayback();
                        File.Delete(vm.Scene.OutputFile);
                    }
                    catch (Exception ex)
                    {
                        app.HandleException(ex, "Record", MainWindow);
                        try
                        {
                            vm.Scene.InitPlayback();
                        }
                        catch (Exception pex)
                        {
                            System.Diagnostics.Trace.WriteLine(pex.ToString());
                        }
                        return;
                    }
                }
            }
            else if (File.Exists(vm.Scene.OutputFile))
            {
                try
                {
                    // A leftover output file from an unrecorded scene is removed; if deletion
                    // fails, recording does not start.
                    File.Delete(vm.Scene.OutputFile);
                }
                catch (Exception ex)
                {
                    app.HandleException(ex, "Record", MainWindow);
                    return;
                }
            }

            try
            {
                // The countdown runs on the UI thread while PrepareRecord runs on its own thread,
                // so preparation overlaps the three seconds; its exceptions are only traced.
                StartCountdown();
                System.Threading.Thread thread = new System.Threading.Thread(delegate()
                {
                    try
                    {
                        vm.PrepareRecord();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
                    }
                });
                thread.Start();
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "RecordClick", MainWindow);
                // Returns the UI to Stopped if the countdown or thread could not start.
                vm.State = UIState.Stopped;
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
                app.HandleException(ex, "Record_StopRecord", MainWindow);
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
                app.HandleException(ex, "Record_Play", MainWindow);
                // Puts the UI back to Stopped when playback fails to start.
                vm.State = UIState.Stopped;
            }
        }
        
        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            vm.StopPlayback();
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            vm.StopPlayback();
            // Playback is stopped before navigating so it does not keep running behind the preview
            // page.
            MainWindow.GoToPage("preview");
        }

        void StartCountdown()
        {
            vm.State = UIState.Countdown;
            Storyboard sb = FindResource("SbCountdown") as Storyboard;
            // Forces the storyboard length to three seconds (the TimeSpan arguments are days,
            // hours, minutes, seconds, milliseconds).
            sb.Duration = new Duration(new TimeSpan(0, 0, 0, 3, 0));
            sb.Begin(this);
        }

        private void SbCountdown_Completed(object sender, EventArgs e)
        {
            try
            {
                vm.StartRecord();
            }
            catch (Exception ex)
            {
                // A failed start returns the UI to Stopped and reports the error through the
                // dispatcher.
                vm.State = UIState.Stopped;
                Dispatcher.Invoke(new Action(delegate()
                    {
                        app.HandleException(ex, "Recording error", MainWindow);
                    }));
            }
        }

        public bool HandleKeyPressed(Key key)
        {
            // Space toggles recording: record when its button is visible and enabled, otherwise
            // stop when that button is; Space is reported handled even if neither applies.
            if (key == Key.Space)
            {
                System.Diagnostics.Trace.WriteLine("Space Pressed: " + btnRecord.Visibility + " " + btnRecord.IsEnabled);
                if (btnRecord.IsVisible && btnRecord.IsEnabled)
                {
                    // Null sender and arguments are fine because neither click handler reads them.
                    btnRecord_Click(null, null);
                }
                else if (btnStopRecord.IsVisible && btnStopRecord.IsEnabled)
                {
                    btnStopRecord_Click(null, null);
                }
                return true;
            }
            return false;
        }
    }
}
