/*
 * Writes timing data as Daldemex text commands over a communication port, and listens on that port
 * for a channel code that starts a recording. The constructor takes its port settings from the
 * exchange and connects at once. Each Send method checks Settings.Enabled, then its own switch in
 * DaldemexOutputSettings, and then builds one line for SendEncapsulated. SendHeat passes every
 * competitor of a heat through SendResults. A received line goes to the base handler first; when
 * configured, it then makes the exchange log an entry and raise a recording-state change.
 */
using evdaro.Communication;
using System;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class DaldemexOutput : Communication.Communication
    {
        /// <summary>
        /// Kept so that a received channel time can raise log and recording events on the owning
        /// exchange.
        /// </summary>
        private OptiExchange _optiExchange;

        /// <summary>
        /// Connects immediately, using the DaldemexOutputPort settings of the exchange.
        /// </summary>
        public DaldemexOutput(OptiExchange optiExchange) : base(optiExchange.Settings.DaldemexOutputPort)
        {
            _optiExchange = optiExchange;
            Connect();
        }

        /// <summary>
        /// Sends up to two lines per competitor. A runtime line goes out when SendRuntime is set
        /// and the display runtime is positive, and a channel-time line when SendChanneltime is set
        /// and the finish time is positive. A null competitor sends nothing.
        /// </summary>
        public void SendResults(OptiCompetitorResults comp, OptiHeat heat)
        {
            if (!Settings.Enabled) return;

            // This cast assumes the settings are DaldemexOutputSettings. Any other type gives null and
            // makes the next access throw.
            var settings = Settings as DaldemexOutputSettings;

            if (comp != null)
            {
                if (settings.SendRuntime)
                {
                    if (comp.RuntimeDisplay is { Value: > 0 })
                    {
                        // Runtime line: "C", the bib, ";", the runtime at the competitor's display
                        // precision, " 0..1=0 " and then the rank. A rank of zero or below, or
                        // int.MaxValue, becomes an empty string, so an unranked competitor still
                        // gets a line.
                        var cmd =
                            "C" + comp.Bib.ToString().Trim(4) + ";" +
                            (comp.RuntimeDisplay ?? new Time()).ToDaldemexTime(comp.RuntimeDisplayPrecision) + " 0..1=0 " +
                            (comp.Rank > 0 && comp.Rank < int.MaxValue ? comp.Rank.ToString() : "").Trim(4);
 
                        SendEncapsulated(cmd);
                    }
                }
                if (settings.SendChanneltime)
                {
                    if (comp.Finishtime?.Value > 0)
                    {
                        // Same layout as the runtime line, but with "/" after the bib and the
                        // finish time always at 1/10000 precision.
                        var cmd =
                            "C" + comp.Bib.ToString().Trim(4) + "/" +
                            (comp.Finishtime ?? new Time()).ToDaldemexTime(Precision.p1_10000) + " 0..1=0 " +
                            (comp.Rank > 0 && comp.Rank < int.MaxValue ? comp.Rank.ToString() : "").Trim(4);

                        SendEncapsulated(cmd);
                    }
                }
            }
        }

        public void SendStart(Time time)
        {
            if (!Settings.Enabled) return;
            
            if ((Settings as DaldemexOutputSettings).SendHeatStart)
            {
                // A negative time is replaced by a default Time before formatting. A null time
                // selects the "CA" prefix and the "3" marker, and a non-negative time selects "C9"
                // and "B".
                if (time != null && time.Value < 0) time = new Time();
                var cmd = $"{(time != null && time.Value >= 0 ? "C9" : "CA")}{"".Trim(4)};{(time ?? new Time()).ToDaldemexTime(Precision.p1_10000)} 0..1={(time != null && time.Value >= 0 ? "B" : "3")} {"".Trim(4)}";
                SendEncapsulated(cmd);
            }
        }

        public void SendIntermediate(Time time)
        {
            if (!Settings.Enabled) return;
            
            if ((Settings as DaldemexOutputSettings).SendHeatIntermediate)
            {
                // Same pattern as SendStart, with the "CB"/"CE" prefixes and the "L"/"3" markers.
                if (time != null && time.Value < 0) time = new Time();
                var cmd = $"{(time != null && time.Value >= 0 ? "CB" : "CE")}{"".Trim(4)};{(time ?? new Time()).ToDaldemexTime(Precision.p1_10000)} 0..1={(time != null && time.Value >= 0 ? "L" : "3")} {"".Trim(4)}";
                SendEncapsulated(cmd);
            }
        }

        public void SendFinish(Time time)
        {
            if (!Settings.Enabled) return;
            
            if ((Settings as DaldemexOutputSettings).SendHeatFinish)
            {
                // Same pattern as SendStart, with the "C1"/"C3" prefixes and the "1"/"3" markers.
                if (time != null && time.Value < 0) time = new Time();
                var cmd = $"{(time != null && time.Value >= 0 ? "C1" : "C3")}{"".Trim(4)};{(time ?? new Time()).ToDaldemexTime(Precision.p1_10000)} 0..1={(time != null && time.Value >= 0 ? "1" : "3")} {"".Trim(4)}";
                SendEncapsulated(cmd);
            }
        }

        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            base.OnLineReceived(sender, e);

            var settings = Settings as DaldemexOutputSettings;

            // Lines shorter than eight characters are ignored. Characters 6 and 7 are compared
            // with RecordingChannelIn. With the default "C1", a line whose seventh and eighth
            // characters are "C1" starts a recording, but only when TriggerRecordingOnChanneltime
            // is on.
            if (e.Line.Length >= 8)
            {
                if (e.Line.Substring(6, 2) == settings.RecordingChannelIn && settings.TriggerRecordingOnChanneltime)
                {
                    _optiExchange.RaiseLogEvent(LogLevels.Information, settings.RecordingChannelIn + " Kanalzeit empfangen => Auslösung Aufzeichnung", null);
                    // RecordingDuration is read as milliseconds, so the default of 800 gives a 0.8
                    // second recording.
                    _optiExchange.RaiseRecordingStateChanged(true, TimeSpan.FromMilliseconds(settings.RecordingDuration));
                }
            }
        }

        /// <summary>
        /// Each competitor goes through SendResults, so the Enabled and per-kind checks apply to
        /// each competitor in turn, and the heat adds no line of its own.
        /// </summary>
        internal void SendHeat(OptiHeat heat)
        {
            foreach (OptiCompetitorResults comp in heat.Competitors)
                SendResults(comp, heat);
        }
    }
}
