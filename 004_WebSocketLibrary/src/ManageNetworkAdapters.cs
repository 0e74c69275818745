using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace WebSocketLibrary
{
    /// <summary>
    /// Runs the camera discovery on every usable network adapter: one UDPBroadcastClient for each
    /// adapter that is up, is not loopback and has an IPv4 address in the private or link-local
    /// ranges of Def. A timer ticks every client, so each one reports its own timeout. Replies and
    /// timeouts go to the registered owner. No method throws.
    /// </summary>
    public class ManageNetworkAdapters
    {
        /// <summary>
        /// With UDPBroadcastClient's 10-tick limit an adapter waits about 6 s after the last reply,
        /// inside the 10 s that a UdpDiscovery run lasts.
        /// </summary>
        private const int c_TimerTickInMs = 500;
        private const short c_DiscoveryRequestId = 1;

        private List<IPAddressRange> m_hListOfAddressRanges = new List<IPAddressRange>();
        private List<AdapterInfo> m_hListOfAdapterInfos = new List<AdapterInfo>();
        private List<UDPBroadcastClient> m_hListOfUDPBroadcastClients = new List<UDPBroadcastClient>();
        private IUDPBroadastClient2Owner m_hIUDPBroadastClient2Owner = null;
        private System.Threading.Timer m_spTimer = null;
        private object m_hMonitorObject = new object();
        private string m_strLastException = null;

        public ManageNetworkAdapters()
        {
            AddTheAddressRange(Def.c_PrivateNetworkLower, Def.c_PrivateNetworkUpper);
            AddTheAddressRange(Def.c_LinkLocalAddressLower, Def.c_LinkLocalAddressUpper);
            AddTheAddressRange(Def.c_ClassAPrivateAddressLower, Def.c_ClassAPrivateAddressUpper);
        }

        /// <summary>
        /// Only the latest message is kept; a non-null value is also written to debug output.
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
                    HLib.DebugWriteLine(HLib.SaveFormat("ManageNetworkAdapters Exception: {0}", m_strLastException));
            }
        }

        /// <summary>
        /// Takes effect for the clients created by the next DiscoverOverAllUpNICAdapters.
        /// </summary>
        public void RegisterTheOutSideUDPBroadastClient2Owner(IUDPBroadastClient2Owner hIUDPBroadastClient2Owner)
        {
            m_hIUDPBroadastClient2Owner = hIUDPBroadastClient2Owner;
        }

        private void AddTheAddressRange(string strLower, string strUpper)
        {
            try
            {
                m_hListOfAddressRanges.Add(new IPAddressRange(HLib.SaveParseTheIPAddress(strLower), HLib.SaveParseTheIPAddress(strUpper)));
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        private bool IsInAPrivateRange(IPAddress hAddress)
        {
            foreach (IPAddressRange hRange in m_hListOfAddressRanges)
            {
                if (hRange.IsThisAddressInRange(hAddress))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Lists again the adapters to discover on, one entry per matching IPv4 address, numbered
        /// from 0. Returns how many were found.
        /// </summary>
        public int ParseTheRealPrivateNetworkAdapter()
        {
            m_hListOfAdapterInfos.Clear();
            try
            {
                foreach (NetworkInterface hNic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (hNic.OperationalStatus != OperationalStatus.Up || hNic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        continue;
                    foreach (UnicastIPAddressInformation hUnicast in hNic.GetIPProperties().UnicastAddresses)
                    {
                        IPAddress hAddress = hUnicast.Address;
                        if (hAddress.AddressFamily == AddressFamily.InterNetwork && IsInAPrivateRange(hAddress))
                        {
                            AdapterInfo hAdapterInfo;
                            hAdapterInfo.nAdapterID = m_hListOfAdapterInfos.Count;
                            hAdapterInfo.hAdapterIPAddress = hAddress;
                            hAdapterInfo.hAdapterNicInterface = hNic;
                            m_hListOfAdapterInfos.Add(hAdapterInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
            return m_hListOfAdapterInfos.Count;
        }

        /// <summary>
        /// For each listed adapter: creates a client and its socket, binds it to the adapter's
        /// address on Def.c_DefNICBroadcastPort, starts the receive and sends the discovery
        /// broadcast; then starts the tick timer. Clients of an earlier call are closed first.
        /// </summary>
        public void DiscoverOverAllUpNICAdapters()
        {
            CloseTheDiscoveryUDPBroadcastClients();
            if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
                foreach (AdapterInfo hAdapterInfo in m_hListOfAdapterInfos)
                {
                    try
                    {
                        UDPBroadcastClient hClient = new UDPBroadcastClient(hAdapterInfo);
                        hClient.RegisterTheIUDPBroadastClient2Owner(m_hIUDPBroadastClient2Owner);
                        hClient.CreateTheUdpSocket();
                        hClient.BindTheNICAdapterToEndpoint(hAdapterInfo.hAdapterIPAddress, Def.c_DefNICBroadcastPort);
                        hClient.BeginReceiveUdpPacketFrom();
                        hClient.SendTheBroadcastPackage(c_DiscoveryRequestId);
                        m_hListOfUDPBroadcastClients.Add(hClient);
                    }
                    catch (Exception ex)
                    {
                        PropLastException = ex.Message;
                    }
                }
                HLib.SaveMonitorExit(m_hMonitorObject);
            }
            try
            {
                m_spTimer = new System.Threading.Timer(TimerCallbackMethode, null, c_TimerTickInMs, c_TimerTickInMs);
            }
            catch (Exception ex)
            {
                PropLastException = ex.Message;
            }
        }

        private void TimerCallbackMethode(object stateInfo)
        {
            if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
                foreach (UDPBroadcastClient hClient in m_hListOfUDPBroadcastClients)
                    hClient.DoTheTimerTick();
                HLib.SaveMonitorExit(m_hMonitorObject);
            }
        }

        /// <summary>
        /// Stops the ticks, then shuts down, closes and disposes every client. Safe to call more
        /// than once.
        /// </summary>
        public void CloseTheDiscoveryUDPBroadcastClients()
        {
            if (m_spTimer != null)
            {
                m_spTimer.Dispose();
                m_spTimer = null;
            }
            if (HLib.SaveMonitorEnter(m_hMonitorObject))
            {
                foreach (UDPBroadcastClient hClient in m_hListOfUDPBroadcastClients)
                {
                    hClient.ShutDownTheSocket();
                    hClient.CloseTheSocket();
                    hClient.Dispose();
                }
                m_hListOfUDPBroadcastClients.Clear();
                HLib.SaveMonitorExit(m_hMonitorObject);
            }
        }
    }
}
