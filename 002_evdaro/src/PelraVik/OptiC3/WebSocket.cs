using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using evdaro.Communication;
using evdaro.Competition;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketLibrary;

namespace PelraVik.OptiC3
{
	/// <summary>
	/// The camera's control link (ws://host:9980/gige). Each command is one JSON text message
	/// {"cmd":"setBool|setInt|setEnum|executeCommand","name":feature,"value":value} using the names of
	/// WebSocketLibrary.Def. On connecting, the camera gets all of the settings and streaming is started. Messages
	/// from the camera that name the motion detection or the board temperature update the camera object.
	/// </summary>
	public class WebSocket
	{
		const string MotionDetectionTop = "DALDEMEXMotionDetectionTop";
		const string MotionDetectionBottom = "DALDEMEXMotionDetectionBottom";
		/// <summary>
		/// SetGamma indexes this array by (int)Gammas, so the order must follow the Gammas members.
		/// An index above 5 throws IndexOutOfRangeException.
		/// </summary>
		static readonly string[] GammaValues = { Def.c_Val_Off, Def.c_Val_HighContrast, Def.c_Val_Gamma2_2, Def.c_Val_Gamma2_0, Def.c_Val_Gamma1_8, Def.c_Val_Gamma1_55 };

		readonly OptiC3 parent;
		readonly object connectLock = new object();
		readonly object sendLock = new object();
		ClientWebSocket socket;
		/// <summary>
		/// Connect sets this and Disconnect clears it. EnsureConnected reconnects only while it is
		/// true.
		/// </summary>
		bool wanted;

		public WebSocket(OptiC3 parent)
		{
			this.parent = parent;
		}

		public enumConnectionState ConnectionState { get; private set; } = enumConnectionState.Disconnected;

		#region Connection
		/// <summary>
		/// Connects and keeps the link wanted, so EnsureConnected reopens it. Nothing is opened while the settings
		/// forbid WebSocket communication.
		/// </summary>
		public void Connect()
		{
			lock(connectLock)
			{
				wanted = true;
				// wanted is set even when the settings forbid the link, so a later EnsureConnected
				// retries once they allow it. A non-null socket means the link is already open.
				if(socket != null || !parent.Settings.AllowWebSocketCommunication)
					return;
				ConnectionState = enumConnectionState.Connecting;
				var ws = new ClientWebSocket();
				string host = parent.Settings.Host;
				// A URI needs an IPv6 literal in brackets, e.g. fe80::1 becomes [fe80::1]. Host
				// names and IPv4 addresses pass unchanged.
				if(System.Net.IPAddress.TryParse(host, out var ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
					host = "[" + host + "]";
				try
				{
					// The connect is bounded at 3 s while connectLock is held. On a timeout or
					// error socket stays null, so EnsureConnected can try again.
					if(!ws.ConnectAsync(new Uri(string.Format(Def.c_strUriWIPGige, host)), CancellationToken.None).Wait(3000))
						throw new TimeoutException();
				}
				catch(Exception)
				{
					ws.Abort();
					ConnectionState = enumConnectionState.Disconnected;
					return;
				}
				// socket is assigned only after the connect succeeded, so Send never writes to a
				// half-open socket.
				socket = ws;
				ConnectionState = enumConnectionState.Connected;
				// The receive loop runs on the thread pool and closes this socket when it ends.
				Task.Run(() => Receive(ws));
			}
			// This runs after the lock is released. A concurrent Connect sees socket set and
			// returns, so the settings go out once per opened link.
			SendAllSettings();
		}

		public void Disconnect()
		{
			wanted = false;
			Close(socket);
		}

		public void EnsureConnected()
		{
			if(wanted && socket == null)
				Connect();
		}

		void Close(ClientWebSocket ws)
		{
			// socket is cleared only if it still holds ws. Only one of Disconnect, Receive and
			// Send closes a given socket, and closing an old socket never clears a newer one.
			if(ws == null || Interlocked.CompareExchange(ref socket, null, ws) != ws)
				return;
			ws.Abort();
			ws.Dispose();
			ConnectionState = enumConnectionState.Disconnected;
		}

		void Receive(ClientWebSocket ws)
		{
			// A message longer than 8192 bytes arrives in several parts, which are gathered until
			// EndOfMessage.
			var buffer = new byte[8192];
			try
			{
				while(true)
				{
					var message = new MemoryStream();
					WebSocketReceiveResult result;
					do
					{
						result = ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).Result;
						if(result.MessageType == WebSocketMessageType.Close)
							return;
						message.Write(buffer, 0, result.Count);
					}
					while(!result.EndOfMessage);
					// The message is decoded only when whole, so a UTF-8 character split between
					// two parts stays intact.
					OnMessage(Encoding.UTF8.GetString(message.ToArray()));
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				// This runs on a close frame and on any receive error, so a dead link always
				// leaves socket null.
				Close(ws);
			}
		}

		void OnMessage(string text)
		{
			try
			{
				var message = JObject.Parse(text);
				// Unknown names, a missing name, unparsable text or a value of the wrong type are
				// all ignored.
				switch((string)message["name"])
				{
					case Def.c_Cmd_MotionDetection:
						// The time is taken on arrival from Clock, not from the message.
						parent.OnMotionDetectionChanged((bool)message["value"], Clock.CurrentTime);
						break;
					case Def.c_Cmd_EP12Temperature:
						// A missing or null value gives null, which clears the temperature.
						parent.BoardTemperature = (int?)message["value"];
						break;
				}
			}
			catch(Exception)
			{
			}
		}

		void Send(string command, string name, object value)
		{
			// socket is read once, so a concurrent Close cannot null it between the check and the
			// send. With no link the command is dropped silently.
			var ws = socket;
			if(ws == null)
				return;
			// For example {"cmd":<command>,"name":<feature>,"value":5}. Execute sends
			// "value":null.
			var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { cmd = command, name, value }));
			try
			{
				// ClientWebSocket allows only one send at a time. The lock plus Wait sends
				// commands in call order.
				lock(sendLock)
					ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
			}
			catch(Exception)
			{
				// A failed send closes the link. The next EnsureConnected reopens it and resends
				// every setting.
				Close(ws);
			}
		}

