namespace DorriRo_3.ViewModels {
	/// <summary>
	/// Button state of the Speak and Record pages. Stopped comes first: PageRecordViewModel starts
	/// from the default value and enables recording only when stopped.
	/// </summary>
	public enum UIState {
		Stopped, Recording, Playing, Countdown,
		Null, Record, Play, Listening
	}
}
