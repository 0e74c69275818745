/*
 * Converts a serial control line going high into a channel event time-stamped with the local
 * clock.
 */
using System;
using evdaro.Communication.Serial;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Evdaro
{
    public class SerialHandshake
    {
        internal static void ParsePinChange(TimingEvents timingEvents, SerialPinChangedEventArgs args)
        {
            // Only rising signals produce events; a line being cleared is ignored.
            if (args.IsSet)
            {
                string channel = "";
                switch (args.Pin)
                {
                    case SerialPins.DatasetReady:        channel = "DSR"; break;
                    case SerialPins.ClearToSend:         channel = "CTS"; break;
                    case SerialPins.CarrierDetected:     channel = "RLSD"; break;
                    
                    default:
                        // Any pin other than these three throws, so a new pin needs its own case.
                        throw new ArgumentOutOfRangeException();
                }
                // The time is taken when the event is handled, not from the device.
                timingEvents.OnChannel(new ChannelEventArgs()
                    {
                        Channel = channel,
                        Time = Clock.CurrentTime
                    });
            }
        }
    }
}
