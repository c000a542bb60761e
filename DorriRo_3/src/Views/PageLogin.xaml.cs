using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorriRo_3.ViewModels;
using DorriRo_3.Views.Dialogs;
using DorriRo_SDK;

namespace DorriRo_3.Views
{
    /// <summary>
    /// Sign in with user name and password, or enter offline as a guest.
    /// </summary>
    public partial class PageLogin : UserControl, IPageNavigator
    {
        private MainWindow MainWindow { get { return Window.GetWindow(this) as MainWindow; } }
        private App app { get { return Application.Current as App; } }

        private PageLoginViewModel vm = new PageLoginViewModel();

        public PageLogin()
        {
            DataContext = vm;
            InitializeComponent();
        }

        // Enter runs again when a move from here is refused, so the page takes input again.
        public bool Enter()
        {
            IsEnabled = true;
            return true;
        }

        public void Entered()
        {
            txtUserName.Focus();
        }

        public bool Leave(bool next)
        {
            IsEnabled = false;
            return true;
        }

        // The hidden box follows the shown one, so either holds the password.
        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            txtPasswordShown.Text = txtPassword.Password;
        }

        private void txtPasswordShown_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtPassword.Password != txtPasswordShown.Text)
                txtPassword.Password = txtPasswordShown.Text;
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Account.Instance.Login(txtUserName.Text, txtPassword.Password);
            }
            catch (Exception ex)
            {
                MyDialog.ShowDialog("Login", ex.Message, MessageBoxButton.OK, MainWindow);
                return;
            }
            app.OfflineMode = false;
            txtPassword.Password = "";
            MainWindow.GoToPage("stories");
        }

        private void btnEnter_Click(object sender, RoutedEventArgs e)
        {
            app.OfflineMode = true;
            MainWindow.GoToPage("stories");
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
