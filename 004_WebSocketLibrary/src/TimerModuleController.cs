using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using daldemex_wtn_library.Timerslave;
using hLib;
using Daldemex.WTN.Command;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Slip;

namespace WebSocketLibrary
{
    /// <summary>
    /// Keeps one TCP connection to the timing module. Text commands are queued and sent one per
    /// timer tick, each waiting for a reply when one is expected. Replies and channel impulses are
    /// split into frames, decoded by length, and forwarded through the registered interface.
    /// Wireless settings are sent as SLIP-framed bus commands between a switch into bus mode and
    /// back.
    /// </summary>
    public class TimerModuleController : IDisposable
    {
        #region constants
        private const int c_WaitWtn = 20;
        private const byte c_Addr = 0;
        private const byte c_Terminal = 0;
        private const byte c_AckResponseOffset = 128;
        private const byte c_AckRespCRCOffset = 192;
        private const int c_SameReconnectMax = 50;
        /// <summary>
        /// A single receive never delivers more than this many bytes.
        /// </summary>
        private const int c_ReceiveBufferSize = 100000;
        private const int c_ChanTimeStartIndex = 10;
        private const int c_ChanTimeSubStringLength = 13;
        private const int c_TimerTickInMs = 50;
        private const int c_MaxAnswerTimeOutCounter = 19;
        #endregion constants
        
        #region publicConstants
        public const bool c_bDoATemporalDisconnect = false;
        public const bool c_bDoAFinalDisconnect = true;
        public const UInt64 c_ulTime = 1000;
        public const UInt64 c_ulInterval = 750;
        public const int c_nMaxRecord = 5000;

        #endregion publicConstants
        
        #region members

        //////////////////////////////////////////////
        // Initialization settings

        private bool m_bKeepTheConnectionAlive = true;
        private bool m_bTemporalUserDisconnect = false;
        private bool m_bDebugMode = false;
        private IPEndPoint m_IPRemoteEndpoint = null;
        private byte[] m_bufferProcessing = null;
        private Socket m_hTcpSocket = null; // main Socket
        private String m_strRemoteHostIPAddress = null;
        private int m_nRemotePort = 0;
        private int m_nCamID= 0;
        private int m_nReconnectCounter = 0;
        private RECONNECT_REASON m_eLastReconnectReason = RECONNECT_REASON.INIT;

        private Boolean m_bShowMessagesToTimerM = true;

        /// <summary>
        /// The last exception and both callback interfaces are static, so registering on one
        /// instance, or an exception in any instance, affects all instances.
        /// </summary>
        private static string m_strLastException = null;
        private static IWsDebugMessages m_hIWsDebugMessages = null;
        private static ITimerModuleInterface m_hITimerModuleInterface = null;

        //////////////////////////////////////////////
        // PCTimerModule
        private ConcurrentQueue<TMSendMessage> m_hMessageListTS = null;
        private TMSendMessage m_hPendingMessage = null;
        private int m_nTransactionID = 0;
        private System.Threading.Timer m_spTimer = null;
        private Object m_oLocking = new Object();
        private TimerCallback m_TimerDelegate = null;
        private Object m_hMonitorObject = new Object();

        private TmMessState m_eTmMessStateNow = TmMessState.Init;
        private bool m_bWeAreInRS485Mode = false;
        private int m_nAnswerTimeOutCounter = 0;
        private String m_strLatchManualStopTime = null;
        private String m_strLatchSSTStartTime = null;
        private bool m_bManualAStartImpulsePending = false;

        private bool m_nReportSocketErrorOnSendOnce = false;

        public static int m_nHelperByteLen = 300;
        private byte[] m_byHelperByteBuffer = HLib.CreateSaveByteArray(m_nHelperByteLen);
        private bool m_bDoRecord = false;
        #endregion members

        #region enums
        public enum TmDequeue
        {
            Nothing = 0,
            AnswerExpected = 1,
            NoAnswerCmd = 2
        }
        public enum TmMessEvent
        {
            EvSendDone = 0,
            EvAnswerDone = 1,
            EvTimerTick = 2,
            EvEnterNextState = 3
        }
        public enum TmMessState
        {
            Init = 0,
            Wait4Answer = 1
        }

        #endregion enums

        #region construction
        /// <summary>
        /// The receive buffer exists before the timer starts, because the timer begins ticking at
        /// once.
        /// </summary>
        public TimerModuleController()
        {
            ReadTheDebugMode();
            CreateTheInnerClasses();
            CreateTheReceiveBuffer();
            CreateTheTimer(c_TimerTickInMs);
        }

        private bool ReadTheDebugMode()
        {
            m_bDebugMode = true;
            return m_bDebugMode;
        }

