using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using BranoVio;

namespace WPFEffects
{
    /// <summary>
    /// Plays a recorded video on its own timeline, which follows the engine's Run, Pause, Stop and
    /// Seek (engine time is the video's time). The layer with ID "playback" replays the recorded
    /// webcam: in playback mode the engine hands it the webcam layer's position and effect engine,
    /// which it sizes to the frame as WebcamLayer does.
    /// </summary>
    public class VideoPlaybackLayer : VideoLayer
    {
        private TimelineBuilderNET timelineBuilder;
        /// <summary>
        /// Null until a video is opened.
        /// </summary>
        public TimelineBuilderNET TimelineBuilder { get { return timelineBuilder; } }

        private Engine effectEngine;
        public Engine EffectEngine { get { return effectEngine; } set { effectEngine = value; } }

        private Grid rootEffectElem = new Grid() { Name = "RootEffectElem" };
        public Grid RootEffectElem { get { return rootEffectElem; } }

        public VideoPlaybackLayer(Engine engine) : base(engine, "video")
        {
            rootEffectElem.HorizontalAlignment = HorizontalAlignment.Center;
            rootEffectElem.VerticalAlignment = VerticalAlignment.Center;
            rootElem.Children.Add(rootEffectElem);
            image.HorizontalAlignment = HorizontalAlignment.Center;
            rootElem.Background = Brushes.Transparent;
            rootElem.SizeChanged += delegate(object sender, SizeChangedEventArgs e) { UpdateEngineSize(); };
        }

        /// <summary>
        /// Builds a 640x480, 25 fps timeline holding the whole file, sound included, and shows its
        /// frames.
        /// </summary>
        public void Open(string videoFile)
        {
            if (timelineBuilder == null)
            {
                timelineBuilder = new TimelineBuilderNET();
                timelineBuilder.CreateTimeline(640, 480, 25, 25);
            }
            Release();
            timelineBuilder.AddVideoTrack();
            timelineBuilder.AddAudioTrack();
            timelineBuilder.AddClip(videoFile);
            timelineBuilder.BuildGraph();
            image.Source = timelineBuilder.FrameObserver.Frame;
            UpdateEngineSize();
        }

        /// <summary>
        /// Frees the graph and the file; Open builds them again.
        /// </summary>
        public override void Release()
        {
            if (timelineBuilder != null)
            {
                timelineBuilder.DestroyGraph();
                timelineBuilder.RemoveAllTracks();
            }
        }

        public override void Initialize(XElement xLayer)
        {
            base.Initialize(xLayer);
            if (xLayer.Element("file") != null)
                Open(DeserializePath(xLayer.Element("file")));
        }

        public override void Run() { if (timelineBuilder != null) timelineBuilder.RunGraph(); }
        public override void Pause() { if (timelineBuilder != null) timelineBuilder.PauseGraph(); }
        public override void Stop() { if (timelineBuilder != null) timelineBuilder.StopGraph(); }
        public override void Seek(double time) { if (timelineBuilder != null) timelineBuilder.Seek(time); }

        public override void Update(double currentTime)
        {
            if (IsVisible && effectEngine != null)
            {
                effectEngine.HasFace = Engine.HasFace;
                effectEngine.Update(currentTime);
            }
        }

        public void UpdateEngineSize()
        {
            if (double.IsNaN(rootElem.Width) || double.IsNaN(rootElem.Height)) return;
            WebcamLayer.FitImage(image, rootElem, rootEffectElem);
            if (effectEngine == null || effectEngine.ParentLayer != this) return;
            effectEngine.Grid.Width = image.Width;
            effectEngine.Grid.Height = image.Height;
        }

        public Matrix LayerTransform
        {
            get { return WebcamLayer.GetLayerTransform(image, rootEffectElem); }
        }
    }

    /// <summary>
    /// The playback twin of FaceLayer, read from the same XML: plays the recorded video on its own
    /// timeline and replays the face file recorded with it. In playback mode, with each frame
    /// shown, the face recorded at its time becomes the engine's face. The engine hides it except
    /// in playback mode.
    /// </summary>
    public class FacePlaybackLayer : FaceLayer
    {
        private TimelineBuilderNET timelineBuilder = new TimelineBuilderNET();
        public TimelineBuilderNET TimelineBuilder { get { return timelineBuilder; } }

        private FaceStream faceStream = new FaceStream();
        private bool opened;

        public event EventHandler FaceTransformChanged;

        public FacePlaybackLayer(Engine engine) : base(engine)
        {
            timelineBuilder.CreateTimeline(640, 480, 25, 25);
            timelineBuilder.FrameObserver.FrameUpdated += delegate(double frameTime)
            {
                FaceData face = GetFace(frameTime);
                if (face == null || !Engine.PlaybackMode)
                    return;
                Engine.HasFace = face.HasFace;
                Engine.FaceTransform = EngineCV.GetFaceTransform(face.corners);
                if (FaceTransformChanged != null)
                    FaceTransformChanged(this, EventArgs.Empty);
            };
            SetFaceSource(timelineBuilder.FrameObserver.Face);
        }

        /// <summary>
        /// Loads the recorded video (whole file, sound included) and its face file, if there is one.
        /// </summary>
        public void Open(string videoFile, string faceFile)
        {
            Release();
            faceStream.Clear();
            if (File.Exists(faceFile))
                faceStream.Deserialize(faceFile);
            timelineBuilder.AddVideoTrack();
            timelineBuilder.AddAudioTrack();
            timelineBuilder.AddClip(videoFile);
            timelineBuilder.BuildGraph();
            opened = true;
        }

        public override void Release()
        {
            if (!opened)
                return;
            timelineBuilder.DestroyGraph();
            timelineBuilder.RemoveAllTracks();
            opened = false;
        }

        /// <summary>
        /// Samples carry the live camera's frame times, the first taken as recording began, so a
        /// video time t is matched by the last sample at or before first + t. Null with no samples.
        /// </summary>
        private FaceData GetFace(double frameTime)
        {
            if (faceStream.Count == 0)
                return null;
            return faceStream.LastOrDefault(f => f.Time <= faceStream[0].Time + frameTime);
        }

        public override void Run() { if (opened) timelineBuilder.RunGraph(); }
        public override void Pause() { if (opened) timelineBuilder.PauseGraph(); }
        public override void Stop() { if (opened) timelineBuilder.StopGraph(); }
        public override void Seek(double time) { if (opened) timelineBuilder.Seek(time); }
    }
}