		void Execute(string name)
		{
			Send(Def.c_Cmd_ExecuteCommand, name, null);
		}

		/// <summary>
		/// Licensed-only features are sent switched off when the camera has no licence for them.
		/// </summary>
		void SendAllSettings()
		{
			var s = parent.Settings;
			SetOutputFormat(s.OutputFormat);
			SetRotation(s.Rotation);
			SetGamma(s.Gamma);
			SetImageQuality(s.ImageQuality);
			SetGain(s.AutoGain, s.Gain);
			SetBinning(s.Binning && parent.IsBinningLicensed);
			SetLinerateDoubling(s.LinerateDoubling && parent.IsLineRateDoublingLicensed);
			SetLinescanRate(s.LinescanRate);
			SetImageSharpening(s.ImageSharpening);
			SetNoiseReduction(s.NoiseReduction);
			SetFlickerReduction(s.FlickerReduction);
			SetBrightness(s.Brightness);
			SetAutoIris(s.AutoIris);
			SetAutoShutter(s.AutoShutter);
			SetAutoExposure(s.AutoExposure);
			SetLineOffset(s.LineOffset);
			SetMotionDetectionTop(s.MotionDetectionPixelTop);
			SetMotionDetectionBottom(s.MotionDetectionPixelBottom);
			// Motion detection is switched on only when it is both wanted and licensed.
			Send(Def.c_SetBool, Def.c_Cmd_MotionDetection, s.UseMotionDetection && parent.IsMotionDetectionLicensed);
			// A manual interval, when set, overrides the automatic one.
			SetFramesInterval(s.ManualPreviewImageInterval ?? s.AutomaticPreviewImageInterval);
			// Streaming starts only after every setting has been sent.
			StartStreaming();
		}
		#endregion

		#region Streaming
		public void StartStreaming() => Execute(Def.c_Val_RecordStreamStart);

		public void StopStreaming() => Execute(Def.c_Val_RecordStreamStop);

		public void SetFramesInterval(int interval) => Send(Def.c_SetInt, Def.c_Cmd_ImageInterval, interval);

		/// <summary>
		/// Asks for the stream from timestamp (time of day on date) minus rewindTime; returns that start in
		/// microseconds since 1970, the unit of the image headers.
		/// </summary>
		public long RequestFrames(Time timestamp, DateTime date, Time rewindTime)
		{
			// Ticks are 100 ns, so dividing by 10 gives microseconds. Example: date 1970-01-02,
			// timestamp 00:00:10, rewind 00:00:02 gives 86408 s, which is 86408000000. Date and
			// time are counted as they stand, with no time-zone conversion.
			long start = (date.Date + timestamp.ToTimeSpan() - rewindTime.ToTimeSpan() - new DateTime(1970, 1, 1)).Ticks / 10;
			Send(Def.c_SetInt, Def.c_Cmd_StreamTimeOffset, start);
			return start;
		}
		#endregion

		#region Settings
		/// <summary>
		/// The enum member name is sent as it stands, so Rotations names must match the camera's
		/// values.
		/// </summary>
		public void SetRotation(Rotations rotation) => Send(Def.c_SetEnum, Def.c_Cmd_RotateMirror, rotation.ToString());

		public void SetGamma(Gammas gamma) => Send(Def.c_SetEnum, Def.c_Cmd_Gamma, GammaValues[(int)gamma]);

