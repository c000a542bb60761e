/*
 * Static text helpers: parsing Chinese text annotated with parenthesised pinyin, counting words in
 * Chinese or space-separated text, and splitting paths by string search, accepting both slash
 * styles.
 */
using System;
using System.Collections.Generic;

namespace DorriRo_3.Utils
{
    public class TextUtils
    {
        /// <summary>
        /// Splits text such as 你(ni)好(hao) into the characters 你好 and the pinyin list [ni, hao]. A
        /// character not followed by '(' gets an empty entry, so 你好(hao) yields ["", hao] and entry
        /// i still matches character i. Spaces and newlines outside parentheses count as characters
        /// and get entries too.
        /// </summary>
        public static String ExtractChineseWords(string content, out List<string> pinyins)
        {
            pinyins = new List<String>();
            String chinese = "";
            int i = 0;
            bool pinyin = false;
            String hanPinyin = "";
            while (i < content.Length)
            {
                if (content[i] == '(')
                {
                    pinyin = true;
                    hanPinyin = "";
                }
                else if (content[i] == ')')
                {
                    pinyin = false;
                    pinyins.Add(hanPinyin);
                    hanPinyin = "";
                }
                else if (pinyin)
                {
                    hanPinyin += content[i];
                }
                else
                {
                    chinese += content[i];
                    // Looks one character ahead; for a character followed by '(' the pinyin entry
                    // is added later, when its ')' is reached.
                    if (i + 1 >= content.Length || content[i + 1] != '(')
                    {
                        // Some words may have “” but no pinyin. Add a empty item so that the pinyin is indexed correctly.
                        pinyins.Add("");
                    }
                }
                i++;
            }

            return chinese;
        }

        /// <summary>
        /// For Chinese, every extracted character except newlines counts as one word, spaces
        /// included. Otherwise the text is split on spaces and common punctuation and the non-empty
        /// pieces are counted, so "Hi, you." gives 2; tabs and newlines are not separators.
        /// </summary>
        public static int CountWords(String content, bool isChinese)
        {
            if (isChinese)
            {
                List<String> pinyins;
                String chinese = ExtractChineseWords(content, out pinyins);
                chinese = chinese.Replace("\n", "");
                return chinese.Length;
            }
            else
            {
                String[] words = content.Split(new char[] { ' ', ':', ';', ',', '.', '?', '!', '"', '(', ')' });
                int count = 0;
                foreach (String word in words)
                {
                    if (word != "")
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Returns the prefix up to and including whichever of '/' or '\' comes last, so a/b\c.txt
        /// gives a/b\. Without any separator the whole input is returned.
        /// </summary>
        public static String GetDirName(string filePath)
        {
            int last = filePath.LastIndexOf('/');
            int lastBackslash = filePath.LastIndexOf('\\');
            if (lastBackslash > last)
            {
                last = lastBackslash;
            }
            if (last >= 0)
            {
                return filePath.Substring(0, last + 1);
            }
            else
            {
                return filePath;
            }
        }

        /// <summary>
        /// Cuts at the last '.' anywhere in the string; with no dot, or a dot only at index 0, the
        /// string is returned unchanged, so ".config" stays whole.
        /// </summary>
        public static String StripExtension(string uri)
        {
            int last = uri.LastIndexOf('.');
            if (last > 0)
            {
                return uri.Substring(0, last);
            }
            else
            {
                return uri;
            }
        }
    }
}
