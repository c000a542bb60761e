/*
 * Shows one published video from the app's selected feed and lets the user play, discuss, rate,
 * share, reward, like or remove it. Entered fetches the video record, picks the speak or ordinary
 * preview view model as data context, queues cast photos for download and loads the video's
 * comment page into the embedded browser. Playback is lazy: the first Play downloads the story and
 * project inside a progress dialog and builds the timeline, and later Plays reuse it until Enter
 * clears the flag. Leave stops playback and releases the timeline.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.ComponentModel;
using DorriRo_3.ViewModels;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using System.Diagnostics;
using DorriRo_3.Views.Dialogs;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Interaction logic for PageWatch.xaml
    /// </summary>
    public partial class PageWatch : UserControl, IPageNavigator
    {
        /// <summary>
        /// Assigned only in Entered; every button handler and Leave read it, so Entered has to run
        /// before them.
        /// </summary>
        private IPreviewViewModel vm;

        /// <summary>
        /// True once the story and project have been downloaded and the timeline built for this
        /// visit; Enter clears it.
        /// </summary>
        private bool downloaded = false;

        /// <summary>
        /// Created in Entered with the account token current at that moment, then used by the
        /// remove and like handlers.
        /// </summary>
        private VideoAPI videoAPI;

        /// <summary>
        /// Each URL template is rebuilt from the server base on every read, and its {0} is filled
        /// with the video ID through string.Format.
        /// </summary>
        private string VideoRewardURL
        {
            get
            {
                return Globals.Instance.WebServerURL + "videos/{0}/reward";
            }
        }

        private string VideoAssessURL
        {
            get
            {
                return Globals.Instance.WebServerURL + "videos/{0}/assess";
            }
        }

        private string VideoCommentURL
        {
            get
            {
                return Globals.Instance.WebServerURL + "videos/{0}/comment";
            }
        }

        private string VideoShareURL
        {
            get
            {
                return Globals.Instance.WebServerURL + "videos/{0}/share";
            }
        }

        public MainWindow MainWindow { get; set; }

        private App app
        {
            get { return Application.Current as App; }
        }

        /// <summary>
        /// Both view models live as long as the page and are reused across visits; Entered picks
        /// one by the feed's project type.
        /// </summary>
        private PageSpeakPreviewViewModel speakPreviewVM = new PageSpeakPreviewViewModel();

        private PagePreviewViewModel previewVM = new PagePreviewViewModel();

        public PageWatch()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Reward and share are hidden only when the role is exactly "student"; any other role
        /// shows them.
        /// </summary>
        public bool Enter()
        {
            downloaded = false;

            btnReward.Visibility = Account.Instance.Role == "student" ? Visibility.Collapsed : Visibility.Visible;

            btnShare.Visibility = Account.Instance.Role == "student" ? Visibility.Collapsed : Visibility.Visible;

            return true;
        }

        /// <summary>
        /// Loads the comment page for the current video and passes the account token as an
        /// Authorization header, so it needs vm.Video to be set.
        /// </summary>
        private void RefreshBrowser()
        {
            string url = string.Format(VideoCommentURL, vm.Video.ID);

            browser.Visibility = Visibility.Visible;

            string header = "Authorization: Token " + Account.Instance.Token;
            browser.Navigate(url, "", null, header);

        }

        public void Entered()
        {
            this.IsEnabled = true;

            try
            {
                videoAPI = new VideoAPI(Account.Instance.Token);

                if (app.SelectedFeed.ProjectType == "Speak")
                {
                    this.DataContext = vm = speakPreviewVM;
                }
                else
                {
                    this.DataContext = vm = previewVM;
                }

                // The fetched video drives the remove link: it appears only when the server marks
                // the video deletable.
                vm.Video = videoAPI.GetVideo(app.SelectedFeed.VideoID);
                txtRemove.Visibility = vm.Video.Deletable ? Visibility.Visible : Visibility.Collapsed;

                txtDate.Text = "Published on " + app.SelectedFeed.When.ToShortDateString();

                var images = new AutoDownloadImageCollection();
                // Only castings with no Photo yet are handled, so photos made on an earlier visit
                // are not queued again. With a URL, the file name is its last '/' segment, so
                // ".../a/b.jpg" is stored as b.jpg in the temp dir; an empty URL gets the
                // account's unknown-photo image.
                foreach (FeedCasting casting in app.SelectedFeed.Castings)
                {
                    if (casting.Photo == null)
                    {
                        if (casting.PhotoUrl != "")
                        {
                            string[] urlParts = casting.PhotoUrl.Split('/');

                            string pathName = System.IO.Path.Combine(app.MyAppTempDir, urlParts[urlParts.Length - 1]);

                            casting.Photo = new AutoDownloadImage(casting.PhotoUrl, pathName, false);

                            images.Images.Add(casting.Photo);
                        }
                        else
                        {
                            casting.Photo = new AutoDownloadImage(Account.Instance.PhotoUnknown);
                        }
                    }

                }
                // Starts downloading only the images queued above; the list is bound right after.
                images.StartLoadingImages(false);

                listCast.ItemsSource = app.SelectedFeed.Castings;
                RefreshBrowser();
         

            }
            catch (Exception ex)
            {
                // Any failure from fetching the video onward is passed to the app's handler, so
                // later steps such as the browser refresh are skipped.
                app.HandleException(ex, "GetVideo", MainWindow);
            }


        }

        /// <summary>
        /// Failures while stopping or clearing are only traced, so leaving always succeeds and the
        /// page is disabled.
        /// </summary>
        public bool Leave(bool next)
        {
            try
            {
                vm.Stop();
                vm.ReleaseTimeline(preview);

                preview.Children.Clear();

                browser.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            this.IsEnabled = false;
            return true;
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            vm.Stop();
            preview.Cursor = Cursors.Arrow;
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            vm.Pause();
        }

        /// <summary>
        /// The first press does the download and rendering; later presses just resume playback.
        /// </summary>
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            if (!downloaded)
            {
                var form = new ProgressForm("Download project", "Downloading project, please wait");

                form.Owner = MainWindow;

                BackgroundWorker worker = form.Worker;
                // The work runs through the form's BackgroundWorker and reports stage messages to
                // it; the page Dispatcher goes to SetupTimeline along with the worker.
                form.Work += () =>
                {
                    var projectAPI = new ProjectAPI(Account.Instance.Token);
                    var remoteProject = projectAPI.GetProject(app.SelectedFeed.Project.ProjectID);

                    worker.ReportProgress(0, "Downloading project");

                    string storyFileID = System.IO.Path.GetFileNameWithoutExtension(remoteProject.StoryFile);
                    // The local story is matched by the remote story file name without its
                    // extension.
                    Story story = app.Stories.Where(s => s.FileID == storyFileID).FirstOrDefault();
                    ActivityAPI activityAPI = new ActivityAPI(Account.Instance.Token, Utils.AutoUpdate.Instance.GetCurrentVersion());
                    activityAPI.Log("video", story.ID, "");

                    vm.DownloadStoryAndProject(story, remoteProject, worker);
                    // Checked between download and rendering so a cancel skips building the
                    // timeline.
                    if (worker.CancellationPending)
                        return;

                    worker.ReportProgress(0, "Rendering video");

                    vm.SetupTimeline(preview, app.ResourcesDir, worker, Dispatcher);
                };

                form.ShowDialog();

                // The flag stays false on error or cancel, so the next Play press tries the whole
                // download again.
                if (form.Error != null)
                {
                    app.HandleException(form.Error, "DownloadProject", MainWindow);

                    return;
                }
                if (form.IsCancelled)
                    return;

                downloaded = true;

                vm.Play();
            }
            else
            {
                vm.Play();
            }
        }

        private void preview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            vm.Pause();
        }

        /// <summary>
        /// The comment page is reloaded only when the assess window was not cancelled.
        /// </summary>
        private void btnAssess_Click(object sender, RoutedEventArgs e)
        {
            string url = String.Format(VideoAssessURL, vm.Video.ID);

            var wrapper = new BrowserWrapperWindow(url, 720, 0);
            wrapper.ShowDialog();

            if (!wrapper.IsCancelled)
                RefreshBrowser();
        }

        /// <summary>
        /// Sharing leaves the comment page as it is.
        /// </summary>
        private void btnShare_Click(object sender, RoutedEventArgs e)
        {
            string url = string.Format(VideoShareURL, vm.Video.ID);
            var wrapper = new BrowserWrapperWindow(url, 720, 0);
            wrapper.ShowDialog();
        }

        private void btnReward_Click(object sender, RoutedEventArgs e)
        {
            string url = String.Format(VideoRewardURL, vm.Video.ID);

            var wrapper = new BrowserWrapperWindow(url, 0, 0);
            wrapper.ShowDialog();

            if (!wrapper.IsCancelled)
                RefreshBrowser();
        }

        private void txtRemove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The video is deleted only on a Yes answer; after a successful delete the main window
            // goes back.
            MessageBoxResult ret = MyDialog.ShowDialog("Remove Video", "Are you sure to remove this video?",
                MessageBoxButton.YesNo, MainWindow);

            if (ret == MessageBoxResult.Yes)
            {
                try
                {
                    videoAPI.DeleteVideo(vm.Video.ID);
                    MainWindow.GoBack();
                }
                catch (Exception ex)
                {
                    app.HandleException(ex, "RemoveVideo", MainWindow);
                }
            }
        }

        private void love_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The local like state and count change only after the server call returns without
                // an exception.
                videoAPI.LikeVideo(vm.Video.ID);
                vm.Video.Liked = true;
                vm.Video.LikeCount += 1;
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "LikedVideo", MainWindow);
            }
        }


        /// <summary>
        /// No keys are handled here, so false is always returned.
        /// </summary>
        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
