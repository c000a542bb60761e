/*
 * Represents one question of a segment in a selectable list: its number, audio file, optional
 * picture and colours that react to selection. Setting IsSelected raises change notices for every
 * property derived from it, so the bound view swaps background, picture, text and listen control
 * together. The constructor fixes all other values once; only IsSelected changes afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BranoVio;
using System.Windows.Media.Animation;
using DorriRo_SDK.Utils;
using NewsMaker2.Models;
using NotifyPropertyChanged = DorriRo_SDK.Models.NotifyPropertyChanged;

namespace DorriRo_3.ViewModels
{
    public class Question : NotifyPropertyChanged
    {
        Segment segment = null;

        public Segment Segment
        {
            get { return segment; }
        }

        int index = 0;
        /// <summary>
        /// Uses the raw index without adding one, so index 0 shows as "Question 0".
        /// </summary>
        public string IndexString
        {
            get { return index.ToString(); }
        }

        public string QuestionIndexString
        {
            get { return "Question " + IndexString; }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                OnPropertyChanged("BackgroundColor");
                OnPropertyChanged("ListenVisibility");
                OnPropertyChanged("ImageVisibility");
                OnPropertyChanged("TextVisibility");
            }
        }
        private bool isSelected;

        public Brush BackgroundColor
        {
            get
            {
                return isSelected ? selectedBackgroundColor : normalBackgroundColor;
            }
        }

        private Brush normalBackgroundColor = new SolidColorBrush(Color.FromRgb(64, 64, 64));
        private Brush selectedBackgroundColor;

        BitmapSource image = null;

        public BitmapSource Image { get { return image;} }

        /// <summary>
        /// The picture shows only for the selected question and only if its file was found and
        /// loaded; TextVisibility is the reverse, so exactly one of picture or text is visible at a
        /// time.
        /// </summary>
        public Visibility ImageVisibility
        {
            get { return isSelected && image != null ? Visibility.Visible : Visibility.Hidden; }
        }

        public Visibility TextVisibility
        {
            get { return ImageVisibility != Visibility.Visible ? Visibility.Visible : Visibility.Hidden; }
        }

        string audioFile = "";
        public string AudioFile { get { return audioFile; } }

        public Visibility ListenVisibility
        {
            // Collapsed rather than Hidden, so an unselected question gives up the listen
            // control's layout space instead of keeping an empty gap.
            get { return isSelected ? Visibility.Visible : Visibility.Collapsed; }
        }

        public Question(Segment segment, int index, string audioFile, string imageFile)
        {
            Color[] colors = {Color.FromRgb(251, 0, 15),
                Color.FromRgb(250, 210, 10),
                Color.FromRgb(50, 200, 10),
                Color.FromRgb(26, 180, 252)};

            // Colours cycle with the index: 0 red, 1 yellow, 2 green, 3 blue, 4 red again. index
            // must be 0 or more, because a negative remainder fails the array lookup.
            selectedBackgroundColor = new SolidColorBrush(colors[index % colors.Length]);

            this.segment = segment;
            this.audioFile = audioFile;

            // A missing image file is not an error: image stays null and the text is shown
            // instead.
            if (System.IO.File.Exists(imageFile))
            {
                image = ImageUtils.LoadImage(imageFile);
            }
            this.index = index;
        }

    }
}
