/*
 * Reports whether a download succeeded and, when it failed, which exception was raised.
 */
using System;

namespace evdaro.AdditionalTimingLibrary
{
    public class DownloadEventArgs : EventArgs
    {
        public bool Succeeded { get; set; }

        public Exception Exception { get; set; }
    }
}
