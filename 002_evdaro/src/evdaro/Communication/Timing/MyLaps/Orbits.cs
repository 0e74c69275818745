namespace evdaro.Communication.Timing.MyLaps
{
    /// <summary>
    /// Orbits sends fixed-column passing lines over TCP; they are read by FixedWidthPassingParser.
    /// </summary>
    public class Orbits
    {
        public static TimingSettings DefaultTimingSettings
        {
            get
            {
                TimingSettings settings = new TimingSettings();
                settings.Device = Devices.MyLaps_Orbits;
                settings.Layer = CommunicationSettings.enumLayer.TcpClient;
                settings.TcpClientSettings.RemotePort = 3097;
                settings.LineEndDelimiter = new[] { 13, 10 };
                return settings;
            }
        }
    }
}
