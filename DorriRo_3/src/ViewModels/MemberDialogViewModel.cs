/*
 * Backs a dialog that picks a class member for a casting: choosing a class loads its members'
 * pictures in the background, and choosing a user copies that user's name, picture and username
 * into the casting given to the constructor. One image collection is reused for every class, so
 * each new class selection first stops the loading started by the previous one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorriRo_SDK.Utils;
using DorriRo_SDK.Models;

namespace DorriRo_3.ViewModels
{
    public class MemberDialogViewModel : NotifyPropertyChanged
    {
        private App app
        {
            get
            {
                return App.Current as App;
            }
        }

        private List<RemoteClass> classes = new List<RemoteClass>();
        public List<RemoteClass> Classes
        {
            get { return classes; }
            set
            {
                classes = value;
                OnPropertyChanged("Classes");
            }
        }

        private RemoteClass selectedClass = null;

        private AutoDownloadImageCollection autoCollection = new AutoDownloadImageCollection();

        /// <summary>
        /// Setting null only stops loading and leaves the previous image list in the collection;
        /// otherwise the list is replaced by the members' AutoImage objects, in member order,
        /// before loading restarts.
        /// </summary>
        public RemoteClass SelectedClass
        {
            set
            {
                selectedClass = value;
                OnPropertyChanged("SelectedClass");

                autoCollection.StopLoadingImages();

                if (selectedClass != null)
                {
                    autoCollection.Images = selectedClass.Members.Select(member => member.AutoImage).ToList();
                    autoCollection.StartLoadingImages();
                }
            }
            get { return selectedClass; }
        }

        private bool loading = false;

        public bool Loading
        {
            get { return loading; }
            // Raises only LoadingVisibility, the property the view binds to; Loading itself sends
            // no change notice.
            set
            {
                loading = value;
                OnPropertyChanged("LoadingVisibility");
            }
        }

        public Visibility LoadingVisibility
        {
            get
            {
                return loading ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Casting casting;
        public Casting Casting
        {
            get { return casting; }
            set { casting = value; }
        }

        /// <summary>
        /// Write-only: the view pushes the chosen user here, and the values go straight into the
        /// casting rather than being kept in this model.
        /// </summary>
        public RemoteUser SelectedUser
        {
            set
            {
                casting.ActorName = value.Fullname;
                casting.Photo = value.AutoImage.Image;
                casting.RemoteUserName = value.Username;
            }
        }

        public MemberDialogViewModel(Casting casting)
        {
            this.casting = casting;
            autoCollection.PhotoUnknown = DorriRo_SDK.Account.Instance.PhotoUnknown;
        }
    }
}
