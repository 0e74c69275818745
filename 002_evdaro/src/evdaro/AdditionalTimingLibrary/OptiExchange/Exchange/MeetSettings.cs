/*
 * Holds one meet-wide Precision value; nothing sets it, so it starts at the enum's zero value.
 */
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class MeetSettings
    {
        private Precision precision;

        public Precision Precision
        {
            get { return precision; }
            set { precision = value; }
        }
    }
}
