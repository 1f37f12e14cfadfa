/*
 * Audio capture contract: device listing, starting capture by name, stopping, and a peak-level
 * event.
 */
using System;
using MediaDevice.Models;
using MediaDevice.Services.Audios;

namespace MediaDevice.Services.Audios
{
    public interface IAudioInputService : IDeviceInputService
    {
        bool InitialAudioInput(string audioInputDeviceName);
        void StopAudioInput();
        event EventHandler<AudioEventArgs> AudioDataAvailable;
    }
}
