/*
 * Hosts a BrowserDialog for the given URL inside this window. The constructor creates the dialog,
 * and Loaded makes this window its owner, sizes it and shows it. Closing the dialog by any route
 * also closes this window. The exit button marks the run as cancelled before closing the dialog,
 * so IsCancelled lets the caller tell a user quit from a normal close.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace DorriRo_3.Views.Dialogs
{
    public partial class BrowserWrapperWindow : Window
    {
        private App app
        {
            get { return Application.Current as App; }
        }

        BrowserDialog browserDlg = null;
        string url;
        double browserWidth;
        double browserHeight;
        bool cancelled;

        public bool IsCancelled
        {
            get { return cancelled; }
        }

        public BrowserWrapperWindow(string url, int browserWidth = 0, int browserHeight = 0)
        {
            InitializeComponent();

            browserDlg = new BrowserDialog(url);
            browserDlg.Closed += new EventHandler(browserDlg_Closed);

            this.browserWidth = browserWidth;
            this.browserHeight = browserHeight;
        }

        void browserDlg_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            browserDlg.Owner = this;

            // A zero or oversized width falls back to this window's width minus 160. For example,
            // with ActualWidth 1000, a requested 900 becomes 840 and a requested 600 stays 600.
            // ActualWidth is only set after layout, which is why this runs in Loaded rather than
            // the constructor.
            if (browserWidth > this.ActualWidth - 160 || browserWidth == 0)
                browserWidth = this.ActualWidth - 160;

            if (browserHeight > this.ActualHeight - 160 || browserHeight == 0)
                browserHeight = this.ActualHeight - 160;

            browserDlg.Width = browserWidth;
            browserDlg.Height = browserHeight;
            browserDlg.Show();
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            this.cancelled = true;
            // Closing the dialog raises its Closed event, which closes this window too.
            browserDlg.Close();
        }
    }
}
