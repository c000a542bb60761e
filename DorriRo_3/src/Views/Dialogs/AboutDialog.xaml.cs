/*
 * Shows an About window with the version reported by AutoUpdate. The exit button and Escape both
 * close it with a false result, and clicked hyperlinks are handed to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using DorriRo_3.Utils;

namespace DorriRo_3.Views.Dialogs {
	public partial class AboutDialog : Window {

		App app = (App)Application.Current;

		public AboutDialog() {
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			txtVersion.Text = "Version " + AutoUpdate.Instance.GetCurrentVersion();
		}

		private void btnExit_Click(object sender, RoutedEventArgs e) {
			// Setting DialogResult on a window opened with ShowDialog closes it and returns this
			// value to the caller.
			this.DialogResult = false;
		}

		private void Window_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				this.DialogResult = false;
			}
		}

		private void OnNavigate(object sender, RequestNavigateEventArgs e) {
			Process.Start(e.Uri.ToString());
		}
	}
}
