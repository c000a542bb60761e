/*
 * Drives the record page for one project scene. A single State value decides which buttons are
 * shown or enabled, and every change re-announces all of those flags. Recording runs in a fixed
 * order: PrepareRecord builds the capture graph, StartRecord runs the graph and the engine, and
 * StopRecord writes the collected face samples and readies playback. While hooked, the camera
 * frame handlers feed live face data into the engine and record samples, and they stay idle during
 * playback. A background poll checks the project's remote folder for scene files that are missing
 * locally or newer than the local copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using BranoVio;
using DorriRo_SDK.Models;
using WPFEffects;
using FileServerSDK.Models;
using FileServerSDK;
using System.IO;
using System.Windows.Media.Animation;
using DorriRo_3.Views.Controls;

namespace DorriRo_3.ViewModels
{
    public class PageRecordViewModel : NotifyPropertyChanged
    {
        public Project Project { get { return project; } set { project = value; OnPropertyChanged("Project"); } }

        public UIState State { 
            get { return state; }
            // Every derived enable and visibility flag is computed from state, so each change
            // re-announces them all through UpdateUI.
            set { 
                state = value;
                UpdateUI();
            }
        }
        public Visibility RecordVisibility
        {
            get { return state == UIState.Recording ? Visibility.Hidden : Visibility.Visible; }
        }
        public bool PreviewEnabled
        {
            get { return state == UIState.Stopped; }
        }
        public bool RecordEnabled
        {
            // Cut scenes can never be recorded. Playing needs a finished recording unless the
            // scene is a cut scene.
            get { return scene != null && !scene.Scene.IsCutScene && state == UIState.Stopped; }
        }
        public Visibility StopRecordVisibility
        {
            get { return state == UIState.Recording ? Visibility.Visible : Visibility.Hidden; }
        }
        public bool PlayEnabled
        {
            get { return state == UIState.Stopped && scene != null && (scene.IsRecorded || scene.Scene.IsCutScene); }
        }
        public bool ListScenesEnabled
        {
            // The scene list stays usable while playing but is locked during recording.
            get { return state == UIState.Stopped || state == UIState.Playing; }
        }
        public Visibility PlayVisibility
        {
            get { return state == UIState.Playing ? Visibility.Hidden : Visibility.Visible; }
        }
        public Visibility StopVisibility
        {
            get { return state == UIState.Playing ? Visibility.Visible : Visibility.Hidden; }
        }
        public Visibility WebcamVisibility
        {
            get { return state == UIState.Playing ? Visibility.Hidden : Visibility.Visible; }
        }
        public ProjectScene Scene 
        { 
            get { return scene; }
            set { 
                scene = value;
                // The engine is cached from the scene for the handlers and stop methods; setting
                // null keeps the previous engine.
                if (scene != null)
                    engine = scene.Engine;
                UpdateUI();
            }
        }

        private App app { get { return Application.Current as App; } }

        private UIState state;
        private Project project;
        private ProjectScene scene;
        private Engine engine;
        /// <summary>
        /// Face samples gathered while recording, written to the scene's face file on stop.
        /// </summary>
        private FaceStream faceStream = new FaceStream();
        /// <summary>
        /// True while PrepareRecord builds the capture graph; StartRecord waits on it.
        /// </summary>
        private bool preparingRecord;

        private void UpdateUI()
        {
            OnPropertyChanged("RecordVisibility");
            OnPropertyChanged("StopRecordVisibility");
            OnPropertyChanged("RecordEnabled");
            OnPropertyChanged("PlayVisibility");
            OnPropertyChanged("PlayEnabled");
            OnPropertyChanged("StopVisibility");
            OnPropertyChanged("WebcamVisibility");
            OnPropertyChanged("PreviewEnabled");
            OnPropertyChanged("ListScenesEnabled");
        }

        public void PrepareRecord()
        {
            // If building throws, the flag stays true, and StartRecord then throws after its wait.
            preparingRecord = true;
            // Earlier samples are dropped so the face file holds only this take.
            faceStream.Clear();
            Trace.WriteLine("PrepareRecord outputFile: " + scene.OutputFile);
            DateTime startTime = DateTime.Now;
            // Builds a 640x480 capture into the scene's output file, then sets the GraphBuilder
            // frame observer as its source.
            app.RecordGraph.BuildCaptureGraphVirtualCam(640, 480, scene.OutputFile);
            FrameObserverNET frameObserver = app.GraphBuilder.FrameObserver;
            app.RecordGraph.SetSourcePipe(frameObserver);
            Trace.WriteLine("BuildCaptureGraph time: " + (DateTime.Now - startTime).TotalSeconds);
            preparingRecord = false;
        }

        public void StartRecord()
        {
            // Waits at most 1000 × 5 ms, about 5 seconds, for a preparation still in progress,
            // then throws rather than running an unbuilt graph.
            if (preparingRecord)
            {
                Trace.WriteLine("recording not ready, wait...");
                for (int i = 0; i < 1000; i++)
                    System.Threading.Thread.Sleep(5);
            }
            if (preparingRecord)
                throw new Exception("Recording not ready");
            // Runs the capture graph, then the engine, then switches state so the buttons refresh.
            app.RecordGraph.RunCaptureGraph();
            scene.Engine.Run();
            State = UIState.Recording;
        }

        public void StopRecord()
        {
            Trace.WriteLine("StopRecord");
            
            // Stops capture and the engine, writes the face samples, then sets the scene up for
            // playback.
            app.RecordGraph.StopCaptureGraph();
            Trace.WriteLine("CaptureGraph stopped");
            engine.Stop();
            
            Trace.WriteLine("engine stopped");
                faceStream.Serialize(scene.FaceFile);

                scene.InitPlayback();
                // With background audio, the audio is rebuilt. Without a face playback layer, the
                // end of the audio graph is the only completion signal, so it is relayed to the
                // scene's PlaybackCompleted with null arguments.
                if (engine.BackgroundAudioTracks.Count > 0)
                {
                    engine.RebuildBackgroundAudio();
                    //background audio is the only audio track
                    if (engine.GetLayerByType<FacePlaybackLayer>() == null)
                    {
                        var audio = engine.AudioTimeline;
                        audio.OnGraphCompleted += () =>
                        {
                            if (scene.PlaybackCompleted != null)
                                scene.PlaybackCompleted(null, null);
                        };
                    }
                }
            State = UIState.Stopped;
        }

        private void PreviewFrameObserver_FrameProcessed(double frameTime)
        {
            // Both frame handlers do nothing without an engine or during playback, so live camera
            // data never reaches a playing engine.
            if (engine == null)
                return;
            if (engine.PlaybackMode)
                return;

            // Live face state is read from the GraphBuilder observer, while the recording flag and
            // the stored corners come from app.FrameObserver.
            engine.HasFace = app.GraphBuilder.FrameObserver.HasFace;
            engine.FaceTransform = app.GraphBuilder.FrameObserver.FaceTransform;
            engine.FaceRect = app.GraphBuilder.FrameObserver.FaceRect;
            
            if (app.FrameObserver.Recording)
            {
                // Each sample keeps the frame time, the face flag and the four corner points.
                FaceData face = new FaceData();
                face.Time = frameTime;
                face.HasFace = app.FrameObserver.HasFace;
                for (int i = 0; i < 4; i++)
                    face.corners[i] = app.FrameObserver.FaceCorners[i];
                faceStream.Add(face);
            }
        }

        private void FrameObserver_FrameUpdated(double frameTime)
        {
            if (engine == null)
                return;
            if (engine.PlaybackMode)
                return;
            // In live mode, Update is called with 0 on every camera frame.
            engine.Update(0);
        }

        public void HookFrameEvents()
        {
            // Each call adds the handlers again, so Hook and Unhook must be paired one to one, or
            // each frame is handled more than once.
            app.GraphBuilder.FrameObserver.FrameProcessed += PreviewFrameObserver_FrameProcessed;
            app.GraphBuilder.FrameObserver.FrameUpdated += FrameObserver_FrameUpdated;
        }

        public void UnhookFrameEvents()
        {
            app.GraphBuilder.FrameObserver.FrameProcessed -= PreviewFrameObserver_FrameProcessed;
            app.GraphBuilder.FrameObserver.FrameUpdated -= FrameObserver_FrameUpdated;
        }

        public void StartPlayback()
        {
            // PlaybackMode makes both frame handlers return early, so the camera stops driving the
            // engine.
            engine.PlaybackMode = true;
            engine.Run();
            State = UIState.Playing;
        }

        public void StopPlayback()
        {
            if (engine == null)
                return;
            try
            {
                // Rewinds to 0 and leaves playback mode. On any failure the error is traced and
                // State keeps its old value.
                engine.Stop();
                engine.Seek(0);
                engine.PlaybackMode = false;
                State = UIState.Stopped;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StopPlayback failed: " + ex.Message + "\r\n" + ex.ToString());
            }
        }
        
        private void ScanProjectChanges()
        {
            // Lists the remote folder with the account token and maps each file name to its
            // creation time; a repeated name keeps the last entry.
            string fileServer = project.FileServer;
            string remoteFolder = project.RemoteFolder;
            var api = new FolderAPI(fileServer, DorriRo_SDK.Account.Instance.Token);
            var remoteFiles = api.GetListOfFiles(remoteFolder);

            var remoteFileTimes = new Dictionary<string, DateTime>();
            foreach (RemoteFileInfo rfi in remoteFiles)
                remoteFileTimes[rfi.Name] = rfi.CreatedTime;

            // The loop variable hides the scene field, so every project scene is checked, not only
            // the selected one.
            foreach (var scene in project.Scenes)
            {
                string filename = System.IO.Path.GetFileName(scene.OutputFile);
                // A scene matches remotely under its own file name or under the same name with
                // .mp4, so a.xyz is looked up as a.xyz and a.mp4.
                string filenameMp4 = System.IO.Path.ChangeExtension(filename, ".mp4");

                // A missing local file is downloadable if either name exists remotely; an existing
                // one only if a remote copy was created after its last write. IsDownloadable is
                // only ever set to true here, never cleared.
                if (!File.Exists(scene.OutputFile))
                {
                    if (remoteFileTimes.ContainsKey(filename) || remoteFileTimes.ContainsKey(filenameMp4))
                        scene.IsDownloadable = true;
                }
                else
                {
                    var localFileTime = File.GetLastWriteTimeUtc(scene.OutputFile);
                    if (remoteFileTimes.ContainsKey(filename) && remoteFileTimes[filename] > localFileTime)
                        scene.IsDownloadable = true;
                    else if (remoteFileTimes.ContainsKey(filenameMp4) && remoteFileTimes[filenameMp4] > localFileTime)
                        scene.IsDownloadable = true;
                }
            }
        }

        public void PollProjectChanges(BackgroundWorker workerPoll)
        {
            // Starting the clock 5 seconds back puts the first scan about 5 seconds in, with one
            // every 10 seconds after that.
            DateTime lastScanTime = DateTime.Now.AddSeconds(-5);
            TimeSpan secondsFromLastScan;

            while (!workerPoll.CancellationPending)
            {
                // The 100 ms sleep keeps cancellation responsive between scans, but a scan already
                // running must finish first.
                System.Threading.Thread.Sleep(100);

                secondsFromLastScan = DateTime.Now - lastScanTime;
                if (secondsFromLastScan.TotalSeconds >= 10)
                {
                    lastScanTime = DateTime.Now;
                    try
                    {
                        //Scan Project Changes
                        ScanProjectChanges();
                    }
                    catch (Exception ex)
                    {
                        // Scan failures are traced, and polling carries on.
                        Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
                    }
                }
            }
        }
    }
}
