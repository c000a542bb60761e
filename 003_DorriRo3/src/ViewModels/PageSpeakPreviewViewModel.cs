using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using DorriRo_SDK;
using DorriRo_SDK.Models;
using NewsMaker2.Models;
using WPFEffects;
using Project = NewsMaker2.Models.Project;

namespace DorriRo_3.ViewModels
{
    /// <summary>
    /// Plays the Speak project's segments one after another, as PagePreviewViewModel does for the
    /// scenes of an Act project.
    /// </summary>
    public class PageSpeakPreviewViewModel : NotifyPropertyChanged, IPreviewViewModel
    {
        private Video video;
        private PreviewAllTimeline timeline = new PreviewAllTimeline();
        private Project speakProject;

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

        public Project SpeakProject
        {
            get { return speakProject; }
            set { speakProject = value; }
        }

        public Visibility PlayVisibility
        {
            get { return this.timeline.State == TimelineState.Run ? Visibility.Collapsed : Visibility.Visible; }
        }

        public Visibility PauseVisibility
        {
            get { return this.timeline.State == TimelineState.Run ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool StopEnabled
        {
            get { return this.timeline.State == TimelineState.Run; }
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
        /// Puts every segment's engine on rootGrid, one after another. Engines are made or moved
        /// on the Dispatcher, so this may run on a worker.
        /// </summary>
        public void SetupTimeline(Grid rootGrid, string resourcesDir, BackgroundWorker worker, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {
                this.timeline.Engines.Clear();
                foreach (Segment segment in speakProject.Segments)
                {
                    // Segments without a type have no engine (PageSpeakViewModel.Load).
                    if (segment.SegmentType == null)
                        continue;

                    if (segment.Engine == null)
                    {
                        segment.Engine = new Engine(rootGrid);
                        segment.LoadLayout(resourcesDir);
                    }
                    else
                    {
                        segment.Engine.Detach();
                        segment.Engine.Attach(rootGrid);
                    }

                    Engine engine = segment.Engine;
                    if (engine.SelectedDuration.TotalSeconds > 0)
                    {
                        engine.StartTime = TimeSpan.FromSeconds(timeline.Duration);
                        engine.PlaybackMode = true;
                        this.timeline.Engines.Add(engine);
                    }
                    engine.Hide();
                }

                // Rewinds to the first segment and shows it.
                if (this.timeline.Engines.Count > 0)
                    this.timeline.Seek(0);
            }));
        }

        public void ReleaseTimeline(Grid preview)
        {
            foreach (Engine engine in this.timeline.Engines)
            {
                engine.StartTime = TimeSpan.FromSeconds(0);
                engine.PlaybackMode = false;
            }
            preview.Children.Clear();
        }

        /// <summary>
        /// Downloads the story's Speak files and the project's recordings into the project's
        /// folder, then loads the Speak project from the story.
        /// </summary>
        public void DownloadStoryAndProject(Story story, RemoteProject remoteProject, BackgroundWorker worker)
        {
            string savePath = System.IO.Path.Combine(DorriRo_SDK.Settings.Instance.SavePath, remoteProject.ProjectID.ToString());

            story.DownloadFiles(worker, Account.Instance.Token, "Speak");
            if (worker.CancellationPending)
                return;

            ProjectSync projectSync = new ProjectSync(remoteProject, savePath);
            projectSync.DownloadAndTranscode(worker);

            speakProject = new Project();
            speakProject.Load(story.SpeakProjectFile);
            speakProject.SavePath = savePath;
        }
    }
}
