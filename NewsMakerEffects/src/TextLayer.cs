/*
 * A text overlay layer that shows a TextBlock over a colored background grid, lets the user edit
 * it in place through a TextBox kept hidden on top, and builds playback animations for it. In
 * single-line mode a sorted time-to-text dictionary drives discrete text keyframes. In multi-line
 * mode the TextBlock is moved into a ScrollViewer and UpdateAnim builds either a vertical scroll
 * or a paged text with fades from measured heights and line counts. Those measurements depend on
 * layout, so size changes and applied edits restart a 0.1 second timer that rebuilds the
 * animation. Serialize and Deserialize map the properties to XML, and Deserialize sets the mode
 * before reading the texts element because the mode decides where the entries go.
 */
namespace NewsMakerEffects
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;
    using System.Xml.Linq;

    public class TextLayer : Layer
    {
        /// <summary>
        /// Instance field initializers read these statics at construction, so changing them affects
        /// only layers created afterwards.
        /// </summary>
        public static Color DefaultTextColor = Colors.White;
        public static double DefaultFontSize = 16;
        public static Color DefaultBackground = Colors.DarkGreen;
        public static int DefaultDuration = 5;
        public static String DefaultAnimStyle = "Scroll";

        /// <summary>
        /// Assigning this public field directly skips the TextColor setter, so the displayed brush
        /// is not updated.
        /// </summary>
        public Color textColor = DefaultTextColor;
        private bool isActiveLayer = false;
        /// <summary>
        /// Backing copy written by the Text setter; the Text getter reads txt.Text instead, so
        /// after an edit the two can differ.
        /// </summary>
        private String text = "";
        private double lastScrollAmount = 0;
        private Point savedPos;
        private double interval = 1;
        /// <summary>if true use scroller and multiple texts</summary>
        private bool multiLineMode = false;
        /// <summary>animation in sync with recording time line</summary>
        private SortedDictionary<double, String> texts = new SortedDictionary<double, String>();
        /// <summary>
        /// Set when an edit is applied, cleared by Serialize, and exposed through IsDirty.
        /// </summary>
        private bool dirty = false;
        /// <summary>
        /// Single-shot timer: its tick stops it, so it fires once 0.1 seconds after the last
        /// restart.
        /// </summary>
        private DispatcherTimer resizeTimer = new DispatcherTimer();

        protected Color background = DefaultBackground;
        protected int duration = DefaultDuration;
        /// <summary>
        /// Opacity of the background grid only; 0.7 is the value that BackgroundStyle uses for
        /// "Semi Transparent".
        /// </summary>
        private double opacity = 0.7;
        protected String backgroundStyle = "Semi Transparent";
        private bool editable = true;
        /// <summary>
        /// bg is the background that receives clicks, txt the text shown during playback, and tb
        /// the editor shown only while editing.
        /// </summary>
        protected Grid bg = new Grid();
        protected TextBlock txt = new TextBlock();
        protected TextBox tb = new TextBox();

        /// <summary>
        /// Editor text saved when editing starts and restored when the edit is cancelled.
        /// </summary>
        private String orgText = "";

        /// <summary>
        /// Pages for the Pagination style; Deserialize fills it in multi-line mode, and UpdateAnim
        /// replaces it with pages cut from the editor's lines.
        /// </summary>
        private List<string> pages = new List<string>();
        private String animStyle = DefaultAnimStyle;

        /// <summary>
        /// Hosts txt only after MultiLineMode is set to true; its viewport and scrollable heights
        /// give the text's visible and total height.
        /// </summary>
        private ScrollViewer scroller = new ScrollViewer();

        /// <summary>
        /// Children are added in the order bg, txt, tb, border, and later children draw on top, so
        /// the editor covers the text and the border covers both.
        /// </summary>
        public TextLayer(Engine engine)
            : base(engine, "text")
        {
            resizeTimer.Interval = TimeSpan.FromSeconds(0.1);
            resizeTimer.Tick += new EventHandler(resizeTimer_Tick);

            rootElem.Children.Add(bg);

            rootElem.HorizontalAlignment = HorizontalAlignment.Left;
            rootElem.VerticalAlignment = VerticalAlignment.Top;

            rootElem.SizeChanged += new SizeChangedEventHandler(rootElem_SizeChanged);

            this.sizable = true;
            this.vertSizable = true;
            this.movable = true;
            this.keepAspectRatio = false;

            bg.Background = new SolidColorBrush(background);
            // Keeps text that is moved by the scroll animation from drawing outside the layer.
            rootElem.ClipToBounds = true;

            rootElem.Children.Add(txt);
            txt.VerticalAlignment = VerticalAlignment.Center;
            txt.HorizontalAlignment = HorizontalAlignment.Center;
            txt.TextAlignment = TextAlignment.Center;
            tb.TextAlignment = TextAlignment.Center;

            txt.Foreground = new SolidColorBrush(textColor);
            txt.Margin = new Thickness(2);
            txt.FontSize = DefaultFontSize;
            // Clicks pass through the text to bg, where the edit handlers are attached.
            txt.IsHitTestVisible = false;
            txt.FontFamily = new FontFamily("Century Gothic");

            bg.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(label_PreviewMouseLeftButtonDown);
            bg.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(label_PreviewMouseLeftButtonUp);

            rootElem.Children.Add(tb);
            tb.Background = Brushes.Transparent;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.HorizontalAlignment = HorizontalAlignment.Center;
            tb.Foreground = new SolidColorBrush(textColor);
            tb.FontWeight = FontWeights.SemiBold;
            tb.Margin = new Thickness(2);
            tb.FontSize = 14;
            // Hidden, unlike Collapsed, keeps the editor in layout, so UpdateAnim can read its
            // line count and line text while it is not shown.
            tb.Visibility = Visibility.Hidden;
            tb.FontFamily = new FontFamily("Century Gothic");
            tb.KeyDown += new KeyEventHandler(tb_KeyDown);

            // border comes from the base layer and is added last so it draws above the text and
            // the editor.
            rootElem.Children.Add(border);

            // create the elements necessary for multi-line animation
            scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            // Hidden rather than Disabled lets the content grow taller than the viewport, which is
            // what makes ScrollableHeight non-zero.
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scroller.IsHitTestVisible = false;

            // Both controls wrap, so the editor's lines, which pagination cuts into pages, break
            // about where the displayed text breaks.
            txt.TextWrapping = TextWrapping.Wrap;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.AcceptsReturn = true;
        }

        /// <summary>
        /// Only multi-line animations depend on the layer's size; the single-line keyframes do not,
        /// so they are not rebuilt here.
        /// </summary>
        void resizeTimer_Tick(object sender, EventArgs e)
        {
            resizeTimer.Stop();
            if (multiLineMode)
            {
                UpdateAnim();
            }
        }

        /// <summary>
        /// Restarting on every size change turns a burst of changes into one rebuild 0.1 seconds
        /// after the last one.
        /// </summary>
        void rootElem_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            resizeTimer.Stop();
            resizeTimer.Start();
        }

        /// <summary>
        /// Records whether the layer was already selected when pressed, so a click that first
        /// selects the layer does not also open the editor.
        /// </summary>
        private void label_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isActiveLayer = selected;
            savedPos = e.GetPosition(engine.Grid);
        }

        /// <summary>
        /// Any difference in position, however small, counts as a move. Editing opens only when the
        /// layer is editable, was not moved, was already selected at press time, and the engine is
        /// not running.
        /// </summary>
        private void label_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            bool isMoving = false;
            Point newPos = e.GetPosition(engine.Grid);
            if (newPos.X != savedPos.X || newPos.Y != savedPos.Y)
            {
                isMoving = true;
            }

            if (editable && !isMoving && isActiveLayer && !engine.IsRunning)
            {
                txt.Visibility = Visibility.Collapsed;
                // Saved so that Escape can put the editor text back.
                orgText = tb.Text;
                // The editor takes the text's size and color so editing looks like the displayed
                // text, with the caret in the same color.
                tb.FontSize = txt.FontSize;
                tb.Foreground = txt.Foreground;
                tb.CaretBrush = tb.Foreground;
                tb.Visibility = Visibility.Visible;
                tb.Focus();
            }
            else if (isMoving)
            {
                // After a drag, the display text is shown again and the editor stays hidden.
                txt.Visibility = Visibility.Visible;
                tb.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// With applyText true, the editor text becomes the displayed text, the layer is marked
        /// dirty and a rebuild is scheduled; with false, the editor gets its saved text back. In
        /// both cases the editor is hidden and the text shown.
        /// </summary>
        public void EscapeEditMode(bool applyText)
        {
            if (applyText)
            {
                txt.Text = tb.Text;
                Trace.WriteLine("txt Height: " + txt.Height + " " + txt.ActualHeight);
                Trace.WriteLine("scrollable Height: " + scroller.ScrollableHeight + " viewport: " + scroller.ViewportHeight);
                dirty = true;
                // In pagination style, the pages are rebuilt from the new text straight away;
                // the resize timer rebuilds the animation again once the new text is laid out.
                if (animStyle == "Pagination")
                {
                    UpdateAnim();
                }
                // The timer also starts in single-line mode, where its tick does nothing.
                resizeTimer.Start();
            }
            else
            {
                tb.Text = orgText;
            }

            tb.Visibility = Visibility.Hidden;
            txt.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Return applies the edit and Escape discards it; marking the event handled keeps the key
        /// from being processed further.
        /// </summary>
        private void tb_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                EscapeEditMode(e.Key == Key.Return);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every element is optional and a missing one leaves the current value; parse failures in
        /// the try blocks are ignored or traced.
        /// </summary>
        public override void Deserialize(XElement xLayer)
        {            
            base.Deserialize(xLayer);

            XElement xText = xLayer.Element("text");
            if (xText != null)
            {
                // needs to be changed for serialization
                txt.Text = xText.Value.Replace("\\n", "\n");
                // Literal backslash-n sequences become real line breaks, and both controls get the
                // same text so the display and editor start out equal.
                tb.Text = xText.Value.Replace("\\n", "\n");
            }

            if (xLayer.Element("fontSize") != null)
            {
                try
                {
                    // Invariant culture reads "16.5" the same way on any system locale.
                    double fontSize = double.Parse(xLayer.Element("fontSize").Value, CultureInfo.InvariantCulture);
                    txt.FontSize = fontSize;
                }
                catch { }
            }

            if (xLayer.Element("color") != null)
            {
                try
                {
                    // Replacing "0x" with "#FF" turns the stored 0xRRGGBB form into an opaque
                    // #AARRGGBB string, e.g. "0x00FF00" becomes "#FF00FF00".
                    String colStr = xLayer.Element("color").Value.Replace("0x", "#FF");
                    TextColor = (Color)ColorConverter.ConvertFromString(colStr);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message + "\r\n" + e.ToString());
                }
            }

            // older files use fontColor
            if (xLayer.Element("fontColor") != null)
            {
                try
                {
                    String colStr = xLayer.Element("fontColor").Value.Replace("0x", "#FF");
                    TextColor = (Color)ColorConverter.ConvertFromString(colStr);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine(e.Message + "\r\n" + e.ToString());
                }
            }

            XElement xBackground = xLayer.Element("background");
            if (xBackground != null)
            {
                // With no attribute the background is fully opaque; if TryParse fails it sets
                // opacity to 0, which gives a transparent background.
                double opacity = 1;
                if (xBackground.Attribute("opacity") != null)
                {
                    double.TryParse(xBackground.Attribute("opacity").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out opacity);
                }
                Opacity = opacity;

                // The style is derived here without the BackgroundStyle setter, so a loaded value
                // such as 0.5 is kept and only labelled "Semi Transparent".
                if (opacity == 1)
                {
                    backgroundStyle = "Solid";
                }
                else if (opacity == 0)
                {
                    backgroundStyle = "Transparent";
                }
                else
                {
                    backgroundStyle = "Semi Transparent";
                }

                // This color conversion is not inside a try, so an unreadable value propagates out
                // of Deserialize.
                if (xBackground.Attribute("color") != null)
                {
                    String colStr = xBackground.Attribute("color").Value.Replace("0x", "#FF");
                    Background = (Color)ColorConverter.ConvertFromString(colStr);
                }
            }

            if (xLayer.Attribute("mode") != null)
            {
                // Must run before the texts element is read. Only true rearranges the visual tree;
                // false just stores the flag.
                MultiLineMode = xLayer.Attribute("mode").Value == "multiLine";

                if (MultiLineMode)
                {
                    if (xLayer.Element("duration") != null)
                    {
                        try
                        {
                            // Sets the field rather than Duration, so no animation is rebuilt
                            // here; a value that fails to parse keeps the previous duration.
                            duration = int.Parse(xLayer.Element("duration").Value);
                        }
                        catch { }
                    }

                    if (xLayer.Element("animStyle") != null)
                    {
                        animStyle = xLayer.Element("animStyle").Value;
                    }
                }
            }

            XElement xTexts = xLayer.Element("texts");
            if (xTexts != null)
            {

                // In single-line mode, entries without a time attribute are skipped and a repeated
                // time keeps the last value. In multi-line mode, entries are appended to pages in
                // document order.
                foreach (XElement xTextItem in xTexts.Elements("text"))
                {
                    try
                    {
                        if (!multiLineMode)
                        {
                            if (xTextItem.Attribute("time") != null)
                            {
                                double time = double.Parse(xTextItem.Attribute("time").Value, CultureInfo.InvariantCulture);
                                texts[time] = xTextItem.Value;
                            }
                        }
                        else
                        {
                            pages.Add(xTextItem.Value);
                        }
                    }
                    catch { }
                }
                if (multiLineMode)
                {
                    // In the Pagination style this rebuilds pages from the editor's lines,
                    // replacing the loaded ones; the Scroll style does not use pages.
                    UpdateAnim();
                }
                else
                {
                    CreatePlaybackAnim();
                }
            }
        }

        /// <summary>
        /// Drops alpha and writes "0x" plus two hex digits each for red, green and blue, e.g.
        /// DarkGreen becomes "0x006400", which is the form Deserialize reads back.
        /// </summary>
        private static string ToHex(Color c)
        {
            return "0x" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Mode, duration and animStyle are written only in multi-line mode. The texts element
        /// comes only from the timed dictionary, so pages are not written, and a single text
        /// element is written only when the dictionary is empty.
        /// </summary>
        public override void Serialize(XElement xLayer)
        {
            base.Serialize(xLayer);

            if (MultiLineMode)
            {
                xLayer.Add(new XAttribute("mode", "multiLine"));
                xLayer.Add(new XElement("duration", duration));
                xLayer.Add(new XElement("animStyle", animStyle));
            }
            xLayer.Add(new XElement("background", new XAttribute("color", ToHex(background)), new XAttribute("opacity", opacity)));
            
            // The cast truncates, so a size of 16.7 is saved as 16.
            xLayer.Add(new XElement("fontSize",(int) txt.FontSize));
            xLayer.Add(new XElement("color", ToHex(textColor)));

            if (texts.Count > 0)
            {
                XElement xTexts = new XElement("texts");
                xLayer.Add(xTexts);
                foreach (KeyValuePair<double, String> textItem in texts)
                {
                    XElement xText = new XElement("text");
                    xText.SetAttributeValue("time", textItem.Key);
                    xText.Value = textItem.Value;
                    xTexts.Add(xText);
                }
            }
            else if (txt.Text != "")
            {
                XElement xText = new XElement("text", txt.Text);
                xLayer.Add(xText);
            }
            // Clears the flag that EscapeEditMode sets when an edit is applied.
            dirty = false;
        }

        /// <summary>
        /// The given dictionary itself becomes this layer's timed texts. Its first entry is shown
        /// right away so the layer has visible text before playback, and CreatePlaybackAnim does
        /// nothing in multi-line mode.
        /// </summary>
        public void SetTexts(SortedDictionary<double, String> texts)
        {
            if (texts.Count > 0)
            {
                txt.Text = texts.First().Value;
            }
            this.texts = texts;
            CreatePlaybackAnim();
        }

        /// <summary>
        /// Deselecting while editing applies the edit rather than discarding it.
        /// </summary>
        public override void Deselect()
        {
            base.Deselect();
            if (EditMode)
                EscapeEditMode(true);
        }

        /// <summary>
        /// The text is blank from time 0 and switches at each entry's time. For example, {2: "A",
        /// 5: "B"} shows nothing from 0 to 2 s, "A" from 2 to 5 s, then "B". With the default fill
        /// the last text stays after the end. Both base storyboards are cleared and given the same
        /// storyboard.
        /// </summary>
        public void CreatePlaybackAnim()
        {
            if (!multiLineMode)
            {
                Storyboard sb = new Storyboard();
                ObjectAnimationUsingKeyFrames anim = new ObjectAnimationUsingKeyFrames();
                Storyboard.SetTarget(anim, txt);
                Storyboard.SetTargetProperty(anim, new PropertyPath("(TextBlock.Text)"));
                anim.KeyFrames.Add(new DiscreteObjectKeyFrame("", TimeSpan.FromSeconds(0.0)));
                foreach (KeyValuePair<double, String> textItem in texts)
                {
                    anim.KeyFrames.Add(new DiscreteObjectKeyFrame(textItem.Value, TimeSpan.FromSeconds(textItem.Key)));
                }
                anim.BeginTime = TimeSpan.FromSeconds(0.0);
                sb.Children.Add(anim);
                storyboard.Children.Clear();
                storyboard.Children.Add(sb);
                playbackStoryboard.Children.Clear();
                playbackStoryboard.Children.Add(sb);
            }
        }

        public bool IsDirty
        {
            get
            {
                return dirty;
            }
            set
            {
                dirty = value;
            }
        }

        /// <summary>
        /// Only the display brush is replaced; the editor picks up the color when editing next
        /// begins.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return textColor;
            }
            set
            {
                textColor = value;
                txt.Foreground = new SolidColorBrush(textColor);
            }
        }

        /// <summary>
        /// The setter updates both controls so the display and the editor agree.
        /// </summary>
        public String Text
        {
            get
            {
                return txt.Text;
            }
            set
            {
                text = value;
                txt.Text = text;
                tb.Text = text;
            }
        }

        public double Interval
        {
            get
            {
                return interval;
            }
        }

        public double FontSize
        {
            get
            {
                return txt.FontSize;
            }
            set
            {
                // show full text in multiline edit mode
                if (multiLineMode)
                {
                    // The whole editor text is put back into txt before both controls get the new
                    // size.
                    txt.Text = this.tb.Text;
                }

                txt.FontSize = value;
                tb.FontSize = value;
            }
        }

        public Color Background
        {
            get
            {
                return background;
            }
            set
            {
                background = value;
                bg.Background = new SolidColorBrush(background);
            }
        }

        /// <summary>
        /// Applies to the background grid only, so the text itself stays opaque.
        /// </summary>
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                opacity = value;
                bg.Opacity = value;
            }
        }

        public String BackgroundStyle
        {
            get
            {
                return backgroundStyle;
            }
            // "Solid" maps to 1, "Transparent" to 0, and any other string to 0.7.
            set
            {
                backgroundStyle = value;
                if (backgroundStyle == "Solid")
                {
                    Opacity = 1;
                }
                else if (backgroundStyle == "Transparent")
                {
                    Opacity = 0;
                }
                else
                {
                    Opacity = 0.7;
                }
            }
        }

        public bool Editable
        {
            get
            {
                return editable;
            }
            set
            {
                editable = value;
            }
        }

        /// <summary>
        /// returns whether the textbox is in edit mode
        /// </summary>
        public bool EditMode
        {
            get
            {
                return tb.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Returns the background grid, not the base layer's border element.
        /// </summary>
        public Grid Border
        {
            get
            {
                return bg;
            }
        }

        public bool MultiLineMode
        {
            get
            {
                return multiLineMode;
            }
            set
            {
                // The setter always stores the flag; only setting it to true changes the controls.
                multiLineMode = value;

                if (multiLineMode)
                {
                    // txt moves into the scroller, which is added after the border and so draws
                    // above it.
                    rootElem.Children.Remove(txt);
                    rootElem.Children.Add(scroller);
                    scroller.Content = txt;

                    this.vertSizable = true;
                    this.sizable = true;
                    this.movable = true;

                    txt.VerticalAlignment = VerticalAlignment.Top;
                    txt.TextWrapping = TextWrapping.Wrap;
                    tb.TextWrapping = TextWrapping.Wrap;

                    tb.AcceptsReturn = true;
                    tb.Margin = new Thickness(0);
                    tb.VerticalAlignment = VerticalAlignment.Stretch;

                    // The Scroll style animates RenderTransform.Y, and that property path needs a
                    // TranslateTransform on txt.
                    txt.RenderTransform = new TranslateTransform(0,0);
                }
            }
        }

        /// <summary>
        /// Duration in seconds
        /// </summary>
        public int Duration
        {
            get
            {
                return duration;
            }
            set
            {
                // Changing the duration or the style rebuilds the animation at once from the
                // current layout.
                duration = value;
                UpdateAnim();
            }
        }

        public String AnimStyle
        {
            get
            {
                return animStyle;
            }
            set
            {
                animStyle = value;
                UpdateAnim();
            }
        }

        /// <summary>
        /// The top margin is fixed at 90% of the grid height. For example, with marginSide 0.05 on
        /// a 1000 by 600 grid, the left margin is 50, the top margin 540 and the width 900.
        /// </summary>
        public void MoveToBottom(double marginBottom = 0, double marginSide = 0)
        {
            rootElem.Margin = new Thickness(marginSide * engine.Grid.Width, engine.Grid.Height * 0.9, 0, 0);
            rootElem.Width = engine.Grid.Width * (1 - 2 * marginSide);
        }

        /// <summary>
        /// Rebuilds the playback storyboard for the multi-line styles; a style other than "Scroll"
        /// or "Pagination" leaves it untouched.
        /// </summary>
        public void UpdateAnim()
        {
            if (animStyle == "Scroll")
            {
                playbackStoryboard.Children.Clear();
                // Content height is the viewport plus the scrollable part. With a viewport of 100
                // and 300 scrollable, Y runs from 100 to -400, so the text enters below the view
                // and leaves above it, travelling 500 over just under duration seconds.
                double scrollAmount = scroller.ViewportHeight + scroller.ScrollableHeight;

                Trace.WriteLine("Scroll amount: " + scrollAmount + " duration: " + duration);
                
                DoubleAnimation anim = new DoubleAnimation(scroller.ViewportHeight, -scrollAmount, TimeSpan.FromSeconds(duration - 0.001));
                // With Stop fill, the text returns to its resting position when the scroll ends.
                anim.FillBehavior = FillBehavior.Stop;
                anim.BeginTime = TimeSpan.FromSeconds(0.0);
                
                Storyboard.SetTarget(anim, txt);
                Storyboard.SetTargetProperty(anim, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

                playbackStoryboard.Children.Add(anim);                
            }
            else if (animStyle == "Pagination")
            {
                int i = 0;
                int j = 0;             

                Trace.WriteLine("UpdateAnim textLength = " + txt.Text.Length);

                playbackStoryboard.Children.Clear();

                // calc lines per page
                double height = scroller.ViewportHeight + scroller.ScrollableHeight;
                // Average line height is the total height divided by the editor's line count, e.g.
                // 400 / 20 = 20, so a 100 high viewport gives 5 lines per page.
                double lineHeight = height / tb.LineCount;

                int linesPerPage = (int)(scroller.ViewportHeight / lineHeight);

                // At least one line per page, so each pass of the loop moves forward.
                if (linesPerPage < 1)
                {
                    linesPerPage = 1;
                }

                Trace.WriteLine("linesPerPage: " + linesPerPage);

                // calc pages
                pages = new List<String>();
              

                // Each page takes up to linesPerPage lines. Blank lines at the start of a page are
                // used up but not counted. For example, lines "A", "", "", "B" with 2 lines per
                // page give "A" plus the blank line, then "B".
                while (i < tb.LineCount)
                {
                    String page="";
                    int row=0;
                    j = i;
                    for (; row < linesPerPage && j < tb.LineCount; j++)
                    {
                        String line = tb.GetLineText(j);
                        if (page != "" || line.Trim() != "")
                        {
                            page += line;
                            row++;
                        }
                    }
                    i=j;

                    // Empty pages are dropped, except that the first one is kept, so the loop
                    // always yields at least one page when it runs.
                    if(page != "" || pages.Count==0)
                        pages.Add(page);
                }
                Trace.WriteLine("pages count: " + pages.Count);

                // create text anim
                double timePerPage = ((double)duration) / pages.Count;

                ObjectAnimationUsingKeyFrames anim = new ObjectAnimationUsingKeyFrames();
                Storyboard.SetTarget(anim, txt);
                Storyboard.SetTargetProperty(anim, new PropertyPath("(TextBlock.Text)"));

                double time = 0;

                for (i = 0; i < pages.Count; i++)
                {
                    anim.KeyFrames.Add(new DiscreteObjectKeyFrame(pages[i], TimeSpan.FromSeconds(time)));
                    time += timePerPage;
                }
                // With Stop fill, the text returns to its base value once the animation ends, just
                // under duration seconds in.
                anim.FillBehavior = FillBehavior.Stop;
                anim.BeginTime = TimeSpan.FromSeconds(0.0);
                anim.Duration = TimeSpan.FromSeconds(duration - 0.001);

                playbackStoryboard.Children.Add(anim);
                // fading
                double fadeTime = 0.5; // sec
                // The fade is 0.5 seconds but never more than half a page, e.g. a 0.6 second page
                // fades in 0.3 seconds.
                if (fadeTime * 2 > timePerPage)
                {
                    fadeTime = timePerPage * 0.5;
                }

                Trace.WriteLine("timePerPage " + timePerPage + " fadeTime " + fadeTime);

                DoubleAnimationUsingKeyFrames fade = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTarget(fade, txt);
                Storyboard.SetTargetProperty(fade, new PropertyPath("(TextBlock.Opacity)"));

                time = 0;

                // Each page goes from 0 to full opacity over fadeTime and holds until fadeTime
                // before the next page; the next page's 0 keyframe then fades it out linearly. A
                // final 0 ends the last page.
                for (i = 0; i < pages.Count; i++)
                {
                    fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, TimeSpan.FromSeconds(time)));
                    fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, TimeSpan.FromSeconds(time + fadeTime)));
                    // When the fade takes exactly half a page, the hold keyframe would fall on the
                    // fade-in end, so it is left out.
                    if (timePerPage > 2 * fadeTime)
                    {
                        fade.KeyFrames.Add(new LinearDoubleKeyFrame(1, TimeSpan.FromSeconds(time + timePerPage - fadeTime)));
                    }
                    time += timePerPage;
                }
                fade.KeyFrames.Add(new LinearDoubleKeyFrame(0, TimeSpan.FromSeconds(time)));
                fade.FillBehavior = FillBehavior.Stop;
                fade.BeginTime = TimeSpan.FromSeconds(0.0);
                // Matches the text animation's length, and Stop restores the text's opacity
                // afterwards.
                fade.Duration = TimeSpan.FromSeconds(duration - 0.001);
                playbackStoryboard.Children.Add(fade);
            }
        }
    }
}
