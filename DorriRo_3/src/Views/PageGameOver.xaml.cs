/*
 * Game-over panel for a quiz page. Setting ParentPage must come before the play-again button is
 * used, because it stores the quiz page for PlayAgain and copies that page's data context here.
 * DropParachute starts the parachute control and runs the parachuteDown storyboard down to the
 * panel's height. ResetAnim removes that storyboard.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorriRo_3.Views.Controls;
using DorriRo_SDK;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using System.Diagnostics;
using DorriRo_3.ViewModels;
using System.Windows.Media;

namespace DorriRo_3.Views
{
    public partial class PageGameOver : UserControl
    {
        private PageQuizViewModel vm;
        private PageQuiz parent;
        public PageQuiz ParentPage
        {
            get { return parent; }
            set
            {
                parent = value;
                // vm is left null if the parent's data context is not a PageQuizViewModel; the
                // data context is still shared either way.
                vm = parent.DataContext as PageQuizViewModel;
                this.DataContext = parent.DataContext;
            }
        }

        public PageGameOver()
        {
            InitializeComponent();
        }

        private void btnPlayAgain_Click(object sender, RoutedEventArgs e)
        {
            parent.PlayAgain();
        }

        public void DropParachute()
        {
            parachute.Start();
            TranslateTransform trans = parachute.RenderTransform as TranslateTransform;
            Trace.WriteLine("parachute Y: " + trans.Y);
            Storyboard parachuting = (Storyboard)this.FindResource("parachuteDown");
            DoubleAnimation anim = (DoubleAnimation)parachuting.Children[0];
            // The end point is read from ActualHeight at every drop, so the fall tracks the
            // panel's current size; before layout this is zero.
            anim.To = this.ActualHeight;
            parachuting.Begin();
        }

        public void ResetAnim()
        {
            Storyboard parachuting = (Storyboard)this.FindResource("parachuteDown");
            parachuting.Remove();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
