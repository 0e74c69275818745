/*
 * Reads semicolon-separated records from a transponder service over TCP and raises passing or
 * channel events. "PASS" records map a numeric passing type to a channel type and are raised as
 * passings. Records with an empty first field are raised as raw channel events. Anything else is
 * rejected. The enum at the end defines the numeric passing types the "PASS" records carry.
 */
using System;
using evdaro.Communication.Network;
using evdaro.Competition;

namespace evdaro.Communication.Timing.Evdaro
{
    public static class TransponderManager
    {
        public static bool ParseLine(TimingEvents timing, String line)
        {
            string[] parts = line.Split(new[] { ";" }, StringSplitOptions.None);
            // Needs at least one semicolon to reach the switch; each branch then demands five
            // fields of its own.
            if (parts.Length < 2) return false;

            switch (parts[0])
            {
                case "PASS":
                    {
                        //PASS;2102431;1;10:03:153;0;
                        if (parts.Length < 5) return false;

                        // In the example line, parts[1] "2102431" becomes the channel, parts[2]
                        // "1" the id, and "10:03:153" the time.
                        var passingArgs = new ChannelEventArgs(line, parts[2])
                            {
                                Channel = parts[1],
                                Time = new Time(parts[3], true)
                            };

                        // int.Parse throws on a non-numeric type field. An integer outside 0–5
                        // matches no case and leaves ChannelType at its default.
                        var passingType = (enumPassingType)int.Parse(parts[4]);
                        switch (passingType)
                        {
                            case enumPassingType.New:
                            case enumPassingType.Manual:
                                passingArgs.ChannelType = ChannelTypes.Regular;
                                break;
                            case enumPassingType.DecoderRetransmission:
                            case enumPassingType.ManualRetransmission:
                                passingArgs.ChannelType = ChannelTypes.Manually;
                                break;
                            case enumPassingType.Totzeit:
                                passingArgs.ChannelType = ChannelTypes.Duplicated;
                                break;
                            case enumPassingType.NotLastContact:
                                passingArgs.ChannelType = ChannelTypes.Deleted;
                                break;
                        }

                        // The ChannelEventArgs is only a staging object: its fields are copied
                        // into a new PassingEventArgs, and the raw line is not passed on.
                        timing.OnPassing(new PassingEventArgs("")
                        {
                            Bib = passingArgs.Bib,
                            Channel = passingArgs.Channel,
                            Time = passingArgs.Time,
                            ChannelType = passingArgs.ChannelType
                        });
                    }
                    return true;

                // Matches lines that begin with ";", because splitting them leaves an empty first
                // field.
                case "":
                    //2;63291;1;06:35:581;1
                    if (parts.Length < 5) return false;

                    var channelArgs = new ChannelEventArgs(line, parts[2])
                        {
                            Channel = parts[1], 
                            Time = new Time(parts[3], true), 
                            ChannelType = (ChannelTypes)int.Parse(parts[4])
                        };

                    timing.OnChannel(channelArgs);
                    return true;
                default:
                    return false;
            }
        }

        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                return new TimingSettings
                    {
                        Device = Devices.evdaro_TransponderManager,
                        Layer = CommunicationSettings.enumLayer.TcpClient,
                        TcpClientSettings =
                            {
                                RemotePort = 4445
                            }
                    };
            }
        }

        /// <summary>
        /// The values 0–5 must match the integers in the fifth field of "PASS" records. The switch
        /// above groups them: New and Manual become Regular, both retransmission types become
        /// Manually, Totzeit becomes Duplicated, and NotLastContact becomes Deleted.
        /// </summary>
        public enum enumPassingType
        {
            New = 0,
            DecoderRetransmission = 1,
            Totzeit = 2,
            ManualRetransmission = 3,
            Manual = 4,
            NotLastContact = 5
        }
    }
}
