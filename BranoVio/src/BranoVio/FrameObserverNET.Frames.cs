using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace BranoVio {
	public partial class FrameObserverNET {
		/// <summary>
		/// Called on the graph's thread with each frame: its rows (m_channels bytes a pixel,
		/// m_srcStride apart) go into m_buf as 4-byte pixels, upside down when VerticalFlip is set.
		/// The timer shows them.
		/// </summary>
		internal unsafe void FrameReceived(double frameTime, byte* pBits, int len) {
			if(m_buf==null) return;
			for(int y = 0; y < m_height; ++y) {
				byte* src = pBits + (m_flipY ? m_height - 1 - y : y) * m_srcStride;
				byte* dst = m_buf + y * m_width * 4;
				for(int x = 0; x < m_width; ++x, src += m_channels, dst += 4) {
					dst[0] = src[0]; dst[1] = src[1]; dst[2] = src[2]; dst[3] = 255;
				}
			}
			m_frameTime = frameTime;
			m_newFrame = true;
		}

		/// <summary>
		/// The capture graph asks for the latest frame as 24 bpp rows, bottom-up. Returns the bytes
		/// written.
		/// </summary>
		internal unsafe uint FillBuffer(byte* pData, int width, int height) {
			if(m_buf==null || width != m_width || height != m_height) return 0;
			for(int y = 0; y < height; ++y) {
				byte* src = m_buf + (height - 1 - y) * width * 4;
				for(int x = 0; x < width; ++x, src += 4, pData += 3) {
					pData[0] = src[0]; pData[1] = src[1]; pData[2] = src[2];
				}
			}
			return (uint)(width * height * 3);
		}

		/// <summary>
		/// Copies the latest frame (BGRA, top-down) into buf, as far as it fits.
		/// </summary>
		public unsafe void FillManagedBuffer(byte[] buf) {
			if(m_buf!=null) Marshal.Copy((IntPtr)m_buf, buf, 0, Math.Min(buf.Length, m_bufSize));
		}

		unsafe void timerUpdate_Tick(object sender, EventArgs e) {
			if(!m_newFrame || m_buf==null) return;
			m_newFrame = false;
			frame.WritePixels(new Int32Rect(0, 0, m_width, m_height), (IntPtr)m_buf, m_bufSize, m_width * 4);
			if(FrameUpdated != null) FrameUpdated(m_frameTime);
			if(FrameProcessed != null) FrameProcessed(m_frameTime);
		}
	}
}
