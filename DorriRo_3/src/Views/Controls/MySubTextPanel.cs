/*
 * Lays out text as centered, wrapped rows of word chunks, where each chunk is a horizontal
 * StackPanel holding one TextBlock per character, each with its own size, weight, style and color.
 * AddText builds a chunk from a string and a matching list of CharacterFormat values, and stores
 * the string in the chunk's Tag. MeasureOverride counts how many rows the chunks need at the
 * available width and keeps that count in rowsCount. ArrangeOverride reads that count to spread
 * the same content over rows of about equal length. For languages other than Chinese and Tamil, it
 * also avoids starting a row with punctuation or splitting adjacent alphanumeric chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using DorriRo_SDK;

namespace DorriRo_3.Views.Controls
{
    /// <summary>
    /// Event data carrying a single word, which is empty unless set through the constructor.
    /// </summary>
    public class WordClickedEventArgs : EventArgs
    {
        private string word = "";
        public string Word { get { return word; } }
        public WordClickedEventArgs(string word)
        {
            this.word = word;
        }
    }
    
    
    /// <summary>
    /// Styling for one character; AddText takes one of these for each character of the text.
    /// </summary>
    public class CharacterFormat
    {
        /// <summary>
        /// Size change in tenths of the base size: at base 22, a delta of 5 gives 22 * 15 / 10 =
        /// 33, and a delta of -10 gives zero.
        /// </summary>
        public int FontSizeDelta = 0;
        public FontWeight FontWeight = FontWeights.Normal;
        public FontStyle FontStyle = FontStyles.Normal;
        public Color Color = Colors.Black;

        public CharacterFormat() { }
        /// <summary>
        /// Copies all four settings, so the copy can be changed without touching the source.
        /// </summary>
        public CharacterFormat(CharacterFormat srcFormat)
        {
            FontSizeDelta = srcFormat.FontSizeDelta;
            FontWeight = srcFormat.FontWeight;
            FontStyle = srcFormat.FontStyle;
            Color = srcFormat.Color;
        }
    }

    public class MySubTextPanel : Panel
    {
        private int rowsCount = 0;
        private double baseFontSize = 22;
        private string language = "en-US";
        private FontFamily font = new FontFamily("Comic Sans MS");
        private Brush altColor = Brushes.Black;

        public MySubTextPanel(string lang, FontFamily font, double baseFontSize)
        {
            this.language = lang;
            this.font = font;
            this.baseFontSize = baseFontSize;
        }

        bool IsMalay(string language)
        {
            return language.Contains("ms");
        }
    
        /// <summary>
        /// Matches by substring, so any language string containing these two letters anywhere
        /// counts.
        /// </summary>
        public bool IsChinese(string lang)
        {
            return lang.Contains("zh");
        }
        public bool IsTamil(string lang)
        {
            return lang.Contains("ta");
        }

    
        /// <summary>
        /// Greedy first pass: children are placed left to right, and a new row starts when the next
        /// child would exceed the available width. The result is the sum of the row heights, with
        /// the row count kept in rowsCount. The returned width is always the full constraint width.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size curSize = new Size();
            curSize.Width = constraint.Width;
            Size newSize = new Size();
            rowsCount = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                // Measure each child
                child.Measure(constraint);

                Size childSize = child.DesiredSize;

                if (newSize.Width + childSize.Width > constraint.Width)
                {
                    // Wrap to a new row
                    curSize.Height += newSize.Height;
                    newSize = childSize;
                    rowsCount++;
                }
                else
                {
                    // Keep adding to current row
                    newSize.Width += childSize.Width;
                    newSize.Height = Math.Max(newSize.Height, childSize.Height);
                }
            }
            // tally up current row
            curSize.Height += newSize.Height;
            // The last row is never closed inside the loop, so it is counted here; this leaves
            // rowsCount at least 1 after any measure, which ArrangeOverride divides by.
            rowsCount++;

            return curSize;
        }

        /// <summary>
        /// Places one row horizontally centered, with its top at panelSize.Height, which the caller
        /// uses as the running y offset. For example, with width 500 and children totalling 300,
        /// the first child starts at x = 100. An empty list arranges nothing.
        /// </summary>
        private void ArrangeRow(List<UIElement> elems, Size panelSize)
        {
            // get top row width
            double rowWidth = 0;
            foreach (UIElement e in elems)
            {
                rowWidth += e.DesiredSize.Width;
            }

            double x = (panelSize.Width - rowWidth) * .5;
            for (int i = 0; i < elems.Count; i++)
            {
                // row children
                elems[i].Arrange(new Rect(x, panelSize.Height, elems[i].DesiredSize.Width, elems[i].DesiredSize.Height));
                x += elems[i].DesiredSize.Width;
            }
        }

        /// <summary>
        /// True only for ASCII letters, ASCII digits, apostrophe, hyphen and vertical bar; every
        /// other character, including letters outside ASCII, gives false.
        /// </summary>
        private bool IsAlphaNumeric(char ch)
        {
            if (('a' <= ch) && (ch <= 'z'))
            {
            }
            else  if (('A' <= ch) && (ch <= 'Z'))
            {
            }
            else if ((ch == '\'') || (ch == '-') || (ch == '|') || (('0' <= ch) && (ch <= '9') ))
            {
            }
            else {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Second pass that balances rows: the row limit is the total child width divided by the
        /// row count from MeasureOverride, so rows come out near equal instead of filling greedily.
        /// With children totalling 900 and 3 rows, a row closes once its width passes 300.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            UIElementCollection children = this.InternalChildren;

            Size curSize = new Size();
            Size newSize = new Size();
            // Width stays the panel width so ArrangeRow can center against it; Height accumulates
            // as the top of the next row.
            newSize.Width = arrangeBounds.Width;

            // get total width
            double totalWidth = 0;
            foreach (UIElement child in this.InternalChildren)
            {
                totalWidth += child.DesiredSize.Width;
            }
            // break into rows
            double rowallowedSize = totalWidth / rowsCount;

            List<UIElement> rowChildren = new List<UIElement>();
            string punctuation = ",.?:;!";
            for (int i = 0; i < children.Count; ++i)
            {
                Size childSize = children[i].DesiredSize;
                bool canBreak = true;

                // For Chinese and Tamil, any chunk may start a row.
                if (!IsChinese(language) && !IsTamil(language)) {
                    if (children[i] is StackPanel) {
                        StackPanel sp = (StackPanel)children[i];
                        string text = (string)sp.Tag;
                        // A chunk whose first character is one of these punctuation marks stays on
                        // the row of the chunk before it.
                        if ((text != null) && (text.Length > 0) && (punctuation.Contains(text[0]))) {
                            canBreak = false;
                        }
                        // A chunk also stays joined when the chunk before it starts with a letter,
                        // digit, apostrophe, hyphen or bar.
                        if ((i > 0) && ( children[i - 1] is StackPanel)) {
                            StackPanel previousPanel = (StackPanel)children[i - 1];
                            string previousText = (string)previousPanel.Tag;
                            if ((text != null) &&(text.Length > 0) && (IsAlphaNumeric(previousText[0])))
                                canBreak = false;
                        }
                    }
                }

                // && binds tighter than ||, so an overflowing child always wraps, whatever canBreak is.
                if ((curSize.Width > rowallowedSize) && (canBreak != false) || childSize.Width + curSize.Width > arrangeBounds.Width)
                {
                    // Wrap to a new row
                    ArrangeRow(rowChildren, newSize);

                    // The finished row's height moves the y offset down before the new row starts
                    // with this child.
                    newSize.Height += curSize.Height;
                    rowChildren.Clear();
                    rowChildren.Add(children[i]);
                    curSize = childSize;
                }
                else
                {
                    rowChildren.Add(children[i]);
                    // Keep adding to current row
                    curSize.Width += childSize.Width;
                    curSize.Height = Math.Max(curSize.Height, childSize.Height);
                }
            }

            // tally up current row
            ArrangeRow(rowChildren, newSize);

            return arrangeBounds;
        }


        public void AddText(string text, List<CharacterFormat> formats, bool isWord, List<TextBlock> textBlocks)
        {
            // Each character needs exactly one format; a mismatch throws before anything is built,
            // and empty text then adds nothing.
            if (text.Length != formats.Count) {
                throw new Exception("Text format length mismatched!");
            }

            if (text.Length > 0) {
                StackPanel p = new StackPanel();
                p.Orientation = Orientation.Horizontal;

                // calculate max height
                double height = baseFontSize;
                for (int i = 0; i < text.Length; i++) {
                    double size = baseFontSize * (10 + formats[i].FontSizeDelta) / 10.0;
                    if (size > height)
                        height = size;
                }
                // Panel height is 1.3 times the largest character size, and at least 1.3 times the
                // base size, since height starts at baseFontSize.
                p.Height = height * 1.3;

                // add characters
                for (int i=0; i<text.Length; i++) {
                    CharacterFormat format = formats[i];

                    TextBlock t = new TextBlock();
                    t.Text = text[i].ToString();
                    t.FontFamily = font;
                    t.FontSize = baseFontSize * (10 + format.FontSizeDelta) / 10.0;
                    t.FontWeight = format.FontWeight;
                    t.FontStyle = format.FontStyle;
                    t.Foreground = new SolidColorBrush(format.Color);
                    p.Children.Add(t);
                    textBlocks.Add(t);
                    // Line spacing
                    t.LineHeight = p.Height;
                    // With BlockLineHeight, the LineHeight set just before applies exactly, so
                    // characters of different sizes share their panel's line box.
                    t.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                }

                // ArrangeOverride reads this Tag to decide where rows may break.
                p.Tag = text;
                this.Children.Add(p);
            }
        }


    }
}
