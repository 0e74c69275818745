/*
 * Event data for one timing impulse or transponder passing: the code, the bib as text and as a
 * number, group, time, channel type and channel name, plus flags derived from these fields.
 */
using System;
using evdaro.Communication.Timing;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary
{
    public class AdditionalTimingEventArgs : EventArgs
    {
        public string TransponderCode { get; set; }

        public string Bib { get; set; }

        public int BibInteger { get; set; }

        public string Group { get; set; }

        public Time Timestamp { get; set; }

        public ChannelTypes Type { get; set; }

        /// <summary>
        /// True only for a bib above 0 whose type is the enum default or Manually, so a bib of 0 is
        /// never evaluated.
        /// </summary>
        public bool CanBeConsideredEvaluatedImpulse =>
            BibInteger > 0 && (Type == default(ChannelTypes) || Type == ChannelTypes.Manually);

        public bool IsTransponder => !string.IsNullOrEmpty(TransponderCode);

        /// <summary>
        /// A transponder read with an empty bib still has to be mapped to a bib, while one with a
        /// bib is already mapped.
        /// </summary>
        public bool IsTransponderAndNeedsBibMapping => IsTransponder && string.IsNullOrEmpty(Bib);

        public bool IsTransponderAndIsMappedAlready => IsTransponder && !string.IsNullOrEmpty(Bib);

        public string Channel { get; set; }
    }
}
