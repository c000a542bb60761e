using System.Windows.Media.Imaging;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// Who plays a character: a classmate (RemoteUserName) or someone named only (ActorName), with a photo.
    /// </summary>
    public class Casting : NotifyPropertyChanged
    {
        public Character Character { get; set; }
        public string RemoteUserName { get; set; }
        /// <summary>
        /// Where the photo taken for this casting is saved.
        /// </summary>
        public string PhotoFile { get; set; }

        public Casting()
        {
            RemoteUserName = "";
        }

        private string actorName = "";
        public string ActorName
        {
            get { return actorName; }
            set
            {
                actorName = value;
                OnPropertyChanged("ActorName");
            }
        }

        private object photo;
        public BitmapSource Photo
        {
            get { return (BitmapSource)photo; }
            set
            {
                photo = value;
                OnPropertyChanged("Photo");
            }
        }

        private AutoDownloadImage autoImage;
        /// <summary>
        /// A classmate's picture still loading; Photo follows it once loaded.
        /// </summary>
        public AutoDownloadImage AutoImage
        {
            get { return autoImage; }
            set
            {
                autoImage = value;
                value.PropertyChanged += (s, e) => Photo = value.Image;
            }
        }
    }
}
