/*
 * Lays out a text as rows of small text blocks and lights them one after another in time with a
 * list of word timings. SetSceneContent picks a builder by the language code. The default builder
 * parses bracket tags for bold, italic, color and size, splits the text into words and other runs,
 * and fills textBlocks and charsTiming so that slot n of one belongs to slot n of the other.
 * StartWordsPlayback records a start time and runs a 10 ms timer whose tick lights every block
 * whose time has passed, and EndWordsPlayback lights the rest and stops the timer. Word panels
 * whose Tag is a Dictionary key raise WordClicked when clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using NewsMakerEffects;
using System.Windows.Media.Animation;
using System.Diagnostics;

using WPFEffects.Utils;

using System.Windows.Threading;
using System.Windows.Input;

using System.Windows.Documents;

namespace WPFEffects
{
    /// <summary>
    /// This is the text typing device.
    /// </summary>
    public class MyTextPanel : StackPanel
    {
        /// <summary>
        /// Blocks in lighting order, shared with the sub panels' AddText calls, which append to
        /// this list. Slot n here is timed by charsTiming[n].
        /// </summary>
        private List<TextBlock> textBlocks = new List<TextBlock>();
        /// <summary>
        /// Millisecond offset from readingStartTime for each block, with -1 for a block that has no
        /// time. A -1 slot lights as soon as the block before it does, because -1 is below any
        /// elapsed time. The list can be longer than textBlocks; the tick stops at the shorter of
        /// the two.
        /// </summary>
        private List<int> charsTiming = new List<int>();
        private DateTime readingStartTime;
        /// <summary>
        /// Index of the next block to light. The tick advances it and StartWordsPlayback resets it.
        /// </summary>
        private int currentChar;
        private string language = "en-US";
        /// <summary>
        /// Set only by the DisplayedLanguage setter and null until then. Every builder passes it to
        /// new rows, so the language should be set before content is loaded.
        /// </summary>
        private FontFamily font;
        private int baseFontSize = 22;
        private CharacterFormat defaultStyle = new CharacterFormat();
        private DispatcherTimer wordPlaybackTimer = new DispatcherTimer();

        /// <summary>
        /// Looked up with the word panel's lowercased Tag, so only lowercase keys can match.
        /// </summary>
        public Dictionary<string, string> Dictionary;
        /// <summary>
        /// Raised with the clicked panel as sender and its Tag text, not lowercased.
        /// </summary>
        public EventHandler<WordClickedEventArgs> WordClicked;

        /// <summary>
        /// Codes starting with "zh" get one fixed font family and every other code gets another.
        /// The language also decides which builder SetSceneContent uses.
        /// </summary>
        public string DisplayedLanguage
        {
            set
            {
                this.language = value;
                if (language.StartsWith("zh"))
                {
                    font = new FontFamily("SimSun");
                }
                else
                    font = new FontFamily("Comic Sans MS");
            }
        }

        private bool IsMalay(string language)
        {
            return (language.Contains("ms"));
        }

        /// <summary>
        /// Matches when "zh" appears anywhere in the code, not only as a prefix.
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
        /// Wether to show the phonetic.
        /// </summary>
        public bool ShowPhonetic { get; set; }


        /// <summary>
        /// The initial font size.
        /// </summary>
        public int BaseFontSize
        {
            get { return baseFontSize; }
            set
            {
                baseFontSize = value;
            }
        }

        /// <summary>
        /// The color of the text.
        /// </summary>
        public Color TextColor
        {
            set
            {
                defaultStyle.Color = value;
            }
        }

        /// <summary>
        /// Wether to use a slow-down factor.
        /// </summary>
        public bool Slowdown { get; set; }

        /// <summary>
        /// Word characters are ASCII letters, digits, apostrophe, hyphen and the bar. The default
        /// builder treats the bar as a syllable mark for Malay. Accented or non-Latin letters end a
        /// word.
        /// </summary>
        private bool IsAlphaNumeric(char ch)
        {
            if ('a' <= ch && ch <= 'z')
                return true;
            if ('A' <= ch && ch <= 'Z')
                return true;
            if (ch == '\'' || ch == '-' || ch == '|')
                return true;
            return '0' <= ch && ch <= '9';
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MyTextPanel()
            : base()
        {
            this.Slowdown = false;
            this.ShowPhonetic = false;
            // Ticks poll often, so a block lights within about 10 ms of its time.
            wordPlaybackTimer.Interval = TimeSpan.FromMilliseconds(10);
            wordPlaybackTimer.Tick += new EventHandler(wordPlaybackTimer_Tick);
        }

        /// <summary>
        /// Set the content of this typing device.
        /// </summary>
        /// <param name="content">The text to be typed.</param>
        /// <param name="wordsTiming">The start and end times of the words.</param>
        public void SetSceneContent(string content, List<int> wordsTiming)
        {
            // Load content
            if (IsChinese(this.language))
                SetSceneChineseContent(content, wordsTiming);
            else if (IsTamil(this.language))
                SetSceneTamilContent(content, wordsTiming);
            else
                SetSceneContentDefault(content, wordsTiming);

            AddWordClickHandler();
        }

        /// <summary>
        /// wordsTiming is a flat list of millisecond start and end pairs, one pair per word in
        /// reading order. It must hold an even count, because the split loop reads i + 1.
        /// </summary>
        protected void SetSceneContentDefault(string content, List<int> wordsTiming)
        {
            int i, j;

            Children.Clear();
            textBlocks.Clear();

            List<int> startingTimes = new List<int>();
            List<int> endingTimes = new List<int>();

            for (i = 0; i < wordsTiming.Count; i += 2)
            {
                startingTimes.Add(wordsTiming[i]);
                endingTimes.Add(wordsTiming[i + 1]);
            }

            // One -1 slot per input character, filled later by block index rather than by
            // character position.
            charsTiming = new List<int>();
            for (i = 0; i < content.Length; i++)
                charsTiming.Add(-1);

            int wordCounter = 0;
            MySubTextPanel subPanel = new MySubTextPanel(language, font, baseFontSize);
            this.Children.Add(subPanel);

            // Any bar anywhere in the text switches every Malay word to syllable blocks.
            bool sepSyllable = content.Contains("|");

            // The bottom entry is a copy of defaultStyle and is never popped, because a close tag
            // pops only while more than one entry is left.
            Stack<CharacterFormat> formatStack = new Stack<CharacterFormat>();
            formatStack.Push(new CharacterFormat(defaultStyle));
            CharacterFormat currentFormat = formatStack.Peek();

            i = 0;
            j = 0;
            string textSegment = "";
            string otherSegment = "";
            List<CharacterFormat> fmtLst = new List<CharacterFormat>();
            // Each pass consumes one run starting at i, either a word, a tag, a line break or
            // other characters, and leaves j just past it.
            while (i < content.Length)
            {
                j = i;
                // Each letter keeps the format active when it is read. "wo[b]rd" stays one word
                // with "rd" in bold, because a tag does not flush textSegment.
                if (IsAlphaNumeric(content[i]))
                {
                    while (j < content.Length && this.IsAlphaNumeric(content[j]))
                    {
                        textSegment += content[j];
                        fmtLst.Add(currentFormat);
                        j++;
                    }
                }
                else if (content[i] == '[')
                {
                    // An unterminated tag reads to the end of the content.
                    j = i + 1;
                    string format = "";
                    while (j < content.Length && content[j] != ']')
                    {
                        format += content[j];
                        j++;
                    }

                    if (j < content.Length)
                        j++;


                    // Any close tag pops the newest format, whatever its name. In "[b]x[i]y[/b]z"
                    // the "[/b]" removes the italic and z is still bold.
                    if (format.StartsWith("/"))
                    {
                        if (formatStack.Count > 1)
                            formatStack.Pop();

                        currentFormat = formatStack.Peek();
                    }
                    else
                    {
                        // Starts from a copy of the current format so that nested tags add up.
                        CharacterFormat newFormat = new CharacterFormat(currentFormat);
                        if (format == "b")
                        {
                            newFormat.FontWeight = FontWeights.Bold;
                        }
                        else
                            if (format == "i")
                        {
                            newFormat.FontStyle = FontStyles.Italic;
                        }
                        else
                                if (format.StartsWith("color:"))
                        {
                            // Two names are mapped by hand; all others go to ColorConverter. If
                            // the conversion fails, the error is logged and the inherited color
                            // stays.
                            string colorStr = format.Substring(6);
                            if (colorStr.ToLower() == "brightgreen")
                                colorStr = "LightGreen";
                            if (colorStr.ToLower() == "lilac")
                                colorStr = "#C8A2C8";
                            try
                            {
                                newFormat.Color = (Color)ColorConverter.ConvertFromString(colorStr);
                            }
                            catch (Exception expt)
                            {
                                Trace.WriteLine("Unknown color: " + colorStr);
                            }
                        }
                        else
                                    if (format.StartsWith("size:"))
                        {
                            try
                            {
                                // FontSizeDelta is a signed change that the sub panel applies to
                                // baseFontSize; a bad number is only logged.
                                newFormat.FontSizeDelta = int.Parse(format.Substring(5));
                            }
                            catch (Exception expt)
                            {
                                Trace.WriteLine("Invalid size: " + format.Substring(5));
                            }
                        }

                        // Pushed even for an unknown tag name or a failed value, so each open tag
                        // still pairs with exactly one close tag.
                        formatStack.Push(newFormat);
                        currentFormat = formatStack.Peek();
                    }
                }
                else
                {
                    // Reached on a line break or a non-word, non-tag character, which ends the
                    // word collected so far.
                    if (textSegment != "")
                    {
                        // The tick lights textBlocks[n] at charsTiming[n], so the word's times go
                        // to the slots of the blocks added for it.
                        int firstBlock = textBlocks.Count;
                        if (language.Contains("ms") && sepSyllable)
                        {
                            subPanel.AddTextMalay(textSegment, true, textBlocks);
                        }
                        else
                        {
                            subPanel.AddText(textSegment, fmtLst, true, textBlocks);
                        }

                        // Words beyond the number of timing pairs get blocks, but their slots stay
                        // -1.
                        if (wordCounter < startingTimes.Count)
                        {
                            // Splits the word's span into one step per block added plus one (a
                            // block per letter, or per syllable in Malay), so the last block
                            // lights one step before the word's end time. With start 1000, end
                            // 1600 and a 5-letter word, the step is 600/6 = 100 and the letters
                            // get 1000, 1100, 1200, 1300, 1400. The division is on integers.
                            int charTime = ((endingTimes[wordCounter] - startingTimes[wordCounter]) / (textBlocks.Count - firstBlock + 1));
                            for (int k = 0; firstBlock + k < textBlocks.Count; k++)
                            {
                                charsTiming[firstBlock + k] = startingTimes[wordCounter] + charTime * k;
                            }
                            wordCounter++;
                        }

                        textSegment = "";
                        fmtLst.Clear();
                    }

                    // A line break starts a new row. A row that is still empty first gets a single
                    // space block, so a blank line still takes up a row.
                    if (content[i] == '\n')
                    {
                        if (subPanel.Children.Count == 0)
                        {
                            List<CharacterFormat> lstFmt = new List<CharacterFormat>();
                            lstFmt.Add(currentFormat);
                            subPanel.AddText(" ", lstFmt, false, this.textBlocks);
                        }
                        subPanel = new MySubTextPanel(language, font, baseFontSize);
                        subPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                        this.Children.Add(subPanel);
                        j = i + 1;
                    }
                    else
                    {
                        otherSegment = "";
                        fmtLst.Clear();
                        while (j < content.Length && IsAlphaNumeric(content[j]) == false && (content[j] != '[' && content[j] != '\n'))
                        {
                            otherSegment += content[j];
                            fmtLst.Add(currentFormat);
                            j++;
                        }

                        // Punctuation and spaces also add blocks to textBlocks. Their slots stay
                        // -1, so they light together with the word before them.
                        subPanel.AddText(otherSegment, fmtLst, false, this.textBlocks);
                        fmtLst.Clear();
                    }
                }

                i = j;
            }

            // A word that runs to the end of the content gets blocks but no timing.
            if (textSegment != "")
                subPanel.AddText(textSegment, fmtLst, true, this.textBlocks);

            // Without a full pair, charsTiming is emptied, so StartWordsPlayback finds no time and
            // never starts the timer.
            if (wordsTiming.Count < 2)
                this.charsTiming = new List<int>();
        }

        /// <summary>
        /// Puts the whole text into one wrapping block. Nothing is added to textBlocks, so playback
        /// lights nothing.
        /// </summary>
        protected void SetSceneTamilContent(string content, List<int> wordsTiming)
        {
            this.textBlocks.Clear();
            MySubTextPanel subPanel = new MySubTextPanel(language, font, baseFontSize);
            this.Children.Clear();
            this.Children.Add(subPanel);

            TextBlock tb = new TextBlock
            {
                Text = content,
                FontSize = this.baseFontSize,
                TextWrapping = TextWrapping.Wrap
            };

            subPanel.Children.Add(tb);
        }


        /// <summary>
        /// ExtractChineseWords returns the characters and a phonetic list indexed the same way,
        /// which phonetic[i] relies on. Each character becomes its own block, and its slot is found
        /// by block count, so line breaks take no slot.
        /// </summary>
        protected void SetSceneChineseContent(string content, List<int> wordsTiming)
        {
            this.textBlocks.Clear();
            MySubTextPanel subPanel = new MySubTextPanel(language, font, baseFontSize);
            this.Children.Clear();
            this.Children.Add(subPanel);

            List<string> phonetic;
            string chars = TextUtils.ExtractChineseWords(content, out phonetic);
            this.charsTiming = new List<int>(chars.Length);
            int iTiming = 0;

            this.charsTiming = new List<int>();
            for (int i = 0; i < chars.Length; i++)
                charsTiming.Add(-1);

            for (int i = 0; i < chars.Length; i++)
            {

                if (chars[i] == '\n')
                {
                    subPanel = new MySubTextPanel(language, font, baseFontSize);
                    subPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                    this.Children.Add(subPanel);
                    // A line break has no text block and no timing pair.
                    continue;
                }
                else
                {
                    TextBlock chTb = new TextBlock
                    {
                        Text = "" + chars[i]
                    };

                    chTb.HorizontalAlignment = HorizontalAlignment.Center;

                    chTb.FontFamily = font;
                    chTb.FontSize = baseFontSize;

                    // Stacks the character over its optional phonetic, which has a fixed size of
                    // 16 and does not follow baseFontSize.
                    StackPanel charPanel = new StackPanel() { Orientation = Orientation.Vertical };
                    charPanel.Children.Add(chTb);

                    if (this.ShowPhonetic)
                    {
                        TextBlock phTb = new TextBlock()
                        {
                            FontSize = 16,
                            Text = phonetic[i],
                            Foreground = Brushes.DarkBlue, HorizontalAlignment = HorizontalAlignment.Center,
                        };
                        charPanel.Children.Add(phTb);

                    }
                    charPanel.Margin = new Thickness(3);

                    subPanel.Children.Add(charPanel);
                    this.textBlocks.Add(chTb); 
                }

                if (wordsTiming.Count > 0)
                {
                    // A character takes the start time of the current pair. The index moves to the
                    // next pair unless the next character is punctuation. With pairs
                    // (0,400),(400,800) and the text "你好。", 你 gets 0, 好 gets 400, and 。 shares
                    // 400.
                    this.charsTiming[this.textBlocks.Count - 1] = wordsTiming[iTiming];

                    if (i + 1 < chars.Length)
                    {
                        string punctuations = "。？，！?,.";
                        if (punctuations.IndexOf(chars[i + 1]) < 0)
                            iTiming += 2;
                    }

                    // Past the last pair the index is held at the final entry, which is an end
                    // time, so any extra characters share it.
                    if (iTiming >= wordsTiming.Count)
                        iTiming = wordsTiming.Count - 1;
                }
            }
        }

        /// <summary>
        /// Walks every row, so each child of this panel must be a MySubTextPanel. Only stack panels
        /// with a Tag are considered, and tags that are only spaces or punctuation are not logged
        /// when missing.
        /// </summary>
        public void AddWordClickHandler()
        {
            if (null == this.Dictionary)
                return;

            foreach (MySubTextPanel subpanel in this.Children)
            {
                foreach (var child in subpanel.Children)
                {
                    if (child is StackPanel)
                    {
                        var wordPanel = child as StackPanel;
                        if (wordPanel.Tag != null)
                        {
                            string word = (wordPanel.Tag as string).ToLower();
                            if (this.Dictionary.ContainsKey(word))
                            {
                                wordPanel.Cursor = Cursors.Hand;
                                wordPanel.MouseLeftButtonUp += new MouseButtonEventHandler(wordPanel_MouseLeftButtonUp);
                            }
                            else
                                if (word.Trim(new char[] { ' ', ',', '.', ';', '?', '!' }) != "")
                                Trace.WriteLine("Dictionary not found: " + word);
                        }
                    }
                }
            }
        }

        public void StartWordsPlayback()
        {
            this.currentChar = 0;
            readingStartTime = DateTime.Now;

            // Only strictly positive times count, so a text whose single word starts at 0 never
            // starts the timer.
            var count = this.charsTiming.Where(t => t > 0).Count();
            bool hasTiming = count > 0;

            if (hasTiming)
            {
                Trace.WriteLine("Start WordPlaybackTimer charsTiming " + this.charsTiming.Count);
                wordPlaybackTimer.Start();
            }
        }

        public void EndWordsPlayback()
        {
            // Runs only if playback lit at least one block and stopped before the end. All
            // remaining blocks then share one fading brush.
            if (currentChar > 0 && currentChar < this.charsTiming.Count)
            {
                var transBrush = new SolidColorBrush();
                transBrush.Color = Colors.Blue;

                ColorAnimation animation = new ColorAnimation();
                animation.From = Colors.Yellow;
                animation.To = Colors.Transparent;
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(4000));
                transBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                for (int i = this.currentChar; i < this.charsTiming.Count && i < this.textBlocks.Count; i++)
                {
                    this.textBlocks[i].Background = transBrush;
                }
            }

            wordPlaybackTimer.Stop();
        }

        /// <summary>
        /// Lights all blocks whose time has passed in one tick, so a late tick catches up. With
        /// Slowdown the elapsed time is scaled by 0.7, so a block timed at 700 ms lights after
        /// about 1000 ms.
        /// </summary>
        private void wordPlaybackTimer_Tick(object sender, EventArgs e)
        {
            TimeSpan elapsedTime = DateTime.Now - readingStartTime;

            int timeOffset = 0;
            double rate = 1;

            if (this.Slowdown)
                rate = 0.7;

            while (currentChar < this.charsTiming.Count && currentChar < this.textBlocks.Count &&
                this.charsTiming[currentChar] < (int)((elapsedTime.TotalMilliseconds + timeOffset) * rate))
            {
                // Each block gets its own brush, so its fade runs separately. The Blue color is
                // replaced by the animation's From value when it starts.
                var transBrush = new SolidColorBrush();
                transBrush.Color = Colors.Blue;

                ColorAnimation animation = new ColorAnimation();
                animation.From = Colors.Yellow;
                animation.To = Colors.Transparent;
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(4000));
                transBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                this.textBlocks[currentChar].Background = transBrush;


                currentChar++;

            }
        }

        /// <summary>
        /// Flashes the panel for 2 s and then raises WordClicked. Errors from handlers are caught
        /// and logged.
        /// </summary>
        private void wordPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var panel = (Panel)sender;
            string word = (string)panel.Tag;
            try
            {
                var transBrush = new SolidColorBrush();
                ColorAnimation animation = new ColorAnimation();
                animation.From = Colors.Yellow;
                animation.To = Colors.Transparent;
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(2000));
                transBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);

                panel.Background = transBrush;

                if (this.WordClicked != null)
                {
                    this.WordClicked(panel, new WordClickedEventArgs(word));
                }
            }
            catch (Exception expt)
            {
                Trace.WriteLine(expt.ToString());
            }
        }
    }

}
