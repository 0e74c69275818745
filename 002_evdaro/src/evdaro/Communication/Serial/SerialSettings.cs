using System;
using System.ComponentModel;
using System.IO.Ports;

namespace evdaro.Communication.Serial
{
	/// <summary>
	/// The serial port name and line parameters of a CommunicationSettings.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SerialSettings
	{
		/// <summary>
		/// Port name such as "COM3" (Windows) or "/dev/ttyUSB0".
		/// </summary>
		public string Port { get; set; } = "COM1";

		public int Baudrate { get; set; } = 9600;

		public int Databits { get; set; } = 8;

		public Parity Parity { get; set; } = Parity.None;

		public StopBits Stopbits { get; set; } = StopBits.One;

		public Handshake Handshake { get; set; } = Handshake.None;

		public override string ToString()
		{
			return Port + ", " + Baudrate;
		}
	}
}
