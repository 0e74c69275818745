using System.Net;

namespace WebSocketLibrary
{
    /// <summary>
    /// A camera found by the discovery broadcast, as UDPBroadcastClient fills it from a reply.
    /// The texts start empty, not null, because the owner trims them even when a reply carried
    /// no text fields.
    /// </summary>
    public class DiscoveryACamera
    {
        public int nCameraID;
        public string strCamUserName = "";
        public IPAddress hCamResponseIPAddress;
        public string strQ7SwVersion = "";
        public string strCamMacAddress = "";
        public string strSerialNumber = "";
        public int nTimerModulIsUsedFlag;
        /// <summary>
        /// Address of the PC adapter that received the reply.
        /// </summary>
        public string strPCNicIPAddress = "";
    }
}
