/*
 * Connects a native frame processor to WPF rendering. The native side calls Process with an input
 * buffer, and Process runs UpdateInputAndRender on the render target's dispatcher. It then copies
 * the resulting 32-bit frame from m_processed into a 24-bit output buffer, flipping the rows
 * vertically. SetSize must run before Process, because it creates the render target whose
 * dispatcher Process uses and allocates m_processed. The constructor builds the native processor
 * around this instance, and Dispose or the finalizer frees both the processor and the frame
 * buffer.
 */
#define TRACE

namespace BranoVio
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    using System.Diagnostics;
    using System.Runtime.ExceptionServices;
    using System.Windows.Interop;
    using System.Windows.Threading;
    
    public unsafe partial class FrameProcessorWPF : IDisposable
    {
        internal FrameProcessor *_getInternalObject()
        {
            return this.m_fp;
        }

        /// <summary>
        /// Native processor built in the constructor; null if its allocation returned null, and set
        /// back to null once freed.
        /// </summary>
        private FrameProcessor *m_fp;
        private byte *m_buf;
        private int m_len;
        private byte *m_processed;
        private Double m_frameTime;
        private int m_width;
        private int m_height;
        /// <summary>
        /// Stored as 1 or 0 from the constructor's flag; nonzero skips UpdateInput and skips
        /// creating the WriteableBitmap in SetSize.
        /// </summary>
        private int m_ignoreInput;

        internal void Process(Double frameTime, byte *_in, byte *@out, int len)
        {
            Module1.timeGetTime();
			
            this.m_frameTime = frameTime;
            this.m_buf = _in;
            this.m_len = len;
            this.target.Dispatcher.Invoke(new Action(this.UpdateInputAndRender));           
            Module1.Sleep(10u);
            
            int y;
            int x;

            int width;
            for (y = 0; 
                y < this.m_height; 
                ++y)
            {
                width = this.m_width;

                // Source rows are read bottom-up at 4 bytes per pixel: with height 480, output row
                // 0 comes from source row 479, which flips the image vertically.
                byte *p =  this.m_processed + ((this.m_height - 1 - y) * width * 4);
                // Output rows are packed at 3 bytes per pixel, so the fourth source byte of each
                // pixel is dropped.
                byte *_out = width * y * 3 + @out;

                for (x = 0; 
                    x < this.m_width; 
                    ++x)
                {
                    *_out = p[0];
                    _out[1] = p[1];
                    _out[2] = p[2];
                    _out += 3;
                    p += 4;
                }
            }
        }

        private event FrameEventHandler FrameUpdatedEvent;

        public event FrameEventHandler FrameUpdated
        {
            // Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
            // handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.FrameUpdatedEvent = 
                    (FrameEventHandler) 
                        Delegate.Combine(this.FrameUpdatedEvent, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.FrameUpdatedEvent = 
                    (FrameEventHandler) 
                        Delegate.Remove(this.FrameUpdatedEvent, value);
            }
        }

        protected void raise_FrameUpdated(Double frameTime)
        {
            // Copying to a local means a handler removed on another thread after the null check
            // cannot cause a null invocation.
            FrameEventHandler FrameUpdatedEvent = this.FrameUpdatedEvent;
            if (FrameUpdatedEvent != null)
            {
                FrameUpdatedEvent(frameTime);
            }
        }

        protected WriteableBitmap frame;
        protected RenderTargetBitmap target;
        protected byte[] arrOutput;
        protected UIElement visual;

        /// <summary>
        /// Runs on the dispatcher thread through Process; handlers see the frame time after the
        /// input update and before Render.
        /// </summary>
        protected void UpdateInputAndRender()
        {
            if (this.m_ignoreInput == 0)
            {
                this.UpdateInput();
            }

            FrameEventHandler FrameUpdatedEvent = this.FrameUpdatedEvent;
            if (FrameUpdatedEvent != null)
            {
                FrameUpdatedEvent(this.m_frameTime);
            }

            this.Render();
        }

        public WriteableBitmap Frame
        {
            get
            {
                return this.frame;
            }
        }

        public FrameProcessorWPF(
            UIElement v, 
            [MarshalAs(UnmanagedType.U1)] bool ignoreInput)
        {
            this.m_buf = null;
            this.m_processed = null;

            // If ConstructFrameProcessor throws, constructed stays false, the finally block frees the raw
            // block, and the exception propagates. If New returns null, m_fp stays null and no
            // exception is thrown.
            FrameProcessor *memory = (FrameProcessor *) Module1.New(8u);
            bool constructed = false;
            FrameProcessor *processor;
            try
            {
                if (memory != null)
                {
                    processor = Module1.ConstructFrameProcessor(memory, this);
                    constructed = true;
                }
                else
                {
                    processor = null;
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
            this.m_fp = processor;

            this.visual = v;
            this.arrOutput = null;
            this.m_ignoreInput = ignoreInput ? 1 : 0;
            this.m_width = 0;
            this.m_height = 0;
            this.m_len = 0;
        }

        ~FrameProcessorWPF()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Dispose(true) traces and frees, while the finalizer path frees without tracing. Both
        /// release m_processed and the native processor.
        /// </summary>
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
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
            GC.SuppressFinalize(this);
        }

        private void Destruct()
        {
            // Only the disposing path traces; FinalizeNative performs the same frees without it.
            Trace.WriteLine("FrameProcessorWPF::~FrameProcessorWPF\n");
            byte *processed = this.m_processed;
            if (processed != null)
            {
                Module1.FreeMemoryBlock(processed);
            }
            FrameProcessor *fp = this.m_fp;
            if (fp != null)
            {
                // The handle sits 4 bytes into the native processor and is released before the
                // processor itself is deleted.
                Module1.FreeProcessorHandle((FrameProcessorHandle *)((byte *)fp + 4));
                Module1.delete(fp);
                // Nulling the pointer makes a repeated call skip the processor release.
                this.m_fp = null;
            }
        }

        private void FinalizeNative()
        {
            byte *processed = this.m_processed;
            if (processed != null)
            {
                Module1.FreeMemoryBlock(processed);
            }
            FrameProcessor *fp = this.m_fp;
            if (fp != null)
            {
                Module1.FreeProcessorHandle((FrameProcessorHandle *)((byte *)fp + 4));
                Module1.delete(fp);
                this.m_fp = null;
            }
        }

        /// <summary>
        /// Must precede Process: it sets the copy loop's dimensions, creates the render target and
        /// allocates m_processed. For 640 x 480, arrOutput and m_processed each hold 1,228,800
        /// bytes.
        /// </summary>
        public void SetSize(int width, int height)
        {
            this.m_width = width;
            this.m_height = height;

            if (this.m_ignoreInput == 0)
            {
                // Created only when input is not ignored; otherwise Frame stays null or keeps a
                // bitmap from an earlier call.
                this.frame = new
                    WriteableBitmap(
                        width, // px
                        height, // px
                        96,
                        96,
                        PixelFormats.Bgr24,
                        (BitmapPalette) null);
            }

            this.target = new
                RenderTargetBitmap(
                    width,
                    height,
                    96,
                    96,
                    PixelFormats.Pbgra32);

            // This intermediate buffer used to write 32 bpp frame into
            var length = width * height * 4 /* 32 bits = 4 bytes */;
            this.arrOutput = new byte[length];

            // Buffer where we hold the 32bpp frame
            byte *processed = this.m_processed;
            // Releasing the old block first lets SetSize be called again on a size change without
            // keeping the previous buffer.
            if (processed != null)
            {
                Module1.FreeMemoryBlock(processed);
            }
            this.m_processed = (byte *) Module1.AllocateBlock((uint) length);
        }

        public void SetVisual(UIElement v)
        {
            this.visual = v;
        }
        
        /// <summary>
        /// Signature of FrameUpdated handlers, which receive the frame time that was passed to
        /// Process.
        /// </summary>
        public delegate  void FrameEventHandler(Double frameTime);
    }
}
