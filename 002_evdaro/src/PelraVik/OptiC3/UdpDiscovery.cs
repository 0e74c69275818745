/*
 * Finds cameras by UDP broadcast across the network adapters. StartDiscovery builds a
 * ManageNetworkAdapters, registers UdpDiscoveryClient as the receiver of responses and starts a
 * ten-second timer thread that then stops discovery. Each response is added to Addresses if new
 * and passed to OnCameraDiscovered, which counts it and raises CameraDiscovered with the camera's
 * details.
 */
using System;
using System.Collections.Generic;
using WebSocketLibrary;
using System.Net;
using System.Threading;
using evdaro.Localization;

namespace PelraVik.OptiC3
{
    public class UdpDiscovery
    {
        #region Logging

        public evdaro.Logging.Logging Logging;

        /// <summary>
        /// Writes through DefaultLogging at Information level, not through the public Logging
        /// field.
        /// </summary>
        void Log(string s)
        {
            evdaro.Logging.Logging.DefaultLogging.Log(evdaro.Logging.LogTypes.Information, s, null, true);
        }


        #endregion

        #region Event

        public event EventHandler<CameraDiscoveredEventArgs> CameraDiscovered;

        /// <summary>
        /// The count rises once per response, not per distinct address, so a camera that answers
        /// twice is counted and announced twice. All string fields except Version are trimmed.
        /// </summary>
        public void OnCameraDiscovered(IPAddress ipAddress, DiscoveryACamera cameraInfo)
        {
            count++;
            Log(Localization.Strings.hjh.Localize(ipAddress.ToString(), cameraInfo.strQ7SwVersion));
            evdaro.Assorted.Events.OnEvent(this.CameraDiscovered, this, new CameraDiscoveredEventArgs()
            {
                Address = ipAddress.ToString().Trim(),
                MacAddress = cameraInfo.strCamMacAddress.Trim(),
                UserName = cameraInfo.strCamUserName.Trim(),
                Version = cameraInfo.strQ7SwVersion,
                SerialNumber = cameraInfo.strSerialNumber.Trim()
            });
        }

        #endregion
        
        #region Start Discover

        int count = 0;
        ManageNetworkAdapters man;
        UdpDiscoveryClient udpClient;
        public UdpDiscovery()
        {
            udpClient = new UdpDiscoveryClient(this);
        }
        /// <summary>
        /// A previous run's broadcast clients are closed and given one second before new ones
        /// start; count is reset but Addresses is kept, so addresses build up across runs.
        /// </summary>
        public void StartDiscovery()
        {
            Log(Localization.Strings.hjn);
            count = 0;
            if (this.man != null)
            {
                man.CloseTheDiscoveryUDPBroadcastClients();
                System.Threading.Thread.Sleep(1000);
            }
            this.man = new ManageNetworkAdapters();
            this.man.RegisterTheOutSideUDPBroadastClient2Owner(udpClient);
            this.man.ParseTheRealPrivateNetworkAdapter();
            this.man.DiscoverOverAllUpNICAdapters();
            this.thread = new Thread(new ThreadStart(Wait));
            this.thread.Start();
        }
        Thread thread = null;

        /// <summary>
        /// True from StartDiscovery until StopDiscovery clears the thread field.
        /// </summary>
        public bool IsRunnung
        {
            get
            {
                return thread != null;
            }
        }

        void StopDiscovery()
        {
            Log(Localization.Strings.hjo.Localize(count));
            thread = null;
            if(this.man!=null)
            this.man.CloseTheDiscoveryUDPBroadcastClients();
            this.man = null;
        }

        /// <summary>
        /// The stop runs only if this thread is still the current run; a StartDiscovery call within
        /// the ten seconds replaces the field, so the older timer ends without stopping the newer
        /// run.
        /// </summary>
        void Wait()
        {
            System.Threading.Thread.Sleep(10000);
            if (this.thread == Thread.CurrentThread)
                StopDiscovery();
        }

        #endregion

        #region Devices = IP Addresses

        public List<string> Addresses
        {
            get
            {
                return devices;
            }

            set
            {
                devices = value;
            }
        }
        List<string> devices = new List<string>();

        #endregion
    }

    public class UdpDiscoveryClient : IUDPBroadastClient2Owner
    {
        UdpDiscovery parent = null;

        public UdpDiscoveryClient(UdpDiscovery parent)
        {
            this.parent = parent;
        }
        public void IUBc2ODiscoverTimeOutOccurred(AdapterInfo hAdapterInfo)
        {
            
        }
        /// <summary>
        /// The address is added only once, but OnCameraDiscovered is called for every response.
        /// </summary>
        public void IUBc2OGotDiscoveryResponse(AdapterInfo hAdapterInfo, IPAddress hResponseCamIPAddress, DiscoveryACamera hCameraInfo)
        {
            string add = hResponseCamIPAddress.ToString();
            if (!this.parent.Addresses.Contains(add))
                this.parent.Addresses.Add(add);
            this.parent.OnCameraDiscovered(hResponseCamIPAddress, hCameraInfo);
        }
    }

    public class CameraDiscoveredEventArgs : EventArgs
    {
        string address;
        string macAddress;
        string version;
        string userName;
        string serialNumber;

        public string Address
        {
            get
            {
                return address;
            }

            set
            {
                address = value;
            }
        }

        public string MacAddress
        {
            get
            {
                return macAddress;
            }

            set
            {
                macAddress = value;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }

            set
            {
                version = value;
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }

            set
            {
                serialNumber = value;
            }
        }

        /// <summary>
        /// Formats as the address followed by the user name in parentheses.
        /// </summary>
        public override string ToString()
        {
            return this.Address + " (" + UserName + ")";
        }
    }
}
