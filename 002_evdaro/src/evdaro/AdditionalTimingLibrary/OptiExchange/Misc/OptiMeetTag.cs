namespace evdaro.AdditionalTimingLibrary.OptiExchange.Misc
{
    /// <summary>
    /// Tags that mark where an imported meet came from.
    /// </summary>
    public static class OptiMeetTag
    {
        public const string FinishlynxEventFile = "FinishLynxEventFile";
    }
}
