/*
 * Casting step of the page navigation. Enter binds the current project's castings to the view
 * model and loads their remote photos. Clicking a casting's camera image opens a dialog to choose
 * who plays it. In offline mode a confirmed choice is only saved locally. Online, the castings are
 * saved and then sent to the server through ProjectAPI, but only once every character is assigned.
 * Leave refuses forward navigation while any casting lacks an actor. Entered and a successful
 * Leave toggle IsEnabled, so the page takes input only while shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;
using DorriRo_SDK;
using DorriRo_SDK.Models;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Interaction logic for PageCasting.xaml
    /// </summary>
    public partial class PageCasting : UserControl, IPageNavigator
    {
        private App app
        {
            get { return Application.Current as App; }
        }

        private PageCastingViewModel vm = new PageCastingViewModel();

        public PageCasting()
        {
            this.DataContext = vm;
            InitializeComponent();
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        public bool Enter()
        {
            vm.Castings = app.CurrentProject.Castings;
            vm.LoadRemoteCastingPhotos();
            
            return true;
        }

        public void Entered()
        {
            IsEnabled = true;
        }

        /// <summary>
        /// Returns true when no casting has an empty ActorName, so an empty list counts as filled.
        /// A null ActorName does not match the empty-string test.
        /// </summary>
        private bool IsCastingFilled()
        {
            Casting casting = app.CurrentProject.Castings.Where(cast => cast.ActorName == "").FirstOrDefault();
            return casting == null;
        }

        public bool Leave(bool next)
        {
            // Going back is always allowed and only forward navigation needs every character
            // assigned. When it refuses, the page stays enabled.
            if (next && !IsCastingFilled())
            {
                MyDialog.ShowDialog("Action Required", "Assign all characters to continue.", MessageBoxButton.OK, GetMainWindow());
                return false;
            }
            IsEnabled = false;
            return true;
        }

        /// <summary>
        /// Gives keyboard focus to any TextBox the moment it becomes visible.
        /// </summary>
        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBox)
            {
                TextBox txtBox = sender as TextBox;
                if (txtBox.IsVisible)
                {
                    txtBox.Focus();
                }
            }
        }

        private void camera_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Casting casting = null;

            // The clicked Image carries its Casting in Tag. Clicks from any other element, or an
            // Image without a Casting tag, do nothing.
            if (sender is System.Windows.Controls.Image)
            {
                casting = (sender as System.Windows.Controls.Image).Tag as Casting;
            }

            if (casting == null)
                return;


            if (app.OfflineMode)
            {
                OthersDialog dialog = new OthersDialog(casting, false)
                {
                    Owner = GetMainWindow()
                };

                bool? result = dialog.ShowDialog();

                // A cancelled or closed dialog leaves the castings unsaved.
                if (result.HasValue && result == true)
                {
                    // Keep track of photos that user has chosen
                    app.CurrentProject.SaveCastings();
                }

            }
            else
            {

                MemberDialog dialog = new MemberDialog(casting);
                bool? result = dialog.ShowDialog();


                // Nothing is saved, locally or remotely, unless the dialog was confirmed and no
                // character is still unassigned. A confirmed but partial assignment is not
                // persisted here.
                if (result.HasValue && result == true && IsCastingFilled())
                {
                    try
                    {
                        // Keep track of photos that user has chosen
                       
                            app.CurrentProject.SaveCastings();
                            ProjectAPI api = new ProjectAPI(Account.Instance.Token);
                            api.SetCasting(app.CurrentProject);
                        
                    }
                    catch (Exception ex)
                    {
                        // Failures from saving or the API call go to the app's handler with the
                        // main window as owner, instead of escaping the click handler.
                        app.HandleException(ex, "Casting_Camera", GetMainWindow());
                    }
                }


            }
        }

        private MainWindow GetMainWindow()
        {
            return Window.GetWindow(this) as MainWindow;
        }

        private void btnLightsCamera_Click(object sender, RoutedEventArgs e)
        {
            GetMainWindow().GoToPage("record");
        }

       

        /// <summary>
        /// Returns false because this page handles no keys itself.
        /// </summary>
        public bool HandleKeyPressed(Key key)
        {
            return false;
        }

        
    }
}
