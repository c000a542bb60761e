using System;
using System.Collections.Generic;

namespace BranoVio
{
    public partial class DevicesManagerNET
    {
        /// <summary>
        /// Names of the devices found by the last QueryVideoDevices, in the engine's order.
        /// </summary>
        public unsafe List<String> GetVideoDevicesName()
        {
            List<String> names = new List<String>();
            for (int i = 0; i < m_pDevicesManager->videoCount; ++i) names.Add(m_pDevicesManager->GetVideoDeviceName(i));
            return names;
        }

        public unsafe List<String> GetAudioDevicesName()
        {
            List<String> names = new List<String>();
            for (int i = 0; i < m_pDevicesManager->audioCount; ++i) names.Add(m_pDevicesManager->GetAudioDeviceName(i));
            return names;
        }

        /// <summary>
        /// Frees the native object once; after that the pointer is null and a repeat call does nothing.
        /// </summary>
        protected unsafe virtual void Dispose(bool disposing)
        {
            BranoVio.DevicesManager* pTemp;
            if ((pTemp = m_pDevicesManager) != null)
            {
                Module1.delete((void*)pTemp);
                this.m_pDevicesManager = (BranoVio.DevicesManager*)0;
            }
        }
    }
}
