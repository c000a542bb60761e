/*
 * Acts as the application object. It sets up logging, loads settings, makes sure the projects,
 * common and per-user data folders exist, then finds capture devices and builds the preview and
 * record graphs that the rest of the program reaches through its properties. InitializeApp is
 * meant to run from a BackgroundWorker and must come first, since GraphBuilder, RecordGraph,
 * DevicesManager, WebcamFrame and FrameObserver are null or throw until SetupDevices has run.
 * StartCamera, StopCamera and ReleaseWebcam then drive the built graph, and HandleException is the
 * shared path that logs, submits and shows an error. Stories and SelectedStory also copy their
 * values into the main window's view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using BranoVio;

using DorriRo_3.Views.Dialogs;
using DorriRo_SDK;

using DorriRo_SDK.Models;
using Settings = DorriRo_SDK.Settings;

namespace DorriRo_3
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region private members
        /// <summary>
        /// Created in SetupDevices and null until then, so the properties that read it must not be
        /// used before InitializeApp has run.
        /// </summary>
        private GraphBuilderNET graphBuilder;
        private RecordGraphBuilderNET recordGraph;
        private DevicesManagerNET devicesManager;

        /// <summary>
        /// Set true only after BuildGraph succeeds in SetupDevices, and cleared by ReleaseWebcam
        /// once the graph is destroyed.
        /// </summary>
        private bool hasWebcam = false;
        private bool offlineMode = false;

        private bool autoLogin = false;
        private bool autoChannel = false;
        private Feed selectedFeed = null;

        private int autoVideoID = 0;
        private string autoStory = "";
        private string autoActivity = "";
        private bool autoPreview = false;

        private List<Story> stories = new List<Story>();
        private List<RemoteClass> classes = new List<RemoteClass>();

        /// <summary>
        /// When true, the 960x540 record profile is chosen instead of 640x480, and building and
        /// releasing the webcam graph are both skipped.
        /// </summary>
        private bool useRealSense = false;

        private Story selectedStory;

        #endregion

        public bool ShutdownRequested;

        #region properties

        public string AppName {
            get {
                return "DorriRo Plus";
            }
        }

        /// <summary>
        /// Contains internal log (DorriRo Plus.log) and BranoVio log (BranoVio.log)
        /// </summary>
        public string MyAppTempDir {
            get {
                // GetTempPath already ends with a backslash, and one is added here too, so callers
                // append file names directly, for example the temp folder plus DorriRo
                // Plus\crash.log.
                return System.IO.Path.GetTempPath() + AppName + "\\";
            }
        }

        /// <summary>
        /// GraphBuilder will be used for preview and record video
        /// </summary>
        public GraphBuilderNET GraphBuilder {
            get { return graphBuilder; }
        }

        /// <summary>
        /// RecordGraph will be used when generate movie file
        /// </summary>
        public RecordGraphBuilderNET RecordGraph {
            get { return recordGraph; }
        }

        /// <summary>
        /// DevicesManager retrieves devices driver names
        /// </summary>
        public DevicesManagerNET DevicesManager {
            get { return devicesManager; }
        }

        public bool IsMicAvailalbe { get; set; }

        /// <summary>
        /// Has a webcam available and built its graph
        /// </summary>
        public bool HasWebcam {
            get {   return hasWebcam;       }
            set {   hasWebcam = value;      }
        }

        public bool OfflineMode {
            get {   return offlineMode;     }
            set {   offlineMode = value;    }
        }

        public bool AutoLogin {
            get {   return autoLogin;       }
        }

        public bool AutoChannel {
            get {   return autoChannel;     }
        }

        public Feed SelectedFeed {
            get { return selectedFeed; }
            set { selectedFeed = value; }
        }

        public int AutoVideoID {
            get { return autoVideoID; }
        }

        public string AutoStory {
            get { return autoStory; }
        }

        public string AutoActivity {
            get { return autoActivity; }
        }

        public bool AutoPreview {
            get {   return autoPreview;     }
        }

        public string ResourcesDir {
            // Ends with a backslash so resource file names can be appended by plain concatenation.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources") + @"\";  }
        }

        public WriteableBitmap WebcamFrame {
            // Reads through GraphBuilder, so it throws a NullReferenceException if SetupDevices
            // never created the graph.
            get {   return GraphBuilder.FrameObserver.Frame;    }
        }

        public BitmapImage Logo { get; set; }
        public BitmapImage ImageNA { get; set; }

        public List<Story> Stories {
            get {
                return stories;
            }
            set {
                // The value is also handed to the main window's view model; the as cast yields
                // null if MainWindow is not a MainWindow, and the access after it then throws.
                stories = value;
                (MainWindow as MainWindow).ViewModel.Stories = value;
            }
        }

        public List<RemoteClass> Classes {
            get {
                return classes;
            }
            set {
                classes = value;
            }
        }

        public Story SelectedStory {
            get {   return selectedStory;   }
            set {
                // Also pushed to the main window's view model, which needs the main window to
                // exist already.
                selectedStory = value;
                (MainWindow as MainWindow).ViewModel.SelectedStory = value;
            }
        }

        public Project CurrentProject { get; set; }
        /// <summary>
        /// Keep track of speak project for speak more tool.
        /// </summary>
        public NewsMaker2.Models.Project SpeakProject { get; set; }

        public string CrashCheckFile {
            // Lives in the same temp folder as the logs.
            get { return MyAppTempDir + "crash.log"; }
        }

        /// <summary>
        /// FrameObserver gets frame buffers from GraphBuilder.
        /// </summary>
        public FrameObserverNET FrameObserver {
            get { return GraphBuilder.FrameObserver; }
        }

        /// <summary>
        /// Display font.
        /// </summary>
        public string DefaultFontName = "Arial";

        /// <summary>
        /// Set again to 640 x 480 before the webcam graph is built, and logged at the end of
        /// InitializeApp.
        /// </summary>
        public int WebcamWidth = 640;
        public int WebcamHeight = 480;

        public bool UseTransparentWin = true;
        #endregion

        public void InitializeApp(BackgroundWorker worker, Window parent) {
            // Runs first so that every later Trace line written during startup goes to the fresh
            // log file.
            InitializeLogFiles();

            // Loaded before anything below reads SavePath or the saved device names.
            Settings.Instance.Load();

            // Creation failures are only traced; the second existence check below is what tells
            // the user.
            if (!Directory.Exists(Settings.Instance.SavePath)) {
                try {
                    Directory.CreateDirectory(Settings.Instance.SavePath);
                }
                catch (Exception ex) {
                    Trace.WriteLine("Failed to createDirectory: " + Settings.Instance.SavePath);
                }
            }

            if (!Directory.Exists(Globals.Instance.CommonAppDataFolder)) {
                try {
                    Directory.CreateDirectory(Globals.Instance.CommonAppDataFolder);
                }
                catch (Exception ex) {
                    Trace.WriteLine("Failed to createDirectory: " + Globals.Instance.CommonAppDataFolder);
                }
            }

            if (!Directory.Exists(Globals.Instance.MyAppDataFolder)) {
                try {
                    Directory.CreateDirectory(Globals.Instance.MyAppDataFolder);
                }
                catch (Exception ex) {
                    Trace.WriteLine("Failed to createDirectory: " + Globals.Instance.MyAppDataFolder);
                }
            }

            // This is true only if the folder was missing and could not be created. The dialog
            // goes through Dispatcher.Invoke because this method runs on the worker's thread, and
            // startup waits until the user presses OK.
            if (!Directory.Exists(Settings.Instance.SavePath)) {
                //err: project location not found
                Dispatcher.Invoke(new Action(() =>
                    {
                        new MyDialog(Utils.Localize.Instance.Translate("Projects location not found. Please select a valid folder for projects location."),
                            AppName + Utils.Localize.Instance.Translate(" Error"), MessageBoxButton.OK) { Owner = parent }.ShowDialog();
                    }));
            }
            
            Trace.WriteLine("Initialize Video & Audio");
            worker.ReportProgress(50, "Initialize Video & Audio");

            // Device setup also runs on the UI thread. Any exception, including the one thrown
            // when no webcam exists, is reported through HandleException, and startup then goes on
            // without a webcam graph.
            Dispatcher.Invoke(new Action(() =>
                {
                    try {
                        Trace.WriteLine("Setup Devices");
                        SetupDevices();
                    }
                    catch (Exception ex) {
                        HandleException(ex, "SetupDevices", parent);
                    }
                }));

            Trace.WriteLine("Camera size: " + WebcamWidth + " x " + WebcamHeight);

            // Runs whether or not device setup succeeded.
            NewsMaker2.Models.SegmentTypes.Instance.Init();
        }

        private void SetupDevices() {
            Trace.WriteLine("SetupDevices");
            // A new manager replaces any earlier one; query failures are traced and setup
            // continues.
            devicesManager = new DevicesManagerNET();

            try {
                devicesManager.QueryVideoDevices();
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.ToString());
            }

            try {
                devicesManager.QueryAudioDevices();
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.ToString());
            }

            Trace.WriteLine("video devices: " + devicesManager.GetVideoDevicesName().Count);
            foreach (string videoName in devicesManager.GetVideoDevicesName()) {
                Trace.WriteLine("\t" + videoName);
            }

            // The record graph uses the same devices manager and takes its output profile from the
            // Profiles folder beside the executable.
            recordGraph = new RecordGraphBuilderNET(devicesManager);

            if (useRealSense) {
                recordGraph.SetProfileFile(AppDomain.CurrentDomain.BaseDirectory + @"Profiles\wmv_960x540.prx");
            }
            else {
                recordGraph.SetProfileFile(AppDomain.CurrentDomain.BaseDirectory + @"Profiles\wmv_640x480.prx");
            }

            graphBuilder = new GraphBuilderNET(devicesManager);
            graphBuilder.EnableVideoRenderer(Settings.Instance.UseVMR9);

            List<string> audioNames = devicesManager.GetAudioDevicesName();
            List<string> videoNames = devicesManager.GetVideoDevicesName();

            if (videoNames.Count > 0) {
                // A saved device that is no longer present falls back to the first one listed, and
                // that choice is written back into Settings.
                if (!videoNames.Contains(Settings.Instance.VideoDevice)) {
                    Settings.Instance.VideoDevice = videoNames[0];
                }
                graphBuilder.SetVideoDevice(Settings.Instance.VideoDevice);
                Trace.WriteLine("Use webcam device: " + Settings.Instance.VideoDevice);
            }
            else {
                // Thrown before the audio device is chosen, so with no webcam the record graph
                // never gets an audio device and hasWebcam stays false.
                throw new Exception("No webcam device found on the system!");
            }

            if (audioNames.Count > 0) {
                if (!audioNames.Contains(Settings.Instance.AudioDevice)) {
                    Settings.Instance.AudioDevice = audioNames[0];
                }
                recordGraph.SetAudioDevice(Settings.Instance.AudioDevice);
                Trace.WriteLine("Use audio device: " + Settings.Instance.AudioDevice);
            }
            else {
                // A missing audio device only brings up a warning; setup continues and the webcam
                // graph is still built.
                MyDialog.ShowDialog("No Audio Device", "No audio device found on the system! Please check your system settings.",
                                MessageBoxButton.OK, null, 0);
            }

            if (!useRealSense) {
                WebcamWidth = 640;
                WebcamHeight = 480;
                // The fixed 640 x 480 size matches the 640 x 480 record profile chosen above.
                graphBuilder.BuildGraph(WebcamWidth, WebcamHeight);
                hasWebcam = true;
            }
        }

        /// <summary>
        /// Traces the error, submits the title and full exception text to BugsAPI with the account
        /// token and current version, then shows a translated modal dialog. The submission comes
        /// before the dialog, so it does not wait on the user.
        /// </summary>
        public void HandleException(Exception ex, string title, Window owner) {
            Trace.WriteLine(ex.Message);
            Trace.WriteLine(ex.ToString());

            BugsAPI bugs = new BugsAPI(Account.Instance.Token, Utils.AutoUpdate.Instance.GetCurrentVersion());
            bugs.Submit(title, ex.Message + "\r\n" + ex.ToString());

            string msg = Utils.Localize.Instance.Translate(AppName + " has encountered the following error:") + "\r\n";
            msg += Utils.Localize.Instance.Translate(ex.Message) + "\r\n";

            MyDialog dlg = new MyDialog(msg, Utils.Localize.Instance.Translate(title), MessageBoxButton.OK);
            // Without an owner the dialog is centred on the screen instead.
            if (owner != null) {
                dlg.Owner = owner;
            }
            else {
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            dlg.ShowDialog();
        }

        /// <summary>
        /// Releases camera (stops graph, destroys graph)
        /// </summary>
        public void ReleaseWebcam() {
            // In RealSense mode no webcam graph was built, so there is nothing to release.
            if (useRealSense) {
                return;
            }

            if (hasWebcam) {
                try {
                    Trace.WriteLine("ReleaseWebcam");
                    // Stop comes before destroy; if either one throws, the exception is traced and
                    // hasWebcam stays true.
                    GraphBuilder.StopGraph();
                    Trace.WriteLine("Graph stopped");
                    GraphBuilder.DestroyGraph();
                    Trace.WriteLine("Graph destroyed");
                    hasWebcam = false;
                }
                catch (Exception ex) {
                    Trace.WriteLine(ex.ToString());
                }
            }
        }

        private void InitializeLogFiles() {
            // The first entry is the live trace log; the other two names are only backed up and
            // cleared here.
            string[] logNames = { MyAppTempDir + AppName + ".log", MyAppTempDir + "BranoVio.log", MyAppTempDir + "IFXTrack.log" };
            //Backup & delete previous logs
            foreach (string logName in logNames) {
                if (File.Exists(logName)) {
                    try {
                        // Copying with overwrite keeps exactly one previous run as .bak; any
                        // failure leaves that log in place without notice.
                        File.Copy(logName, logName + ".bak", true);
                        File.Delete(logName);
                    }
                    catch (Exception ex) {
                    }
                }
            }

            try {
                if (!Directory.Exists(MyAppTempDir)) {
                    // The folder must exist before the listener opens its file; on a first run the
                    // backup loop above finds nothing.
                    Directory.CreateDirectory(MyAppTempDir);
                }
                TextWriterTraceListener textListener = new TextWriterTraceListener(logNames[0]);
                // AutoFlush writes each trace line at once, so the log stays complete even if the
                // process dies.
                Trace.AutoFlush = true;
                Trace.Listeners.Add(textListener);
            }
            catch (Exception ex) {
            }
        }

        public void SubmitError(Window owner, bool backupFiles = false) {
            ProgressForm form = new ProgressForm("Submit Error", "Sending error report, please wait...");

            // Set only in the work action's catch, and read after the modal form returns to choose
            // between the failure and success messages.
            bool error = false;

            form.Work += new Action(() =>
            {
                try {
                    string strName = MyAppTempDir + AppName + ".log";
                    string strNameFX = MyAppTempDir + "BranoVio.log";

                    if (backupFiles) {
                        string strNameBak = MyAppTempDir + AppName + ".log.bak";
                        string strNameFXBak = MyAppTempDir + "BranoVio.log.bak";
                        string strNameIFXBak = MyAppTempDir + "IFXTrack.log.bak";
                    }
                }
                catch (Exception ex) {
                    error = true;
                    Utils.Logger.Instance.Log(ex.Message);
                }
            });

            form.Owner = owner;
            form.ShowDialog();

            if (error) {
                new MyDialog(Utils.Localize.Instance.Translate("Error report submission failed. Please try again later."), Utils.Localize.Instance.Translate("Error Report"), MessageBoxButton.OK) { Owner = owner }.ShowDialog();
            }
            else {
                new MyDialog(Utils.Localize.Instance.Translate("Error Report submitted successfully."), Utils.Localize.Instance.Translate("Error Report"), MessageBoxButton.OK) { Owner = owner }.ShowDialog();
            }
        }

        public void StartCamera() {
            try {
                // Face tracking is switched on before the graph runs. Any failure, including a
                // graph that was never built, is caught, and the user is asked to pick another
                // camera.
                GraphBuilder.FrameObserver.FaceTracking = true;
                GraphBuilder.RunGraph();
            }
            catch (Exception ex) {
                MyDialog.ShowDialog("Start camera failed", "Please select another camera from Devices Setup", MessageBoxButton.OK, null, 0);

                Trace.WriteLine(ex.ToString());
            }
        }

        public void StopCamera() {
            try {
                // Failures are only traced; unlike ReleaseWebcam, this keeps the graph and leaves
                // hasWebcam unchanged.
                GraphBuilder.StopGraph();
            }
            catch (Exception ex) {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }
    }
}
