/*
 * Merges the timing events of several ports of type T into one TimingEvents object, using the
 * Ports and PortSettings supplied by the MultipleCommunication base. RegisterEvents subscribes six
 * handlers on each port. Each handler writes the firing port into the shared TimingEvents.sender
 * field and then re-raises the event through the shared TimingEvents object. UnregisterEvents
 * removes the same handlers.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace evdaro.Communication.Timing
{
    public class MultipleTiming<T, S> : MultipleCommunication<T, S> where T : Timing where S : TimingSettings
    {
        #region Events
        private TimingEvents timingEvents;

        public TimingEvents TimingEvents
        {
            get { return timingEvents; }
            private set { timingEvents = value; }
        }
        #endregion

        /// <summary>
        /// An S[] satisfies the IList&lt;S&gt; parameter, so this overload only adds a null
        /// ISynchronizeInvoke wrapper.
        /// </summary>
        public MultipleTiming(S[] settings)
            : this(null, settings)
        {
        }

        public MultipleTiming(ISynchronizeInvoke wrapper, IList<S> settings)
            : base(wrapper, settings)
        {
            // Runs after the base constructor and passes TimingEvents the same wrapper the base
            // received, along with this instance.
            TimingEvents = new TimingEvents(wrapper, this);
        }

        public void AddPort(T port)
        {

        }

        /// <summary>
        /// Calls the base first, then attaches the six handlers to every port. Each call adds a
        /// further set of subscriptions, so a second call without UnregisterEvents forwards every
        /// event twice.
        /// </summary>
        public override void RegisterEvents()
        {
            base.RegisterEvents();

            foreach (var port in Ports)
            {
                port.TimingEvents.Channel += device_Channel;
                port.TimingEvents.Passing += device_Passing;
                port.TimingEvents.BibStaged += device_BibStaged;
                port.TimingEvents.BibTimeFinished += device_BibFinished;
                port.TimingEvents.Speed += Device_Speed;
                port.TimingEvents.ChannelStatesReceived += Device_ChannelStatesReceived;
            }
        }

        /// <summary>
        /// Detaches the handlers attached in RegisterEvents. Removing a delegate that is not
        /// attached does nothing in C#, so calling this before RegisterEvents has no effect on the
        /// ports.
        /// </summary>
        public override void UnregisterEvents()
        {
            base.UnregisterEvents();

            foreach (var port in Ports)
            {
                port.TimingEvents.Channel -= device_Channel;
                port.TimingEvents.Passing -= device_Passing;
                port.TimingEvents.BibStaged -= device_BibStaged;
                port.TimingEvents.BibTimeFinished -= device_BibFinished;
                port.TimingEvents.Speed -= Device_Speed;
                port.TimingEvents.ChannelStatesReceived -= Device_ChannelStatesReceived;
            }
        }

        void Device_ChannelStatesReceived(object sender, ChannelStatesEventArgs e)
        {
            // sender is set immediately before raising, so listeners of the shared TimingEvents
            // can find the originating port rather than this aggregate. The other five handlers
            // follow the same order.
            TimingEvents.sender = sender;
            TimingEvents.OnChannelStatesReceived(e);
        }

        void Device_Speed(object sender, SpeedEventArgs e)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnSpeed(e);
        }

        void device_Passing(object sender, PassingEventArgs e)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnPassing(e);
        }

        void device_BibFinished(object sender, int bib, Competition.Time time)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnBibFinished(bib, time);
        }

        void device_BibStaged(object sender, int bib, StageTypes stage)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnBibStaged(bib, stage);
        }

        void device_Channel(object sender, ChannelEventArgs e)
        {
            TimingEvents.sender = sender;
            TimingEvents.OnChannel(e);
        }

        /// <summary>
        /// True only when every PortSettings entry has one of the two device flags tested below.
        /// The first entry with neither flag returns false, and an empty collection returns true.
        /// </summary>
        public bool AllArePelraVikDevice
        {
            get
            {
                foreach (var item in PortSettings)
                {
                    if (item.IsDaldemexDevice || item.IsMicrogateDevice)
                        continue;

                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Sends the same line to each port in the order of Ports.
        /// </summary>
        public void PrintLine(string line)
        {
            foreach (T item in Ports)
            {
                item.PrintLine(line);
            }
        }
    }
}
