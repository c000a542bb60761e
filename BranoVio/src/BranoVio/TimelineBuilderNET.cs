/*
 * Wraps a native timeline builder so managed code can build a timeline of tracks and clips, run,
 * pause or stop its graph, and receive audio and playback position. The constructor creates the
 * native builder around a FrameObserverNET. It then shows and hides a 1 x 1 FormEvents window and
 * registers that window's handle with the builder. Most calls forward to Module1 and turn a
 * negative result into an exception, and the run, stop and pause calls update graphState only
 * after success. AudioReceived is the entry point from the native side and passes each buffer to
 * OnAudioReceived, then OnPositionChanged.
 */
namespace BranoVio
{	
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;

	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Runtime.ExceptionServices;

	public unsafe partial class TimelineBuilderNET : IDisposable
	{
		internal TimelineBuilder *_getInternalObject()
		{
			return m_pTimelineBuilder;
		}

		/// <summary>
		/// Native builder from the constructor; null if its allocation returned null. Members that
		/// read native fields dereference it without a null check.
		/// </summary>
		private TimelineBuilder *m_pTimelineBuilder;
		private List<TimelineTrack> videoTracks;
		private List<TimelineTrack> audioTracks;
		private double duration;

		protected FormEvents formEvents;
		/// <summary>
		/// Managed record of the graph state behind IsRunning, IsStopped and IsPaused; besides the
		/// constructor, only RunGraph, StopGraph, PauseGraph and PauseGraphAndWait change it.
		/// </summary>
		protected GraphState graphState;

		/// <summary>
		/// A buffer with an odd byte count is dropped and raises no event. Otherwise every 2 bytes
		/// become one 16-bit sample widened to int: len 4096 gives 2048 samples, in a fresh array
		/// on each call.
		/// </summary>
		internal void AudioReceived(double frameTime, byte *pBits, int len)
		{
			if ((len & 1) == 0)
			{
				int sampleCount = len / 2;
				PositionChangedHandler positionChanged;
				AudioReceivedHandler audioReceived;

				int[] data = new int[sampleCount];

				for (int i = 0; i < sampleCount; ++i)
				{
					data[i] = *(short *)&pBits[i * 2];
				}

				audioReceived = this.AudioReceivedEvent;
				if (audioReceived != null)
				{
					audioReceived(frameTime, data);
				}

				positionChanged = this.PositionChangedEvent;
				if (positionChanged != null)
				{
					// Position is frameTime divided by the native total over 1e7. A total of
					// 300,000,000 gives 30.0, so frameTime 15 reports 0.5. A zero total makes the
					// division yield infinity, or NaN when frameTime is also 0.
					positionChanged(frameTime, frameTime / (m_pTimelineBuilder->m_rtTotalTimeLarge / 1e7));
				}
			}
		}

		private event GraphEventHandler GraphEventEvent;

		public event GraphEventHandler OnGraphEvent
		{
			// Synchronized locks on the instance, so concurrent subscriptions to any of the four
			// events cannot drop a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.GraphEventEvent =
					(GraphEventHandler)
						Delegate.Combine(this.GraphEventEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.GraphEventEvent =
					(GraphEventHandler)
						Delegate.Remove(this.GraphEventEvent, value);
			}
		}

		protected void raise_OnGraphEvent(int eventCode, int param1, int param2)
		{
			// Each raise method copies the delegate to a local first, so a concurrent removal
			// cannot null it between the check and the call.
			GraphEventHandler GraphEventEvent = this.GraphEventEvent;
			if (GraphEventEvent != null)
			{
				GraphEventEvent(eventCode, param1, param2);
			}
		}

		private event GraphCompletedEventHandler GraphCompletedEvent;

		public event GraphCompletedEventHandler OnGraphCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.GraphCompletedEvent =
					(GraphCompletedEventHandler)
						Delegate.Combine(this.GraphCompletedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.GraphCompletedEvent =
					(GraphCompletedEventHandler)
						Delegate.Remove(this.GraphCompletedEvent, value);
			}
		}

