using System;
using System.ComponentModel;

namespace WPFEffects
{
    /// <summary>
    /// A progress window: ShowProgress runs Work on Worker and blocks until it ends. Work reports
    /// through Worker.ReportProgress(percent) and stops when Worker.CancellationPending is set.
    /// </summary>
    public interface IProgressUI
    {
        Action Work { set; }
        BackgroundWorker Worker { get; }
        void ShowProgress();
    }
}
