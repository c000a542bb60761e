/*
 * Builds the contents of a WPF stack panel from a scene string, choosing a layout by the stored
 * language code. Setting DisplayedLanguage stores the code and picks a font. SetSceneContent then
 * sends codes containing "zh" to a per-character layout with optional pinyin, and codes containing
 * "ta" to one wrapping text block. All other codes go to a parser that handles words, bracketed
 * format tags and line breaks. Each layout clears the panel and the textBlocks list, then starts a
 * new MySubTextPanel row at each newline, so the language must be set before the content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using NewsMakerEffects.Utils;
using System.Diagnostics;

namespace NewsMakerEffects
{
    public class MyTextPanel : StackPanel
    {
        private DateTime readingStartTime;
        /// <summary>
        /// Holds the character-carrying text blocks of the current scene; the default layout passes
        /// it to AddText and the Chinese layout adds one block per character.
        /// </summary>
        private List<TextBlock> textBlocks = new List<TextBlock>();
        /// <summary>
        /// Rebuilt by the Chinese layout with one -1 entry per extracted character.
        /// </summary>
        private List<int> charsTiming = new List<int>();
        private int currentChar;

        /// <summary>
        /// Starts as "en", so the default layout is used until DisplayedLanguage is set.
        /// </summary>
        private string language = "en";

        private FontFamily font = new FontFamily("Comic Sans MS");

        /// <summary>
        /// Bottom entry of the format stack in the default layout; DefaultFormat exposes it so
        /// callers can set the base style.
        /// </summary>
        private CharacterFormat defaultFormat = new CharacterFormat();

        public Dictionary<string, string> Dictionary;

        public string DisplayedLanguage
        {
            // Only new rows pick up the font; content already shown is not rebuilt.
            set
            {
                language = value;
                if (language.StartsWith("zh"))
                {
                    font = new FontFamily("SimSun");
                }
                else
                {
                    font = new FontFamily("Comic Sans MS");
                }
            }
        }

        public CharacterFormat DefaultFormat
        {
            get
            {
                return defaultFormat;
            }
        }


        private bool IsMalay(string language)
        {
            return language.Contains("ms");
        }

        /// <summary>
        /// Substring test, so a code matches wherever "zh" appears in it, not only at the start.
        /// </summary>
        public bool IsChinese(string lang)
        {
            return lang.Contains("zh");
        }

        public bool IsTamil(string lang)
        {
            return lang.Contains("ta");
        }


        public bool ShowPhonetic
        {
            get;
            set;
        }

        /// <summary>
        /// Only ASCII letters and digits, plus hyphen, apostrophe and pipe, count as word
        /// characters, so "don't" stays one word while accented letters act as separators.
        /// </summary>
        private bool IsAlphaNumeric(char ch)
        {
            if (('a' <= ch && ch <= 'z') ||
                ('A' <= ch && ch <= 'Z') ||
                ('0' <= ch && ch <= '9') ||
                ch == '-' || ch == '\'' || ch == '|')
            {
                return true;
            }
            return false;
        }

        public MyTextPanel()
        {
            ShowPhonetic = false;
        }

        /// <summary>
        /// Set the contents of the panel
        /// </summary>
        /// <param name="content">string to display</param>
        public void SetSceneContent(string content)
        {
            if (IsChinese(language))
            {
                SetSceneChineseContent(content);
                return;
            }

            if (IsTamil(language))
            {
                SetSceneTamilContent(content);
                return;
            }

            SetSceneContentDefault(content);
        }

        /// <summary>
        /// Each branch sets current past what it consumed and the loop jumps i to it; every branch
        /// consumes at least one character, so the scan always moves forward.
        /// </summary>
        protected void SetSceneContentDefault(string content)
        {
            int i, current;

            Children.Clear();
            textBlocks.Clear();
            MySubTextPanel nextSubTextPanel = new MySubTextPanel(language, font);
            Children.Add(nextSubTextPanel);

            // Tags push a copy of the current format and closers pop it, so nested tags combine
            // and the default is restored after the last closer.
            Stack<CharacterFormat> format = new Stack<CharacterFormat>();
            format.Push(defaultFormat);
            CharacterFormat currFormat = format.Peek();

            string word = "";

            for (i = 0; i < content.Length; i = current)
            {
                current = i;
                if (IsAlphaNumeric(content[i]))
                {
                    // Word characters build up without being flushed before a tag, so the format
                    // in effect at the flush styles the whole word: "he[b]llo " yields "hello" in
                    // bold.
                    for (; current < content.Length &&
                           IsAlphaNumeric(content[current]);
                            current++)
                    {
                        word += content[current];
                    }
                }
                else if (content[i] == '[')
                {
                    current = i + 1;
                    string tag = "";
                    for (; current < content.Length &&
                            content[current] != ']';
                            current++)
                    {
                        tag += content[current];
                    }
                    // An unclosed tag takes the rest of the string as its text.
                    if (current < content.Length)
                    {
                        current++;
                    }
                    // Any closer pops the top format whatever its name; the count check keeps the
                    // default on the stack, so extra closers do nothing.
                    if (tag.StartsWith("/"))
                    {
                        if (format.Count > 1)
                        {
                            format.Pop();
                        }
                        currFormat = format.Peek();
                    }
                    else
                    {
                        // Unknown tags still push an unchanged copy, which keeps later closers
                        // balanced.
                        CharacterFormat newFormat = new CharacterFormat(currFormat);
                        if (tag == "b")
                        {
                            newFormat.FontWeight = FontWeights.Bold;
                        }
                        else if (tag == "i")
                        {
                            newFormat.FontStyle = FontStyles.Italic;
                        }
                        else if (tag.StartsWith("color:"))
                        {
                            string color = tag.Substring(6);
                            // These two names are matched case-insensitively and mapped to values
                            // the converter accepts.
                            if (color.ToLower() == "brightgreen")
                            {
                                color = "LightGreen";
                            }
                            if (color.ToLower() == "lilac")
                            {
                                color = "#C8A2C8";
                            }
                            try
                            {
                                // An unrecognised color is logged, and the copy is still pushed
                                // without a color change.
                                newFormat.Color = (Color)ColorConverter.ConvertFromString(color);
                            }
                            catch (Exception)
                            {
                                Trace.WriteLine("Unknown color: " + color);
                            }
                        }
                        else if (tag.StartsWith("size:"))
                        {
                            try
                            {
                                // The number after "size:" becomes FontSizeDelta, so "[size:-2]"
                                // gives -2; text that does not parse is logged and the size stays
                                // as it was.
                                newFormat.FontSizeDelta = int.Parse(tag.Substring(5));
                            }
                            catch (Exception)
                            {
                                Trace.WriteLine("Invalid size: " + tag.Substring(5));
                            }
                        }
                        format.Push(newFormat);
                        currFormat = format.Peek();
                    }
                }
                else
                {
                    // Finished adding the word
                    if (word != "")
                    {
                        nextSubTextPanel.AddText(word, currFormat, true, textBlocks);
                        word = "";
                    }
                    // Start a new subpanel
                    if (content[i] == '\n')
                    {
                        nextSubTextPanel = new MySubTextPanel(language, font);
                        nextSubTextPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        Children.Add(nextSubTextPanel);
                        current = i + 1;
                    }
                    else
                    {
                        // Add characters until a character that can appear in a word is encountered
                        string remainder = "";
                        // Collects a run of spaces and punctuation up to the next word character,
                        // tag or newline, and adds it with the word flag set to false.
                        for (; current < content.Length &&
                                !IsAlphaNumeric(content[current]) && content[current] != '[' &&
                                content[current] != '\n';
                                current++)
                        {
                            remainder += content[current];
                        }
                        nextSubTextPanel.AddText(remainder, currFormat, false, textBlocks);
                    }
                }
            }

            // Flushes a word that runs to the end of the string.
            if (word != "")
            {
                nextSubTextPanel.AddText(word, currFormat, true, textBlocks);
            }
        }


        /// <summary>
        /// Shows the whole string in one wrapping block at size 22, with no tag parsing and no font
        /// set, and leaves textBlocks empty.
        /// </summary>
        protected void SetSceneTamilContent(string content)
        {
            textBlocks.Clear();
            MySubTextPanel nextSubTextPanel = new MySubTextPanel(language, font);
            Children.Clear();
            Children.Add(nextSubTextPanel);

            TextBlock tb = new TextBlock();
            tb.Text = content;
            tb.FontSize = 22;
            tb.TextWrapping = TextWrapping.Wrap;
            nextSubTextPanel.Children.Add(tb);
        }


        protected void SetSceneChineseContent(string content)
        {
            textBlocks.Clear();
            MySubTextPanel nextSubTextPanel = new MySubTextPanel(language, font);
            Children.Clear();
            Children.Add(nextSubTextPanel);

            List<string> pinyin;
            // The helper returns the character string and fills the pinyin list; pinyin is read at
            // the same index i, so with ShowPhonetic on it needs an entry for every character.
            string simplified = TextUtils.ExtractChineseWords(content, out pinyin);
            charsTiming = new List<int>(simplified.Length);

            charsTiming = new List<int>();
            // Newline positions also get a -1 entry, so charsTiming lines up with the extracted
            // string rather than with textBlocks.
            for (int i = 0; i < simplified.Length; i++)
            {
                charsTiming.Add(-1);
            }
            
            for (int i = 0; i < simplified.Length; i++)
            {
                // A newline adds no block, so textBlocks indices fall behind string indices after
                // it: "你\n好" gives three string positions but two blocks.
                if (simplified[i] == '\n')
                {
                    nextSubTextPanel = new MySubTextPanel(language, font);
                    nextSubTextPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    Children.Add(nextSubTextPanel);
                }
                else
                {
                    TextBlock tb = new TextBlock();
                    tb.Text = "" + simplified[i];
                    tb.HorizontalAlignment = HorizontalAlignment.Center;
                    tb.FontFamily = font;
                    tb.FontSize = 22;

                    // Stacks each character above its optional pinyin in a small vertical panel
                    // with a margin of 3.
                    StackPanel sp = new StackPanel();
                    sp.Orientation = Orientation.Vertical;
                    sp.Children.Add(tb);

                    if (ShowPhonetic)
                    {
                        TextBlock phTb = new TextBlock();
                        phTb.FontSize = 16;
                        phTb.Text = pinyin[i];
                        phTb.Foreground = Brushes.DarkBlue;
                        phTb.HorizontalAlignment = HorizontalAlignment.Center;
                        sp.Children.Add(phTb);
                    }

                    sp.Margin = new Thickness(3);

                    nextSubTextPanel.Children.Add(sp);
                    // Only the character block is recorded, never the pinyin block.
                    textBlocks.Add(tb);
                }
            }
        }
    }
}
