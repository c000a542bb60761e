/*
 * Holds the state of one quiz round for data binding: attempts used, correct answers, progress,
 * points, the high score and the list of quiz words. Several values are derived rather than
 * stored: heart visibilities come from attempts, and QuestionCount, MaxPoints and Passed come from
 * the word list. Setters raise OnPropertyChanged for the derived names that depend on the changed
 * field, so bound views refresh them. CheckHiScore is meant to be called once points are final; it
 * promotes the score and turns on the new-record banner.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using DorriRo_SDK.Models;

namespace DorriRo_3.ViewModels
{
    public class PageQuizViewModel : NotifyPropertyChanged
    {
        private int attempts = 0;
        private int correctAnswers = 0;
        private int progress = 0;
        private int hiScore = 0;
        private int points = 0;
        private bool isNewHiScore = false;
        private bool isGameOver = false;
        private List<FormattedWord> words = new List<FormattedWord>();
        private Story story;
        private Visibility newPointVisibility = System.Windows.Visibility.Hidden;

        public int Attempts
        {
            get {
                return attempts;
            }
            set
            {
                // Each heart's visibility is computed from attempts, so all three are re-announced
                // here; Attempts itself raises no change notification of its own.
                attempts = value;
                OnPropertyChanged("Heart1Visibility");
                OnPropertyChanged("Heart5Visibility");
                OnPropertyChanged("Heart10Visibility");
            }
        }

        public int CorrectAnswers
        {
            get { return correctAnswers; }
            set { correctAnswers = value; }
        }

        public List<FormattedWord> Words
        {
            get
            {
                return words;
            }
            set
            {
                // QuestionCount is read from the list's count, so it is re-announced when the list
                // is replaced; adding to or removing from the existing list raises nothing.
                words = value;
                OnPropertyChanged("QuestionCount");
            }            
        }

        public string QuestionCount
        {
            get { return words.Count.ToString(); }
        }

        public int Progress
        {
            get { return progress; }
            set
            {
                progress = value;
                OnPropertyChanged("Progress");
            }
            
        }

        public int HiScore
        {
            get { return hiScore; }
            set
            {
                hiScore = value;
                OnPropertyChanged("HiScore"); 
            }
        }

        public int Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
                OnPropertyChanged("Points");
                OnPropertyChanged("LabelPoints");
            }
        }

        public string LabelPoints
        {
            // Plural only above one, so both 0 and 1 read "point".
            get { return points > 1 ? "points" : "point"; }
        }

        public Visibility NewPointVisibility
        {
            get
            {
                return newPointVisibility;
            }
            set
            {
                newPointVisibility = value;
                OnPropertyChanged("NewPointVisibility");
            }
        }

        public Visibility Heart10Visibility
        {
            get
            {
                // Hearts hide one by one as attempts rise: at 0 all three show, at 1 Heart5 and
                // Heart1, at 2 only Heart1, and from 3 on none.
                return attempts <= 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        public Visibility Heart5Visibility
        {
            get
            {
                return attempts <= 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        public Visibility Heart1Visibility
        {
            get
            {
                return attempts <= 2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            }
        }

        public bool IsNewHiScore 
        {
            get { return isNewHiScore; }
            set 
            { 
                isNewHiScore = value; 
                OnPropertyChanged("NewHiScoreVisibility");
            }
        }

        public bool IsGameOver
        {
            get { return isGameOver; }
            set { isGameOver = value; }
        }

        public bool Passed
        {
            get
            {
                // Integer division rounds the threshold down: 10 words need 7 correct (750/100), 5
                // words need 3 (375/100), and an empty list passes with 0.
                return correctAnswers >= (words.Count * 75 / 100);
            }
        }

        public int MaxPoints
        {
            // Ten points per word, so 12 words give a ceiling of 120.
            get { return words.Count * 10; }
        }

        public Visibility NewHiScoreVisibility
        {
            get { return isNewHiScore ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden; }
        }

        public Story Story
        {
            get { return story; }
            set { story = value; }
        }

        public void CheckHiScore()
        {
            // Only a strictly higher score replaces the record, and a tie leaves it. IsNewHiScore
            // is only ever set to true here, so it stays true until some other code clears it.
            if (points > hiScore)
            {
                HiScore = points;
                IsNewHiScore = true;
            }
        }
    }
}
