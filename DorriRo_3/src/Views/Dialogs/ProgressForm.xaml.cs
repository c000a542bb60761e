using System;
using System.ComponentModel;
using System.Windows;
using WPFEffects;

namespace DorriRo_3.Views.Dialogs
{
    /// <summary>
    /// Runs Work on a background worker while showing its progress. ShowDialog returns once Work
    /// has ended; an exception thrown by Work is kept in Error.
    /// </summary>
    public partial class ProgressForm : Window, IProgressUI
    {
        private BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };

        public Action Work { get; set; }
        public BackgroundWorker Worker { get { return worker; } }
        public Exception Error { get; private set; }
        public bool IsCancelled { get; private set; }

        public ProgressForm(string title, string message)
        {
            InitializeComponent();

            this.Title = title;
            txtMessage.Text = message;

            worker.DoWork += (s, e) => { if (Work != null) Work(); };
            worker.ProgressChanged += (s, e) =>
            {
                progress.Value = e.ProgressPercentage;
                if (e.UserState is string)
                    txtMessage.Text = (string)e.UserState;
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                Error = e.Error;
                Close();
            };
        }

        public void ShowProgress()
        {
            ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            worker.RunWorkerAsync();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            worker.CancelAsync();
            // Kept here: the worker clears CancellationPending before RunWorkerCompleted runs.
            IsCancelled = true;
            btnCancel.IsEnabled = false;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window stays until Work has ended.
            e.Cancel = worker.IsBusy;
        }
    }
}
