/*
 * Gets and sets the master volume of the playback endpoint that Windows reports as the default
 * multimedia render device. The endpoint is looked up once in the constructor, so an instance
 * keeps using that device.
 */
using CoreAudioApi;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DranoRex
{
    public class CMasterVolume
    {
        private MMDevice device;

        public CMasterVolume()
        {
            var enumerator = new MMDeviceEnumerator();
            device = enumerator.GetDefaultAudioEndpoint(EDataFlow.eRender, ERole.eMultimedia);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CMasterVolume::CMasterVolume()  GetLastError() = " + Marshal.GetLastWin32Error());
        }

        public float volume
        {
            get
            {
                // The scalar level runs from 0.0 for silent to 1.0 for full.
                return device.AudioEndpointVolume.MasterVolumeLevelScalar;
            }
            set
            {
                device.AudioEndpointVolume.MasterVolumeLevelScalar = value;
            }
        }
    }
}
