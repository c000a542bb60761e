/*
 * Shows a bitmap stretched to fill the layer, anchored top-left. The base border is added after
 * the image, so the grid draws it on top.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;

namespace WPFEffects
{
    public class RawLayer : Layer
    {
        protected System.Windows.Controls.Image image;

        /// <summary>
        /// The getter returns null when the image holds a source that is not a BitmapSource.
        /// </summary>
        public BitmapSource Source { get { return image.Source as BitmapSource; } set { image.Source = value; } }

        public RawLayer(Engine engine)
            : base(engine, "raw")
        {
            image = new System.Windows.Controls.Image();
            image.Stretch = Stretch.Fill;
            rootElem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            rootElem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            rootElem.Children.Add(image);
            rootElem.Children.Add(border);
        }
    }
}
