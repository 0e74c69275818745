using System;

namespace evdaro.AdditionalTimingLibrary
{
    public class UsbConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Number of devices connected after the change, so zero means none remain.
        /// </summary>
        public int ConnectedDevices { get; set; }
    }
}
