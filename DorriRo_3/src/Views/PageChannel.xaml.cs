using DorriRo_3.Models;
using DorriRo_3.ViewModels;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace DorriRo_3.Views
{
    /// <summary>
    /// PageChannel.xaml 的交互逻辑
    /// </summary>
    public partial class PageChannel : UserControl, IPageNavigator
    {
        private App app
        {
            get { return Application.Current as App; }
        }

        private PageChannelViewModel vm = new PageChannelViewModel();
        private FeedAPI api = new FeedAPI();
        private BackgroundWorker feedsWorker = new BackgroundWorker();

        public PageChannel()
        {
            InitializeComponent();

            DataContext = vm;
        }

        private MainWindow GetMainWindow()
        {
            return Window.GetWindow(this) as MainWindow;
        }

        #region ===== IPageNavigator =====

        /// <summary>
        /// called when enter page
        /// </summary>
        /// <returns></returns>
        public bool Enter()
        {
            // initial video channels
            List<FeedGroup> feedGroups = new List<FeedGroup>();

            feedGroups.Add(new FeedGroup(0, "All Videos"));
            feedGroups.Add(new FeedGroup(-1, "My Videos"));
            feedGroups.Add(new FeedGroup(-2, "Favourite Videos"));
            // ClassNames is read by the same index as ClassIDs.
            for (int i = 0; i < Account.Instance.ClassIDs.Count; i++)
                feedGroups.Add(new FeedGroup(Account.Instance.ClassIDs[i], Account.Instance.ClassNames[i]));

            // bind class list
            this.listFeedGroup.ItemsSource = feedGroups;
            // Selecting index 0 raises SelectionChanged, which starts loading All Videos.
            if (feedGroups.Count > 0)
                this.listFeedGroup.SelectedIndex = 0;

            return true;
        }

        public void Entered()
        {
            this.IsEnabled = true;

            // handle auto playing
            if (app.AutoVideoID > 0)
            {
                // The lookup waits for the videos that Enter started loading, if the page is
                // still shown then.
                if (feedsWorker.IsBusy)
                {
                    feedsWorker.RunWorkerCompleted += (s0, e0) => { if (this.IsEnabled) Entered(); };
                    return;
                }
                // Only videos already in vm.Feeds are searched; with no match SelectedFeed becomes
                // null.
                app.SelectedFeed = vm.Feeds.Where(feed => feed.VideoID == app.AutoVideoID).FirstOrDefault();
                GetMainWindow().GoToPage("watch");
            }
        }

        /// <summary>
        /// called when leave page
        /// </summary>
        /// <param name="next"></param>
        /// <returns>false will cancel the leave</returns>
        public bool Leave(bool next)
        {
            // clear channel selection
            if (!next)
                this.listFeedGroup.SelectedIndex = -1;

            this.IsEnabled = false;

            return true;
        }

        #endregion ===== IPageNavigator =====

        private void Feed_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image)
            {
                // FeedTemplate binds Tag to the Feed item itself.
                Feed feed = (sender as Image).Tag as Feed;

                app.SelectedFeed = feed;
                GetMainWindow().GoToPage("watch");
            }
        }

        private void txtAllVideos_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// load feeds selected feed group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listFeedGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Leave sets the index to -1 to clear the selection, and that must not start a load.
            if (this.listFeedGroup.SelectedIndex < 0)
                return;

            // Clearing at once stops the previous channel's videos from showing while the new ones
            // load.
            this.vm.Feeds = new BindingList<Feed>();

            List<Feed> feeds = new List<Feed>();

            // use background thread for get list of videos; each load has its own worker and
            // FeedAPI, so a load that a newer one replaced shows nothing and leaves the newer
            // cursor alone
            BackgroundWorker worker = feedsWorker = new BackgroundWorker();
            FeedAPI feedAPI = api = new FeedAPI();

            // get needed parameters for getFeed request
            int selectedFeedGroupIndex = this.listFeedGroup.SelectedIndex;
            int feedGroupID = 0;
            // The fixed groups are chosen by list position (0 to 2), so only class entries use
            // FeedGroup.ID. Both values are read here because DoWork cannot touch the ListBox.
            if (selectedFeedGroupIndex > 2)
            {
                FeedGroup feedGroup = this.listFeedGroup.SelectedItem as FeedGroup;
                feedGroupID = feedGroup.ID;
            }

            worker.DoWork += (s0, e0) =>
            {
                // get videos
                if (selectedFeedGroupIndex == 0)  // all video
                    feeds = feedAPI.GetAllFeeds();
                else if (selectedFeedGroupIndex == 1)  // my video
                    feeds = feedAPI.GetMyFeeds();
                else if (selectedFeedGroupIndex == 2)  // my favorite video
                    feeds = feedAPI.GetFavouriteFeeds();
                else   // my class
                    feeds = feedAPI.GetClassFeeds(feedGroupID);
            };

            // The worker was started on the UI thread, so this handler runs there and may update
            // bound view model properties.
            worker.RunWorkerCompleted += (s0, e0) =>
            {
                if (worker != feedsWorker)
                    return;
                // A failed load is reported and leaves the list empty.
                if (e0.Error != null)
                    app.HandleException(e0.Error, "GetFeeds", GetMainWindow());

                // bind all videos to screen
                this.vm.Feeds = new BindingList<Feed>(feeds);

                // An empty NextURL means there is no further page, and the DataTrigger then
                // collapses "Load more".
                this.vm.HasMoreFeed = api.NextURL != "";
                this.vm.LoadFeedThumbnails();
            };

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The request runs on the UI thread and its results are appended, so videos already listed
        /// stay in place.
        /// </summary>
        private void txtLoadMore_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // get next list of videos
            List<Feed> feeds = api.LoadMore();

            // add to result
            foreach (Feed feed in feeds)
            {
                this.vm.Feeds.Add(feed);
            }

            this.vm.HasMoreFeed = api.NextURL != "";
            this.vm.LoadFeedThumbnails();
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
