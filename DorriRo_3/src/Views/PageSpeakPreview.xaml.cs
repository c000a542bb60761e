/*
 * Preview step for the speak project. On Entered it hands the app's SpeakProject to the view model
 * and builds the timeline into the preview panel. Leave stops and releases the timeline and clears
 * the panel. The play, pause and stop buttons and clicks on the preview drive vm.Timeline, each
 * followed by UpdateUI. Stopping, whether by button, by the timeline completing or through the
 * publish callback, resets the preview cursor from the hand shown while playing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;
using DorriRo_SDK.Models;
using WPFEffects;
using DorriRo_SDK;
using System.Windows.Threading;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Interaction logic for PageSpeakPreview.xaml
    /// </summary>
    public partial class PageSpeakPreview : UserControl, IPageNavigator
    {
        private MainWindow MainWindow
        {
            get { return Window.GetWindow(this) as MainWindow; }
        }

        private App app
        {
            get { return Application.Current as App; }
        }

        private PageSpeakPreviewViewModel vm = new PageSpeakPreviewViewModel();

        public PageSpeakPreview()
        {
            DataContext = vm;
            InitializeComponent();
            // Subscribed once in the constructor, so the handler stays attached across repeated
            // visits to the page.
            vm.Timeline.Completed += (sender, e) =>
            {
                StopPlayback();
            };
        }

        public bool Enter()
        {
            return true;
        }

        public void Entered()
        {
            IsEnabled = true;

            btnPublish.Focus();

            vm.SpeakProject = app.SpeakProject;
            // Each entry passes a fresh BackgroundWorker together with this page's Dispatcher.
            vm.SetupTimeline(preview, app.ResourcesDir, new BackgroundWorker(), this.Dispatcher);
        }

        public bool Leave(bool next)
        {
            vm.Stop();
            vm.ReleaseTimeline(preview);
            // Clearing the children after ReleaseTimeline leaves the panel empty for the next
            // SetupTimeline.
            preview.Children.Clear();
            IsEnabled = false;

            return true;
        }

        private void btnPublish_Click(object sender, RoutedEventArgs e)
        {
            // StopPlayback is handed to PublishProject as a callback.
            MainWindow.PublishProject(StopPlayback);
        }

        private void StopPlayback()
        {
            vm.Timeline.Stop();
            vm.UpdateUI();
            preview.Cursor = Cursors.Arrow;
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            StopPlayback();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            vm.Timeline.Pause();
            vm.UpdateUI();
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            vm.Timeline.Run();
            vm.UpdateUI();
            preview.Cursor = Cursors.Hand;
        }

        private void viewbox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Toggles playback: a running timeline pauses, and any other state, stopped included,
            // starts it. Unlike the buttons, this does not change the cursor.
            if (vm.Timeline.State == TimelineState.Run)
                vm.Timeline.Pause();
            else
                vm.Timeline.Run();
            vm.UpdateUI();
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }


    }
}
