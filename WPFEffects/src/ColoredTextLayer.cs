/*
 * Shows a line of text on a colored, partly transparent box as an engine layer. The constructor
 * puts a background Grid and a text panel into the root element, and the setters pass each new
 * value on to that Grid or panel straight away. Initialize runs the base setup first, then reads
 * background opacity and text color from the layer's XML. DockBottom reads the engine grid's
 * current size, so it should be called once that grid has its final size.
 */
namespace WPFEffects {
	using System;
	using System.Xml.Linq;
	using System.Windows.Media;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
    using System.Diagnostics;
    using System.Globalization;
    using System.Collections.Generic;

	public class ColoredTextLayer : Layer {
        public static Color DefaultTextColor = Colors.White;
        /// <summary>
        /// Writing this field directly does not reach the panel; only the TextColor setter updates
        /// both.
        /// </summary>
        public Color textColor = DefaultTextColor;

        string text = "";
        Color background = Colors.DarkGreen;
        double opacity = 0.7;
        Grid bg = new Grid();
        MyTextPanel panel = new MyTextPanel();

        public Color TextColor {
            get { return textColor; }
            set {
                textColor = value;
                panel.TextColor = value;
            }
        }

        public string Text {
            get { return text; }
            set {
                text = value;
                // Setting the text passes an empty index list.
                panel.SetSceneContent(value, new List<int>());
            }
        }

        public string DisplayedLanguage {
            set { panel.DisplayedLanguage = value; }
        }

        public Color Background {
            get { return background; }
            set {
                background = value;
                // A new brush is made on each set, so the Grid takes on the color at once.
                bg.Background = new SolidColorBrush(background);
            }
        }

        public double Opacity {
            get { return opacity; }
            set {
                opacity = value;
                bg.Opacity = value;
            }
        }

        public int BaseFontSize {
            set { panel.BaseFontSize = value; }
        }

        /// <summary>
        /// Changes made through this Grid skip the background and opacity fields, so those getters
        /// can fall out of step with what is shown.
        /// </summary>
        public Grid Border {
            get { return bg; }
        }

        public void DockBottom(double marginBottom = 0, double marginSide = 0) {
            rootElem.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
            // The layer is pinned to the bottom edge, so marginBottom is a fraction of the grid
            // height measured from the bottom. Example: 0.1 on 600 px gives 60 px.
            rootElem.Margin = new Thickness(marginSide * engine.Grid.Width, 0, marginSide * engine.Grid.Width, marginBottom * engine.Grid.Height);
            // The width is shrunk by the side margin on both sides. Example: marginSide 0.05 gives
            // 90% of the grid width.
            rootElem.Width = engine.Grid.Width * (1 - 2 * marginSide);
        }

        public ColoredTextLayer(Engine engine)
            : base(engine, "coloredText") {

            // The background Grid is added first and the panel second, so the text is drawn on top
            // of the box.
            rootElem.Children.Add(bg);
            rootElem.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            rootElem.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            bg.Background = new SolidColorBrush(background);

            rootElem.Children.Add(panel);
            // The four-pixel margin leaves a band of background around the text.
            panel.Margin = new Thickness(4);

            panel.DisplayedLanguage = "en";
            panel.TextColor = DefaultTextColor;
        }

        public override void Initialize(System.Xml.Linq.XElement xLayer) {
            base.Initialize(xLayer);
            
            // Only opacity is read from the background element; with no such element the current
            // opacity stays.
            if (xLayer.Element("background") != null) {
                XElement xBg = xLayer.Element("background");
                double opacity = 1;
                if (xBg.Attribute("opacity") != null) {
                    // The opacity defaults to 1. If parsing fails, the out value is 0.
                    double.TryParse(xBg.Attribute("opacity").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out opacity);
                }
                // Assigning through the property also sets the Grid's opacity.
                this.Opacity = opacity;
            }
            if (xLayer.Element("color") != null) {
                try {
                    // 0xRRGGBB becomes #FFRRGGBB, which is an opaque ARGB string.
                    var hex = xLayer.Element("color").Value.Replace("0x", "#FF");
                    this.TextColor = (Color) ColorConverter.ConvertFromString(hex);
                } catch (Exception e) {
                    Trace.WriteLine(e.Message + "\r\n" + e.ToString());
                }
            }
        }
	}
}
