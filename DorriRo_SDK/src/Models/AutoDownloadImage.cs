using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Media.Imaging;
using DorriRo_SDK.Utils;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// A picture kept in a local file and fetched from its URL when the file is missing, unless noDownload
    /// is set (a locked story, or one not usable offline).
    /// </summary>
    public class AutoDownloadImage : NotifyPropertyChanged
    {
        private string url;
        private string localFile;
        private bool noDownload;

        private BitmapSource image;
        public BitmapSource Image
        {
            get { return image; }
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }

        public AutoDownloadImage(string url, string localFile, bool noDownload)
        {
            this.url = url;
            this.localFile = localFile;
            this.noDownload = noDownload;
        }

        public AutoDownloadImage(BitmapSource image)
        {
            this.image = image;
        }

        /// <summary>
        /// Returns false when there is no picture to show.
        /// </summary>
        public bool Load()
        {
            if (localFile == null)
            {
                return image != null;
            }
            try
            {
                if (!File.Exists(localFile) && !noDownload && !string.IsNullOrEmpty(url))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(localFile));
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(url, localFile);
                    }
                }
                if (File.Exists(localFile))
                {
                    Image = ImageUtils.LoadImage(localFile);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Image " + url + ": " + ex.Message);
            }
            return false;
        }
    }

    /// <summary>
    /// Loads a list of pictures one after another on a background thread.
    /// </summary>
    public class AutoDownloadImageCollection
    {
        private int run = 0;

        public List<AutoDownloadImage> Images { get; set; }

        /// <summary>
        /// Shown for a picture that cannot be had.
        /// </summary>
        public BitmapSource PhotoUnknown { get; set; }

        public AutoDownloadImageCollection()
        {
            Images = new List<AutoDownloadImage>();
        }

        /// <summary>
        /// Stops the loading already running; reload false keeps the pictures already loaded.
        /// </summary>
        public void StartLoadingImages(bool reload = true)
        {
            var images = Images.ToList();
            var unknown = PhotoUnknown;
            int thisRun = ++run;
            new Thread(() =>
            {
                foreach (var image in images)
                {
                    if (thisRun != run)
                    {
                        return;
                    }
                    if (image != null && (reload || image.Image == null) && !image.Load() && unknown != null)
                    {
                        image.Image = unknown;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void StopLoadingImages()
        {
            run++;
        }
    }
}
