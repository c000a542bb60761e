/*
 * Hosts every app page side by side in the columns of one wide grid and moves between them by
 * animating a horizontal scroll storyboard to the column of the page the view model reports as
 * current. Startup runs on a background worker that initializes the app, stops a second running
 * instance, offers an admin-only update, and then opens either the login page or the stories page
 * on the UI thread. Navigation calls the view model first, then collapses pages that share the
 * target column, then scrolls. The sbScroll Completed handler calls Entered on the page once it is
 * in view. Dialogs for projects, cloud saving, downloads and settings blur the window while they
 * are open and report errors after they close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DorriRo_3.Utils;
using DorriRo_3.Views;
using DorriRo_3.Views.Dialogs;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DorriRo_3.ViewModels;

namespace DorriRo_3
{
	/// <summary>
	/// MainWindow.xaml 的互動邏輯
	/// </summary>
	public partial class MainWindow
	{
		private App app { get { return Application.Current as App; } }
		/// <summary>
		/// Runs the startup sequence off the UI thread. It is started from Window_Loaded, so the
		/// page positions filled in the constructor already exist when it navigates.
		/// </summary>
		private BackgroundWorker worker = new BackgroundWorker();
		public MainWindowViewModel ViewModel { get { return vm; } }
		MainWindowViewModel vm = new MainWindowViewModel();

		/// <summary>
		/// Maps each page to its grid column. Several pages can share a column, which is why
		/// HideInactivePages compares columns.
		/// </summary>
		Dictionary<IPageNavigator, int> positions = new Dictionary<IPageNavigator, int>();
		/// <summary>
		/// Stays -1 until the first scrollToPage, so Window_SizeChanged skips realigning before any
		/// page has been shown.
		/// </summary>
		int currentPageIndex = -1;

		public MainWindow()
		{
			// The view model is assigned before InitializeComponent so the XAML bindings resolve
			// against it.
			this.DataContext = vm;
			InitializeComponent();

			worker.WorkerReportsProgress = true;

			// The window stays blurred until the startup worker finishes and calls Unblur on the
			// UI thread.
			Blur();

			Account.Instance.PhotoUnknown = DorriRo_SDK.Utils.ImageUtils.LoadBitmapResource(app.AppName, "Account/Profile.png");
			app.ImageNA = DorriRo_SDK.Utils.ImageUtils.LoadBitmapResource(app.AppName, "image_NA.png");

			app.MainWindow = this;

			worker.DoWork += (s, e) =>
				{
					app.InitializeApp(worker, this);

					Process proc = Process.GetCurrentProcess();

					// thread safe: update GUI widget inside GUI thread
					Dispatcher.Invoke(new Action(
						() =>
						{
							// Another running process with the same name means a second instance.
							// The dialog is shown and shutdown is requested, and the worker stops
							// at the ShutdownRequested check below. Dispatcher.Invoke blocks until
							// this delegate returns.
							if (Process.GetProcessesByName(proc.ProcessName).Length > 1)
							{
								var dialog = new MyDialog("Another " + app.AppName + " instance is already running. Please do not run multiple instances of " + app.AppName + ". You can select the existing " + app.AppName + " instance from the taskbar.",
								           app.AppName, MessageBoxButton.OK);
								dialog.Owner = this;
								dialog.ShowDialog();
								app.ShutdownRequested = true;
								app.Shutdown();
							}
						}));
					if (app.ShutdownRequested)
						return;

					// Check for new update
					AutoUpdate.Instance.Check(this);
					// The update prompt is offered only when the current user is an administrator.
					if (AutoUpdate.Instance.HasUpdate && UserUtils.IsUserAdmin())
					{
						this.Dispatcher.Invoke(new Action(
							() =>
							{
								var dialog = new MyDialog(
									Localize.Instance.Translate(string.Format("A newer version of " + app.AppName + " is available (v{0}). Do you want to download and install the latest version?", AutoUpdate.Instance.LatestVersion)),
									Localize.Instance.Translate("Auto Update"),
									MessageBoxButton.YesNo
								);
								dialog.Owner = this;
								dialog.ShowDialog();
								// ShutdownRequested is set only after InstallUpdate returns true,
								// so the following check ends the worker before any login work
								// runs.
								if (dialog.Result == MessageBoxResult.Yes && AutoUpdate.Instance.InstallUpdate(this))
								{
									app.ShutdownRequested = true;
									Close();
								}
							}
						));
					}

                    if (app.ShutdownRequested)
                        return;

					// thread safe: update GUI widget inside GUI thread
					this.Dispatcher.Invoke(new Action(
						() =>
						{
							// In offline mode, login is skipped and the stories page opens
							// directly.
							worker.ReportProgress(100, "");
							if (!app.OfflineMode)
							{
								// Auto-login needs a non-empty stored token. A failure in
								// GetAccount is shown and the login page opens instead.
								if (app.AutoLogin && Account.Instance.Token != "")
								{
									try
									{
										Account.Instance.GetAccount();
										GoToPage("stories");
									}
									catch (Exception ex)
									{
										MyDialog.ShowDialog("Login", ex.Message, MessageBoxButton.OK, this);
										this.pageLogin.Enter();
										pageLogin.Entered();
									}
								}
								else
								{
									this.pageLogin.Enter();
									pageLogin.Entered();

									if (Settings.Instance.AutoShowSetup)
										this.ShowSetupForm();
								}
								Unblur();
							}
							else
							{
								Unblur();
								this.GoToPage("stories");
							}
						}));
				};

			// The login page is current before any navigation, so SignOut and GoBack always have a
			// page with a known column.
			vm.CurrentPage = pageLogin;
			vm.Pages["login"] = pageLogin;
			vm.Pages["stories"] = pageStories;
			vm.Pages["casting"] = pageCasting;
			vm.Pages["learn"] = pageLearn;
			vm.Pages["channel"] = pageChannel;
			vm.Pages["watch"] = pageWatch;
			vm.Pages["listen"] = pageListen;
			vm.Pages["speak"] = pageSpeak;
			vm.Pages["speakPreview"] = pageSpeakPreview;
			vm.Pages["record"] = pageRecord;
			vm.Pages["quiz"] = pageQuiz;
			vm.Pages["preview"] = pagePreview;
			vm.Pages["teacherModule"] = pageTeacherModule;

			// Reads the Grid.Column set in XAML for each page. A page added to Pages but missing
			// from positions would throw in scrollToPage callers.
			foreach (var page in vm.Pages.Values)
				positions[page] = Grid.GetColumn(page as UIElement);

			pageWatch.MainWindow = this;
		}

		/// <summary>
		/// Passing true keeps the main area usable and dims only the top and bottom bars.
		/// </summary>
		public void Blur(bool titleAndStatusBarsOnly = false)
		{
			gridBlurTop.Visibility = System.Windows.Visibility.Visible;
			gridBlurBottom.Visibility = System.Windows.Visibility.Visible;
			if (!titleAndStatusBarsOnly)
				gridBlur.Visibility = System.Windows.Visibility.Visible;
		}

		public void Unblur()
		{
			gridBlurTop.Visibility = System.Windows.Visibility.Collapsed;
			gridBlur.Visibility = System.Windows.Visibility.Collapsed;
			gridBlurBottom.Visibility = System.Windows.Visibility.Collapsed;
		}

		private void ShowSetupForm()
		{
			Blur();
			var f = new SetupForm();
			f.Owner = this;
			f.ShowDialog();
			Unblur();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Starts the startup worker once the window is loaded, so the dialogs it opens have a
			// shown owner.
			worker.RunWorkerAsync();

			List<KeyValuePair<string, string>> lst = new List<KeyValuePair<string, string>>();
			lst.Add(new KeyValuePair<string, string>("en", "English"));
			lst.Add(new KeyValuePair<string, string>("ml", "Malay"));
			vm.StoryLanguages = lst;
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Trace.WriteLine("new size: " + e.NewSize.Width + " x " + e.NewSize.Height);

			var width = e.NewSize.Width;
			// The grid is as wide as the window times its column count, so each column fills
			// exactly one window width. For example, at 1000 px wide with 4 columns the grid is
			// 4000 px wide.
			gridMain.Height = container.ActualHeight;
			gridMain.Width = width * gridMain.ColumnDefinitions.Count;

			// Adjust alignment backward to the current visible page only when a new page is added
			// otherwise there will be a screen blinking when the window is resized
			if (currentPageIndex >= 0)
			{
				// sbAlign moves the grid back to the current page at the new width. With
				// ActualWidth 1000 and currentPageIndex 3, it animates to -3000.
				var sb = this.Resources["sbAlign"] as Storyboard;
				var ani = sb.Children[0] as DoubleAnimation;
				ani.To = -this.ActualWidth * currentPageIndex;
				sb.Begin();
			}
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			GoBack();
		}

		private void btnHome_Click(object sender, RoutedEventArgs e)
		{
			GoHome();
		}

		/// <summary>
		/// Pops the page stack down to its root entry, then shows whatever page the view model
		/// reports as current. It does nothing when the stories page is already current.
		/// </summary>
		public void GoHome()
		{
			if (vm.CurrentPage == pageStories)
				return;
			while (vm.PageStack.Count() > 1)
				vm.GoBack();
			HideInactivePages();
			scrollToPage(positions[vm.CurrentPage]);
		}

		/// <summary>
		/// Pops every entry, unlike GoHome, so the view model ends on the page it keeps below the
		/// stack.
		/// </summary>
		public void SignOut()
		{
			while (vm.PageStack.Count() > 0)
				vm.GoBack();
			HideInactivePages();
			scrollToPage(positions[vm.CurrentPage]);
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Blur();
			// Blur is applied only while the exit confirmation is open. The window closes only on
			// Yes, which triggers Window_Closing.
			var res = MyDialog.ShowDialog("Exit {AppName}", "Do you want to exit {AppName}?", MessageBoxButton.YesNo, this);
			Unblur();
			if (res == MessageBoxResult.Yes)
				this.Close();
		}

		/// <summary>
		/// When the view model refuses the navigation and the stories page is current, that page is
		/// resumed instead of scrolling.
		/// </summary>
		public void GoToPage(string pageName)
		{
			if (vm.GoToPage(pageName))
			{
				HideInactivePages();
				scrollToPage(positions[vm.CurrentPage]);
			}
			else if (vm.CurrentPage is PageStories)
				(vm.CurrentPage as PageStories).Resume();
		}

		// additional columns (pages) are used for when a new page is opened while a previous page is still loading
		// eg. The convert page is still loading when user wants to open a new project
		// for this case, hide previous page after the new page is fully loaded (moved to view)
		// otherwise, user will see the page being closed before the new page fully loaded
		private void HideInactivePages()
		{
			// Collapses every other page in the current page's column, so only the current page is
			// visible there after the scroll.
			foreach (var page in vm.Pages.Values)
			{
				if (positions[page] == positions[vm.CurrentPage] && page != vm.CurrentPage)
					(page as UserControl).Visibility = Visibility.Collapsed;
			}
		}


		public void GoBack()
		{
			vm.GoBack();
			HideInactivePages();
			scrollToPage(positions[vm.CurrentPage]);
		}

		/// <summary>
		/// Animates the grid's offset to minus the window width times the column. Column 2 at 1000
		/// px wide becomes -2000. The index is stored for realigning on resize.
		/// </summary>
		protected void scrollToPage(int aPageIndex)
		{
			var sb = this.Resources["sbScroll"] as Storyboard;
			var ani = sb.Children[0] as DoubleAnimation;
			ani.To = -this.ActualWidth * aPageIndex;
			sb.Begin();
			currentPageIndex = aPageIndex;
		}

		/// <summary>
		/// Entered is called only after the scroll animation finishes, so a page starts its in-view
		/// work once it is visible.
		/// </summary>
		private void sbScroll_Completed(object sender, EventArgs e)
		{
			vm.CurrentPage.Entered();
		}

		private void btnMenu_Click(object sender, RoutedEventArgs e)
		{
			AppMenuDialog dlg = new AppMenuDialog();
			dlg.Owner = this;
			var res = dlg.ShowDialog().Value;
			if (res)
			{
				// Choosing Channel logs a "channels" activity only when online and not already on
				// the channel or watch page. A logging failure is only traced. It then pops to the
				// root and navigates.
				if (dlg.Choice == "Channel")
				{
					if (!app.OfflineMode && vm.CurrentPage != pageChannel && vm.CurrentPage != pageWatch)
					{
						// log
						ActivityAPI api = new ActivityAPI(Account.Instance.Token, AutoUpdate.Instance.GetCurrentVersion());
						try
						{
							api.Log("channels", 0, "");
						}
						catch (Exception ex)
						{
							Trace.WriteLine(ex.Message);
						}
					}
					while (vm.PageStack.Count() > 1)
						vm.GoBack();
					GoToPage("channel");
				}
				else if (dlg.Choice == "About")
				{
					var f = new AboutDialog();
					f.Owner = this;
					f.ShowDialog();
				}
				else if (dlg.Choice == "Account")
				{
					var f = new AccountDialog();
					f.Owner = this;
					var changed = f.ShowDialog();
					if (changed == true)
					{ // login was changed
						pageStories.RefreshWelcomeUser();
					}
				}
				else if (dlg.Choice == "SignOut") SignOut();
				else if (dlg.Choice == "Home") GoHome();
				else if (dlg.Choice == "UsageReport" || dlg.Choice == "ClassManagement" || dlg.Choice == "StoryManagement")
				{
					// Teacher modules load into the same page before navigation. The choice string
					// selects both the module and the title.
					while (vm.PageStack.Count() > 1)
						vm.GoBack();
					pageTeacherModule.LoadModule(dlg.Choice);
					switch (dlg.Choice)
					{
						case "ClassManagement":
							vm.TeacherModuleTitle = "Class Management";
							break;
						case "UsageReport":
							vm.TeacherModuleTitle = "Usage & Reports";
							break;
						case "StoryManagement":
							vm.TeacherModuleTitle = "Story Management";
							break;
					}
					GoToPage("teacherModule");
				}
			}
		}

		private void btnMinimize_Click(object sender, RoutedEventArgs e)
		{
			this.WindowState = WindowState.Minimized;
		}

		private void btnShare_Click(object sender, RoutedEventArgs e)
		{
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				// Each shutdown step is wrapped so a failure is traced and never cancels the
				// close. A failed crash-file delete is traced separately and does not skip the
				// other steps.
				vm.CurrentPage.Leave(false);

				var app = (Application.Current as App);

				// release the webcam if still open
				app.ReleaseWebcam();

				// remove crash log file
				try
				{
					System.IO.File.Delete(app.CrashCheckFile);
				}
				catch (Exception ex)
				{
                    Trace.WriteLine("Failed to remove crash log: " + ex.Message);
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Avoid navigation using Left & Right key in ScrollViewer
			if (e.Key == Key.Left || e.Key == Key.Right)
				e.Handled = true;
		}

		private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
		{
			// The current page decides whether the key is consumed.
			e.Handled = vm.CurrentPage.HandleKeyPressed(e.Key);
		}

		private void btnSaveCloud_Click(object sender, RoutedEventArgs e)
		{
			SaveProjectToCloud(app.CurrentProject);
		}

		/// <summary>
		/// Runs inside a ProgressForm. Exceptions from Work surface as f.Error after the dialog
		/// closes and go to app.HandleException.
		/// </summary>
		public void SaveProjectToCloud(Project project)
		{
			Blur();
			var f = new Views.Dialogs.ProgressForm("Save Project", "Save project to cloud, please wait...");
			f.Owner = this;
			f.Work += () =>
				 {
					 // create a remote project for the story, move the local project to the account folder
					 RemoteProject rp;
					 // An offline project first gets a remote project. Its local folder is moved
					 // to SavePath/<ProjectID>, and its local path, remote project, file server,
					 // folder and owner are updated before uploading.
					 if (project.IsOffline)
					 {
						 ProjectAPI api = new ProjectAPI(Account.Instance.Token);

						 string fullname = DorriRo_SDK.Account.Instance.FullName;
						 if (string.IsNullOrEmpty(fullname))
							 fullname = DorriRo_SDK.Account.Instance.UserName;
						 // The title combines the full name, or the user name when the full name
						 // is empty, with the creation time.
						 string title = fullname + " - " + project.TimeCreated.ToString(); // distinctive project title
						 rp = api.CreateProject(project.Story.FileName, title);

						 string folder = Path.Combine(DorriRo_SDK.Settings.Instance.SavePath, rp.ProjectID.ToString());

						 Trace.WriteLine("moving: " + project.LocalPath + " -> " + folder);
						 Directory.Move(project.LocalPath, folder);
						 project.LocalPath = folder;
						 project.RemoteProject = rp;
						 project.FileServer = rp.FileServer;
						 project.RemoteFolder = rp.FolderID;
						 project.Owner = rp.Owner;


						 try
						 {
							 // A casting failure is only traced, and the upload below still runs.
							 api.SetCasting(project);
						 }
						 catch (Exception ex)
						 {
							 Trace.WriteLine(ex.Message);
						 }
					 }

					 // Uploads whichever remote project the project now has, whether it was just
					 // created or already existed.
					 var sync = new ProjectSync(project.RemoteProject, project.LocalPath);
					 sync.UploadProject(f.Worker);
				 };
			f.ShowDialog();
			Unblur();
			if (f.Error != null)
				app.HandleException(f.Error, "SaveProject", this);
		}

		/// <summary>
		/// Publishes the current project, Act or Speak, for the preview page that shows it.
		/// </summary>
		public void PublishProject(Action stopPlayback)
		{
			// Offline mode shows a prompt and returns before stopPlayback is called.
			if (app.OfflineMode)
			{
				MyDialog.ShowDialog("Publish", "Please login to publish the video", MessageBoxButton.OK, this);
				return;
			}

			stopPlayback();

			DoPublish();
		}

		private void DoPublish()
		{
			try
			{
				ProjectAPI projectAPI = new ProjectAPI(Account.Instance.Token);
				// Publishes the remote project of the app's current project. Any failure goes to
				// app.HandleException instead of the success dialog.
				projectAPI.PublishProject(app.CurrentProject.RemoteProject);

				MyDialog.ShowDialog("Publish Project", "Project published successfully", MessageBoxButton.OK, this);
			}
			catch (Exception ex)
			{
				app.HandleException(ex, "DoPublish", this);
			}
		}

		private void btnProjects_Click(object sender, RoutedEventArgs e)
		{
			ShowProjectsDialog();
		}

		private void btnSettings_Click(object sender, RoutedEventArgs e)
		{
			var f = new SettingsForm();
			f.Owner = this;
			Blur();
			f.ShowDialog();
			Unblur();
		}

		private void btnDevices_Click(object sender, RoutedEventArgs e)
		{
			var f = new SetupForm();
			f.Owner = this;
			Blur();
			f.ShowDialog();
			Unblur();
		}

		public void ShowProjectsDialog(long highlightProjectID = 0)
		{
			var pd = new ProjectDialog(vm.Stories, null, highlightProjectID);
			pd.Owner = this;

			// Notifications on the stories page are paused while the dialog is open and restarted
			// afterward, whatever the dialog's result.
			if (vm.CurrentPage is PageStories)
				(vm.CurrentPage as PageStories).StopNotification();

			if (pd.ShowDialog() == true)
			{
				bool ret = true;
				if (!app.OfflineMode)
				{
					// log
					ActivityAPI api = new ActivityAPI(Account.Instance.Token, AutoUpdate.Instance.GetCurrentVersion());
					try
					{
						api.Log("act", pd.SelectedProject.Story.ID, "");
					}
					catch (Exception ex)
					{
						Trace.WriteLine(ex.Message);
					}

					// Online, a project marked to move from offline to the cloud is saved before
					// it is downloaded. Its story files and sync data are then fetched. Offline,
					// the story XML and project are loaded from local files.
					if (pd.OfflineToCloud)
					{
						SaveProjectToCloud(pd.SelectedProject);
					}
					ret = DownloadStoryAndProject(pd.SelectedProject); // this will fill in the project's story (dependency)
				}
				else
				{
					// load project data from local files
					try
					{
						var project = pd.SelectedProject;
						project.Story.LoadXML();
						project.Load(Account.Instance.PhotoUnknown);
					}
					catch (Exception ex)
					{
						app.HandleException(ex, "Load Project", this);
						ret = false;
					}
				}

				// The selection becomes the current project, and casting opens, only when loading
				// or downloading succeeded.
				if (ret == true)
				{
					app.CurrentProject = pd.SelectedProject;
                    app.SelectedStory = app.CurrentProject.Story;
                    GoToPage("casting");
				}
			}

			if (vm.CurrentPage is PageStories)
				(vm.CurrentPage as PageStories).StartNotification();
		}

		private void btnLanguage_Click(object sender, RoutedEventArgs e)
		{
			popupLanguage.IsOpen = true;
		}

		private void btnLevel_Click(object sender, RoutedEventArgs e)
		{
			popupLevel.IsOpen = true;
		}

		private void listLevel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			popupLevel.IsOpen = false;
		}

		private void listLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A null selection leaves the stored level unchanged, but the popup still closes.
			if (listLevel.SelectedValue != null)
				vm.SelectedLevel = (string)listLevel.SelectedValue;
			popupLevel.IsOpen = false;
		}

		private void listLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (listLanguage.SelectedValue != null)
				vm.SelectedLanguage = (string)listLanguage.SelectedValue;
			popupLanguage.IsOpen = false;
		}

		public void StartLongAction(string title, Action action)
		{
		}

		/// <summary>
		/// Returns false when the background work threw, after reporting the error, or when the
		/// user cancelled. Otherwise it returns true.
		/// </summary>
		public bool DownloadStoryAndProject(Project project)
		{
			var f = new ProgressForm("Download Project", "Downloading story, please wait...");
			f.Work += () =>
				{
					DownloadStoryAndProject(project, f.Worker);
				};

			f.Owner = this;
			Blur();
			f.ShowDialog();
			Unblur();
			if (f.Error != null)
			{
				app.HandleException(f.Error, "DownloadStoryAndProject", this);
				return false;
			}
			if (f.IsCancelled)
				return false;
			return true;
		}

		/// <summary>
		/// Runs on the ProgressForm worker. Cancellation is checked only after the story files
		/// download, and a cancel then skips loading entirely.
		/// </summary>
		public void DownloadStoryAndProject(Project project, BackgroundWorker worker)
		{
			var story = project.Story;

			story.DownloadFiles(worker, Account.Instance.Token, "Act");
			if (worker.CancellationPending)
				return;

			// load story XML (required for loading the project and also project sync)
			story.LoadXML();

			// Remote files are synced and transcoded only for projects linked to a remote project.
			// Local-only projects load straight from disk.
			if (project.RemoteProject != null)
			{
				var sync = new ProjectSync(project.RemoteProject, project.LocalPath);
				sync.DownloadAndTranscode(worker, null);
			}

			project.Load(Account.Instance.PhotoUnknown);
		}

		/// <summary>
		/// Runs the action under a blurred WaitingDialog. It returns false and reports the error
		/// when the action threw.
		/// </summary>
		public bool ShowWaitingDialog(string title, Action action)
		{
			var f = new WaitingDialog(title);
			f.Work = action;
			f.Owner = this;
			Blur();
			f.ShowDialog();
			Unblur();
			if (f.Error != null)
			{
				app.HandleException(f.Error, "Error", this);
				return false;
			}
			return true;
		}
	}
}
