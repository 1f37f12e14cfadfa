/*
 * Lists DirectShow audio capture devices and records from one of them through NAudio, raising a
 * peak-level event after each batch of samples. InitialAudioInput picks a WaveIn device by name,
 * starts 16-bit mono capture and wires the data handler. That handler and Reset share the running
 * min, max and count fields. StopAudioInput unhooks and disposes the recorder.
 */
using System;
using System.Collections.Generic;
using DirectShowLib;
using MediaDevice.Models;
using NAudio.Wave;

namespace MediaDevice.Services.Audios
{
    public class AudioInputService : IAudioInputService
    {
        private WaveIn _waveIn = null;

        /// <summary>
        /// Steps two bytes at a time because the format set at start is 16-bit mono.
        /// </summary>
        private void _waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            for (int index = 0; index < e.BytesRecorded; index += 2)
            {
                // Little-endian signed sample scaled to [-1, 1): bytes 0x00, 0x40 give 16384 /
                // 32768 = 0.5.
                float sample = (short)((e.Buffer[index + 1] << 8) |
                                        e.Buffer[index + 0]) / 32768f;
                _maxValue = Math.Max(_maxValue, sample);
                _minValue = Math.Min(_minValue, sample);
                _count++;
                if (_count >= SampleRateToNotification)
                {
                    // Peak as a percentage of full scale, taken from the larger excursion: min
                    // -0.8 and max 0.5 give 80. Reset runs before the event so the next window
                    // starts from zero.
                    _lastPeak = Math.Max(_maxValue, -_minValue) * 100.0f;
                    Reset();
                    AudioDataAvailable?.Invoke(this, new AudioEventArgs { LastPeak = _lastPeak });
                }

            }
        }
        private float _lastPeak = 0;

        private float _maxValue = 0;
        private float _minValue = 0;

        /// <summary>
        /// At the 44100 Hz rate set in InitialAudioInput this gives one peak every 0.1 s.
        /// </summary>
        private const int SampleRateToNotification = 4410;
        private int _count;

        private void Reset()
        {
            _maxValue = 0;
            _minValue = 0;
            _count = 0;
        }
        /// <summary>
        /// Names from this DirectShow list are what InitialAudioInput matches against WaveIn
        /// product names.
        /// </summary>
        public IList<IDeviceInfo> GetDevicesInfo()
        {

            var devices = DsDevice.GetDevicesOfCat(FilterCategory.AudioInputDevice);

            IList<IDeviceInfo> audios = new List<IDeviceInfo>();
            foreach (var device in devices)
            {
                audios.Add(new AudioInfo
                {
                    Moniker = device.Mon,
                    DeviceName = device.Name,
                    DevicePath = device.DevicePath
                });

            }
            return audios;
        }

        /// <summary>
        /// Errors from StopRecording are swallowed; the finally block still unhooks the handler and
        /// disposes the recorder.
        /// </summary>
        public void StopAudioInput()
        {
            try
            {
                _waveIn?.StopRecording();
            }
            catch (Exception exception)
            {
            }
            finally
            {
                if (_waveIn != null)
                {
                    _waveIn.DataAvailable -= _waveIn_DataAvailable;
                    _waveIn.Dispose();
                }
            }
        }

        public event EventHandler<AudioEventArgs> AudioDataAvailable;

        /// <summary>
        /// Returns false for an empty name, no WaveIn devices, no match, or any exception.
        /// </summary>
        public bool InitialAudioInput(string audioInputDeviceName)
        {
            bool result = false;
            try
            {
                if (string.IsNullOrEmpty(audioInputDeviceName)) return result;
                if (_waveIn != null)
                {
                    _waveIn.StopRecording();
                    _waveIn.DataAvailable -= _waveIn_DataAvailable;
                    _waveIn.Dispose();
                }
                
                // A new recorder is assigned before the device checks, so an early false return
                // leaves it unstarted and unhooked.
                _waveIn = new WaveIn();
                int numberOfDevices = WaveIn.DeviceCount;
                if (numberOfDevices == 0) return result;
                int index = 0;
                // Takes the first device whose ProductName occurs inside the given name, so a
                // shortened product name still matches a longer DirectShow name.
                while (index < numberOfDevices &&
                       !audioInputDeviceName.Contains(WaveIn.GetCapabilities(index).ProductName))
                {

                    index++;
                }

                if (index < numberOfDevices)
                {
                    _waveIn.StopRecording();
                    _waveIn.DeviceNumber = index;
                    _waveIn.DataAvailable += _waveIn_DataAvailable;
                    // Device number, handler and format are all set before StartRecording so
                    // capture begins with them in place.
                    _waveIn.WaveFormat = new WaveFormat(44100, 1);
                    _waveIn.StartRecording();
                    result = true;
                }
            }

            catch (Exception exception)
            {
            }

            return result;

        }
    }
}
