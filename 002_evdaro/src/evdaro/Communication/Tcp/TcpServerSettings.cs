using System;
using System.ComponentModel;

namespace evdaro.Communication.Tcp
{
	/// <summary>
	/// The port a TCP server layer listens on (all network interfaces).
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class TcpServerSettings
	{
		public int ListeningPort { get; set; }

		public override string ToString()
		{
			return ":" + ListeningPort;
		}
	}
}
