using System.IO;
using DorriRo_SDK.Utils;

namespace DorriRo_SDK.Models
{
    /// <summary>
    /// A character of a story, with its picture.
    /// </summary>
    public class Character
    {
        public string Name { get; set; }
        public string ThumbURL { get; set; }
        public string ThumbFile { get; set; }
        public string CreditThumbFile { get; set; }
        public AutoDownloadImage AutoImage { get; set; }
        public int ThumbnailSize { get; set; }

        public Character()
        {
            ThumbURL = "";
            ThumbnailSize = 100;
        }

        /// <summary>
        /// Shows the picture in ThumbFile, when it is on disk.
        /// </summary>
        public void LoadThumbnail()
        {
            if (AutoImage == null)
            {
                AutoImage = new AutoDownloadImage(ThumbURL, ThumbFile, true);
            }
            if (File.Exists(ThumbFile))
            {
                AutoImage.Image = ImageUtils.LoadImage(ThumbFile);
            }
        }
    }
}
