/*
 * Offers four activities for a story and reports the pick through Choice, which is "Act", "Spell",
 * "Listen" or "Speak" when DialogResult is true and stays empty when the dialog is dismissed.
 * Exit, Escape and a click on the background all cancel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DorriRo_SDK.Models;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ActivityDialog.xaml
    /// </summary>
    public partial class ActivityDialog : Window
    {
        App app = App.Current as App;

        public string Choice
        {
            get { return choice; }
        }
        string choice = "";

        public ActivityDialog(Story story)
        {
            InitializeComponent();

            // The story is the data context, so the window's bindings read it directly.
            DataContext = story;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnAct_Click(object sender, RoutedEventArgs e)
        {
            choice = "Act";
            DialogResult = true;
        }

        private void btnSpell_Click(object sender, RoutedEventArgs e)
        {
            choice = "Spell";
            DialogResult = true;
        }

        private void btnListen_Click(object sender, RoutedEventArgs e)
        {
            choice = "Listen";
            DialogResult = true;
        }

        private void btnSpeak_Click(object sender, RoutedEventArgs e)
        {
            choice = "Speak";
            DialogResult = true;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Marking the click handled stops it bubbling up to LayoutRoot, so clicks on the inner
        /// grid don't cancel the dialog the way clicks outside it do.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
