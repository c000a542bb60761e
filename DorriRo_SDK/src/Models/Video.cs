/*
 * Holds a video's ID, like state and whether it can be deleted; only LikeCount raises a change
 * notification, so bound views follow only that value.
 */
namespace DorriRo_SDK.Models
{
    public class Video : NotifyPropertyChanged
    {
        public int ID { get; set; }

        private int likeCount;
        public int LikeCount
        {
            get { return likeCount; }
            set
            {
                likeCount = value;
                OnPropertyChanged("LikeCount");
            }
        }

        public bool Liked { get; set; }
        public bool Deletable { get; set; }
    }
}
