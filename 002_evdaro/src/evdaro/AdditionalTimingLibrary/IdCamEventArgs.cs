/*
 * Carries a single untyped object as the payload of an event.
 */
using System;

namespace evdaro.AdditionalTimingLibrary
{
    public class IdCamEventArgs : EventArgs
    {
        public object Object { get; set; }
    }
}
