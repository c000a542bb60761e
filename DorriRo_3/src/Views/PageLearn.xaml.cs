/*
 * Page that lists the selected story's words and, for the chosen word, renders it large and plays
 * its sound. Navigation calls Enter to bind the word list, then Entered, which enables the page
 * and selects the first word; that selection runs the render-and-play handler. Leave disables the
 * page again. One MediaPlayer is reused, so opening a new word's sound replaces the previous one,
 * and clicking the image replays the current sound from the start.
 */
using DorriRo_SDK.Models;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DorriRo_3.Views
{
	public partial class PageLearn : UserControl, IPageNavigator
	{
		App app { get { return Application.Current as App; } }
		System.Windows.Media.MediaPlayer wordPlayer = new System.Windows.Media.MediaPlayer();

		public PageLearn()
		{
			InitializeComponent();

			// Starts disabled so it ignores input until navigation calls Entered.
			this.IsEnabled = false;
		}

		void soundPlayer_MediaFailed(object sender, ExceptionEventArgs e)
		{

		}

		void soundPlayer_MediaEnded(object sender, EventArgs e)
		{
			
		}

		MainWindow GetMainWindow()
		{
			return Window.GetWindow(this) as MainWindow;
		}

		public bool Enter()
		{
			// Caps the word image at 100 units less than the window's height; this needs the page
			// to be hosted in a MainWindow.
			imgWord.MaxHeight = GetMainWindow().ActualHeight - 100;
            listWords.ItemsSource = app.SelectedStory.Words;

            return true;
        }

		public void Entered()
		{
			this.IsEnabled = true;

			// Selecting index 0 fires listWords_SelectionChanged, so the first word is shown and
			// spoken on arrival.
			if (listWords.Items.Count > 0)
				listWords.SelectedIndex = 0;
        }

		public bool Leave(bool next)
		{
			this.IsEnabled = false;

			return true;
		}

		private void listWords_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            try
            {
                // Clearing the list's items source or selection yields null here, and the handler
                // then does nothing.
                if (listWords.SelectedItem == null)
                    return;

                panelWord.Children.Clear();

                var item = listWords.SelectedItem as FormattedWord;

                // Chinese stories use the Chinese renderer with its extra flag; other stories use
                // the plain renderer. Both draw at size 48 in white.
                if (app.SelectedStory.IsChinese)
                {
                    foreach (var panel in item.RenderChinese(48, Colors.White, true))
                    {
                        panelWord.Children.Add(panel);
                    }
                }
                else
                {
                    foreach (var text in item.Render(48, Colors.White))
                    {
                        panelWord.Children.Add(text);
                    }
                }

                wordPlayer.Open(new Uri(item.SoundFile));
                wordPlayer.Play();
            }
            catch (Exception ex)
            {
                // Any failure in rendering or opening the sound is only written to the trace, and
                // the page stays on the word.
                Trace.WriteLine(ex.Message);
            }
        }

		private void btnQuiz_Click(object sender, RoutedEventArgs e)
		{
			GetMainWindow().GoToPage("quiz");
        }

		private void imgWord_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Rewinding to zero after Stop replays the current sound from its start; errors
				// are swallowed.
				wordPlayer.Stop();
				wordPlayer.Position = TimeSpan.FromSeconds(0);
				wordPlayer.Play();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns false for every key, leaving all keys to the caller.
		/// </summary>
		public bool HandleKeyPressed(Key key)
		{
			return false;
		}
	}
}
