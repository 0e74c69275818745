using System;
using System.ComponentModel;

namespace evdaro.Communication.Udp
{
	/// <summary>
	/// The port a UDP receiver layer listens on (all network interfaces).
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class UdpReceiveSettings
	{
		public int ListeningPort { get; set; }

		/// <summary>
		/// Lets other sockets on this computer bind the same port, so several programs can receive its broadcasts.
		/// </summary>
		public bool ReuseAddress { get; set; }

		public override string ToString()
		{
			return ":" + ListeningPort;
		}
	}
}
