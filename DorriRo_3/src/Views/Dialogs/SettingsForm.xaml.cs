/*
 * Settings dialog: on load it fills the save path and two check boxes from the shared Settings
 * instance, and OK writes them back and saves. The save folder is created before anything is
 * stored, so a path that can't be created leaves every setting unchanged and keeps the dialog open
 * with the error.
 */
using System;
using System.IO;
using System.Windows;
using DorriRo_SDK;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Edits the settings the app reads at start and saves them.
    /// </summary>
    public partial class SettingsForm : Window
    {
        private App app = (App)Application.Current;

        public SettingsForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtSavePath.Text = Settings.Instance.SavePath;
            chkUseVMR9.IsChecked = Settings.Instance.UseVMR9;
            chkAutoShowSetup.IsChecked = Settings.Instance.AutoShowSetup;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Directory.CreateDirectory(txtSavePath.Text);
                Settings.Instance.SavePath = txtSavePath.Text;
                // IsChecked is a nullable bool; comparing it to true maps the unset third state to
                // false.
                Settings.Instance.UseVMR9 = chkUseVMR9.IsChecked == true;
                Settings.Instance.AutoShowSetup = chkAutoShowSetup.IsChecked == true;
                Settings.Instance.Save();
            }
            catch (Exception ex)
            {
                MyDialog.ShowDialog("Settings", ex.Message, MessageBoxButton.OK, this);
                return;
            }
            DialogResult = true;
        }
    }
}
