/*
 * Declares a graph's playback states and the callback shapes for graph events, completion,
 * captured audio samples and position.
 */
namespace BranoVio
{
	public enum GraphState { Stopped, Paused, Running }

	public delegate void GraphEventHandler(int eventCode, int param1, int param2);
	public delegate void GraphCompletedEventHandler();
	public delegate void AudioReceivedHandler(double frameTime, int[] data);
	public delegate void PositionChangedHandler(double frameTime, double position);
}
