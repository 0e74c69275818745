namespace evdaro.Dongle
{
    /// <summary>
    /// Raised when the licence state changes: true when a licence was found, false when it was lost.
    /// </summary>
    public delegate void LicenseTextHandler(bool state);
}
