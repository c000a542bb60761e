/*
 * Wraps a native reference clock pointer so internal code can reach it through GetClock, and ties
 * its release to the dispose pattern. The internal constructor stores a borrowed pointer, and both
 * explicit disposal and finalization end in FinalizeNative.
 */
namespace BranoVio
{
    using System;
    using System.Runtime.ExceptionServices;

    using System.Runtime.InteropServices;
    using System.Windows;

    public unsafe partial class ReferenceClock : IDisposable
    {
        internal IReferenceClock *GetClock()
        {
            return this.m_pClock;
        }

        private IReferenceClock *m_pClock;
        private bool m_ownClock;

        /// <summary>
        /// The clock pointer is borrowed. m_ownClock is false, and no reference is added here.
        /// </summary>
        internal ReferenceClock(IReferenceClock *pClock)
        {
            this.m_pClock = pClock;
            this.m_ownClock = false;
        }

        ~ReferenceClock()
        {
            this.Dispose(false);
        }

        private void Destruct()
        {
            this.FinalizeNative();
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches call FinalizeNative, so disposing and finalizing release native state
            // the same way.
            if (disposing)
            {
                this.FinalizeNative();
            }
            else
            {
                this.FinalizeNative();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization stops the finalizer from running FinalizeNative again after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
