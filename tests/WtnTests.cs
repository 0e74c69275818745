using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Daldemex.WTN.Command;
using Daldemex.WTN.Network;
using Daldemex.WTN.Rs485;
using Daldemex.WTN.Serial;
using Daldemex.WTN.Slip;
using Daldemex.WTN.Utility;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
	[TestClass]
	public class WtnTests
	{
		[TestMethod]
		public void CommandRoundTripAndCorruptedCommandIsRefused()
		{
			var sent = new ChannelDelayTimeCommand(Rs485Command.OPTIC_DEVICE_ADDR, 3, EdgeType.FallingEdge, 5, 1234);
			sent.CalculateChecksum();
			byte[] bytes = (byte[])sent.GetBytes().Clone();

			var parsed = (ChannelDelayTimeCommand)Rs485Command.ParseCommand(bytes);
			Assert.IsTrue(parsed.HasValidChecksum());
			Assert.AreEqual(Rs485Command.OPTIC_DEVICE_ADDR, parsed.Addr);
			Assert.AreEqual((byte)3, parsed.Terminal);
			Assert.IsTrue(parsed.IsFallingEdge);
			Assert.AreEqual((byte)5, parsed.TimingChannel);
			Assert.AreEqual(1234, parsed.Delay);

			// The MSP430 CRC is CRC-CCITT from 0xFFFF, stored low byte first.
			ushort crc = CRC16CalculatorMsp430.CFDefault.CalcCRC16(bytes, 0, bytes.Length - 2);
			Assert.AreEqual((byte)(crc & 0xff), bytes[bytes.Length - 2]);
			byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
			Assert.AreEqual((ushort)0x29B1, CRC16CalculatorMsp430.CFDefault.CalcCRC16(check, 0, check.Length));
			Assert.AreEqual((ushort)0x4B37, new DaldemexCRC16Calculator().CalcCRC16(check, 0, check.Length));

			var response = new Rs485Command(new byte[] { 2, (byte)(sent.Cmd | Rs485Command.COMMAND_RESPONSE), 0, 0 });
			Assert.IsTrue(response.IsResponseFor(sent));

			bytes[3] ^= 0x01;
			Assert.ThrowsExactly<InvalidCommandPacketCRCException>(() => Rs485Command.ParseCommand(bytes));
			Assert.ThrowsExactly<InvalidCommandPacketException>(() => Rs485Command.ParseCommand(new byte[] { 2 }));
			StringAssert.Contains(new AssignSocketNumberCommand().ToString(), "socketNumber=0", "a command without frame data has no address");
		}

		[TestMethod]
		public void SlipFramesRoundTripAndIllegalFramesThrow()
		{
			byte[] payload = { 0x01, 0x10, 0x04, 0x33, 0xC0, 0xDB };

			byte[] framed = DaldemexSLIPer.Slip(payload);
			CollectionAssert.AreEqual(new byte[] { 0x01, 0x10, 0x81, 0x10, 0x90, 0x10, 0x84, 0x33, 0xC0, 0xDB, 0x04 }, framed);
			CollectionAssert.AreEqual(payload, DaldemexSLIPer.Unslip(framed, framed.Length));

			byte[] slipped = SLIPer.Slip(payload);
			CollectionAssert.AreEqual(payload, SLIPer.Unslip(slipped, slipped.Length));

			Assert.ThrowsExactly<IllegalSlipPacketException>(() => DaldemexSLIPer.Unslip(new byte[] { 0x01, 0x33 }, 2));
			// Leading garbage and an earlier frame in the same chunk are dropped at SOH.
			CollectionAssert.AreEqual(new byte[] { 0x34 }, DaldemexSLIPer.Unslip(new byte[] { 0x41, 0x42, 0x01, 0x33, 0x04, 0x01, 0x34, 0x04 }, 8));
			Assert.ThrowsExactly<IllegalSlipPacketException>(() => SLIPer.Unslip(new byte[] { 0x33, 0x34 }, 2));
		}

		/// <summary>
		/// An RS485 service with no serial port behind it (Mono can open no pseudo terminal as a
		/// serial port): Start only lets the send queue run, and the test plays the device on it.
		/// </summary>
		private class LineRs485Service : Rs485CommunicationService
		{
			public LineRs485Service()
				: base(true, "none", 115200, Parity.None, 8, StopBits.One, false, defaultReceiveBufferSize, 0)
			{
			}

			public override void Start()
			{
				_dataToSend = new Daldemex.WTN.Collections.BlockingCollection<byte[]>();
				_isRunning = true;
			}

			public byte[] TakeSent()
			{
				return _dataToSend.Take();
			}
		}

		/// <summary>
		/// Hands a received frame to the controller as the service's receive thread does.
		/// </summary>
		private class LineRs485Controller : Rs485CommandController
		{
			public LineRs485Controller(Rs485CommunicationService service) : base(service)
			{
			}

			public void Receive(byte[] data)
			{
				HandlePacketReceived(this, new PacketReceivedEventArgs(new SerialPacket(data), null));
			}
		}

		[TestMethod]
		public void SendSyncGetsItsResponseAndPassesOtherPacketsOn()
		{
			var service = new LineRs485Service();
			var controller = new LineRs485Controller(service);
			byte[] other = null, invalid = null;
			controller.PacketReceivedEvent += (s, e) => other = e.Packet.Data;
			controller.InvalidCmdReceivedEvent += (s, e) => invalid = e.Data;
			controller.Start();

			// The device sends an unrelated command and a broken packet before the basic state.
			var device = new Thread(() =>
			{
				byte[] framed = service.TakeSent();
				byte[] request = DaldemexSLIPer.Unslip(framed, framed.Length);
				var unrelated = new SetTeamCommand(request[0], Team.Team2);
				unrelated.CalculateChecksum();
				controller.Receive(unrelated.GetBytes());
				controller.Receive(new byte[] { 1 });
				var response = new BasicStateCommandResponse(request[0], 3, 2, 1, null, SynchronizationState.remotely, EdgeMode.OneEdgeMode,
					OnOff.Off, OnOff.Off, 200, 50, Team.Team2, RadioChannel.ChannelE, RFPower.Power25mW, Baudrate.Baud9600, Baudrate.Baud9600);
				response.CalculateChecksum();
				controller.Receive(response.GetBytes());
			}) { IsBackground = true };
			device.Start();

			Rs485Command answer = controller.SendSync(new RequestBasicStateCommand(Rs485Command.OPTIC_DEVICE_ADDR), 5000, 1);

			var state = (BasicStateCommandResponse)answer;
			Assert.AreEqual((byte)3, state.NumberOfConnectedWTNs);
			Assert.AreEqual(Team.Team2, state.Team);
			Assert.AreEqual((byte)Rs485Command.CommandId.SET_TEAM, other[1]);
			CollectionAssert.AreEqual(new byte[] { 1 }, invalid);

			Assert.ThrowsExactly<TimeoutException>(() => controller.SendSync(new RequestBasicStateCommand(), 50, 2));

			// A reply that comes after its wait ended answers no later request.
			var late = new BasicStateCommandResponse(Rs485Command.OPTIC_DEVICE_ADDR, 3, 2, 1, null, SynchronizationState.remotely, EdgeMode.OneEdgeMode,
				OnOff.Off, OnOff.Off, 200, 50, Team.Team2, RadioChannel.ChannelE, RFPower.Power25mW, Baudrate.Baud9600, Baudrate.Baud9600);
			late.CalculateChecksum();
			controller.Receive(late.GetBytes());
			Assert.ThrowsExactly<TimeoutException>(() => controller.SendSync(new RequestBasicStateCommand(), 50, 1));
		}

		[TestMethod]
		public void AliveMessagesAndNetworkHeadersDecode()
		{
			byte[] alive = new byte[AliveMessageItemType.DeviceInfoSize + AliveMessageItemType.DeviceStateSize13 + AliveMessageItemType.TimeStateSize + 1];
			alive[0] = (byte)AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DEVICEINFO;
			alive[1] = 13;
			alive[2] = 0x2a;
			alive[5] = (byte)AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DEVICESTATE;
			alive[9] = (byte)AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_TIMESTATE;
			byte[] extAddr = { 0x01, 0xA2, 0x03, 0xB4, 0x05 };
			Array.Copy(extAddr, 0, alive, 10, 5);
			alive[alive.Length - 1] = 0xEE; // no item type: ends the message

			var message = new AliveMessage(alive, 0);
			Assert.AreEqual("13", message.DeviceInfo.MajorVersion);
			Assert.AreEqual("2a", message.DeviceInfo.MinorVersion);
			Assert.IsNotNull(message.DeviceState, "version 13 sends a 4-byte device state");
			Assert.AreEqual(new CompressedAddress("01-A2-03-B4-05"), message.TimeState.CompressedExtAddr);
			Assert.AreEqual(AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_TIMESTATE, message.AliveMessageType);

			Assert.AreEqual("00-00-00-00-00", new CompressedAddress("01-A2-03").ToString());
			Assert.AreEqual("00-00-00-00-00", new CompressedAddress("01-A2-03-B4-ZZ").ToString());

			byte[] packet = new byte[2 + NetworkPacketHeader.NETWORK_HEADER_STANDARD_SIZE];
			Array.Copy(extAddr, 0, packet, 2, 5);
			packet[2 + 6] = 0x34;
			packet[2 + 7] = 0x12;
			packet[2 + 11] = 0x07;
			NetworkPacketHeader header = NetworkPacketHeader.TryToParse(packet, 2);
			Assert.AreEqual("01-A2-03-B4-05", header.SrcNodeAddr.ToString());
			Assert.AreEqual((ushort)0x1234, header.SrcSeqNr);
			Assert.AreEqual((byte)0x07, header.CommandID);

			packet[2 + 8] = 0x20; // two piggybacked acks that the packet is too short to hold
			Assert.IsNull(NetworkPacketHeader.TryToParse(packet, 2));
		}

		[TestMethod]
		public void FirmwareVersionIsReadFromAnIntelHexFile()
		{
			string path = Path.GetTempFileName();
			try
			{
				byte[] data = System.Text.Encoding.ASCII.GetBytes("WTN 13.2.7");
				byte sum = (byte)data.Length;
				var line = new System.Text.StringBuilder(":" + data.Length.ToString("X2") + "000000");
				foreach (byte b in data)
				{
					line.Append(b.ToString("X2"));
					sum += b;
				}
				line.Append(((byte)-sum).ToString("X2"));
				File.WriteAllLines(path, new[] { line.ToString(), ":00000001FF" });
				Assert.AreEqual("13.2.7", FirmwareInfo.GetFirmwareVersion(path));

				File.WriteAllLines(path, new[] { line.ToString().Substring(0, line.Length - 2) + "00" });
				Assert.Throws<Exception>(() => FirmwareInfo.GetFirmwareVersion(path));
				Assert.IsNull(FirmwareInfo.GetFirmwareVersion(path + ".missing"));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
