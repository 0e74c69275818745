using System;
using System.Linq;

namespace evdaro.Communication.Serial
{
	/// <summary>
	/// The serial port names and baud rates a settings editor offers.
	/// </summary>
	public static class SerialPort
	{
		/// <summary>
		/// Names of the serial ports present now, sorted; empty when there are none or they cannot be listed.
		/// </summary>
		public static string[] AvailablePorts
		{
			get
			{
				try
				{
					return System.IO.Ports.SerialPort.GetPortNames().Distinct().OrderBy(p => p.Length).ThenBy(p => p, StringComparer.OrdinalIgnoreCase).ToArray();
				}
				catch (Exception)
				{
					return new string[0];
				}
			}
		}

		/// <summary>
		/// The standard baud rates, ascending.
		/// </summary>
		public static int[] ValidBaudrates
		{
			get { return new[] { 300, 600, 1200, 2400, 4800, 9600, 14400, 19200, 38400, 57600, 115200 }; }
		}
	}
}
