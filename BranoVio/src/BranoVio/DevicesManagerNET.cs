/*
 * Wraps a native device manager held in a 68-byte block. The constructor allocates and constructs
 * it, and each Query method forwards to the native call and turns a negative result into an
 * exception.
 */
using System;

namespace BranoVio
{
    public partial class DevicesManagerNET: IDisposable
    {
        unsafe BranoVio.DevicesManager* m_pDevicesManager;
        unsafe internal BranoVio.DevicesManager* _getInternalObject() { return m_pDevicesManager; }
        public unsafe DevicesManagerNET()
        {
            BranoVio.DevicesManager* memory = (BranoVio.DevicesManager*)Module1.New(68u);
            bool constructed = false;
            BranoVio.DevicesManager* manager;
            try
            {
                // If allocation returns null, manager stays null and Construct is skipped. If
                // Construct throws, the finally block deletes the raw memory, so no block is left
                // allocated.
                manager = memory != null ? memory->Construct() : null;
                constructed = true;
            }
            finally
            {
                if (!constructed) Module1.delete(memory);
            }
            m_pDevicesManager = manager;
   
        }        
        public unsafe void QueryVideoDevices()
        {
           int hr = (m_pDevicesManager)->QueryVideoDevices();
           // The failure message contains only the numeric result code.
           if (hr < 0) throw (new System.Exception("Failed " + hr));
        }
        public unsafe void QueryAudioDevices() 
        {
                int hr = (m_pDevicesManager)->QueryAudioDevices();
                if (hr < 0) throw (new System.Exception("Failed " + hr));
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
