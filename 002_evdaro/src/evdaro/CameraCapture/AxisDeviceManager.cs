/*
 * Finds Axis devices on the network through UPnP and keeps them in a list held by a process-wide
 * singleton. BeginSearch starts one search at a time on a background task. Each device whose
 * manufacturer name contains "axis" replaces any earlier entry with the same IP or serial and
 * raises DeviceDiscovered. Completion raises SearchFinished with the whole list and allows a new
 * search. Log messages are dropped while the Logging field is null. GetMACAddressFromARP
 * separately resolves a host to a hardware address through the Windows IP helper library.
 */
using System;
using System.Collections.Generic;
using evdaro.Assorted;
using evdaro.Localization;
using ManagedUPnP;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using evdaro.Logging;
using System.Net;

namespace evdaro.CameraCapture
{
	public class AxisDeviceManager
	{
		public static AxisDeviceManager Instance
		{
			get
			{
				// The instance is created on first access. The private constructor makes this the
				// only way to obtain one.
				if (instance == null) instance = new AxisDeviceManager();
				return instance;
			}
		}
		public event EventHandler<SearchFinishedEventArgs> SearchFinished;
		public event EventHandler<DeviceDiscoveredEventArgs> DeviceDiscovered;
		public List<evdaro.CameraCapture.DiscoveredDevice> DiscoveredDevices
		{
			get { return discoveredDevices; }
			set { discoveredDevices = value; }
		}

		public evdaro.Logging.Logging Logging;

		private static AxisDeviceManager instance;
		private List<DiscoveredDevice> discoveredDevices;
		/// <summary>
		/// Set by BeginSearch and cleared only when discovery reports completion, so overlapping
		/// requests return early.
		/// </summary>
		private bool searching;

		[DllImport("iphlpapi.dll", ExactSpelling = true)]
		static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);


		private AxisDeviceManager()
		{
			this.DiscoveredDevices = new List<DiscoveredDevice>();
		}

		public void BeginSearch()
		{
			if (searching) return;
			// Holding the left Shift key when a search is requested skips it silently and leaves
			// searching false.
			if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)) return;

			searching = true;
			Log(evdaro.CameraCapture.Localization.Strings.StartedSearchingForCameras.Localize());

			new Task(Search).Start();
		}

		private void Search()
		{
			// Searches over both IPv4 and IPv6. The handlers are attached before Start so that
			// early device or completion events reach this class.
			Discovery discovery = new Discovery(null, AddressFamilyFlags.IPv4 | AddressFamilyFlags.IPv6, false);
			discovery.SearchComplete += new SearchCompleteEventHandler(discovery_SearchComplete);
			discovery.DeviceAdded += new DeviceAddedEventHandler(discovery_DeviceAdded);

			discovery.Start();
		}

		private void discovery_DeviceAdded(object sender, DeviceAddedEventArgs e)
		{
			// The manufacturer match ignores case, and all other UPnP devices are ignored.
			if (e.Device.ManufacturerName.ToLower().Contains("axis"))
			{
				// Only the device's first root host address is recorded.
				string ipAddress = e.Device.RootHostAddresses[0].ToString();
				string friendlyName = e.Device.FriendlyName;
				string modelName = e.Device.ModelName;
				string serialNumber = e.Device.SerialNumber;

				Log(evdaro.CameraCapture.Localization.Strings.CameraFound.Localize(ipAddress, serialNumber));
				LogLine("IP: " + ipAddress + "; Model: " + modelName + "; Friendly Name: " + friendlyName + "; Serial Nr.: " + serialNumber);

				DiscoveredDevice discoveredDevice = new DiscoveredDevice
				{
					IpAddress = ipAddress,
					SerialNumber = serialNumber
				};

				// Removing by either IP or serial keeps one entry per camera. For example, a
				// camera that moved to a new IP replaces its old entry, and a new camera that took
				// an old IP evicts the stale one.
				this.DiscoveredDevices.RemoveAll(a => a.IpAddress == discoveredDevice.IpAddress || a.SerialNumber == discoveredDevice.SerialNumber);
				this.DiscoveredDevices.Add(discoveredDevice);

				Events.OnEvent(DeviceDiscovered, this, new DeviceDiscoveredEventArgs { Device = discoveredDevice });
			}
		}

		private void discovery_SearchComplete(object sender, SearchCompleteEventArgs e)
		{
			Log(evdaro.CameraCapture.Localization.Strings.StoppedSearchingForCameras.Localize(DiscoveredDevices.Count));
			// The event carries the live list rather than a copy, so later searches change what
			// listeners hold.
			Events.OnEvent(SearchFinished, this, new SearchFinishedEventArgs { DiscoveredDevices = this.DiscoveredDevices });

			searching = false;
		}

		private void Log(string text)
		{
			if (this.Logging != null) this.Logging.Log(LogTypes.Information, text, null, true);
		}

		private void LogLine(string text)
		{
			if (this.Logging != null) this.Logging.LogLine(text);
		}

		/// <summary>
		/// Resolves the name and uses only the first IPv4 address. On an ARP failure it returns the
		/// numeric error code as a string instead of a hardware address.
		/// </summary>
		public string GetMACAddressFromARP(string hostNameOrAddress)
		{
			IPAddress[] ips = Dns.GetHostAddresses(hostNameOrAddress);
			if (ips.Length == 0) return null;
			IPAddress ip = Array.Find(ips, a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
			if (ip == null) return null;
			byte[] macAddr = new byte[6];
			uint macAddrLen = (uint)macAddr.Length;
			// The IPv4 address is passed as an int taken from IPAddress.Address, and a source of 0
			// leaves the choice of interface to Windows. A nonzero return is a Win32 error code.
			int result = SendARP((int)ip.Address, 0, macAddr, ref macAddrLen);
			if (result != 0)
				return result.ToString();

			StringBuilder macAddressString = new StringBuilder();
			// Each of the six bytes is written as two lowercase hex digits followed by a colon,
			// then the whole string is upper-cased.
			for (int i = 0; i < macAddr.Length; i++)
				macAddressString.AppendFormat("{0:x2}:", macAddr[i]);
			return macAddressString.ToString().ToUpper();
		}
	}

	/// <summary>
	/// Carries the single device just added to or refreshed in the manager's list.
	/// </summary>
	public class DeviceDiscoveredEventArgs : EventArgs
	{
		private DiscoveredDevice device;

		public DiscoveredDevice Device
		{
			get { return this.device; }
			set { this.device = value; }
		}

		public DeviceDiscoveredEventArgs() { }
	}

	public class SearchFinishedEventArgs : EventArgs
	{
		private List<DiscoveredDevice> discoveredDevices;

		public List<DiscoveredDevice> DiscoveredDevices
		{
			get { return this.discoveredDevices; }
			set { this.discoveredDevices = value; }
		}

		public SearchFinishedEventArgs() { }
	}

	/// <summary>
	/// An IP and serial pair recorded by the search. AxisDeviceManager matches either field to drop
	/// duplicates.
	/// </summary>
	public class DiscoveredDevice
	{
		private string ipAddress;
		private string serialNumber;

		public string IpAddress
		{
			get { return this.ipAddress; }
			set { this.ipAddress = value; }
		}

		public string SerialNumber
		{
			get { return this.serialNumber; }
			set { this.serialNumber = value; }
		}

		public override string ToString()
		{
			return this.IpAddress + " (" + this.SerialNumber;
		}
	}
}
