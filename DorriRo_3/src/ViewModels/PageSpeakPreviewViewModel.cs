using System;
using System.ComponentModel;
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
    public class PageSpeakPreviewViewModel : PagePreviewViewModel
    {
        private Project speakProject;

        public Project SpeakProject
        {
            get { return speakProject; }
            set { speakProject = value; }
        }

        /// <summary>
        /// Puts every segment's engine on rootGrid, one after another. Engines are made or moved
        /// on the Dispatcher, so this may run on a worker.
        /// </summary>
        public override void SetupTimeline(Grid rootGrid, string resourcesDir, BackgroundWorker worker, Dispatcher dispatcher)
        {
            dispatcher.Invoke(new Action(() =>
            {
                this.Timeline.Engines.Clear();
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
                        engine.StartTime = TimeSpan.FromSeconds(this.Timeline.Duration);
                        engine.PlaybackMode = true;
                        this.Timeline.Engines.Add(engine);
                    }
                    engine.Hide();
                }

                // Rewinds to the first segment and shows it.
                if (this.Timeline.Engines.Count > 0)
                    this.Timeline.Seek(0);
            }));
        }

        /// <summary>
        /// Downloads the story's Speak files and the project's recordings into the project's
        /// folder, then loads the Speak project from the story.
        /// </summary>
        public override void DownloadStoryAndProject(Story story, RemoteProject remoteProject, BackgroundWorker worker)
        {
            string savePath = System.IO.Path.Combine(DorriRo_SDK.Settings.Instance.SavePath, remoteProject.ProjectID.ToString());

            story.DownloadFiles(worker, Account.Instance.Token, "Speak");
            if (worker.CancellationPending)
                return;

            ProjectSync projectSync = new ProjectSync(remoteProject, savePath);
            projectSync.DownloadAndTranscode(worker);
            if (worker.CancellationPending)
                return;

            speakProject = new Project();
            speakProject.Load(story.SpeakProjectFile);
            speakProject.SavePath = savePath;
        }
    }
}
