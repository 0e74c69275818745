using System;
using System.ComponentModel;

namespace evdaro.Communication.Udp
{
	/// <summary>
	/// The host and port a UDP sender layer sends its datagrams to.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class UdpSendSettings
	{
		public string RemoteHost { get; set; } = "127.0.0.1";

		public int RemotePort { get; set; }

		/// <summary>
		/// Needed to send to a broadcast address such as 255.255.255.255.
		/// </summary>
		public bool Broadcast { get; set; }

		public override string ToString()
		{
			return RemoteHost + ":" + RemotePort;
		}
	}
}
