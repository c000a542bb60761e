/*
 * Backs a project picker: Loading flags a fetch in progress, and Projects is a BindingList, so a
 * bound list follows adds and removals as well as a replaced list.
 */
using System.ComponentModel;
using DorriRo_SDK.Models;

namespace DorriRo_3.ViewModels
{
    public class ProjectDialogViewModel : NotifyPropertyChanged
    {
        private bool loading = false;
        public bool Loading
        {
            get { return loading; }
            set { loading = value; OnPropertyChanged("Loading"); }
        }

        private BindingList<Project> projects = new BindingList<Project>();
        public BindingList<Project> Projects
        {
            get { return projects; }
            set { projects = value; OnPropertyChanged("Projects"); }
        }
    }
}
