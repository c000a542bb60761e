using System.Windows;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// A ProgressForm for work that cannot be cancelled and reports no progress.
    /// </summary>
    public class WaitingDialog : ProgressForm
    {
        public WaitingDialog(string title) : base(title, title)
        {
            btnCancel.Visibility = Visibility.Collapsed;
            progress.IsIndeterminate = true;
        }
    }
}
