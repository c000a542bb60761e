namespace BranoVio
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public unsafe partial class TimelineBuilderNET
	{
		public void SetProfileFile(string profileFile)
		{
			int hr;
			fixed (char* p = profileFile) hr = Module1.TimelineBuilderSetProfileFile(m_pTimelineBuilder, p);
			if (hr < 0)
			{
				throw new Exception("Failed to set profile " + profileFile);
			}
		}

		/// <summary>
		/// Builds the playback graph. From here on GetDuration gives the timeline's length.
		/// </summary>
		public void BuildGraph()
		{
			int hr = Module1.TimelineBuilderBuildGraph(m_pTimelineBuilder);
			if (hr < 0)
			{
				throw new Exception("Failed to build graph " + hr);
			}
			this.duration = Module1.GetDuration(m_pTimelineBuilder) / 1e7;
		}

		/// <summary>
		/// Builds the graph that writes the timeline to outputFile, each frame passing through
		/// frameProcessor.
		/// </summary>
		public void BuildTranscodeGraph(string outputFile, FrameProcessorWPF frameProcessor)
		{
			int hr;
			fixed (char* p = outputFile) hr = Module1.TimelineBuilderBuildTranscodeGraph(m_pTimelineBuilder, p, frameProcessor._getInternalObject());
			if (hr < 0)
			{
				throw new Exception("Failed to build transcode graph " + hr);
			}
			this.outputFile = outputFile;
			this.duration = Module1.GetDuration(m_pTimelineBuilder) / 1e7;
		}

		public double GetCurrentPosition()
		{
			return Module1.TimelineBuilderGetCurrentPosition(m_pTimelineBuilder);
		}

		public void Seek(double time)
		{
			int hr = Module1.TimelineBuilderSeek(m_pTimelineBuilder, time);
			if (hr < 0)
			{
				throw new Exception("Failed to seek " + hr);
			}
		}

		/// <summary>
		/// This timeline's graph follows master's clock, its time 0 at master's time offset.
		/// </summary>
		public void SetSyncClock(TimelineBuilderNET master, double offset)
		{
			int hr = Module1.TimelineBuilderSetSyncClock(m_pTimelineBuilder, master._getInternalObject(), offset);
			if (hr < 0)
			{
				throw new Exception("Failed to set sync clock " + hr);
			}
		}

		/// <summary>
		/// The clip takes on the timeline the time it plays.
		/// </summary>
		public void AddClip(string fileName, double clipStartTime, double duration, bool enableVideo, bool enableAudio)
		{
			using (ClipInfoNET clipInfo = new ClipInfoNET(fileName))
			{
				this.AddClip(clipInfo, clipStartTime, duration, duration, enableVideo, enableAudio);
			}
		}

		public void AddAudio(int track, string fileName, double clipStartTime, double startTime, double endTime, bool loop, double volume, bool fade)
		{
			SortedDictionary<double, double> volumes = new SortedDictionary<double, double>();
			volumes[startTime] = volume;
			this.AddAudio(track, fileName, clipStartTime, startTime, endTime, loop, volumes, fade);
		}

		/// <summary>
		/// Plays fileName from clipStartTime on track, from startTime to endTime of the timeline;
		/// volumes maps timeline times to the volume from that time on.
		/// </summary>
		public void AddAudio(int track, string fileName, double clipStartTime, double startTime, double endTime, bool loop, SortedDictionary<double, double> volumes, bool fade)
		{
			double[] times = volumes.Keys.ToArray();
			double[] levels = volumes.Values.ToArray();
			int hr;
			fixed (char* p = fileName)
			fixed (double* t = times)
			fixed (double* v = levels)
			{
				hr = Module1.TimelineBuilderAddAudio(m_pTimelineBuilder, track, p, clipStartTime, startTime, endTime, loop, t, v, times.Length, fade);
			}
			if (hr < 0)
			{
				throw new Exception("Failed to add audio " + fileName);
			}
		}

		public void SetBackgroundAudio(int track, string fileName, double clipStartTime, double startTime, double endTime, bool loop, double volume, bool fade)
		{
			this.AddAudio(track, fileName, clipStartTime, startTime, endTime, loop, volume, fade);
		}

		/// <summary>
		/// Reached through the notify window: raises each event the graph has queued, and
		/// OnGraphCompleted on EC_COMPLETE (1).
		/// </summary>
		internal void ReceiveGraphEvent()
		{
			int code, param1, param2;
			while (m_pTimelineBuilder != null && Module1.TimelineBuilderGetEvent(m_pTimelineBuilder, &code, &param1, &param2) == 0)
			{
				this.raise_OnGraphEvent(code, param1, param2);
				if (code == 1)
				{
					this.raise_OnGraphCompleted();
				}
			}
		}

		private void Destruct()
		{
			this.FinalizeNative();
			this.formEvents.Dispose();
		}

		/// <summary>
		/// Frees the native builder once; a repeat call finds the pointer null.
		/// </summary>
		private void FinalizeNative()
		{
			TimelineBuilder* builder = m_pTimelineBuilder;
			if (builder != null)
			{
				Module1.TimelineBuilderDestroyGraph(builder);
				Module1.TimelineBuilderDestroyTimeline(builder);
				Module1.delete(builder);
				m_pTimelineBuilder = null;
			}
		}
	}
}
