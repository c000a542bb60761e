namespace BranoVio
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;

    public unsafe partial class FrameProcessorWPF
    {
        /// <summary>
        /// Puts the graph's input frame into Frame. The graph hands 24 bpp rows bottom-up, each
        /// padded to 4 bytes; the bitmap is top-down.
        /// </summary>
        protected void UpdateInput()
        {
            int stride = (this.m_width * 3 + 3) & ~3;
            this.frame.Lock();
            for (int y = 0; y < this.m_height; ++y)
            {
                Buffer.MemoryCopy(this.m_buf + (this.m_height - 1 - y) * stride, (byte*)this.frame.BackBuffer + y * this.frame.BackBufferStride, this.frame.BackBufferStride, this.m_width * 3);
            }
            this.frame.AddDirtyRect(new Int32Rect(0, 0, this.m_width, this.m_height));
            this.frame.Unlock();
        }

        /// <summary>
        /// Renders the visual as it stands into target and keeps its 32 bpp pixels, top-down, in
        /// m_processed for Process to hand back to the graph.
        /// </summary>
        protected void Render()
        {
            this.target.Clear();
            this.target.Render(this.visual);
            this.target.CopyPixels(this.arrOutput, this.m_width * 4, 0);
            Marshal.Copy(this.arrOutput, 0, (IntPtr)this.m_processed, this.arrOutput.Length);
        }
    }
}
