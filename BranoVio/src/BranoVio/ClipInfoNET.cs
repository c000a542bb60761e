/*
 * Wraps a native clip-information block of 88 bytes. The constructor allocates it and initializes
 * it from a file name, and the properties read its fields directly at fixed byte offsets. Dispose,
 * Destruct and FinalizeNative each run the same release: UnInitialize, delete, then clear the
 * pointer. Reset clears the native state and drops the cached Frame bitmap. Reset and the
 * native-backed properties dereference the pointer without a check, so they need a live object.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BranoVio
{
    public class ClipInfoNET: IDisposable
    {
        unsafe BranoVio.ClipInfo* m_pClipInfo;
        unsafe internal BranoVio.ClipInfo* _getInternalObject() { return m_pClipInfo; }

        /// <summary>
        /// Opens fileName and reads its facts into the native object.
        /// </summary>
        public unsafe ClipInfoNET(String fileName)
        {
            // 88 bytes covers every offset the properties read: the furthest is SampleSize, which
            // reads 4 bytes at offset 84 and ends at 88.
            this.m_pClipInfo = (BranoVio.ClipInfo*)Module1.New(88u);
            this.fileName = fileName;
            int hr;
            // `fixed` pins the string so the native initializer gets a stable pointer to its
            // characters, valid only for this call.
            fixed (char* name = fileName) hr = m_pClipInfo->Initialize(name);
            // A negative result means failure. Destruct frees the block before the throw, and the
            // message carries both the file name and the code.
            if (hr < 0)
            {
                this.Destruct();
                throw new Exception("Failed to open clip " + fileName + " " + hr);
            }
        }

        unsafe void Destruct()
        {
            BranoVio.ClipInfo* pTemp;
            // Copying the pointer to a local and testing it for null makes a second release do
            // nothing, because the first release set the field to null.
            if ((pTemp = m_pClipInfo) != null)
            {
                pTemp->UnInitialize();
                Module1.delete((void*)pTemp);
                this.m_pClipInfo = (BranoVio.ClipInfo*)0;
            }
        }

        unsafe void FinalizeNative()
        {
            BranoVio.ClipInfo* pTemp;
            if ((pTemp = m_pClipInfo) != null)
            {
                pTemp->UnInitialize();
                Module1.delete((void*)pTemp);
                this.m_pClipInfo = (BranoVio.ClipInfo*)0;
            }
        }
        /// <summary>
        /// Each flag is one byte, read as true when it is nonzero.
        /// </summary>
        public unsafe bool HasVideo { get { return (*(Byte*)((Byte*)m_pClipInfo+32)) != 0; } }
        public unsafe bool IsPicture { get { return (*(Byte*)((Byte*)m_pClipInfo+56)) != 0; } }
        public unsafe int Width { get { return (*(int*)((Byte*)m_pClipInfo+36)); } }
        public unsafe int Height { get { return (*(int*)((Byte*)m_pClipInfo+40)); } }
        public unsafe double VideoDuration { get { return (*(double*)((Byte*)m_pClipInfo+48)); } }
        public unsafe bool HasAudio { get { return (*(Byte*)((Byte*)m_pClipInfo+57)) != 0; } }
        public unsafe double AudioDuration { get { return (*(double*)((Byte*)m_pClipInfo+64)); } }
        public unsafe double Frequency { get { return (*(double*)((Byte*)m_pClipInfo+72)); } }
        public unsafe int Channels { get { return (*(int*)((Byte*)m_pClipInfo+80)); } }
        public unsafe int SampleSize { get { return (*(int*)((Byte*)m_pClipInfo+84)); } }
        public global::System.Drawing.Bitmap Frame { get { return frame; } set { frame = value; } }
        public string FileName { get { return fileName; } }
        public global::System.DateTime ModifiedTime { get { return modifiedTime; } }
        /// <summary>
        /// The native ReSet runs first. Frame is then set to null, so any bitmap assigned earlier
        /// is no longer held by this object.
        /// </summary>
        public unsafe void Reset()
        {
            this.m_pClipInfo->ReSet();
            this.frame = null;
        }

        global::System.Drawing.Bitmap frame;
        String fileName;
        DateTime modifiedTime;

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        unsafe protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                BranoVio.ClipInfo* pTemp;
                if ((pTemp = this.m_pClipInfo) != null)
                {
                    pTemp->UnInitialize();
                    Module1.delete((void*)pTemp);
                    this.m_pClipInfo = (BranoVio.ClipInfo*)0;
                }
            }
            else
            {
                // This path releases through FinalizeNative, the same release as the branch above.
                this.FinalizeNative();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed because Dispose(true) has already released the native
            // block.
            GC.SuppressFinalize(this);
        }
    }
}
