using System;
using System.Net;

namespace evdaro.Communication
{
	/// <summary>
	/// One framed line, without its delimiters, as text and as the bytes it was decoded from.
	/// </summary>
	public class LineReceivedEventArgs : EventArgs
	{
		public string Line { get; set; }

		public byte[] Bytes { get; set; }
	}

	/// <summary>
	/// The bytes of one read from the port, before framing.
	/// </summary>
	public class BytesReceivedEventArgs : EventArgs
	{
		public BytesReceivedEventArgs(byte[] bytes)
		{
			Bytes = bytes;
		}

		public byte[] Bytes { get; private set; }

		/// <summary>
		/// The framing state of the connection the bytes came from; null for the port's single connection.
		/// </summary>
		internal StreamDecoder Decoder { get; set; }
	}

	public class PortConnectionStateChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The state the port has just entered.
		/// </summary>
		public enumConnectionState ConnectionState { get; set; }
	}

	/// <summary>
	/// A client connected to or disconnected from a TCP server layer; ConnectedClientsCount is already updated.
	/// </summary>
	public class ClientConnectionStateChangedEventArgs : EventArgs
	{
		public EndPoint RemoteEndPoint { get; set; }

		public bool IsConnected { get; set; }
	}

	/// <summary>
	/// A line was written to the port; Line is the text as given, without delimiters.
	/// </summary>
	public class LineSentEventArgs : EventArgs
	{
		public string Line { get; set; }
	}

	public class DebugOccuredEventArgs : EventArgs
	{
		public string Message { get; set; }

		public Exception Exception { get; set; }

		public override string ToString()
		{
			return Exception == null ? Message : Message + ": " + Exception.Message;
		}
	}
}
