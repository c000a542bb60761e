/*
 * Wraps a native graph builder that captures video from a device and hands frames to its own
 * FrameObserverNET, while the run state is kept in a managed field. The expected order is:
 * construct, SetVideoDevice, BuildGraph, then RunGraph, PauseGraph or StopGraph. BuildGraph sizes
 * the observer from the dimensions the native side settles on. Calls that check a result code
 * throw on a negative value, and Run, Pause and Stop update the state only after the native call
 * succeeds. Dispose or the finalizer destroys the graph and frees the native memory once.
 */
namespace BranoVio
{
	using System;
	using System.Runtime.InteropServices;

	public unsafe class GraphBuilderNET : IDisposable
	{
		/// <summary>
		/// Owned native object; it is null after Dispose or if the allocation returned null.
		/// </summary>
		private GraphBuilder* m_pGraphBuilder;
		protected GraphState graphState;
		protected FrameObserverNET frameObserver;

		public bool IsRunning
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.graphState == GraphState.Running; }
		}

		public bool IsStopped
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.graphState == GraphState.Stopped; }
		}

		public bool IsPaused
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return this.graphState == GraphState.Paused; }
		}

		public FrameObserverNET FrameObserver
		{
			get { return this.frameObserver; }
		}

		public GraphBuilderNET(DevicesManagerNET devicesManager)
		{
			frameObserver = new FrameObserverNET();
			frameObserver.VerticalFlip = true;

			GraphBuilder* memory = (GraphBuilder*)Module1.New(104u);
			// If the native constructor throws, constructed stays false and the finally block
			// frees the raw memory so it does not leak. A null allocation skips construction and
			// leaves the builder null.
			bool constructed = false;
			GraphBuilder* builder;
			try
			{
				builder = memory != null ? Module1.ConstructGraphBuilder(memory, devicesManager._getInternalObject(), (IFrameObserver*)frameObserver._getInternalObject()) : null;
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
			graphState = GraphState.Stopped;
		}

		public void SetVideoDevice(string deviceName)
		{
			int hr;
			// fixed pins the string so the native call gets a stable pointer to its characters.
			fixed (char* name = deviceName) hr = Module1.SetVideoDevice(this.m_pGraphBuilder, name);
			if (hr < 0)
			{
				throw new Exception("Failed to set video device " + deviceName + " " + hr);
			}
		}

		public void BuildGraph(int width, int height)
		{
			// The state is reset first, so a failed build leaves it reading Stopped.
			graphState = GraphState.Stopped;

			int hr = Module1.BuildGraph(this.m_pGraphBuilder, width, height);
			if (hr < 0)
			{
				throw new Exception("Failed to build graph " + hr);
			}

			// Sizes the observer from the builder's own width and height fields rather than from
			// the requested arguments.
			frameObserver.SetSize(m_pGraphBuilder->width, m_pGraphBuilder->height, 3);
		}

		public void BuildAudioGraph()
		{
			int hr = Module1.BuildAudioGraph(this.m_pGraphBuilder);
			if (hr < 0)
			{
				throw new Exception("Failed to build audio graph " + hr);
			}
		}

		public void PauseGraph([MarshalAs(UnmanagedType.U1)] bool bWait)
		{
			int hr = Module1.PauseGraph(this.m_pGraphBuilder, bWait);
			if (hr < 0)
			{
				throw new Exception("Failed to pause graph " + hr);
			}
			graphState = GraphState.Paused;
		}

		public void StopGraph()
		{
			int hr = Module1.StopGraph(this.m_pGraphBuilder);
			if (hr < 0)
			{
				throw new Exception("Failed to stop graph " + hr);
			}
			graphState = GraphState.Stopped;
		}

		public void DestroyGraph()
		{
			// Tears down the graph and releases the observer, but keeps the native builder
			// allocated and leaves graphState unchanged; Dispose still frees the builder later.
			Module1.DestroyGraph(this.m_pGraphBuilder);
			this.frameObserver.Release();
		}

		public void RunGraph()
		{
			int hr = Module1.RunGraph(this.m_pGraphBuilder);
			if (hr < 0)
			{
				throw new Exception("Failed to run graph " + hr);
			}
			graphState = GraphState.Running;
		}
		public void EnableVideoRenderer([MarshalAs(UnmanagedType.U1)]bool enable)
		{
			// Only sets a field on the native object; no native call is made here.
			this.m_pGraphBuilder->enableVMR = enable;
		}

		public int GetSoundLevel()
		{
			return Module1.GetSoundLevel(this.m_pGraphBuilder);
		}

		public void ShowVideoPropPage()
		{
			int hr = Module1.ShowVideoPropPage(this.m_pGraphBuilder, 0);
			if (hr < 0)
			{
				throw new Exception("Failed to show video proppage! " + hr);
			}
			
		}

		~GraphBuilderNET()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Tears down the graph and frees the native builder once; a repeat call finds the pointer null.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			GraphBuilder* builder = m_pGraphBuilder;
			if (builder != null)
			{
				Module1.DestroyGraph(builder);
				Module1.delete((void*)builder);
				m_pGraphBuilder = null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			// The native memory is already freed, so the finalizer need not run.
			GC.SuppressFinalize(this);
		}
	}
}
