// Stands in for the MyLaps X2 SDK bridge (the vendor's X2 client library is not available): no X2 system is ever reached.
namespace evdaro.Communication.Timing.MyLaps
{
    /// <summary>
    /// Passings from a MyLaps X2 decoder system. Without the vendor SDK there is no X2 server to
    /// reach: Connect reports the port disconnected and no passing is raised.
    /// </summary>
    public class X2 : Timing
    {
        public X2(MyLapsX2Settings settings) : base(settings)
        {
        }

        public new virtual void Connect()
        {
            OnPortConnectionStateChanged(this, new PortConnectionStateChangedEventArgs { ConnectionState = enumConnectionState.Disconnected });
        }
    }

    /// <summary>
    /// The X2 bridge is off until it is enabled.
    /// </summary>
    public class MyLapsX2Settings : TimingSettings
    {
        public MyLapsX2Settings()
        {
            Enabled = false;
        }
    }
}
