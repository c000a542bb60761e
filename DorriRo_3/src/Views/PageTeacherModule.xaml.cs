/*
 * Teacher page that opens server-side modules in its embedded browser. It always allows entering
 * and leaving and handles no keys itself. LoadModule picks a URL from the signed-in account by
 * module name and sends the account token in an Authorization header.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Input;
using DorriRo_SDK;

namespace DorriRo_3.Views
{
    public partial class PageTeacherModule : UserControl, IPageNavigator
    {
        public PageTeacherModule()
        {
            InitializeComponent();
        }

        public bool Enter()
        {
            return true;
        }

        public void Entered() { }

        public bool Leave(bool next)
        {
            return true;
        }

        public bool HandleKeyPressed(Key key)
        {
            return false;
        }

        public void LoadModule(string module)
        {
            string headers = "Authorization: Token " + Account.Instance.Token;
            // A module name matching none of these cases starts no navigation, so the browser
            // keeps whatever page it already shows.
            switch (module)
            {
                case "ClassManagement":
                    browser.Navigate(Account.Instance.ClassManagementUrl, "", null, headers);
                    break;
                case "UsageReport":
                    browser.Navigate(Account.Instance.ReportUrl, "", null, headers);
                    break;
                case "StoryManagement":
                    browser.Navigate(Account.Instance.StoryManagementUrl, "", null, headers);
                    break;
            }
        }
    }
}
