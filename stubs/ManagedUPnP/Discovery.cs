// Stand-in for ManagedUPnP (wraps the Windows UPnP host service): a search that finds no device, and no firewall rules to check.
using System;
using System.Net;

namespace ManagedUPnP
{
    [Flags]
    public enum AddressFamilyFlags
    {
        IPv4 = 1,
        IPv6 = 2
    }

    public class Device
    {
        public string ManufacturerName { get; set; }
        public IPAddress[] RootHostAddresses { get; set; }
        public string FriendlyName { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public Device Device { get; set; }
    }

    public class SearchCompleteEventArgs : EventArgs
    {
    }

    public delegate void DeviceAddedEventHandler(object sender, DeviceAddedEventArgs e);
    public delegate void SearchCompleteEventHandler(object sender, SearchCompleteEventArgs e);

    public class Discovery
    {
        public Discovery(string searchUri, AddressFamilyFlags addressFamily, bool autoStart)
        {
            if (autoStart) Start();
        }

        public event DeviceAddedEventHandler DeviceAdded;
        public event SearchCompleteEventHandler SearchComplete;

        /// <summary>No UPnP service here: the search ends at once with nothing found.</summary>
        public void Start()
        {
            SearchComplete?.Invoke(this, new SearchCompleteEventArgs());
        }
    }

    public static class WindowsFirewall
    {
        public enum Status
        {
            False,
            True,
            Checking
        }

        public static Status UPnPPortsOpen { get; set; }

        public static void CheckUPnPFirewallRules(object owner) { }
    }
}
