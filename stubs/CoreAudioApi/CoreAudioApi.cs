// Stand-in for Windows' audio endpoint API (COM, namespace CoreAudioApi), which this machine
// lacks. It holds only the members that DranoRex's CMasterVolume calls: each data flow has one
// default endpoint, whose master level is kept for the life of the process.
using System;
using System.Collections.Generic;

namespace CoreAudioApi
{
    public enum EDataFlow { eRender, eCapture, eAll }

    public enum ERole { eConsole, eMultimedia, eCommunications }

    public class AudioEndpointVolume
    {
        private float level = 1.0f;

        // 0.0 for silent to 1.0 for full volume; the endpoint refuses any other level.
        public float MasterVolumeLevelScalar
        {
            get { return level; }
            set
            {
                if (value < 0.0f || value > 1.0f)
                    throw new ArgumentOutOfRangeException(nameof(value));
                level = value;
            }
        }
    }

    public class MMDevice
    {
        internal MMDevice(AudioEndpointVolume volume)
        {
            AudioEndpointVolume = volume;
        }

        public AudioEndpointVolume AudioEndpointVolume { get; }
    }

    public class MMDeviceEnumerator
    {
        private static readonly Dictionary<EDataFlow, AudioEndpointVolume> endpoints = new Dictionary<EDataFlow, AudioEndpointVolume>();

        // Every role shares the one default endpoint of its data flow.
        public MMDevice GetDefaultAudioEndpoint(EDataFlow dataFlow, ERole role)
        {
            lock (endpoints)
            {
                if (!endpoints.ContainsKey(dataFlow))
                    endpoints[dataFlow] = new AudioEndpointVolume();
                return new MMDevice(endpoints[dataFlow]);
            }
        }
    }
}
