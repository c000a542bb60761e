/*
 * Shows a text banner on the engine's grid, built from a background Grid, a display TextBlock and
 * a hidden TextBox for in-place editing, all stacked in the base layer's root element. Clicking an
 * already-selected layer without dragging, while the engine is not running, swaps the TextBlock
 * for the TextBox; Return applies the edit and Escape restores the old text. In single-line mode,
 * timed texts from XML or SetTexts become discrete keyframes on the TextBlock's Text. In
 * multi-line mode the TextBlock sits in a ScrollViewer, and UpdateAnim fills playbackStoryboard
 * with a vertical scroll or a paged fade sequence sized from the scroller's measured heights;
 * resizes, debounced by a timer, and changes in scroll height rebuild it. Deserialize and
 * Serialize map the properties to XML elements, with colors written as "0x" RGB hex.
 */
namespace WPFEffects {
	using System.Windows.Media;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System;
	using System.Linq;
	using System.Xml.Linq;
	using System.Windows.Input;
	using System.Diagnostics;
	using System.Windows.Threading;
	using System.Globalization;
	using System.Collections.Generic;

	public class TextLayer : Layer {
		/// <summary>
		/// Static defaults are read when an instance's fields are initialized or its constructor
		/// runs, so changing them affects only layers created afterwards.
		/// </summary>
		public static Color DefaultTextColor = Colors.White;
		public static double DefaultFontSize = 16;
		public static Color DefaultBackground = Colors.DarkGreen;
		public static int DefaultDuration = 5;
		public static string DefaultAnimStyle = "Scroll";

		/// <summary>
		/// Assigning this field directly does not update the display brush; only the TextColor
		/// setter does.
		/// </summary>
		public Color textColor = DefaultTextColor;
		string text = "";
		double interval = 1;
		Color background = DefaultBackground;
		double opacity = 0.7;
		string backgroundStyle = "Semi Transparent";
		bool editable = true;
		bool isActiveLayer;
		Grid bg = new Grid();
		protected TextBlock txt = new TextBlock();
		protected TextBox tb = new TextBox();
		/// <summary>
		/// Keys are times in seconds, kept in ascending order so keyframes and serialized entries
		/// come out in time order; a repeated time replaces the earlier text.
		/// </summary>
		System.Collections.Generic.SortedDictionary<double, string> texts = new System.Collections.Generic.SortedDictionary<double, string>();
		/// <summary>
		/// Last scroll height seen by scroller_LayoutUpdated, so that the animation is rebuilt only
		/// when the height changes and not on every layout pass.
		/// </summary>
		double lastScrollAmount = 0;
		DispatcherTimer resizeTimer = new DispatcherTimer();
		int duration = DefaultDuration;
		/// <summary>
		/// Grid position at mouse-down, compared at mouse-up to tell a click from a drag.
		/// </summary>
		Point savedPos;
		/// <summary>
		/// Edit-box text when editing started, put back when an edit is cancelled.
		/// </summary>
		string orgText = "";
		string animStyle = DefaultAnimStyle;
		ScrollViewer scroller = new ScrollViewer();
		bool multiLineMode = false;
		bool dirty = false;

		public Color TextColor {
			get { return textColor; }
			set {
				textColor = value;
				txt.Foreground = new SolidColorBrush(textColor);
			}
		}

        /// <summary>
        /// Sets both the display and edit copies so that they start out equal.
        /// </summary>
        public string Text {
            get { return text; }
            set {
                text = value;
                txt.Text = text;
                tb.Text = text;
            }
        }

		/// <summary>
		/// Only the field initializer sets the private field, so this always returns 1.
		/// </summary>
		public double Interval {
			get { return interval; }
		}

		/// <summary>
		/// The getter reads the TextBlock, which Deserialize may resize without touching the edit
		/// box.
		/// </summary>
		public double FontSize {
			get { return txt.FontSize; }
			set { 
                if(multiLineMode)
                {
                    txt.Text = tb.Text;
                }
				txt.FontSize = value;
				tb.FontSize = value;
			}
		}

		/// <summary>
		/// Applies only to the display block; the edit box keeps its own font.
		/// </summary>
		public System.Windows.Media.FontFamily FontFamily {
			get { return txt.FontFamily; }
			set { txt.FontFamily = value; }
		}

		public Color Background {
			get { return background; }
			set {
				background = value;
				bg.Background = new SolidColorBrush(background);
			}
		}

