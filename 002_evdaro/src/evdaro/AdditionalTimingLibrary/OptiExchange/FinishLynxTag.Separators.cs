namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public partial class FinishLynxTag
    {
        /// <summary>
        /// Separates event, round, heat and name in a heat tag.
        /// </summary>
        public const string TAG_SEPARATOR = "_";

        /// <summary>
        /// Same as TAG_SEPARATOR, so a tag built by ToHeatTag splits back into its parts in
        /// FromOptiHeat.
        /// </summary>
        public const string EVENT_ROUND_SEPARATOR = TAG_SEPARATOR;

        /// <summary>
        /// Separates event, round and heat in a results file name, e.g. "0107-0107-002".
        /// </summary>
        public const string FILENAME_SEPARATOR = "-";
    }
}
