/*
 * A user control whose Start method finds the animCap storyboard in mainGrid's resources and
 * begins it; nothing plays until Start is called.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DorriRo_3.Views.Controls
{
    /// <summary>
    /// Interaction logic for Parachute.xaml
    /// </summary>
    public partial class Parachute : UserControl
    {
        public Parachute() {
            InitializeComponent();
        }

        public void Start() {
            Storyboard storyboard = mainGrid.FindResource("animCap") as Storyboard;
            storyboard.Begin();
        }
    }
}
