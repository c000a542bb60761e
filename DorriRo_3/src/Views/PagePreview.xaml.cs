/*
 * Preview page that plays the current project's movie through its view model. Enter hands the view
 * model the app's current project. Entered builds the timeline under a modal progress dialog while
 * the main window is blurred. Leave stops playback and releases the timeline, and the buttons
 * forward to Play, Pause, Stop and publishing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Plays the whole Act movie: the recorded scenes, then a casting scene per character and the
    /// credits.
    /// </summary>
    public partial class PagePreview : UserControl, IPageNavigator
    {
        private MainWindow MainWindow { get { return Window.GetWindow(this) as MainWindow; } }
        private App app { get { return Application.Current as App; } }

        private PagePreviewViewModel vm = new PagePreviewViewModel();

        public PagePreview()
        {
            // DataContext is set before InitializeComponent so the bindings in the markup find the
            // view model from the start.
            DataContext = vm;
            InitializeComponent();
            // When the timeline runs to its end, the view model's Stop runs just as it does when
            // the Stop button is pressed.
            vm.Timeline.Completed += (sender, e) => { vm.Stop(); };
            IsEnabled = false;
        }

        public bool Enter()
        {
            vm.Project = app.CurrentProject;
            return true;
        }

        public void Entered()
        {
            IsEnabled = true;

            // The timeline is built off the UI thread; the engines themselves are made through
            // the Dispatcher.
            var form = new ProgressForm("Preview", "Setting up the movie, please wait...");
            form.Owner = MainWindow;
            form.Work = () => vm.SetupTimeline(preview, app.ResourcesDir, form.Worker, Dispatcher);
            MainWindow.Blur();
            form.ShowDialog();
            MainWindow.Unblur();
            // ShowDialog returns once the work ends; an error raised by the work is kept on the
            // form and reported here.
            if (form.Error != null)
                app.HandleException(form.Error, "Preview", MainWindow);
        }

        public bool Leave(bool next)
        {
            vm.Stop();
            vm.ReleaseTimeline(preview);
            IsEnabled = false;
            return true;
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            vm.Play();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            vm.Pause();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            vm.Stop();
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.PublishProject(vm.Stop);
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