		protected void raise_OnGraphCompleted()
		{
			GraphCompletedEventHandler GraphCompletedEvent = this.GraphCompletedEvent;
			if (GraphCompletedEvent != null)
			{
				GraphCompletedEvent();
			}
		}

		private event AudioReceivedHandler AudioReceivedEvent;

		public event AudioReceivedHandler OnAudioReceived
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.AudioReceivedEvent =
					(AudioReceivedHandler)
						Delegate.Combine(this.AudioReceivedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.AudioReceivedEvent =
					(AudioReceivedHandler)
						Delegate.Remove(this.AudioReceivedEvent, value);
			}
		}

		protected void raise_OnAudioReceived(double frameTime, int[] data)
		{
			AudioReceivedHandler AudioReceivedEvent = this.AudioReceivedEvent;
			if (AudioReceivedEvent != null)
			{
				AudioReceivedEvent(frameTime, data);
			}
		}

		private event PositionChangedHandler PositionChangedEvent;

		public event PositionChangedHandler OnPositionChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.PositionChangedEvent =
					(PositionChangedHandler)
						Delegate.Combine(this.PositionChangedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.PositionChangedEvent =
					(PositionChangedHandler)
						Delegate.Remove(this.PositionChangedEvent, value);
			}
		}

		protected void raise_OnPositionChanged(double frameTime, double position)
		{
			PositionChangedHandler PositionChangedEvent = this.PositionChangedEvent;
			if (PositionChangedEvent != null)
			{
				PositionChangedEvent(frameTime, position);
			}
		}

		public bool VideoRendererEnabled
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Writes the native flag directly, the same field EnableVideoRenderer sets; there
				// is no getter.
				m_pTimelineBuilder->m_bEnableVideoRenderer = value;
			}
		}

		public bool AudioRendererEnabled
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_pTimelineBuilder->m_bEnableAudioRenderer = value;
			}
		}

		public bool IsRunning
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.graphState == GraphState.Running;
			}
		}

		public bool IsStopped
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.graphState == GraphState.Stopped;
			}
		}

		public bool IsPaused
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.graphState == GraphState.Paused;
			}
		}

		public int Width
		{
			get
			{
				return m_pTimelineBuilder->m_nWidth;
			}
		}

		public int Height
		{
			get
			{
				return m_pTimelineBuilder->m_nHeight;
			}
		}

		public List<TimelineTrack> VideoTracks
		{
			get
			{
				return this.videoTracks;
			}
			set
			{
				this.videoTracks = value;
			}
		}

		public List<TimelineTrack> AudioTracks
		{
			get
			{
				return this.audioTracks;
			}
			set
			{
				this.audioTracks = value;
			}
		}

		public string outputFile;

		public string OutputFile
		{
			get
			{
				return this.outputFile;
			}
		}

		protected FrameObserverNET frameObserver;

		public FrameObserverNET FrameObserver
		{
			get
			{
				return this.frameObserver;
			}
		}

		public TimelineBuilderNET()
		{
			// The observer is created first because its native object is passed into the builder's
			// construction.
			this.frameObserver = new FrameObserverNET();

			// Allocates 176 bytes for the native builder. If construction throws, the finally
			// block deletes the raw block and the exception propagates; a null allocation leaves
			// m_pTimelineBuilder null without an exception.
			TimelineBuilder *memory = (TimelineBuilder *) Module1.New(176u);
			bool constructed = false;
			TimelineBuilder *builder;
			try
			{
				if (memory != null)
				{
					builder =
						Module1.ConstructTimelineBuilder(
							memory,
							(IFrameObserver *) this.frameObserver._getInternalObject());
					constructed = true;
				}
				else
				{
					builder = null;
					constructed = true;
				}
			}
			finally
			{
				if (!constructed)
				{
					Module1.delete(memory);
				}
			}
			m_pTimelineBuilder = builder;

			this.duration = 0.0;
			FormEvents formEvents = new FormEvents();
			this.formEvents = formEvents;
			formEvents.Parent = this;
			this.formEvents.Width = 1;
			this.formEvents.Height = 1;
			// Showing and then hiding the form keeps it as a window that is not visible. Its
			// handle is then given to the builder as the notify window, with message code 32778.
			this.formEvents.Show();
			this.formEvents.Visible = false;
			this.graphState = GraphState.Stopped;
			IntPtr handle = this.formEvents.Handle;
			Module1.TimelineBuilderSetNotifyWindow(m_pTimelineBuilder, handle.ToInt32(), 32778u);

			this.videoTracks = new List<TimelineTrack>();
			this.audioTracks = new List<TimelineTrack>();
		}

		public void CreateTimeline(
			int width,
			int height,
			double vidFrameRate,
			double audFrameRate)
		{
			// The track lists are replaced and the observer is sized before hr is checked, so they
			// change even when creation fails and the exception is thrown. Lists that callers
			// obtained earlier keep their old contents.
			int hr = Module1.TimelineBuilderCreateTimeline(m_pTimelineBuilder, width, height, vidFrameRate, audFrameRate);
			this.videoTracks = new List<TimelineTrack>();
			this.audioTracks = new List<TimelineTrack>();

			this.frameObserver.SetSize(width, height, 3);

			if (hr < 0)
			{
				throw new Exception(
					"Failed to create timeline " +
						hr);
			}
		}

		public TimelineTrack AddVideoTrack()
		{
			TimelineTrack track;

			// A null native track throws instead of producing a wrapper. On success, the wrapper
			// gets both the track and the builder and is added to videoTracks.
			IAMTimelineTrack *nativeTrack = Module1.TimelineBuilderAddVideoTrack(m_pTimelineBuilder);
			if (nativeTrack == null)
			{
				throw new Exception("cannot add video track!?");
			}

			track = new TimelineTrack(nativeTrack, m_pTimelineBuilder);
			this.videoTracks.Add(track);
			return track;
		}

		public TimelineTrack AddAudioTrack()
		{
			TimelineTrack track;
			IAMTimelineTrack *nativeTrack = Module1.TimelineBuilderAddAudioTrack(m_pTimelineBuilder);
			if (nativeTrack == null)
			{
				throw new Exception("cannot add audio track!?");
			}

			track = new TimelineTrack(nativeTrack, m_pTimelineBuilder);
			this.audioTracks.Add(track);
			return track;
		}

		public void AddClip(
			ClipInfoNET clipInfo,
			double clipStartTime,
			double duration,
			double timelineDuration,
			[MarshalAs(UnmanagedType.U1)] bool enableVideo,
			[MarshalAs(UnmanagedType.U1)] bool enableAudio)
		{
			// A negative native result throws an exception naming the clip's file.
			if (Module1.TimelineBuilderAddClip(
				m_pTimelineBuilder,
				clipInfo._getInternalObject(),
				clipStartTime,
				duration,
				timelineDuration,
				enableVideo,
				enableAudio) < 0)
			{
				throw new Exception("Failed to addclip " + clipInfo.FileName);
			}
		}

		public void AddClip(string fileName)
		{
			// Forwards with both times 0.0 and with video and audio enabled.
			this.AddClip(
				fileName,
				0.0,
				0.0,
				true,
				true);
		}

		public void AddClipOverlap(ClipInfoNET clipInfo)
		{
			// Passes 0.0 and 0 as the extra arguments; a negative result throws.
			if (Module1.TimelineBuilderAddClipOverlap(m_pTimelineBuilder, clipInfo._getInternalObject(), 0.0, 0) < 0)
			{
				throw new Exception("Failed to addclip overlap " + clipInfo.FileName);
			}
		}

		public void AddBlank(double duration)
		{
			// The native result is not checked, so a failure here raises nothing.
			Module1.TimelineBuilderAddBlank(m_pTimelineBuilder, duration);
		}

		public void AddColorSource(int color, double duration)
		{
			// The cast keeps the bits, so a color of -1 arrives as 0xFFFFFFFF.
			int hr = Module1.TimelineBuilderAddColorSource(m_pTimelineBuilder, (uint) color, duration);

			if (hr < 0)
			{
				throw new Exception(
					"Failed to add color source: " +
						hr);
			}
		}

		public void RunGraph()
		{
			int hr = Module1.TimelineBuilderRunGraph(m_pTimelineBuilder);

			if (hr < 0)
			{
				throw new Exception(
					"Failed to run graph " +
						hr);
			}

			// Set only after success, so a failed run leaves graphState at its previous value
			// while the exception propagates.
			this.graphState = GraphState.Running;
		}

		public void StopGraph()
		{
			int hr = Module1.TimelineBuilderStopGraph(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception(
					"Failed to stop graph " +
						hr);
			}

			this.graphState = GraphState.Stopped;
		}

		public void PauseGraph()
		{
			int hr = Module1.TimelineBuilderPauseGraph(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception(
					"Failed to pause graph " +
						hr);
			}

			this.graphState = GraphState.Paused;
		}

		public void DestroyGraph()
		{
			Module1.TimelineBuilderDestroyGraph(m_pTimelineBuilder);
		}

		public void DisableClock()
		{
			Module1.TimelineBuilderDisableClock(m_pTimelineBuilder);
		}

		public double GetDuration()
		{
			// Returns the field set to 0.0 in the constructor; GetTotalTime reads the native total
			// instead.
			return this.duration;
		}

		public double GetTotalTime()
		{
			// Uses the same scaling as AudioReceived: a stored 300,000,000 becomes 30.0.
			return m_pTimelineBuilder->m_rtTotalTimeLarge / 1e7;
		}

		public void StopWhenReady()
		{
			// Neither this method nor WaitForCompletion or SeekToBegin touches graphState, so
			// IsRunning reflects the last run, stop or pause call.
			int hr = Module1.TimelineBuilderStopWhenReady(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception(
					"Failed to stop when ready " +
						hr);
			}
		}

		public void PauseGraphAndWait()
		{
			int hr = Module1.TimelineBuilderPauseGraphAndWait(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception(
					"Failed to pause graph " +
						hr);
			}

			this.graphState = GraphState.Paused;
		}

		public void SeekToBegin()
		{
			int hr = Module1.TimelineBuilderSeekToBegin(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception(
					"Failed to seek to begin"
						+ hr);
			}
		}

		public void ResetAllTracks()
		{
			Module1.TimelineBuilderResetAllTracks(m_pTimelineBuilder);
		}

		public void RemoveAllTracks()
		{
			// Native tracks are removed and both lists are replaced, so callers still holding the
			// old lists keep wrappers for the removed tracks.
			Module1.TimelineBuilderRemoveAllTracks(m_pTimelineBuilder);
			this.videoTracks = new List<TimelineTrack>();
			this.audioTracks = new List<TimelineTrack>();
		}

		public void EnableVideoRenderer(
			[MarshalAs(UnmanagedType.U1)] bool bEnable)
		{
			m_pTimelineBuilder->m_bEnableVideoRenderer = bEnable;
		}

		public void WaitForCompletion()
		{
			int hr = Module1.TimelineBuilderWaitForCompletion(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception(
					"Failed to wait for graph completion "
						+ hr);
			}
		}

		public void BuildVolumeEffects()
		{
			if (Module1.TimelineBuilderBuildVolumeEffects(m_pTimelineBuilder) < 0)
			{
				throw new Exception("Failed to build volume effects");
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool HasGraph()
		{
			// True while the native builder holds a graph pointer.
			return m_pTimelineBuilder->m_pGraph != null;
		}

		public void DestroyTimeline()
		{
			Module1.TimelineBuilderDestroyTimeline(m_pTimelineBuilder);
		}

		~TimelineBuilderNET()
		{
			this.Dispose(false);
		}

		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// The disposing path goes to Destruct, and the finalizer path goes to FinalizeNative.
			if (disposing)
			{
				this.Destruct();
			}
			else
			{
				this.FinalizeNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// Suppressing finalization after explicit disposal stops the finalizer from running
			// the native cleanup a second time.
			GC.SuppressFinalize(this);
		}
	}
}
