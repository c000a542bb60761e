/*
 * Shows the user's projects so one can be opened, deleted or created, and hands the outcome back
 * through SelectedProject and OfflineToCloud once DialogResult is set. On load, a BackgroundWorker
 * gathers cloud projects from ProjectAPI, unless the app is offline, plus local "Guest" folders
 * under the save path. It filters them to the selected story when one was given and sorts them
 * newest first. The finished list reaches the view model when the worker completes, after which
 * the stories' auto images start downloading; closing the window stops that download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using System.IO;
using DorriRo_3.Views;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;
using System.ComponentModel;
using System.Diagnostics;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ProjectDialog.xaml
    /// </summary>
    public partial class ProjectDialog : Window
    {

        private App app = (App)Application.Current;
        private string choice = "";
        private ProjectAPI api;
        private BindingList<Project> projects = new BindingList<Project>();
        private Story selectedStory;
        private Project selectedProject;
        /// <summary>
        /// Set when the user agrees to move an offline project into their account while opening it.
        /// </summary>
        private bool offlineToCloud = false;
        private BackgroundWorker worker = new BackgroundWorker();
        private ProjectDialogViewModel vm = new ProjectDialogViewModel();
        private List<Story> stories;
        /// <summary>
        /// A cloud project whose ID matches gets IsHighlighted set; offline projects are never
        /// highlighted by it.
        /// </summary>
        private long highlightProjectID;
        private AutoDownloadImageCollection autoCollection = new AutoDownloadImageCollection();

        public string Choice { get { return choice; } }
        public Project SelectedProject { get { return selectedProject; } }
        public bool OfflineToCloud { get { return offlineToCloud; } }

        /// <summary>
        /// stories is the pool that cloud and offline projects are matched against; a non-null
        /// selectedStory limits the list to that story's projects.
        /// </summary>
        public ProjectDialog(List<Story> stories, Story selectedStory = null, long highlightProjectID = 0)
        {
            InitializeComponent();

            // The API client is built with the account token that is current when the dialog is
            // constructed.
            api = new ProjectAPI(Account.Instance.Token);

            this.DataContext = vm;

            this.selectedStory = selectedStory;
            this.stories = stories;
            this.highlightProjectID = highlightProjectID;
        }

        /// <summary>
        /// Runs after DoWork, on the thread that started the worker. The list reaches the view
        /// model only here, so the binding first sees it once DoWork has filled it. An error that
        /// ended DoWork is shown.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            vm.Loading = false;
            if (e.Error != null)
                app.HandleException(e.Error, "Load Projects", this);
            vm.Projects = projects;

            // Each distinct auto image among the listed projects' stories is queued once.
            autoCollection.Images = projects.Select(project => project.Story.AutoImage).Distinct().ToList();
            autoCollection.StartLoadingImages(false);
        }

        /// <summary>
        /// Runs on the worker thread, so it builds into a local list before copying into the shared
        /// one.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<Project> loadedProjects = new List<Project>();

            // get and add cloud projects
            if (!app.OfflineMode) {
                List<RemoteProject> remoteProjects = api.GetProjects("");
                foreach (RemoteProject rp in remoteProjects) {

                    // With a story selected, cloud projects for any other story file are skipped.
                    if (selectedStory != null)
                        if (rp.StoryFile != selectedStory.FileName)
                            continue;

                    // skip project if it is 'speak' type project
                    if (rp.Name.EndsWith("- Speak"))
                        continue;

                    // A cloud project whose story file is not among the given stories is dropped
                    // rather than built without a Story.
                    Story story = stories.Where(s => s.FileName == rp.StoryFile).FirstOrDefault();
                    if (story == null)
                        continue;

                    // Cloud projects keep their local files in a folder named after their numeric
                    // project ID, which never starts with "Guest", so LoadOfflineProjects does not
                    // list them again.
                    string localPath = Path.Combine(Settings.Instance.SavePath, rp.ProjectID.ToString());
                    Project project = Project.FromRemote(rp, story, localPath);
                    if (rp.ProjectID == highlightProjectID)
                        project.IsHighlighted = true;

                    loadedProjects.Add(project);
                }
            }

            // Offline projects are added after the cloud ones into the same list, and only the
            // following sort decides the order.
            LoadOfflineProjects(loadedProjects);

            // sort by newest
            loadedProjects = loadedProjects.OrderBy(p => p.TimeModified).Reverse().ToList();

            projects.Clear();
            foreach (Project p in loadedProjects)
            {
                projects.Add(p);
            }
        }

        /// <summary>
        /// Adds to the list passed in, which hides the field of the same name. Each folder under
        /// the save path whose name starts with "Guest" is read with Project.FromLocal, and folders
        /// that yield null are skipped.
        /// </summary>
        private void LoadOfflineProjects(List<Project> projects)
        {
            string[] dirs = Directory.GetDirectories(Settings.Instance.SavePath);
            foreach (string dir in dirs) {
                string dirname = Path.GetFileName(dir);
                if (!dirname.StartsWith("Guest"))
                    continue;

                Project project = Project.FromLocal(stories, Path.Combine(Settings.Instance.SavePath, dirname));

                if (project != null) {
                    // With no selected story, every loaded project is kept; otherwise only those
                    // whose Story equals it by == are kept.
                    if ((selectedStory == null) || ((selectedStory != null) && (project.Story == selectedStory))) { 
                        projects.Add(project);
                    }
                }
            }
        }

        #region event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            vm.Loading = true;

            // The New Project button is offered only when the dialog was opened for a specific
            // story.
            if (selectedStory == null)
            {
                btnNewProject.Visibility = Visibility.Collapsed;
            }

            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // The loading flag set above stays on until RunWorkerCompleted clears it, which
            // happens even when DoWork throws.
            worker.RunWorkerAsync();
        }

        private void ProjectDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The delete icon carries its Project in Tag.
                Project project = (sender as Image).Tag as Project;
                MessageBoxResult res = MyDialog.ShowDialog(
                    "Delete Project",
                    "Are you sure you want to remove the project " + project.Name + "?",
                    MessageBoxButton.YesNo,
                    this);
                if (res == MessageBoxResult.Yes)
                {
                    // The cloud copy is removed before the list entry and the local folder; if
                    // that call throws, the outer catch reports it and the project stays listed.
                    if (project.RemoteProject != null)
                        api.RemoveProject(project.RemoteProject);
                    vm.Projects.Remove(project);

                    // remove local files
                    try
                    {
                        if (Directory.Exists(project.LocalPath))
                            Directory.Delete(project.LocalPath, true);
                    }
                    catch (Exception ex)
                    {
                        // A failed folder delete is only traced, since the project is already gone
                        // from the list.
                        Trace.WriteLine(ex.Message);
                    }
                }
                // Marks the routed click as handled so elements around the icon do not also
                // receive it.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                app.HandleException(ex, "Delete Project Error", this);
            }
        }

        private void ProjectOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The clicked row carries its Project in Tag.
                Project project = (sender as Grid).Tag as Project;
                Trace.WriteLine("open project: " + project.Name);
                if (project.RemoteProject != null) {				// cloudy projects?
                    try {
                        // A failed cloud open is only traced; the dialog still returns the
                        // project.
                        api.OpenProject(project.RemoteProject);
                    } catch (Exception ex) {
                        Trace.WriteLine(ex.ToString());
                    }
                }
                else {												// local projects?
                    if (!app.OfflineMode) {
                        // Asked only when online; offline, a local project opens without a prompt
                        // and stays local.
                        MessageBoxResult res = MyDialog.ShowDialog("Save Project", "Do you want to save this offline project to your account so that you can publish it?\nOnce this project is saved to your account, you will not be able to access it offline anymore.", MessageBoxButton.YesNo, this, 640);

                        if (res == MessageBoxResult.Yes) {
                            offlineToCloud = true;
                        }
                    }
                }

                selectedProject = project;
                // Setting DialogResult closes the modal dialog and gives the caller true; an
                // earlier exception skips it, is only traced, and leaves the dialog open.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message + "\r\n" + ex.ToString());
            }
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnNewProject_Click(object sender, RoutedEventArgs e)
        {
            if (!app.OfflineMode) {
                // Online, the new cloud project is named after the account's full name, or the
                // user name if that is empty, plus the current time.
                string name = Account.Instance.FullName;
                if (string.IsNullOrEmpty(name))
                    name = Account.Instance.UserName;
                string projname = name + " - " + DateTime.Now.ToString();
                // Uses the app-wide selected story rather than the one passed to the constructor.
                RemoteProject rp = api.CreateProject(app.SelectedStory.FileName, projname);
                string localPath = Path.Combine(Settings.Instance.SavePath, rp.ProjectID.ToString());
                Project project = Project.FromRemote(rp, app.SelectedStory, localPath);
                selectedProject = project;
            } else {
                // The "Guest" prefix is what LoadOfflineProjects looks for. The stamp has second
                // resolution, so two guest projects made in the same minute get their own folders.
                string projname = "Guest " + DateTime.Now.ToString("yyyy-MM-dd HHmmss");
                string localPath = Path.Combine(Settings.Instance.SavePath, projname);
                Project project = new Project(app.SelectedStory, localPath);
                project.Name = projname;
                // The new project is saved, then loaded, before it is returned.
                project.Save(false);
                project.Load(Account.Instance.PhotoUnknown);
                selectedProject = project;
            }

            this.DialogResult = true;
        }

        #endregion

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) {
                // Escape cancels the dialog the same way the Exit button does.
                this.DialogResult = false;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Stops the image downloads begun when loading finished, whether the dialog closes by
            // a choice, by Exit or by Escape.
            autoCollection.StopLoadingImages();
        }

    }
}
