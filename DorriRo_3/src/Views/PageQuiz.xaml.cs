/*
 * Runs a spelling quiz over the selected story's words, in shuffled order. Each word shows its
 * image, plays its sound, and gets one CharInput per non-space character. Check marks the inputs
 * and counts wrong tries. A correct answer scores after a one-second delay and raises the rocket,
 * and three wrong tries reveal the answer. Continue walks vm.Words through vm.Progress, which sits
 * one past the word on screen once a word is shown. After the last word comes the game-over view,
 * which logs the score when online. Enter resets the game and Entered shows the first word.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;
using System.IO;
using System.Windows.Media.Effects;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Controls;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using DorriRo_3.Utils;

namespace DorriRo_3.Views
{
    public partial class PageQuiz : UserControl, IPageNavigator
    {
        /// <summary>
        /// Casts the running Application to App; the result is null when the application is of
        /// another type.
        /// </summary>
        private App app
        {
            get { return Application.Current as App; }
        }

        /// <summary>
        /// Resolved under the application's base directory on each read, so the audio files must be
        /// deployed beside the executable.
        /// </summary>
        private string BuzzerFile
        {
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "Quiz", "buzzer.mp3"); }
        }

        private string RocketFile
        {
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "Quiz", "Rocket_Ship.mp3"); }
        }

        private string SkiesFile
        {
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "Quiz", "Sweet_Skies_alt_mix.mp3"); }
        }

        /// <summary>
        /// One player serves word sounds, buzzer, rocket and game-over music, so opening any of
        /// them replaces whatever was playing.
        /// </summary>
        MediaPlayer wordPlayer = new MediaPlayer();

        /// <summary>
        /// Holds the inputs in the same order as panelWord's children, without spaces; focus moves
        /// use these indexes.
        /// </summary>
        List<CharInput> charInputs = new List<CharInput>();

        PageQuizViewModel vm = new PageQuizViewModel();

        /// <summary>
        /// Used as a one-shot delay: the tick handler stops it, so each Start adds the pending
        /// points once.
        /// </summary>
        DispatcherTimer timerAddPoint = new DispatcherTimer();

        /// <summary>
        /// Points earned for the current word, held until the timer moves them into vm.Points.
        /// </summary>
        int newPoints;

        public PageQuiz()
        {
            // The DataContext is set before InitializeComponent so the XAML bindings resolve
            // against vm from the start.
            DataContext = vm;
            InitializeComponent();

            // Gives the game-over control a reference back to this page.
            gameOver.ParentPage = this;

            // Set up the dispatch timer
            timerAddPoint.Interval = TimeSpan.FromSeconds(1);
            timerAddPoint.Tick += new EventHandler(timerAddPoint_Tick);

            rocket.MoveAnimation = (Storyboard)this.FindResource("rocketMove");
        }

        /// <summary>
        /// Moves the pending points into the total and zeroes them, so a second call adds nothing.
        /// </summary>
        private void timerAddPoint_Tick(object sender, EventArgs e)
        {
            timerAddPoint.Stop();
            vm.Points += newPoints;
            newPoints = 0;

        }

        private void soundPlayer_MediaFailed(object sender, ExceptionEventArgs e)
        {
        }

        private void soundPlayer_MediaEnded(object sender, EventArgs e)
        {
        }

        private MainWindow GetMainWindow()
        {
            return Window.GetWindow(this) as MainWindow;
        }

        // Fisher-Yates shuffle
        void Shuffle(IList<FormattedWord> list)
        {
            // Seeded from the clock on each call.
            Random rand = new Random();            

            int n = list.Count;
            // Swaps position n with a random k in 0..n, from the end down. For 3 words: n=2 picks
            // k in 0..2, then n=1 picks k in 0..1. Lists of 0 or 1 items are left unchanged.
            while (n > 1)
            {
                n--;
                int k = rand.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public bool Enter()
        {
            ResetGame();

            vm.Story = app.SelectedStory;

            return true;
        }

        public void Entered()
        {
            IsEnabled = true;

            ShowNextWord();
        }

        private void ShowNextWord()
        {
            Trace.WriteLine("Max size: " + gridWord.ActualWidth + " x " + gridWord.ActualHeight);

            wordPlayer.Stop();

            // Clear old char inputs
            panelWord.Children.Clear();
            charInputs.Clear();

            btnContinue.Visibility = Visibility.Hidden;

            gridAnswer.Visibility = Visibility.Hidden;
            panelWord.Visibility = Visibility.Visible;

            // Reads the current word and then advances Progress. btnContinue_Click only calls this
            // while words remain.
            FormattedWord word = vm.Words[vm.Progress++];

            imgWord.Source = word.Image;

            wordPlayer.Open(new Uri(word.SoundFile));
            wordPlayer.Play();

            // Add new char inputs
            bool addMargin = false;

            // An empty word returns after image and sound are set, leaving no inputs on screen.
            if (word.Word.Length == 0)
            {
                Trace.WriteLine("Word cannot be empty!");
                return;
            }

            Trace.WriteLine("GridWord: " + gridWord.ActualWidth + " x " + gridWord.ActualHeight);

            double height = gridWord.ActualHeight - 32;
            // Example: a grid of 650 x 500 and a 5-letter word give height 468 and width 600/5-16
            // = 104. Since 104 < 468*0.628, the box is width-limited and height becomes 104/0.628
            // ≈ 165.6.
            double width = (gridWord.ActualWidth - 50) / word.Word.Length - 16;  // 50 is width of the image

            double aspectRatio = 0.628;  // the aspect ratio of our resource images

            if (width > height * aspectRatio)
            {
                width = height * aspectRatio;
            }
            else
            {
                height = width / aspectRatio;
            }

            for (int i = 0; i < word.Word.Length; i++)
            {
                // A space makes no input; it only widens the left margin of the next letter by one
                // box width.
                if (word.Word[i] == ' ')
                {
                    addMargin = true;
                    continue;
                }

                CharInput input = new CharInput(word.Word[i].ToString(), vm.Story.IsChinese);

                input.Width = width;
                input.Height = height;
                input.TextFontSize = height * 0.3;

                if (addMargin)
                {
                    input.Margin = new Thickness(width + 8, 0, 8, 0);
                    addMargin = false;
                }
                else
                {
                    input.Margin = new Thickness(8, 0, 8, 0);
                }

                panelWord.Children.Add(input);

                // Typing a character moves focus to the next input. On the last input focus goes
                // to the Check button instead.
                input.TextChanged += delegate(object sender, EventArgs args)
                {
                    if (sender is CharInput && (sender as CharInput).Text != "")
                    {
                        int index = charInputs.IndexOf(sender as CharInput);

                        if (index + 1 < charInputs.Count)
                        {
                            charInputs[index + 1].SetTextFocus();
                        }
                        else
                        {
                            // So that focus goes to button, not defaulting to first input
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                                new System.Action(delegate()
                                {
                                    btnCheck.Focus();
                                }));
                        }
                    }
                };

                charInputs.Add(input);
            }

            // Set focus on the first input
            charInputs[0].SetTextFocus();

            // Wrong tries are counted per word, so each new word starts again from zero.
            vm.Attempts = 0;
        }

        public bool HandleKeyPressed(Key key)
        {
            // Stays -1 when no input has focus.
            int focusInput = -1;

            for (int i = 0; i < charInputs.Count; i++)
            {
                if (charInputs[i].HasTextFocus())
                {
                    focusInput = i;
                    break;
                }
            }

            // If right arrow is pressed, move focus to the next child
            if (key == Key.Right && focusInput < charInputs.Count - 1)
            {
                charInputs[focusInput + 1].SetTextFocus();
                return true;
            }
            else if (key == Key.Left && focusInput > 0)
            {
                charInputs[focusInput - 1].SetTextFocus();
                return true;
            }
            else if (key == Key.Back)
            {
                // With no focused input, Backspace acts as if the caret sat past the last input,
                // clearing the last one.
                if (focusInput < 0)
                {
                    focusInput = charInputs.Count;
                }

                if (focusInput > 0)
                {
                    // Example: focus on index 2 clears index 1 and moves focus there.
                    charInputs[focusInput - 1].Text = "";
                    charInputs[focusInput - 1].SetTextFocus();
                }
                else if (charInputs.Count > 0)
                {
                    // Reached only when focusInput is 0, so the first input is cleared in place.
                    charInputs[focusInput].Text = "";
                }
            }

            // Returns false for Backspace too, even after it changed an input.
            return false;
        }

        public bool Leave(bool next)
        {
            wordPlayer.Stop();
            IsEnabled = false;

            return true;
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            bool wrongInput = false;

            // There is no early break, so CheckError runs on every input.
            for (int i = 0; i < charInputs.Count; i++)
            {
                bool error = charInputs[i].CheckError();

                if (error)
                {
                    wrongInput = true;
                }
            }

            if (wrongInput)
            {
                vm.Attempts += 1;

                // Buzzer for wrong answers!
                wordPlayer.Open(new Uri(BuzzerFile));
                wordPlayer.Play();

                // On the third wrong try the word is hidden and the answer shown. Progress-1 is
                // the word on screen.
                if (vm.Attempts == 3)
                {
                    btnContinue.Visibility = Visibility.Visible;
                    btnContinue.Focus();
                    panelWord.Visibility = Visibility.Hidden;

                    if (vm.Progress > 0)
                    {
                        gridAnswer.Visibility = Visibility.Visible;
                        txtAnswer.Text = vm.Words[vm.Progress - 1].Word;
                    }
                }
            }
            else
            {
                // Disabled so the same word cannot score twice; btnContinue_Click enables it
                // again.
                btnCheck.IsEnabled = false;
                vm.CorrectAnswers += 1;
                rocket.StartFiring();

                MoveRocketUp();

                // Rocket burn, or "correct" sound!
                wordPlayer.Open(new Uri(RocketFile));
                wordPlayer.Play();

                vm.NewPointVisibility = Visibility.Visible;                                
                // 0 wrong tries give 10 points, 1 gives 5, 2 gives 1.
                newPoints = vm.Attempts == 0 ? 10 : (vm.Attempts == 1 ? 5 : 1);
                txtNewPoint.Text = "+" + newPoints;
                timerAddPoint.Start();
                
                btnContinue.Visibility = Visibility.Visible;
                btnContinue.Focus();
                panelWord.Visibility = Visibility.Hidden;
            }
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            btnCheck.IsEnabled = true;

            // Progress already counts the word just answered, so it equals Count after the last
            // word.
            if (vm.Progress < vm.Words.Count)
            {
                ShowNextWord();
            }
            else
            {
                ShowGameOver();
            }
        }

        private void ShowGameOver()
        {
            vm.IsGameOver = true;
            // The last word's points may still be waiting on the timer, so they are added first.
            timerAddPoint_Tick(timerAddPoint, EventArgs.Empty);
            // Runs after the pending points are added, so the hi-score check sees the final total.
            vm.CheckHiScore();

            // Logging
            if (!app.OfflineMode)
            {
                // Logging failures are only traced and do not stop the game-over view.
                try
                {
                    ActivityAPI api = new ActivityAPI(Account.Instance.Token, AutoUpdate.Instance.GetCurrentVersion());
                    api.Log("quiz", app.SelectedStory.ID, vm.Points.ToString() + "/" + vm.MaxPoints.ToString());
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.Message);
                }
            }

            gameOver.Visibility = Visibility.Visible;

            gridGame.Visibility = Visibility.Hidden;
            wordPlayer.Stop();

            wordPlayer.Open(new Uri(SkiesFile));
            wordPlayer.Play();
            

            // A passing score sends the rocket off screen; otherwise it is reset and left fuming.
            if (vm.Passed)
            {
                FlyRocketOut();
            }
            else
            {
                rocket.Reset();
                rocket.StartFuming();                
            }
        }

        private void ResetGame()
        {
            wordPlayer.Stop();

            vm.IsGameOver = false;
            vm.Points = 0;
            vm.IsNewHiScore = false;
            vm.CorrectAnswers = 0;
            vm.Progress = 0;

            gameOver.Visibility = Visibility.Hidden;
            gridGame.Visibility = Visibility.Visible;

            // Randomize word order
            
            List<FormattedWord> words = new List<FormattedWord>(app.SelectedStory.Words);
            Shuffle(words);
            vm.Words = words;
            vm.Progress = 0;
            Storyboard rocketMove = (Storyboard)this.FindResource("rocketMove");
            // Removing the storyboard drops its held Y value, so the rocket returns to its start
            // position.
            rocketMove.Remove();

            gameOver.ResetAnim();
            rocket.Reset();
            
        }

        public void PlayAgain()
        {
            ResetGame();
            ShowNextWord();
        }

        private void StoryboardAddPoint_Completed(object sender, EventArgs e)
        {
            vm.NewPointVisibility = Visibility.Hidden;
        }

        private void MoveRocketUp()
        {
            Storyboard rocketMove = (Storyboard)this.FindResource("rocketMove");

            DoubleAnimation moveRocketUp = (DoubleAnimation)(rocketMove.Children[0]);

            moveRocketUp.Duration = TimeSpan.FromSeconds(2.5);
            // Each correct answer lifts the rocket by an equal share of the free height. Example:
            // page 800, rocket 100, 10 words gives 70 per step, so the third correct answer
            // animates to -210.
            double height = (this.ActualHeight - rocket.ActualHeight) / vm.Words.Count;
            moveRocketUp.To = -height * vm.CorrectAnswers;

            rocketMove.Begin();
        }

        private void FlyRocketOut()
        {
            Storyboard rocketMove = (Storyboard)this.FindResource("rocketMove");

            DoubleAnimation moveRocketUp = (DoubleAnimation)(rocketMove.Children[0]);

            moveRocketUp.Duration = TimeSpan.FromSeconds(2.5);            
            // Moves the rocket a full page height up, past the top edge.
            moveRocketUp.To = -this.ActualHeight;

            rocketMove.Begin();
        }

        /// <summary>
        /// Fires after both the step moves and the fly-out. It acts only at game over, when the
        /// last animation decides between the parachute and waving.
        /// </summary>
        private void rocketMove_Completed(object sender, EventArgs e)
        {
            if (vm.IsGameOver)
            {
                if (vm.Passed)
                {
                    gameOver.DropParachute();
                }
                else
                {
                    rocket.StartWaving();
                }
            }
        }

        private void imgWord_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                wordPlayer.Stop();
                // After a Check wordPlayer holds the buzzer or rocket sound, so the word is opened
                // again.
                wordPlayer.Open(new Uri(vm.Words[vm.Progress - 1].SoundFile));
                wordPlayer.Play();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
