/*
 * Holds a word decoded from lightly marked-up text, with a per-character style list and optional
 * pinyin, and turns it into WPF text elements. Parse reads square-bracket tags for bold, italic
 * and color, which nest through a style stack. ParseChinese instead strips parenthesised pinyin
 * and gives every character the default style. One parser must run before Render or RenderChinese,
 * because both index characterStyles by character position and rely on one entry per character of
 * word.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace DorriRo_SDK.Models
{
    public class FormattedWord
    {
        string word = "";

        string soundFile = "";

        BitmapSource image;

        /// <summary>
        /// Kept parallel to word, so entry i styles character i. Both parsers clear it and append
        /// exactly one entry for each character they add.
        /// </summary>
        List<CharacterStyle> characterStyles = new List<CharacterStyle>();

        /// <summary>
        /// Filled only by ParseChinese, with one entry per closing parenthesis, in order. Parse
        /// clears it.
        /// </summary>
        List<string> pinyins = new List<string>();

        public string Word { get { return word; } }

        public BitmapSource Image
        {
            get {
                return this.image;
            }
            set
            {
                this.image = value;
            }
        }

        public string SoundFile
        {
            get
            {
                return soundFile;
            }
            set
            {
                soundFile = value;
            }
        }

        public List<string> Pinyins
        {
            get
            {
                return pinyins;
            }
        }

        /// <summary>
        /// Characters outside parentheses go into word with the default style, and text between '('
        /// and ')' becomes one pinyin entry. For example, "你(ni)好(hao)" gives word "你好" and pinyins
        /// [ni, hao]. Pinyin pairs with characters only by position, so a character without a group
        /// shifts every later pairing. Text after an unclosed '(' is dropped.
        /// </summary>
        public void ParseChinese(string content)
        {
            this.word = "";
            characterStyles.Clear();
            pinyins.Clear();
            Stack<CharacterStyle> stack = new Stack<CharacterStyle>();
            stack.Push(new CharacterStyle() { IsDefaultColor = true });
            var currentStyle = stack.Peek();
            bool inPinyin = false;
            string pinyin = "";
            for (int i = 0; i < content.Length; i++)
            {
                if (content[i] == '(')
                {
                    inPinyin = true;
                    pinyin = "";
                    continue;
                }
                else if (content[i] == ')')
                {
                    // A ')' with no '(' before it still adds the current pinyin buffer, which may
                    // be empty or left over from the previous group.
                    inPinyin = false;
                    pinyins.Add(pinyin);
                    continue;
                }
                else if (inPinyin)
                {
                    pinyin += content[i];
                    continue;
                }
                else
                {
                    this.word += content[i];
                    characterStyles.Add(currentStyle);
                    continue;
                }
            }
        }

        /// <summary>
        /// Copies plain runs into word with the style on top of the stack and treats each [..] as a
        /// tag. For example, "a[b]c[/b]d" yields word "acd", with c bold and a and d in the default
        /// style.
        /// </summary>
        public void Parse(string content)
        {
            int index = 0;
            this.word = "";
            characterStyles.Clear();
            pinyins.Clear();
            Stack<CharacterStyle> stack = new Stack<CharacterStyle>();
            stack.Push(new CharacterStyle() { IsDefaultColor = true });
            var currentStyle = stack.Peek();
            while (index < content.Length)
            {
                var newIndex = index;

                // If we aren't at a tag, just skip forward.
                if (content[index] != '[')
                {
                    while (newIndex < content.Length && content[newIndex] != '[')
                    {
                        this.word += content[newIndex];
                        characterStyles.Add(currentStyle);
                        newIndex++;
                    }

                    index = newIndex;
                    continue;
                }

                newIndex = index + 1;

                // Pull out the entire tag.
                var tag = "";
                // An unclosed '[' takes the rest of the text as the tag name, so none of it
                // reaches word.
                while (newIndex < content.Length && content[newIndex] != ']')
                {
                    tag += content[newIndex];
                    newIndex++;
                }

                // Advance past tag end character.
                if (newIndex < content.Length)
                {
                    newIndex++;
                }

                if (tag.StartsWith("/"))
                {
                    // Ending tags are often omitted.
                    // This prevents a crash (stack underflow), but might not be the best strategy.
                    if (stack.Count > 1)
                    {
                        stack.Pop();
                    }
                    currentStyle = stack.Peek();
                }
                else
                {
                    // Every opening tag pushes a style built from the current one, even an
                    // unrecognised tag. Closing tags therefore pop in stack order whatever name
                    // they carry.
                    var newStyle = new CharacterStyle(currentStyle);
                    if (tag == "b")
                    {
                        newStyle.FontWeight = FontWeights.Bold;
                    }
                    else if (tag == "i")
                    {
                        newStyle.FontStyle = FontStyles.Italic;
                    }
                    else if (tag.StartsWith("color:"))
                    {
                        // Text after "color:" goes to WPF's ColorConverter, which accepts known
                        // color names and # hex forms. Two names it does not know are first mapped
                        // to values it accepts.
                        var colorName = tag.Substring(6);
                        if (colorName.ToLower() == "brightgreen")
                        {
                            colorName = "LightGreen";
                        }
                        if (colorName.ToLower() == "lilac")
                        {
                            colorName = "#C8A2C8";
                        }
                        // An unknown color is only logged, and the style is still pushed without a
                        // new color.
                        try
                        {
                            newStyle.Color = (Color)ColorConverter.ConvertFromString(colorName);
                        }
                        catch (Exception)
                        {
                            System.Diagnostics.Trace.WriteLine("Unknown color: " + colorName);
                        }
                    }
                    stack.Push(newStyle);
                    currentStyle = stack.Peek();
                }

                index = newIndex;
            }
        }

        /// <summary>
        /// Builds one TextBlock per character, sized defaultSize plus the style's delta. Characters
        /// flagged as default color use defaultColor, and the rest use their own color. Each call
        /// creates new elements and brushes.
        /// </summary>
        public List<TextBlock> Render(int defaultSize, Color defaultColor)
        {
            var elements = new List<TextBlock>();
            var chars = word;
            for (int i = 0; i < chars.Length; i++)
            {
                var style = characterStyles[i];
                var textBlock = new TextBlock();
                textBlock.Text = chars[i].ToString();
                textBlock.FontFamily = new FontFamily("Comic Sans MS");
                textBlock.FontSize = defaultSize + style.FontSizeDelta;
                textBlock.FontWeight = style.FontWeight;
                textBlock.FontStyle = style.FontStyle;
                if (style.IsDefaultColor)
                {
                    textBlock.Foreground = new SolidColorBrush(defaultColor);
                }
                else
                {
                    textBlock.Foreground = new SolidColorBrush(style.Color);
                }
                elements.Add(textBlock);
            }

            return elements;
        }

        /// <summary>
        /// Works like Render, but wraps each character in a StackPanel and adds pinyins[i] below it
        /// when one exists. The pinyin is drawn at 35% of defaultSize (40 gives 14) and always in
        /// defaultColor.
        /// </summary>
        public List<StackPanel> RenderChinese(int defaultSize, Color defaultColor, bool showPinyin = true)
        {
            var elements = new List<StackPanel>();
            var chars = word;
            var chineseFont = new FontFamily("SimSun");
            var englishFont = new FontFamily("Century Gothic");
            for (int i = 0; i < chars.Length; i++)
            {
                var panel = new StackPanel();
                var style = characterStyles[i];
                var textBlock = new TextBlock();
                textBlock.Text = chars[i].ToString();
                textBlock.FontFamily = chineseFont;
                textBlock.FontSize = defaultSize + style.FontSizeDelta;
                textBlock.FontWeight = style.FontWeight;
                textBlock.FontStyle = style.FontStyle;
                if (style.IsDefaultColor)
                {
                    textBlock.Foreground = new SolidColorBrush(defaultColor);
                }
                else
                {
                    textBlock.Foreground = new SolidColorBrush(style.Color);
                }
                panel.Children.Add(textBlock);
                if (pinyins.Count > i)
                {
                    var pyBlock = new TextBlock();
                    pyBlock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    pyBlock.Text = pinyins[i];
                    pyBlock.FontFamily = englishFont;
                    pyBlock.FontSize = defaultSize * 0.35;
                    pyBlock.Foreground = new SolidColorBrush(defaultColor);
                    panel.Children.Add(pyBlock);
                }
                elements.Add(panel);
            }
            return elements;
        }
    }
}