		/// <summary>
		/// Applies to the background grid only, so the text stays fully opaque.
		/// </summary>
		public double Opacity {
			get { return opacity; }
			set {
				opacity = value;
				bg.Opacity = value;
			}
		}

		/// <summary>
		/// "Solid" maps to 1, "Transparent" to 0 and any other string to 0.7, while the string
		/// itself is stored unchanged.
		/// </summary>
		public string BackgroundStyle { 
			get { return backgroundStyle; }
			set { 
				backgroundStyle = value;
				if (backgroundStyle == "Solid") {
					Opacity = 1.0;
				} else if (backgroundStyle == "Transparent") {
					Opacity = 0;
				} else {
					Opacity = 0.7;
				}
			}
		}

		/// <summary>
		/// Checked only at mouse-up, where it decides whether a click can enter edit mode.
		/// </summary>
		public bool Editable { 
			get { return editable; }
			set { 
				editable = value; 
			}
		}

		/// <summary>
		/// Derived from the edit box's visibility rather than kept as a separate flag.
		/// </summary>
		public bool EditMode { 
			get { return tb.Visibility == System.Windows.Visibility.Visible; }
		}

		public Grid Border {
			get { return bg; }
		}

		/// <summary>
		/// Turning the mode on moves the TextBlock into the scroller and gives it a
		/// TranslateTransform, which the Scroll animation's property path needs; top alignment
		/// makes a Y offset of 0 mean the text's first line is at the top. Setting false only
		/// clears the flag and leaves the element tree as it is.
		/// </summary>
		public bool MultiLineMode {
			get { return multiLineMode; }
			set {
				multiLineMode = value;
				if(multiLineMode) {
					rootElem.Children.Remove(txt);
					rootElem.Children.Add(scroller);
					scroller.Content = txt;
					vertSizable = true;
					sizable = true;
					movable = true;
					txt.VerticalAlignment = System.Windows.VerticalAlignment.Top;
					txt.TextWrapping = TextWrapping.Wrap;
					tb.TextWrapping = TextWrapping.Wrap;
					tb.AcceptsReturn = true;
                    tb.Margin = new Thickness(0);
                    tb.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    txt.RenderTransform = new TranslateTransform(0,0);
				}
			}
		}

		/// <summary>
		/// Set when an edit is applied and cleared by Serialize.
		/// </summary>
		public bool IsDirty { 
			get { return dirty; } 
			set { dirty = value; }
		}

		/// <summary>
		/// Length of one multi-line playback pass in seconds; the setter rebuilds the animation,
		/// whereas Deserialize writes the field without a rebuild.
		/// </summary>
		public int Duration { 
			get { return duration; }
			set { 
				duration = value; 
				UpdateAnim();
			}
		}

		public string AnimStyle { 
			get { return animStyle; }
			set {
				animStyle = value;
				UpdateAnim();
			}
		}

        /// <summary>
        /// Both margins are fractions of the grid size. Example: marginSide 0.1 on an 800 px grid
        /// gives an 80 px left margin and a 640 px width. ActualHeight is 0 before the first
        /// layout, so a layer that has not been laid out yet lands with its top edge at the bottom
        /// line.
        /// </summary>
        public void MoveToBottom(double marginBottom = 0, double marginSide = 0)
        {
            // The top margin places the layer's bottom edge at a fraction of the grid height from
            // the bottom. Example: marginBottom 0.2 on a 500 px grid with a 100 px layer gives a
            // 300 px top margin.
            rootElem.Margin = new Thickness(marginSide * engine.Grid.Width, (1 - marginBottom) * engine.Grid.Height - rootElem.ActualHeight, 0, 0);
            rootElem.Width = engine.Grid.Width * (1 - 2 * marginSide);
        }

