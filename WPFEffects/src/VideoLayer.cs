/*
 * Base for layers that show a bitmap stretched over the whole layer, with the base border drawn on
 * top. SetProperty lets callers set that bitmap by name.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;

namespace WPFEffects
{
    public class VideoLayer : Layer
    {
        protected Image image;
        public VideoLayer(Engine engine, string type) : base(engine, type)
        {
            image = new System.Windows.Controls.Image();
            image.Stretch = Stretch.Fill;
            rootElem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            rootElem.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            rootElem.Children.Add(image);
            rootElem.Children.Add(border);
        }

        /// <summary>
        /// Only "source" is handled, and other names are ignored. A value that is not a
        /// BitmapSource, including null, throws.
        /// </summary>
        public override void SetProperty(String name, Object prop)
        {
            if (name == "source")
            {
                if (prop is BitmapSource)
                {
                    image.Source = prop as BitmapSource;
                }
                else
                {
                    throw new Exception("Expect source as BitmapSource");
                }
            }
        }
    }
}
