/*
 * Event data carrying one peak level reading from audio input.
 */
using System;

namespace MediaDevice.Models
{
    public class AudioEventArgs : EventArgs
    {
        public float LastPeak;
    }
}