		/// <summary>
		/// Children are added in the order background, text, edit box, border, so each later one
		/// draws over the earlier ones.
		/// </summary>
		public TextLayer(Engine engine) : base(engine, "text") {

			// The timer serves as a one-shot delay: each size change restarts it, and it stops
			// itself on its first tick.
			resizeTimer.Interval = TimeSpan.FromSeconds(0.1);
			resizeTimer.Tick += new EventHandler(resizeTimer_Tick);

			// create text banner
			rootElem.Children.Add(bg);
			rootElem.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			rootElem.VerticalAlignment = System.Windows.VerticalAlignment.Top;
			rootElem.SizeChanged += new SizeChangedEventHandler(rootElem_SizeChanged);
			sizable = true;
            vertSizable = true;
            movable = true;
            keepAspectRatio = false;

			bg.Background = new SolidColorBrush(background);
			// Clipping hides text that the scroll animation has moved outside the layer.
			rootElem.ClipToBounds = true;

			// text panel
			rootElem.Children.Add(txt);
			txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			txt.TextAlignment = TextAlignment.Center;
			tb.TextAlignment = TextAlignment.Center;
			txt.Foreground = new SolidColorBrush(textColor);
			txt.Margin = new Thickness(2);
			txt.FontSize = DefaultFontSize;
			// Lets clicks pass through the text to the background grid, whose preview handlers
			// drive editing.
			txt.IsHitTestVisible = false;
			txt.FontFamily = new System.Windows.Media.FontFamily("Century Gothic");
			bg.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(label_PreviewMouseLeftButtonDown);
			bg.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(label_PreviewMouseLeftButtonUp);

			// edit text box
			rootElem.Children.Add(tb);
			tb.Background = Brushes.Transparent;
			tb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			tb.Foreground = new SolidColorBrush(textColor);
			tb.FontWeight = FontWeights.SemiBold;
			tb.Margin = new Thickness(2);
			// Used only until the first edit, when mouse-up copies the display block's size.
			tb.FontSize = 14;
			tb.Visibility = System.Windows.Visibility.Hidden;
			tb.FontFamily = new System.Windows.Media.FontFamily("Century Gothic");
			tb.KeyDown += new KeyEventHandler(tb_KeyDown);
			rootElem.Children.Add(border);

			// With horizontal scrolling disabled the text wraps to the layer width; with the
			// vertical bar hidden rather than disabled, ScrollableHeight is still measured for
			// UpdateAnim.
			scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            scroller.IsHitTestVisible = false;
            scroller.LayoutUpdated += new EventHandler(scroller_LayoutUpdated);

            // Wrapping and Return acceptance are set even outside multi-line mode.
            txt.TextWrapping = TextWrapping.Wrap;
            tb.TextWrapping = TextWrapping.Wrap;
            tb.AcceptsReturn = true;
		}

		private void resizeTimer_Tick(object sender, EventArgs e) {
			resizeTimer.Stop();
			if (multiLineMode) {
				UpdateAnim();
			}
		}
		/// <summary>
		/// Restarting on every change means the rebuild runs 0.1 s after the last change in a burst
		/// of resizes.
		/// </summary>
		private void rootElem_SizeChanged(object sender, SizeChangedEventArgs e) {
			resizeTimer.Stop();
			resizeTimer.Start();
		}


        private void scroller_LayoutUpdated(object sender, EventArgs e) {
            // Edited text changes the scrolled height without a resize; the scroll is rebuilt
            // once the new height is laid out.
            double scrollAmount = scroller.ViewportHeight + scroller.ScrollableHeight;
            // Only Scroll is rebuilt here; Pagination is rebuilt when an edit is applied or after
            // a resize.
            if (multiLineMode && animStyle == "Scroll" && scrollAmount != lastScrollAmount) {
                lastScrollAmount = scrollAmount;
                UpdateAnim();
            }
        }

		public override void Initialize(System.Xml.Linq.XElement xLayer) {
			base.Initialize(xLayer);
			Deserialize(xLayer);
		}

		/// <summary>
		/// Selection is captured at press time, so only a click on a layer that was already
		/// selected opens the editor.
		/// </summary>
		private void label_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {		
			isActiveLayer = selected;
			savedPos = e.GetPosition(engine.Grid);
		}

		private void label_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			bool moving = false;
			Point currentPos = e.GetPosition(engine.Grid);
			// Exact comparison, so a move of even one pixel counts as a drag.
			if (currentPos.X != savedPos.X || currentPos.Y != savedPos.Y) {
				moving = true;
			}

			// The edit box copies the display's size and brush so that editing looks like the
			// shown text, and the caret takes the same color.
			if (editable && !moving && isActiveLayer && !engine.IsRunning) {
				txt.Visibility = System.Windows.Visibility.Hidden;
				orgText = tb.Text;
				tb.FontSize = txt.FontSize;
				tb.Foreground = txt.Foreground;
				tb.CaretBrush = tb.Foreground;
				tb.Visibility = System.Windows.Visibility.Visible;
				tb.Focus();
			} else if(moving) {
				txt.Visibility = System.Windows.Visibility.Visible;
				tb.Visibility = System.Windows.Visibility.Hidden;
            }
        }

