/*
 * Builds and drives a preview that plays every scene of a Project in sequence on a
 * PreviewAllTimeline. SetupTimeline runs on a BackgroundWorker thread and hands all engine work to
 * the UI dispatcher one scene at a time, adding each scene's engine with its start time. It then
 * appends casting and credit scenes through SetupCastingAndCreditScenes. Consecutive engines
 * sharing the same background music are grouped; each group gets a BackgroundMusicPlayer and the
 * engines' own music is disabled, which ReleaseTimeline undoes. DownloadStoryAndProject fetches
 * the files and sets the Project that SetupTimeline reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Threading;
using System.Windows;

using BranoVio;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using DorriRo_3.Utils;
using WPFEffects;

namespace DorriRo_3.ViewModels
{
    public class PagePreviewViewModel : NotifyPropertyChanged, IPreviewViewModel
    {
        private Video video;
        private PreviewAllTimeline timeline = new PreviewAllTimeline();
        private Project project;

        public Video Video
        {
            get { return video; }
            set
            {
                video = value;
                OnPropertyChanged("Video");
            }
        }

        public PreviewAllTimeline Timeline { get { return this.timeline; } }

        /// <summary>
        /// PlayVisibility, PauseVisibility and StopEnabled are computed from timeline.State and
        /// have no setters, so bindings see new values only when UpdateUI raises their change
        /// events.
        /// </summary>
        public System.Windows.Visibility PlayVisibility
        {
            get { return this.timeline.State == TimelineState.Run ? Visibility.Collapsed : Visibility.Visible; }
        }

        public System.Windows.Visibility PauseVisibility
        {
            get { return this.timeline.State == TimelineState.Run ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool StopEnabled
        {
            get { return this.timeline.State == TimelineState.Run; }
        }

        public Project Project
        {
            get { return project; }
            set { project = value; }
        }

        public PagePreviewViewModel()
        {
        }

        public void Stop()
        {
            this.timeline.Stop();
            UpdateUI();
        }

        public void Play()
        {
            this.timeline.Run();
            UpdateUI();
        }

        public void Pause()
        {
            this.timeline.Pause();
            UpdateUI();
        }

        public void UpdateUI()
        {
            OnPropertyChanged("PlayVisibility");
            OnPropertyChanged("PauseVisibility");
            OnPropertyChanged("StopEnabled");
        }

        /// <summary>
        /// Meant for a worker that reports progress, with Project already set. dispatcher.Invoke
        /// waits for each createEngine delegate to finish, so scenes are handled strictly in order
        /// and the run state the delegates share is only touched from the UI thread.
        /// </summary>
        public virtual void SetupTimeline(Grid rootGrid, string resourcesDir, BackgroundWorker worker, Dispatcher dispatcher)
        {
            BitmapSource logoSource = null;

            worker.ReportProgress(0, "Setting up scenes...");

            List<ProjectScene> scenes = project.AllScenes;
            // Clearing both lists lets repeated setups start from an empty timeline; scene engines
            // that already exist are reused and only reattached.
            this.timeline.Engines.Clear();

            int progress = 0;
            string lastBackgroundMusic = "";
            List<WPFEffects.Engine> continuousEngines = new List<WPFEffects.Engine>();
            this.timeline.BackgroundMusicPlayers.Clear();

            foreach (ProjectScene projectScene in scenes)
            {
                // The delegate captures lastBackgroundMusic and continuousEngines from the method,
                // so the music-run state carries over from one scene's delegate to the next.
                Action createEngine = delegate()
                {
                    // Engine creation can only be done in the UI thread.
                    if (projectScene.Engine == null)
                    {
                        projectScene.Engine = new Engine(rootGrid);
                        projectScene.LoadLayout(logoSource);
                    }
                    else
                    {
                        projectScene.Engine.Attach(rootGrid);
                    }

                    // Scenes with no selected duration are attached and hidden but never join the
                    // timeline or a music run.
                    if (projectScene.Engine.SelectedDuration.TotalSeconds > 0)
                    {
                        // Each kept engine starts at the timeline's Duration as read before the
                        // engine is added, which places it right after the previous kept scene.
                        projectScene.Engine.StartTime = TimeSpan.FromSeconds(timeline.Duration);
                        Trace.WriteLine("Segment start: " + projectScene.Engine.StartTime + " duration: " + projectScene.Engine.SelectedDuration);
                        this.timeline.Engines.Add(projectScene.Engine);

                        // Show the subtitles, logo etc. in preview.
                        ColoredTextLayer subtitle = projectScene.Engine.GetLayerById<ColoredTextLayer>("subtitle");
                        if (subtitle != null)
                        {
                            subtitle.Show();
                        }
                        ImageLayer logo = projectScene.Engine.GetLayerById<ImageLayer>("logo");
                        if (logo != null)
                        {
                            logo.Show();
                        }

                        Engine engine = projectScene.Engine;
                        engine.PlaybackMode = true;

                        // Background music
                        string backgroundMusic = "";
                        // Only track key 1 is treated as background music here; a scene without
                        // that track has empty music and closes any open run.
                        if (engine.BackgroundAudioTracks.ContainsKey(1))
                        {
                            backgroundMusic = engine.BackgroundAudioTracks[1].FileName;
                        }

                        if (backgroundMusic == lastBackgroundMusic)
                        {
                            if (backgroundMusic != "")
                                continuousEngines.Add(engine);
                        }
                        else
                        {
                            // Only groups of more than one engine get a shared player; a lone
                            // engine keeps its own built-in music.
                            if (continuousEngines.Count > 1)
                            {
                                SortedDictionary<double, double> volumeEnvelope = new SortedDictionary<double, double>();
                                foreach (WPFEffects.Engine runEngine in continuousEngines)
                                {
                                    // Envelope keys are offsets from the group's first Start:
                                    // starts at 10, 14 and 20 give keys 0, 4 and 10, each holding
                                    // that engine's track 1 volume.
                                    volumeEnvelope[runEngine.Start - continuousEngines[0].Start] = runEngine.BackgroundAudioTracks[1].volume;
                                }
                                // The player spans the group from the first engine's Start to the
                                // last engine's End.
                                BackgroundMusicPlayer backgroundMusicPlayer = new BackgroundMusicPlayer(continuousEngines[0].BackgroundAudioTracks[1].FileName, continuousEngines[0].Start, continuousEngines.Last().End, volumeEnvelope);
                                this.timeline.BackgroundMusicPlayers.Add(backgroundMusicPlayer);

                                // Disable built-in music track to allow crossfading.
                                foreach (Engine runEngine in continuousEngines)
                                {
                                    runEngine.DisableMusic = true;
                                    runEngine.RebuildBackgroundAudio();
                                }
                            }
                            continuousEngines.Clear();
                            if (backgroundMusic != "")
                                continuousEngines.Add(engine);
                        }

                        // Updated only for engines that joined the timeline, so a zero-length
                        // scene between two scenes with the same music does not split their group.
                        lastBackgroundMusic = backgroundMusic;
                    }

                    // Every scene engine ends hidden; the current engine is shown once setup
                    // finishes.
                    projectScene.Engine.Hide();
                };
                dispatcher.Invoke(createEngine);

                ++progress;
                if (scenes.Count > 0)
                {
                    // Integer percentage; for example, the third of eight scenes reports 37.
                    worker.ReportProgress(progress * 100 / scenes.Count);
                }
                Thread.Sleep(20);
            }

            // The group still open after the loop is closed here only when its music differs from
            // the story's music. Otherwise it stays in continuousEngines, and the casting and
            // credit engines, which use the story's music, are appended to it so one player covers
            // them all.
            if (lastBackgroundMusic != project.Story.BackgroundMusic)
            {
                if (continuousEngines.Count > 1)
                {
                    SortedDictionary<double, double> volumeEnvelope = new SortedDictionary<double, double>();
                    foreach (WPFEffects.Engine runEngine in continuousEngines)
                    {
                        volumeEnvelope[runEngine.Start - continuousEngines[0].Start] = runEngine.BackgroundAudioTracks[1].volume;
                    }
                    BackgroundMusicPlayer backgroundMusicPlayer = new BackgroundMusicPlayer(continuousEngines[0].BackgroundAudioTracks[1].FileName, continuousEngines[0].Start, continuousEngines.Last().End, volumeEnvelope);
                    this.timeline.BackgroundMusicPlayers.Add(backgroundMusicPlayer);

                    // Disable built-in music track to allow crossfading.
                    foreach (Engine runEngine in continuousEngines)
                    {
                        runEngine.DisableMusic = true;
                        runEngine.RebuildBackgroundAudio();
                    }
                }
                continuousEngines.Clear();
            }
            Trace.WriteLine("backgroundAudio: " + this.timeline.BackgroundMusicPlayers.Count());

            SetupCastingAndCreditScenes(rootGrid, worker, dispatcher, continuousEngines, logoSource);

            // Both steps run after all engines and players are in place; showing the engine goes
            // through the dispatcher because it touches UI elements.
            this.timeline.SelectCurrentMusic();
            dispatcher.Invoke(new Action(() => { this.timeline.CurrentEngine.Show(); }));

            Trace.WriteLine("timeline Engines Count: " + this.timeline.Engines.Count + " Duration: " + this.timeline.Duration);
        }

        /// <summary>
        /// Returns the timeline's engines to editing use. Start times are reset to zero, and
        /// built-in music is restored where a group player had disabled it. The subtitle and logo
        /// layers shown for the preview are hidden again and playback mode is turned off. Finally
        /// the preview grid's children are cleared.
        /// </summary>
        public void ReleaseTimeline(Grid preview)
        {
            foreach (WPFEffects.Engine engine in this.Timeline.Engines)
            {
                engine.StartTime = TimeSpan.FromSeconds(0);

                if (engine.DisableMusic)
                {
                    engine.DisableMusic = false;
                    engine.RebuildBackgroundAudio();
                }

                ColoredTextLayer subtitle = engine.GetLayerById<ColoredTextLayer>("subtitle");
                if (subtitle != null)
                {
                    subtitle.Hide();
                }
                ImageLayer logo = engine.GetLayerById<ImageLayer>("logo");
                if (logo != null)
                {
                    logo.Hide();
                }
                engine.PlaybackMode = false;
            }
            preview.Children.Clear();
        }

        /// <summary>
        /// Runs the steps in order: story files, story XML, project files, then loading the
        /// project. If cancellation is found after either download the method returns early and the
        /// current Project is left unchanged. The local copy lives under the settings' SavePath, in
        /// a folder named by the project ID.
        /// </summary>
        public virtual void DownloadStoryAndProject(Story story, RemoteProject remoteProject, BackgroundWorker worker)
        {
            String savePath = System.IO.Path.Combine(DorriRo_SDK.Settings.Instance.SavePath, remoteProject.ProjectID.ToString());

            story.DownloadFiles(worker, Account.Instance.Token, "Act");
            if (worker.CancellationPending)
                return;
            story.LoadXML();

            ProjectSync projectSync = new ProjectSync(remoteProject, savePath);
            projectSync.DownloadAndTranscode(worker, null);
            if (worker.CancellationPending)
                return;
            project = new Project(story, savePath);
            project.Load(Account.Instance.PhotoUnknown);
        }

        /// <summary>
        /// Appends one six-second casting scene for each story character that has a recorded scene,
        /// then a three-second scene per credit line, each starting at the timeline's current
        /// Duration. Engines given the story's background music join continuousEngines, which may
        /// already hold the last scene group from SetupTimeline, and that whole group becomes one
        /// player at the end.
        /// </summary>
        private void SetupCastingAndCreditScenes(Grid rootGrid, BackgroundWorker worker, Dispatcher dispatcher, List<WPFEffects.Engine> continuousEngines, BitmapSource logoSource)
        {
            // Get the recorded scenes to the character scene.
            List<ProjectScene> recordedScenes = project.Scenes.Where(scene => scene.IsRecorded).ToList();

            foreach (var character in project.Story.Characters)
            {
                // Find the scene of the actor.
                ProjectScene selectedScene = null;
                double maxDuration = 0;
                foreach (ProjectScene scene in recordedScenes)
                {
                    // Takes a recorded scene of this character if it is longer than the current
                    // pick, but stops replacing once the pick reaches 6 s. Durations 3, 5, 7 end
                    // on 7, while 7 then 9 keeps 7. maxDuration is taken from the chosen scene's
                    // engine Duration.
                    if (scene.Scene.MainCharacter == character && scene.IsRecorded && scene.Duration > maxDuration && maxDuration < 6)
                    {
                        selectedScene = scene;
                        maxDuration = scene.Engine.Duration.TotalSeconds;
                    }
                }

                if (selectedScene != null)
                {
                    Action loadCastingScene = delegate
                    {
                        // The casting scene gets its own character engine, built from the scene
                        // layout and then detached. It reaches the timeline only as the
                        // ProcessLayer's EffectEngine.
                        ProjectScene castingScene = new ProjectScene(project, selectedScene.Scene);
                        castingScene.IsCastingScene = true;
                        Engine engineCharacter = castingScene.Engine = new Engine(rootGrid);
                        castingScene.LoadLayout(null);
                        castingScene.Engine.PlaybackMode = true;
                        castingScene.Engine.Detach();

                        // Attach the behind-the-scene scriptlet and set ProcessLayer.EffectEngine to engineCharacter.
                        Engine engineProcess = new Engine(rootGrid);
                        engineProcess.ApplyScriptlet(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scriptlets", "behindscene.scriptlet"));
                        engineProcess.PlaybackMode = true;

                        // Background music
                        if (project.Story.BackgroundMusic != "")
                        {
                            engineProcess.SetBackgroundAudio(1, project.Story.BackgroundMusic, 6, 1, true);
                            // The casting engine joins the music group only when the story has
                            // background music.
                            continuousEngines.Add(engineProcess);
                        }

                        ProcessLayer processLayer = engineProcess.GetLayerByType<ProcessLayer>();
                        if (processLayer != null)
                        {
                            processLayer.EffectEngine = castingScene.Engine;
                            castingScene.Engine.Show();
                        }

                        // The scriptlet's raw input layer is fed the character engine's playback
                        // frames: from a face playback layer if there is one, otherwise from a
                        // video playback layer. With neither layer it gets no source.
                        RawLayer processInput = engineProcess.GetLayerByType<RawLayer>();
                        if (processInput != null)
                        {
                            FacePlaybackLayer facePlaybackLayer = engineCharacter.GetLayerByType<FacePlaybackLayer>();
                            if (facePlaybackLayer != null)
                            {
                                processInput.Source = facePlaybackLayer.TimelineBuilder.FrameObserver.Frame;
                            }
                            else
                            {
                                VideoPlaybackLayer videoPlaybackLayer = engineCharacter.GetLayerByType<VideoPlaybackLayer>();
                                if (videoPlaybackLayer != null)
                                {
                                    processInput.Source = videoPlaybackLayer.TimelineBuilder.FrameObserver.Frame;
                                }
                            }
                        }

                        String actorName = project.Castings.Where(casting => casting.Character == character).Select(casting => casting.ActorName).FirstOrDefault();
                        // A character with no casting shows an empty name after "by".
                        if (actorName == null)
                            actorName = "";

                        TextLayer castingText = engineProcess.GetLayerById<TextLayer>("castingText");
                        if (castingText != null)
                        {
                            castingText.Text = character.Name + " by " + actorName;
                        }

                        // Make six seconds long.
                        engineProcess.Duration = TimeSpan.FromSeconds(6);

                        engineProcess.StartTime = TimeSpan.FromSeconds(timeline.Duration);

                        if (logoSource != null)
                        {
                            int width = 64;
                            // The logo is scaled to 64 px wide, keeping its aspect ratio with
                            // integer math, so a 200x100 image becomes 64x32.
                            int height = width * logoSource.PixelHeight / logoSource.PixelWidth;
                            ImageLayer logo = new ImageLayer(engineCharacter, logoSource, new Rect(24, 20, width, height));
                            engineProcess.AddLayer(logo);
                            logo.ID = "logo";
                        }

                        // The process engine replaces the character engine on the casting scene
                        // and is the engine the timeline plays.
                        castingScene.Engine = engineProcess;
                        this.timeline.Engines.Add(castingScene.Engine);

                        castingScene.Engine.Hide();
                    };
                    dispatcher.Invoke(loadCastingScene);
                }
                else
                {
                    Trace.WriteLine("No credit scene for " + character.Name);
                }
            }

            // Add credits to the timeline.
            dispatcher.Invoke(new Action(() =>
            {
                // Each credit engine's StartTime is read after the previous one was added, so
                // credits follow each other in list order.
                foreach (String credit in project.Story.Credits)
                {
                    WPFEffects.Engine engine = new WPFEffects.Engine(rootGrid);
                    engine.ApplyScriptlet(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scriptlets", "credits.scriptlet"));
                    ColoredTextLayer layer = engine.GetLayerByType<ColoredTextLayer>();
                    layer.Text = credit;
                    engine.PlaybackMode = true;
                    engine.Duration = TimeSpan.FromSeconds(3);
                    engine.StartTime = TimeSpan.FromSeconds(timeline.Duration);
                    this.timeline.Engines.Add(engine);

                    // Background music
                    if (project.Story.BackgroundMusic != "")
                    {
                        engine.SetBackgroundAudio(1, project.Story.BackgroundMusic, 6, 1, true);
                        continuousEngines.Add(engine);
                    }
                }
            }));

            // Unlike the scene loop, a group of a single engine also gets a player here. Keys are
            // offsets from the group's first Start, and the built-in music of every grouped engine
            // is disabled.
            if (continuousEngines.Count > 0)
            {
                SortedDictionary<double, double> volumeEnvelope = new SortedDictionary<double, double>();
                foreach (WPFEffects.Engine engine in continuousEngines)
                {
                    volumeEnvelope[engine.Start - continuousEngines[0].Start] = engine.BackgroundAudioTracks[1].volume;
                }
                BackgroundMusicPlayer backgroundMusicPlayer = new BackgroundMusicPlayer(continuousEngines[0].BackgroundAudioTracks[1].FileName, continuousEngines[0].Start, continuousEngines.Last().End, volumeEnvelope);
                this.timeline.BackgroundMusicPlayers.Add(backgroundMusicPlayer);

                // Disable built-in music track to allow crossfading.
                foreach (Engine engine in continuousEngines)
                {
                    engine.DisableMusic = true;
                    engine.RebuildBackgroundAudio();
                }
            }
            continuousEngines.Clear();
            Trace.WriteLine("timeline Duration: " + this.timeline.Duration);
        }
    }
}
