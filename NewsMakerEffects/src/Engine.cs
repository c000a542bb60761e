/*
 * Hosts the layers of one composition inside a clipped Grid that sits in a root Grid. The Layers
 * list and the grid's Children are kept in the same order, so the last entry is drawn on top and
 * is hit-tested first. While LayoutEditable is set, the mouse handlers hit-test the layers and
 * move or resize the chosen layer by rewriting its root element's margin and size, then raise the
 * selection, position and double-click events. Run, Pause, Stop, Seek and Update pass the call to
 * the layers and to either the preview storyboard (key "") or the playback storyboard (key
 * "playback"), chosen by PlaybackMode; in playback they also drive the audio timeline. Background
 * tracks are kept in a dictionary and only reach the timeline when RebuildBackgroundAudio runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Linq;

using System.Windows.Media.Imaging;

using System.Diagnostics;
using System.Windows.Media.Animation;

using BranoVio;

namespace NewsMakerEffects
{
    /// <summary>
    /// Hosts a stack of layers in one clipped Grid, routes mouse drag/resize editing to them, and
    /// drives two storyboards (preview and playback) plus an BranoVio audio timeline that must be
    /// kept in step by Run, Pause, Stop and Seek.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// Keyed by timeline track index. SetBackgroundAudio adds, replaces or removes entries, and
        /// RebuildBackgroundAudio pushes every entry into the timeline.
        /// </summary>
        Dictionary<int, AudioTrack> audioTracks = new Dictionary<int, AudioTrack>();
        public Dictionary<int, AudioTrack> BackgroundAudioTracks
        {
            get
            {
                return audioTracks;
            }
        }
        List<Layer> layers = new List<Layer>();
        public bool IsSelectable { get; set; }
        /// <summary>
        /// The Storyboard and PlaybackStoryboard properties index straight into this dictionary, so
        /// they throw KeyNotFoundException if "" or "playback" is missing. The Grid constructor and
        /// Clear always create both keys, and GetStoryboard adds other keys on demand.
        /// </summary>
        public Dictionary<string, Storyboard> Storyboards = new Dictionary<string, Storyboard>();

        public Storyboard Storyboard
        {
            get { return Storyboards[""]; }
        }

        public Storyboard PlaybackStoryboard
        {
            get { return Storyboards["playback"]; }
        }

        public List<Layer> Layers
        {
            get { return layers; }
        }

        Grid grid;

        public Grid Grid
        {
            get { return grid; }
        }

        /// <summary>
        /// Attach copies this from the root grid's Width. It is the declared width, not
        /// ActualWidth, so it is NaN when the root has no explicit Width.
        /// </summary>
        public double CanvasWidth
        {
            get { return grid.Width; }
        }

        public double CanvasHeight
        {
            get { return grid.Height; }
        }

        /// <summary>
        /// Shares src's Grid and root Grid instead of building new ones; only these two fields are
        /// taken from src.
        /// </summary>
        public Engine(Engine src)
        {
            grid = src.Grid;
            rootGrid = src.rootGrid;
        }

        public TimeSpan StartTime { get; set; }
        public double Start { get { return StartTime.TotalSeconds; } }

        /// <summary>
        /// Write-only through Duration and read back through TotalDuration. HasClipping and
        /// SelectedDuration measure the clip range against it.
        /// </summary>
        TimeSpan duration;
        public TimeSpan Duration { set { duration = value; } }

        public TimeSpan TotalDuration { get { return duration; } }

        double clippingStart = 0;
        /// <summary>
        /// A negative start is clamped to zero. The playback storyboard's BeginTime is then set to
        /// minus that value, so Begin starts partway in: a start of 3.5 gives BeginTime -3.5 s, and
        /// playback opens at 3.5 s of the timeline.
        /// </summary>
        public double ClippingStart
        {
            get { return clippingStart; }
            set
            {
                clippingStart = value;
                // this value could be negative if this is a complex layer
                if (clippingStart < 0)
                    clippingStart = 0;
                PlaybackStoryboard.BeginTime = -TimeSpan.FromSeconds(clippingStart);
            }
        }

        /// <summary>
        /// The default of -1 can never exceed ClippingStart, which is clamped to zero or more, so
        /// HasClipping stays false until an end is set.
        /// </summary>
        double clippingEnd = -1.0;
        public double ClippingEnd
        {
            get { return clippingEnd; }
            set { clippingEnd = value; }
        }

        /// <summary>
        /// Example: with a duration of 10 s, start 2 and end 6 gives true. An end of 12 gives false
        /// because it passes the duration, and an end equal to the start also gives false.
        /// </summary>
        public bool HasClipping
        {
            get { return ClippingEnd > ClippingStart && ClippingEnd <= duration.TotalSeconds; }
        }

        /// <summary>
        /// With start 2 and end 6 this is 4 s; without a valid clip it is the whole duration.
        /// </summary>
        public TimeSpan SelectedDuration
        {
            get
            {
                if (HasClipping)
                    return TimeSpan.FromSeconds(ClippingEnd - ClippingStart);
                else
                    return duration;
            }
        }

        /// <summary>
        /// Example: StartTime 5 s with a 2–6 clip gives 5 + 4 = 9.
        /// </summary>
        public double End { get { return Start + SelectedDuration.TotalSeconds; } }

        /// <summary>
        /// The setter pushes the frame to every WebcamLayer in the list at that moment. A webcam
        /// layer added later gets no frame until the next assignment.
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
                    {
                        (layer as WebcamLayer).Frame = webcamFrame;
                    }
                }
            }
        }

        WriteableBitmap webcamFrame;

        /// <summary>
        /// These are public delegate fields, not events. Each is raised with the affected layer as
        /// sender and null arguments.
        /// </summary>
        public EventHandler SelectedLayerChanged;
        public EventHandler LayerPositionChanged;
        public EventHandler LayerDoubleClicked;

        // if true the playback storyboard is synced manually in Update
        bool manualSync = false;

        public bool IsRunning
        {
            get { return state == EngineState.Run; }
        }

        /// <summary>
        /// Only Run, Pause and Stop write this. Run's early return, Pause's resume path and Seek's
        /// storyboard skip all depend on it.
        /// </summary>
        EngineState state;

        BranoVio.TimelineBuilderNET audioTimeline;

        public BranoVio.TimelineBuilderNET AudioTimeline
        {
            get { return audioTimeline; }
        }

        /// <summary>
        /// The last time passed to Update. The parameterless Update and the face-transform handler
        /// in ApplyScriptlet render this time again.
        /// </summary>
        double currentTime;

        /// <summary>
        /// The next track AddSound writes to. It starts at 1, AddSound stops once it reaches 8, and
        /// ResetSounds sets it back to 1.
        /// </summary>
        int currentAudioTrack = 1;

        /// <summary>
        /// Destroys the audio graph before the timeline itself, then calls Release on every layer
        /// still in the list.
        /// </summary>
        public void Release()
        {
            audioTimeline.DestroyGraph();
            audioTimeline.DestroyTimeline();
            foreach (var layer in Layers)
            {
                layer.Release();
            }
        }

        /// <summary>
        /// Read only by RebuildBackgroundAudio, which then skips tracks flagged as background
        /// music. A change takes effect at the next rebuild.
        /// </summary>
        public bool DisableMusic=false;

        /// <summary>
        /// The engine grid starts collapsed, so Show must be called before anything is visible. The
        /// audio timeline is given 8 tracks here, which is the same count RebuildBackgroundAudio
        /// recreates and AddSound uses as its limit.
        /// </summary>
        public Engine(Grid rootGrid)
        {
            this.rootGrid = rootGrid;

            grid = new Grid() { Name = "Engine" };
            grid.ClipToBounds = true;

            grid.RenderTransform = new TranslateTransform(0, 0);

            grid.PreviewMouseLeftButtonDown += grid_PreviewMouseLeftButtonDown;

            grid.MouseLeftButtonDown += new MouseButtonEventHandler(grid_MouseLeftButtonDown);
            grid.MouseLeftButtonUp += new MouseButtonEventHandler(grid_MouseLeftButtonUp);
            grid.MouseMove += new MouseEventHandler(grid_MouseMove);

            grid.HorizontalAlignment = HorizontalAlignment.Center;

            grid.Visibility = Visibility.Collapsed;

            Storyboards[""] = new Storyboard();
            Storyboards["playback"] = new Storyboard();

            audioTimeline = new BranoVio.TimelineBuilderNET();

            audioTimeline.CreateTimeline(256, 256, 25.0, 25.0);

            for (int i = 0; i < 8; i++)
                audioTimeline.AddAudioTrack();

            Attach(rootGrid);
        }

        /// <summary>
        /// Clears rootGrid only when the grid was actually a child of it. After a detach, Attach
        /// must be given a root again before the engine is placed anywhere.
        /// </summary>
        public void Detach()
        {
            if (rootGrid != null && rootGrid.Children.Contains(grid))
            {
                rootGrid.Children.Remove(grid);
                rootGrid = null;
            }
        }

        /// <summary>
        /// Copies the root's declared size and adds the grid only if it is not already a child, so
        /// repeated calls with the same root do not duplicate it. Detach first when moving to
        /// another root, because WPF will not add an element that is already a child of another
        /// panel.
        /// </summary>
        public void Attach(Grid rootGrid)
        {
            this.rootGrid = rootGrid;

            grid.Width = this.rootGrid.Width;
            grid.Height = this.rootGrid.Height;

            if (!this.rootGrid.Children.Contains(grid))
            {
                this.rootGrid.Children.Add(grid);
            }
        }

        /// <summary>
        /// Ends a drag. LayerPositionChanged is raised once here instead of on every mouse move.
        /// isMoving and sizing are not cleared here; the next mouse down resets them.
        /// </summary>
        void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!layoutEditable)
                return;

            mouseDown = false;

            if (selectedLayer != null)
            {
                if (isMoving || sizing > 0)
                {
                    // position changes are reported on mouse up
                    if (LayerPositionChanged != null)
                        LayerPositionChanged(selectedLayer, null);
                }
            }
        }

        /// <summary>
        /// While hovering, only the selected layer's edges change the cursor, because
        /// CheckPointOnEdge is called for that layer alone.
        /// </summary>
        void UpdateCursor(Point pt)
        {
            if (selectedLayer == null)
                return;

            CheckPointOnEdge(selectedLayer, pt);
        }

        /// <summary>
        /// Walks from the end of Layers because the last layer is drawn topmost. The first visible,
        /// selectable layer that gives a non-zero code wins and is written to the ref argument; if
        /// none does, the argument is set to null and 0 is returned. CheckPointOnEdge sets the
        /// cursor as a side effect, so the cursor reflects the last layer tested.
        /// </summary>
        int LayerHitTest(Point pt, ref Layer selectedLayer)
        {
            for (int i = Layers.Count - 1; i >= 0; i--)
            {
                Layer layer = Layers[i];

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

        bool mouseDown = false;
        Point startPoint;

        Layer selectedLayer = null;

        /// <summary>
        /// The margin and rendered size captured at mouse down. Each mouse move computes the new
        /// geometry from these values plus the total offset from startPoint, not step by step, so
        /// rounding errors do not build up during a drag.
        /// </summary>
        double orgLeft;
        double orgTop;
        double orgWidth;
        double orgHeight;

        bool isMoving = false;
        /// <summary>
        /// The edge being dragged, using CheckPointOnEdge's codes: 1 is left, 2 is right, 3 is top,
        /// 4 is bottom, and 0 means the layer is not being resized.
        /// </summary>
        int sizing = 0;

        public bool LayoutEditable
        {
            get { return layoutEditable; }
            set { layoutEditable = value; }
        }

        Grid rootGrid;
        bool layoutEditable = false;

        public EventHandler<CursorRequestEventArgs> CursorChangeRequest;

        void grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!layoutEditable)
                return;

            // Taken relative to the engine grid, the same space the layers' margins are set in.
            Point pt = e.GetPosition(grid);

            if (mouseDown)
            {
                // Offsets from the mouse-down point, not from the previous move.
                double delX = pt.X - startPoint.X;
                double delY = pt.Y - startPoint.Y;

                if (isMoving && selectedLayer != null)
                {
                    // actual move
                    selectedLayer.RootElem.Margin = new Thickness(orgLeft + delX, orgTop + delY, 0, 0);
                }
                else if (sizing > 0 && selectedLayer != null)
                {
                    double newWidth = 0;
                    double newHeight = 0;

                    int minWidth = 20;
                    int minHeight = 20;

                    double newLeft = orgLeft;
                    double newTop = orgTop;

                    // For the left edge, the offset is flipped so that dragging left grows the
                    // layer while the right edge stays fixed. Example: orgLeft 100, orgWidth 200
                    // and a move of -30 give delX 30, newLeft 70 and newWidth 230, so the right
                    // edge remains at 300.
                    if (sizing == 1 || sizing == 2)
                    {
                        // if we are sizing from left side, we need to invert the position
                        // and update the margin as well
                        if (sizing == 1)
                        {
                            delX = -delX;

                            newLeft = orgLeft - delX;
                        }

                        newWidth = orgWidth + delX;

                        // Example: a 200×100 layer widened to 230 gets a height of 115. The top
                        // stays where it was, so the extra height grows downward.
                        if (selectedLayer.KeepAspectRatio)
                        {
                            newHeight = orgHeight * newWidth / orgWidth;
                        }
                        else
                        {
                            newHeight = orgHeight;
                        }
                    }
                    else if (sizing == 3 || sizing == 4)
                    {
                        // Mirrors the left edge. Example: orgTop 50, orgHeight 100 and a move of
                        // -20 give newTop 30 and newHeight 120.
                        if (sizing == 3)
                        {
                            delY = -delY;

                            newTop -= delY;
                        }

                        newHeight = orgHeight + delY;

                        if (selectedLayer.KeepAspectRatio)
                        {
                            newWidth = orgWidth * newHeight / orgHeight;
                        }
                        else
                        {
                            newWidth = orgWidth;
                        }
                    }

                    // If either side would fall below 20, the whole step is skipped instead of
                    // clamped, so the layer keeps the last size that was accepted. Width and
                    // height are each written only if the layer allows sizing on that axis.
                    if (newWidth >= minWidth && newHeight >= minHeight)
                    {
                        selectedLayer.RootElem.Margin = new Thickness(newLeft, newTop, 0, 0);

                        if (selectedLayer.HorizontalSizable)
                            selectedLayer.RootElem.Width = newWidth;

                        if (selectedLayer.VerticalSizable)
                            selectedLayer.RootElem.Height = newHeight;
                    }
                }
            }
            else
            {
                // With no button held, moving the mouse only updates the cursor over the selected
                // layer.
                UpdateCursor(pt);
            }
        }

        /// <summary>
        /// Resets the drag state, hit-tests, and deselects the previous layer if another layer (or
        /// nothing) was hit. Clicking empty space deselects without raising SelectedLayerChanged.
        /// Code 9, inside a layer that cannot move, selects it without starting a drag.
        /// </summary>
        void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!layoutEditable)
                return;

            mouseDown = true;
            isMoving = false;
            sizing = 0;

            Point pt = e.GetPosition(grid);

            // deselect prev
            Layer oldLayer = selectedLayer;

            // LayerHitTest writes the selectedLayer field directly through the ref argument, which
            // is why oldLayer is saved beforehand.
            int pos = LayerHitTest(pt, ref selectedLayer);

            if (oldLayer != null && oldLayer != selectedLayer)
            {
                oldLayer.Deselect();
            }

            if (pos > 0 && selectedLayer != null)
            {
                startPoint = pt;
                orgLeft = selectedLayer.RootElem.Margin.Left;
                orgTop = selectedLayer.RootElem.Margin.Top;
                orgWidth = selectedLayer.RootElem.ActualWidth;
                orgHeight = selectedLayer.RootElem.ActualHeight;

                if (pos == 5)
                {
                    isMoving = true;
                }
                else if (pos <= 4)
                {
                    sizing = pos;
                }
                else
                {
                    Trace.WriteLine("Fixed layer!");
                }

                // The first click of a double click selects the layer and takes the first branch.
                // The second click hits the same layer with ClickCount 2 and raises
                // LayerDoubleClicked.
                if (oldLayer != selectedLayer)
                {
                    selectedLayer.Select();

                    if (SelectedLayerChanged != null)
                        SelectedLayerChanged(selectedLayer, null);
                }
                else
                {
                    // was it a double click?
                    Trace.WriteLine("click count: " + e.ClickCount);
                    if (e.ClickCount == 2 && LayerDoubleClicked != null)
                    {
                        LayerDoubleClicked(selectedLayer, null);
                    }
                }
            }
        }

        double Distance(Point pt1, Point pt2)
        {
            return Math.Sqrt((pt2.X - pt1.X) * (pt2.X - pt1.X) + (pt2.Y - pt1.Y) * (pt2.Y - pt1.Y));
        }

        /// <summary>
        /// Converts the mouse point to layer coordinates by subtracting the margin. For 90 and 270
        /// degree rotations, width and height are swapped to match the turned footprint. The tests
        /// run in order (left, right, top, bottom, inside), so at a corner the side edge wins: on a
        /// 200×100 layer, point (3,3) returns 1, not 3. The result is 5 inside a movable layer, 9
        /// inside a fixed one and 0 outside, and the grid cursor is set to match.
        /// </summary>
        int CheckPointOnEdge(Layer layer, Point ptMouse)
        {
            FrameworkElement el = layer.RootElem;
            Point pt = new Point();

            pt.X = ptMouse.X - el.Margin.Left;
            pt.Y = ptMouse.Y - el.Margin.Top;

            double width = el.ActualWidth;
            double height = el.ActualHeight;

            if (layer.Rotation == 90 || layer.Rotation == 270)
            {
                width = el.ActualHeight;
                height = el.ActualWidth;
            }

            int size = 7;


            // The 7-pixel band extends on both sides of the edge, so a point 5 pixels outside the
            // left side (pt.X of -5) still counts as the left edge.
            if (Math.Abs(pt.X) < size && pt.Y > 0 && pt.Y < height && layer.Sizable && layer.HorizontalSizable)
            {
                grid.Cursor = Cursors.SizeWE;
                return 1;
            }

            if (Math.Abs(pt.X - width) < size && pt.Y > 0 && pt.Y < height && layer.Sizable && layer.HorizontalSizable)
            {
                grid.Cursor = Cursors.SizeWE;
                return 2;
            }

            if (Math.Abs(pt.Y) < size && pt.X > 0 && pt.X < width && layer.Sizable && layer.VerticalSizable)
            {
                grid.Cursor = Cursors.SizeNS;
                return 3;
            }

            if (Math.Abs(pt.Y - height) < size && pt.X > 0 && pt.X < width && layer.Sizable && layer.VerticalSizable)
            {
                grid.Cursor = Cursors.SizeNS;
                return 4;
            }


            // Strict comparisons, so a point exactly on the boundary counts as outside.
            if (pt.X > 0 && pt.Y > 0 && pt.X < width && pt.Y < height)
            {
                grid.Cursor = Cursors.Arrow;
                if (layer.Movable)
                {
                    grid.Cursor = Cursors.SizeAll;
                    return 5;
                }

                return 9;
            }

            grid.Cursor = Cursors.Arrow;

            return 0;
        }

        void grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Changes only the stored volume; the timeline receives it at the next
        /// RebuildBackgroundAudio. Returns false when no track is stored at that index.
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
        /// An empty path removes the entry; any other path replaces it. The timeline is not touched
        /// until RebuildBackgroundAudio runs.
        /// </summary>
        public void SetBackgroundAudio(int trackIndex, string filePath, double duration, double volume, bool isBackgroundMusic)
        {
            if (filePath != "")
            {
                AudioTrack t = new AudioTrack
                {
                    FileName = filePath,
                    duration = duration,
                    volume = volume,
                    IsBackgroundMusic = isBackgroundMusic
                };
                audioTracks[trackIndex] = t;
            }
            else
            {
                if (audioTracks.ContainsKey(trackIndex))
                {
                    audioTracks.Remove(trackIndex);
                }
            }
        }

        public void RebuildBackgroundAudio()
        {
            try
            {
                Trace.WriteLine("RebuildAudio, tracks = " + audioTracks.Count + " duration: " +
                                                        SelectedDuration.TotalSeconds);

                // The graph is destroyed and the tracks are rebuilt before the sources are set
                // again; the same 8 tracks as in the constructor are added here.
                audioTimeline.DestroyGraph();
                audioTimeline.RemoveAllTracks();

                for (int i = 0; i < 8; i++)
                    audioTimeline.AddAudioTrack();

                if (audioTracks.Count > 0)
                {
                    foreach (var trackIndex in audioTracks.Keys)
                    {
                        AudioTrack t = audioTracks[trackIndex];
                        // A track is skipped only when it is background music and DisableMusic is
                        // set.
                        if (!t.IsBackgroundMusic || !DisableMusic)
                        {
                            // Background music inside a valid clip plays from ClippingStart to
                            // ClippingEnd. Every other track gets 0 to TotalDuration. The
                            // arguments follow the same layout AddSound uses, and the last flag
                            // equals IsBackgroundMusic in both calls.
                            if (t.IsBackgroundMusic && HasClipping)
                                audioTimeline.SetBackgroundAudio(trackIndex, t.FileName, 0, ClippingStart, ClippingEnd,
                                                                                false, t.volume, true);
                            else
                                audioTimeline.SetBackgroundAudio(trackIndex, t.FileName, 0, 0, TotalDuration.TotalSeconds,
                                                    false, t.volume, t.IsBackgroundMusic);
                        }
                    }

                    // The graph is built and seeked to the clip start only when at least one track
                    // is stored. If an exception occurs before this point, hasAudio keeps its
                    // previous value.
                    audioTimeline.BuildGraph();

                    audioTimeline.Seek(ClippingStart);
                }

                hasAudio = audioTracks.Count > 0;

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Inserts at the same index in both collections, which keeps the list order and the
        /// drawing order aligned.
        /// </summary>
        public void InsertLayer(Layer layer, int ind)
        {
            Layers.Insert(ind, layer);
            grid.Children.Insert(ind, layer.RootElem);

            layer.Engine = this;
        }

        /// <summary>
        /// Moving a layer to the end of both collections draws it on top and makes it the first
        /// candidate in LayerHitTest.
        /// </summary>
        public void SendToFront(Layer layer)
        {
            if (layer == null)
                return;

            try
            {
                if (Layers.Contains(layer))
                {
                    Layers.Remove(layer);
                    grid.Children.Remove(layer.RootElem);

                    Layers.Add(layer);
                    grid.Children.Add(layer.RootElem);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// The target position is just above the layer with ID "background", or index 0 if there is
        /// none. Example: with 3 layers and the background at index 1, the target is 2, which is
        /// not below Count - 1, so nothing moves.
        /// </summary>
        public void BringToBack(Layer layer)
        {
            if (layer == null)
                return;

            int ind = 0;

            var bgLayer = GetLayerById<ImageLayer>("background");
            if (bgLayer != null)
            {
                ind = Layers.IndexOf(bgLayer) + 1;
            }
            if (ind >= Layers.Count - 1)
                return;

            try
            {
                if (Layers.Contains(layer))
                {
                    Layers.Remove(layer);
                    grid.Children.Remove(layer.RootElem);

                    InsertLayer(layer, ind);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Appends the layer, so it becomes the topmost.
        /// </summary>
        public void AddLayer(Layer layer)
        {
            grid.Children.Add(layer.RootElem);

            Layers.Add(layer);

            layer.Engine = this;
        }

        /// <summary>
        /// Returns null for any type it does not recognise, including "stamp", which ApplyScriptlet
        /// does accept. The new layer is not added; the caller must call AddLayer.
        /// </summary>
        public Layer CreateLayer(string type)
        {
            Layer layer = null;
            if (type == "image")
            {
                layer = new ImageLayer(this, "");
            }
            else if (type == "text")
            {
                layer = new TextLayer(this);
            }
            else if (type == "webcam")
            {
                layer = new WebcamLayer(this);
            }
            else if (type == "video")
            {
                layer = new VideoPlaybackLayer(this);
            }
            else if (type == "color_text")
            {
                layer = new ColorTextLayer(this);
            }
            return layer;
        }


        /// <summary>
        /// The matches are copied to a list first because RemoveLayer changes the layers list
        /// during the loop.
        /// </summary>
        public void RemoveScriptlet(string scriptID)
        {
            Trace.WriteLine("RemoveScriptlet: " + scriptID);

            var list = layers.Where(layer => layer.ScriptID == scriptID).ToList();
            foreach (var layer in list)
            {
                RemoveLayer(layer);
            }
        }

        /// <summary>
        /// Joins the last two path segments with "/". Example: "C:\fx\hats\top.xml" gives
        /// "hats/top.xml". A path with no separator throws IndexOutOfRangeException.
        /// </summary>
        string GetScriptID(string scriptFile)
        {
            string[] parts = scriptFile.Split(new char[] {'\\', '/'});
            return (parts[parts.Length - 2]+"/"+parts[parts.Length-1]);
        }

        /// <summary>
        /// The asset folder is the script path without its extension plus "_files\":
        /// "C:\fx\hat.xml" gives "C:\fx\hat_files\". A load error is not caught here. Each layer
        /// element is caught on its own, so one bad layer does not stop the rest, and unknown types
        /// are ignored. Only image layers are given a ScriptID, so only they are removed by
        /// RemoveScriptlet.
        /// </summary>
        public void ApplyScriptlet(string path)
        {
            var xdoc = XDocument.Load(path);

            var scriptFolder = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)) + "_files\\";

            Trace.WriteLine("scriptFolder: " + scriptFolder);

            Trace.WriteLine("layers count: " + xdoc.Root.Elements("layer").Count());

            foreach (XElement xLayer in xdoc.Root.Elements("layer"))
            {
                try
                {
                    // Check the type of the layer

                    string layerType = xLayer.Attribute("type").Value;

                    if (layerType == "image" || layerType == "stamp")
                    {
                        Trace.WriteLine("added image layer");

                        ImageLayer layer = new ImageLayer(this, scriptFolder);
                        layer.ScriptID = GetScriptID(path);

                        layer.Initialize(xLayer);
                        AddLayer(layer);
                    }
                    else if (layerType == "face")
                    {
                        var layer = new FaceLayer(this);
                        layer.Initialize(xLayer);
                        AddLayer(layer);


                        var facePlaybackLayer = new FacePlaybackLayer(this);
                        facePlaybackLayer.Initialize(xLayer);
                        AddLayer(facePlaybackLayer);

                        // While running, the next Update shows the change anyway. When paused or
                        // stopped, the current time is rendered again so the new face transform
                        // appears at once.
                        facePlaybackLayer.FaceTransformChanged += (obj, args) =>
                        {
                            if (state != EngineState.Run)
                                Update(currentTime);
                        };

                        // Hidden because preview shows the FaceLayer; the PlaybackMode setter
                        // swaps the two.
                        facePlaybackLayer.Hide();
                    }
                    else if(layerType=="scene")
                    {
                        var layer = new SceneLayer(this);
                        layer.Initialize(xLayer);
                        AddLayer(layer);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message + "\n" + ex.ToString());
                }
            }

            Trace.WriteLine("scriptlet applied, count = " + Layers.Count);
        }

        /// <summary>
        /// Exact type match, so subclasses are not found, unlike the generic overload. Returns the
        /// lowest matching layer in drawing order.
        /// </summary>
        public Layer GetLayerByType(Type t)
        {
            foreach (var layer in Layers)
            {
                if (layer.GetType()==t)
                    return layer;
            }
            return null;
        }

        public void AddLayer(XElement xLayer)
        {
        }

        public T GetLayerById<T>(string id) where T : class
        {
            return (from layer in Layers where layer.ID == id && layer is T select layer as T).FirstOrDefault();
        }


        public T GetLayerByType<T>() where T : class
        {
            return (from layer in Layers where layer is T select layer as T).FirstOrDefault();
        }

        public bool HasLayer<T>() where T : class
        {
            return (from layer in layers where layer is T select layer).FirstOrDefault() != null;
        }

        /// <summary>
        /// Reads each layer's Selected flag instead of the selectedLayer field.
        /// </summary>
        Layer GetSelectedLayer()
        {
            return (from layer in Layers where layer.Selected == true select layer).FirstOrDefault();
        }

        /// <summary>
        /// Read by the PlaybackMode setter only when the mode changes.
        /// </summary>
        bool webcamOn = true;

        public bool WebcamOn
        {
            get { return webcamOn; }
            set { webcamOn = value; }
        }

        /// <summary>
        /// Puts newLayer at the same position in both collections, and skips any collection that
        /// does not contain oldLayer. Unlike AddLayer and InsertLayer, this does not assign
        /// newLayer.Engine.
        /// </summary>
        public void ReplaceLayer(Layer oldLayer, Layer newLayer)
        {
            int indInGrid = grid.Children.IndexOf(oldLayer.RootElem);
            if (indInGrid >= 0)
            {
                grid.Children.Remove(oldLayer.RootElem);
                grid.Children.Insert(indInGrid, newLayer.RootElem);
            }

            int indInLayers = layers.IndexOf(oldLayer);
            if (indInLayers >= 0)
            {
                layers[indInLayers] = newLayer;
            }
        }


        /// <summary>
        /// Either collection may lack the layer without error. The layer is not released here.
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
            grid.Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            grid.Visibility = Visibility.Collapsed;
        }

        bool playbackMode;
        /// <summary>
        /// Does nothing when the value is unchanged. Each switch swaps visibility between pairs of
        /// layers matched by exact type: FacePlaybackLayer against FaceLayer, and the
        /// VideoPlaybackLayer with ID "playback" against WebcamLayer, with both webcam-side layers
        /// also gated by WebcamOn. If several layers of one kind exist, the last one found takes
        /// part in the effect handoff below.
        /// </summary>
        public bool PlaybackMode
        {
            get { return playbackMode; }
            set
            {
                if (playbackMode == value)
                    return;

                playbackMode = value;

                if (!playbackMode)
                {
                    PlaybackStoryboard.Stop(grid);
                }
                
                WebcamLayer webcamLayer = null;
                VideoPlaybackLayer webcamPlaybackLayer=null;

                foreach (var layer in Layers)
                {
                    
                    if (layer.GetType() == typeof(FacePlaybackLayer))
                    {
                        if (playbackMode)
                            layer.Show();
                        else
                            layer.Hide();
                    }
                    else if (layer.GetType() == typeof(FaceLayer))
                    {
                        if (playbackMode)
                            layer.Hide();
                        else
                            layer.Show();
                    }
                    else if (layer.GetType()==typeof(VideoPlaybackLayer) && layer.ID=="playback")
                    {
                        if (playbackMode && webcamOn)
                            layer.Show();
                        else
                            layer.Hide();
                        webcamPlaybackLayer = layer as VideoPlaybackLayer;
                    }
                    else if (layer.GetType()==typeof(WebcamLayer))                    
                    {
                        if (!playbackMode && webcamOn)
                            layer.Show();
                        else
                            layer.Hide();
                        webcamLayer = layer as WebcamLayer;
                    }
                    
                }
                // Entering playback moves the webcam's effect engine to the playback layer. It is
                // detached from the webcam's host before being attached to the playback layer's
                // effect element, so it leaves its old host before entering the new one.
                if (value && webcamLayer != null && webcamPlaybackLayer != null)
                {
                    webcamPlaybackLayer.CopyPosition(webcamLayer);

                    if (webcamLayer.EffectEngine != null)
                        webcamLayer.EffectEngine.Detach();

                    webcamPlaybackLayer.EffectEngine = webcamLayer.EffectEngine;
                    if (webcamPlaybackLayer.EffectEngine != null)
                    {
                        webcamPlaybackLayer.EffectEngine.ParentLayer = webcamPlaybackLayer;
                        webcamPlaybackLayer.UpdateEngineSize();

                        webcamPlaybackLayer.EffectEngine.Attach(webcamPlaybackLayer.RootEffectElem);
                    }
                }
                else if (!value && webcamLayer != null && webcamPlaybackLayer != null)
                {
                    // Leaving playback reverses the handoff, detaching the effect engine from the
                    // playback layer before re-parenting it back to the webcam layer.
                    if (webcamPlaybackLayer.EffectEngine != null)
                        webcamPlaybackLayer.EffectEngine.Detach();

                    // The webcam layer still has its effect engine, if it had one, since the handoff
                    // into playback keeps it from before.
                    if (webcamLayer.EffectEngine != null)
                    {
                        webcamLayer.EffectEngine.ParentLayer = webcamLayer;
                        webcamLayer.UpdateEngineSize();
                        webcamLayer.EffectEngine.Attach(webcamLayer.RootEffectElem);
                    }
                }
            }
        }

        public void RunOnceWithTimer()
        {
        }


        /// <summary>
        /// Does nothing if already running. In playback it resumes from a pause or begins from a
        /// stop; in preview it always begins from the start. Preview skips FacePlaybackLayer and
        /// any layer with ID "playback". Audio runs only in playback and only when a source was
        /// set.
        /// </summary>
        public void Run()
        {
            if (state == EngineState.Run)
                return;

            if (PlaybackMode)
            {
                if (state == EngineState.Paused)
                {
                    PlaybackStoryboard.Resume(grid);
                }
                else if (state == EngineState.Stopped)
                {
                    // isControllable is true so that the later Pause, Resume, Seek and Stop calls
                    // made with grid can control this storyboard.
                    PlaybackStoryboard.Begin(grid, true);
                }

                // In manual sync the storyboard runs at a tenth of its speed; Update seeks it to
                // the real time. The ratio is set on the clock that Begin made on the grid.
                if (manualSync)
                    PlaybackStoryboard.SetSpeedRatio(grid, 0.1);
            }
            else
            {
                Storyboard.Begin(grid, true);
            }

            state = EngineState.Run;

            foreach (var layer in layers)
            {
                if (!PlaybackMode && (layer.GetType() == typeof(FacePlaybackLayer) || layer.ID == "playback"))
                    continue;
                layer.Run();
            }
            if (PlaybackMode && hasAudio)
                audioTimeline.RunGraph();
        }

        bool hasAudio = false;

        /// <summary>
        /// A pause in preview returns before the state changes, so only playback can be paused.
        /// </summary>
        public void Pause()
        {
            try
            {
                if (!PlaybackMode)
                    return;

                state = EngineState.Paused;

                if (PlaybackMode)
                {
                    PlaybackStoryboard.Pause(grid);
                }
                else
                {
                    Trace.WriteLine("Warning! Pause during Preview!?");
                    Storyboard.Pause(grid);
                }

                foreach (var layer in layers)
                {
                    layer.Pause();
                }

                if (hasAudio)
                    audioTimeline.PauseGraph();

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        /// <summary>
        /// Stops whichever storyboard matches the current mode, then stops every layer, including
        /// those Run skipped in preview.
        /// </summary>
        public void Stop()
        {
            try
            {
                state = EngineState.Stopped;

                if (PlaybackMode)
                {
                    PlaybackStoryboard.Stop(grid);
                }
                else
                {
                    Storyboard.Stop(grid);
                }

                foreach (var layer in layers)
                {
                    layer.Stop();
                }

                if (hasAudio)
                    audioTimeline.StopGraph();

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
        /// Every layer is updated, including those Run skips in preview. An exception from one
        /// layer stops the later layers from being updated in this call. The storyboard seek is
        /// measured from its BeginTime origin.
        /// </summary>
        public void Update(double currentTime)
        {
            try
            {
                this.currentTime = currentTime;

                foreach (var layer in layers)
                {
                    layer.Update(currentTime);
                }

                // if we have manual syncing, we need to update the playback storyboards too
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
        /// Layers are seeked first, then the storyboard and the audio, and Update then renders the
        /// new time. In playback mode the storyboard seek is skipped while stopped; in preview it
        /// always happens.
        /// </summary>
        public void Seek(double time)
        {
            foreach (var layer in layers)
            {
                layer.Seek(time);
            }
            
            if (PlaybackMode)
            {
                if (state != EngineState.Stopped)
                    PlaybackStoryboard.Seek(grid, TimeSpan.FromSeconds(time), TimeSeekOrigin.BeginTime);
            }
            else
            {
                Storyboard.Seek(grid, TimeSpan.FromSeconds(time), TimeSeekOrigin.BeginTime);
            }

            if (hasAudio)
                audioTimeline.Seek(time);

            Update(time);
        }

        /// <summary>
        /// Executes an animation
        /// If an animation with that ID exists it will be started.
        /// </summary>
        /// <param name="action"></param>
        public void StartStoryboard(string action)
        {
            // The parameterless Begin starts the storyboard without a containing object and as not
            // controllable, so it is outside the grid-based control used by Run, Pause and Stop.
            Trace.WriteLine("StartStoryboard: "+action);

            if (Storyboards.ContainsKey(action))
            {
                Storyboards[action].Begin();
            }
            else
            {
                Trace.WriteLine("Storyboard not found!");
            }
        }

        /// <summary>
        /// Callers can fetch a storyboard by trigger name and fill it before StartStoryboard ever
        /// runs it.
        /// </summary>
        public Storyboard GetStoryboard(string triggerName)
        {
            // If we don't have this storyboard, we just create an empty instance and return it
            if (!Storyboards.ContainsKey(triggerName))
                Storyboards[triggerName] = new Storyboard();

            return Storyboards[triggerName];
        }

        /// <summary>
        /// When this engine sits inside a webcam or video playback layer, the parent engine's face
        /// matrix is multiplied by that layer's LayerTransform. The call repeats up the chain, so
        /// nested engines combine every transform on the way. Otherwise it returns the engine's own
        /// transform, which is null until set.
        /// </summary>
        public MatrixTransform GetFaceTransform()
        {
            if (parentLayer != null)
            {
                if (parentLayer is WebcamLayer)
                {
                    WebcamLayer layer = parentLayer as WebcamLayer;

                    return new MatrixTransform(layer.Engine.GetFaceTransform().Matrix * layer.LayerTransform);
                }
                else if (parentLayer is VideoPlaybackLayer)
                {
                    VideoPlaybackLayer layer = parentLayer as VideoPlaybackLayer;

                    return new MatrixTransform(layer.Engine.GetFaceTransform().Matrix * layer.LayerTransform);
                }
            }
            return faceTransform;
        }

        /// <summary>
        /// Measures the angle of a point around the centre (0.5, 0.5) in degrees, clamped to ±60.
        /// Right side: (1,0.5) gives 0 and (1,1) gives 45. The left side is folded around 180:
        /// (0,0.5) gives 0, (0,1) gives 135−180 = −45, and (0,0) gives 180−135 = 45.
        /// </summary>
        double GetAngle(double x, double y, bool leftSide)
        {
            double angle = (Math.Atan2(y - 0.5, x - 0.5));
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
        /// Returns 0 when no left hand is present.
        /// </summary>
        public double GetLeftHandAngle() 
        {
            if (HasLeftHand)
            {
                return GetAngle(LeftHandPos.X, LeftHandPos.Y, true);
            }
            return 0;
        }

        public double GetRightHandAngle()
        {
            if (HasRightHand)
            {
                return GetAngle(RightHandPos.X, RightHandPos.Y, false);
            }
            return 0;
        }

        public bool HasLeftHand
        {
            get { return hasLeftHand; }
            set { hasLeftHand = value; }
        }
        public Point LeftHandPos { get; set; }

        public bool HasRightHand
        {
            get { return hasRightHand; }
            set { hasRightHand = value; }
        }
        public Point RightHandPos { get; set; }


        public MatrixTransform FaceTransform
        {
            get { return faceTransform; }
            set { faceTransform = value; }
        }

        MatrixTransform faceTransform;

        bool hasLeftHand;
        bool hasRightHand;

        public bool HasFace { get; set; }


        public bool ManualSync
        {
            get { return manualSync; }
            set { manualSync = value; }
        }

        /// <summary>
        /// Taken from the first FaceLayer with an exact type match; 0 when there is none.
        /// </summary>
        public uint FaceColorize
        {
            get
            {
                FaceLayer faceLayer = GetLayerByType(typeof(FaceLayer)) as FaceLayer;
                if (faceLayer != null)
                {
                    return faceLayer.Colorize;
                }
                return 0;
            }
        }

        /// <summary>
        /// Drops all layers without releasing them, and drops any storyboard fetched through
        /// GetStoryboard. The new playback storyboard keeps its default BeginTime, so ClippingStart
        /// must be set again for a clip to apply.
        /// </summary>
        public void Clear()
        {
            layers.Clear();
            grid.Children.Clear();
            Storyboards.Clear();
            Storyboards[""] = new Storyboard();
            Storyboards["playback"] = new Storyboard();
        }

        /// <summary>
        /// Fills tracks 1 to 7 in turn with a fixed volume of 1.0; later calls are only traced and
        /// ignored. These sounds are not stored in the background-track dictionary, so
        /// RebuildBackgroundAudio does not add them back.
        /// </summary>
        public void AddSound(string fileName, double startTime, double endTime, bool loop, bool fade)
        {
            Trace.WriteLine("AddSound: " + fileName+" -> "+endTime+"@Track: "+currentAudioTrack);
            if (currentAudioTrack< 8)
            {
                audioTimeline.SetBackgroundAudio(currentAudioTrack, fileName, 0.0, startTime, endTime, loop, 1.0,fade);

                // increase to next track
                currentAudioTrack++;

                hasAudio = true;
            }
        }

        /// <summary>
        /// Sets the track counter back to 1 and clears hasAudio. The background-track dictionary is
        /// left unchanged.
        /// </summary>
        public void ResetSounds()
        {
            AudioTimeline.ResetAllTracks();
            hasAudio = false;
            currentAudioTrack = 1;
        }

        /// <summary>
        /// The setter replaces the field only; it does not call Select or Deselect and raises no
        /// event.
        /// </summary>
        public Layer SelectedLayer
        {
            get { return selectedLayer; }
            set { selectedLayer = value; }
        }

        /// <summary>
        /// Set when this engine sits inside a layer; GetFaceTransform reads it to combine
        /// transforms.
        /// </summary>
        public Layer ParentLayer
        {
            get { return parentLayer; }
            set { parentLayer = value; }
        }

        Layer parentLayer;

        DateTime lastClickTime=DateTime.MinValue;
    }
}