		/// <summary>
		/// applyText true copies the edit box into the display and marks the layer dirty; false
		/// puts back the text saved when editing started.
		/// </summary>
		public void EscapeEditMode(bool applyText) {
			if (applyText) {

				txt.Text = tb.Text;
				Trace.WriteLine("txt Height: " + txt.Height + " " + txt.ActualHeight);
				Trace.WriteLine("scrollable Height: " + scroller.ScrollableHeight + " viewport: " + scroller.ViewportHeight);

				dirty = true;
				// Pagination is rebuilt here, on the new text's measured height; the scroll is
				// rebuilt by the scroller's layout hook once the new text is measured.
				if (animStyle == "Pagination") {
					scroller.UpdateLayout();
					UpdateAnim();
				}
			} else {
				tb.Text = orgText;
			}
			tb.Visibility = System.Windows.Visibility.Hidden;
			txt.Visibility = System.Windows.Visibility.Visible;
		}

		private void tb_KeyDown(object sender, KeyEventArgs e) {
			// Return applies and Escape cancels; other keys reach the TextBox unchanged.
			if (e.Key == Key.Return || e.Key == Key.Escape) {
				EscapeEditMode(e.Key == Key.Return);
				e.Handled = true;
			}
		}

		public override void Deserialize(System.Xml.Linq.XElement xLayer) {
			base.Deserialize(xLayer);

			if (xLayer.Element("text") != null) {
				// Two-character "\n" sequences in the XML become real line breaks.
				txt.Text = xLayer.Element("text").Value.Replace("\\n", "\n");
				tb.Text = xLayer.Element("text").Value.Replace("\\n", "\n");
			}
			if (xLayer.Element("fontSize") != null) {
				try {
					// An unparsable size is ignored, and only the display block is resized.
					double fontSize = double.Parse(xLayer.Element("fontSize").Value, System.Globalization.CultureInfo.InvariantCulture);
					txt.FontSize = fontSize;
				} catch {

				}
			}
			if (xLayer.Element("color") != null) {
				try {
					// "0x" is replaced by "#FF" to make an opaque ARGB string: "0x3366CC" becomes
					// "#FF3366CC". Because "fontColor" is read after "color", it wins when both
					// are present.
					var hex = xLayer.Element("color").Value.Replace("0x", "#FF");
					this.TextColor = (Color)ColorConverter.ConvertFromString(hex);
				} catch (Exception e) {
					Trace.WriteLine(e.Message + "\r\n" + e.ToString());
				}
			}

			if (xLayer.Element("fontColor") != null) {
				try {
					var hex = xLayer.Element("fontColor").Value.Replace("0x", "#FF");
					this.TextColor = (Color)ColorConverter.ConvertFromString(hex);
				} catch (Exception e) {
					Trace.WriteLine(e.Message + "\r\n" + e.ToString());
				}
			}

			if (xLayer.Element("background") != null) {
				XElement xBg = xLayer.Element("background");
				// With no opacity attribute the value stays 1; an unparsable attribute makes
				// TryParse set it to 0, which gives a transparent background.
				double opacity = 1;
				if (xBg.Attribute("opacity") != null) {
					double.TryParse(xBg.Attribute("opacity").Value, NumberStyles.Number, CultureInfo.InvariantCulture, out opacity);
				}
				this.Opacity = opacity;
				if(opacity == 1) {
					// The style string is set on the field, because the BackgroundStyle setter
					// would overwrite the parsed opacity with a fixed value.
					this.backgroundStyle = "Solid";
                } else if(opacity == 0) {
					this.backgroundStyle = "Transparent";
				} else {
					this.backgroundStyle = "Semi Transparent";
				}
				// This conversion sits outside any try block, so a bad color throws out of
				// Deserialize.
				if (xBg.Attribute("color") != null) {
					var hex = xBg.Attribute("color").Value.Replace("0x", "#FF");
					this.Background = (Color)ColorConverter.ConvertFromString(hex);
				}
			}

			if (xLayer.Element("texts") != null) {
				XElement xTexts = xLayer.Element("texts");
				double time = 0;
				foreach (XElement xText in xTexts.Elements("text")) {
					try {
						// An entry with a missing or unparsable time is skipped; the rest are
						// still read.
						time = double.Parse(xText.Attribute("time").Value, CultureInfo.InvariantCulture);
						texts[time] = xText.Value;
					} catch {

					}
				}

				// This runs before the mode attribute is read, so it sees whatever mode the layer
				// had before this call.
				CreatePlaybackAnim();
			}

			if (xLayer.Attribute("mode") != null) {
				// Any mode value other than "multiLine" sets single-line mode.
				this.MultiLineMode = (xLayer.Attribute("mode").Value == "multiLine");
				if (multiLineMode) {
					if (xLayer.Element("duration") != null) {
						try {
							// These are written to the fields directly, so the animation is not
							// rebuilt here.
							this.duration = int.Parse(xLayer.Element("duration").Value);
						} catch {
						}
					}
					if (xLayer.Element("animStyle") != null) {
						this.animStyle = xLayer.Element("animStyle").Value;
					}
				}
			}
		}

