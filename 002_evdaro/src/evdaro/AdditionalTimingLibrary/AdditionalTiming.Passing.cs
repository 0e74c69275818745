/*
 * Filters incoming transponder passings and photocell impulses by channel, turns them into
 * AdditionalTimingEventArgs and raises them to subscribers. Passings come from Timing through
 * TimingEvents_Passing, and stored detections can also be dropped by a setting. Impulses from
 * Timing and the Timy USB device arrive in OnChannel and go to OnImpulse. OnImpulse uses
 * _bibToTotzeitTimers to send a repeat of the same bib within DuplicateBibsTotzeit to
 * TotzeitImpulseReceived instead of ImpulseReceived. The three raisers hand the call to
 * _synchronizeInvoke when it requires invoke.
 */
#region Using statements

using System;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.Communication.Timing;
using evdaro.Competition;

#endregion

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    ///     Provides connectivity and events for Daldemex-timers TimyOne or SpeedOne.
    /// </summary>
    public partial class AdditionalTiming
    {
        public void TimingEvents_Passing(object sender, PassingEventArgs e)
        {
            // An empty Settings.Channel accepts every channel. Otherwise this is a substring test,
            // not an exact match: with Channel "1,2", a passing on "1" or "2" goes through, while
            // one on "3" is logged as a warning and dropped.
            if ((!string.IsNullOrEmpty(Settings.Channel) && !Settings.Channel.Contains(e.Channel)))
            {
                OptiExchange.RaiseLogEvent(LogLevels.Warning, $"Receive data manually! Expected channel: {Settings.Channel}; Detection channel : {e.Channel}; Bib: {e.Bib}; Time: {e.Time:HH:mm:ss.ffff}", null);
                return;
            }
            // Stored detections are dropped only when RaceResultIgnoreStoredPassings is set.
            // Otherwise they pass on and are logged as LIVE like any other passing.
            if (Settings.RaceResultIgnoreStoredPassings)
            {
                if (e.IsStoredDetection)
                {
                    OptiExchange.RaiseLogEvent(LogLevels.Error, $"Received STORED passing from channel {e.Channel} with transponder code {e.Code}, timestamp {e.Time}, but didn´t send it to o1 because of Settings (RaceResultIgnoreStoredPassings)", null);
                    return;
                }
            }
            OptiExchange.RaiseLogEvent(LogLevels.Information, $"Received LIVE passing from channel {e.Channel} with transponder code {e.Code}, timestamp {e.Time}", null);

            var args = new AdditionalTimingEventArgs
            {
                Channel = e.Channel,
                TransponderCode = e.Code,
                Bib = e.Bib,
                BibInteger = e.BibInteger,
                Timestamp = e.Time,
                Type = e.ChannelType,
            };
            OnPassingReceived(args);
        }

        internal void OnChannel(object sender, ChannelEventArgs e)
        {
            if ((!string.IsNullOrEmpty(Settings.Channel) && !Settings.Channel.Contains(e.Channel)))
            {
                OptiExchange.RaiseLogEvent(LogLevels.Warning, $"Receive impulse manually! Expected channel: {Settings.Channel}; Detection channel : {e.Channel}; Bib: {e.Bib}; Time: {e.Time:HH:mm:ss.ffff}", null);
                return;
            }
            OptiExchange.RaiseLogEvent(LogLevels.Information, $"Receive impulse! Channel: {e.Channel}; Bib: {e.Bib}; Time: {e.Time}", null);

            OnImpulse(e.Bib, e.BibInteger, e.BibPrefix, e.Time, e.ChannelType, e.Channel);
        }

        private void OnImpulse(string bib, int bibInt, string bibPrefix, Time time, ChannelTypes type, string channel)
        {
            bool totzeitImpulse = false;
            // The gap is measured on Clock.CurrentTime, not on the impulse's own time. Example:
            // with DuplicateBibsTotzeit of 2 s and impulses for bib "12" at 10.0 s and 11.5 s, the
            // gap is 1.5 s, so the second impulse is a totzeit impulse.
            if (_bibToTotzeitTimers.ContainsKey(bib))
            {
                if (Clock.CurrentTime.Subtract(_bibToTotzeitTimers[bib]) < Settings.DuplicateBibsTotzeit)
                {
                    totzeitImpulse = true;
                }
            }
            // The timer is updated for every impulse, totzeit ones included. A steady stream of
            // repeats closer together than DuplicateBibsTotzeit therefore keeps the bib in
            // totzeit.
            _bibToTotzeitTimers[bib] = Clock.CurrentTime;

            var eventArgs = new AdditionalTimingEventArgs
            {
                Bib = bib,
                BibInteger = bibInt,
                Group = bibPrefix,
                Timestamp = time,
                Type = type,
                Channel = channel
            };
            if (!totzeitImpulse)
            {
                OnImpulseReceived(eventArgs);
            }
            else
            {
                OnTotzeitImpulseReceived(eventArgs);
            }
        }

        /// <summary>
        ///     Occures when a transponder has passed the timing system.
        /// </summary>
        public event EventHandler<AdditionalTimingEventArgs> PassingReceived;

        /// <summary>
        ///     Occures when a signal was send from an Daldemex-timer photocell.
        /// </summary>
        public event EventHandler<AdditionalTimingEventArgs> ImpulseReceived;

        public event EventHandler<AdditionalTimingEventArgs> TotzeitImpulseReceived;

        public void OnPassingReceived(AdditionalTimingEventArgs e)
        {
            if (PassingReceived == null)
                return;
            // With no synchronizing object, or when already on its thread, handlers run on the
            // caller's thread. Otherwise Invoke blocks until they have run on that object's
            // thread.
            if (_synchronizeInvoke != null)
            {
                if (_synchronizeInvoke.InvokeRequired)
                {
                    _synchronizeInvoke.Invoke(PassingReceived, new object[] {this, e});
                    return;
                }
            }
            PassingReceived(this, e);
        }

        public void OnImpulseReceived(AdditionalTimingEventArgs e)
        {
            if (ImpulseReceived == null)
                return;
            if (_synchronizeInvoke != null)
            {
                if (_synchronizeInvoke.InvokeRequired)
                {
                    _synchronizeInvoke.Invoke(ImpulseReceived, new object[] { this, e });
                    return;
                }
            }
            ImpulseReceived(this, e);

        }

        public void OnTotzeitImpulseReceived(AdditionalTimingEventArgs e)
        {
            if (TotzeitImpulseReceived == null)
                return;
            if (_synchronizeInvoke != null)
            {
                if (_synchronizeInvoke.InvokeRequired)
                {
                    _synchronizeInvoke.Invoke(TotzeitImpulseReceived, new object[] { this, e });
                    return;
                }
            }
            TotzeitImpulseReceived(this, e);
        }
    }
}
