/*
 * Builds a layered WPF scene inside a clipped Grid that it adds to a host Grid, and drives it
 * through play, pause, stop, seek and per-frame updates. Layers are kept in a list whose order
 * matches the Grid's children, so the list index is the drawing order. AddLayer places a layer by
 * Rank, and ApplyScriptlet builds layers from the "layer" elements of an XML file. Two
 * storyboards, keyed "" for preview and "playback", run according to PlaybackMode, which also
 * swaps live webcam and face layers for their playback counterparts and moves the webcam effect
 * between them. Background audio entries are stored by track index and reach the audio timeline
 * only when RebuildBackgroundAudio recreates it, while mouse handlers select, move and resize
 * layers when layout editing is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using System.Windows.Input;
using BranoVio;
using NewsMakerEffects;


namespace WPFEffects
{
    /// <summary>
    /// An instance can also act as a nested engine owned by a layer: ParentLayer and Wrapper link
    /// it to an outer context, and GetFaceTransform composes its result through that parent layer.
    /// </summary>
    public class Engine
    {
        private Grid grid;
		/// <summary>
		/// Desired audio settings keyed by the caller's track index; SetBackgroundAudio and
		/// SetTrackVolume only change this dictionary, and the audio timeline reflects it only
		/// after RebuildBackgroundAudio.
		/// </summary>
		private Dictionary<int, AudioTrack> audioTracks = new Dictionary<int, AudioTrack>();
        /// <summary>
        /// Kept in the same order as grid.Children, so index 0 is drawn first and the last entry is
        /// on top; every method that adds, removes or reorders a layer changes both collections
        /// together.
        /// </summary>
        private List<Layer> layers = new List<Layer>();
        private TimeSpan duration;
        /// <summary>
        /// clippingStart starts at 0 and clippingEnd at -1, so HasClipping stays false until
        /// ClippingEnd is set above ClippingStart.
        /// </summary>
        double clippingStart, clippingEnd = -1;
        public bool DisableMusic;
        /// <summary>
        /// Entries "" and "playback" exist after the constructor and after Clear; other keys are
        /// created on demand by GetStoryboard and started by StartStoryboard.
        /// </summary>
        public Dictionary<string, Storyboard> Storyboards = new Dictionary<string, Storyboard>();
		public Dictionary<int, AudioTrack> BackgroundAudioTracks { get { return audioTracks; } }
        public bool IsSelectable { get; set; }
        /// <summary>
        /// Reads the "" entry; if that key has been removed from the public dictionary, this getter
        /// throws KeyNotFoundException.
        /// </summary>
        public Storyboard Storyboard { get { return Storyboards[""]; } }
        public Storyboard PlaybackStoryboard { get { return Storyboards["playback"]; } }
        public List<Layer> Layers { get { return layers; } }
        public Grid Grid { get { return grid; } }
        public double CanvasWidth { get { return grid.Width; } }
        public double CanvasHeight { get { return grid.Height; } }
        public TimeSpan StartTime { get; set; }
        public double Start { get { return StartTime.TotalSeconds; } }
        public TimeSpan Duration { get { return duration; } set { duration = value; } }
        /// <summary>
        /// Same value as Duration; unlike SelectedDuration it ignores clipping.
        /// </summary>
        public TimeSpan TotalDuration { get { return duration; } }
        public double ClippingStart
        {
            get { return clippingStart; }
            set
            {
                // Negative starts are clamped to 0 before the storyboard is shifted.
                clippingStart = value;
                if (clippingStart < 0)
                    clippingStart = 0;
                // A negative BeginTime makes the playback storyboard begin as if it were already
                // clippingStart seconds in; for example, ClippingStart 4.5 gives a BeginTime of
                // -4.5 s, so playback opens at the 4.5 s mark.
                PlaybackStoryboard.BeginTime = -TimeSpan.FromSeconds(clippingStart);
            }
        }
        public double ClippingEnd { get { return clippingEnd; } set { clippingEnd = value; } }
        public bool HasClipping
        {
            // Example with a 30 s duration: a clip from 5 to 20 counts, a ClippingEnd of 35 does
            // not, and neither does the default ClippingEnd of -1.
            get { return ClippingEnd > ClippingStart && ClippingEnd <= duration.TotalSeconds; }
        }
        public TimeSpan SelectedDuration
        {
            get
            {
                // Example: a clip from 5 to 20 gives a selected duration of 15 s; without a valid
                // clip, the full duration is used.
                if (HasClipping)
                    return TimeSpan.FromSeconds(ClippingEnd - ClippingStart);

                return duration;
            }
        }
        /// <summary>
        /// Example: StartTime 10 s with a 15 s clip gives an End of 25.
        /// </summary>
        public double End { get { return Start + SelectedDuration.TotalSeconds; } }
        WriteableBitmap webcamFrame, faceFrame;
        /// <summary>
        /// Pushes each new frame to every webcam layer; a layer added later starts on the current
        /// frame.
        /// </summary>
        public WriteableBitmap WebcamFrame
        {
            get { return webcamFrame; }
            set
            {
                webcamFrame = value;
                foreach (var layer in layers)
                {
                    if (layer is WebcamLayer)
                        (layer as WebcamLayer).Frame = webcamFrame;
                }
            }
        }

        /// <summary>
        /// Stores the frame so that a FaceLayer created later by ApplyScriptlet can be given it at
        /// once, then passes it on to each existing layer.
        /// </summary>
        public WriteableBitmap FaceFrame
        {
            get { return faceFrame; }
            set
            {
                faceFrame = value;
                foreach (var layer in layers)
                {
                    // The exact type leaves the face playback layer on its recorded face.
                    if (layer.GetType() == typeof(FaceLayer))
                        (layer as FaceLayer).SetFaceSource(faceFrame);
                }
            }
        }

        /// <summary>
        /// IsRunning is true only between Run and the next Pause or Stop.
        /// </summary>
        public bool IsRunning { get { return state == EngineState.Run; } }

        /// <summary>
        /// When set in playback mode, Run slows the playback storyboard and each Update seeks it,
        /// so an outside clock sets the time instead of the storyboard's own clock.
        /// </summary>
        bool manualSync;
        int currentAudioTrack = 1;
        bool webcamOn = true;
        DateTime lastClickTime = DateTime.MinValue;
        public bool WebcamOn { get { return webcamOn; } set { webcamOn = value; } }
        EngineState state;
        /// <summary>
        /// Last time passed to Update; the parameterless Update and the face playback handler reuse
        /// it to redraw the current frame.
        /// </summary>
        double currentTime;
        /// <summary>
        /// RebuildBackgroundAudio replaces this object, so the instance returned by AudioTimeline
        /// changes after each rebuild.
        /// </summary>
        TimelineBuilderNET audioTimeline;
        public TimelineBuilderNET AudioTimeline { get { return audioTimeline; } }
        bool playbackMode;
        /// <summary>
        /// Set only by RebuildBackgroundAudio; it gates RunGraph, PauseGraph, StopGraph and audio
        /// seeking, so no audio calls are made until a rebuild adds at least one track.
        /// </summary>
        bool hasAudio;
        bool muted;
        bool layoutEditable;
        /// <summary>
        /// Raised with the affected layer as the sender and null event arguments.
        /// </summary>
        public EventHandler SelectedLayerChanged, LayerPositionChanged, LayerDoubleClicked;
        public EventHandler<CursorRequestEventArgs> CursorChangeRequest;
        public bool Muted { get { return muted; } set { muted = value; } }
        /// <summary>
        /// Setting the current value again returns early, so the layers and the effect are not
        /// swapped twice.
        /// </summary>
        public bool PlaybackMode
        {
            get { return playbackMode; }
            set
            {
                if (playbackMode == value)
                    return;

                playbackMode = value;

                // Leaving playback stops the playback storyboard on the grid; entering playback
                // does not start it, because Run does that.
                if (!playbackMode)
                    PlaybackStoryboard.Stop(grid);

                WebcamLayer webcamLayer = null;
                VideoPlaybackLayer videoPlaybackLayer = null;
                // Exact type checks keep derived types out of each branch. Only a
                // VideoPlaybackLayer with ID "playback" takes part, and both video layers stay
                // hidden while webcamOn is false. If several layers match, the last one found is
                // used for the effect hand-over.
                foreach (var layer in Layers)
                {
                    if (layer.GetType() == typeof(FacePlaybackLayer))
                    {
                        if (playbackMode) layer.Show(); else layer.Hide();
                    }
                    else if (layer.GetType() == typeof(FaceLayer))
                    {
                        if (playbackMode) layer.Hide(); else layer.Show();
                    }
                    else if (layer.GetType() == typeof(VideoPlaybackLayer) && layer.ID == "playback")
                    {
                        if (playbackMode && webcamOn) layer.Show(); else layer.Hide();
                        videoPlaybackLayer = layer as VideoPlaybackLayer;
                    }
                    else if (layer.GetType() == typeof(WebcamLayer))
                    {
                        if (!playbackMode && webcamOn) layer.Show(); else layer.Hide();
                        webcamLayer = layer as WebcamLayer;
                    }
                }

                // Entering playback needs both layers: the playback layer copies the webcam
                // layer's position, then takes its effect engine, which is detached, re-parented,
                // resized and attached to the playback layer's root effect element. If either
                // layer is missing, only visibility changes.
                if (value && webcamLayer != null && videoPlaybackLayer != null)
                {
                    videoPlaybackLayer.CopyPosition(webcamLayer);
                    if (webcamLayer.EffectEngine != null)
                        webcamLayer.EffectEngine.Detach();

                    videoPlaybackLayer.EffectEngine = webcamLayer.EffectEngine;
                    if (videoPlaybackLayer.EffectEngine != null)
                    {
                        videoPlaybackLayer.EffectEngine.ParentLayer = videoPlaybackLayer;
                        videoPlaybackLayer.UpdateEngineSize();
                        videoPlaybackLayer.EffectEngine.Attach(videoPlaybackLayer.RootEffectElem);
                    }
                }
                else
                    if (!value && webcamLayer != null && videoPlaybackLayer != null)
                    {
                        if (videoPlaybackLayer.EffectEngine != null)
                            videoPlaybackLayer.EffectEngine.Detach();

                        if (webcamLayer.EffectEngine != null)
                        {
                            webcamLayer.EffectEngine.ParentLayer = webcamLayer;
                            webcamLayer.UpdateEngineSize();
                            webcamLayer.EffectEngine.Attach(webcamLayer.RootEffectElem);
                        }
                    }
            }
        }

        public bool LayoutEditable { get { return layoutEditable; } set { layoutEditable = value; } }

        MatrixTransform faceTransform;
        public MatrixTransform FaceTransform { get { return faceTransform; } set { faceTransform = value; } }
        public Rect FaceRect { get; set; }
        public bool HasFace { get; set; }
        bool hasLeftHand, hasRightHand;
        public bool HasLeftHand { get { return hasLeftHand; } set { hasLeftHand = value; } }
        public Point LeftHandPos { get; set; }
        public bool HasRightHand { get { return hasRightHand; } set { hasRightHand = value; } }
        public Point RightHandPos { get; set; }
        public bool ManualSync { get { return manualSync; } set { manualSync = value; } }


        /// <summary>
        /// Uses the first layer whose exact type is FaceLayer; with no such layer the result is 0.
        /// </summary>
        public uint FaceColorize
        {
            get
            {
                var faceLayer = GetLayerByType(typeof(FaceLayer)) as FaceLayer;
                if (faceLayer != null)
                {
                    return faceLayer.Colorize;
                }
                return 0x00000000U;
            }
        }

        public Layer SelectedLayer { get { return selectedLayer; } set { selectedLayer = value; } }

        /// <summary>
        /// Shares the source's Grid and host Grid instead of creating new ones; other state,
        /// including storyboards, audio timeline and mouse handlers, is left at field defaults.
        /// </summary>
        public Engine(Engine src)
        {
            grid = src.Grid;
            rootGrid = src.rootGrid;
        }

        /// <summary>
        /// Creates the scene grid hidden, centred and clipped to its bounds, wires the mouse
        /// handlers, creates the "" and "playback" storyboards and an audio timeline with four
        /// audio tracks, then adds the grid to the host. Show must be called before the grid
        /// becomes visible.
        /// </summary>
        public Engine(Grid rootGrid)
        {
            this.rootGrid = rootGrid;
            grid = new Grid() { Name = "Engine" };
            grid.ClipToBounds = true;
            grid.RenderTransform = new TranslateTransform(0, 0);
            grid.PreviewMouseLeftButtonDown += grid_PreviewMouseLeftButtonDown;
            grid.MouseLeftButtonDown += new MouseButtonEventHandler(grid_MouseLeftButtonDown); ;
            grid.MouseLeftButtonUp += new MouseButtonEventHandler(grid_MouseLeftButtonUp);
            grid.MouseMove += new MouseEventHandler(grid_MouseMove);
            grid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            grid.Visibility = System.Windows.Visibility.Hidden;
            
            Storyboards[""] = new Storyboard();
            Storyboards["playback"] = new Storyboard();
            audioTimeline = new TimelineBuilderNET();
            audioTimeline.CreateTimeline(256, 256, 25, 25);
            // RebuildBackgroundAudio creates the same four tracks when it recreates the timeline.
            for (int i = 0; i < 4; i++) 
                audioTimeline.AddAudioTrack();
            Attach(rootGrid);
        }

        /// <summary>
        /// Frees only the audio timeline; Release also releases every layer.
        /// </summary>
        public void ReleaseBackgroundAudio()
        {
            audioTimeline.DestroyGraph();
            audioTimeline.DestroyTimeline();
        }

        public void Release()
        {
            audioTimeline.DestroyGraph();
            audioTimeline.DestroyTimeline();
            foreach (var layer in Layers)
            {
                layer.Release();
            }
        }

        Grid rootGrid;

        /// <summary>
        /// The host reference is cleared only when the grid was actually one of its children.
        /// </summary>
        public void Detach()
        {
            if (rootGrid != null)
            {
                if (rootGrid.Children.Contains(grid))
                {
                    rootGrid.Children.Remove(grid);
                    rootGrid = null;
                }
            }
        }

        /// <summary>
        /// Copies the host's explicit Width and Height, not its rendered size, and adds the grid
        /// only if it is not already a child, so calling Attach again does not add it twice.
        /// </summary>
        public void Attach(Grid rootGrid)
        {
            this.rootGrid = rootGrid;
            this.grid.Width = this.rootGrid.Width;
            this.grid.Height = this.rootGrid.Height;
            if (!this.rootGrid.Children.Contains(grid))
                this.rootGrid.Children.Add(grid);
        }

        Layer selectedLayer;
        /// <summary>
        /// Layer margin and rendered size captured on mouse down; drag offsets are applied to these
        /// snapshot values, so each move recomputes the layout from the press point instead of
        /// adding up small steps.
        /// </summary>
        double orgLeft, orgTop, orgWidth, orgHeight;
        bool isMoving = false;    // 是否移动整个图层
        int sizing = 0;           // 拖动时是改变图层大小，而不是移动 - 是否拖动图层一条边用以调整图层大小
        /// <summary>
        /// Raises LayerPositionChanged once at the end of a drag, and only when the press started a
        /// move or a resize; the flags are reset at the next press, not here.
        /// </summary>
        private void grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!layoutEditable) return;
            mouseDown = false;
            if (selectedLayer != null)
            {
                if (isMoving || sizing > 0)
                {
                    if (LayerPositionChanged != null)
                        LayerPositionChanged(selectedLayer, null);
                }
            }
        }

        /// <summary>
        /// While the button is up, only the selected layer changes the cursor, so hovering over
        /// unselected layers leaves the cursor as it was.
        /// </summary>
        void UpdateCursor(Point pt)
        {
            if (selectedLayer != null)
            {
                CheckPointOnEdge(selectedLayer, pt);
            }
        }

        /// <summary>
        /// Searches from the end of the list, so the top-most visible, selectable layer under the
        /// point wins. It returns that layer's CheckPointOnEdge code, or sets the ref to null and
        /// returns 0 when nothing is hit. Each layer tested also sets the grid cursor.
        /// </summary>
        int LayerHitTest(Point pt, ref Layer selectedLayer)
        {
            for (int i = Layers.Count - 1; i >= 0; i--)
            {
                var layer = Layers[i];
                if (layer.IsVisible && layer.Selectable)
                {
                    int pos = CheckPointOnEdge(layer, pt);
                    if (pos > 0)
                    {
                        selectedLayer = layer;
                        return pos;
                    }
                }
            }
            selectedLayer = null;
            return 0;
        }

        private void grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!layoutEditable) return;
            Point pt = e.GetPosition(grid);
            if (mouseDown)
            {
                // Offsets are measured from the press point, not from the previous move.
                double offX = pt.X - startPoint.X, offY = pt.Y - startPoint.Y;

                if (isMoving && selectedLayer != null)
                {
                    // Example: orgLeft 50 with a 20 px drag to the right gives a left margin of
                    // 70; the right and bottom margins are always reset to 0.
                    selectedLayer.RootElem.Margin = new Thickness((orgLeft + offX), (orgTop + offY), 0, 0);
                }
                else if (sizing > 0 && selectedLayer != null)
                {
                    double newWidth = 0, newHeight = 0;
                    // A resize that would make either side smaller than 20 px is skipped entirely,
                    // leaving the layer at its last valid size.
                    int minWidth = 20, minHeight = 20;
                    double newLeft = orgLeft, newTop = orgTop;
                    if (sizing == 1 || sizing == 2)
                    {
                        // On the left edge, dragging left should grow the layer. The offset is
                        // negated and the left margin moves by the same amount. Example: orgLeft
                        // 100, width 200, drag 30 px left: offX becomes 30, newLeft 70, newWidth 230.
                        if (sizing == 1)
                        {
                            offX = -offX;
                            newLeft = orgLeft - offX;
                        }
                        newWidth = orgWidth + offX;
                        // Example: orgWidth 200, orgHeight 100, newWidth 230 gives newHeight 115.
                        if (selectedLayer.KeepAspectRatio)
                            newHeight = orgHeight * newWidth / orgWidth;
                        else newHeight = orgHeight;

                    }
                    else if (sizing == 3 || sizing == 4)
                    {

                        // The top edge mirrors the left edge. Example: orgTop 40, height 100, drag
                        // 10 px up: offY becomes 10, newTop 30, newHeight 110.
                        if (sizing == 3)
                        {
                            offY = -offY;
                            newTop -= offY;
                        }
                        newHeight = orgHeight + offY;
                        if (selectedLayer.KeepAspectRatio)
                            newWidth = orgWidth * newHeight / orgHeight;
                        else newWidth = orgWidth;

                    }
                    // Both minimums are checked, including the side that the drag does not change.
                    if (newWidth >= minWidth && newHeight >= minHeight)
                    {
                        selectedLayer.RootElem.Margin = new Thickness(newLeft, newTop, 0, 0);
                        // Each dimension is written only if its axis is sizable, so a size
                        // computed from the aspect ratio is dropped for an axis that is fixed.
                        if (selectedLayer.HorizontalSizable) selectedLayer.RootElem.Width = newWidth;
                        if (selectedLayer.VerticalSizable) selectedLayer.RootElem.Height = newHeight;

                    }
                }
            }
            else UpdateCursor(pt);
        }

        Point startPoint;
        bool mouseDown;
        Layer parentLayer;
        /// <summary>
        /// Resets the drag state, hit-tests the point and deselects the previous layer if the press
        /// lands elsewhere, including on empty space. Code 9, the body of a layer that cannot move,
        /// selects the layer but starts neither a move nor a resize.
        /// </summary>
        private void grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!layoutEditable) return;
            mouseDown = true;
            isMoving = false;
            sizing = 0;
            Point pt = e.GetPosition(grid);
            // Kept before the hit test, because LayerHitTest overwrites selectedLayer through its
            // ref argument.
            Layer lastSelectedLayer = selectedLayer;
            int pos = LayerHitTest(pt,ref selectedLayer);
            if (lastSelectedLayer != null && lastSelectedLayer != selectedLayer)
            {
                lastSelectedLayer.Deselect();
            }
            if (pos > 0 && selectedLayer!=null)
            {
                startPoint = pt;
                orgLeft = selectedLayer.RootElem.Margin.Left;
                orgTop = selectedLayer.RootElem.Margin.Top;
                // Uses the rendered size, which is what the drag handlers scale from.
                orgWidth = selectedLayer.RootElem.ActualWidth;
                orgHeight = selectedLayer.RootElem.ActualHeight;

                // Code 5 starts a move and codes 1 to 4 start a resize on that edge; any other
                // code leaves the layer fixed.
                if (pos == 5) isMoving = true; else
                    if (pos <= 4)
                        sizing = pos;
                    else Trace.WriteLine("Fixed layer!");

                //selected layer change option
                if (lastSelectedLayer != selectedLayer)
                {
                    selectedLayer.Select();
                    if (SelectedLayerChanged != null)
                        SelectedLayerChanged(selectedLayer, null);
                }
                else//double click option
                {
                    Trace.WriteLine("click count: "+e.ClickCount);
                    if (e.ClickCount == 2 && LayerDoubleClicked != null)
                        LayerDoubleClicked(selectedLayer, null);
                }
            }
        }

        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        double Distance(Point pt1, Point pt2) { return Math.Sqrt((pt2.X - pt1.X) * (pt2.X - pt1.X) + (pt2.Y - pt1.Y) * (pt2.Y - pt1.Y)); }

        // [True=在边缘上] --->      1-left  2-right  3-top  4-bottom   5-body
        //           [False] ---> 0
        int CheckPointOnEdge(Layer layer, Point ptMouse)
        {
            // Converts to layer coordinates using only the left and top margins, so the hit box is
            // anchored at the layer's margin corner.
            Point ptLayer = new Point();
            ptLayer.X = ptMouse.X - layer.RootElem.Margin.Left;
            ptLayer.Y = ptMouse.Y - layer.RootElem.Margin.Top;

            double w = layer.RootElem.ActualWidth;
            double h = layer.RootElem.ActualHeight;
            // For quarter-turn rotations the hit box uses swapped width and height, still anchored
            // at the same corner.
            if (layer.Rotation == 90 || layer.Rotation == 270)
            {
                w = layer.RootElem.ActualHeight;
                h = layer.RootElem.ActualWidth;
            }

            // Each edge band reaches 7 px on either side of the edge. Edges are tested left,
            // right, top, bottom in that order, so a corner resolves to the horizontal edge.
            // Example with w 200: x between -7 and 7 is the left edge, and x between 193 and 207
            // is the right edge. Each test also sets the grid cursor as a side effect.
            if (Math.Abs(ptLayer.X) < 7.0f && ptLayer.Y > 0 && ptLayer.Y < h && layer.Sizable && layer.HorizontalSizable)
            {
                grid.Cursor = Cursors.SizeWE;

                return 1;
            }
            else if (Math.Abs(ptLayer.X - w) < 7.0f && ptLayer.Y > 0 && ptLayer.Y < h && layer.Sizable && layer.HorizontalSizable)
            {
                grid.Cursor = Cursors.SizeWE;
                return 2;
            }
            else if (Math.Abs(ptLayer.Y) < 7.0f && ptLayer.X > 0 && ptLayer.X < w && layer.Sizable && layer.VerticalSizable)
            {
                grid.Cursor = Cursors.SizeNS;
                return 3;
            }
            else if (Math.Abs(ptLayer.Y - h) < 7.0f && ptLayer.X > 0 && ptLayer.X < w && layer.Sizable && layer.VerticalSizable)
            {
                grid.Cursor = Cursors.SizeNS;
                return 4;
            }
            else if (ptLayer.X > 0 && ptLayer.Y > 0 && ptLayer.X < w && ptLayer.Y < h)
            {
                grid.Cursor = Cursors.Arrow;
                if (layer.Movable)
                {
                    grid.Cursor = Cursors.SizeAll;
                    return 5;
                }
                return 9;
            }
            else
            {
                grid.Cursor = Cursors.Arrow;
                return 0;
            }
        }

        private void grid_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

		/// <summary>
		/// Changes only the stored volume and returns false for an unknown index; the running audio
		/// graph keeps its old volume until RebuildBackgroundAudio.
		/// </summary>
		public bool SetTrackVolume(int trackIndex, double volume)
		{
			if (audioTracks.ContainsKey(trackIndex))
			{
                audioTracks[trackIndex].volume = volume;
				return true;
			}
			return false;
		}

		/// <summary>
		/// A non-empty path replaces the whole entry for that index. Only the exact empty string
		/// removes it, and removing an index that is not present does nothing.
		/// </summary>
		public void SetBackgroundAudio(int trackIndex, string filePath, double duration, double volume, bool isBackgroundMusic)
        {
			if (filePath != "")
			{
                AudioTrack track = new AudioTrack()
                {
                    FileName = filePath,
                    duration = duration,
                    volume = volume,
                    IsBackgroundMusic = isBackgroundMusic
                };
                audioTracks[trackIndex] = track;
			}
			else 
			{
				if (audioTracks.ContainsKey(trackIndex)) 
					audioTracks.Remove(trackIndex);
			}
        }

		/// <summary>
		/// Destroys the timeline and builds a new one with four tracks, then adds each stored track
		/// unless it is background music while DisableMusic is set. The graph is built and seeked
		/// to ClippingStart only if at least one track was added. Any exception is written to the
		/// trace and not rethrown.
		/// </summary>
		public void RebuildBackgroundAudio()
		{
            try
            {
				Trace.WriteLine("RebuildAudio, tracks = " + audioTracks.Count + " duration: "+SelectedDuration.TotalSeconds);

                audioTimeline.DestroyGraph();
                audioTimeline.RemoveAllTracks();
                audioTimeline.DestroyTimeline();

                audioTimeline = new TimelineBuilderNET();
                audioTimeline.CreateTimeline(256, 256, 25, 25);
                for (int i = 0; i < 4; i++)
                    audioTimeline.AddAudioTrack();

                // Reset before the loop, so a rebuild with no eligible tracks turns off every
                // audio call in Run, Pause, Stop and Seek.
                hasAudio = false;
                if (audioTracks.Count > 0)
                {
                    foreach (int trackIndex in audioTracks.Keys)
                    {
                        var track = audioTracks[trackIndex];
                        if (!track.IsBackgroundMusic || !DisableMusic)
                        {
                            // Background music under an active clip gets ClippingStart and
                            // ClippingEnd in place of 0 and the full TotalDuration that other
                            // tracks use.
                            if (track.IsBackgroundMusic && HasClipping)
                            {
                                audioTimeline.SetBackgroundAudio(trackIndex, track.FileName, 0, ClippingStart, ClippingEnd, false, track.volume, true);
                            }
                            else
                            {
                                audioTimeline.SetBackgroundAudio(trackIndex, track.FileName, 0, 0, TotalDuration.TotalSeconds, false, track.volume, track.IsBackgroundMusic);
                            }
                            hasAudio = true;
                        }
                    }
                    if (hasAudio)
                    {
                        audioTimeline.BuildGraph();
                        // Seeks to ClippingStart even without a valid clip; this is 0 unless
                        // ClippingStart was set.
                        audioTimeline.Seek(ClippingStart);
                    }
                }
            }
            catch (Exception err)
            {
                Trace.WriteLine(err.Message +"\r\n" +err.ToString());
            }
		}

        void audioTimeline_OnGraphCompleted()
        {
            Trace.WriteLine("audioTimeline OnGraphCompleted");
        }

        /// <summary>
        /// Inserts at the same index in both collections and ignores Rank; the index must be valid
        /// for both.
        /// </summary>
        public void InsertLayer(Layer layer, int ind)
        {
            layers.Insert(ind, layer);
            grid.Children.Insert(ind, layer.RootElem);
            layer.Engine = this;
        }

        /// <summary>
        /// Moves the layer to the end of both collections so it is drawn on top, whatever its Rank;
        /// a layer that is not present is ignored.
        /// </summary>
        public void SendToFront(Layer layer)
        {
            if (layer == null) return;
            try
            {
                if (layers.Contains(layer))
                {
                    layers.Remove(layer);
                    grid.Children.Remove(layer.RootElem);
                    layers.Add(layer);
                    grid.Children.Add(layer.RootElem);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }
        public void BringToBack(Layer layer)
        {
            if (layer == null) return;

            // The target slot is just above the layer with ID "background", or 0 if there is none.
            // Example: background at index 0 with three layers gives idx 1. With only the
            // background and one other layer, idx 1 equals Count - 1, so the method returns.
            int idx = 0;
            var bgLayer = GetLayerById<ImageLayer>("background");
            if (bgLayer != null)
                idx = layers.IndexOf(bgLayer) + 1;

            if (idx >= layers.Count - 1)
                return;

            try
            {
                if (layers.Contains(layer))
                {
                    layers.Remove(layer);
                    grid.Children.Remove(layer.RootElem);
                    InsertLayer(layer, idx);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Inserts before the first layer with a higher Rank, so equal ranks keep the order in
        /// which they were added. Example: ranks [0, 5, 5, 10] and a new layer of rank 5 give index
        /// 3.
        /// </summary>
        public void AddLayer(Layer layer)
        {
            int idx = -1;
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i].Rank > layer.Rank)
                {
                    idx = i;
                    break;
                }
            }
            if (idx >= 0)
            {
                layers.Insert(idx, layer);
                grid.Children.Insert(idx, layer.RootElem);
            }
            else
            {
                grid.Children.Add(layer.RootElem);
                layers.Add(layer);
            }

            layer.Engine = this;
        }

        /// <summary>
        /// Maps a type name to a new layer, or returns null for an unknown name. "face" is not
        /// mapped here because ApplyScriptlet builds its layer pair itself, and image and stamp
        /// layers get an empty folder.
        /// </summary>
        public Layer CreateLayer(string type)
        {
            Layer layer = null;
            if (type == "image") layer = new ImageLayer(this, "");
            else if (type == "stamp") layer = new StampLayer(this, "");
            else if (type == "text") layer = new TextLayer(this);
            else if (type == "webcam") layer = new WebcamLayer(this);
            else if (type == "video") layer = new VideoPlaybackLayer(this);
            else if (type == "process") layer = new ProcessLayer(this);
            else if (type == "raw") layer = new RawLayer(this);
            else if (type == "coloredText") layer = new ColoredTextLayer(this);
            else if (type == "scene") layer = new SceneLayer(this);

            return layer;
        }

        public void RemoveScriptlet(string scriptID)
        {
            Trace.WriteLine("RemoveScriptlet: "+scriptID);
            //remove layers with the scriptid
            var layers2del = layers.Where(layer => layer.ScriptID==scriptID).ToList();
            foreach (var layer2del in layers2del)
            {
                RemoveLayer(layer2del);
            }
        }

        /// <summary>
        /// Joins the last two path segments with '/'. Example: "C:\fx\hats\top.xml" gives
        /// "hats/top.xml". A path with fewer than two segments makes the index negative and throws.
        /// </summary>
        string GetScriptID(string scriptFile)
        {
            var parts = scriptFile.Split('\\', '/');
            return parts[parts.Length - 2] + "/" + parts[parts.Length - 1];
        }

        public void ApplyScriptlet(string path)
        {
            XDocument xdoc = XDocument.Load(path);
            // Example: "C:\fx\top.xml" gives "C:\fx\top_files\", the folder from which image and
            // stamp layers load their files.
            string scriptFolder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)) + "_files\\";

            Trace.WriteLine("scriptFolder: " + scriptFolder);

            Trace.WriteLine("layers count: " + (xdoc.Root.Elements("layer")).Count());
            foreach (var xLayer in xdoc.Root.Elements("layer"))
            {
                // Each element has its own try block, so an element that fails, including one with
                // no type attribute, is written to the trace and the rest still load.
                try
                {
                    string type = xLayer.Attribute("type").Value;
                    if (type == "image")
                    {
                        Trace.WriteLine("adding image layer");
                        var imgLayer = new ImageLayer(this, scriptFolder);
                        // Only image and stamp layers get ScriptID set here, so RemoveScriptlet
                        // matches them through this value.
                        imgLayer.ScriptID = GetScriptID(path);
                        imgLayer.Initialize(xLayer);
                        AddLayer(imgLayer);
                    }
                    else if (type == "stamp")
                    {
                        Trace.WriteLine("adding stamp layer");
                        var stampLayer = new StampLayer(this, scriptFolder);
                        stampLayer.ScriptID = GetScriptID(path);
                        stampLayer.Initialize(xLayer);
                        AddLayer(stampLayer);
                    }
                    else if (type == "face")
                    {
                        // A "face" element builds two layers from the same XML: a live FaceLayer
                        // that receives the current face frame if one exists, and a
                        // FacePlaybackLayer that stays hidden until PlaybackMode shows it.
                        var faceLayer = new FaceLayer(this);
                        faceLayer.Initialize(xLayer);
                        AddLayer(faceLayer);
                        if (faceFrame != null)
                        {
                            faceLayer.SetFaceSource(faceFrame);
                        }

                        var facePlaybackLayer = new FacePlaybackLayer(this);
                        facePlaybackLayer.Initialize(xLayer);
                        AddLayer(facePlaybackLayer);
                        facePlaybackLayer.FaceTransformChanged += delegate(object obj, EventArgs args)
                        {
                            // A face transform change redraws the current frame only while the
                            // engine is not running, because a running engine already updates
                            // every frame.
                            if (state != EngineState.Run)
                                Update(currentTime);
                        };
                        facePlaybackLayer.Hide();
                    }
                    else
                    {
                        Layer layer = CreateLayer(type);
                        if (layer != null)
                        {
                            layer.Initialize(xLayer);
                            AddLayer(layer);
                        }
                        else Trace.WriteLine("unknown layer: " + type);
                    }
                }
                catch (Exception err)
                {
                    Trace.WriteLine(err.Message+"\n"+err.ToString());
                }
            }

            Trace.WriteLine("scriptlet applied, count = " + layers.Count);
        }

        /// <summary>
        /// Matches the exact runtime type and returns the lowest such layer in drawing order; the
        /// generic overloads below use "is", so they also match derived types.
        /// </summary>
        public Layer GetLayerByType(Type t)
        {
            foreach (Layer layer in Layers)
            {
                if (layer.GetType() == t)
                {
                    return layer;
                }
            }
            return null;
        }

        public void AddLayer(XElement xLayer)
        {
        }

        public T GetLayerById<T>(string id) where T : class
        {
            // Returns the first layer with that ID that is also of type T, or null.
            return layers.Where(layer => layer.ID == id && layer is T).Select(layer => layer as T).FirstOrDefault();
        }

        public T GetLayerByType<T>() where T : class
        {
            return layers.Where(layer => layer is T).Select(layer => layer as T).FirstOrDefault();
        }

        public bool HasLayer<T>() where T : class
        {
            return layers.Where(layer => layer is T).FirstOrDefault() != null;
        }
        
        private Layer GetSelectedLayer()
        {
            return layers.Where(layer => layer.Selected).FirstOrDefault();
        }

        /// <summary>
        /// Looks up the index separately in the Grid and in the list, so each collection is updated
        /// only where the old layer is found.
        /// </summary>
        public void ReplaceLayer(Layer oldLayer, Layer newLayer)
        {
            int idx = grid.Children.IndexOf(oldLayer.RootElem);
            if (idx >= 0)
            {
                grid.Children.Remove(oldLayer.RootElem);
                grid.Children.Insert(idx, newLayer.RootElem);
            }
            idx = layers.IndexOf(oldLayer);
            if (idx >= 0)
            {
                layers[idx] = newLayer;
            }
        }

        /// <summary>
        /// Does nothing for a layer that is not present, and does not call the layer's Release.
        /// </summary>
        public void RemoveLayer(Layer layer)
        {
            if (grid.Children.Contains(layer.RootElem))
            {
                grid.Children.Remove(layer.RootElem);
            }

            if (Layers.Contains(layer))
            {
                Layers.Remove(layer);
            }
        }

        public void Show()
        {
            grid.Visibility = System.Windows.Visibility.Visible;
        }

        public void Hide()
        {
            grid.Visibility = System.Windows.Visibility.Hidden;
        }

        public void RunOnceWithTimer()
        {
        }

        /// <summary>
        /// A second call while running does nothing. In playback, a paused storyboard resumes and a
        /// stopped one begins; in preview, the "" storyboard begins. Preview skips layers whose
        /// exact type is FacePlaybackLayer and layers with ID "playback". Audio starts only in
        /// playback with audio built and not muted.
        /// </summary>
        public void Run()
        {
            if (state == EngineState.Run) return;
            if (PlaybackMode)
            {
                if (state == EngineState.Paused) PlaybackStoryboard.Resume(grid);
                else if (state == EngineState.Stopped)
                {
                    // Begins as controllable, which the later Pause, Resume, Seek and
                    // SetSpeedRatio calls on the grid require.
                    PlaybackStoryboard.Begin(grid, true);
                }
                // Manual sync runs the storyboard at a tenth of normal speed; Update then seeks it
                // to the exact time. The ratio is set once the storyboard has begun.
                if (manualSync) PlaybackStoryboard.SetSpeedRatio(grid, 0.1);
            }
            else Storyboard.Begin(grid, true);

            state = EngineState.Run;

            foreach (Layer layer in layers)
            {
                if (PlaybackMode || ((!(layer.GetType() == typeof(FacePlaybackLayer))) && layer.ID != "playback"))
                {
                    layer.Run();
                }
            }

            if (PlaybackMode && hasAudio && !muted)
            {
                audioTimeline.RunGraph();
            }
        }

        /// <summary>
        /// Does nothing outside playback mode. Audio is paused whenever it was built, even if
        /// muting kept it from starting.
        /// </summary>
        public void Pause()
        {
            try
            {
                if (!PlaybackMode) return;
                state = EngineState.Paused;
                if (PlaybackMode)
                    PlaybackStoryboard.Pause(grid);
                else
                {
                    Trace.WriteLine("Warning! Pause during Preview!?");
                    Storyboard.Pause(grid);
                }

                foreach (Layer layer in layers)
                {
                    layer.Pause();
                }

                if (hasAudio)
                {
                    audioTimeline.PauseGraph();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Stops the storyboard of the current mode, every layer and any built audio; exceptions
        /// are written to the trace.
        /// </summary>
        public void Stop()
        {
            try
            {
                state = EngineState.Stopped;
                if (PlaybackMode)
                    PlaybackStoryboard.Stop(grid);
                else Storyboard.Stop(grid);

                foreach (Layer layer in layers)
                {
                    layer.Stop();
                }
                if (hasAudio)
                {
                    audioTimeline.StopGraph();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        public void Update()
        {
            Update(currentTime);
        }
        
        /// <summary>
        /// Layers update in drawing order; if one throws, the rest are skipped for that call and
        /// the error is written to the trace.
        /// </summary>
        public void Update(double currentTime)
        {
            try
            {
                this.currentTime = currentTime;
                foreach (Layer layer in layers)
                {
                    layer.Update(currentTime);
                }
                if (manualSync && PlaybackMode)
                {
                    PlaybackStoryboard.Seek(grid, TimeSpan.FromSeconds(currentTime), TimeSeekOrigin.BeginTime);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Layers seek first and Update redraws at the new time last. In playback, the storyboard
        /// is seeked only when not stopped, while in preview it is always seeked; audio follows
        /// when built.
        /// </summary>
        public void Seek(double time)
        {
            foreach (Layer layer in layers)
            {
                layer.Seek(time);
            }

            if (PlaybackMode)
            {
                if (state != EngineState.Stopped)
                    PlaybackStoryboard.Seek(grid, TimeSpan.FromSeconds(time), TimeSeekOrigin.BeginTime);
            }
            else Storyboard.Seek(grid, TimeSpan.FromSeconds(time), TimeSeekOrigin.BeginTime);

            if (hasAudio)
            {
                audioTimeline.Seek(time);
            }
            Update(time);
        }

        /// <summary>
        /// Begins the named storyboard without a target element and not as controllable, unlike the
        /// "" and "playback" storyboards started in Run.
        /// </summary>
        public void StartStoryboard(string action)
        {
            Trace.WriteLine("StartStoryboard: " + action);
            if (Storyboards.ContainsKey(action))
            {
                Storyboards[action].Begin();
            }
            else Trace.WriteLine("Storyboard not found!");
        }

        /// <summary>
        /// Creates an empty storyboard for an unknown trigger name, so callers always get an
        /// instance to add animations to.
        /// </summary>
        public Storyboard GetStoryboard(string triggerName)
        {
            if (!Storyboards.ContainsKey(triggerName))
                Storyboards[triggerName] = new Storyboard();

            return Storyboards[triggerName];
        }

        /// <summary>
        /// For a nested engine whose parent layer is a webcam or video playback layer, applies the
        /// parent engine's face transform first and then the parent layer's transform, recursing
        /// outward. Otherwise it returns this engine's own transform.
        /// </summary>
        public MatrixTransform GetFaceTransform()
        {
            if (parentLayer != null)
            {
                if (parentLayer is WebcamLayer)
                {
                    var webcamLayer = (parentLayer as WebcamLayer);
                    return new MatrixTransform(webcamLayer.Engine.GetFaceTransform().Matrix * webcamLayer.LayerTransform);
                }
                else if (parentLayer is VideoPlaybackLayer)
                {
                    var playbackLayer = (parentLayer as VideoPlaybackLayer);
                    return new MatrixTransform(playbackLayer.Engine.GetFaceTransform().Matrix * playbackLayer.LayerTransform);
                }
            }
            return faceTransform;
        }

        /// <summary>
        /// Measures the angle from the point (0.5, 0.5) in degrees. The left side is mirrored so
        /// that pointing straight out is 0, and the result is clamped to ±60. Examples: right (1,
        /// 1) gives 45; left (0, 0.5) gives 0; left (0, 1) gives -135 - 180 + 270, that is -45;
        /// left (0, 0) gives 45.
        /// </summary>
        double GetAngle(double x, double y, bool leftSide)
        {
            double angle = Math.Atan2(y - 0.5, x - 0.5);
            if (leftSide)
            {
                if (angle < 0)
                    angle = 180 + (angle * 180 / Math.PI);
                else
                    angle = angle * 180 / Math.PI - 180;
            }
            else
            {
                angle = angle * 180 / Math.PI;
            }
            if (angle > 60) angle = 60;
            if (angle < -60) angle = -60;
            return angle;
        }

        /// <summary>
        /// Returns 0 when no left hand is reported.
        /// </summary>
        public double GetLeftHandAngle()
        {
            if (HasLeftHand)
            {
                return GetAngle(LeftHandPos.X, LeftHandPos.Y, true);
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 when no right hand is reported.
        /// </summary>
        public double GetRightHandAngle()
        {
            if (HasRightHand)
            {
                return GetAngle(RightHandPos.X, RightHandPos.Y, false);
            }
            return 0;
        }

        /// <summary>
        /// GetFaceTransform reads this to compose the transform through the owning layer.
        /// </summary>
        public Layer ParentLayer { get { return parentLayer; } set { parentLayer = value; } }
        public Engine Wrapper { get { return wrapper; } set { wrapper = value; } }
        Engine wrapper;

        public Engine InternalEngine
        {
            get
            {
                // Uses the first ProcessLayer, derived types included, and returns its effect
                // engine, or null when there is none.
                var process = this.GetLayerByType<ProcessLayer>();
                if (process != null)
                {
                    return process.EffectEngine;
                }
                return null;
            }
        }

        /// <summary>
        /// Removes every layer from both collections without releasing them, and recreates the ""
        /// and "playback" storyboards so that Storyboard and PlaybackStoryboard keep working; audio
        /// entries are left unchanged.
        /// </summary>
        public void Clear()
        {
            layers.Clear();
            grid.Children.Clear();
            Storyboards.Clear();
            Storyboards[""] = new Storyboard();
            Storyboards["playback"] = new Storyboard();
        }
    }
}
