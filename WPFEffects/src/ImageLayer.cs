using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace WPFEffects
{
    /// <summary>
    /// A still image. From a scriptlet its file is read from the scriptlet's "_files" folder,
    /// whatever its location says.
    /// </summary>
    public class ImageLayer : VideoLayer
    {
        public ImageLayer(Engine engine, string scriptFolder) : this(engine, "image", scriptFolder) { }

        protected ImageLayer(Engine engine, string type, string scriptFolder) : base(engine, type)
        {
            segmentDir = assetsDir = scriptFolder;
        }

        /// <summary>
        /// Places the image at the top-left position and size of rect, in canvas pixels.
        /// </summary>
        public ImageLayer(Engine engine, BitmapSource source, Rect rect) : base(engine, "image")
        {
            image.Source = source;
            rootElem.HorizontalAlignment = HorizontalAlignment.Left;
            rootElem.VerticalAlignment = VerticalAlignment.Top;
            rootElem.Margin = new Thickness(rect.Left, rect.Top, 0, 0);
            rootElem.Width = rect.Width;
            rootElem.Height = rect.Height;
        }

        public override void Initialize(XElement xLayer)
        {
            base.Initialize(xLayer);
            if (xLayer.Element("file") != null)
                image.Source = new BitmapImage(new Uri(DeserializePath(xLayer.Element("file"))));
        }
    }

    /// <summary>
    /// An image layer of the "stamp" type.
    /// </summary>
    public class StampLayer : ImageLayer
    {
        public StampLayer(Engine engine, string scriptFolder) : base(engine, "stamp", scriptFolder) { }
    }
}
