namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public partial class FinishLynxExport
    {
        /// <summary>
        /// Written in the results header for an event, round or heat number the tag does not hold.
        /// </summary>
        internal const string NA = "NA";
    }
}
