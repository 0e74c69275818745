using System;
using System.Collections.Generic;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// The reaction times of a heat's competitors (in their ReactionTime), as received from the
    /// start system.
    /// </summary>
    public class HeatReactionTimeEventArgs : EventArgs
    {
        public int HeatId { get; set; }

        public List<OptiCompetitorResults> Competitors { get; set; } = new List<OptiCompetitorResults>();
    }
}
