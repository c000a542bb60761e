namespace BranoVio
{
    public unsafe partial class ReferenceClock
    {
        /// <summary>
        /// The clock is borrowed (m_ownClock is false), so only the pointer is dropped.
        /// </summary>
        private void FinalizeNative()
        {
            this.m_pClock = null;
        }
    }
}
