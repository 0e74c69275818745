using System;

namespace evdaro.Communication
{
    /// <summary>
    /// A connection that reports every change of ConnectionState through
    /// PortConnectionStateChanged.
    /// </summary>
    public interface ICommunication
    {
        event EventHandler<PortConnectionStateChangedEventArgs> PortConnectionStateChanged;

        enumConnectionState ConnectionState { get; }

        /// <summary>
        /// Whether this connection is meant to be used at all, separate from whether it is
        /// currently connected.
        /// </summary>
        bool Enabled { get; set; }

        void Connect();

        void Reconnect();

        void Disconnect();
    }

    public enum StreamSerializationModes
    {
        None,
        Binary,
        Json
    }

    /// <summary>
    /// The member order differs from evdaro.NetworkCommunication.enumConnectionState, so convert
    /// between the two by name, never by casting the number.
    /// </summary>
    public enum enumConnectionState
    {
        Connected,
        Connecting,
        Disconnected
    }
}
