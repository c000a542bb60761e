/*
 * Fills in actor photos for castings that are linked to a remote user, taking them from the member
 * lists of the classes the application already holds. Pictures that are already downloaded are
 * copied at once; the rest are queued in one shared collection, and its loading starts only after
 * every casting has been checked.
 */
using DorriRo_SDK.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using BranoVio;
using System.Windows;

namespace DorriRo_3.ViewModels
{
    public class PageCastingViewModel : NotifyPropertyChanged
    {
        private App app
        {
            get
            {
                return App.Current as App;
            }
        }

        private List<Casting> castings = new List<Casting>() { };
        public List<Casting> Castings
        {
            get { return castings; }
            set
            {
                castings = value;
                OnPropertyChanged("Castings");
            }
        }

        public void LoadRemoteCastingPhotos()
        {
            AutoDownloadImageCollection collection = new AutoDownloadImageCollection() { PhotoUnknown = DorriRo_SDK.Account.Instance.PhotoUnknown };

            foreach (Casting casting in Castings)
            {
                if (casting.RemoteUserName != "")
                {
                    // Classes are searched in order, and the break stops at the first class
                    // holding the user, so a user listed in two classes is matched once; usernames
                    // compare case-insensitively.
                    foreach (RemoteClass cls in app.Classes)
                    {
                        List<RemoteUser> members = cls.Members;
                        RemoteUser user = members.FindAll(u => u.Username.ToLower() == casting.RemoteUserName.ToLower()).FirstOrDefault();
                        if (user != null)
                        {
                            if (user.AutoImage.Image == null)
                            {
                                casting.AutoImage = user.AutoImage;
                                collection.Images.Add(casting.AutoImage);
                            }
                            else
                                casting.Photo = user.AutoImage.Image;
                            break;
                        }
                    }
                }
            }

            collection.StartLoadingImages();
        }

    }
}
