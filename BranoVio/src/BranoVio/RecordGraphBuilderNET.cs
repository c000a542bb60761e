/*
 * Wraps a native recorder that writes frames from a FrameObserverNET pipe, together with an audio
 * device, into an output file, using a profile file. Callers configure it with SetProfileFile,
 * SetAudioDevice and SetSourcePipe, then call BuildCaptureGraphVirtualCam, RunCaptureGraph and
 * StopCaptureGraph. SetSourcePipe must come before running or stopping, because both of those set
 * the pipe's Recording flag through the stored reference. Negative result codes become exceptions,
 * and Dispose or the finalizer frees the native object once.
 */
namespace BranoVio
{
	using System;

	public unsafe class RecordGraphBuilderNET : IDisposable
	{
		private RecordGraphBuilder* m_pGraphBuilder;
		protected GraphState graphState;
		protected FrameObserverNET pipe;

		public RecordGraphBuilderNET(DevicesManagerNET devicesManager)
		{
			RecordGraphBuilder* memory = (RecordGraphBuilder*)Module1.New(84u);
			// Uses the same pattern as GraphBuilderNET: the finally block frees the raw memory if
			// the native constructor throws.
			bool constructed = false;
			RecordGraphBuilder* builder;
			try
			{
				builder = memory != null ? Module1.ConstructRecordGraphBuilder(memory, devicesManager._getInternalObject()) : null;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					Module1.delete((void*)memory);
				}
			}
			m_pGraphBuilder = builder;
			this.graphState = GraphState.Stopped;
		}

		public void SetProfileFile(string profileFile)
		{
			int hr;
			fixed (char* p = profileFile) hr = Module1.SetProfileFile(m_pGraphBuilder, p);
			if (hr < 0)
			{
				throw new Exception("Failed to set profile " + profileFile);
			}
		}

		public void SetAudioDevice(string deviceName)
		{
			int hr;
			fixed (char* name = deviceName) hr = Module1.SetAudioDevice(m_pGraphBuilder, name);
			if (hr < 0)
			{
				throw new Exception("Failed to set audio device " + deviceName + " " + hr);
			}
		}

		/// <summary>
		/// Builds the graph that records the frames of the source pipe (through a virtual camera)
		/// and the audio device into outputFile.
		/// </summary>
		public void BuildCaptureGraphVirtualCam(int width, int height, string outputFile)
		{
			int hr;
			fixed (char* file = outputFile) hr = Module1.BuildCaptureGraphVirtualCam(m_pGraphBuilder, width, height, file);
			if (hr < 0)
			{
				throw new Exception("Failed to build capture graph " + hr);
			}
		}

		public void RunCaptureGraph()
		{
			int hr = Module1.RunCaptureGraph(m_pGraphBuilder);
			if (hr < 0)
			{
				throw new Exception("Failed to run capture graph " + hr);
			}
			// The record page keeps face data while the pipe is recording.
			pipe.Recording = true;
		}

		public void StopCaptureGraph()
		{
			int hr = Module1.StopCaptureGraph(m_pGraphBuilder);
			// The flag is cleared before the result check, so the pipe stops recording even when
			// the native stop fails.
			pipe.Recording = false;
			if (hr < 0)
			{
				throw new Exception("Failed to stop graph " + hr);
			}
		}

		public void SelfDiagnose()
		{
			int hr = Module1.SelfDiagnose(m_pGraphBuilder);			
			if (hr < 0)
			{
				// Any failure of the self-check is reported as a missing ASF writer, and the
				// message names qasf.dll in the system directory.
				throw new Exception(String.Format("ASF Writer not found. File {0}\\qasf.dll might be missing or corrupted.", Environment.SystemDirectory));
			}
		}
		public void SetSourcePipe(FrameObserverNET frameObserver)
		{
			Module1.SetObserver(m_pGraphBuilder, (IFrameObserver*)frameObserver._getInternalObject());
			// Keeps a reference to the managed wrapper whose inner observer the native builder was
			// given, which also keeps the wrapper from being collected.
			pipe = frameObserver;
		}

		~RecordGraphBuilderNET()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Frees the native builder once; a repeat call finds the pointer null.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Unlike GraphBuilderNET, this only frees the native object and makes no separate
			// destroy call.
			RecordGraphBuilder* builder = m_pGraphBuilder;
			if (builder != null)
			{
				Module1.delete((void*)builder);
				m_pGraphBuilder = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
