using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// A published video in a channel, with its project and cast.
    /// </summary>
    public class Feed : NotifyPropertyChanged
    {
        public RemoteProject Project { get; set; }
        /// <summary>
        /// "Speak" for a Speak project; other values are Act projects.
        /// </summary>
        public string ProjectType { get; set; }
        public string ThumbURL { get; set; }
        public DateTime When { get; set; }
        public int Comments { get; set; }
        public int VideoID { get; set; }
        public List<string> Members { get; set; }
        public List<FeedCasting> Castings { get; private set; }

        public Feed()
        {
            Members = new List<string>();
            Castings = new List<FeedCasting>();
        }

        private BitmapSource thumbnail;
        public BitmapSource Thumbnail
        {
            get { return thumbnail; }
            set
            {
                thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// The picture downloads by itself; noImage shows when it cannot be had.
        /// </summary>
        public void LoadThumbnail(BitmapImage noImage)
        {
            try
            {
                var image = new BitmapImage(new Uri(ThumbURL));
                image.DownloadFailed += (s, e) => Thumbnail = noImage;
                Thumbnail = image;
            }
            catch (Exception)
            {
                Thumbnail = noImage;
            }
        }
    }

    public class FeedCasting
    {
        public string FullName { get; set; }
        public string PhotoUrl { get; set; }
        public AutoDownloadImage Photo { get; set; }
    }
}
