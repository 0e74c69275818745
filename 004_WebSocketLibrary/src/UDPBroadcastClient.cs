/*
 * Discovers cameras on one network adapter by broadcasting a fixed 8-byte command over UDP and
 * decoding replies of one fixed size. A caller creates the socket, binds it to the adapter's
 * address, starts the receive loop and sends the broadcast. Each reply arrives on an asynchronous
 * callback, is checked for exact size, is marshalled into DiscoveryResponse and is copied into a
 * shared camera object. A lock-guarded state machine, fed by the send, by accepted replies and by
 * external timer ticks, reports each reply and a final timeout to a registered owner. Caught
 * exceptions are not rethrown; their messages go to PropLastException, which forwards them as
 * debug messages.
 */
using daldemex_wtn_library;
using daldemex_wtn_timetick_apps_lib;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace WebSocketLibrary
{
    /// <summary>
    /// Identifies the adapter that a client instance works for. The whole struct is copied into the
    /// client and handed back to the owner with each reply and each timeout.
    /// </summary>
    public struct AdapterInfo
    {
        public int nAdapterID;
        public IPAddress hAdapterIPAddress;
        public NetworkInterface hAdapterNicInterface;
    }

    /// <summary>
    /// Init lasts until a broadcast is sent. Waiting4Respond counts ticks and reports replies.
    /// TimeOut lasts for one event and then returns to Init.
    /// </summary>
    public enum DISCOVERY_STATE
    {
        Init = 0,
        Waiting4Respond,
        TimeOut
    }

    /// <summary>
    /// All fields are single bytes, so the struct marshals in declaration order to 8 bytes with no
    /// padding. CreateThePackage fills it as 42 11 00 02 00 00 followed by the request id, high
    /// byte first on a little-endian host.
    /// </summary>
    public struct DiscoveryCommand
    {
        public byte Identifier;
        public byte Flag;
        public byte CommandMSB;
        public byte CommandLSB;
        public byte LengthMSB;
        public byte LengthLSB;
        public byte ReqIdMSB;
        public byte ReqIdLSB;
    }

    /// <summary>
    /// Layout of one reply as read by Marshal.PtrToStructure: 18 single bytes, the 6-byte MAC, 12
    /// more bytes, eleven UInt32 values from offset 36, and six text arrays from offset 80, for 256
    /// bytes in all. InterpretTheUdpPacket accepts only datagrams of exactly this size, so adding,
    /// removing or resizing any field changes which datagrams are accepted.
    /// </summary>
    public struct DiscoveryResponse
    {
        public byte StatusMSB;
        public byte StatusLSB;
        public byte AnswerMSB;
        public byte AnswerLSB;
        public byte LengthMSB;
        public byte LengthLSB;

        public byte Ack_IdMSB;
        public byte Ack_IdLSB;
        public byte SpecVerMajorMSB;
        public byte SpecVerMajorLSB;
        public byte SpecVerMinorMSB;
        public byte SpecVerMinorLSB;
        /// <summary>
        /// Bit 0x80 of DeviceModeB3 marks UTF-8 text, and InterpretTheUdpPacket uses a reply only
        /// when that bit is set.
        /// </summary>
        public byte DeviceModeB3;
        public byte DeviceModeB2;
        public byte DeviceModeB1;
        public byte DeviceModeB0;
        public byte Res0MSB;
        public byte Res0LSB;

        /// <summary>
        /// The length comes from c_MacAddress. The bytes are rendered in hex notation for both the
        /// log and the camera object.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_MacAddress)]
        public byte[] MacAddress;
        public byte IPConfigOptionsB3;
        public byte IPConfigOptionsB2;
        public byte IPConfigOptionsB1;
        public byte IPConfigOptionsB0;
        public byte IPConfigCurrentB3;
        public byte IPConfigCurrentB2;
        public byte IPConfigCurrentB1;
        public byte IPConfigCurrentB0;
        /// <summary>
        /// Only the B0 byte of this group is read; any nonzero value sets the timer-module flag.
        /// </summary>
        public byte DALDEMEXSpecificB3;
        public byte DALDEMEXSpecificB2;
        public byte DALDEMEXSpecificB1;
        public byte DALDEMEXSpecificB0;
        public UInt32 Reserved2;
        public UInt32 Reserved3;
        /// <summary>
        /// PtrToStructure reads these UInt32 values in host byte order, and GetTheIPAddress turns
        /// them into addresses. CurrentCamIP becomes PropResponseCamIPAddress; the subnet mask and
        /// gateway are converted the same way.
        /// </summary>
        public UInt32 CurrentCamIP;
        public UInt32 Reserved4;
        public UInt32 Reserved5;
        public UInt32 Reserved6;
        public UInt32 CurrentSubnetMask;
        public UInt32 Reserved7;
        public UInt32 Reserved8;
        public UInt32 Reserved9;
        public UInt32 DefaultGateway;

        /// <summary>
        /// The six text arrays take 176 bytes together and are decoded as UTF-8 through
        /// HLib.ByteArrayToStrUTF8.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_ManufacturerName)]
        public byte[] ManufacturerName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_ModelName)]
        public byte[] ModelName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_DeviceVersion)]
        public byte[] DeviceVersion;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_ManuSpecificInfo)]
        public byte[] ManuSpecificInfo;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_SerialNumber)]
        public byte[] SerialNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = UDPBroadcastClient.c_UserDefinedName)]
        public byte[] UserDefinedName;
    }

    public class UDPBroadcastClient : IDisposable
    {
        /// <summary>
        /// These lengths are shared with the MarshalAs SizeConst attributes and with
        /// GetDiscoveryResponseStruct. Changing one value here changes both the template and the
        /// reply size that is accepted.
        /// </summary>
        public const int c_ManufacturerName = 32;
        public const int c_ModelName = 32;
        public const int c_DeviceVersion = 32;
        public const int c_ManuSpecificInfo = 48;
        public const int c_SerialNumber = 16;
        public const int c_UserDefinedName = 16;
        public const int c_MacAddress = 6;

        string m_strLastException = null;
        /// <summary>
        /// A datagram of up to 512 bytes fits whole in this buffer, so one longer than the 256-byte
        /// reply still arrives and is then turned away by the size check.
        /// </summary>
        const int c_ReceiveBufferSize = 512;
        byte[] m_ReceiverBuffer = null;
        bool m_bDebugMode = false;
        /// <summary>
        /// One UDP socket per instance, used both for the broadcast send and for the receive loop.
        /// It is null until CreateTheUdpSocket runs and again after Dispose.
        /// </summary>
        Socket m_hUtpClientSocket = null;
        /// <summary>
        /// Destination used by SendTheUdpPacket; CreateTheUdpRemoteEndpoint sets it.
        /// </summary>
        IPEndPoint m_IPRemoteEndpoint = null;
        IPAddressRange m_hPrivateNetworkAddressRange = null;
        IPAddressRange m_hLinkLocalAddressAddressRange = null;
        List<IPAddress> m_hListOfRealNICsIP4Addresses = null;
        /// <summary>
        /// Starts out as the bound local endpoint, and each EndReceiveFrom overwrites it with the
        /// sender's endpoint. BeginReceiveUdpPacketFrom will not start while it is null.
        /// </summary>
        EndPoint m_hReceivedRemoteEndpoint = null;
        /// <summary>
        /// Set from every reply of the expected size, including one later turned away for its
        /// character-set bit.
        /// </summary>
        IPAddress m_hResponseCamIPAddress = null;
        IAsyncResult m_IAsyncBeginReceive = null;
        DiscoveryResponse m_hDiscoveryResponse;
        /// <summary>
        /// Expected reply length, 256 with the constants above. If Marshal.SizeOf failed it stays
        /// 0, and then no datagram can match, because only positive counts are compared.
        /// </summary>
        int m_SizeOfDiscoveryResponse = 0;
        AdapterInfo m_hAdapterInfo;
        /// <summary>
        /// The state and the tick counter are changed only inside DiscoveryStateMachineTS, under
        /// m_hMonitorObject.
        /// </summary>
        DISCOVERY_STATE m_eDiscoveryStateNow = DISCOVERY_STATE.Init;
        int m_nTimeOutCounter = 0;
        /// <summary>
        /// With a limit of 10, the state turns to TimeOut on the 11th tick that passes without a
        /// reply.
        /// </summary>
        int m_nMaximumTicks = 10;  
        /// <summary>
        /// A single object is reused for every reply. Each accepted reply overwrites its fields,
        /// and the same reference goes to the owner each time.
        /// </summary>
        DiscoveryACamera m_hDiscoveryCamera = null;
        int m_nAdapterID = 0;
        object m_hMonitorObject = null;
        /// <summary>
        /// Set once Shutdown succeeds and never cleared, so the receive loop of this instance
        /// cannot be restarted afterwards.
        /// </summary>
        bool m_bShutDownDone = false;
        /// <summary>
        /// Gates CondInfoMessage only; InfoMessage and WarningMessage are always forwarded.
        /// </summary>
        bool m_bShowConditionInfoMessage = true;
        IWsDebugMessages m_hIWsDebugMessages = null;
        IUDPBroadastClient2Owner m_hIUDPBroadastClient2Owner = null;

        /// <summary>
        /// Setting a non-null value stores it and also forwards it with a prefix through
        /// ForwardTheMessage; setting null only clears it. Each new failure replaces the previous
        /// message.
        /// </summary>
        public string PropLastException
        {
            get
            {
                return m_strLastException;
            }
            set
            {
                m_strLastException = value;
                if (m_strLastException != null)
                {
                    string strMessage = HLib.SaveFormat("UDPClient Exception: {0}", m_strLastException);
                    ForwardTheMessage(strMessage);
                }
            }
        }

        /// <summary>
        /// Camera address from the latest reply of the expected size; null before any such reply
        /// has arrived.
        /// </summary>
        public IPAddress PropResponseCamIPAddress
        {
            get
            {
                return m_hResponseCamIPAddress;
            }
        }

        /// <summary>
        /// Only prepares the template struct, its size, the camera object, the lock object and the
        /// address ranges; no socket is created here.
        /// </summary>
        public UDPBroadcastClient(AdapterInfo hAdapterInfo)
        {
            ReadOutTheDebugMode();
            m_hAdapterInfo = hAdapterInfo;
            m_nAdapterID = hAdapterInfo.nAdapterID;

            // This zeroed template is used here only to measure the marshalled reply size once.
            // Later replies overwrite the field.
            m_hDiscoveryResponse = GetDiscoveryResponseStruct();

            try
            {
                // Marshal.SizeOf sizes the array fields by their SizeConst values, which gives 256
                // bytes.
                m_SizeOfDiscoveryResponse = Marshal.SizeOf(m_hDiscoveryResponse);
            }
            catch (ArgumentNullException hArgumentNullException)
            {
                PropLastException = hArgumentNullException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                m_hListOfRealNICsIP4Addresses = new List<IPAddress>();
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                m_hMonitorObject = new object();
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                m_hDiscoveryCamera = new DiscoveryACamera();
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }
            // If a range cannot be built, its field stays null and the matching Check method
            // returns false for every address.
            CreateTheAddressRangeMember();
        }

        /// <summary>
        /// Shuts down both directions. Only a successful call sets m_bShutDownDone, which makes the
        /// next receive callback return without ending the receive or re-arming it. CloseTheSocket
        /// and Dispose do not set this flag.
        /// </summary>
        public void ShutDownTheSocket()
        {
            if (m_hUtpClientSocket != null)
            {
                try
                {
                    SocketShutdown hSocketShutdown = SocketShutdown.Both;
                    m_hUtpClientSocket.Shutdown(hSocketShutdown);
                    m_bShutDownDone = true;
                }
                catch (SocketException socketException)
                {
                    PropLastException = socketException.Message;
                }
                catch (ObjectDisposedException objEx)
                {
                    PropLastException = objEx.Message;
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
        }

        /// <summary>
        /// Closes the socket but leaves the field non-null; Dispose later disposes the same object.
        /// </summary>
        public void CloseTheSocket()
        {
            if (m_hUtpClientSocket != null)
            {
                try
                {
                    m_hUtpClientSocket.Close();
                }
                catch (Exception ex)
                {
                    PropLastException = ex.Message;
                }
            }
        }

        /// <summary>
        /// The socket is released only on the explicit Dispose path. From the finalizer, where
        /// bDisposing is false, nothing is done.
        /// </summary>
        protected virtual void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                // Free any other managed objects here. 
                if (m_hUtpClientSocket != null)
                {
                    m_hUtpClientSocket.Dispose();
                    m_hUtpClientSocket = null;
                }                
            }
        }

        public void Dispose()
        {
            Dispose(true);
            try
            {
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        ~UDPBroadcastClient()
        {
            Dispose(false);
        }

        /// <summary>
        /// Formats the text and adds a warning prefix; unlike CondInfoMessage, it is never
        /// suppressed.
        /// </summary>
        public void WarningMessage(string format, params object[] args)
        {
            string strMessage = HLib.SaveFormat("UDPClient Warning: {0}", HLib.SaveFormat(format, args));
            ForwardTheMessage(strMessage);
        }

        public void InfoMessage(string format, params object[] args)
        {
            string strMessage = HLib.SaveFormat("Info: {0}", HLib.SaveFormat(format, args));
            ForwardTheMessage(strMessage);
        }

        /// <summary>
        /// Sends the message to the registered IWsDebugMessages sink if there is one, otherwise to
        /// HLib.DebugWriteLine. Messages raised inside the constructor always take the second path,
        /// because no sink can be registered yet.
        /// </summary>
        void ForwardTheMessage(string strMessage)
        {
            if (m_hIWsDebugMessages != null)
                m_hIWsDebugMessages.IWsNewDebugMessages(strMessage);
            else
                HLib.DebugWriteLine(strMessage);
        }

        public void CondInfoMessage(string format, params object[] args)
        {
            if (m_bShowConditionInfoMessage == true)
            {
                string strMessage = HLib.SaveFormat("Info: {0}", HLib.SaveFormat(format, args));
                ForwardTheMessage(strMessage);
            }
        }

        public void RegisterTheIWsDebugMessages(IWsDebugMessages hIWsDebugMessages)
        {
            m_hIWsDebugMessages = hIWsDebugMessages;
        }

        /// <summary>
        /// The state machine calls this owner for replies and timeouts. Without an owner, the
        /// transitions still happen but nothing is reported.
        /// </summary>
        public void RegisterTheIUDPBroadastClient2Owner(IUDPBroadastClient2Owner hIUDPBroadastClient2Owner)
        {
            m_hIUDPBroadastClient2Owner = hIUDPBroadastClient2Owner;
        }

        /// <summary>
        /// Always sets m_bDebugMode to true and returns true.
        /// </summary>
        bool ReadOutTheDebugMode()
        {
            m_bDebugMode = true;
            return m_bDebugMode;
        }

        /// <summary>
        /// Builds a zeroed reply with each array allocated to its constant length. C# requires
        /// every field of the local struct to be assigned before it can be returned. If an
        /// allocation fails, the affected arrays stay null and the message goes to
        /// PropLastException.
        /// </summary>
        public DiscoveryResponse GetDiscoveryResponseStruct()
        {
            DiscoveryResponse hDiscoveryResponse;
            hDiscoveryResponse.StatusMSB = 0;
            hDiscoveryResponse.StatusLSB = 0;
            hDiscoveryResponse.AnswerMSB = 0;
            hDiscoveryResponse.AnswerLSB = 0;
            hDiscoveryResponse.LengthMSB = 0;
            hDiscoveryResponse.LengthLSB = 0;
            hDiscoveryResponse.Ack_IdMSB = 0;
            hDiscoveryResponse.Ack_IdLSB = 0;
            hDiscoveryResponse.SpecVerMajorMSB = 0;
            hDiscoveryResponse.SpecVerMajorLSB = 0;
            hDiscoveryResponse.SpecVerMinorMSB = 0;
            hDiscoveryResponse.SpecVerMinorLSB = 0;
            hDiscoveryResponse.DeviceModeB3 = 0;
            hDiscoveryResponse.DeviceModeB2 = 0;
            hDiscoveryResponse.DeviceModeB1 = 0;
            hDiscoveryResponse.DeviceModeB0 = 0;
            hDiscoveryResponse.Res0MSB = 0;
            hDiscoveryResponse.Res0LSB = 0;

            hDiscoveryResponse.MacAddress = null;
            try
            {
                hDiscoveryResponse.MacAddress = new byte[c_MacAddress];
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            hDiscoveryResponse.IPConfigOptionsB3 = 0;
            hDiscoveryResponse.IPConfigOptionsB2 = 0;
            hDiscoveryResponse.IPConfigOptionsB1 = 0;
            hDiscoveryResponse.IPConfigOptionsB0 = 0;
            hDiscoveryResponse.IPConfigCurrentB3 = 0;
            hDiscoveryResponse.IPConfigCurrentB2 = 0;
            hDiscoveryResponse.IPConfigCurrentB1 = 0;
            hDiscoveryResponse.IPConfigCurrentB0 = 0;
            hDiscoveryResponse.DALDEMEXSpecificB3 = 0;
            hDiscoveryResponse.DALDEMEXSpecificB2 = 0;
            hDiscoveryResponse.DALDEMEXSpecificB1 = 0;
            hDiscoveryResponse.DALDEMEXSpecificB0 = 0;
            hDiscoveryResponse.Reserved2 = 0;
            hDiscoveryResponse.Reserved3 = 0;
            hDiscoveryResponse.CurrentCamIP = 0;
            hDiscoveryResponse.Reserved4 = 0;
            hDiscoveryResponse.Reserved5 = 0;
            hDiscoveryResponse.Reserved6 = 0;
            hDiscoveryResponse.CurrentSubnetMask = 0;
            hDiscoveryResponse.Reserved7 = 0;
            hDiscoveryResponse.Reserved8 = 0;
            hDiscoveryResponse.Reserved9 = 0;
            hDiscoveryResponse.DefaultGateway = 0;

            hDiscoveryResponse.ManufacturerName = null;
            hDiscoveryResponse.ModelName = null;
            hDiscoveryResponse.DeviceVersion = null;
            hDiscoveryResponse.ManuSpecificInfo = null;
            hDiscoveryResponse.SerialNumber = null;
            hDiscoveryResponse.UserDefinedName = null;
            try
            {
                hDiscoveryResponse.ManufacturerName = new byte[c_ManufacturerName];
                hDiscoveryResponse.ModelName = new byte[c_ModelName];
                hDiscoveryResponse.DeviceVersion = new byte[c_DeviceVersion];
                hDiscoveryResponse.ManuSpecificInfo = new byte[c_ManuSpecificInfo];
                hDiscoveryResponse.SerialNumber = new byte[c_SerialNumber];
                hDiscoveryResponse.UserDefinedName = new byte[c_UserDefinedName];
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }

            return hDiscoveryResponse;
        }

        /// <summary>
        /// Creates an IPv4 UDP socket and then the receive buffer. The buffer is created even when
        /// socket creation failed.
        /// </summary>
        public void CreateTheUdpSocket()
        {
            try
            {
                m_hUtpClientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (SocketException hSocketException)
            {
                PropLastException = hSocketException.Message;
            }
            catch (ObjectDisposedException hObjectDisposedException)
            {
                PropLastException = hObjectDisposedException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            CreateTheReceiveBuffer();
        }

        /// <summary>
        /// When the allocation fails, returns false and leaves m_ReceiverBuffer as it was.
        /// </summary>
        bool CreateTheReceiveBuffer()
        {
            bool bCreationIsDone = false;

            try
            {
                m_ReceiverBuffer = new byte[c_ReceiveBufferSize];
                bCreationIsDone = true;
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            return bCreationIsDone;
        }

        /// <summary>
        /// Enables broadcast sending, binds the socket to the given local address and port, and
        /// records that endpoint as the starting m_hReceivedRemoteEndpoint. Returns null if there
        /// is no socket. The endpoint is returned even when Bind itself failed, so a non-null
        /// result does not prove the socket is bound. With nPort 0, the system picks a free port.
        /// </summary>
        public IPEndPoint BindTheNICAdapterToEndpoint(IPAddress hNICAddress, int nPort)
        {
            IPEndPoint hIPEndpoint = null;
            if (m_hUtpClientSocket != null)
            {
                try
                {
                    m_hUtpClientSocket.EnableBroadcast = true;
                    m_hUtpClientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                }
                catch (SocketException hSocketException)
                {
                    PropLastException = hSocketException.Message;
                }
                catch (ObjectDisposedException hObjectDisposedException)
                {
                    PropLastException = hObjectDisposedException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }

                try
                {
                    hIPEndpoint = new IPEndPoint(hNICAddress, nPort);
                    m_hReceivedRemoteEndpoint = hIPEndpoint;
                }
                catch (OutOfMemoryException hOutOfMemoryException)
                {
                    PropLastException = hOutOfMemoryException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }

                if (hIPEndpoint != null)
                {
                    try
                    {
                        m_hUtpClientSocket.Bind(hIPEndpoint);
                    }
                    catch (ArgumentNullException hArgumentNullException)
                    {
                        PropLastException = hArgumentNullException.Message;
                    }
                    catch (SocketException hSocketException)
                    {
                        PropLastException = hSocketException.Message;
                    }
                    catch (ObjectDisposedException hObjectDisposedException)
                    {
                        PropLastException = hObjectDisposedException.Message;
                    }
                    catch (System.Security.SecurityException hSecurityException)
                    {
                        PropLastException = hSecurityException.Message;
                    }
                    catch (Exception hException)
                    {
                        PropLastException = hException.Message;
                    }
                }
            }

            return hIPEndpoint;
        }

        void CreateTheAddressRangeMember()
        {
            IPAddress hIPAddressLow = HLib.SaveParseTheIPAddress("192.168.0.0");
            IPAddress hIPAddressHigh = HLib.SaveParseTheIPAddress("192.168.255.255");
            try
            {
                m_hPrivateNetworkAddressRange = new IPAddressRange(hIPAddressLow, hIPAddressHigh);
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            hIPAddressLow = HLib.SaveParseTheIPAddress("169.254.0.0");
            hIPAddressHigh = HLib.SaveParseTheIPAddress("169.254.255.255");
            try
            {
                m_hLinkLocalAddressAddressRange = new IPAddressRange(hIPAddressLow, hIPAddressHigh);
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }
        }

        /// <summary>
        /// Tests only against the 192.168 block built in CreateTheAddressRangeMember; other private
        /// address blocks are not part of this range. Returns false when the range object is null.
        /// </summary>
        public bool CheckThePrivateIPAddressRange(IPAddress Address)
        {
            bool bIsWithinPrivateNetworkAddressRange = false;
            if (m_hPrivateNetworkAddressRange != null)
            {
                bIsWithinPrivateNetworkAddressRange = m_hPrivateNetworkAddressRange.IsThisAddressInRange(Address);
            }

            return bIsWithinPrivateNetworkAddressRange;
        }

        /// <summary>
        /// Same test against the 169.254 block; returns false when that range is null.
        /// </summary>
        public bool CheckTheLinkLocalAddressRange(IPAddress Address)
        {
            bool bIsWithinPrivateNetworkAddressRange = false;
            if (m_hLinkLocalAddressAddressRange != null)
            {
                bIsWithinPrivateNetworkAddressRange = m_hLinkLocalAddressAddressRange.IsThisAddressInRange(Address);
            }

            return bIsWithinPrivateNetworkAddressRange;
        }

        /// <summary>
        /// Parses dotted address text and stores it, together with the port, as the send
        /// destination. If the text is null or empty, or parsing fails, m_IPRemoteEndpoint keeps
        /// its previous value, so SendTheUdpPacket may still use an older destination.
        /// </summary>
        public void CreateTheUdpRemoteEndpoint(string strRemoteIPAddress, int nRemotePort)
        {
            IPAddress hRemoteIPAddress = null;

            if (string.IsNullOrEmpty(strRemoteIPAddress) == false)
            {
                try
                {
                    hRemoteIPAddress = IPAddress.Parse(strRemoteIPAddress);
                }
                catch (ArgumentNullException hArgumentNullException)
                {
                    PropLastException = hArgumentNullException.Message;
                }
                catch (ArgumentException hArgumentException)
                {
                    PropLastException = hArgumentException.Message;
                }
                catch (FormatException hFormatException)
                {
                    PropLastException = hFormatException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }

                if (hRemoteIPAddress != null)
                {
                    try
                    {
                        m_IPRemoteEndpoint = new IPEndPoint(hRemoteIPAddress, nRemotePort);
                    }
                    catch (OutOfMemoryException hOutOfMemoryException)
                    {
                        PropLastException = hOutOfMemoryException.Message;
                    }
                    catch (ArgumentNullException hArgumentNullException)
                    {
                        PropLastException = hArgumentNullException.Message;
                    }
                    catch (ArgumentOutOfRangeException hArgumentOutOfRangeException)
                    {
                        PropLastException = hArgumentOutOfRangeException.Message;
                    }
                    catch (Exception hException)
                    {
                        PropLastException = hException.Message;
                    }
                }
            }
            else
            {
                InfoMessage("CreateTheUdpRemoteEndpoint strRemoteIPAddress is null or empty");
            }
        }

        /// <summary>
        /// Starts one asynchronous receive into the shared buffer. It needs CreateTheUdpSocket and
        /// BindTheNICAdapterToEndpoint to have run first, because the socket, the buffer and the
        /// starting endpoint must all be non-null. OnReceiveCallBack calls it again after each
        /// datagram, so a single call keeps a receive pending until shutdown.
        /// </summary>
        public void BeginReceiveUdpPacketFrom()
        {
            if (m_hUtpClientSocket != null && m_ReceiverBuffer != null && m_hReceivedRemoteEndpoint != null)
            {
                try
                {
                    // The ref endpoint only holds the sender's address; EndReceiveFrom fills it
                    // when the datagram completes.
                    m_IAsyncBeginReceive = m_hUtpClientSocket.BeginReceiveFrom(m_ReceiverBuffer, 0, m_ReceiverBuffer.Length, SocketFlags.None, ref m_hReceivedRemoteEndpoint, new AsyncCallback(OnReceiveCallBack), null);
                }
                catch (ArgumentNullException hArgumentNullException)
                {
                    PropLastException = hArgumentNullException.Message;
                }
                catch (SocketException hSocketException)
                {
                    PropLastException = hSocketException.Message;
                }
                catch (ArgumentOutOfRangeException hArgumentOutOfRangeException)
                {
                    PropLastException = hArgumentOutOfRangeException.Message;
                }
                catch (ObjectDisposedException hObjectDisposedException)
                {
                    PropLastException = hObjectDisposedException.Message;
                }
                catch (System.Security.SecurityException hSecurityException)
                {
                    PropLastException = hSecurityException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }
            }
            else
            {
                InfoMessage("BeginReceiveUdpReceiveBind one is null - m_hUtpSenderSocket={0} m_ReceiverBuffer={1} m_hReceivedRemoteEndpoint={2}", m_hUtpClientSocket, m_ReceiverBuffer, m_hReceivedRemoteEndpoint);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread for each completed receive. After shutdown it returns at
        /// once, without ending or re-arming the receive, which ends the loop. Otherwise, a failed
        /// EndReceiveFrom leaves the count at 0, so InterpretTheUdpPacket turns the packet away,
        /// but the receive is still re-armed.
        /// </summary>
        void OnReceiveCallBack(IAsyncResult ar)
        {
            int nReceivedBytes = 0;

            if (m_bShutDownDone == true)
            {
            }
            else if (m_hUtpClientSocket != null && m_hReceivedRemoteEndpoint != null)
            {
                try
                {
                    nReceivedBytes = m_hUtpClientSocket.EndReceiveFrom(ar, ref m_hReceivedRemoteEndpoint);
                }
                catch (ArgumentNullException hArgumentNullException)
                {
                    PropLastException = hArgumentNullException.Message;
                }
                catch (ArgumentException hArgumentException)
                {
                    PropLastException = hArgumentException.Message;
                }
                catch (InvalidOperationException hInvalidOperationException)
                {
                    PropLastException = hInvalidOperationException.Message;
                }
                catch (SocketException hSocketException)
                {
                    PropLastException = hSocketException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }

                // Only a reply that InterpretTheUdpPacket accepted raises EV_GotResponse.
                if (InterpretTheUdpPacket(m_ReceiverBuffer, nReceivedBytes))
                    DiscoveryStateMachineTS(Events4Discovery.EV_GotResponse);

                // Re-arming after every datagram, accepted or not, lets one broadcast collect
                // replies from several cameras.
                BeginReceiveUdpPacketFrom();
            }
            else
            {
                WarningMessage("OnReceiveCallBack at least one is null - m_hUtpSenderSocket={0} m_hReceivedRemoteEndpoint={1}", m_hUtpClientSocket, m_hReceivedRemoteEndpoint);
            }
        }

        /// <summary>
        /// Copies the first size bytes of array into a new buffer and pins it so
        /// Marshal.PtrToStructure can read from a fixed address, then unpins it. The result is
        /// stored in m_hDiscoveryResponse and returned. If any step fails, structObj stays null,
        /// the unboxing cast throws and is caught, and the previous reply is returned unchanged.
        /// size must not exceed the length of array; the caller passes the received count, already
        /// checked to equal the struct size.
        /// </summary>
        DiscoveryResponse ByteArrayToStruct(byte[] array, int size, Type structType)
        {
            GCHandle handle = new GCHandle();
            byte[] rawData = null;
            object structObj = null;
            try
            {
                rawData = new byte[size];
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            HLib.ArrayCopyInData(array, 0, rawData, 0, size);

            //Pin the managed memory while, copy it out the data, then unpin it
            try
            {
                handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            }
            catch (ArgumentException hArgumentException)
            {
                PropLastException = hArgumentException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                // Each ByValArray field is rebuilt as a new array of its SizeConst length.
                structObj = Marshal.PtrToStructure(handle.AddrOfPinnedObject(), structType);
            }
            catch (ArgumentNullException hArgumentNullException)
            {
                PropLastException = hArgumentNullException.Message;
            }
            catch (ArgumentException hArgumentException)
            {
                PropLastException = hArgumentException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                // Free also runs when Alloc failed; the unallocated handle then makes it throw,
                // and that exception is caught.
                handle.Free();
            }
            catch (InvalidOperationException hInvalidOperationException)
            {
                PropLastException = hInvalidOperationException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                m_hDiscoveryResponse = (DiscoveryResponse)structObj;
            }
            catch (InvalidCastException hInvalidCastException)
            {
                PropLastException = hInvalidCastException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            return m_hDiscoveryResponse;
        }

        public void SetConditionalInfoMessage(bool bShowConditionInfoMessage)
        {
            m_bShowConditionInfoMessage = bShowConditionInfoMessage;
        }
       
        /// <summary>
        /// Tests bit 0x80 of DeviceModeB3. For example, 0x80 or 0xC1 returns true, and 0x7F returns
        /// false.
        /// </summary>
        public bool TestIfUTF8CharSet(DiscoveryResponse hDiscoveryResponse)
        {
            bool bTheState = false;
            if ((hDiscoveryResponse.DeviceModeB3 & 0x80) > 0) // UTF8 = 1, ASCII = 0
                bTheState = true;
            return bTheState;
        }

        public IPAddress GetTheIPAddress(uint uIPAddress)
        {
            IPAddress hIPAddress = null;
            try
            {
                hIPAddress = new IPAddress(uIPAddress);
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (ArgumentNullException hArgumentNullException)
            {
                PropLastException = hArgumentNullException.Message;
            }
            catch (ArgumentException hArgumentException)
            {
                PropLastException = hArgumentException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            return hIPAddress;
        }

        /// <summary>
        /// A datagram is accepted only when the buffer exists and the count is positive and equal
        /// to the 256-byte reply size. A positive count of another size is logged as a mismatch,
        /// and any rejection returns false. The camera address is updated for every reply of the
        /// right size, but true is returned, and the camera object filled, only when the UTF-8 bit
        /// is set.
        /// </summary>
        public bool InterpretTheUdpPacket(byte[] byPacketData, int nBytesReceived)
        {
            bool bInterpreted = false;
            if (m_ReceiverBuffer != null && nBytesReceived > 0)
            {
                if (m_SizeOfDiscoveryResponse == nBytesReceived)
                {
                    // Overwrites m_hDiscoveryResponse, so after this call the field holds this
                    // reply's values.
                    m_hDiscoveryResponse = ByteArrayToStruct(byPacketData, nBytesReceived, typeof(DiscoveryResponse));

                    m_hResponseCamIPAddress = GetTheIPAddress(m_hDiscoveryResponse.CurrentCamIP);
                    IPAddress hChangedSubnetMask = GetTheIPAddress(m_hDiscoveryResponse.CurrentSubnetMask);
                    IPAddress hChangedDefaultGateway = GetTheIPAddress(m_hDiscoveryResponse.DefaultGateway);

                    // With the character-set bit clear, nothing below runs and the reply is not
                    // reported to the owner.
                    if (TestIfUTF8CharSet(m_hDiscoveryResponse) == true)
                    {
                        bInterpreted = true;
                        string strManufacturerName = HLib.ByteArrayToStrUTF8(m_hDiscoveryResponse.ManufacturerName);
                        string strModelName = HLib.ByteArrayToStrUTF8(m_hDiscoveryResponse.ModelName);
                        string strDeviceVersion = HLib.ByteArrayToStrUTF8(m_hDiscoveryResponse.DeviceVersion);
                        string strManuSpecificInfo = HLib.ByteArrayToStrUTF8(m_hDiscoveryResponse.ManuSpecificInfo);
                        string strSerialNumber = HLib.ByteArrayToStrUTF8(m_hDiscoveryResponse.SerialNumber);
                        string strUserDefinedName = HLib.ByteArrayToStrUTF8(m_hDiscoveryResponse.UserDefinedName);
                        string strCamMacAddress = HLib.ByteArrayToHexNotation(m_hDiscoveryResponse.MacAddress);

                        int nTimerModulIsUsedFlag = 0;
                        // Any nonzero value in the lowest DALDEMEXSpecific byte counts as set; for
                        // example, 0x02 gives flag 1.
                        if (m_hDiscoveryResponse.DALDEMEXSpecificB0 > 0)
                            nTimerModulIsUsedFlag = 1;

                        CondInfoMessage("-----------------------");
                        // The adapter line is logged only when both the address and the interface
                        // were supplied. A null physical address leaves the MAC text empty.
                        if (m_hAdapterInfo.hAdapterIPAddress != null && m_hAdapterInfo.hAdapterNicInterface != null)
                        {
                            bool bIsWireless = false;
                            string strMacAddress = "";
                            PhysicalAddress hAdapterPhysicalAddress = m_hAdapterInfo.hAdapterNicInterface.GetPhysicalAddress();
                            if (hAdapterPhysicalAddress != null)
                            {
                                strMacAddress = HLib.ByteArrayToHexNotation(hAdapterPhysicalAddress.GetAddressBytes());
                            }
                            if (m_hAdapterInfo.hAdapterNicInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                                bIsWireless = true;

                            if (bIsWireless == true)
                                CondInfoMessage("Network-Adapter IP: {0} MAC: {1} wireless={2}", m_hAdapterInfo.hAdapterIPAddress.ToString(), strMacAddress, bIsWireless);
                            else
                                CondInfoMessage("Network-Adapter IP: {0} MAC: {1}", m_hAdapterInfo.hAdapterIPAddress.ToString(), strMacAddress);
                        }
                        if (m_hResponseCamIPAddress != null)
                        {
                            CondInfoMessage("Camera assigned IP: {0} MAC: {1} TimerModulIsUsed={2}", m_hResponseCamIPAddress.ToString(), strCamMacAddress, nTimerModulIsUsedFlag);
                        }

                        // The fields are overwritten in place on the shared object, so an owner
                        // that keeps the reference sees the next reply's values. nCameraID is
                        // reset to 0 for every reply.
                        if (m_hDiscoveryCamera != null)
                        {
                            m_hDiscoveryCamera.nCameraID = 0;
                            m_hDiscoveryCamera.strCamUserName = strUserDefinedName;
                            m_hDiscoveryCamera.hCamResponseIPAddress = m_hResponseCamIPAddress;
                            m_hDiscoveryCamera.strQ7SwVersion = strDeviceVersion;
                            m_hDiscoveryCamera.strCamMacAddress = strCamMacAddress;
                            m_hDiscoveryCamera.strSerialNumber = strSerialNumber;
                            m_hDiscoveryCamera.nTimerModulIsUsedFlag = nTimerModulIsUsedFlag;
                            m_hDiscoveryCamera.strPCNicIPAddress = HLib.SaveIPAddressToString(m_hAdapterInfo.hAdapterIPAddress);
                        }

                        // These four texts are logged bare, without labels, and only while
                        // conditional messages are enabled.
                        CondInfoMessage(strModelName);
                        CondInfoMessage(strDeviceVersion);
                        CondInfoMessage(strSerialNumber);
                        CondInfoMessage(strUserDefinedName);
                    }
                }
                else
                {
                    InfoMessage("InterpretTheUdpPacket mismatch found nBytesReceived={0} != m_SizeOfDiscoveryResponse={1}", nBytesReceived, m_SizeOfDiscoveryResponse);
                }

            }
            return bInterpreted;
        }

        /// <summary>
        /// Sends to m_IPRemoteEndpoint and returns the number of bytes sent. Returns 0 when there
        /// is no socket or the send throws; a null destination makes SendTo throw, and that
        /// exception is caught.
        /// </summary>
        public int SendTheUdpPacket(byte[] byPacketData)
        {
            int nBytesSend = 0;

            if (m_hUtpClientSocket != null)
            {
                try
                {
                    nBytesSend = m_hUtpClientSocket.SendTo(byPacketData, SocketFlags.None, m_IPRemoteEndpoint);
                }
                catch (ArgumentNullException hArgumentNullException)
                {
                    PropLastException = hArgumentNullException.Message;
                }
                catch (SocketException hSocketException)
                {
                    PropLastException = hSocketException.Message;
                }
                catch (ObjectDisposedException hObjectDisposedException)
                {
                    PropLastException = hObjectDisposedException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }
            }
            else
            {
                InfoMessage("SendTheUdpPacket m_hUtpSocket = null");
            }

            return nBytesSend;
        }

        /// <summary>
        /// Builds the command, sends it to the limited broadcast address on port 3956, and then
        /// feeds EV_DiscoveryIsSend to the state machine. The event is fed even if the send
        /// returned 0, so a failed send still ends in a timeout report. In Waiting4Respond the
        /// event is ignored; in TimeOut it triggers the timeout report and a return to Init.
        /// </summary>
        public void SendTheBroadcastPackage(short shReqestId)
        {
            byte[] byBroadcastPackage = CreateThePackage(shReqestId);

            CreateTheUdpRemoteEndpoint("255.255.255.255", 3956);
            SendTheUdpPacket(byBroadcastPackage);
            DiscoveryStateMachineTS(Events4Discovery.EV_DiscoveryIsSend);
        }

        /// <summary>
        /// Fills the 8-byte command and turns it into a byte array through unmanaged memory:
        /// AllocHGlobal, StructureToPtr, Copy and FreeHGlobal. Worked example on a little-endian
        /// host: shReqestId 0x0102 gives GetBytes {0x02, 0x01}, so ReqIdLSB is 0x02, ReqIdMSB is
        /// 0x01, and the packet is 42 11 00 02 00 00 01 02. The two length bytes stay 0.
        /// </summary>
        public byte[] CreateThePackage(short shReqestId)
        {
            byte[] byPackageArray = null;
            int nSizeOfPackageCommand = 0;
            IntPtr ptrPakageCommand = IntPtr.Zero;

            DiscoveryCommand hDiscoveryPackageCommand;
            hDiscoveryPackageCommand.CommandLSB = 0x02;
            hDiscoveryPackageCommand.CommandMSB = 0x00;
            hDiscoveryPackageCommand.Flag = 0x11;
            hDiscoveryPackageCommand.Identifier = 0x42;
            byte[] byArrayForReqId = System.BitConverter.GetBytes(shReqestId);
            hDiscoveryPackageCommand.ReqIdLSB = 0x00;
            hDiscoveryPackageCommand.ReqIdMSB = 0x00;
            if (byArrayForReqId != null && byArrayForReqId.Length == 2)
            {
                try
                {
                    hDiscoveryPackageCommand.ReqIdLSB = byArrayForReqId[0];
                    hDiscoveryPackageCommand.ReqIdMSB = byArrayForReqId[1];
                }
                catch (IndexOutOfRangeException hIndexOutOfRangeException)
                {
                    PropLastException = hIndexOutOfRangeException.Message;
                }
                catch (Exception hException)
                {
                    PropLastException = hException.Message;
                }
            }
            hDiscoveryPackageCommand.LengthLSB = 0x00;
            hDiscoveryPackageCommand.LengthMSB = 0x00;

            try
            {
                nSizeOfPackageCommand = Marshal.SizeOf(hDiscoveryPackageCommand);
            }
            catch (ArgumentNullException hArgumentNullException)
            {
                PropLastException = hArgumentNullException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                byPackageArray = new byte[nSizeOfPackageCommand];
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                ptrPakageCommand = Marshal.AllocHGlobal(nSizeOfPackageCommand);
            }
            catch (OutOfMemoryException hOutOfMemoryException)
            {
                PropLastException = hOutOfMemoryException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                Marshal.StructureToPtr(hDiscoveryPackageCommand, ptrPakageCommand, true);
            }
            catch (ArgumentNullException hArgumentNullException)
            {
                PropLastException = hArgumentNullException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            try
            {
                Marshal.Copy(ptrPakageCommand, byPackageArray, 0, nSizeOfPackageCommand);
            }
            catch (ArgumentNullException hArgumentNullException)
            {
                PropLastException = hArgumentNullException.Message;
            }
            catch (Exception hException)
            {
                PropLastException = hException.Message;
            }

            // Frees the unmanaged copy; the returned array is a separate managed copy made by
            // Marshal.Copy.
            Marshal.FreeHGlobal(ptrPakageCommand);

            return byPackageArray;
        }

        /// <summary>
        /// Called by an external timer. Ticks are dropped while in Init, so counting starts only
        /// after a broadcast. The owner learns of a timeout on the 12th tick after the send or
        /// after the last accepted reply.
        /// </summary>
        public void DoTheTimerTick()
        {
            if (m_eDiscoveryStateNow != DISCOVERY_STATE.Init)
            {
                DiscoveryStateMachineTS(Events4Discovery.EV_Tick);
            }
        }

        /// <summary>
        /// Runs every event through m_hMonitorObject, because sends, timer ticks and receive
        /// callbacks can come from different threads. If HLib.SaveMonitorEnter returns false, the
        /// event is dropped with no state change. The owner callbacks run while the lock is held.
        /// </summary>
        void DiscoveryStateMachineTS(Events4Discovery hEventNow)
        {
            if (HLib.SaveMonitorEnter(m_hMonitorObject) == true)
            {
                DISCOVERY_STATE eDiscoveryStateNext = m_eDiscoveryStateNow;
                switch (m_eDiscoveryStateNow)
                {
                    // In Init only EV_DiscoveryIsSend has an effect; a reply arriving in this
                    // state is not reported to the owner.
                    case DISCOVERY_STATE.Init:
                        if (hEventNow == Events4Discovery.EV_DiscoveryIsSend)
                        {
                            eDiscoveryStateNext = DISCOVERY_STATE.Waiting4Respond;
                            m_nTimeOutCounter = 0;
                        }
                        break;
                    // A second EV_DiscoveryIsSend in this state is ignored and does not reset the
                    // counter.
                    case DISCOVERY_STATE.Waiting4Respond:
                        // Example: the counter is 0 after the send; ticks 1 to 10 raise it to 10,
                        // and tick 11 raises it to 11, which is greater than 10 and selects
                        // TimeOut.
                        if (hEventNow == Events4Discovery.EV_Tick)
                        {
                            m_nTimeOutCounter++;
                            if (m_nTimeOutCounter > m_nMaximumTicks)
                            {
                                eDiscoveryStateNext = DISCOVERY_STATE.TimeOut;
                            }
                        }
                        // Each accepted reply is reported and restarts the count, so the timeout
                        // runs from the last reply rather than from the send.
                        if (hEventNow == Events4Discovery.EV_GotResponse)
                        {
                            if (m_hIUDPBroadastClient2Owner != null)
                                m_hIUDPBroadastClient2Owner.IUBc2OGotDiscoveryResponse(m_hAdapterInfo, m_hResponseCamIPAddress, m_hDiscoveryCamera);

                            eDiscoveryStateNext = DISCOVERY_STATE.Waiting4Respond;
                            m_nTimeOutCounter = 0;
                        }
                        break;
                    // Any event in this state, usually the next tick, reports the timeout once and
                    // returns to Init. A reply arriving here also triggers the timeout report and
                    // is not itself reported.
                    case DISCOVERY_STATE.TimeOut:
                        if (m_hIUDPBroadastClient2Owner != null)
                        {
                            m_hIUDPBroadastClient2Owner.IUBc2ODiscoverTimeOutOccurred(m_hAdapterInfo);
                        }
                        eDiscoveryStateNext = DISCOVERY_STATE.Init;
                        break;

                }
                if (m_eDiscoveryStateNow != eDiscoveryStateNext)
                    m_eDiscoveryStateNow = eDiscoveryStateNext;

                HLib.SaveMonitorExit(m_hMonitorObject);
            }
        }
    }
}
