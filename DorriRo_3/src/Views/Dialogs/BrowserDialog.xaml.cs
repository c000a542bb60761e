/*
 * Shows a web page in a window, sending the account token as an Authorization header when it first
 * navigates. The constructor stores the address, Window_Loaded navigates to it, and the window
 * closes itself when the browser lands on a path containing "/native-app/signals/close".
 */
using System;
using System.Windows;
using DorriRo_3.Utils;
using DorriRo_3.ViewModels;
using System.Windows.Controls;
using System.Net;
using DorriRo_3.Views.Dialogs;
using DorriRo_SDK;

namespace DorriRo_3.Views.Dialogs
{
    public partial class BrowserDialog : Window
    {
        App app { get { return Application.Current as App; } }
        string url = "";

        public BrowserDialog(string url)
        {
            this.url = url;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string appendHeader = "Authorization: Token " + Account.Instance.Token;
            browser.Navigate(url, "", null, appendHeader);
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            // The wrapper opens this dialog with Show, where setting DialogResult throws.
            this.Close();
        }


        private void browser_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // AbsolutePath leaves out the query string, and IndexOf matches the marker anywhere in
            // the path, so any prefix before it still closes the window.
            if (e.Uri.AbsolutePath.IndexOf("/native-app/signals/close") >= 0)
            {
                this.Close();
            }
        }
        
        private void browser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
        }
    }
}
