using System;

namespace evdaro.Communication.Serial
{
	/// <summary>
	/// A handshake pin of a serial port changed its level.
	/// </summary>
	public class SerialPinChangedEventArgs : EventArgs
	{
		public SerialPins Pin { get; set; }

		/// <summary>
		/// The level after the change: true when the pin is now set.
		/// </summary>
		public bool IsSet { get; set; }
	}
}
