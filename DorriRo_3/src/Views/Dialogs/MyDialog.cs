/*
 * A custom message box that shows only the buttons matching a MessageBoxButton value. The
 * constructor stores the text, and Window_Loaded puts it into txtContent. Each button handler and
 * the Escape key record a MessageBoxResult and close the window. The static helpers open it
 * modally and read Result after ShowDialog returns. The ShowDialog helper also replaces
 * "{AppName}" tokens and can set the width.
 */
using System;
using System.Windows;
using DorriRo_3.Utils;
using DorriRo_3.ViewModels;
using System.Windows.Controls;
using DorriRo_3.Views.Dialogs;
using DorriRo_SDK;
using DorriRo_SDK.Models;
using System.Net.Sockets;
using System.Windows.Threading;
using NewsMaker2;
using System.Windows.Input;
using System.Linq.Expressions;

namespace DorriRo_3.Views.Dialogs
{
    public partial class MyDialog : Window
    {
        private string content;
        private string title;

        /// <summary>
        /// Stays at the enum default, MessageBoxResult.None, if the window is closed by any route
        /// other than a button or Escape.
        /// </summary>
        private MessageBoxResult result;
        public MessageBoxResult Result { get { return result; } }

        /// <summary>
        /// Returns true only for Yes; No, Escape (Cancel) or any other close give false. Unlike
        /// ShowDialog, it does not replace {AppName} tokens.
        /// </summary>
        public static bool ShowQuestion(string question, string title, Window owner)
        {
            MyDialog dlg = new MyDialog(question, title, MessageBoxButton.YesNo);
            dlg.Owner = owner;
            dlg.ShowDialog();

            return dlg.Result == MessageBoxResult.Yes;
        }

        private App app = (App)Application.Current;

        public MyDialog(string content, string title, MessageBoxButton button)
        {
            InitializeComponent();

            // If the app doesn't use a transparent window, disable the transparency
            if (!app.UseTransparentWin)
                this.AllowsTransparency = false;

            // OKCancel is not among the handled values, so for it every button keeps whatever
            // visibility the markup gives it.
            if (button == MessageBoxButton.OK)
            {
                btnYes.Visibility = System.Windows.Visibility.Collapsed;
                btnNo.Visibility = System.Windows.Visibility.Collapsed;
                btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                btnOK.Visibility = System.Windows.Visibility.Visible;
            }
            else if (button == MessageBoxButton.YesNo)
            {
                btnYes.Visibility = System.Windows.Visibility.Visible;
                btnNo.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                btnOK.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (button == MessageBoxButton.YesNoCancel)
            {
                btnYes.Visibility = System.Windows.Visibility.Visible;
                btnNo.Visibility = System.Windows.Visibility.Visible;
                btnCancel.Visibility = System.Windows.Visibility.Visible;
                btnOK.Visibility = System.Windows.Visibility.Collapsed;
            }

            this.content = content;
            this.title = title;
            this.Title = title;
            LocalizeUI();
        }

        private void LocalizeUI()
        {
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Cancel;
            this.Close();
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.Yes;
            this.Close();
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            result = MessageBoxResult.No;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtContent.Text = content;
        }

        /// <summary>
        /// DragMove needs the left button held down, which this handler guarantees, and it lets the
        /// borderless area drag the whole window.
        /// </summary>
        private void Rectangle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape maps to Cancel even for OK or YesNo dialogs, where no Cancel button is shown,
            // so callers of those can still receive Cancel.
            if (e.Key == Key.Escape)
            {
                result = MessageBoxResult.Cancel;
                this.Close();
            }
        }

        /// <summary>
        /// A width of 0 or less keeps the window's own width; for example, 400 sets Width to 400. A
        /// null title or message throws on Replace.
        /// </summary>
        public static MessageBoxResult ShowDialog(string title, string msg, MessageBoxButton btns, Window owner, int width = 0)
        {
            App app = (App)Application.Current;
            // Every occurrence of {AppName} in the title and the message is replaced before the
            // dialog is built.
            title = title.Replace("{AppName}", app.AppName);
            msg = msg.Replace("{AppName}", app.AppName);
            MyDialog dlg = new MyDialog(msg, title, btns);
            dlg.Owner = owner;

            if (width > 0)
                dlg.Width = width;

            dlg.ShowDialog();
            return dlg.Result;
        }
    }
}