		public void SetImageQuality(int quality) => Send(Def.c_SetInt, Def.c_Cmd_JPGCompQuality, quality);

		/// <summary>
		/// The gain value is only sent with the automatic gain off.
		/// </summary>
		public void SetGain(bool auto, int gain)
		{
			Send(Def.c_SetBool, Def.c_Cmd_AutoGain, auto);
			// With automatic gain on, the camera keeps its own gain value.
			if(!auto)
				Send(Def.c_SetInt, Def.c_Cmd_GainValue, gain);
		}

		public void SetBinning(bool enabled) => Send(Def.c_SetBool, Def.c_Cmd_Binning, enabled);

		public void SetLinerateDoubling(bool enabled) => Send(Def.c_SetBool, Def.c_Cmd_LineRateDoubling, enabled);

		public void SetLinescanRate(int rate) => Send(Def.c_SetInt, Def.c_Cmd_LineScanRate, rate);

		public void SetOutputFormat(OutputFormats format)
		{
			string value;
			switch(format)
			{
				case OutputFormats.Linescan_1920: value = Def.c_Val_LINESCAN_1920; break;
				case OutputFormats.Linescan_2016: value = Def.c_Val_LINESCAN_2016; break;
				case OutputFormats.Area_1024x768_Highspeed: value = Def.c_Val_XGA_rotated; break;
				case OutputFormats.Area_1920x1080: value = Def.c_Val_P1080; break;
				case OutputFormats.Area_2016x360_Highspeed: value = Def.c_Val_P2016_360; break;
				// Any other format is sent as its member name upper-cased.
				default: value = format.ToString().ToUpperInvariant(); break;
			}
			Send(Def.c_SetEnum, Def.c_Cmd_OutputFormat, value);
		}

		public void SetImageSharpening(int sharpening) => Send(Def.c_SetInt, Def.c_Cmd_FilterDetailLevel, sharpening);

		public void SetNoiseReduction(bool enabled) => Send(Def.c_SetBool, Def.c_Cmd_NoiseReduction, enabled);

		public void SetFlickerReduction(bool enabled) => Send(Def.c_SetBool, Def.c_Cmd_FlickerReduction, enabled);

		public void SetBrightness(int brightness) => Send(Def.c_SetInt, Def.c_Cmd_Brightness, brightness);

		public void SetAutoIris(bool enabled) => Send(Def.c_SetBool, Def.c_Cmd_AutoIris, enabled);

		public void SetAutoShutter(bool enabled) => Send(Def.c_SetBool, Def.c_Cmd_AutoShutterTime, enabled);

		/// <summary>
		/// Auto exposure is an enum feature on the camera, so it takes the ON/OFF values rather
		/// than a bool.
		/// </summary>
		public void SetAutoExposure(bool enabled) => Send(Def.c_SetEnum, Def.c_Cmd_AutoExposure, enabled ? Def.c_Val_AutoExposureON : Def.c_Val_AutoExposureOFF);

		public void SetLineOffset(int offset) => Send(Def.c_SetInt, Def.c_Cmd_FinishLineOffset, offset);

		public void SetMotionDetectionTop(int pixel) => Send(Def.c_SetInt, MotionDetectionTop, pixel);

		public void SetMotionDetectionBottom(int pixel) => Send(Def.c_SetInt, MotionDetectionBottom, pixel);
		#endregion

		#region Lens and gearhead
		/// <summary>
		/// One step of the motor at full speed; true moves far/bright/in/right/up/clockwise.
		/// </summary>
		void Move(string name, bool forward) => Send(Def.c_SetInt, name, forward ? Def.c_Val_MaxMzGhValue : Def.c_Val_MinMzGhValue);

		public void SetFocus(bool far) => Move(Def.c_Cmd_FocusSpeed, far);

		public void SetIris(bool bright) => Move(Def.c_Cmd_IrisSpeed, bright);

		public void SetZoom(bool zoomIn) => Move(Def.c_Cmd_ZoomSpeed, zoomIn);

		public void SetPan(bool forward) => Move(Def.c_Cmd_PanSpeed, forward);

		public void SetTilt(bool forward) => Move(Def.c_Cmd_TiltSpeed, forward);

		public void SetRoll(bool forward) => Move(Def.c_Cmd_RollSpeed, forward);

		public void OnePushWhiteBalance() => Execute(Def.c_Val_OnePushWhiteBalance);

		public void SetAutoFocusFull() => Execute(Def.c_Cmd_AutoFocusStartFull);

		public void SetAutoFocusFast() => Execute(Def.c_Cmd_AutoFocusStartFast);

		public void SetBlackReference() => Execute(Def.c_Cmd_DALDEMEXTriggerBlackBalance);
		#endregion
	}
}
