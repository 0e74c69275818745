/*
 * Drives a timing device through two configuration sequences, one over TCP and one over a serial
 * port, writing plain-text mode commands and SLIP-framed RS-485 commands. Every RS-485 command
 * goes out inside the same bracket: a text switch into RS-485 mode, a pause, the framed command, a
 * pause, then a framed leave-mode command that ends that mode. The serial test shares a static
 * port and run flag with a background reader thread, which drains incoming bytes until the flag is
 * cleared. Timing between steps rests entirely on fixed sleeps.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Daldemex.WTN.Network;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Daldemex.WTN.Rs485 {

	[TestClass]
	public class OptiTest {
		/// <summary>
		/// Pause in milliseconds on either side of each RS-485 frame in the TCP test.
		/// </summary>
		int rs485_wait_time = 20;
		/// <summary>
		/// Pause in milliseconds after each leave-mode frame before the next setting block in the
		/// TCP test.
		/// </summary>
		int cmd_wait_time = 100;

		private void SendCmd(Rs485Command command, System.IO.Stream stream) {
			// The checksum is computed before GetBytes so the serialized bytes include it. SLIP
			// framing then marks the frame boundaries on the stream.
			command.CalculateChecksum();
			byte[] payload = Slip.DaldemexSLIPer.Slip (command.GetBytes ());
			stream.Write (payload, 0, payload.Length);
			stream.Flush ();
		}

		[TestMethod]
		public void runOptiTest() {
			
			TcpClient client = new TcpClient ("192.168.1.170", 9999);
			Stream stream = client.GetStream ();

			// Text commands are kept as raw ASCII bytes so they can be written on the same stream
			// as the binary frames.
			byte[] switchRs485Bytes = System.Text.Encoding.ASCII.GetBytes ("RS485MODE\r");
			byte[] switchWTNBytes = System.Text.Encoding.ASCII.GetBytes ("WTN1\r");
			// One leave-mode instance is reused after every setting. It has no payload fields, and
			// SendCmd recomputes its checksum on each send.
			OptiLeaveRs485ModeCommand leaveRfModeCommand = new OptiLeaveRs485ModeCommand ();

			// Sent once before any setting, followed by a full second's pause before the first
			// RS-485 bracket.
			stream.Write(switchWTNBytes, 0, switchWTNBytes.Length); stream.Flush();
			Thread.Sleep (1000);

			// TEAM
			SetTeamCommand setTeamCommand = new SetTeamCommand ();
			setTeamCommand.Team = Team.Team9;
			// Each block below repeats the same bracket: switch to RS-485 mode, wait
			// rs485_wait_time, send the framed command, wait, send leave-mode, then wait before
			// the next block.
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length); stream.Flush();
			Thread.Sleep (rs485_wait_time);
			SendCmd (setTeamCommand, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			// This first block waits a full second after leaving RS-485 mode; later blocks use
			// cmd_wait_time.
			Thread.Sleep (1000);

			// set RF Power
			RFPowerCommand rfPowerCommand = new RFPowerCommand();
			rfPowerCommand.Power = RFPower.Power50mW;
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (rfPowerCommand, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set edge mode
			EdgeModeCommand edgeModeCommand = new EdgeModeCommand ();
			edgeModeCommand.EdgeMode = EdgeMode.TwoEdgesMode;
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (edgeModeCommand, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set rising edge time delay
			ChannelDelayTimeCommand delayTimeCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.RisingEdge, 0, 100);
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (delayTimeCmd, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set falling edge time delay
			delayTimeCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.FallingEdge, 0, 100);
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (delayTimeCmd, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set rising edge time delay
			delayTimeCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.RisingEdge, 1, 200);
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (delayTimeCmd, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set falling edge time delay
			delayTimeCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.FallingEdge, 1, 200);
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (delayTimeCmd, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set rising edge time delay
			delayTimeCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.RisingEdge, 2, 300);
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (delayTimeCmd, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// set falling edge time delay
			delayTimeCmd = new ChannelDelayTimeCommand(0, 0, EdgeType.FallingEdge, 2, 300);
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (delayTimeCmd, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			PrintTriggersOnChannelDataCommand printChannelCommand = new PrintTriggersOnChannelDataCommand ();
			// 0x1F sets all five channel bits of the mask.
			printChannelCommand.ChannelMask = 0x1F;
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (printChannelCommand, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// Propagate settings
			PropagateSettingsCommand epromCommand = new PropagateSettingsCommand ();
			stream.Write(switchRs485Bytes, 0, switchRs485Bytes.Length);
			Thread.Sleep (rs485_wait_time);
			SendCmd (epromCommand, stream);
			Thread.Sleep (rs485_wait_time);
			SendCmd (leaveRfModeCommand, stream);
			Thread.Sleep (cmd_wait_time);

			// Closing the client also closes the stream obtained from it.
			client.Close ();

		}

		/// <summary>
		/// Static so the background Read thread and the static helpers can reach the port the test
		/// opened.
		/// </summary>
		static SerialPort _serialPort;
		/// <summary>
		/// Loop condition for Read. It is set before the thread starts and cleared at the end of
		/// the serial test.
		/// </summary>
		static bool _runRead;

		[TestMethod]
		public void runOptiTestSerial() {
			// 115200 baud, even parity, 8 data bits, one stop bit.
			_serialPort = new SerialPort("COM6", 115200, Parity.Even, 8, StopBits.One);
			// The reader is created before the port opens but started only after Open and after
			// _runRead is true, so its loop does not exit at once.
			Thread readThread = new Thread(Read);

			_serialPort.Open ();
			_runRead = true;
			readThread.Start ();

			// WriteLine appends the port's NewLine string after the explicit carriage return. Each
			// text command is followed by a 500 ms pause.
			_serialPort.WriteLine ("#0000\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("#0000\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("KAMU1311\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("NSF?\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("GETSYNCSTATE?\r");
			Thread.Sleep (500);

			_serialPort.WriteLine ("EDGE:0:B\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("EDGE:1:B\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("EDGE:2:B\r");
			Thread.Sleep (500);

			_serialPort.WriteLine ("DTK0B00.01\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("DTK1B00.00\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("DTK2B00.01\r");
			Thread.Sleep (500);

			_serialPort.WriteLine ("CLR\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("DIT199\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("DIT206\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("DTGK    1                 \r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("DAY0\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("PRE4\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("RR0\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("SYNA20:23:50.2434\r");
			Thread.Sleep (500);

			_serialPort.WriteLine ("WTN1\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("SB0\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("SGM02400\r");	// Set GAZ Modul to 2400 baud
			Thread.Sleep (500);
			_serialPort.WriteLine ("KAMU1111\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("AST\r");
			Thread.Sleep (500);
			_serialPort.WriteLine ("SST 0004 C0  20:23:53.7521 00\r");
			Thread.Sleep (500);

			// From here on, every RS-485 command goes through SwitchAndSend, which wraps it in the
			// mode switch and the leave-mode frame.
			SwitchAndSend (new RFPowerCommand(){ Power = RFPower.Power10mW });
			SwitchAndSend (new SetTeamCommand(){ Team = Team.Team1 });
			SwitchAndSend (new EdgeModeCommand(){ EdgeMode = EdgeMode.TwoEdgesMode });

			// One delay command object is reused, so each send reflects every property change made
			// to it so far. For example, the first channel-2 frame still carries the falling-edge
			// flag set for channel 1.
			ChannelDelayTimeCommand delayTimeCmd = new ChannelDelayTimeCommand (0, 0, EdgeType.RisingEdge, 0, 100);
			SwitchAndSend (delayTimeCmd);
			delayTimeCmd.IsFallingEdge = false;
			SwitchAndSend (delayTimeCmd);

			delayTimeCmd.TimingChannel = 1;
			SwitchAndSend (delayTimeCmd);
			delayTimeCmd.IsFallingEdge = true;
			SwitchAndSend (delayTimeCmd);

			delayTimeCmd.TimingChannel = 2;
			SwitchAndSend (delayTimeCmd);
			delayTimeCmd.IsFallingEdge = false;
			SwitchAndSend (delayTimeCmd);

			SwitchAndSend (new PrintTriggersOnChannelDataCommand(){ ChannelMask = 0x1F });
			SwitchAndSend (new GazBaudrateCommand () { Baudrate = Baudrate.Baud2400 });
			SwitchAndSend (new PropagateSettingsCommand ());

			// The alive request for category mask 0xFF is sent while forwarding is enabled. The
			// same forward object is then resent with Enable false.
			ForwardCommands fwdCommand = new ForwardCommands (0, TimesyncEndpoint.Address, 1, true);
			SwitchAndSend (fwdCommand);
			SwitchAndSend (new RequestAliveMessageCommand () { DeviceCategoryBitMask = 0xFF });
			fwdCommand.Enable = false;
			SwitchAndSend (fwdCommand);

			Thread.Sleep (500);
			_serialPort.WriteLine("NSF?\r");
			// 2,000,000 ms is about 33 minutes, during which the reader thread keeps draining
			// input before the flag is cleared and the port closed.
			Thread.Sleep (2000000);

			_runRead = false;
			_serialPort.Close ();
		}

		/// <summary>
		/// Uses 500 ms pauses around both frames and creates a fresh leave-mode command on each
		/// call.
		/// </summary>
		public static void SwitchAndSend(Rs485Command command) {
			_serialPort.WriteLine("RS485MODE\r");
			Thread.Sleep (500);
			Send (command);
			Thread.Sleep (500);
			Send (new OptiLeaveRs485ModeCommand());
			Thread.Sleep (500);
		}

		public static void Send(Rs485Command command) {
			// Checksum first, so GetBytes returns the completed frame before SLIP encoding.
			command.CalculateChecksum ();
			byte[] dataArray = command.GetBytes ();
			byte[] payload = Slip.DaldemexSLIPer.Slip (dataArray);
			_serialPort.Write (payload, 0, payload.Length);
		}

		/// <summary>
		/// Runs on the background thread. It reads whatever is buffered and discards it, sleeping
		/// 10 ms when nothing is waiting so the loop does not spin. Read timeouts are swallowed so
		/// polling continues.
		/// </summary>
		public static void Read() {
			while (_runRead) {
				try {

					if (_serialPort.BytesToRead > 0) {
						byte[] readBytes = new byte[_serialPort.BytesToRead];
						_serialPort.Read(readBytes, 0, readBytes.Length);
					}
					else {
						Thread.Sleep(10);
					}
				}
				catch ( TimeoutException ) { }
			}
		}
	}
}
