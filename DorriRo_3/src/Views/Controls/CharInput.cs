using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorriRo_3.Views.Controls
{
    /// <summary>
    /// One letter box of the spelling quiz: the pupil types one character, CheckError compares it
    /// with the expected one.
    /// </summary>
    public class CharInput : UserControl
    {
        private string ch;
        private TextBox textBox = new TextBox();

        public event EventHandler TextChanged;

        public CharInput(string ch, bool isChinese)
        {
            this.ch = ch;
            // A Chinese character comes through the IME as one character; a letter is one key.
            textBox.MaxLength = 1;
            textBox.FontFamily = new FontFamily(isChinese ? "SimSun" : "Comic Sans MS");
            textBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            textBox.VerticalContentAlignment = VerticalAlignment.Center;
            textBox.TextChanged += (s, e) =>
            {
                textBox.Background = Brushes.White;
                if (TextChanged != null)
                    TextChanged(this, EventArgs.Empty);
            };
            Content = textBox;
        }

        public double TextFontSize
        {
            get { return textBox.FontSize; }
            set { textBox.FontSize = value; }
        }

        public string Text
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public void SetTextFocus()
        {
            textBox.Focus();
        }

        public bool HasTextFocus()
        {
            return textBox.IsFocused;
        }

        /// <summary>
        /// True when the typed character is not the expected one (case is ignored); a wrong box
        /// turns red until it is typed into again.
        /// </summary>
        public bool CheckError()
        {
            bool error = !string.Equals(textBox.Text, ch, StringComparison.OrdinalIgnoreCase);
            textBox.Background = error ? Brushes.Red : Brushes.White;
            return error;
        }
    }
}
