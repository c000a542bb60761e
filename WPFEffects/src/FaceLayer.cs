/*
 * Publishes a sequence of engines to a video file. The video frame processor drives playback: each
 * FrameUpdated callback advances UpdateTimeline, which switches to the next engine when the
 * current one's End is passed. DoPublish builds the transcode graph and points the sync clocks of
 * face and video playback layers at this timeline. It then runs the graph while the progress UI
 * polls the position, and afterwards stops the graph and rebuilds the video layers' graphs.
 * FaceLayer places a face image on the canvas through a scale-and-translate matrix computed from
 * pin values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows.Ink;
using System.Diagnostics;
using System.Xml.Linq;
using System.Windows;

namespace WPFEffects
{
    public class PublishTimeline
    {
        private BranoVio.TimelineBuilderNET timelineBuilder;
        public BranoVio.TimelineBuilderNET TimelineBuilder { get { return timelineBuilder; } }

        private BranoVio.FrameProcessorWPF frameProcessor = null;
        private List<Engine> engines = new List<Engine>();
        public List<Engine> Engines { get { return engines; } }
        private int currentIndex = 0;
        /// <summary>
        /// Throws when engines is empty. DoPublish returns early in that case before touching it.
        /// </summary>
        public Engine CurrentEngine { get { return engines[currentIndex]; } }

        private TimelineState state;
        private Grid renderer;
        private double FrameRate { get { return 25; } }
        public Grid Renderer { get { return renderer; } }

        private string error = "";
        public string Error { get { return error; } }

        /// <summary>
        /// The output size is fixed at 640x480, so the profile path ends in
        /// Profiles\wmv_640x480.prx under the application base directory.
        /// </summary>
        public PublishTimeline(Grid source, bool hd)
        {
            int vidWidth = 640;
            int vidHeight = 480;
            timelineBuilder = new BranoVio.TimelineBuilderNET();
            timelineBuilder.CreateTimeline(vidWidth, vidHeight, FrameRate, FrameRate);
            timelineBuilder.AddVideoTrack();
            for (int i = 0; i < 8; ++i)
            {
                timelineBuilder.AddAudioTrack();
            }
            timelineBuilder.SetProfileFile(System.AppDomain.CurrentDomain.BaseDirectory +
                String.Format("Profiles\\wmv_{0}x{1}.prx", vidWidth, vidHeight));

            renderer = source;
            frameProcessor = new BranoVio.FrameProcessorWPF(renderer, true);
            frameProcessor.FrameUpdated += new BranoVio.FrameProcessorWPF.FrameEventHandler(frameProcessor_FrameUpdated);
        }

        /// <summary>
        /// Each call advances at most one engine, even if elapsed is already past several engines'
        /// End values. The engine then receives its local time. For example, with Start 10,
        /// ClippingStart 2 and elapsed 12.5, Update gets 4.5.
        /// </summary>
        private void UpdateTimeline(double elapsed)
        {
            if (elapsed > CurrentEngine.End)
            {
                if (currentIndex < engines.Count - 1)
                {
                    System.Diagnostics.Trace.WriteLine("Engine -> " + (currentIndex + 1));
                    CurrentEngine.Stop();
                    CurrentEngine.Hide();
                    currentIndex++;
                    CurrentEngine.Show();
                    CurrentEngine.Run();
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Timeline ended");
                    Stop();
                }
            }

            // Update Content
            if (state == TimelineState.Run)
            {
                CurrentEngine.Update(elapsed - CurrentEngine.Start + CurrentEngine.ClippingStart);
            }
        }

        /// <summary>
        /// Setting state to Stopped makes later frame callbacks skip the engine Update in
        /// UpdateTimeline.
        /// </summary>
        private void Stop()
        {
            state = TimelineState.Stopped;
            CurrentEngine.Stop();
        }

        protected void frameProcessor_FrameUpdated(double frameTime)
        {
            UpdateTimeline(frameTime);
        }

        /// <summary>
        /// Only face and video playback layers are synchronised. A video layer without a timeline
        /// builder is skipped, and every other layer type is ignored.
        /// </summary>
        private void SetSyncClock(Layer layer, double offset)
        {
            if (layer is FacePlaybackLayer)
            {
                var faceLayer = layer as FacePlaybackLayer;
                faceLayer.TimelineBuilder.SetSyncClock(timelineBuilder, offset);
            }
            else if (layer is VideoPlaybackLayer)
            {
                var videoLayer = layer as VideoPlaybackLayer;
                if (videoLayer.TimelineBuilder != null)
                {
                    videoLayer.TimelineBuilder.SetSyncClock(timelineBuilder, offset);
                }
            }
        }

        private void SetSyncClocks()
        {
            foreach (var engine in engines)
            {
                foreach (var layer in engine.Layers)
                {
                    // The offset is the inverse of the mapping in UpdateTimeline. With Start 10
                    // and ClippingStart 2, the layer's clock runs 8 seconds behind the publish
                    // timeline. Layers of the engine's InternalEngine get the same offset.
                    SetSyncClock(layer, engine.Start - engine.ClippingStart);
                }
                if (engine.InternalEngine != null)
                {
                    foreach (var layer in engine.InternalEngine.Layers)
                    {
                        SetSyncClock(layer, engine.Start - engine.ClippingStart);
                    }
                }
            }
        }

        /// <summary>
        /// Only top-level video playback layers with a timeline builder are rebuilt. Face layers
        /// and InternalEngine layers are left as publishing set them.
        /// </summary>
        private void RestoreSyncClocks()
        {
            foreach (var engine in engines)
            {
                foreach (var layer in engine.Layers)
                {
                    if (layer is VideoPlaybackLayer)
                    {
                        var videoLayer = layer as VideoPlaybackLayer;
                        if (videoLayer.TimelineBuilder != null)
                        {
                            videoLayer.TimelineBuilder.BuildGraph();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there are no engines or the user cancelled, and true otherwise. A
        /// caught exception does not change the result. In quiet mode its message is kept in Error
        /// instead of being shown in a message box.
        /// </summary>
        public bool DoPublish(string outputFile, IProgressUI ui, bool quietMode = false)
        {
            if (engines.Count == 0) return false;
            // Resetting the index makes every publish start from the first engine.
            currentIndex = 0;

            // Listen to publish complete event
            bool publishCompleted = false;
            // The closure sets the local flag that ends the progress loop in ui.Work once the
            // graph reports completion.
            BranoVio.GraphCompletedEventHandler handler = () => { publishCompleted = true; };

            timelineBuilder.BuildTranscodeGraph(outputFile, frameProcessor);
            SetSyncClocks();
            // The handler is added once the graph is built and removed after publishing, so
            // repeated publishes do not pile up subscribers.
            timelineBuilder.OnGraphCompleted += handler;

            var duration = timelineBuilder.GetDuration();
            System.Diagnostics.Trace.WriteLine("publish duration: " + duration);

            bool cancelled = false;

            // Polls the graph position every 10 ms and reports progress only when the rounded
            // percent rises. For example, 37.4 s of a 120 s duration gives 31.17 + 0.5, which
            // truncates to 31. Because lastPercent starts at 0, a 0 percent report is never sent.
            ui.Work = () =>
            {
                const int UPDATE_GAP = 1;

                int lastPercent = 0;
                while (!publishCompleted)
                {
                    double currentTime = timelineBuilder.GetCurrentPosition();
                    double percent = currentTime / duration;
                    int intPercent = (int)(percent * 100 + 0.5);
                    // Rounds down to a multiple of UPDATE_GAP. With a gap of 1 every whole percent
                    // passes; a gap of 5 would turn 37 into 35.
                    int roundedPercent = (intPercent / UPDATE_GAP) * UPDATE_GAP;
                    if (roundedPercent > lastPercent)
                    {
                        ui.Worker.ReportProgress(roundedPercent);
                        lastPercent = roundedPercent;
                    }

                    System.Threading.Thread.Sleep(10);
                    // On cancellation the graph is stopped and the loop exits without waiting for
                    // the completion event.
                    if (ui.Worker.CancellationPending == true)
                    {
                        timelineBuilder.StopGraph();
                        cancelled = true;
                        break;
                    }
                }
            };
            var startTime = DateTime.Now;

            // State must be Run before the graph starts, or frame callbacks would skip the engine
            // updates.
            state = TimelineState.Run;
            try
            {                
                CurrentEngine.Show();
                timelineBuilder.RunGraph();                
                CurrentEngine.Run();
                
                ui.ShowProgress();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message + "\r\n" + e.ToString());
                if (quietMode)
                    error = e.Message;
                else
                    System.Windows.MessageBox.Show(e.Message);
            }
            // This time runs from just before the graph starts until ShowProgress returns or an
            // exception is caught.
            var elapsedTime = DateTime.Now - startTime;
            System.Diagnostics.Trace.WriteLine("Publish time: " + elapsedTime.TotalSeconds);

            // The handler is removed and the graph stopped on every path. Hide then acts on
            // whichever engine was current when publishing ended.
            timelineBuilder.OnGraphCompleted -= handler;
            timelineBuilder.StopGraph();
            CurrentEngine.Hide();

            RestoreSyncClocks();

            if (cancelled)
            {
                error = "User canceled";
                return false;
            }

            return true;
        }
    }

    public class FaceLayer : VideoLayer
    {
        private string videoPath = "";
        public string VideoPath { get { return videoPath; } }

        private string xmlPath = "";
        public string XmlPath { get { return xmlPath; } }

        /// <summary>
        /// These defaults match the pin fallbacks in Initialize. sx and sy are fractions of the
        /// face size, dx and dy are fractions of the canvas width and height, and height is a
        /// fraction of the canvas height.
        /// </summary>
        public double sx = 0.5;
        public double sy = 1;
        public double dx = 0.5;
        public double dy = 0.7;
        public double height = 0.3;

        private MatrixTransform facePinning;
        public MatrixTransform FacePinning { get { return facePinning; } }

        private double duration;
        public double Duration { get { return duration; } }

        private uint colorize;
        public uint Colorize { get { return colorize; } }

        public FaceLayer(Engine engine) : base(engine, "face")
        {
        }

        /// <summary>
        /// The image is 1x1 and anchored top-left, so facePinning's scale gives its size in canvas
        /// pixels and its translation is measured from the canvas origin.
        /// </summary>
        public void SetFaceSource(BitmapSource faceSource)
        {
            image.Width = 1;
            image.Height = 1;
            image.Source = faceSource;
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            image.VerticalAlignment = System.Windows.VerticalAlignment.Top;
        }

        public override void Initialize(XElement xLayer)
        {
            // An optional "0x" prefix is removed and the rest parsed as hex. Int32.Parse accepts
            // eight hex digits, and the cast to uint keeps the bits, so "0xFF112233" becomes
            // 0xFF112233. A parse failure leaves colorize unchanged.
            if (xLayer.Attribute("colorize") != null)
            {
                try
                {
                    string colStr = xLayer.Attribute("colorize").Value;
                    if (colStr.StartsWith("0x"))
                        colStr = colStr.Substring(2);
                    colorize = (uint)Int32.Parse(colStr, System.Globalization.NumberStyles.HexNumber);
                }
                catch { }
            }

            // All five pin attributes must be present. A missing one throws at .Value, is traced,
            // and SetSizePos is not called, so the earlier placement stays. TryParse writes 0 on
            // failure, so an unparsable value becomes 0, not the initial default.
            if (xLayer.Element("pin") != null)
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine("calculate pinning");

                    // pin face source to layer target
                    //   _ _
                    // |      |  (sx, sy): source point
                    // |  o<--|-------o 
                    // |______|
                    //               
                    //               |
                    //               v
                    // ___o  (tx, ty): target point (new center of the source image will be align with this point)
                    // |  o<-->|
                    // |       |                  
                    // |_______| height in canvas height unit
                    XElement xpin = xLayer.Element("pin");
                    double x = 0.5, y = 1, tx = 0.5, ty = 0.7, height = 0.3;
                    double.TryParse(xpin.Attribute("sx").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out x);
                    double.TryParse(xpin.Attribute("sy").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out y);
                    double.TryParse(xpin.Attribute("dx").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out tx);
                    double.TryParse(xpin.Attribute("dy").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out ty);
                    double.TryParse(xpin.Attribute("height").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out height);
                    SetSizePos(x, y, tx, ty, height);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message + "\n" + e.ToString());
                }
            }
        }

        /// <summary>
        /// With a 640x480 canvas and the defaults, fw is 0.3 × 480 = 144. sdx is 320 − 72 = 248 and
        /// sdy is 336 − 144 = 192. The face therefore covers 248..392 by 192..336, with its bottom
        /// centre at (320, 336).
        /// </summary>
        public void SetSizePos(double sx, double sy, double dx, double dy, double height)
        {
            this.sx = sx;
            this.sy = sy;
            this.dx = dx;
            this.dy = dy;
            this.height = height;

            // face width == height (coz its inside the FaceControl that has dimension equal width == height)
            double fw = height * engine.CanvasHeight;
            double sdx = dx * engine.CanvasWidth - sx * fw;
            double sdy = dy * engine.CanvasHeight - sy * fw;

            System.Diagnostics.Trace.WriteLine("FaceLayer SetSizePos: " + dx + ", " + dy + ": " + height);
            ScaleTransform st = new ScaleTransform(fw, fw);
            TranslateTransform tst = new TranslateTransform(sdx, sdy);
            // In WPF's row-vector convention, st × tst scales the 1x1 image first and then
            // translates it.
            facePinning = new MatrixTransform(st.Value * tst.Value);
            image.RenderTransform = facePinning;
        }
    }
}
