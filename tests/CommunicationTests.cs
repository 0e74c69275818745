using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using evdaro.Communication;
using IDCam.Packets;

namespace Tests
{
	/// <summary>
	/// The jobs of evdaro.Communication over 127.0.0.1: framed lines both ways between a TCP client and server,
	/// a UDP line, and reconnecting after the server comes back.
	/// </summary>
	[TestClass]
	public class CommunicationTests
	{
		/// <summary>
		/// Milliseconds. Take and WaitFor fail a test after this long instead of letting it hang.
		/// </summary>
		const int Timeout = 5000;

		internal static int FreePort()
		{
			// Port 0 lets the OS pick a free port. The listener stops before returning so the
			// server under test can bind that port. Another process could still take it in
			// between.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		internal static T Take<T>(BlockingCollection<T> queue)
		{
			// Fails with "nothing arrived" after the timeout rather than blocking forever.
			Assert.IsTrue(queue.TryTake(out T item, Timeout), "nothing arrived");
			return item;
		}

		internal static void WaitFor(Func<bool> condition, string what = null, int timeout = Timeout)
		{
			var end = DateTime.Now.AddMilliseconds(timeout);
			// Polls every 20 ms. The condition is checked once more after the deadline, so the
			// assert reports the final state.
			while (!condition() && DateTime.Now < end)
				Thread.Sleep(20);
			Assert.IsTrue(condition(), what);
		}

		/// <summary>Runs read on this thread under a culture with a decimal comma, as on a German machine.</summary>
		internal static T InCommaCulture<T>(Func<T> read)
		{
			// Restored in finally so a failing read does not leave later code on this thread under
			// de-DE.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				return read();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[TestMethod]
		public void TcpClientAndServer_ExchangeFramedLines_AndServerCountsClients()
		{
			int port = FreePort();
			var server = new Communication(CommunicationSettings.CreateTcpServer(port, true));
			var client = new Communication(CommunicationSettings.CreateTcpClient("127.0.0.1", port, true));
			var atServer = new BlockingCollection<string>();
			var atClient = new BlockingCollection<string>();
			server.LineReceived += (s, e) => atServer.Add(e.Line);
			client.LineReceived += (s, e) => atClient.Add(e.Line);
			try
			{
				server.Connect();
				client.Connect();
				// Connect returns with the client already connected. The server learns of the
				// client asynchronously, hence the WaitFor.
				Assert.AreEqual(enumConnectionState.Connected, client.ConnectionState);
				WaitFor(() => server.ConnectedClientsCount == 1);

				client.SendEncapsulated("to server");
				client.SendEncapsulated("second");
				// Two lines sent back to back must arrive as two separate lines, in order.
				Assert.AreEqual("to server", Take(atServer));
				Assert.AreEqual("second", Take(atServer));
				server.SendEncapsulated("to client");
				Assert.AreEqual("to client", Take(atClient));

				client.Disconnect();
				WaitFor(() => server.ConnectedClientsCount == 0);
			}
			finally
			{
				// Runs even when an assert fails, so the port is released for later tests.
				client.Disconnect();
				server.Disconnect();
			}
		}

		[TestMethod]
		public void UdpSender_DeliversALineToTheReceiver()
		{
			int port = FreePort();
			var receiver = new Communication(CommunicationSettings.CreateUdpReceiver(port, false, true));
			var sender = new Communication(CommunicationSettings.CreateUdpSender("127.0.0.1", port, false, true));
			var lines = new BlockingCollection<string>();
			receiver.LineReceived += (s, e) => lines.Add(e.Line);
			try
			{
				// The receiver binds before anything is sent. A UDP datagram sent to an unbound
				// port is simply lost.
				receiver.Connect();
				sender.Connect();
				sender.SendEncapsulated("impulse 1");
				Assert.AreEqual("impulse 1", Take(lines));
			}
			finally
			{
				sender.Disconnect();
				receiver.Disconnect();
			}
		}

		[TestMethod]
		public void Client_ReconnectsAfterTheServerRestarts()
		{
			int port = FreePort();
			var client = new Communication(CommunicationSettings.CreateTcpClient("127.0.0.1", port, true));
			var states = new BlockingCollection<enumConnectionState>();
			client.PortConnectionStateChanged += (s, e) => states.Add(e.ConnectionState);
			var server = new Communication(CommunicationSettings.CreateTcpServer(port, true));
			try
			{
				// No server yet: the client keeps trying.
				client.Connect();
				// With nothing listening yet, the first reported state is Connecting.
				Assert.AreEqual(enumConnectionState.Connecting, Take(states));
				server.Connect();
				WaitFor(() => client.ConnectionState == enumConnectionState.Connected);

				server.Disconnect();
				WaitFor(() => client.ConnectionState != enumConnectionState.Connected);
				// server now refers to the running instance, so finally disconnects that one.
				server = new Communication(CommunicationSettings.CreateTcpServer(port, true));
				server.Connect();
				WaitFor(() => client.ConnectionState == enumConnectionState.Connected && server.ConnectedClientsCount == 1);

				// ToArray copies the states seen so far without removing them.
				var seen = states.ToArray();
				CollectionAssert.Contains(seen, enumConnectionState.Connected);
				CollectionAssert.Contains(seen, enumConnectionState.Disconnected);
			}
			finally
			{
				client.Disconnect();
				server.Disconnect();
			}
		}
	}
}
