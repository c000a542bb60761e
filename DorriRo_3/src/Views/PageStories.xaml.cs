/*
 * Story selection page that loads the story list, colours its tiles and sends a chosen story into
 * the Act, Spell, Listen or Speak flow. The main window drives it through Enter, Entered, Leave
 * and Resume. Entered starts a background poll for invited projects and a one-second timer, and
 * Leave stops both and disables the page. When the poll completes it hands its list to
 * incomingProjects, and the timer turns a non-empty list into a doorbell sound and a sliding
 * notice; clicking the notice opens the first invited project. Scrolling the story strip
 * cross-fades four background layers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using DorriRo_3.ViewModels;
using DorriRo_3.Utils;
using DorriRo_3.Views.Dialogs;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


namespace DorriRo_3.Views
{
    public partial class PageStories : UserControl, IPageNavigator
    {
        public DorriRo_3.ViewModels.PageStoriesViewModel ViewModel { get { return vm; } }
        private App app { get { return Application.Current as App; } }
        /// <summary>
        /// mode holds the last activity name passed to SelectActivity, and the branches there
        /// compare it against exact strings such as Act and Spell.
        /// </summary>
        private String mode = "";
        private PageStoriesViewModel vm = new PageStoriesViewModel();
        private MediaPlayer soundPlayer = new MediaPlayer();
        /// <summary>
        /// Holds the invited projects from the last completed poll. The timer and the notice click
        /// read element 0, and Leave empties the list.
        /// </summary>
        List<RemoteProject> incomingProjects = new List<RemoteProject>();
        BackgroundWorker workerPoll = new BackgroundWorker();
        String DoorBellFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Audio", "doorbell.mp3"); }
        }
        /// <summary>
        /// Time of the last doorbell, which each tick compares against a 10 second gap.
        /// StartNotification overwrites it before the timer starts.
        /// </summary>
        DateTime lastNotiTime = DateTime.Now.AddHours(-1);

        DispatcherTimer notiTimer = new DispatcherTimer();

        public PageStories()
        {
            this.DataContext = vm;
            InitializeComponent();
            // Cancellation lets Leave stop the poll loop, and RunWorkerCompleted decides whether
            // to keep the result and poll again.
            workerPoll.WorkerSupportsCancellation = true;
            workerPoll.WorkerReportsProgress = true;
            workerPoll.DoWork += new DoWorkEventHandler(workerPoll_DoWork);
            workerPoll.RunWorkerCompleted += workerPoll_RunWorkerCompleted;

            notiTimer.Interval = TimeSpan.FromSeconds(1);
            notiTimer.Tick += notiTimer_Tick;
        }

        void notiTimer_Tick(object sender, EventArgs e)
        {
            // Rings only when invitations are waiting and more than 10 seconds have passed since
            // lastNotiTime, then stops the timer, so each StartNotification call gives at most one
            // notice. StartNotification sets lastNotiTime 7 seconds back, so the first ring comes
            // about 3 seconds after start.
            if ((this.incomingProjects.Count > 0) && (DateTime.Now > lastNotiTime.AddSeconds(10))) // adjustable for testing
            {
                lastNotiTime = DateTime.Now;
                soundPlayer.Open(new Uri(DoorBellFile));
                soundPlayer.Play();
                // The notice names only the owner of the first invited project and shows the
                // generic unknown photo.
                vm.InviterName = incomingProjects[0].OwnerFullName;
                vm.InviterPhoto = Account.Instance.PhotoUnknown;
                ShowNoti();
                StopNotification();
            }
        }

        MainWindow GetMainWindow()
        {
            return Window.GetWindow(this) as MainWindow;
        }
        /// <summary>
        /// Returns the CreationDateString of the project with the latest CreationDate, or an empty
        /// string for an empty list. The comparison is strict, so on equal dates the first project
        /// found wins.
        /// </summary>
        private string GetCreatedAfter(List<RemoteProject> projects)
        {
            string after = "";
            DateTime mostRecent = DateTime.MinValue;
            foreach (RemoteProject rp in projects)
            {
                if (rp.CreationDate > mostRecent)
                {
                    mostRecent = rp.CreationDate;
                    after = rp.CreationDateString;
                }
            }
            return after;
        }

        string createdAfter = "";
        private void workerPoll_DoWork(object sender, DoWorkEventArgs e)
        {
            ProjectAPI projectAPI = new ProjectAPI(Account.Instance.Token);
            // Starting lastTime 5 seconds back makes the first request come about 5 seconds after
            // the poll starts. After that, requests are 10 seconds apart, and the 100 ms sleep
            // means cancellation is checked often.
            DateTime lastTime = DateTime.Now.AddSeconds(-5);

            while (!workerPoll.CancellationPending)
            {
                System.Threading.Thread.Sleep(100);
                if ((DateTime.Now - lastTime).TotalSeconds < 10) // adjustable for testing
                    continue;
                lastTime = DateTime.Now;
                try
                {
                    // e.Result keeps the latest list, even an empty one, and the loop ends once a
                    // request returns at least one invitation. A failed request is traced and
                    // tried again on the next 10 second round.
                    e.Result = projectAPI.GetInvitedProjects();
                    if (((List<RemoteProject>)e.Result).Count > 0)
                        break;
                }
                catch (Exception ex) { Trace.WriteLine(ex.ToString()); };
            }
        }

        /// <summary>
        /// A poll cancelled by a refused move that ends after the page was taken back starts again.
        /// Invitations polled after Leave are dropped with the poll.
        /// </summary>
        private void workerPoll_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Results are ignored once the page is disabled, which Leave does before the worker
            // finishes.
            if (this.IsEnabled && e.Error == null && e.Result != null)
                this.incomingProjects = (List<RemoteProject>)e.Result;
            if (this.IsEnabled && this.incomingProjects.Count == 0)
                workerPoll.RunWorkerAsync();
        }

        /// <summary>
        /// Gives each selectable story a pastel background and a matching dark brush by position,
        /// cycling every six stories. Stories with the Arrow cursor, which the click handler treats
        /// as inert, get gray instead. The index advances past gray stories too, so story 7 (index
        /// 6) gets colour 0 whatever came before it.
        /// </summary>
        private void GenerateBackgroundBrushes(List<Story> stories)
        {
            // colors
            Color dusk = Color.FromRgb(205, 169, 245);
            Color cream = Color.FromRgb(249, 235, 180);
            Color pink = Color.FromRgb(248, 187, 184);
            Color rose = Color.FromRgb(248, 184, 204);
            Color green = Color.FromRgb(194, 248, 185);
            Color blue = Color.FromRgb(182, 205, 249);

            Color deepBlue = Color.FromRgb(86, 0, 231);
            Color deepYellow = Color.FromRgb(231, 136, 24);
            Color deepOrange = Color.FromRgb(231, 136, 24);
            Color deepPink = Color.FromRgb(230, 75, 150);
            Color deepGreen = Color.FromRgb(90, 175, 100);
            Color deepPurple = Color.FromRgb(80, 90, 250);

            Color[] colors = { dusk, cream, pink, rose, green, blue };
            Color[] darks = { deepBlue, deepYellow, deepOrange, deepPink, deepGreen, deepPurple };
            int index = 0;

            foreach (Story story in stories)
            {
                if (story.Cursor == Cursors.Arrow)
                {
                    story.BackgroundBrush = Brushes.LightGray;
                    story.DarkBrush = Brushes.DarkGray;
                }
                else
                {
                    story.BackgroundBrush = new SolidColorBrush(colors[index]);
                    story.DarkBrush = new SolidColorBrush(darks[index]);
                }
                index = (index + 1) % colors.Length;
            }
        }
        public bool Enter()
        {
            try
            {
                // Offline mode always reloads the offline stories with an empty token and shows a
                // guest identity.
                if (app.OfflineMode)
                {
                    StoryAPI storyAPI = new StoryAPI("");
                    app.Stories = storyAPI.GetStoriesOffline();
                    vm.UserName = "Guest";
                    vm.UserPhoto = Account.Instance.PhotoUnknown;
                }
                else
                {
                    // Online, stories are fetched only when the list is empty, which is the case
                    // on first entry and after Leave(false) has cleared it.
                    if (app.Stories.Count == 0)
                    {
                        MainWindow mw = GetMainWindow();
                        // The loading work runs on the UI thread through Dispatcher.Invoke. A
                        // false result from the waiting dialog ends Enter with false.
                        bool result = mw.ShowWaitingDialog("Loading stories", () =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                StoryAPI storyAPI = new StoryAPI(Account.Instance.Token);
                                List<Story> stories = storyAPI.GetStories();
                                app.Stories = stories;
                                UserAPI userAPI = new UserAPI(Account.Instance.Token);
                                app.Classes = userAPI.GetFriends(app.MyAppTempDir, Account.Instance.UserName);
                            }));
                        });
                        if (!result)
                        {
                            return false;
                        }
                    }
                    vm.UserName = Account.Instance.FullName;
                    vm.UserPhoto = Account.Instance.Photo;
                }
                GenerateBackgroundBrushes(app.Stories);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the story or friend requests, is reported
                // through the app and entry is refused.
                app.HandleException(ex, "Stories_Enter", GetMainWindow());
                return false;
            }
        }

        public void RefreshWelcomeUser()
        {
            vm.UserName = Account.Instance.FullName;
            vm.UserPhoto = Account.Instance.Photo;
        }
        public void Entered()
        {
            this.IsEnabled = true;

            // FirstOrDefault leaves SelectedStory null when no story has the AutoStory file ID,
            // and that skips the auto activity below.
            if (app.AutoStory != "") // auto story, enter from the first project
                app.SelectedStory = app.Stories.Where(story => story.FileID == app.AutoStory).FirstOrDefault();
            // AutoActivity, with its story found, takes precedence over AutoChannel.
            if (app.AutoActivity != "" && app.SelectedStory != null) // auto story, enter from activity
                this.SelectActivity(app.AutoActivity);
            else if (app.AutoChannel) // auto channel, enter from channel
                GetMainWindow().GoToPage("channel");

            // An online user with a blank full name is asked for account details first. The
            // welcome is refreshed only if that dialog returns true.
            if ((Account.Instance.FullName.Trim() == "") && !app.OfflineMode)
            {
                AccountDialog dialog = new AccountDialog();
                bool? result = dialog.ShowDialog();
                if (result == true)
                    RefreshWelcomeUser();
            }

            workerPoll.RunWorkerAsync();
            StartNotification();
            SlideWelcome();
        }
        public bool Leave(bool next)
        {
            vm.StopLoadingImages();
            // CancelAsync only asks the loop to stop, so the completion can still arrive later.
            // Setting IsEnabled false below makes that handler drop the result and not restart.
            if (workerPoll.IsBusy)
                workerPoll.CancelAsync();

            StopNotification();
            incomingProjects.Clear();

            this.IsEnabled = false;
            // Both values of next return true. When next is false the story list is also cleared,
            // so the following Enter fetches it again.
            if (!next)
            {
                app.Stories.Clear();
                return true;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Takes the page back after a move away from it was refused: Leave had disabled it and
        /// stopped the poll and the notice, and Entered, with its auto activity, is not run again.
        /// </summary>
        public void Resume()
        {
            this.IsEnabled = true;
            if (!workerPoll.IsBusy)
                workerPoll.RunWorkerAsync();
            StartNotification();
        }

        public void StopNotification()
        {
            notiTimer.Stop();
        }

        public void StartNotification()
        {
            lastNotiTime = DateTime.Now.AddSeconds(-7);
            notiTimer.Start();
        }

        /// <summary>
        /// Runs the story download inside a modal progress form owned by the main window, and
        /// always returns true once the form closes.
        /// </summary>
        public bool DownloadStory(Story story, string activity)
        {
            ProgressForm form = new ProgressForm("Download Story", "Downloading story, please wait...");
            form.Work += () =>
            {
                story.DownloadFiles(form.Worker, Account.Instance.Token, activity);
            };
            form.Owner = GetMainWindow();
            form.ShowDialog();
            return true;
        }

        public void SelectActivity(String activity)
        {
            Story story = app.SelectedStory;
            mode = activity;

            // Logging failures in either branch are only traced and never stop the activity.
            ActivityAPI logAPI = new ActivityAPI(Account.Instance.Token, AutoUpdate.Instance.GetCurrentVersion());

            if (mode == "Act")
            {
                // Act first asks for a project, and nothing further happens unless that dialog
                // returns true.
                ProjectDialog dialog = new ProjectDialog(app.Stories, app.SelectedStory, 0);
                dialog.Owner = GetMainWindow();
                bool? result = dialog.ShowDialog();
                if (result == true)
                {
                    bool success = true;
                    if (!app.OfflineMode) // online
                    {
                        try
                        {
                            logAPI.Log(mode.ToLower(), app.SelectedStory.ID, "");
                        }
                        catch (Exception e) { Trace.WriteLine(e.Message); }

                        // When OfflineToCloud is set, the project is saved to the cloud before the
                        // download. success then comes only from DownloadStoryAndProject.
                        if (dialog.OfflineToCloud)
                            GetMainWindow().SaveProjectToCloud(dialog.SelectedProject);
                        success = GetMainWindow().DownloadStoryAndProject(dialog.SelectedProject);
                    }
                    else //offline
                    {
                        // Offline, the story XML and the project are loaded locally. A failure is
                        // reported and keeps the page from moving to casting.
                        try
                        {
                            Project project = dialog.SelectedProject;
                            story.LoadXML();
                            project.Load(Account.Instance.PhotoUnknown);
                        }
                        catch (Exception e) { app.HandleException(e, "Load Project", GetMainWindow()); success = false; }

                    }
                    if (success)
                    {
                        // The chosen project becomes current only on success, just before the
                        // casting page opens.
                        app.CurrentProject = dialog.SelectedProject;
                        GetMainWindow().GoToPage("casting");
                    }

                }
            }
            else // Spell, Listen, Speak activities
            {
                // Spell, Listen and Speak download the story for that activity only when online;
                // offline they go straight on.
                if (!app.OfflineMode)
                {
                    DownloadStory(story, mode);
                    try
                    {
                        logAPI.Log(mode.ToLower(), app.SelectedStory.ID, "");
                    }
                    catch (Exception e) { Trace.WriteLine(e.Message); }
                }
                
                if (mode == "Spell")
                {
                    try
                    {
                        // Spell loads the game data before the learn page opens. A load failure is
                        // reported and the page stays where it is.
                        story.LoadGame();
                        GetMainWindow().GoToPage("learn");
                    }
                    catch (Exception e) { app.HandleException(e, "Spell", GetMainWindow()); }
                }
                else if (mode == "Listen")
                {
                    GetMainWindow().GoToPage("listen");
                }
                else if (mode == "Speak")
                {
                    GetMainWindow().GoToPage("speak");
                }
            }
        }

        private void gridStory_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Each story tile carries its Story in Tag. The selection is recorded even for an
            // Arrow-cursor tile, which then opens no dialog.
            app.SelectedStory = (sender as Grid).Tag as Story;
            Story story = app.SelectedStory;
            if (story.Cursor == Cursors.Arrow)
                return;
            ActivityDialog dialog = new ActivityDialog(app.SelectedStory);
            dialog.Owner = GetMainWindow();
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // The dialog's Choice is passed on unchanged, so it has to match one of the names
                // SelectActivity checks.
                this.SelectActivity(dialog.Choice);
            }
        }
        private void SlideWelcome()
        {
            Storyboard sb = Resources["sbWelcome"] as Storyboard;
            sb.Begin(this);
        }
        private void ShowNoti()
        {
            Storyboard sb = Resources["sbNotiShow"] as Storyboard;
            sb.Begin(this);
        }
        private void HideNoti()
        {
            Storyboard sb = Resources["sbNotiHide"] as Storyboard;
            sb.Begin(this);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The strip scrolls in 1200 px periods: a 400 px hold, then an 800 px fade. Layer
            // linearIndex % 4 stays at opacity 1 during the hold and then fades out while the next
            // layer fades in; all other layers are 0. For offset 2000, linearIndex is 1 and the
            // fade is (2000 - 1200 - 400) / 800 = 0.5, so layers 1 and 2 are each at 0.5.
            double width = 800;
            double margin = 400;
            double full = width + margin;

            double offset = e.HorizontalOffset;
            int linearIndex = (int)(offset / full);
            double[] opacities = new double[4];
            for (int i = 0; i < 4; i++)
            {
                double first = linearIndex * full;
                if (i == linearIndex % 4)
                {
                    if (offset <= first + margin)
                        opacities[i] = 1;
                    else
                        opacities[i] = 1 - ((offset - first - margin) / width);
                }
                else if (i == (linearIndex + 1) % 4)
                {
                    if (offset > (first + margin))
                        opacities[i] = ((offset - first - margin) / width);
                    else
                        opacities[i] = 0;
                }
                else
                    opacities[i] = 0;
            }
            // The storyboard is stopped and rewound so that each scroll event restarts it with new
            // To values. Its first four children must be DoubleAnimations in layer order.
            Storyboard sb = Resources["sbBackgroundFade"] as Storyboard;
            sb.Stop(this);
            sb.Seek(this, TimeSpan.FromSeconds(0), System.Windows.Media.Animation.TimeSeekOrigin.BeginTime);
            for (int i = 0; i < 4; i++)
            {
                DoubleAnimation da = sb.Children[i] as DoubleAnimation;
                da.To = opacities[i];
            }
            sb.Begin(this);
        }

        private void gridNoti_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HideNoti();
            // open project
            if (incomingProjects.Count > 0)
            {
                // A failed open request is only traced, and the projects dialog still opens on the
                // first invited project's ID.
                try
                {
                    ProjectAPI projectAPI = new ProjectAPI(Account.Instance.Token);
                    projectAPI.OpenProject(incomingProjects[0]);
                }
                catch (Exception ex) { Trace.WriteLine(ex.ToString()); }
                GetMainWindow().ShowProjectsDialog(incomingProjects[0].ProjectID);
            }
        }

        /// <summary>
        /// Reports every key as unhandled.
        /// </summary>
        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
