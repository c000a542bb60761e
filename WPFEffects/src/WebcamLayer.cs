/*
 * Shows the webcam frame fitted to the layer with its aspect ratio kept, and hosts a nested effect
 * engine. That engine's grid is resized to the fitted image whenever the frame or the layer size
 * changes. Updates pass the owning engine's face flag to the nested engine. Serialization records
 * the script IDs of the effect layers.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows;
using System.Xml.Linq;

namespace WPFEffects
{
    public class WebcamLayer : VideoLayer
    {
        private WriteableBitmap frame = null;
        public WriteableBitmap Frame
        {
            get { return frame; }
            // A frame with zero height is shown but skips the refit, since FitImage divides by the
            // source height.
            set
            {
                frame = value;
                this.image.Source = value;
                if (frame != null && frame.Height != 0)
                {
                    UpdateEngineSize();
                }
            }
        }

        private Engine effectEngine;
        public Engine EffectEngine { get { return effectEngine; } set { effectEngine = value; } }

        private Grid rootEffectElem = null;
        public Grid RootEffectElem { get { return rootEffectElem; } }

        public WebcamLayer(Engine engine) : base(engine, "webcam")
        {
            rootEffectElem = new Grid()
            {
                Name = "RootEffectElem"
            };
            rootEffectElem.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rootEffectElem.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            rootElem.Children.Add(rootEffectElem);
            // Starts on the engine's current frame, so a layer added after the frame was set shows it.
            frame = engine.WebcamFrame;
            image.Source = frame;
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rootElem.Background = Brushes.Transparent;
            rootElem.SizeChanged += new System.Windows.SizeChangedEventHandler(rootElem_SizeChanged);
            effectEngine = new Engine(rootElem);
            // UpdateEngineSize acts only while ParentLayer is this layer. An engine assigned
            // through EffectEngine that belongs to another layer is therefore not resized.
            effectEngine.ParentLayer = this;
            effectEngine.Show();
        }

        void rootElem_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            UpdateEngineSize();
        }

        public void UpdateEngineSize()
        {
            // Returns while the root has no explicit size, because Width and Height are NaN until
            // they are set.
            if (double.IsNaN(rootElem.Width) || double.IsNaN(rootElem.Height)) return;
            if (engine == null || effectEngine.ParentLayer != this) return;

            FitImage(image, rootElem, rootEffectElem);
            effectEngine.Grid.Width = image.Width;
            effectEngine.Grid.Height = image.Height;
        }

        public static void FitImage(Image image, Grid rootElem, Grid rootEffectElem)
        {
            if (image.Source != null && image.Source.Height != 0)
            {
                // Fits the image to the root while keeping its aspect ratio. For a 640x480 source
                // in a 400x400 root, the scaled width would be 533 at full height, which is wider
                // than 400, so it uses width 400 and height 300.
                if (rootElem.Height * image.Source.Width / image.Source.Height <= rootElem.Width)
                {
                    image.Height = rootElem.Height;
                    image.Width = rootElem.Height * image.Source.Width / image.Source.Height;
                }
                else
                {
                    image.Width = rootElem.Width;
                    image.Height = rootElem.Width * image.Source.Height / image.Source.Width;
                }
            }
            else
            {
                // With no usable source, the image simply takes the root's size.
                image.Width = rootElem.Width;
                image.Height = rootElem.Height;
            }
            // The effect grid always matches the displayed image, so effects line up with the
            // visible frame.
            rootEffectElem.Width = image.Width;
            rootEffectElem.Height = image.Height;
        }

        public Matrix LayerTransform
        {
            get { return GetLayerTransform(image, rootEffectElem); }
        }

        /// <summary>
        /// Maps source pixel coordinates to displayed ones with one uniform scale: the displayed
        /// height divided by the source height, or by 480 when there is no source. A 480-pixel-high
        /// source shown 300 high gives 0.625.
        /// </summary>
        public static Matrix GetLayerTransform(Image image, Grid rootEffectElem)
        {
            double canvasHeight = 480;
            if(image.Source != null && image.Source.Height != 0.0){
                canvasHeight = image.Source.Height;
            }
            
            double sf = rootEffectElem.Height / canvasHeight;
            return new ScaleTransform(sf, sf).Value;
        }

        /// <summary>
        /// Nothing happens while the layer is hidden. Otherwise the owning engine's HasFace is
        /// copied before the nested update, so effects see the current face state.
        /// </summary>
        public override void Update(double currentTime)
        {
            if (IsVisible)
            {
                effectEngine.HasFace = Engine.HasFace;
                effectEngine.Update(currentTime);
            }
        }

        /// <summary>
        /// After the base fields, one effect element is written for each effect layer that has a
        /// non-empty ScriptID, in layer order.
        /// </summary>
        public override void Serialize(XElement xLayer)
        {
            base.Serialize(xLayer);
            foreach (Layer effectLayer in effectEngine.Layers)
            {
                if (effectLayer.ScriptID != "")
                {
                    xLayer.Add(new XElement("effect", effectLayer.ScriptID));
                }
            }
        }
    }
}
