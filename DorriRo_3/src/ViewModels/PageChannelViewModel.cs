/*
 * Holds a channel page's feed list and a more-feeds flag, and fills in missing feed thumbnails.
 * LoadFeedThumbnails loads one placeholder image from the app's resources on first use, keeps it
 * in a field, and passes it to LoadThumbnail on each feed whose Thumbnail is still null.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using DorriRo_SDK.Models;
using DorriRo_SDK.Utils;

namespace DorriRo_3.ViewModels
{
public class PageChannelViewModel : NotifyPropertyChanged
{
    BindingList<Feed> feeds = new BindingList<Feed>();
    public BindingList<Feed> Feeds
    {
        get { return feeds; }
        set
        {
            feeds = value;
            OnPropertyChanged("Feeds");
        }
    }

    BitmapImage noImage = null;
    public BitmapImage NoImage
    {
        get { return noImage; }
    }

    bool hasMoreFeed = false;
    /// <summary>
    /// Hidden rather than Collapsed, so the control keeps its layout space while no more feeds
    /// exist.
    /// </summary>
    public Visibility LoadMoreVisibility
    {
        get {
            if (!hasMoreFeed)
                return Visibility.Hidden;
            else
                return Visibility.Visible;
        }
    }
    public bool HasMoreFeed
    {
        get { return hasMoreFeed; }
        set
        {
            hasMoreFeed = value;
            // LoadMoreVisibility is computed from this flag and has no setter, so the flag's
            // setter raises its change too.
            OnPropertyChanged("LoadMoreVisibility");
            OnPropertyChanged("HasMoreFeed");
        }
    }

    public PageChannelViewModel()
    {
    }

    public void LoadFeedThumbnails()
    {
        if (noImage == null)
        {
            App app = Application.Current as App;
            noImage = ImageUtils.LoadBitmapResource(app.AppName, "Portfolio/No_Image.jpg");
        }

        foreach (Feed feed in feeds)
        {
            if (feed.Thumbnail == null)
                feed.LoadThumbnail(noImage);
        }
    }
}
}
