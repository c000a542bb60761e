using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using WPFEffects;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// A story scene as acted in a project: its recording sceneN.wmv and face file sceneN.xml in the
    /// project's folder (N its place in the story), and the engine that lays it out and plays it back.
    /// The layout comes from the scene's element: duration in seconds, &lt;layer&gt; children (as the
    /// layers' Initialize reads them, files relative to the story's folder) and &lt;audio track volume
    /// music&gt; children (its sound, a path relative to the story's folder).
    /// </summary>
    public class ProjectScene
    {
        public Project Project { get; private set; }
        public Scene Scene { get; private set; }
        public Engine Engine { get; set; }
        /// <summary>
        /// Raised when the recording has played to its end.
        /// </summary>
        public EventHandler PlaybackCompleted;
        public bool IsCastingScene { get; set; }
        public bool ItemSelected { get; set; }
        public bool IsDownloadable { get; set; }
        public bool IsRecorded { get; private set; }

        private string fileName;
        public string OutputFile { get { return Path.Combine(Project.LocalPath, fileName + ".wmv"); } }
        public string FaceFile { get { return Path.Combine(Project.LocalPath, fileName + ".xml"); } }

        public Casting Casting { get { return Project.Castings.FirstOrDefault(casting => casting.Character == Scene.MainCharacter); } }
        public double Duration { get { return Engine.Duration.TotalSeconds; } }

        public ProjectScene(Project project, Scene scene)
        {
            Project = project;
            Scene = scene;
            fileName = "scene" + (project.Story.Scenes.IndexOf(scene) + 1);
            ScanOutput();
        }

        /// <summary>
        /// Looks again for the recording, after the files changed.
        /// </summary>
        public void ScanOutput()
        {
            IsRecorded = File.Exists(OutputFile);
        }

        /// <summary>
        /// Builds the scene's layers and sound in Engine, with the logo shown in preview only, and plays
        /// back the recording if there is one.
        /// </summary>
        public void LoadLayout(BitmapSource logo)
        {
            string storyFolder = Project.Story.StoryFolder + @"\";
            Engine.Duration = TimeSpan.FromSeconds((double?)Scene.Node.Attribute("duration") ?? 0);
            foreach (XElement xLayer in Scene.Node.Elements("layer"))
            {
                if (xLayer.Attribute("type").Value == "face")
                {
                    // As a scriptlet's face: the live face and its playback twin, which redraws when moved while stopped.
                    var faceLayer = new FaceLayer(Engine);
                    faceLayer.Initialize(xLayer);
                    Engine.AddLayer(faceLayer);
                    var facePlaybackLayer = new FacePlaybackLayer(Engine);
                    facePlaybackLayer.Initialize(xLayer);
                    Engine.AddLayer(facePlaybackLayer);
                    facePlaybackLayer.FaceTransformChanged += delegate { if (!Engine.IsRunning) Engine.Update(); };
                    facePlaybackLayer.TimelineBuilder.OnGraphCompleted += OnPlaybackCompleted;
                    facePlaybackLayer.Hide();
                    continue;
                }
                Layer layer = Engine.CreateLayer(xLayer.Attribute("type").Value);
                if (layer == null)
                    continue;
                layer.SegmentDir = storyFolder;
                layer.Initialize(xLayer);
                Engine.AddLayer(layer);
            }
            foreach (XElement xAudio in Scene.Node.Elements("audio"))
            {
                Engine.SetBackgroundAudio((int)xAudio.Attribute("track"), Path.Combine(storyFolder, xAudio.Value), Engine.Duration.TotalSeconds,
                    (double?)xAudio.Attribute("volume") ?? 1, (bool?)xAudio.Attribute("music") ?? false);
            }
            if (logo != null)
            {
                var logoLayer = new ImageLayer(Engine, logo, new Rect(24, 20, 64, 64 * logo.PixelHeight / logo.PixelWidth)) { ID = "logo" };
                Engine.AddLayer(logoLayer);
                logoLayer.Hide();
            }
            ColoredTextLayer subtitle = Engine.GetLayerById<ColoredTextLayer>("subtitle");
            if (subtitle != null)
                subtitle.Hide();

            InitPlayback();
            Engine.RebuildBackgroundAudio();
            // Without a face playing back, the scene ends with its sound.
            if (Engine.GetLayerByType<FacePlaybackLayer>() == null)
                Engine.AudioTimeline.OnGraphCompleted += OnPlaybackCompleted;
        }

        private void OnPlaybackCompleted()
        {
            if (PlaybackCompleted != null)
                PlaybackCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the recording (and its face file) in the playback layers; the scene then lasts as long
        /// as the recording.
        /// </summary>
        public void InitPlayback()
        {
            ScanOutput();
            if (!IsRecorded)
                return;
            FacePlaybackLayer facePlayback = Engine.GetLayerByType<FacePlaybackLayer>();
            if (facePlayback != null)
            {
                facePlayback.Open(OutputFile, FaceFile);
                Engine.Duration = TimeSpan.FromSeconds(facePlayback.TimelineBuilder.GetTotalTime());
            }
            VideoPlaybackLayer playback = Engine.GetLayerById<VideoPlaybackLayer>("playback");
            if (playback != null)
            {
                playback.Open(OutputFile);
                Engine.Duration = TimeSpan.FromSeconds(playback.TimelineBuilder.GetTotalTime());
            }
        }

        /// <summary>
        /// Lets go of the recording, so that it can be deleted or replaced.
        /// </summary>
        public void ReleasePlayback()
        {
            foreach (Layer layer in Engine.Layers.Where(layer => layer is FacePlaybackLayer || layer.ID == "playback"))
                layer.Release();
        }
    }
}
