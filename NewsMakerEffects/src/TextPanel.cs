/*
 * Lays out text as a centered, wrapping flow of word groups and builds those groups from strings.
 * MySubTextPanel measures its children into rows and stores the row count in rowsCount.
 * ArrangeOverride then divides the total child width by that count to aim for rows of even length,
 * centering each row through ArrangeRow. The AddText methods turn each character into its own
 * TextBlock inside a horizontal StackPanel tagged with the text, and append every TextBlock to the
 * caller's list. AddTextMalay instead adds one TextBlock per phrase, alternating the color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Media.Animation;


namespace NewsMakerEffects
{
    public class WordClickedEventArgs : EventArgs
    {
        public string Word
        {
            get { return word; }
        }

        private string word = "";

        public WordClickedEventArgs(string word)
        {
            this.word = word;
        }
    }

    /// <summary>
    /// FontSizeDelta is added to the base size of 22 by AddText with one format; AddText with a
    /// list applies it in tenths of the base size. The copy constructor lets each character get
    /// its own format instance.
    /// </summary>
    public class CharacterFormat
    {
        public int FontSizeDelta = 0;
        public FontWeight FontWeight = FontWeights.Normal;
        public FontStyle FontStyle = FontStyles.Normal;
        public Color Color = Colors.Black;

        public CharacterFormat()
        {
        }

        public CharacterFormat(CharacterFormat srcFormat)
        {
            this.FontSizeDelta = srcFormat.FontSizeDelta;
            this.FontWeight = srcFormat.FontWeight;
            this.FontStyle = srcFormat.FontStyle;
            this.Color = srcFormat.Color;
        }
    }

    public class MySubTextPanel : Panel
    {
        /// <summary>
        /// Set by MeasureOverride and read by ArrangeOverride, which WPF calls after a measure
        /// pass.
        /// </summary>
        int rowsCount = 0;

        private bool IsMalay(string language)
        {
            return language.Contains("ms");
        }

        /// <summary>
        /// A substring test, so zh-CN and zh-TW both count as Chinese.
        /// </summary>
        public bool IsChinese(string lang)
        {
            return lang.Contains("zh");
        }

        public bool IsTamil(string lang)
        {
            return lang.Contains("ta");
        }

        string language = "en-US";
        FontFamily font = new FontFamily("Comic Sans MS");
        /// <summary>
        /// Color for the next Malay phrase. Because it is a field, it keeps alternating across
        /// calls.
        /// </summary>
        Brush altColor = Brushes.Black;
        /// <summary>
        /// Used by the list overload of AddText and by AddTextMalay. The single-format AddText uses
        /// 22 instead.
        /// </summary>
        double baseFontSize = 22;

        public MySubTextPanel(string lang, FontFamily font)
        {
            this.language = lang;
            this.font = font;
        }

        public MySubTextPanel(string lang, FontFamily font, double baseFontSize) : this(lang, font)
        {
            this.baseFontSize = baseFontSize;
        }

        /// <summary>
        /// Wraps greedily. For example, with width 100 and children 40, 40 and 40, the third child
        /// overflows 80 + 40. Height then gets row one, and rows becomes 2 once the final row is
        /// added. The desired width is always the full constraint width.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size panelDesiredSize = new Size();
            panelDesiredSize.Width = constraint.Width;

            Size currentLineSize = new Size();
            rowsCount = 0;
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(constraint);

                Size childDesiredSize = child.DesiredSize;
                if (currentLineSize.Width + childDesiredSize.Width > constraint.Width)
                {
                    panelDesiredSize.Height += currentLineSize.Height;
                    currentLineSize = childDesiredSize;

                    rowsCount++;
                }
                else
                {
                    currentLineSize.Width += childDesiredSize.Width;
                    currentLineSize.Height = Math.Max(currentLineSize.Height, childDesiredSize.Height);
                }
            }
            panelDesiredSize.Height += currentLineSize.Height;
            rowsCount++;

            return panelDesiredSize;
        }

        /// <summary>
        /// Centers one row: with panel width 300 and row width 200, the row starts at x = 50.
        /// panelSize.Height is the running top of the row.
        /// </summary>
        private void ArrangeRow(List<UIElement> elems, Size panelSize)
        {
            double wholeWidth = 0;
            foreach (UIElement elem in elems)
            {

                wholeWidth += elem.DesiredSize.Width;
            }

            double x = (panelSize.Width - wholeWidth) * 0.5;

            for (int i = 0; i < elems.Count; i++)
            {
                elems[i].Arrange(new Rect(x, panelSize.Height, elems[i].DesiredSize.Width, elems[i].DesiredSize.Height));
                x += elems[i].DesiredSize.Width;
            }
        }

        private bool IsAlphaNumeric(char ch)
        {
            return ('a' <= ch && ch <= 'z' || 'A' <= ch && ch <= 'Z' || ch == '\'' || ch == '-' || ch == '|' || '0' <= ch && ch <= '9');
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            UIElementCollection items = InternalChildren;

            Size currentLineSize = new Size();
            Size panelSize = new Size();
            panelSize.Width = arrangeBounds.Width;
            double totalLength = 0;
            foreach (UIElement elem in InternalChildren)
            {
                totalLength += elem.DesiredSize.Width;
            }

            // Target row length. For example, a total width of 300 over 2 measured rows gives 150.
            double avgRowWidth = totalLength / rowsCount;

            List<UIElement> row = new List<UIElement>();
            string breakByCommaChars = "?,.:;!";
            for (int i = 0; i < items.Count; i++)
            {
                Size childSize = items[i].DesiredSize;

                // adaptive text start - for balanced paragraphs
                // condition to allow or not wrapping to avoid row with only a punctuation mark
                bool canWrapDownWord = true;
                // For Chinese and Tamil, and for children that are not StackPanels, the soft break
                // is always allowed.
                if (!IsChinese(language) && !IsTamil(language) && items[i] is StackPanel)
                {
                    StackPanel st = (StackPanel)items[i];
                    string tag = (string)st.Tag;
                    // A tag starting with ? , . : ; or ! blocks only the soft break. The hard
                    // break on panel width still applies.
                    if (tag != null && tag.Length > 0 && breakByCommaChars.Contains(tag[0]))
                    {
                        canWrapDownWord = false;
                    }

                    if (i > 0 && items[i - 1] is StackPanel)
                    {
                        st = (StackPanel)items[i - 1];
                        string prevTag = (string)st.Tag;
                        if (tag != null && tag.Length > 0 && IsAlphaNumeric(prevTag[0]))
                        {
                            canWrapDownWord = false;
                        }
                    }
                }
                // adaptive text end

                if (currentLineSize.Width > avgRowWidth && canWrapDownWord == true || childSize.Width + currentLineSize.Width > arrangeBounds.Width)
                {
                    ArrangeRow(row, panelSize);
                    panelSize.Height += currentLineSize.Height;
                    row.Clear();
                    row.Add(items[i]);
                    currentLineSize = childSize;
                }
                else
                {
                    row.Add(items[i]);
                    currentLineSize.Width += childSize.Width;
                    currentLineSize.Height = Math.Max(currentLineSize.Height, childSize.Height);
                }
            }
            // Places the last row, because the loop only arranges a row when it starts the next
            // one.
            ArrangeRow(row, panelSize);

            // Returns the full bounds, however much space the rows use.
            return arrangeBounds;
        }

        /// <summary>
        /// Font size is 22 plus the delta, so delta 4 gives 26. Each character gets its own
        /// TextBlock, appended to textBlocks in text order. Empty text adds nothing.
        /// </summary>
        public void AddText(string text, CharacterFormat format, bool isWord, List<TextBlock> textBlocks)
        {
            if (text.Length > 0)
            {
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Horizontal;
                stackPanel.Tag = text;

                foreach (char ch in text)
                {
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = ch.ToString();
                    textBlock.FontSize = 22;
                    textBlock.FontFamily = font;
                    textBlock.FontFamily = font;
                    textBlock.FontSize = 22 + format.FontSizeDelta;
                    textBlock.FontWeight = format.FontWeight;
                    textBlock.FontStyle = format.FontStyle;
                    textBlock.Foreground = new SolidColorBrush(format.Color);

                    stackPanel.Children.Add(textBlock);
                    textBlocks.Add(textBlock);

                    textBlock.LineHeight = stackPanel.Height;
                    textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                }

                Children.Add(stackPanel);
            }
        }

        public void AddText(string text, List<CharacterFormat> formats, bool isWord, List<TextBlock> textBlocks)
        {
            // Throws before anything is added, so a mismatch leaves the panel unchanged.
            if (text.Length != formats.Count)
            {
                throw new Exception("Text format length mismatched!");
            }
            if (text.Length > 0)
            {
                StackPanel stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Horizontal;
                // 1.3 x the largest character size becomes every character's LineHeight under
                // BlockLineHeight, so characters of mixed sizes share one line height.
                double height = baseFontSize;
                foreach (CharacterFormat f in formats)
                    height = Math.Max(height, baseFontSize * (10 + f.FontSizeDelta) / 10.0);
                stackPanel.Height = height * 1.3;

                for (int i = 0; i < text.Length; i++)
                {

                    CharacterFormat format = formats[i];
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = text[i].ToString();
                    textBlock.FontFamily = font;
                    // For example, base 22 and delta 5 gives 33. If 33 is the tallest character,
                    // the StackPanel is 42.9 high.
                    textBlock.FontSize = baseFontSize * (10 + format.FontSizeDelta) / 10.0;
                    textBlock.FontWeight = format.FontWeight;
                    textBlock.FontStyle = format.FontStyle;
                    textBlock.Foreground = new SolidColorBrush(format.Color);

                    stackPanel.Children.Add(textBlock);
                    textBlocks.Add(textBlock);

                    textBlock.LineHeight = stackPanel.Height;
                    textBlock.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                }

                // Tag holds the whole text so ArrangeOverride can check its first character.
                stackPanel.Tag = text;
                Children.Add(stackPanel);
            }
        }

        public void AddTextMalay(string text, bool isWord, List<TextBlock> textBlocks)
        {
            // A pipe separates phrases, and empty pieces are skipped, so a||b adds two blocks.
            string[] phrases = text.Split('|');

            Trace.WriteLine("Spliting Malay text: " + text + " => " + phrases.Length);

            foreach (string phrase in phrases)
            {
                if (phrase != "")
                {
                    TextBlock textBlock = new TextBlock();
                    textBlock.Text = phrase;
                    textBlock.FontSize = baseFontSize;
                    textBlock.Foreground = altColor;

                    // switch the color
                    if (altColor == Brushes.Black)
                    {
                        altColor = Brushes.Blue;
                    }
                    else
                    {
                        altColor = Brushes.Black;
                    }

                    Children.Add(textBlock);
                    textBlocks.Add(textBlock);
                }

            }
        }
    }
}
