/*
 * Holds one effect script with its category, a thumbnail loaded from an image file, an ID built
 * from the script path, and a border brush that follows a selection flag.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace NewsMaker2.Models
{
    // model class for effect
    public class Effect
    {
        private bool isSelected;
        private string scriptID;

        public string ScriptFile { get; set; }
        public BitmapSource Thumbnail { get; set; }

        private string category = "";
        public string Category { get { return category; } }
        public string ScriptID  { get { return scriptID; } }

        public Effect(string scriptFile, string thumbFile, string catName)
        {
            ScriptFile = scriptFile;

            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri(thumbFile);
            bitmap.EndInit();
            // Freezing makes the bitmap read-only, so WPF can use it from threads other than the
            // one that loaded it.
            bitmap.Freeze();
            Thumbnail = bitmap;

            var parts = scriptFile.Split(new char[] { '\\', '/' } );
            // The ID is the parent folder and file name, so "...\fx\news\intro.js" gives
            // "news/intro.js"; a path with no separator throws, because index -1 is read.
            scriptID = parts[parts.Length - 2] + "/" + parts[parts.Length - 1];
            this.category = catName;
        }


        public Brush BorderBrush {
            get {
                if (!isSelected)
                    return Brushes.LightGray;
                else
                    return Brushes.DarkRed;
            }
        }


    }
}
