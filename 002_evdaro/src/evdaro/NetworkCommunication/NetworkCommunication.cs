using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace evdaro.NetworkCommunication
{
    /// <summary>
    /// Disconnected comes before Connecting here, so the numbers are not the same as in
    /// evdaro.Communication.enumConnectionState.
    /// </summary>
    public enum enumConnectionState
    {
        Connected,
        Disconnected,
        Connecting
    }

    /// <summary>
    /// This is a value type with a string URI, unlike FtpInformation, which holds a Uri.
    /// </summary>
    public struct FTPInformation
    {
        public string remoteURI;
        public string localFile;

        public FtpWebRequest ftpRequest;
    }
}
