/*
 * String helpers for annotated Chinese text, word counting and path trimming.
 */
using System;
using System.Collections.Generic;

namespace WPFEffects.Utils
{
    public class TextUtils
    {
        /// <summary>
        /// Text inside "(...)" is treated as pinyin for the character just before it and removed
        /// from the result. The pinyin list keeps one entry per output character, with "" for
        /// characters that have no annotation. For example, "ab(x)c" gives "abc" with ["", "x",
        /// ""]. An unclosed "(" drops its text, and newlines are kept as characters with ""
        /// entries.
        /// </summary>
        public static string ExtractChineseWords(string content, out List<string> pinyins)
        {
            pinyins = new List<string>();
            string result = "";

            int i = 0;
            bool inPinyin = false;
            string currentPinyin = "";
            while (i < content.Length)
            {
                if (content[i] == '(')
                {
                    inPinyin = true;
                    currentPinyin = "";
                }
                else if (content[i] == ')')
                {
                    inPinyin = false;
                    pinyins.Add(currentPinyin);
                    currentPinyin = "";
                }
                else if (inPinyin)
                {
                    currentPinyin += content[i];
                }
                else
                {
                    result += content[i];
                    if (i + 1 >= content.Length ||
                        content[i + 1] != '(')
                    {
                        pinyins.Add("");
                    }
                }
                ++i;
            }

            return result;
        }

        /// <summary>
        /// For Chinese, counts characters with pinyin and newlines removed. For other text, counts
        /// non-empty tokens between spaces, line breaks, tabs and punctuation.
        /// </summary>
        public static int CountWords(string content, bool isChinese)
        {
            if (isChinese)
            {
                List<string> pinyins;
                string cleanContent = ExtractChineseWords(content, out pinyins);
                cleanContent = cleanContent.Replace("\n", "");                
                return cleanContent.Length;
            }
            else
            {
                int count = 0;
                // Adjacent separators yield empty tokens, which the check below skips. "Hi,
                // there." therefore counts as 2.
                foreach (var token in content.Split(new char[] { ' ', '\n', '\r', '\t', ':', ';', ',', '.', '?', '!', '\"', '(', ')' }))
                {
                    if (token != "")
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// The result keeps the trailing separator, so "a/b\c.txt" gives "a/b\". When there is no
        /// separator, the whole input is returned unchanged.
        /// </summary>
        public static string GetDirName(string filePath)
        {
            int lastSlash = filePath.LastIndexOf('/');
            int lastBackSlash = filePath.LastIndexOf('\\');
            if (lastBackSlash > lastSlash) lastSlash = lastBackSlash;
            if (lastSlash >= 0)
            {
                return filePath.Substring(0, lastSlash + 1);
            }
            else
            {
                return filePath;
            }
        }

        /// <summary>
        /// Cuts at the last dot anywhere in the string, so "a.b.c" gives "a.b". A dot at index 0,
        /// as in ".cfg", is kept.
        /// </summary>
        public static string StripExtension(string uri)
        {
            int lastDot;
            lastDot = uri.LastIndexOf('.');
            if (lastDot > 0)
            {
                return uri.Substring(0, lastDot);
            }
            else
            {
                return uri;
            }
        }
    }
}
