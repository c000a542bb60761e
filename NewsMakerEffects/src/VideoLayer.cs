/*
 * Shows a bitmap filling a layer that stretches in both directions. The selection border is drawn
 * over the image because it is added after it, and Fill ignores the aspect ratio.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NewsMakerEffects
{
    public class VideoLayer : Layer
    {
        protected Image image;

        public VideoLayer(Engine engine, string type) : base(engine, type)
        {
            image = new Image();
            image.Stretch = Stretch.Fill;
            rootElem.HorizontalAlignment = HorizontalAlignment.Stretch;
            rootElem.VerticalAlignment = VerticalAlignment.Stretch;
            rootElem.Children.Add(image);
            rootElem.Children.Add(border);
        }

        /// <summary>
        /// Accepts only the name source with a BitmapSource and throws for any other value. Other
        /// names are ignored.
        /// </summary>
        public override void SetProperty(string name, object prop)
        {
            if (name == "source")
            {
                if (prop is System.Windows.Media.Imaging.BitmapSource)
                {
                    image.Source = prop as System.Windows.Media.Imaging.BitmapSource;
                }
                else
                {
                    throw new Exception("Expect source as BitmapSource");
                }
            }
        }
    }

}
