/*
 * Declares the library's shared contracts: interfaces for debug text, discovery responses and
 * timeouts, JPEG image blocks, reader termination and connect errors, and timer-module events,
 * plus enums for connection state, reconnect reason and discovery events. There is no logic here,
 * so behaviour comes from the classes that implement these interfaces and call their members.
 */
using System;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;


namespace WebSocketLibrary
{
    public interface IWsDebugMessages
    {
        void IWsNewDebugMessages(String strNewMessage);
    }

    /// <summary>
    /// Initialized is the first member, so it is the zero value that any unassigned field of this
    /// type holds.
    /// </summary>
    public enum WS_CONNECTION_STATE { Initialized, TryConnecting, Connected, Closed };


    /// <summary>
    /// INIT is the zero value, so an unassigned reason reads as INIT.
    /// </summary>
    public enum RECONNECT_REASON { INIT, ZERO_BYTES_RECEIVED, REMOTE_HOST_CONNECTION_RESET };



    public enum Events4Discovery { EV_DiscoveryIsSend, EV_Tick, EV_GotResponse };

    public interface IUDPBroadastClient2Owner
    {
        void IUBc2OGotDiscoveryResponse(AdapterInfo hAdapterInfo, 
            IPAddress hResponseCamIPAddress, DiscoveryACamera hCameraInfo);

        void IUBc2ODiscoverTimeOutOccurred(AdapterInfo hAdapterInfo);
    }

    public interface IJpegToProcessingStage
    {
        /// <summary>
        /// The byte count is passed apart from the array, so it can differ from byJpegImage.Length.
        /// </summary>
        void IAsyJpegImageBlock(byte[] byJpegImage, int nBytesReceived);
    }

    public interface INetMQImageReaderInterface
    {
        void INetMQTerminationMessage(string strMessage);
        void INetMQThreadConnectException(string strMessage);
    }

    public interface ITimerModuleInterface
    {
        void ITmTimerModuleIsConnected(String strConnectionData);
        void ITmTcpExceptionConnectionTimeoutOrAborted(int nNativeErrorCode);
        void ITmTcpMissingMsgAnswerTimeout(TMSendMessage hTMTimeOutSendMessage, int nTimeOutCounter);
        void ITmTcpNativeErrorOnSending(int nNativeErrorCode, String strDetail);
        void ITmNewChannelTransitionEvent(byte byChanID, byte bySlope, String strTime, String strZeroChar);
        void ITmBlockedChannelTransitionEvent(byte byChanID, byte bySlope, String strTime, String strZeroChar);
        void ITmTimeSynchronizationCommandSent(int nCamID, int nSyncMode);


        void ITmTimerModuleSWVersion(int nCamID, String strTMVersion);
        void ITmTimerModuleKAMUSetting(int nCamID, String strKAMUSetting);

        void ITmTimerModuleTcpPortAlreadyInUse(int nCamID);

        void ITmOPTIc3InitMessageFromTimerModule(int nCamID);

        void ITmAskedSynchronisationState(int nCamID, int nSyncState);
    }

}
