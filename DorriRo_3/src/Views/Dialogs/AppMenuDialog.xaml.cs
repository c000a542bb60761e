/*
 * Modal menu that reports the user's pick through Choice. Each button stores a fixed keyword and
 * sets DialogResult to true, which closes a dialog opened with ShowDialog. Exit and Escape close
 * it with false and leave Choice empty. On load, the menu shows the account's photo and name, and
 * adjusts the channel, account and teacher controls for offline mode and the teacher role.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


using DorriRo_SDK;

namespace DorriRo_3.Views.Dialogs
{
	public partial class AppMenuDialog : Window
	{
		App app = (App)Application.Current;

		public string Choice { get { return choice; } }

		private string choice = "";

        public AppMenuDialog()
        {
            InitializeComponent();
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			imgPhoto.Source = Account.Instance.Photo;
			txtUserName.Text = Account.Instance.FullName;

			// Offline, the channel button, account editing and teacher tools are turned off, and
			// the arrow cursor stops the photo and name from looking clickable.
			if (app.OfflineMode)
			{
				btnMyChannel.IsEnabled = false;
				txtEditAccount.Visibility = Visibility.Collapsed;

				imgPhoto.Cursor = Cursors.Arrow;
				txtUserName.Cursor = Cursors.Arrow;

				gridTeacherModule.Visibility = Visibility.Collapsed;
			}
			else
			{
				// Online, the teacher tools appear only for accounts flagged as teachers.
				gridTeacherModule.Visibility = Account.Instance.IsTeacher ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private void btnAbout_Click(object sender, RoutedEventArgs e)
		{
			choice = "About";
			DialogResult = true;
		}

		private void btnAccount_Click(object sender, RoutedEventArgs e)
		{
			choice = "Account";
			DialogResult = true;
		}

		private void btnHome_Click(object sender, RoutedEventArgs e)
		{
			choice = "Home";
			DialogResult = true;
		}

		private void btnMyChannel_Click(object sender, RoutedEventArgs e)
		{
			choice = "Channel";
			DialogResult = true;
		}

		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			// Choice is still "" here, so callers can act on Choice when DialogResult is true.
			DialogResult = false;
		}

		private void btnSignOut_Click(object sender, RoutedEventArgs e)
		{
			choice = "SignOut";
			DialogResult = true;
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				DialogResult = false;
		}

		/// <summary>
		/// Matches the offline cursor set on load: clicking the photo opens the account only when
		/// online.
		/// </summary>
		private void imgPhoto_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (app.OfflineMode)
				return;

			choice = "Account";
			DialogResult = true;
		}

		private void btnStoryManagement_Click(object sender, RoutedEventArgs e)
		{
			choice = "StoryManagement";
			DialogResult = true;
		}

		private void btnClassManagement_Click(object sender, RoutedEventArgs e)
		{
			choice = "ClassManagement";
			DialogResult = true;
		}

		private void btnReport_Click(object sender, RoutedEventArgs e)
		{
			choice = "UsageReport";
			DialogResult = true;
		}
    }
}
