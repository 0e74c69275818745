// Stand-in for the vendor's TimyUsb.dll (namespace Daldemex): finds no USB device, so it connects nothing and raises nothing.
using System;

namespace Daldemex
{
	public class TimyUsbDevice
	{
		public int Id { get; set; }
	}

	public class DataReceivedEventArgs : EventArgs
	{
		public string Data { get; set; }
		public TimyUsbDevice Device { get; set; }
	}

	public class DeviceChangedEventArgs : EventArgs
	{
		public TimyUsbDevice Device { get; set; }
	}

	public class HeartbeatReceivedEventArgs : EventArgs
	{
		public string Time { get; set; }
		public TimyUsbDevice Device { get; set; }
	}

	public class DeviceNeedsToBeDisconnectedEventArgs : EventArgs
	{
	}

	public class TimyUsb : IDisposable
	{
		public event EventHandler<DataReceivedEventArgs> LineReceived;
		public event EventHandler<DataReceivedEventArgs> RawReceived;
		public event EventHandler<DeviceChangedEventArgs> DeviceConnected;
		public event EventHandler<DeviceChangedEventArgs> DeviceDisconnected;
		public event EventHandler<HeartbeatReceivedEventArgs> HeartbeatReceived;
		public event EventHandler<DeviceNeedsToBeDisconnectedEventArgs> DeviceNeedsToBeDisconnected;

		public void Start() { }
		public void Stop() { }
		public void Dispose() { }

		/// <summary>No device: the text goes nowhere.</summary>
		public void Send(string text) { }

		public TimyUsbDevice[] GetConnectedDevices() => new TimyUsbDevice[0];

		public int ConnectedDevicesCount => 0;
	}
}
