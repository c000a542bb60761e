using System;
using System.IO;
using System.Xml.Linq;
using WPFEffects;

namespace NewsMaker2.Models
{
    /// <summary>
    /// One part of a Speak project, read from its &lt;segment&gt; element:
    /// name (its folder beside project.xml and the name of its recording), type, duration in seconds,
    /// audio (the question the learner listens to), &lt;layer&gt; children (as Layer.Initialize reads
    /// them, files relative to the segment's folder) and &lt;audio track volume music&gt; children (its
    /// background sound). A path starting with "../" is relative to the project's folder.
    /// </summary>
    public class Segment
    {
        private Project project;
        private XElement xSegment;

        public string Name { get; private set; }
        public SegmentType SegmentType { get; private set; }
        public string SpeakAudioFile { get; private set; }
        public Engine Engine { get; set; }

        public string SegmentDir { get { return Path.Combine(project.FolderPath, Name) + @"\"; } }

        /// <summary>
        /// The learner's recording of this segment, in the project's save path.
        /// </summary>
        public string OutputFile { get { return Path.Combine(project.SavePath, Name + ".wmv"); } }

        public bool IsPlayable { get { return File.Exists(OutputFile); } }

        public Segment(Project project, XElement xSegment)
        {
            this.project = project;
            this.xSegment = xSegment;
            Name = (string)xSegment.Attribute("name");
            SegmentType = SegmentTypes.Instance.Find((string)xSegment.Attribute("type"));
            SpeakAudioFile = (string)xSegment.Attribute("audio") ?? "";
        }

        private string GetPath(string file)
        {
            if (file.StartsWith("../"))
                return Path.Combine(project.FolderPath, file.Substring("../".Length));
            return Path.Combine(SegmentDir, file);
        }

        /// <summary>
        /// Builds the segment's layers and sound in Engine, then plays back its recording if there is one.
        /// </summary>
        public void LoadLayout(string resourcesDir)
        {
            Engine.Duration = TimeSpan.FromSeconds((double?)xSegment.Attribute("duration") ?? 0);
            foreach (XElement xLayer in xSegment.Elements("layer"))
            {
                Layer layer = Engine.CreateLayer(xLayer.Attribute("type").Value);
                if (layer == null)
                    continue;
                layer.ResourcesDir = resourcesDir;
                layer.SegmentDir = SegmentDir;
                layer.Initialize(xLayer);
                Engine.AddLayer(layer);
            }
            foreach (XElement xAudio in xSegment.Elements("audio"))
            {
                Engine.SetBackgroundAudio((int)xAudio.Attribute("track"), GetPath(xAudio.Value), Engine.Duration.TotalSeconds,
                    (double?)xAudio.Attribute("volume") ?? 1, (bool?)xAudio.Attribute("music") ?? false);
            }
            InitPlayback(true);
        }

        /// <summary>
        /// Opens the recording in the "playback" layer, where it lasts as long as the segment; rebuildAudio
        /// then fits the background sound to it.
        /// </summary>
        public void InitPlayback(bool rebuildAudio)
        {
            VideoPlaybackLayer playback = Engine.GetLayerById<VideoPlaybackLayer>("playback");
            if (playback != null && IsPlayable)
            {
                playback.Open(OutputFile);
                Engine.Duration = TimeSpan.FromSeconds(playback.TimelineBuilder.GetTotalTime());
            }
            if (rebuildAudio)
                Engine.RebuildBackgroundAudio();
        }
    }
}