        public void CreateTheTimer(int nTimerTick)
        {
            try
            {
                m_TimerDelegate = new TimerCallback(TimerCallbackMethode);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            try
            {
                // A due time of 0 starts ticking at once. The period is nTimerTick ms,
                // c_TimerTickInMs (50) from the constructor, and it also scales the answer
                // timeout.
                m_spTimer = new System.Threading.Timer(m_TimerDelegate, null, 0, nTimerTick);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        private void TimerCallbackMethode(Object stateInfo)
        {
            // Ticks do nothing while m_hTcpSocket is null, that is before the first Connect and
            // after a Disconnect. Commands queued meanwhile stay in the queue.
            if (m_hTcpSocket != null)
                MessageEventStateMachineLocked(TmMessEvent.EvTimerTick);
        }

        private void CreateTheInnerClasses()
        {
            try
            {
                m_hMessageListTS = new ConcurrentQueue<TMSendMessage>();
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        /// <summary>
        /// Returns 0 when the queue could not be created.
        /// </summary>
        private int GetCountMessageList()
        {
            int nCount = 0;
            if (m_hMessageListTS != null)
            {
                nCount = m_hMessageListTS.Count;
            }
            return nCount;
        }


        #endregion construction

        #region destruction
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~TimerModuleController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only an explicit Dispose disconnects. The finalizer path leaves the socket alone, since
        /// it may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                Disconnect(c_bDoAFinalDisconnect);
            }
        }
        #endregion destruction

        #region register
        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }
        public void RegisterTheITimerModuleInterface(ITimerModuleInterface hITimerModuleInterface)
        {
            m_hITimerModuleInterface = hITimerModuleInterface;
        }

        #endregion register

        #region connectingDisconnecting
        /// <summary>
        /// Stores the target, then does a final disconnect, which clears keep-alive. Keep-alive is
        /// set again before Connect, so the new connection is reconnected on loss.
        /// </summary>
        public bool ConnectToTheTimerModule(String strRemoteHostIPAddress, int nRemotePort, int nCamID)
        {
            m_strRemoteHostIPAddress = strRemoteHostIPAddress;
            m_nRemotePort = nRemotePort;
            m_nCamID = nCamID;
            Disconnect(c_bDoAFinalDisconnect);
            m_bKeepTheConnectionAlive = true;
            return Connect();
        }

        private bool CreateTheReceiveBuffer()
        {
            bool bSuccess = false;
            try
            {
                m_bufferProcessing = new byte[c_ReceiveBufferSize];
                bSuccess = true;
            }
            catch(System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch(Exception ex)
            {
                PropLastException = ex.Message;
            }
            return bSuccess;
        }

        /// <summary>
        /// Takes effect on the next Connect only.
        /// </summary>
        public void SetTheRemoteParameter(String strRemoteHostIPAddress, int nRemotePort)
        {
            m_strRemoteHostIPAddress = strRemoteHostIPAddress;
            m_nRemotePort = nRemotePort;
        }

        /// <summary>
        /// Returns true as soon as BeginConnect has started; the outcome arrives in
        /// OnConnectCallBack. The reconnect counter and the once-only send error report are reset
        /// at that point.
        /// </summary>
        public virtual bool Connect()
        {
            bool bSuccess = false;
            IPAddress theIPAddress = null;
            try
            {
                if (!String.IsNullOrEmpty(m_strRemoteHostIPAddress))                
                {
                    theIPAddress = HLib.SaveParseTheIPAddress(m_strRemoteHostIPAddress);
                    if (theIPAddress != null)
                    {
                        try
                        {
                            m_IPRemoteEndpoint = new IPEndPoint(theIPAddress, m_nRemotePort);
                        }
                        catch (ArgumentNullException ex)
                        {
                            PropLastException = ex.Message;
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            PropLastException = ex.Message;
                        }
                        catch (Exception ex)
                        {
                            PropLastException = ex.Message;
                        }
                    }
                    else
                    {
                        WarningMessage("Connect address= null");
                    }
                }
                else
                {
                    WarningMessage("Connect m_strRemoteHostIPAddress={0}", m_strRemoteHostIPAddress);
                }
                try
                {
                    // A socket is created even when no endpoint could be built, but it is
                    // connected only when m_IPRemoteEndpoint is set.
                    m_hTcpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                if (m_hTcpSocket != null && m_IPRemoteEndpoint != null)
                {
                    try
                    {
                        // Disables Nagle coalescing, so each short text command goes out at once.
                        m_hTcpSocket.NoDelay = true;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                    try
                    {
                        // With lingering off, Close does not block waiting for unsent data.
                        m_hTcpSocket.LingerState = new LingerOption(false, 0);
                    }
                    catch (System.OutOfMemoryException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }

                    HLib.SetKeepAlive(m_hTcpSocket, c_ulTime,c_ulInterval);
                    try
                    {
                        IAsyncResult asyResult = m_hTcpSocket.BeginConnect(m_IPRemoteEndpoint, new AsyncCallback(OnConnectCallBack), null);
                        m_nReconnectCounter = 0;
                        m_nReportSocketErrorOnSendOnce = false;
                        bSuccess = true;
                        
                    }
                    catch (ArgumentNullException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (InvalidOperationException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
                else
                {
                    WarningMessage("Connect m_hTcpSocket={0} m_IPRemoteEndpoint={1}", m_hTcpSocket, m_IPRemoteEndpoint);
                }
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            return bSuccess;
        }


        private void OnConnectCallBack(IAsyncResult e)
        {
            bool bConnectionIsEstablished = false;
            try
            {
                m_hTcpSocket.EndConnect(e);
                bConnectionIsEstablished = true;
            }
            catch (ArgumentNullException ex)
            {
                PropLastException = ex.Message;
            }
            catch (ArgumentException ex)
            {
                PropLastException = ex.Message;
            }
            catch (InvalidOperationException ex)
            {
                PropLastException = ex.Message;
            }
            catch (SocketException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            // The receive is armed before the start-up commands are queued, so no reply to them
            // can arrive unread.
            PrepareTheBeginReceive();
            
            if (m_hTcpSocket != null & bConnectionIsEstablished)
                OnTheConnectionIsEstablished();
            else
                WarningMessage("OnConnectCallBack m_hTcpSocket={0} bConnectionIsEstablished={1}", m_hTcpSocket, bConnectionIsEstablished);
        }
        
        /// <summary>
        /// The start-up commands are only queued here and go out on later ticks. The interface is
        /// told of the connection right after queuing, before any reply.
        /// </summary>
        private void OnTheConnectionIsEstablished()
        {
            String strConnectionData = GiveMeConnectionData();
            InitializeTheTimerModule();
            if (m_hITimerModuleInterface != null)
                m_hITimerModuleInterface.ITmTimerModuleIsConnected(strConnectionData);
        }

        #endregion connectingDisconnecting

        #region socketMethodes

        /// <summary>
        /// Null or empty commands are ignored. Commands are converted to ASCII bytes and sent
        /// exactly as converted; no terminator is added here. Transaction ids start at 1 and
        /// increase with each queued command; the id is returned, or -1 when nothing was queued.
        /// </summary>
        public int CommandToSendingQueue(String strCommand, Boolean bAnswerExpected)
        {
            int nResult = -1;
            TMSendMessage pMsg = null;
            if (m_hMessageListTS != null && !string.IsNullOrEmpty(strCommand))
            {
                try
                {
                    pMsg = new TMSendMessage();
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (pMsg != null)
                {
                    byte[] byRaw = HLib.TransformTheUCStringToAsciiBytes(strCommand);
                    nResult = pMsg.nTrID = ++m_nTransactionID;
                    pMsg.strCommandString = strCommand;
                    pMsg.bySendBuffer = byRaw;
                    pMsg.bAnswerExpected = bAnswerExpected;
                    m_hMessageListTS.Enqueue(pMsg);
                }
            }
            return nResult;
        }

        /// <summary>
        /// Dequeues before sending. m_hPendingMessage is set even when the send fails, so a later
        /// timeout report refers to that message.
        /// </summary>
        private TmDequeue SendTheHeadMessage()
        {
            bool bSendOk = false;
            TmDequeue eDequeue = TmDequeue.Nothing;
            if (m_hMessageListTS != null)
            {
                if (m_hMessageListTS.Count > 0)
                {
                    TMSendMessage pMsg = DequeueATmMessage();
                    if (pMsg != null)
                    {
                        byte[] bySendBuffer = pMsg.bySendBuffer;
                        if (bySendBuffer != null)
                        {
                            bSendOk = RawAsySendToTimerModule(bySendBuffer, m_bShowMessagesToTimerM);
                            m_hPendingMessage = pMsg;
                            if (bSendOk)
                            {
                                if (m_hPendingMessage.bAnswerExpected)
                                    eDequeue = TmDequeue.AnswerExpected;
                                else
                                    eDequeue = TmDequeue.NoAnswerCmd;
                            }
                        }
                    }
                }
            }
            return eDequeue;
        }

        private TMSendMessage DequeueATmMessage()
        {
            TMSendMessage pMsg = null;
            if (m_hMessageListTS != null)
            {
                m_hMessageListTS.TryDequeue(out pMsg);
            }
            return pMsg;
        }

        /// <summary>
        /// Runs on an I/O thread. If EndReceive fails, nBytesReceived stays 0 and the same path is
        /// taken as for an orderly close by the peer.
        /// </summary>
        private void OnReceiveCallBack(IAsyncResult ar)
        {
            Int32 nBytesReceived = 0;

            if (m_hTcpSocket != null)
            {
                try
                {
                    nBytesReceived = m_hTcpSocket.EndReceive(ar);
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentException ex)
                {
                    // m_bTemporalUserDisconnect silences the errors raised by a receive left
                    // pending on a socket that Reconnect closed.
                    if (!m_bTemporalUserDisconnect)
                        PropLastException = ex.Message;
                }
                catch (InvalidOperationException ex)
                {
                    System.Reflection.MethodBase theInvalidOperationBase = ex.TargetSite;
                    if (theInvalidOperationBase != null)
                    {
                        String strName = theInvalidOperationBase.Name;
                        if (strName == "EndReceive")
                            WarningMessage("OnReceiveCallBack MethodBase is EndReceive");
                    }
                    if (!m_bTemporalUserDisconnect)
                        PropLastException = ex.Message;
                }

                catch (System.Net.Sockets.SocketException ex)
                {
                    // 10053 and 10060 count as handled only when an interface is registered;
                    // otherwise they are logged as exceptions with their native code.
                    if (!SocketExceptionHandlerOnReceiveCallBack(ex, ex.NativeErrorCode))
                    {
                        PropLastException = HLib.SaveFormat("OnReceive:{0} NativeErrorCode={1}", ex.Message, ex.NativeErrorCode);
                    }
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }

                // Zero bytes means the peer closed or EndReceive failed. No new receive is armed
                // on this path. A reconnect is tried only while m_bKeepTheConnectionAlive is set,
                // which a final Disconnect clears.
                if (nBytesReceived == 0)
                {
                    if (m_bKeepTheConnectionAlive)
                    { 
                        Reconnect(RECONNECT_REASON.ZERO_BYTES_RECEIVED, "In OnReceive nBytesReceived == 0");
                    }
                }
                else
                {
                    // The data is copied out of m_bufferProcessing first, because
                    // PrepareTheBeginReceive hands that same buffer to the next receive.
                    byte[] bufferTemp = HLib.CreateSaveByteArray(nBytesReceived);
                    HLib.ArrayCopyData(m_bufferProcessing, bufferTemp, nBytesReceived);
                    ParseBuffer(bufferTemp, nBytesReceived);
                    // The receive is re-armed after parsing, and EvAnswerDone is raised last, so
                    // the reply is handled before the queue can send its next command.
                    PrepareTheBeginReceive();
                    MessageEventStateMachineLocked(TmMessEvent.EvAnswerDone);
                }
            }
        }

        private bool SocketExceptionHandlerOnReceiveCallBack(Exception ex, int nNativeErrorCode)
        {
            bool bErrorWasHandled = false;
            if (m_hITimerModuleInterface != null)
            {
                switch (nNativeErrorCode)
                {
                    case 10053: // WSAECONNABORTED: Software caused connection abort Winsock-function.
                        m_hITimerModuleInterface.ITmTcpExceptionConnectionTimeoutOrAborted(nNativeErrorCode);
                        bErrorWasHandled = true;
                        if (ex != null)
                            InfoMessage("OnReceive: ITmTcpExceptionConnectionTimeoutOrAborted NativeErrorCode={0} - ExMessage: {1}", nNativeErrorCode, ex.Message);
                    break;

                    case 10060: // WSAETIMEDOUT: Connection has been dropped, because of a network failure or because the system on the other end went down without notice
                        m_hITimerModuleInterface.ITmTcpExceptionConnectionTimeoutOrAborted(nNativeErrorCode);
                        bErrorWasHandled = true;
                        if (ex != null)
                            InfoMessage("OnReceive: ITmTcpExceptionConnectionTimeoutOrAborted NativeErrorCode={0} - ExMessage: {1}", nNativeErrorCode, ex.Message);
                        break;
                }
            }
            return bErrorWasHandled;
        }

        private void ParseBuffer(byte[] byByteBuffer, int bytesReceived)
        {
            if (byByteBuffer != null)
            {                
                if (!m_bWeAreInRS485Mode)
                {
                    TheAsciiModeSplitter(byByteBuffer, bytesReceived);
                }
                else
                {
                    TheRS485ModeDecoder(byByteBuffer, bytesReceived);
                }                
            }
        }

        public void PlayTheRecordSomeMessages()
        {
            m_bDoRecord = false;
        }

        public void DoTheMessageRecord(bool bDoRecord)
        {
            m_bDoRecord = bDoRecord;
        }
      
        /// <summary>
        /// Splits one receive into frames and passes each to TheAsciiModeDecoder. A frame ends at a
        /// byte equal to c_ChanTimeSubStringLength (13) when that byte is the last one received or
        /// is followed by a non-zero byte. It also ends at a 0 byte that directly follows a 13, and
        /// in that case the 0 belongs to the frame. Example with the 7 bytes
        /// 'A','B',13,0,'C','D',13: index 2 is 13 but is followed by 0, so no cut is made there.
        /// Index 3 closes frame 0..3 (4 bytes), and index 6 is the last byte and closes frame 4..6
        /// (3 bytes).
        /// </summary>
        private void TheAsciiModeSplitter(byte[] byByteBuffer, int nBytesReceived)
        {
            long nStart = 0;
            long nEnd = 0;
            long nLen = 0;
            byte byAscii = 0;
            int nMaxIndex = nBytesReceived - 1;
            byte byLastASCII = 0;
            bool bDecode = false;

            if (byByteBuffer != null && nBytesReceived > 0)
            {
                for (int nStringIndex = 0; nStringIndex < nBytesReceived; nStringIndex++)
                {
                    try
                    {
                        byAscii = byByteBuffer[nStringIndex];
                        if (byAscii == c_ChanTimeSubStringLength)
                        {
                            if (nStringIndex == nMaxIndex)
                            {
                                bDecode = true;
                            }
                            else if (nStringIndex < nMaxIndex)
                            {
                                if (byByteBuffer[nStringIndex + 1] != 0)
                                {
                                    bDecode = true;
                                }
                            }
                        }
                        else
                        {
                            if (byLastASCII == c_ChanTimeSubStringLength && byAscii == 0)
                            {
                                bDecode = true;
                            }
                            else
                            {
                                bDecode = false;
                            }
                        }
                        if (bDecode)
                        {
                            nEnd = nStringIndex + 1;
                            nLen = nEnd - nStart;
                            // The first frame is decoded in place, with its end index as its
                            // length. Later frames are copied to offset 0 of the helper buffer, so
                            // every decoder sees its frame starting at index 0.
                            if (nStart == 0)
                            {
                                TheAsciiModeDecoder(byByteBuffer, (int)nEnd);
                            }
                            else
                            {
                                // The helper buffer only grows and is reused for every later
                                // frame, so bytes beyond nLen still hold data from earlier frames.
                                if (m_nHelperByteLen < nLen)
                                {
                                    m_nHelperByteLen = (int)nLen;
                                    m_byHelperByteBuffer = HLib.CreateSaveByteArray(m_nHelperByteLen);
                                    InfoMessage("m_byHelperByteBuffer increased to {0}", m_byHelperByteBuffer);
                                }
                                HLib.ArrayCopyInData(byByteBuffer, nStart, m_byHelperByteBuffer, 0, nLen);
                                TheAsciiModeDecoder(m_byHelperByteBuffer, (int)nLen);
                            }
                            // The next frame starts right after this end. Bytes after the last
                            // frame end are not decoded and are not carried into the next receive.
                            nStart = nEnd;
                        }
                        byLastASCII = byAscii;
                    }
                    catch (IndexOutOfRangeException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
        }

        private void TheAsciiModeDecoder(byte[] byByteBuffer, int bytesReceived)
        {
            if (byByteBuffer != null)
            {
                String strMsg = HLib.ByteArrayToStringWithEncodingUTF8Num(byByteBuffer, false, bytesReceived);
                // "LOG:" lines are checked before the length switch, so a log line of any length,
                // even 9, 10, 12, 21 or 28 bytes, is only logged.
                if (TestForLogSignature(strMsg))
                {
                    InfoCutAwayTheCR(strMsg);
                }
                else
                {
                    // The frame length, terminator bytes included, selects the decoder. A length
                    // that matches no case goes to the bus decoder only if the frame starts with
                    // byte 1 and ends with byte 4; otherwise it is just logged.
                    switch (bytesReceived)
                    {
                        case 9:
                            {
                                InterpretLen09Msg(byByteBuffer, bytesReceived);
                                break;
                            }
                        case 10: // = cr+lf+NSF###\0+CR0
                            {
                                InterpretLen10Msg(byByteBuffer, bytesReceived);
                                break;
                            }
                        case 28:
                            {
                                DecodeAsPhotocell(byByteBuffer, bytesReceived);
                                break;
                            }
                        case 11:
                            {
                                if (!String.IsNullOrEmpty(strMsg))
                                    InfoCutAwayTheCR("Len11Msg: m={0}", strMsg);
                                break;
                            }
                        case 12:
                            {
                                InterpretLen12Msg(byByteBuffer, bytesReceived);
                                break;
                            }
                        case 21:
                            {
                                // <cr>+<lf>+"Port already in use"+<cr>+<lf>
                                if (!String.IsNullOrEmpty(strMsg))
                                {
                                    String strMsgCutted = HLib.CutAwayTheLF(HLib.CutAwayTheReturn(strMsg));
                                    if (strMsgCutted.Equals("Port already in use"))
                                    {
                                        InfoCutAwayTheCR("TcpPortAlreadyInUse found: raw={0}", strMsg);
                                        if (m_hITimerModuleInterface != null)
                                            m_hITimerModuleInterface.ITmTimerModuleTcpPortAlreadyInUse(m_nCamID);
                                    }
                                }
                                break;
                            }
                        default:
                            {
                                if (!TestForAWtnSignature(byByteBuffer, bytesReceived))
                                {
                                    if (!String.IsNullOrEmpty(strMsg))
                                    {
                                        String strMsg2 = HLib.ReplaceSlashZero(strMsg);
                                        InfoCutAwayTheCR("PBdef: m={0}", strMsg2);
                                    }
                                }
                                else
                                {
                                    TheRS485ModeDecoder(byByteBuffer, bytesReceived);
                                }
                                break;

                            }
                    }
                }
            }
        }

        /// <summary>
        /// The prefix "LOG:" is matched case-sensitively. Text shorter than 4 characters never
        /// matches.
        /// </summary>
        private bool TestForLogSignature(String strMsg)
        {
            bool bItIsALogSignature = false;
            if (!String.IsNullOrEmpty(strMsg))
            {
                if (!(strMsg.Length < 4))
                {
                    String strTemp = strMsg.Substring(0, 4);
                    if (!String.IsNullOrEmpty(strTemp))
                    {
                        if (strTemp.Equals("LOG:"))
                            bItIsALogSignature = true;
                    }
                }
            }
            return bItIsALogSignature;
        }

        /// <summary>
        /// Needs at least 2 bytes, with the first byte 1 and the last byte 4.
        /// </summary>
        private bool TestForAWtnSignature(byte[] byByteBuffer, int bytesReceived)
        {
            bool bItIsAWtnAnswer = false;
            int nDestIndex = 0;
            if (byByteBuffer != null && bytesReceived > 1)
            {
                if (!(byByteBuffer.Length < bytesReceived))
                {
                    nDestIndex = bytesReceived - 1;
                    byte by1stValue = 0;
                    byte byLastVal = 0;
                    try
                    {
                        by1stValue = byByteBuffer[0];
                        byLastVal = byByteBuffer[nDestIndex];
                        if (by1stValue == 1 && byLastVal == 4)
                        {
                            bItIsAWtnAnswer = true;
                        }
                    }
                    catch(IndexOutOfRangeException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch(Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
            return bItIsAWtnAnswer;
        }

        /// <summary>
        /// Only frames starting with "KAMU" are used. For example, "KAMU1111" plus the terminator
        /// byte 13 makes the 9 bytes.
        /// </summary>
        private void InterpretLen09Msg(byte[] byByteBuffer, int bytesReceived) // = cr+lf+ "KAMUABCD"+cr+lf 
        {
            String strResp = null;
            String strMsg = null;
            if (byByteBuffer != null)
            {
                strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, false);
                if (!String.IsNullOrEmpty(strMsg))
                {
                    strResp = HLib.GetSaveSubstring(strMsg, 0, 4);
                    if (strResp.Equals("KAMU")) 
                    {
                        String strRaw = HLib.CutAwayTheReturn(strMsg);
                        InfoCutAwayTheCR("{0}", strRaw);
                        if (m_hITimerModuleInterface != null)
                            m_hITimerModuleInterface.ITmTimerModuleKAMUSetting(m_nCamID, strRaw);
                    }
                }
            }
        }
        /// <summary>
        /// Only frames whose text starts with "NSF" are used. Everything after those three
        /// characters, once the return is cut away, is reported as the version.
        /// </summary>
        private void InterpretLen10Msg(byte[] byByteBuffer, int bytesReceived) // = cr+lf+"NSF###\0"+cr+'0'
        {
            String strResp = null;
            String strMsg = null;
            if (byByteBuffer != null)
            {
                strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, false);                
                if (!String.IsNullOrEmpty(strMsg))
                {
                    strResp = HLib.GetSaveSubstring(strMsg, 0, 3);
                    if(!String.IsNullOrEmpty(strResp) )
                    {
                        if (strResp.Equals("NSF"))
                        {
                            String strRaw = HLib.CutAwayTheReturn(strMsg);
                            InfoCutAwayTheCR("{0}", strRaw);
                            if (!String.IsNullOrEmpty(strRaw))
                            {
                                int nLen = strRaw.Length - 3;
                                String strSWVers = HLib.GetSaveSubstring(strRaw, 3, nLen);
                                if (m_hITimerModuleInterface != null)
                                    m_hITimerModuleInterface.ITmTimerModuleSWVersion(m_nCamID, strSWVers);
                            }
                        }
                    }
                }
            }
        }

        private void InterpretLen12Msg(byte[] byByteBuffer, int bytesReceived) // cr+lf+"SYNCSTATE:2"+cr+lf
        {
            String strMsg = null;
            if (byByteBuffer != null)
            {
                strMsg = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, false);
                if (!String.IsNullOrEmpty(strMsg))
                {
                    String strRaw = HLib.CutAwayTheReturn(strMsg);
                    DecodeTheSyncState(strRaw);
                }
            }
        }

        /// <summary>
        /// Only states 0 to 2 are reported; other numbers are ignored without a warning. Without
        /// "SYNCSTATE:" the text is checked for "OPTIc3INIT" instead.
        /// </summary>
        private void DecodeTheSyncState(String strInput)
        {
            if (!String.IsNullOrEmpty(strInput))
            {
                String strMessage = HLib.GetRestStringIfContainingTheSubstring(strInput, "SYNCSTATE:");
                if (!String.IsNullOrEmpty(strMessage))
                {
                    int nSyncState = HLib.SaveObjectToInt32(strMessage);
                    if (nSyncState >= 0 && nSyncState <= 2)
                    {
                        if (m_hITimerModuleInterface != null)
                            m_hITimerModuleInterface.ITmAskedSynchronisationState(m_nCamID, nSyncState);
                        if (m_bShowMessagesToTimerM)
                            InfoCutAwayTheCR("Sync: {0}", strInput);
                    }
                }
                else
                {
                    String strMessage2 = HLib.GetRestStringIfContainingTheSubstring(strInput, "OPTIc3INIT");
                    if (!String.IsNullOrEmpty(strMessage2))
                    {
                        WarningMessage("{0} found. ", "OPTIc3INIT");
                        if (m_hITimerModuleInterface != null)
                            m_hITimerModuleInterface.ITmOPTIc3InitMessageFromTimerModule(m_nCamID);
                    }
                }
            }
        }

        /// <summary>
        /// Channel frames are 28 bytes. Byte 7 holds the channel character ('0', '1' or '2') and
        /// byte 8 the edge, and bytes 26 and 27 must be 13 and 0. Any other channel character is
        /// ignored.
        /// </summary>
        private void DecodeAsPhotocell(byte[] byByteBuffer, int bytesReceived)
        {            
            if (!(bytesReceived < 28))
            {
                try
                {
                    if (byByteBuffer[26] == c_ChanTimeSubStringLength && byByteBuffer[27] == 0)
                    {
                        switch (byByteBuffer[7])
                        {
                            case 48: // '0'
                                {
                                    EvaluateTheChannelC0(byByteBuffer, bytesReceived);
                                    break;
                                }
                            case 49: // '1'
                                {
                                    EvaluateTheChannelC1(byByteBuffer, bytesReceived);
                                    break;
                                }
                            case 50: // '2'
                                {
                                    EvaluateTheChannelC2(byByteBuffer, bytesReceived);
                                    break;
                                }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
        }


        /// <summary>
        /// Maps the status byte at index 0 to the status string sent with each transition. Any
        /// other byte gives an empty string, never null.
        /// </summary>
        private String GiveMeTheZeroChar(byte byZeroByte)
        {
            String strZero = "";
            switch (byZeroByte)
            {
                case 116: // 't'
                    {
                        strZero = "t";
                    }
                    break;
                case 32: // ' '
                    {
                        strZero = " ";
                    }
                    break;
                case 63: // '?'
                    {
                        strZero = "?";
                    }
                    break;
                case 98: // 'b'
                    {
                        strZero = "b";
                    }
                    break;
                case 99: // 'c'
                    {
                        strZero = "c";
                    }
                    break;
            }
            return strZero;
        }

        /// <summary>
        /// On C0 a 'c' status suppresses both edges, and a 'b' status on either edge is reported as
        /// blocked.
        /// </summary>
        private void EvaluateTheChannelC0(byte[] byByteBuffer, int nReceivedBytes)
        {
            if (byByteBuffer != null)
            {
                String strRaw = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, true);
                String strTime = ExtractTheTimeFromChannel(strRaw);
                byte byZeroByte = 0;
                String strZeroChar = null;
                if (nReceivedBytes > 8)
                {
                    byZeroByte = byByteBuffer[0];
                    strZeroChar = GiveMeTheZeroChar(byZeroByte);
                    if (byByteBuffer[8] == 32 && byZeroByte != 99) // rising edge, not 'c'
                    {
                        if (byZeroByte == 98) // 'b'
                        {
                            ForwardBlockedChannelInfo(48, 32, strTime, strZeroChar);
                        }
                        else
                        {
                            // A pending manual start marks the next rising C0 impulse that is
                            // neither 'b' nor 'c' as "M". That impulse consumes the flag even if
                            // it is then dropped for a missing time or a matching start time.
                            if (m_bManualAStartImpulsePending)
                            {
                                strZeroChar = "M";
                                m_bManualAStartImpulsePending = false;
                            }
                            // A rising impulse whose time could not be extracted is dropped.
                            // m_strLatchSSTStartTime stays set, so every later rising C0 impulse
                            // with exactly that time string is suppressed until SendStartTimeOnC0
                            // latches another time.
                            if (!String.IsNullOrEmpty(strTime))
                            {
                                if (!strTime.Equals(m_strLatchSSTStartTime)) // if it is something different as the start time, we forward it. 
                                    ForwardNormalChannelInfo(48, 32, strTime, strZeroChar);
                            }
                        }
                    }
                    // The falling edge passes strTime on even when it is null.
                    if (byByteBuffer[8] == 47 && byZeroByte != 99) // falling edge, not 'c'
                    {
                        if (byZeroByte == 98) // 'b'
                            ForwardBlockedChannelInfo(48, 47, strTime, strZeroChar);
                        else
                            ForwardNormalChannelInfo(48, 47, strTime, strZeroChar);
                    }
                    if (m_bShowMessagesToTimerM)
                        InfoCutAwayTheCR(HLib.CutAwayTheReturn(strRaw));
                }
            }
        }

        private void EvaluateTheChannelC1(byte[] byByteBuffer, int nReceivedBytes)
        {
            if (byByteBuffer != null)
            {
                String strRaw = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, true);
                if (nReceivedBytes > 8)
                {
                    byte byZeroByte = byByteBuffer[0];
                    String strZeroChar = GiveMeTheZeroChar(byZeroByte);
                    String strTime = ExtractTheTimeFromChannel(strRaw);
                    switch (byByteBuffer[8])
                    {
                        case 32: //rising edge  
                            {
                                if (m_bShowMessagesToTimerM)
                                    InfoCutAwayTheCR("C1 on  {0}", strRaw);
                                if (byZeroByte == 98) // 'b'
                                {
                                    ForwardBlockedChannelInfo(49, 32, strTime, strZeroChar);
                                }
                                else
                                {
                                    bool bManual = false;
                                    if (byZeroByte != 99) // 'c'
                                    {
                                        if (!String.IsNullOrEmpty(m_strLatchManualStopTime))
                                        {
                                            // The manual stop latch fires once. Only the first
                                            // rising C1 impulse whose time string equals the
                                            // latched one is marked "M", and then the latch is
                                            // cleared.
                                            if (m_strLatchManualStopTime.Equals(strTime))
                                            {
                                                bManual = true;
                                                m_strLatchManualStopTime = null;
                                            }
                                        }
                                        if (bManual)
                                            strZeroChar = "M";
                                        ForwardNormalChannelInfo(49, 32, strTime, strZeroChar);
                                    }
                                }
                            }
                            break;

                        case 47: // falling edge
                            {
                                // On C1 the falling edge is dropped for both 'c' and 'b'.
                                if (byZeroByte != 99  && byZeroByte != 98)
                                {
                                    ForwardNormalChannelInfo(49, 47, strTime, strZeroChar);
                                }
                                if (m_bShowMessagesToTimerM)
                                    InfoCutAwayTheCR("C1 off {0}", strRaw);
                            }
                            break;
                    }
                }
                else
                {
                    WarningCutAwayTheCR("EvaluateChannelC1 too few nReceivedBytes={0}", nReceivedBytes);
                }
            }
        }

        /// <summary>
        /// C2 impulses are only logged and never reach the interface.
        /// </summary>
        private void EvaluateTheChannelC2(byte[] byByteBuffer, int nReceivedBytes)
        {            
            if (byByteBuffer != null)
            {
                String strRaw = HLib.ByteArrayToStringWithEncodingUTF8(byByteBuffer, true);
                if (!String.IsNullOrEmpty(strRaw))
                {
                    InfoCutAwayTheCR("C2 on  {0}", strRaw);
                }
            }
        }

        private String ExtractTheTimeFromChannel(String strRaw)
        {
            String strTime = null;
            try
            {
                // The time is the c_ChanTimeSubStringLength (13) characters starting at
                // c_ChanTimeStartIndex (10) of the decoded frame. A shorter string yields null.
                strTime = strRaw.Substring(c_ChanTimeStartIndex, c_ChanTimeSubStringLength);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            return strTime;
        }

        private void ForwardNormalChannelInfo(byte byChanID, byte bySlope, String strTime, String strZeroChar)
        {
            if (m_hITimerModuleInterface != null)
                m_hITimerModuleInterface.ITmNewChannelTransitionEvent(byChanID, bySlope, strTime, strZeroChar);
        }

        private void ForwardBlockedChannelInfo(byte byChanID, byte bySlope, String strTime, String strZeroChar)
        {
            if (m_hITimerModuleInterface != null)
                m_hITimerModuleInterface.ITmBlockedChannelTransitionEvent(byChanID, bySlope, strTime, strZeroChar);
        }

        /// <summary>
        /// A final disconnect clears keep-alive so that OnReceiveCallBack does not reconnect; a
        /// temporal one keeps it. Nulling m_hTcpSocket last also stops timer ticks from driving the
        /// queue.
        /// </summary>
        public virtual void Disconnect(bool bFinalDisconnect)
        {
            if (!bFinalDisconnect)
            {
                m_bTemporalUserDisconnect = true;
            }
            else
            {
                m_bTemporalUserDisconnect = false;
            }
            if (bFinalDisconnect)
                m_bKeepTheConnectionAlive = false;
            if (m_hTcpSocket != null)
            {
                try
                {
                    m_hTcpSocket.Shutdown(SocketShutdown.Both);
                }
                catch (ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if(m_hTcpSocket != null)
                {
                    try
                    {
                        // Errors in each step are only logged, and the later steps still run.
                        m_hTcpSocket.Disconnect(true);
                    }
                    catch (PlatformNotSupportedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (ObjectDisposedException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (SocketException ex)
                    {
                        PropLastException = ex.Message;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                    try
                    {
                        m_hTcpSocket.Close();
                        m_hTcpSocket.Dispose();
                        m_hTcpSocket = null;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
            }
        }

        /// <summary>
        /// Counts consecutive reconnects for the same reason. At c_SameReconnectMax (50) no further
        /// attempt is made and only a message is logged. A change of reason resets the counter and
        /// then reconnects like a repeated one.
        /// </summary>
        private void Reconnect(RECONNECT_REASON eReason, string strReconnectText)
        {
            if (m_eLastReconnectReason != eReason)
                m_nReconnectCounter = 0;
            m_eLastReconnectReason = eReason;
            m_nReconnectCounter++;
            if (m_nReconnectCounter < c_SameReconnectMax)
            {
                // A temporal disconnect keeps m_bKeepTheConnectionAlive set, so the new
                // connection is still reconnected on loss.
                Disconnect(c_bDoATemporalDisconnect);
                Connect();
                InfoCutAwayTheCR("Try to reconnect: reason={0} remote={1} ReconnectCounter={2}", strReconnectText, GiveMeConnectionData(), m_nReconnectCounter);
            }
            else
            {
                InfoCutAwayTheCR("Maximum reached reconnect: reason={0} remote={1} ReconnectCounter={2}", strReconnectText, GiveMeConnectionData(), m_nReconnectCounter);
            }
        }

        private String GiveMeConnectionData()
        {
            String strData = m_strRemoteHostIPAddress + ":" + m_nRemotePort.ToString();
            return strData;
        }

        private void PrepareTheBeginReceive()
        {
            if (m_hTcpSocket != null)
            {
                bool bSuccess = false;
                try
                {
                    m_hTcpSocket.BeginReceive(m_bufferProcessing, 0, m_bufferProcessing.Length, 0, new AsyncCallback(OnReceiveCallBack), null);
                    bSuccess = true;
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (InvalidOperationException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (!bSuccess)
                {
                    WarningMessage("TimerModuleController::PrepareTheReceiveBuffer m_hTcpSocket.BeginReceive bSuccess = false");
                }
            }
            else
            {
                WarningMessage("TimerModuleController::PrepareTheReceiveBuffer m_hTcpSocket == null");
            }
        }

        /// <summary>
        /// BeginSend is called without a callback, so true means the send was started, not that the
        /// bytes reached the module. Bus-mode bytes are sent through here directly, bypassing the
        /// queue and the state machine.
        /// </summary>
        public bool RawAsySendToTimerModule(byte[] hBytes,bool bShowInLogView)
        {
            bool bSendOk = false;
            if (m_hTcpSocket != null && hBytes != null)
            {
                if (bShowInLogView)
                    ShowMessagesToTimerModuleInLogView(hBytes);
                try
                {
                    m_hTcpSocket.BeginSend(hBytes, 0, hBytes.Length, 0, null, null);
                    bSendOk = true;
                }
                catch (ArgumentNullException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (SocketException ex)
                {
                    int nNativeErrorCode = HLib.GiveMeTheNativeErrorCode(ex);
                    bool bErrorWasHandled = BeginSendExceptionHandled(ex, nNativeErrorCode);
                    if (!bErrorWasHandled)
                    {
                        PropLastException = ex.Message;
                        bErrorWasHandled = true;
                    }
                    if(m_hITimerModuleInterface != null && bErrorWasHandled)
                    {
                        String strMessage = ex.Message;
                        // Only the first socket error after each Connect reaches
                        // ITmTcpNativeErrorOnSending. Unlisted codes are reported too, because
                        // they are marked handled once logged.
                        if (!m_nReportSocketErrorOnSendOnce)
                        {
                            m_nReportSocketErrorOnSendOnce = true;
                            m_hITimerModuleInterface.ITmTcpNativeErrorOnSending(nNativeErrorCode, strMessage);
                        }
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            else
            {
                WarningMessage("TimerModuleController::PrepareTheReceiveBuffer m_hTcpSocket={0} hBytes={1}", m_hTcpSocket, hBytes);
            }
            return bSendOk;
        }

        /// <summary>
        /// 10053, 10054 and 10057 are logged as warnings instead of being stored as the last
        /// exception.
        /// </summary>
        private bool BeginSendExceptionHandled(Exception ex, int nNativeErrorCode)
        {
            bool bErrorWasHandled = false;
            if (ex != null)
            {
                switch (nNativeErrorCode)
                {
                    case 10053: // WSAECONNABORTED: Software caused connection abort Winsock-function.
                        bErrorWasHandled = true;
                        WarningMessage("WSAECONNABORTED={0} Exception: {1}", nNativeErrorCode, ex.Message);
                        break;
                    case 10054: // WSAECONNRESET: connection reset by peer
                        bErrorWasHandled = true;
                        WarningMessage("WSAECONNRESET={0} Exception: {1}", nNativeErrorCode, ex.Message);
                        break;

                    case 10057: // WSAENOTCONN:
                        bErrorWasHandled = true;
                        WarningMessage("c_WSAENOTCONN={0} Exception: {1}", nNativeErrorCode, ex.Message);
                        break;
                }
            }
            return bErrorWasHandled;
        }

        public void ShowMessagesToTimerModuleInLogView(byte[] hBytes)
        {
            if (hBytes != null)
            {
                String strMessage = HLib.ByteArrayToStringWithEncodingUTF8(hBytes, true);
                InfoCutAwayTheCR("Cmd>Tm: {0}", strMessage);
            }
        }

        /// <summary>
        /// Setting a non-null value also writes it, with a prefix, to the registered debug sink or
        /// else to debug output. Setting null only clears it.
        /// </summary>
        public static String PropLastException
        {
            get { return m_strLastException; }
            set
            {
                m_strLastException = value;
                if (m_strLastException != null)
                {
                    String strFull = HLib.SaveFormat("TMController Exception: {0}", m_strLastException);
                    if (m_hIWsDebugMessages != null)
                        m_hIWsDebugMessages.IWsNewDebugMessages(strFull);
                    else
                        HLib.DebugWriteLine(strFull);
                }
            }
        }

        public static void WarningMessage(String format, params Object[] args)
        {
            String strArgsString = HLib.SaveFormat(format, args);
            String strFull = HLib.SaveFormat("TMController Warning: {0}", strArgsString);
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strFull);
            else
                HLib.DebugWriteLine(strFull);
        }
        public static void WarningCutAwayTheCR(String format, params Object[] args)
        {
            String strArgsString = HLib.SaveFormat(format, args);
            String strCutted = HLib.CutAwayTheReturn(strArgsString);
            WarningMessage(strCutted);
        }

        /// <summary>
        /// Info lines have the return cut away and, unlike warnings, carry no prefix.
        /// </summary>
        public static void InfoMessage(String format, params Object[] args)
        {
            String strArgsString = HLib.SaveFormat(format, args);
            String strCutted = HLib.CutAwayTheReturn(strArgsString);
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strCutted);
            else
                HLib.DebugWriteLine(strCutted);
        }
        public static void InfoCutAwayTheCR(String format, params Object[] args)
        {
            String strArgsString = HLib.SaveFormat(format, args);
            String strCutted = HLib.CutAwayTheReturn(strArgsString);
            InfoMessage(strCutted);
        }
        #endregion socketMethodes

        #region timerModuleController
        /// <summary>
        /// Queue order is send order, and each of these eight commands waits for a reply or the 1 s
        /// timeout, so the start-up takes at least eight ticks (400 ms).
        /// </summary>
        private void InitializeTheTimerModule()
        {
            AskForTheTimerModuleVersion();
            AskForTheSyncState();
            CommandToSendingQueue("EDGE:1:B", true);
            CommandToSendingQueue("EDGE:0:B", true);
            CommandToSendingQueue("DTK1B00.00", true);
            CommandToSendingQueue("DTK0B00.01", true);
            String strKamu = "KAMU1111";
            CommandToSendingQueue(strKamu, true);
            // The setting is reported before the module confirms it. The module's own KAMU reply
            // is reported again through InterpretLen09Msg.
            if (m_hITimerModuleInterface != null)
                m_hITimerModuleInterface.ITmTimerModuleKAMUSetting(m_nCamID, strKamu);
            SetCLR();
        }
        public void AskForTheSyncState()
        {
            CommandToSendingQueue("GETSYNCSTATE?", true);
        }
        public void AskForTheTimerModuleVersion()
        {
            CommandToSendingQueue("NSF?", true);
        }

        public void AskForTheWTNPowerOnOff()
        {
            CommandToSendingQueue("WTN?", true);
        }

        /// <summary>
        /// 14:03:07.1234 gives "SYNA14:03:07.1234", in 24-hour time with four fraction digits. The
        /// returned value is the moment that was formatted, not the time the command leaves the
        /// queue.
        /// </summary>
        public DateTime AutomaticTimeSync()
        {
            DateTime hTimeNow = DateTime.Now;
            String strExSyncCmd = PcDayTimeAsAutoSync("SYNA", hTimeNow);
            if (CommandToSendingQueue(strExSyncCmd, true) > 0 && m_hITimerModuleInterface != null)
                m_hITimerModuleInterface.ITmTimeSynchronizationCommandSent(m_nCamID, Tm.c_SYNA);
            return hTimeNow;
        }
        public void SetCLR()
        {
            CommandToSendingQueue("CLR", true);
        }
        /// <summary>
        /// The flag is set before queuing, so the C0 impulse produced by AST is marked "M".
        /// </summary>
        public void ManualAStartImpulseOnChannelC0()
        {
            m_bManualAStartImpulsePending = true;
            CommandToSendingQueue("AST", true);
        }
        /// <summary>
        /// For example, 3 gives "PRE3". Out-of-range values only produce a warning, and nothing is
        /// queued.
        /// </summary>
        public void SetThePrecision(int nPrecisionParameter) // 0-4
        {
            if (nPrecisionParameter >= 0 && nPrecisionParameter <= 4)
            {
                String strCom = HLib.SaveFormat("PRE{0}", nPrecisionParameter);
                CommandToSendingQueue(strCom, true);
            }
            else
            {
                WarningMessage("SetThePrecision parameter={0} is out of range!", nPrecisionParameter);
            }
        }
        /// <summary>
        /// For example, 2 gives "RR2".
        /// </summary>
        public void SetTheRounding(int nRoundingParameter) // 0,1,2,3
        {
            if (nRoundingParameter >= 0 && nRoundingParameter <= 3)
            {
                String strCom = HLib.SaveFormat("RR{0}", nRoundingParameter);
                CommandToSendingQueue(strCom, true);
            }
            else
            {
                WarningMessage("SetTheRounding parameter={0} is out of range!", nRoundingParameter);
            }
        }

        public void SetDirectCommand(String strCommand, bool bAnswerExpected)
        {
            CommandToSendingQueue(strCommand, bAnswerExpected);
        }
        /// <summary>
        /// D4 pads to at least four digits: 7 gives "#0007" and 12345 gives "#12345". No answer is
        /// awaited.
        /// </summary>
        public void SetTheHeatID(int nHeatID)
        {
            String strHeatIdCmd = HLib.SaveFormat("#{0:D4}", nHeatID);
            CommandToSendingQueue(strHeatIdCmd, false);
        }

        /// <summary>
        /// The time is latched so that the module's C0 impulse carrying this exact time is not
        /// forwarded as a new start. Heat 7 gives "SST 0007 C0  " followed by the time and " 00",
        /// with two spaces before the time.
        /// </summary>
        public void SendStartTimeOnC0(int nHeatID, String strTime)
        {
            m_strLatchSSTStartTime = strTime;

            String strSSTCmd = HLib.SaveFormat("SST {0:D4} C0  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strSSTCmd, true);
        }
        public void SendFalseStartOnC0(int nHeatID, String strTime)
        {
            String strSSTCmd = HLib.SaveFormat("SSTc{0:D4} C0  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strSSTCmd, true);
        }
        /// <summary>
        /// The latch lets the matching C1 impulse be flagged "M". The sleep blocks the caller for
        /// c_WaitWtn (20 ms), while the command itself still goes out on a later tick.
        /// </summary>
        public void SendManualStopTimeOnC1(int nHeatID, String strTime)
        {
            m_strLatchManualStopTime = strTime;

            String strSSTCmd = HLib.SaveFormat("SST {0:D4} C1  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strSSTCmd, true);
            Thread.Sleep(c_WaitWtn);
        }

        public void GAZBoardContinue( int nHeatID, String strTime)
        {
            String strSSTCmd = HLib.SaveFormat("SSTc{0:D4} C1  {1} 00", nHeatID, strTime);
            CommandToSendingQueue(strSSTCmd, true);
        }

        private String PcDayTimeAsAutoSync(String strCommand, DateTime hTimeNow)
        {
            String strExactAutoTimeSyncCommand = null;
            try
            {
                strExactAutoTimeSyncCommand = strCommand + hTimeNow.ToString("HH:mm:ss.ffff");
            }
            catch(FormatException ex)
            {
                PropLastException = ex.Message;
            }
            catch(ArgumentOutOfRangeException ex)
            {
                PropLastException = ex.Message;
            }
            catch(Exception ex)
            {
                PropLastException = ex.Message;
            }
            return strExactAutoTimeSyncCommand;
        }

        public bool ManuallyTimeSyncWithChannelImpulse(String strSyncTime)
        {
            bool bSendOk = false;
            String strMSyncCmd = ManuallyTimeSyncWithChannelImpulseLocal(strSyncTime);
            if (strMSyncCmd != null)
            {
                bSendOk = CommandToSendingQueue(strMSyncCmd, true) > 0;
                if (bSendOk && m_hITimerModuleInterface != null)
                    m_hITimerModuleInterface.ITmTimeSynchronizationCommandSent(m_nCamID, Tm.c_SYNM);
                if (m_bShowMessagesToTimerM)
                    InfoCutAwayTheCR(strMSyncCmd);
            }
            return bSendOk;
        }

        /// <summary>
        /// A null or empty time gives null, and then nothing is queued.
        /// </summary>
        private String ManuallyTimeSyncWithChannelImpulseLocal(String strSyncTime)
        {
            String strMSyncCmd = null;
            if (!String.IsNullOrEmpty(strSyncTime))
            {
                strMSyncCmd = "SYNM" + strSyncTime;
            }
            return strMSyncCmd;
        }

        public void MessageEventStateMachineLocked(TmMessEvent eTmMessEvent)
        {
            // Both the timer thread and the receive callback drive the state machine. An event is
            // processed only when SaveMonitorEnter returns true, and the monitor is released only
            // in that case.
            if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
                TmMessState eState = MessageEventStateMachine(eTmMessEvent);
                if (eState != m_eTmMessStateNow)
                {
                    // The new state is stored before EvEnterNextState is dispatched, so that call
                    // runs in the case of the new state.
                    m_eTmMessStateNow = eState;
                    MessageEventStateMachine(TmMessEvent.EvEnterNextState);
                }
                HLib.SaveMonitorExit(m_hMonitorObject);
            }
        }

        public TmMessState MessageEventStateMachine(TmMessEvent eTmMessEvent)
        {
            TmMessState eState = m_eTmMessStateNow;
            // Sends at most one queued command per timer tick. After a command that expects an
            // answer, nothing more is sent until bytes arrive or the timeout expires. Any received
            // bytes count as the answer, so an unrelated channel impulse also ends the wait.
            switch (m_eTmMessStateNow)
            {
                case TmMessState.Init:
                    {
                        if (eTmMessEvent == TmMessEvent.EvTimerTick)
                        {
                            if (GetCountMessageList() > 0)
                            {
                                // Reset on every send attempt, so each new wait counts from zero.
                                m_nAnswerTimeOutCounter = 0;
                                TmDequeue eDequeue = SendTheHeadMessage();
                                switch (eDequeue)
                                {
                                    // Nothing also covers a failed send. The message was already
                                    // dequeued and is not put back.
                                    case TmDequeue.Nothing:
                                        eState = TmMessState.Init;
                                        break;

                                    case TmDequeue.AnswerExpected:
                                        eState = TmMessState.Wait4Answer;
                                        break;

                                    // A command without an answer keeps Init, so the next command
                                    // can go out on the next tick, 50 ms later.
                                    case TmDequeue.NoAnswerCmd:
                                        eState = TmMessState.Init;
                                        break;
                                }
                            }
                        }
                        // In Init a received frame leaves the state unchanged; there is no wait to
                        // end.
                        if (eTmMessEvent == TmMessEvent.EvAnswerDone)
                        {
                            eState = TmMessState.Init;
                        }
                    }
                    break;

                case TmMessState.Wait4Answer:
                    {
                        if (eTmMessEvent == TmMessEvent.EvAnswerDone)
                        {
                            eState = TmMessState.Init;
                            m_nAnswerTimeOutCounter = 0;
                        }
                        else if (eTmMessEvent == TmMessEvent.EvTimerTick)
                        {
                            m_nAnswerTimeOutCounter++;
                            // The counter passes c_MaxAnswerTimeOutCounter (19) on the 20th tick
                            // without data. At 50 ms per tick that is about 1 s. The pending
                            // message is then reported and the queue moves on; the message is not
                            // resent.
                            if (m_nAnswerTimeOutCounter > c_MaxAnswerTimeOutCounter)
                            {
                                InfoMessage("TimerModule::MessageEventStateMachine timeout answer counter={0}", m_nAnswerTimeOutCounter);
                                eState = TmMessState.Init;
                                if (m_hITimerModuleInterface != null)
                                    m_hITimerModuleInterface.ITmTcpMissingMsgAnswerTimeout(m_hPendingMessage, m_nAnswerTimeOutCounter);
                                m_nAnswerTimeOutCounter = 0;
                            }
                        }
                    }
                    break;
            }
            return eState;
        }
        #endregion timerModuleController

        #region wtnMethods

        public void SwitchTheWtnOn(Boolean bOn)
        {
            if (bOn)
            {
                CommandToSendingQueue("WTN1", true);
            }
            else
            {
                CommandToSendingQueue("WTN0", true);
            }
        }

        /// <summary>
        /// "RS485MODE" is sent directly, not queued. The mode flag is set right after the send
        /// starts, so every receive from here on goes to TheRS485ModeDecoder until
        /// SwitchBackToAsciiMode.
        /// </summary>
        public void SwitchToWtnRs485Mode()
        {
            byte[] byRaw = HLib.TransformTheUCStringToAsciiBytes("RS485MODE");
            RawAsySendToTimerModule(byRaw, false);
            m_bWeAreInRS485Mode = true;
            InfoMessage("Switch to wtn RS485 mode.");
        }

        /// <summary>
        /// The leave command is SLIP-framed and sent twice, 1 ms apart. ASCII mode is assumed again
        /// right after the sends, without waiting for a reply.
        /// </summary>
        public void SwitchBackToAsciiMode()
        {
            OptiLeaveRs485ModeCommand hModeCommand = null;
            byte[] slippedCmd = null;

            try
            {
                hModeCommand = new OptiLeaveRs485ModeCommand((byte)2);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hModeCommand != null)
            {
                try
                {
                    hModeCommand.CalculateChecksum();
                    slippedCmd = DaldemexSLIPer.Slip(hModeCommand.GetBytes());
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                for (int i = 0; i < 2; i++)
                {
                    RawAsySendToTimerModule(slippedCmd, false);
                    Thread.Sleep(1);
                }
                InfoMessage("Switch back to ascii mode.");
                m_bWeAreInRS485Mode = false;
            }
        }

        //
        // Fcts which work in RS485 WTN/Alpha5 mode
        //
        public void SetWtnTeam(byte byTeamMode)
        {
            // Every bus-mode setter follows this pattern: switch to bus mode, wait c_WaitWtn (20
            // ms), send one SLIP frame, wait 20 ms, switch back. The calling thread is blocked for
            // at least 40 ms.
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SendTeamModeCommando(byTeamMode);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }
        public void SetWtnPropagateSettingsCommand()
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            WtnSendPropagateSettingsCommand();
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnRadioPower(byte byRadioPower)
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SendRadioPowerCommando(byRadioPower);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnEdgeMode(byte byEdgeMode)
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SetEdgeMode(byEdgeMode);
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnChannelDelayTimeAscii(byte byAsciiEdge, byte byWtnChannel, int nDelayTime)
        {
            EdgeType wtnEdge = HLib.ConvertFromAsciiEdgeToWTN(byAsciiEdge);
            // Only an upper clamp applies: 250 becomes 100. There is no lower bound.
            if (nDelayTime > 100)
                nDelayTime = 100;
            SwitchToWtnRs485Mode();
            System.Threading.Thread.Sleep(c_WaitWtn);
            SetChannelDelayTime(wtnEdge, byWtnChannel, nDelayTime);
            System.Threading.Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SetWtnPrintTriggersOnChannel()
        {
            SwitchToWtnRs485Mode();
            System.Threading.Thread.Sleep(c_WaitWtn);
            SetPrintTriggersOnChannel();
            System.Threading.Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }
        public void DoRequestBasicState()
        {
            SwitchToWtnRs485Mode();
            Thread.Sleep(c_WaitWtn);
            SetRequestBasicState();
            Thread.Sleep(c_WaitWtn);
            SwitchBackToAsciiMode();
        }

        public void SwitchToRS485Button()
        {
            SwitchToWtnRs485Mode();
        }

        public void SwitchBackToAscii()
        {
            SwitchBackToAsciiMode();
        }

        protected bool SetPrintTriggersOnChannel()
        {
            bool bSuccess = false;
            PrintTriggersOnChannelDataCommand hPrintTriggersOnChannelDataCommand = null;
            byte[] slippedCmd = null;
            try
            {
                hPrintTriggersOnChannelDataCommand = new PrintTriggersOnChannelDataCommand(null);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hPrintTriggersOnChannelDataCommand != null)
            {
                try
                {
                    hPrintTriggersOnChannelDataCommand.ChannelMask = 255; // all WTN-Contacts (C0,C1,C2) as parallel Ports
                    hPrintTriggersOnChannelDataCommand.CalculateChecksum();

                    slippedCmd = DaldemexSLIPer.Slip(hPrintTriggersOnChannelDataCommand.GetBytes());
                    if (slippedCmd != null)
                    {
                        RawAsySendToTimerModule(slippedCmd, false);
                        bSuccess = true;
                        if (m_bShowMessagesToTimerM)
                            InfoMessage("WtnPrintTriggersOnChannelDataCommand: ChannelMask={0:X2}", 255);
                    }
                    else
                    {
                        WarningMessage("WtnPrintTriggersOnChannelDataCommand slippedCmd == null");
                    }
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return bSuccess;
        }

        protected bool SetChannelDelayTime(EdgeType edge, byte channel, int nDelayTime)
        {
            bool bSuccess = false;
            ChannelDelayTimeCommand hChannelDelayTimeCommand = null;
            byte[] slippedCmd = null;
            try
            {
                hChannelDelayTimeCommand = new ChannelDelayTimeCommand(c_Addr, c_Terminal, edge, channel, nDelayTime);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hChannelDelayTimeCommand != null)
            {
                try
                {
                    hChannelDelayTimeCommand.CalculateChecksum();
                    slippedCmd = DaldemexSLIPer.Slip(hChannelDelayTimeCommand.GetBytes());
                    if (slippedCmd != null)
                    {
                        RawAsySendToTimerModule(slippedCmd, false);
                        bSuccess = true;
                        if (m_bShowMessagesToTimerM )
                            InfoMessage("WtnChannelDelayTime: Edge={0} Chan=C{1} DelayTime={2}", edge, channel, nDelayTime);
                    }
                    else
                    {
                        WarningMessage("Wtn ChanDelayTime slippedCmd == null");
                    }
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return bSuccess;
        }

        public bool SendRadioPowerCommando(byte byRadioPower)
        {
            RFPowerCommand hRFPowerCommand = null;
            byte[] slippedCmd = null;
            bool bSuccessRawSend = false;
            try
            {
                hRFPowerCommand = new RFPowerCommand(null);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hRFPowerCommand != null)
            {
                RFPower eRFPower = HLib.ConvertTheEnum(byRadioPower, RFPower.P_99_0mW);
                try
                {
                    hRFPowerCommand.Power = eRFPower;
                    hRFPowerCommand.CalculateChecksum();

                    slippedCmd = DaldemexSLIPer.Slip(hRFPowerCommand.GetBytes());
                    if (slippedCmd != null)
                        bSuccessRawSend = RawAsySendToTimerModule(slippedCmd, false);
                    else
                        WarningMessage("SendRadioPowerCommando slippedCmd = null");
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (m_bShowMessagesToTimerM)
                    InfoMessage("WtnRFRadioPower={0} byte={1}",eRFPower, byRadioPower);
            }
            return bSuccessRawSend;
        }

        protected bool SetEdgeMode(byte byEdgeMode)
        {
            bool bSuccess = false;
            EdgeModeCommand hEdgeModeCommand = null;
            byte[] slippedCmd = null;
            try
            {
                hEdgeModeCommand = new EdgeModeCommand(null);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hEdgeModeCommand != null)
            {
                EdgeMode eEdgeMode = HLib.ConvertTheEnum(byEdgeMode, EdgeMode.FALLING);
                try
                {
                    hEdgeModeCommand.EdgeMode = eEdgeMode;
                    hEdgeModeCommand.CalculateChecksum();

                    slippedCmd = DaldemexSLIPer.Slip(hEdgeModeCommand.GetBytes());
                    if (slippedCmd != null)
                    {
                        bSuccess = RawAsySendToTimerModule(slippedCmd, false);
                        if (m_bShowMessagesToTimerM)
                            InfoMessage("WtnSetEdgeMode: EdgeMode={0}", eEdgeMode);
                    }
                    else
                    {
                        WarningMessage("Wtn ChanDelayTime slippedCmd == null");
                    }
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return bSuccess;
        }

        protected bool SendTeamModeCommando(byte byTeamMode)
        {
            SetTeamCommand hSetTeamCommand = null;
            byte[] slippedCmd = null;
            bool bSuccessRawSend = false;
            try
            {
                hSetTeamCommand = new SetTeamCommand(null);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hSetTeamCommand != null)
            {
                Team eTeam = HLib.ConvertTheEnum(byTeamMode, Team.T_OFF);
                try
                {
                    hSetTeamCommand.Team = eTeam;
                    hSetTeamCommand.CalculateChecksum();

                    slippedCmd = DaldemexSLIPer.Slip(hSetTeamCommand.GetBytes());
                    if (slippedCmd != null)
                    {
                        bSuccessRawSend = RawAsySendToTimerModule(slippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendTeamModeCommando slippedCmd = null");
                    }
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (m_bShowMessagesToTimerM)
                    InfoMessage("WtnTeamMode={0} byte={1}", eTeam, byTeamMode);
            }
            return bSuccessRawSend;
        }

        protected bool WtnSendPropagateSettingsCommand()
        {
            PropagateSettingsCommand hPropagateSettingsCommand = null;
            byte[] slippedCmd = null;
            bool bSuccessRawSend = false;
            try
            {
                hPropagateSettingsCommand = new PropagateSettingsCommand(null);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hPropagateSettingsCommand != null)
            {
                try
                {
                    hPropagateSettingsCommand.CalculateChecksum();
                    slippedCmd = DaldemexSLIPer.Slip(hPropagateSettingsCommand.GetBytes());
                    if (slippedCmd != null)
                    {
                        bSuccessRawSend = RawAsySendToTimerModule(slippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendPropagateSettingsCommand slippedCmd = null");
                    }
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (m_bShowMessagesToTimerM)
                    InfoMessage("PropagateSettingsCommand send");
            }
            return bSuccessRawSend;
        }

        protected bool SetRequestBasicState()
        {
            bool bAnswer = false;
            RequestBasicStateCommand hRequestBasicStateCommand = null;
            byte[] slippedCmd = null;
            try
            {
                hRequestBasicStateCommand = new RequestBasicStateCommand(null);
            }
            catch (System.OutOfMemoryException ex)
            {
                PropLastException = ex.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            if (hRequestBasicStateCommand != null)
            {
                try
                {
                    hRequestBasicStateCommand.CalculateChecksum();
                    slippedCmd = DaldemexSLIPer.Slip(hRequestBasicStateCommand.GetBytes());
                    if(slippedCmd != null)
                    {
                        bAnswer = RawAsySendToTimerModule(slippedCmd, false);
                    }
                    else
                    {
                        WarningMessage("SendTeamModeCommando slippedCmd = null");
                    }
                }
                catch (System.OutOfMemoryException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return bAnswer;
        }

        /// <summary>
        /// The whole buffer is unslipped and parsed as one bus command. A CRC failure stores the
        /// stack trace, not the message.
        /// </summary>
        private void TheRS485ModeDecoder(byte[] byByteBuffer, Int32 bytesReceived)
        {
            if (byByteBuffer != null)
            {
                Daldemex.WTN.Rs485.Rs485Command hRRs485Cmd = null;
                byte[] unslippedCmd = null;
                try
                {
                    unslippedCmd = DaldemexSLIPer.Unslip(byByteBuffer, bytesReceived);
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
                if (unslippedCmd != null)
                {

                    try
                    {
                        hRRs485Cmd = Rs485Command.ParseCommand(unslippedCmd, false);
                    }
                    catch (InvalidCommandPacketCRCException ex)
                    {
                        PropLastException = ex.StackTrace;
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }

                    if (hRRs485Cmd != null)
                    {
                        Rs485Command.CommandId eCmdErr = ExtractTheRS485CommandId(hRRs485Cmd, c_AckRespCRCOffset);
                        InfoMessage("WtnResp> Cmd={0} - {1}",eCmdErr,hRRs485Cmd.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The reply's command id is Cmd minus the offset c_AckRespCRCOffset (192), so Cmd 197
        /// gives 5. A Cmd below 192 wraps through the unchecked byte cast: 10 - 192 = -182 becomes
        /// 74.
        /// </summary>
        private Rs485Command.CommandId ExtractTheRS485CommandId(Rs485Command hRRs485Cmd, byte byRespCRCOffset)
        {
            Rs485Command.CommandId eCmdErr = Rs485Command.CommandId.Unknown;  // unknown command was received

            if (hRRs485Cmd != null)
            {
                int nSubtract = (int)hRRs485Cmd.Cmd - (int)byRespCRCOffset;
                try
                {
                    byte byHelper = (byte)nSubtract;
                    eCmdErr = HLib.ConvertTheEnum(byHelper, Rs485Command.CommandId.Unknown);
                }
                catch (System.InvalidCastException ex)
                {
                    PropLastException = ex.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
            return eCmdErr;
        }
        #endregion wtnMethods

        #region test
        /// <summary>
        /// Feeds a synthetic frame: 10 characters plus 13 and 0 make 12 bytes. It therefore takes
        /// the InterpretLen12Msg path and reaches the OPTIc3INIT branch of DecodeTheSyncState.
        /// </summary>
        public void DoTheTestMethode()
        {   
            byte[] byBuffer = HLib.ConvertUnicodeToAsciiByteArray("OPTIc3INIT");
            if (byBuffer != null)
            {
                int nLen = byBuffer.Length + 2;
                byte[] byItsOPTIc3INIT = HLib.SaveCreateAByteArray(nLen);
                if (byItsOPTIc3INIT != null)
                {
                    if (nLen > 2)
                    {
                        HLib.ArrayCopyData(byBuffer, 0, byItsOPTIc3INIT, 0, byBuffer.Length);
                        byItsOPTIc3INIT[nLen - 2] = c_ChanTimeSubStringLength; // 13
                        byItsOPTIc3INIT[nLen - 1] = 0;

                        TheAsciiModeDecoder(byItsOPTIc3INIT, nLen);
                    }
                }
            }
        }
        #endregion test
    }
}
