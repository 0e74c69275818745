namespace Vapix
{
    /// <summary>
    /// VAPIX (Axis HTTP API) parameter names as param.cgi takes them.
    /// </summary>
    public static class KeyAndRawValue
    {
        public const string ImageSrc_0_WhiteBalance = "ImageSource.I0.WhiteBalance";
    }
}
