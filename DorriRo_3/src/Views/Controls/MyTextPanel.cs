/*
 * Lays out a scene's text as a vertical stack of row panels, one per line, and keeps the blocks to
 * highlight in textBlocks. SetSceneContent picks a builder by language and then makes dictionary
 * words clickable. The default builder parses inline style tags with a style stack, splits words
 * from other text and fills charsTiming from position and time pairs. The Chinese builder makes
 * one cell per character with its pinyin in the Tag. StartWordsPlayback runs a 10 ms timer whose
 * ticks light textBlocks in order as their times pass, and EndWordsPlayback lights whatever is
 * left and stops the timer. Clicking a tagged cell flashes it and raises WordClicked with its
 * pinyin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DorriRo_3.Utils;

namespace DorriRo_3.Views.Controls
{
    public class MyTextPanel : StackPanel
    {
        /// <summary>
        /// Blocks that word playback highlights, addressed by the same index as charsTiming.
        /// </summary>
        private List<TextBlock> textBlocks = new List<TextBlock>();
        /// <summary>
        /// One slot per character of content, -1 but where a timed word starts; StartWordsPlayback
        /// only starts the timer when at least one slot is positive.
        /// </summary>
        private List<int> charsTiming = new List<int>();
        private string language = "en-US";
        /// <summary>
        /// Read only when content is built, so it must be set before SetSceneContent to take
        /// effect.
        /// </summary>
        private int baseFontSize = 22;
        private DateTime readingStartTime;
        private int currentChar;
        private FontFamily font;
        private CharacterFormat defaultStyle = new CharacterFormat();
        /// <summary>
        /// Ticks every 10 ms on the dispatcher of the thread that created the panel.
        /// </summary>
        DispatcherTimer wordPlaybackTimer = new DispatcherTimer();

        /// <summary>
        /// Looked up with lowercased pinyin; when null, no cell becomes clickable.
        /// </summary>
        public Dictionary<string, string> Dictionary;
        public EventHandler<WordClickedEventArgs> WordClicked;

        public string DisplayedLanguage
        {
            set {
                language = value;
                // Chinese codes get SimSun and all others Comic Sans MS; only panels built after
                // this is set use the new font.
                if (language.StartsWith("zh"))
                    font = new FontFamily("SimSun");
                else
                    font = new FontFamily("Comic Sans MS");
            }
        }

        private bool IsMalay(string language)
        {
            return language.Contains("ms");
        }

        public bool IsChinese(string lang)
        {
            // Tests for zh anywhere in the code, while DisplayedLanguage checks only the prefix,
            // so a code with zh later on gets the Chinese layout but the default font.
            return lang.Contains("zh");
        }

        public bool IsTamil(string lang)
        {
            return lang.Contains("ta");
        }

        public bool ShowPhonetic { get; set; }

        

        public int BaseFontSize
        {
            get { return baseFontSize; }
            set { baseFontSize = value; }
        }

        public Color TextColor
        {
            set
            {
                defaultStyle.Color = value;
            }
        }

        public bool Slowdown { get; set; }

        private bool IsAlphaNumeric(char ch)
        {
            // Only ASCII letters and digits plus apostrophe, hyphen and pipe count as word
            // characters, so accented or non-Latin letters end a word.
            return ('a' <= ch && ch <= 'z') || ('A' <= ch && ch <= 'Z') ||
                ch == '\'' || ch == '-' || ch == '|' ||
                ('0' <= ch && ch <= '9');
        }

        public MyTextPanel()
        {
            Slowdown = false;
            ShowPhonetic = false;
            wordPlaybackTimer.Interval = TimeSpan.FromMilliseconds(10);
            wordPlaybackTimer.Tick += wordPlaybackTimer_Tick;
        }

        public void SetSceneContent(string content, List<int> wordsTiming)
        {
            // Chinese is tested before Tamil, so a code matching both takes the Chinese path.
            // Click handlers are attached only after the rows exist.
            if (IsChinese(language))
                SetSceneChineseContent(content, wordsTiming);
            else if (IsTamil(language))
                SetSceneTamilContent(content, wordsTiming);
            else
                SetSceneContentDefault(content, wordsTiming);
            

            AddWordClickHandler();
        }
        

        protected void SetSceneContentDefault(string content, List<int> wordsTiming)
        {
            int i = 0, j = 0;

            this.Children.Clear();
            textBlocks.Clear();

            List<int> wordPos = new List<int>();
            List<int> wordTimings = new List<int>();
            // wordsTiming is a flat list of position and time pairs and must have an even count,
            // or wordsTiming[i + 1] is out of range. For example, [0, 0, 3, 500] gives positions 0
            // and 3 with times 0 and 500.
            for (i = 0; i < wordsTiming.Count; i += 2)
            {
                wordPos.Add(wordsTiming[i]);
                wordTimings.Add(wordsTiming[i + 1]);
            }

            //chars timing
            charsTiming = new List<int>();
            // Every slot starts at -1; only timed words overwrite one.
            for (i = 0; i < content.Length; i++)
                charsTiming.Add(-1);

            MySubTextPanel stp = new MySubTextPanel(language, font, baseFontSize);
            Children.Add(stp);

            Stack<CharacterFormat> styles = new Stack<CharacterFormat>();
            // The bottom of the stack is a copy of defaultStyle, so closing tags can never pop
            // past the base colour and weight.
            styles.Push(new CharacterFormat(defaultStyle));
            CharacterFormat currentStyle = styles.Peek();
            
            i = 0;
            j = 0;

            // Detect Alphanumeric string
            string line = "";
            string nonalphanum = "";
            List<CharacterFormat> alphaNumStyles = new List<CharacterFormat>();
            // Each pass consumes one token starting at i: a word, a tag, a newline or a run of
            // other characters. j ends just past it.
            while (i < content.Length)
            {
                j = i;
                if (IsAlphaNumeric(content[i]))
                {
                    // alphanumeric
                    while (j < content.Length && IsAlphaNumeric(content[j]))
                    {
                        // A word starting at a timed position takes that time in the slot of the
                        // block it becomes, which playback lights by the same index.
                        if (wordPos.Contains(j))
                            charsTiming[textBlocks.Count + line.Length] = wordTimings[wordPos.IndexOf(j)];
                        // Any character of a word, not only its first, can match a timed position.
                        // Each character is appended to line with the style in force.
                        line += content[j];
                        alphaNumStyles.Add(currentStyle);
                        j++;
                    }
                }
                else if (content[i] == '[')
                {
                    // Reads the tag text up to ']'; an unclosed '[' takes the rest of the content
                    // as tag text.
                    j = i + 1;
                    string formatstr = "";
                    while (j < content.Length && content[j] != ']')
                    {
                        formatstr += content[j];
                        j++;
                    }
                    if (j < content.Length) j++;

                    // Any tag starting with / closes the innermost style whatever its name, so
                    // [b]x[/i] still ends the bold.
                    if (formatstr.StartsWith("/"))
                    {
                        if (styles.Count > 1)
                            styles.Pop();
                        currentStyle = styles.Peek();
                    }
                    else
                    {
                        // A new style copies the current one and changes one attribute. An unknown
                        // tag name pushes an unchanged copy, which still needs its own closing
                        // tag.
                        CharacterFormat format = new CharacterFormat(currentStyle);

                        if (formatstr == "b")
                            format.FontWeight = FontWeights.Bold;
                        else if (formatstr == "i")
                            format.FontStyle = FontStyles.Italic;
                        else if (formatstr.StartsWith("color:"))
                        {
                            // Two names are mapped before conversion, and the rest go to
                            // ColorConverter, which accepts WPF colour names and #hex forms. An
                            // unknown name is traced and the copied colour kept.
                            string name = formatstr.Substring(6);
                            if (name.ToLower() == "brightgreen") name = "LightGreen";
                            if (name.ToLower() == "lilac") name = "#C8A2C8";
                            try
                            {
                                format.Color = (Color)ColorConverter.ConvertFromString(name);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("Unknown color: " + name);
                            }
                        }
                        else if (formatstr.StartsWith("size:"))
                        {
                            try
                            {
                                // The delta is the integer after size:, as in [size:4]; a
                                // non-number is traced and the copied value kept.
                                format.FontSizeDelta = int.Parse(formatstr.Substring(5));
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine("Invalid size: " + formatstr.Substring(5));
                            }
                        }

                        styles.Push(format);
                        currentStyle = styles.Peek();
                    }
                }
                else
                {
                    // Add alphanumeric to panel
                    if (line != "")
                    {
                        stp.AddText(line, alphaNumStyles, true, textBlocks);
                        line = "";
                        alphaNumStyles.Clear();
                    }

                    if (content[i] == '\n')
                    {
                        // A newline starts a new row panel stretched to full width; the newline
                        // itself adds no text.
                        stp = new MySubTextPanel(language, font, baseFontSize);
                        stp.HorizontalAlignment = HorizontalAlignment.Stretch;
                        Children.Add(stp);
                        j = i + 1;
                    }
                    else
                    {
                        nonalphanum = "";
                        alphaNumStyles.Clear();
                        // Gathers everything up to the next word character, tag or newline into
                        // one non-word run.
                        while (j < content.Length && !IsAlphaNumeric(content[j]) && content[j] != '[' && content[j] != '\n')
                        {
                            nonalphanum += content[j];
                            alphaNumStyles.Add(currentStyle);
                            j++;
                        }
                        stp.AddText(nonalphanum, alphaNumStyles, false, textBlocks);
                        alphaNumStyles.Clear();
                    }
                }

                i = j;
            }

            // Flushes a word that runs to the end of the content.
            if (line != "")
                stp.AddText(line, alphaNumStyles, true, textBlocks);

            // With no complete pair the timings are dropped, so playback never starts.
            if (wordsTiming.Count < 2)
                charsTiming = new List<int>();
        }

        protected void SetSceneTamilContent(string content, List<int> wordsTiming)
        {
            textBlocks.Clear();
            MySubTextPanel stp = new MySubTextPanel(language, font, baseFontSize);
            this.Children.Clear();
            Children.Add(stp);

            // The whole text becomes one wrapping block at the base size, with no tag parsing and
            // nothing added to textBlocks. Word playback therefore has nothing to highlight.
            TextBlock tb = new TextBlock() { Text = content, FontSize = baseFontSize, TextWrapping = TextWrapping.Wrap };
            stp.Children.Add(tb);
        }

        /// <summary>
        /// Builds one cell per Chinese character, with its phonetic underneath. pinyins is read by
        /// position in the extracted string, newlines included.
        /// </summary>
        protected void SetSceneChineseContent(string content, List<int> wordsTiming)
        {
            textBlocks.Clear();
            MySubTextPanel stp = new MySubTextPanel(language, font, baseFontSize);
            this.Children.Clear();
            Children.Add(stp);

            List<string> pinyins;
            string chinese = TextUtils.ExtractChineseWords(content, out pinyins);
            for (int i = 0; i < chinese.Length; i++)
            {
                if (chinese[i] == '\n')
                {
                    // Newlines open a new row and add no cell, so textBlocks indices fall one
                    // behind chinese indices for each earlier newline.
                    stp = new MySubTextPanel(language, font, baseFontSize);
                    stp.HorizontalAlignment = HorizontalAlignment.Stretch;
                    Children.Add(stp);
                    continue;
                }
                var tb = new TextBlock() { Text = chinese[i].ToString() };
                tb.HorizontalAlignment = HorizontalAlignment.Center;
                tb.FontFamily = font;
                tb.FontSize = baseFontSize;

                
                // Each cell stacks the character above its optional phonetic. The cell, not the
                // character block, carries the Tag and receives clicks.
                StackPanel sp = new StackPanel() {Orientation = Orientation.Vertical };
                sp.Children.Add(tb);
                // Characters past the end of pinyins get no Tag, so AddWordClickHandler never
                // makes them clickable.
                if (i < pinyins.Count)
                {
                    if (ShowPhonetic)
                    {
                        TextBlock phonetic = new TextBlock()
                        {
                            FontSize = 16,
                            Text = pinyins[i], 
                            Foreground = Brushes.DarkBlue,
                            HorizontalAlignment = HorizontalAlignment.Center };
                        sp.Children.Add(phonetic);
                    }
                    // The Tag is set even when phonetics are hidden, so clicks work either way.
                    sp.Tag = pinyins[i];
                }
                sp.Margin = new Thickness(3);
                
                stp.Children.Add(sp);

                // Only the character block is registered for playback highlighting.
                textBlocks.Add(tb);
            }
        }

        public void AddWordClickHandler()
        {
            if (Dictionary == null)
                return;

            // foreach casts every child to MySubTextPanel, which holds for all three content
            // builders.
            foreach (MySubTextPanel stp in Children)
            {
                foreach (var child in stp.Children)
                {
                    if (child is StackPanel)
                    {
                        StackPanel panel = child as StackPanel;
                        if (panel.Tag != null)
                        { 
                            // Only the Tag side is lowercased, so Dictionary keys must be
                            // lowercase to match. Entries made only of spaces and , . ; ? ! are
                            // not reported as missing.
                            string pinyin = (panel.Tag as string).ToLower();
                            if (Dictionary.ContainsKey(pinyin))
                            {
                                panel.Cursor = Cursors.Hand;
                                // Calling this again on the same rows attaches a second handler to
                                // each matched cell.
                                panel.MouseLeftButtonUp += cell_MouseLeftButtonUp;
                            }
                            else if (pinyin.Trim(' ', ',', '.', ';', '?', '!') != "")
                                Trace.WriteLine("Dictionary not found: " + pinyin);
                        }
                    }
                }
            }
            
        }

        public void StartWordsPlayback()
        {
            // Resets the cursor and the clock, so calling it while the timer runs restarts
            // highlighting from the first block.
            currentChar = 0;
            readingStartTime = DateTime.Now;
            if (charsTiming.Where(t => t > 0).Count() > 0)
            {
                Trace.WriteLine("Start WordPlaybackTimer charsTiming " + charsTiming.Count);
                wordPlaybackTimer.Start();
            }
        }

        public void EndWordsPlayback()
        {
            // Only playback that started but did not finish gets the remaining blocks lit at once.
            // They share one brush, so they fade together over 4 seconds.
            if (currentChar > 0 && currentChar < charsTiming.Count)
            {
                SolidColorBrush highlight = new SolidColorBrush();
                highlight.Color = Colors.Blue;
                ColorAnimation myColorAnimation = new ColorAnimation();
                myColorAnimation.From = Colors.Yellow;
                myColorAnimation.To = Colors.Transparent;
                myColorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(4000));
                highlight.BeginAnimation(SolidColorBrush.ColorProperty, myColorAnimation);
                for (int i = currentChar; i < charsTiming.Count && i < textBlocks.Count; i++)
                {
                    textBlocks[i].Background = highlight;
                }
            }
            // The timer is stopped in every case.
            wordPlaybackTimer.Stop();
        }

        void wordPlaybackTimer_Tick(object sender, EventArgs e)
        {
            var elapsedTime = DateTime.Now - readingStartTime;
            int ms = 0;
            // Slowdown scales elapsed time by 0.7, so a word timed at 700 ms lights at about 1000
            // ms real time.
            double speedRatio = 1.0;
            if (Slowdown)
                speedRatio = 0.7;
            // Slots of -1 always pass the test, so untimed blocks light as soon as the cursor
            // reaches them. The loop stops at the first timed block still in the future, and a
            // late tick catches up several blocks at once.
            while (currentChar < charsTiming.Count && currentChar < textBlocks.Count && charsTiming[currentChar] < (int) ((elapsedTime.TotalMilliseconds + ms) * speedRatio))
            {
                // Each block gets its own brush, so each fades from yellow to transparent over 4
                // seconds on its own schedule.
                SolidColorBrush highlight = new SolidColorBrush();
                highlight.Color = Colors.Blue;
                ColorAnimation myColorAnimation = new ColorAnimation();
                myColorAnimation.From = Colors.Yellow;
                myColorAnimation.To = Colors.Transparent;
                myColorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(4000));
                highlight.BeginAnimation(SolidColorBrush.ColorProperty, myColorAnimation);
                textBlocks[currentChar].Background = highlight;
                currentChar++;
            }
        }

        private void cell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Panel panel = (Panel)sender;
            // The sender is the cell panel carrying the pinyin Tag, which is passed on in its
            // original case.
            var pinyin = (string)panel.Tag;
            try
            {
                SolidColorBrush highlight = new SolidColorBrush();
                ColorAnimation myColorAnimation = new ColorAnimation();
                myColorAnimation.From = Colors.Yellow;
                myColorAnimation.To = Colors.Transparent;
                myColorAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(2000));
                highlight.BeginAnimation(SolidColorBrush.ColorProperty, myColorAnimation);
                // The cell flashes for 2 seconds and the event is raised with the cell as sender;
                // an exception from a handler is traced and swallowed.
                panel.Background = highlight;
                if (WordClicked != null)
                    WordClicked(panel, new WordClickedEventArgs(pinyin));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
    }

}
