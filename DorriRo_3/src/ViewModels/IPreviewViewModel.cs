/*
 * Declares a preview of a Video that can play, pause and stop, set up and release a timeline in a
 * Grid, and download a story and remote project on a BackgroundWorker.
 */
using DorriRo_SDK.Models;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;

namespace DorriRo_3.ViewModels {
	public interface IPreviewViewModel {
		Video Video { get; set; }
		void Play();
		void Pause();
		void Stop();
		void SetupTimeline(Grid rootGrid, string resourcesDir, BackgroundWorker worker, Dispatcher dispatcher);
		void DownloadStoryAndProject(Story story, RemoteProject remoteProject, System.ComponentModel.BackgroundWorker worker);
		void ReleaseTimeline(Grid preview);
	}
}
