/*
 * Holds what a stories page binds to: the filtered story list and the user's and inviter's names
 * and photos, with each setter raising a change notification for the bound view. Setting the story
 * list also restarts a shared picture loader on the new stories' images. StopLoadingImages lets
 * the view halt that loader when the page goes away.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using DorriRo_SDK.Models;

namespace DorriRo_3.ViewModels
{
    public class PageStoriesViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// One loader serves the whole life of the view model; only its Images list is replaced, so
        /// a stop on it halts whichever list is current.
        /// </summary>
        private AutoDownloadImageCollection autoCollection = new AutoDownloadImageCollection();

        private List<Story> filteredStories = new List<Story>();
        /// <summary>
        /// The stories shown; their pictures start loading as soon as the list is set.
        /// </summary>
        public List<Story> FilteredStories
        {
            get { return filteredStories; }
            set
            {
                filteredStories = value;
                OnPropertyChanged("FilteredStories");

                // The loader is stopped first so it does not go on with the old list while Images
                // is replaced.
                autoCollection.StopLoadingImages();
                autoCollection.Images = filteredStories.Select(story => story.AutoImage).ToList();
                autoCollection.StartLoadingImages();
            }
        }

        private string userName = "";
        public string UserName
        {
            get { return userName; }
            set { userName = value; OnPropertyChanged("UserName"); }
        }

        private BitmapSource userPhoto;
        public BitmapSource UserPhoto
        {
            get { return userPhoto; }
            set { userPhoto = value; OnPropertyChanged("UserPhoto"); }
        }

        private string inviterName = "";
        public string InviterName
        {
            get { return inviterName; }
            set { inviterName = value; OnPropertyChanged("InviterName"); }
        }

        private BitmapSource inviterPhoto;
        public BitmapSource InviterPhoto
        {
            get { return inviterPhoto; }
            set { inviterPhoto = value; OnPropertyChanged("InviterPhoto"); }
        }

        public void StopLoadingImages()
        {
            autoCollection.StopLoadingImages();
        }
    }
}