		/// <summary>
		/// Alpha is dropped: Colors.DarkGreen (R 0, G 100, B 0) becomes "0x006400".
		/// </summary>
		private static string ToHex(Color c) {
			return "0x" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
		}

		public override void Serialize(System.Xml.Linq.XElement xLayer) {
			base.Serialize(xLayer);

			if (this.MultiLineMode) {
				xLayer.Add(new XAttribute("mode", "multiLine"));
				xLayer.Add(new XElement("duration", duration));
				xLayer.Add(new XElement("animStyle", animStyle));
			}

			xLayer.Add(new XElement("background",
				new XAttribute("color", ToHex(background)),
				new XAttribute("opacity", opacity)
			));
			// The size is truncated to an integer, so 16.7 is stored as 16.
			xLayer.Add(new XElement("fontSize", (int) txt.FontSize));
			xLayer.Add(new XElement("color", ToHex(textColor)));

			// Timed texts take precedence; the single display text is written only when there are
			// none and it is not empty.
			if (texts.Count > 0) {
				var xTexts = new XElement("texts");
				xLayer.Add(xTexts);
				foreach (var kvp in texts) {
					var xText = new XElement("text");
					xText.SetAttributeValue("time", kvp.Key);
					xText.Value = kvp.Value;
					xTexts.Add(xText);
				}
			} else if (txt.Text != "") {
				var xText = new XElement("text", txt.Text);
				xLayer.Add(xText);
			}

			dirty = false;
		}

		/// <summary>
		/// The first entry, which has the earliest time, is shown at once; the caller's dictionary
		/// object itself is kept, so later changes to it show up in Serialize.
		/// </summary>
		public void SetTexts(SortedDictionary<double, string> texts) {
			if (texts.Count > 0) {
                txt.Text = texts.First().Value;
			}
			this.texts = texts;
            CreatePlaybackAnim();
		}

		public override void Deselect() {
			base.Deselect();
			// Leaving selection applies any edit in progress rather than discarding it.
			if (EditMode)
				EscapeEditMode(true);
		}

		public void CreatePlaybackAnim() {
			// Example: texts {2: "A", 5: "B"} show "" from 0 to 2 s, "A" from 2 to 5 s and "B"
			// after that. The same child storyboard goes into both storyboards.
			if (!multiLineMode) {
				Storyboard story = new Storyboard();
				ObjectAnimationUsingKeyFrames anim = new ObjectAnimationUsingKeyFrames();
				Storyboard.SetTarget(anim, txt);
				Storyboard.SetTargetProperty(anim, new PropertyPath("(TextBlock.Text)"));
				anim.KeyFrames.Add(new DiscreteObjectKeyFrame("", TimeSpan.FromSeconds(0)));
				foreach (var kvp in texts) {
					anim.KeyFrames.Add(new DiscreteObjectKeyFrame(kvp.Value, TimeSpan.FromSeconds(kvp.Key)));
				}
				anim.BeginTime = TimeSpan.FromSeconds(0);
				story.Children.Add(anim);

				this.storyboard.Children.Clear();
				this.storyboard.Children.Add(story);
                playbackStoryboard.Children.Clear();
                playbackStoryboard.Children.Add(story);
			}
		}

