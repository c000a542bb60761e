/*
 * Bridges a native frame observer to WPF. The constructor builds a native FrameObserver bound to
 * this object and a native track, creates a 256x256 BGRA face bitmap with a matching raw buffer,
 * and starts a 5 ms DispatcherTimer that drives timerUpdate_Tick. SetSize must run before frames
 * are handled, since it creates the Frame bitmap and the BGRA pixel buffer for the given size.
 * Release stops the timer and frees that buffer, and a later SetSize allocates a new one and
 * restarts the timer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BranoVio {
	public partial class FrameObserverNET {
		public event BranoVio.FrameObserverNET.FrameEventHandler FrameUpdated;
		public event BranoVio.FrameObserverNET.FrameEventHandler FrameProcessed;

		public event BranoVio.FrameObserverNET.FrameEventHandler ReplayFaceData;

	#region Properties
		public Rect FaceBound {
			get {
				return new Rect(0, 0, 0, 0);
			}
		}
		public bool HasFace { get { return hasFace;} set{ hasFace = value;} }
		private bool hasFace;

		public MatrixTransform FaceTransform { get{return faceTransform;} set{faceTransform = value;} }
		public WriteableBitmap Frame { get {return frame;} }
		public WriteableBitmap Face { get {return face;} }
		/// <summary>
		/// Setting this to true restarts the recording clock, even if it was already on: start and
		/// frame time go to 0 and the written time to -1. Setting it to false leaves those values
		/// as they are.
		/// </summary>
		public bool Recording { get { return m_recording; } 
			set 
			{ 
				if (value)
				{
					m_recordStartTime = 0;
					m_recordFrameTime = 0;
					m_writtenRecordFrameTime = -1;
				}
				m_recording = value; 
			} 
		}
		public bool VerticalFlip { get{return m_flipY;} set{m_flipY = value;} }
		public bool GreenScreen { get{return m_greenScreen;} set{m_greenScreen = value;} }
		public bool IgnoreBlackFrame { get{return m_ignoreBlackFrame;} set{m_ignoreBlackFrame = value;} }
		public uint Colorize { get{return m_colorize;} set{m_colorize = value;} }

		public bool FaceTracking { get{return m_faceTracking;} set{m_faceTracking = value;} }
		public double FrameTime { get{return m_frameTime;} }
		public double RecordFrameTime { get{return m_recordFrameTime;} }
		public int Width { get{return m_width;} }
		public int Height { get{return m_height;} }
		public System.Drawing.PointF[] FaceCorners { get{return m_faceCorners;} set{m_faceCorners = value;} }
		public Rect FaceRect { get{return faceRect;} }
		public bool IsPlayback { get { return m_playback;} set { m_playback = value;  } }

		protected	DispatcherTimer		timerUpdate;
		protected WriteableBitmap frame;
		protected MatrixTransform faceTransform;
		protected WriteableBitmap face;
	#endregion
		internal unsafe FrameObserver* _getInternalObject() { return m_pObserver; }

		unsafe public FrameObserverNET() {
			m_buf = null;
			m_newFrame = false;
			m_flipY = false;
			m_greenScreen = false;
			m_ignoreBlackFrame = false;
			m_faceTracking = false;
			m_colorize = 0;
			m_raw = null;
			m_rawSize = 0;
			m_recording = false;
			m_playback = false;

			// If native allocation returns null, the observer pointer stays null; if construction
			// throws, the raw memory is deleted and the exception rethrown, so no half-built
			// object is kept.
			FrameObserver* observer = (FrameObserver*)Module1.New(8u);
			try {
				m_pObserver = observer != null ? FrameObserver.Construct((void*)observer, this) : null;
			}
			catch {
				Module1.delete((void*)observer);
				throw;
			}
			
			timerUpdate = new DispatcherTimer();
			timerUpdate.Interval = TimeSpan.FromMilliseconds(5);
			timerUpdate.Tick += timerUpdate_Tick;
			timerUpdate.Start();

			m_faceCorners = new System.Drawing.PointF[4];

			IFXTrack* track = (IFXTrack*)Module1.New(104u);
			try {
				m_pTrack = track != null ? FXTrack.Construct((void*)track) : null;
			}
			catch {
				Module1.delete((void*)track);
				throw;
			}

			face = new WriteableBitmap(256, 256, 96, 96, PixelFormats.Bgra32, null);
			// Raw face buffer sized for the face bitmap: 256 × 256 pixels × 4 bytes = 262,144
			// bytes.
			m_rawFace = (byte*)Module1.AllocateArray(256*256*4);
		}

		public void Release()
		{
			timerUpdate.Stop();

			unsafe {
				// The pointer is nulled after freeing so a second Release does not free it again.
				if(m_buf!=null) {
					Module1.FreeArray((void*)m_buf);
					m_buf = null;
				}
			}
			m_newFrame = false;
		}

		unsafe public void SetSize(int width, int height, int channels) {
			frame = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
				
			{
				// The source row length is rounded up to a multiple of 4 bytes. For example, width
				// 101 with 3 channels gives 303, which the loop raises to 304, while width 640
				// with 3 channels gives 1920 and is kept.
				int rowBytes = width * channels;
				m_srcStride = rowBytes;

				if((rowBytes&3) != 0) {
					int stride = rowBytes;
					while((m_srcStride&3)!=0) {
						++stride;
						m_srcStride = stride;
					}
				}
			}
			// The destination buffer always uses 4 bytes per pixel to match the Bgra32 bitmap,
			// whatever the source channel count: 640 × 480 gives 1,228,800 bytes.
			m_bufSize = width * height * 4;
			m_width = width;
			m_height = height;
			m_channels = channels;

			{
				// The field is cleared before the old buffer is freed, so it never holds a freed
				// pointer.
				byte* srcbufTemp = m_buf;
				m_buf = null;
				if(srcbufTemp!=null) Module1.FreeArray((void*)srcbufTemp);
			}

			m_buf = (byte*)Module1.AllocateArray((uint)m_bufSize);
			// A graph built again after Release shows its frames too.
			timerUpdate.Start();
		}

		public void ReportStats(double frameRate, double timePerFrame) {
		}

		public delegate void FrameEventHandler(double frameTime);

		private unsafe byte* m_buf;
		private int m_bufSize;
		private unsafe byte* m_raw;
		private int m_rawSize;
		private unsafe byte* m_rawFace;
		private bool m_newFrame;
		private double m_frameTime;
		private unsafe FrameObserver* m_pObserver;
		private System.Drawing.PointF[] m_faceCorners;
		private bool m_flipY;
		private bool m_greenScreen;
		private bool m_ignoreBlackFrame;
		private uint m_colorize;
		private int m_width;
		private int m_height;
		private int m_channels;
		private int m_srcStride;
		private bool m_recording;
		private uint m_recordStartTime;
		private uint m_recordFrameTime;
		private int m_writtenRecordFrameTime;
		private bool m_faceTracking;
		private unsafe IFXTrack* m_pTrack;
		private bool m_playback;
		public Rect faceRect;

	}
}
