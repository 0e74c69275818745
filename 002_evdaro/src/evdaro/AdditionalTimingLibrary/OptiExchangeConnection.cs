namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// The link from the exchange outputs to the host evaluation program the hub was created for.
    /// </summary>
    internal class OptiExchangeConnection
    {
        private readonly AdditionalTiming _additionalTiming;

        public OptiExchangeConnection(AdditionalTiming additionalTiming)
        {
            _additionalTiming = additionalTiming;
        }

        /// <summary>
        /// The host's version; its name goes out as the application of the exchange protocol.
        /// </summary>
        public OptiCVersions OptiVersion => _additionalTiming.OptiVersion;
    }
}