		public void UpdateAnim() {
			if (animStyle == "Scroll") {
				playbackStoryboard.Children.Clear();

				var scrollableHeight = scroller.ViewportHeight + scroller.ScrollableHeight;

				Trace.WriteLine("Scroll amount: " + scrollableHeight + " duration: " + duration);

				// The text starts just below the visible area and ends fully above it. Example:
				// viewport 100 and scrollable 300 give a total of 400, so Y runs from 100 to -400
				// over duration minus 1 ms; with FillBehavior.Stop, Y returns to its base value
				// after the run.
				var scrollAnim = new DoubleAnimation(scroller.ViewportHeight, -scrollableHeight, TimeSpan.FromSeconds(duration - 0.001));
				scrollAnim.FillBehavior = FillBehavior.Stop;
				scrollAnim.BeginTime = TimeSpan.FromSeconds(0);
				Storyboard.SetTarget(scrollAnim, txt);
				Storyboard.SetTargetProperty(scrollAnim, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
				playbackStoryboard.Children.Add(scrollAnim);
			} else if (animStyle == "Pagination") {

				Trace.WriteLine("UpdateAnim textLength = " + txt.Text.Length);

				playbackStoryboard.Children.Clear();
				double textSizeY = scroller.ViewportHeight + scroller.ScrollableHeight;
				// Example: total height 400 over 20 lines gives 20 px per line; a 100 px viewport
				// then holds 5 lines per page.
				double lineHeight = textSizeY / tb.LineCount;
				int linesPerPage = (int) (scroller.ViewportHeight / lineHeight);
				if (linesPerPage < 1) {
					linesPerPage = 1;
				}
				Trace.WriteLine("linesPerPage: " + linesPerPage);

				var pages = new System.Collections.Generic.List<string>();
				int currLine = 0, nextLine = 0;
				while (currLine < tb.LineCount) {
					string page = "";
					int linesInPage = 0;
					// GetLineText keeps each line's break, so concatenated lines keep their
					// layout; blank lines at the top of a page are skipped and not counted.
					for (nextLine = currLine; linesInPage < linesPerPage && nextLine < tb.LineCount; nextLine++) {
						string line = tb.GetLineText(nextLine);
						if (page != "" || line.Trim() != "") {
							page += line;
							linesInPage++;
						}
					}
					currLine = nextLine;
					// A page made only of blank lines is dropped unless no page has been added
					// yet.
					if (page != "" || pages.Count == 0) {
						pages.Add(page);
					}
				}

				Trace.WriteLine("pages count: " + pages.Count);

				// Example: a duration of 6 s over 3 pages gives 2 s per page.
				double timePerPage = (double) duration / pages.Count;

				ObjectAnimationUsingKeyFrames textAnim = new ObjectAnimationUsingKeyFrames();
				Storyboard.SetTarget(textAnim, txt);
				Storyboard.SetTargetProperty(textAnim, new PropertyPath("(TextBlock.Text)"));
				double currTime = 0;
				for (currLine = 0; currLine < pages.Count; currLine++) {
					textAnim.KeyFrames.Add(new DiscreteObjectKeyFrame(pages[currLine], TimeSpan.FromSeconds(currTime)));
					currTime += timePerPage;
				}

				textAnim.FillBehavior = FillBehavior.Stop;
				textAnim.BeginTime = TimeSpan.FromSeconds(0);
				textAnim.Duration = TimeSpan.FromSeconds(duration - 0.001);
				playbackStoryboard.Children.Add(textAnim);

				double fadeTime = 0.5;
				// The fade is capped at half a page: with 0.8 s pages each fade lasts 0.4 s.
				if (fadeTime * 2 > timePerPage) {
					fadeTime = timePerPage * 0.5;
				}
				Trace.WriteLine("timePerPage " + timePerPage + " fadeTime " + fadeTime);
				DoubleAnimationUsingKeyFrames opacityAnim = new DoubleAnimationUsingKeyFrames();
				Storyboard.SetTarget(opacityAnim, txt);
				Storyboard.SetTargetProperty(opacityAnim, new PropertyPath("(TextBlock.Opacity)"));
				currTime = 0;
				for (currLine = 0; currLine < pages.Count; currLine++) {
					// Each page fades in from 0, holds at 1 until one fade time before its end,
					// and the next page's 0 frame fades it out; when the two fades fill the whole
					// page, the hold frame is left out.
					opacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, TimeSpan.FromSeconds(currTime)));
					opacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, TimeSpan.FromSeconds(currTime + fadeTime)));
					if (timePerPage > fadeTime * 2)
						opacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(1.0, TimeSpan.FromSeconds(currTime + timePerPage - fadeTime)));
					currTime += timePerPage;
				}
				opacityAnim.KeyFrames.Add(new LinearDoubleKeyFrame(0.0, TimeSpan.FromSeconds(currTime)));
				opacityAnim.FillBehavior = FillBehavior.Stop;
				opacityAnim.BeginTime = TimeSpan.FromSeconds(0);
				opacityAnim.Duration = TimeSpan.FromSeconds(duration - 0.001);
				playbackStoryboard.Children.Add(opacityAnim);
			}
		}
	}
}
