using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml.Serialization;
using NetMQ;
using NetMQ.Sockets;
using System.Diagnostics;
using System.Net.Sockets;
using evdaro.Assorted;
using evdaro.Communication;
using Newtonsoft.Json;
using System.ComponentModel;
using evdaro.Competition;
using System.Runtime;
using System.Runtime.CompilerServices;


namespace PelraVik.OptiC3
{
	public class CameraLicense
	{
		string _cameraMacAddress;
		public string CameraMacAddress
		{ get { return _cameraMacAddress; } set { _cameraMacAddress = value; } }

		CameraFeatures _licensedFeatures;
		public CameraFeatures LicensedFeatures
		{ get { return _licensedFeatures; } set { _licensedFeatures = value; } }

		public string LicensesString => string.Join(", ", GetListOfLicenses());

		public List<CameraFeatures> GetListOfLicenses()
		{
			List<CameraFeatures> features = new List<CameraFeatures>();
			// A flag is listed when all of its bits are set, so a zero-valued member is always
			// listed.
			foreach(CameraFeatures feature in Enum.GetValues(typeof(CameraFeatures)))
			{
				if((this.LicensedFeatures & feature) == feature)
				{
					features.Add(feature);
				}
			}
			return features;
		}

		public bool IsFeatureLicenses(CameraFeatures feature)
		{
			// Passing several combined flags returns true only when every one of them is licensed.
			return (this.LicensedFeatures & feature) == feature;
		}

	}


	public class DebugMessage : WebSocketLibrary.IWsDebugMessages
	{
		public void IWsNewDebugMessages(string strNewMessage)
		{
		}
	}


	public class ImageReader : INotifyPropertyChanged
	{
		public ImageReader(OptiC3 opti)
		{
			_opti = opti;
		}

		OptiC3 _opti;

		public evdaro.Communication.enumConnectionState _connectionState = evdaro.Communication.enumConnectionState.Disconnected;

		public evdaro.Communication.enumConnectionState ConnectionState
		{
			get { return _connectionState; }
			set
			{
				_connectionState = value;
				OnPropertyChanged();
			}
		}

		private Thread _thread;
		public void Start()
		{
			// Only one receiver thread may run, so an existing one is aborted before a new one
			// starts.
			if(_thread != null)
			{
				Stop();
			}

			// Raised on the calling thread; Connected and Disconnected from the receiver arrive on
			// the background thread.
			OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Connecting);
			_thread = new Thread(ThreadWork);
			_thread.IsBackground = true;
			_thread.Start();
		}

		public void Stop()
		{
			if(_thread != null)
			{
				_thread.Abort();
				_thread = null;
				OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Disconnected);
			}
		}

		public event EventHandler<PortConnectionStateChangedEventArgs> ConnectionStateChanged;

		public void OnConnectionStateChanged(evdaro.Communication.enumConnectionState connectionState)
		{
			ConnectionState = connectionState;
			this.ConnectionStateChanged?.Invoke(this, new PortConnectionStateChangedEventArgs() { ConnectionState = connectionState});
		}

		int _frameTimestampsCount;
		int _framesPerSecond;
		public int FramesPerSecond
		{
			get { return _framesPerSecond; }
			set { _framesPerSecond = value;}
		}
		public int ExpectedFramesPerSecond
		{
			get
			{
				int fps = 0;
				switch(_opti.Settings.OutputFormat)
				{
					case OutputFormats.Linescan_1920:
					case OutputFormats.Linescan_2016:
					case OutputFormats.Linescan_4176:
					case OutputFormats.Linescan_HiRes_3616:
						fps = 10;
						break;
					case OutputFormats.Area_1920x1080:
						fps = 30;
						break;
					case OutputFormats.Area_1024x768_Highspeed:
					case OutputFormats.Area_2016x360_Highspeed:
						fps = 100;
						break;
					default:
						throw new NotSupportedException();
				}
				// Integer division on both steps: at Linescan, 10 fps with an interval of 3 gives
				// 3, and an interval larger than the base rate gives 0. An interval of 0 throws
				// DivideByZeroException, so both interval settings must be at least 1.
				fps = fps / (_opti.Settings.ManualPreviewImageInterval ?? _opti.Settings.AutomaticPreviewImageInterval);
				return fps;
			}
		}


		private System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();

		void ThreadWork()
		{
			try
			{
				using(var client = new SubscriberSocket())
				{
					var host = _opti.Settings.Host;
					string address = $"tcp://{host}:" + _opti.Settings.PreviewImagePort;
					client.Connect(address);
					// An empty topic subscribes to every message the publisher sends.
					client.Subscribe("");
					// Connected is reported once the subscription is set up, before any frame has
					// arrived.
					OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Connected);

					NetMQ.Msg msg = new NetMQ.Msg();
					while(true)
					{
						msg.InitEmpty();

						byte[] bytes = client.ReceiveFrameBytes();
						if(bytes != null && bytes.Length > 0)
						{


							if(!_sw.IsRunning)
							{
								_sw.Start();
							}
							_frameTimestampsCount++;
							int seconds = 2;
							// Frames are counted over a two-second window and divided by two, so
							// an odd count rounds down: 61 frames in the window report 30 fps. The
							// value only changes once a frame arrives after the window ends, so it
							// stays unchanged while no images come in.
							if(_sw.Elapsed.TotalSeconds >= seconds)
							{
								_sw.Restart();
								this.FramesPerSecond = (int) (_frameTimestampsCount / seconds);
								_frameTimestampsCount = 0;
							}
							// A failure while decoding or handling one frame is swallowed, so a
							// bad frame or a throwing subscriber never ends the receive loop.
							try
							{
								OnImageBytesReceived(bytes);
							}
							catch(Exception ex)
							{
								//do nothing
							}
						}
						msg.Close();
					}
				}
			}
			catch(ThreadAbortException)
			{
			}
			catch(Exception ex)
			{
				_opti.Log.Log("Image receiver thread crashed", ex);
				_thread = null;
				OnConnectionStateChanged(evdaro.Communication.enumConnectionState.Disconnected);
			}
		}

		private void OnImageBytesReceived(byte[] bytes)
		{
			ImageAndDataReceivedEventArgs e = _opti.funcForGeneratingEventArgs(bytes);
			e.ComputerTimestamp = Clock.CurrentTime;
			e.FramesPerSecond = this.FramesPerSecond;

			this.MostRecentImage = e;

			UpdateTimestamps();

			Events.OnEvent(this.ImageAndDataReceived, this, e);
		}




		ImageAndDataReceivedEventArgs _mostRecentImage;
		public ImageAndDataReceivedEventArgs MostRecentImage
		{
			get { return _mostRecentImage; }
			set { _mostRecentImage = value; }
		}


		void UpdateTimestamps()
		{

		}




		public event EventHandler<ImageAndDataReceivedEventArgs> ImageAndDataReceived;

		public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
