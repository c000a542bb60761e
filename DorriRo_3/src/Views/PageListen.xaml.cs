/*
 * Shows a story's book pages as images, one at a time, with previous and next buttons. Enter
 * collects the pages from the selected story's folder, Entered enables the control, and Leave
 * drops the shown image and disables the control again.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorriRo_SDK.Utils;

namespace DorriRo_3.Views
{
    /// <summary>
    /// The Listen activity: the story's book pages (book\0.jpg, 1.jpg, ...) one after another.
    /// </summary>
    public partial class PageListen : UserControl, IPageNavigator
    {
        private App app { get { return Application.Current as App; } }

        private List<string> pages = new List<string>();
        private int pageIndex = 0;

        public PageListen()
        {
            InitializeComponent();
            IsEnabled = false;
        }

        public bool Enter()
        {
            pages.Clear();
            string bookFolder = app.SelectedStory.BookFolder;
            // Pages are numbered from 0 with no gaps: the scan stops at the first missing number,
            // so with 0.jpg, 1.jpg and 3.jpg only two pages load.
            for (int i = 0; File.Exists(Path.Combine(bookFolder, i + ".jpg")); i++)
                pages.Add(Path.Combine(bookFolder, i + ".jpg"));

            ShowPage(0);
            return true;
        }

        public void Entered()
        {
            IsEnabled = true;
        }

        public bool Leave(bool next)
        {
            imgPage.Source = null;
            IsEnabled = false;
            return true;
        }

        private void ShowPage(int index)
        {
            pageIndex = index;
            // With no pages the image is cleared and both buttons end up disabled, since 0 > 0 and
            // 0 < -1 are both false.
            imgPage.Source = pages.Count > 0 ? ImageUtils.LoadImage(pages[index]) : null;
            btnPrevious.IsEnabled = index > 0;
            btnNext.IsEnabled = index < pages.Count - 1;
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(pageIndex - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ShowPage(pageIndex + 1);
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }
    }
}
