/*
 * Wraps one camera behind a single object that holds its settings and log and owns three
 * collaborators, Timing, WebSocket and ImageReader, each built with a reference back to this
 * instance. The constructor also starts a background loop that keeps Timing and WebSocket
 * connected for the life of the process. Connect starts Timing, then WebSocket, then the reader,
 * and Disconnect stops them in the reverse order. Each control command first writes its value into
 * Settings and then sends it through WebSocket. License and property-change notifications let a UI
 * bind to the camera state, and property changes are marshalled through the synchronization object
 * when one is given.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using PelraVik.OptiC3.Cameras;
using PelraVik.OptiC3.Rendita;
using PelraVik.OptiC3.Shared;
using evdaro.Assorted;
using evdaro.Competition;
using evdaro.Logging;
using Screens.Assorted;

namespace PelraVik.OptiC3
{
	public class OptiC3 : INotifyPropertyChanged
	{
		/// <summary>
		/// May be null, in which case OnPropertyChanged raises PropertyChanged directly on the
		/// caller's thread.
		/// </summary>
		internal ISynchronizeInvoke synchronizationObject;
		private readonly SoftwareTypes softwareType;

        private OptiC3Settings _settings;

		public OptiC3Settings Settings
		{
			get { return _settings; }
			set { _settings = value; }
		}
        private Logging _log;

		public Logging Log
		{
			get { return _log; }
			set { _log = value; }
		}

		private ImageReader _imageReader;

		public ImageReader ImageReader
		{
			get { return _imageReader; }
			set { _imageReader = value; }
		}

		/// <summary>
		/// Turns a raw byte buffer into event args; when the caller passes none, the constructor
		/// substitutes a lambda that wraps the bytes in a new ImageAndDataReceivedEventArgs.
		/// </summary>
		internal Func<byte[], ImageAndDataReceivedEventArgs> funcForGeneratingEventArgs;

		public OptiC3(ISynchronizeInvoke synchronizationObject, OptiC3Settings settings, Logging log, SoftwareTypes softwareType, Func<byte[], ImageAndDataReceivedEventArgs> funcForGeneratingEventArgs = null)
		{
			this.synchronizationObject = synchronizationObject;

            if (funcForGeneratingEventArgs == null)
                funcForGeneratingEventArgs = bytes => new ImageAndDataReceivedEventArgs(bytes);

            this.funcForGeneratingEventArgs = funcForGeneratingEventArgs;

			Settings = settings;
			Log = log;
			this.softwareType = softwareType;

			// Settings is assigned and the three collaborators are created before the watchdog
			// thread starts, because the loop reads Settings.QueryDeviceInfo and calls Timing and
			// WebSocket on its first pass.
			Timing = new Timing(this);
			WebSocket = new WebSocket(this);
			
			ImageReader = new ImageReader(this);
			ImageReader.ImageAndDataReceived += ImageReaderOnImageAndDataReceived;

			// No reference to this thread is kept, and the loop has no exit condition, so it ends
			// only through a ThreadAbortException or process exit; IsBackground keeps it from
			// holding the process open.
			new Thread(() =>
			{
            while (true)
            {
                try
                {
                    // When device info is queried, each pass sleeps 500 ms plus 1000 ms, so the
                    // cycle is about 1.5 s plus the time of the calls.
                    if (Settings.QueryDeviceInfo)
                    {
                        Timing.QueryDeviceInfo();
                        Thread.Sleep(500);
                    }

                    Timing.EnsureConnected();
                    WebSocket.EnsureConnected();

                    Thread.Sleep(1000);
                }
                catch(ThreadAbortException) { break; }
                catch(Exception) { Thread.Sleep(1000); }
			}
			}){IsBackground = true}.Start();
        }

		#region Connection, reading, disposing
        /// <summary>
        /// StartDeviceIdentificationListener reloads Timing.Settings before connecting, so changes
        /// made to the settings since the last connect are picked up.
        /// </summary>
        public void Connect()
		{
			StartDeviceIdentificationListener();
			ConnectToWebsocket();
			StartReader();
		}

        public void Disconnect()
		{
			StopReader();
			DisconnectFromWebsocket();
			StopDeviceIdentificationListener();
		}

        /// <summary>
        /// Both frame-rate properties return 0 while ImageReader is null.
        /// </summary>
        public int FramesPerSecond => ImageReader?.FramesPerSecond ?? 0;

        public int ExpectedFramesPerSecond => ImageReader?.ExpectedFramesPerSecond ?? 0;

        private string _macAddress;

        public string MacAddress
        {
	        get { return _macAddress; }
	        set
	        {
		        _macAddress = value;
		        OnPropertyChanged(nameof(MacAddress));
	        }
        }

        private string _serialNumber;

        public string SerialNumber
        {
	        get { return _serialNumber; }
	        set
	        {
		        _serialNumber = value;
		        OnPropertyChanged(nameof(SerialNumber));
	        }
        }

		public event EventHandler<EventArgs> SettingsChanged;

		/// <summary>
		/// Unlike MacAddress and SerialNumber, setting this raises no PropertyChanged, so bound
		/// views are not told of a new value.
		/// </summary>
		private int? _boardTemperature;

		public int? BoardTemperature
		{
			get
			{
				return _boardTemperature;
			}
			set
			{
				_boardTemperature = value;
			}
		}

		internal void OnSettingsChanged()
		{
			// Passes null as the event args, so handlers must not read e.
			this.SettingsChanged.OnEvent(this, null);
		}
		/// <summary>
		/// Calls StopReader first, so a start always follows a stop whether or not the reader was
		/// already running.
		/// </summary>
		public void StartReader()
		{
			StopReader();
            ImageReader.Start();
		}

		public event EventHandler<ImageAndDataReceivedEventArgs> ImageAndDataReceived;

		/// <summary>
		/// Re-raises the reader's event with this instance as the sender and the same args object.
		/// </summary>
		private void ImageReaderOnImageAndDataReceived(object sender, ImageAndDataReceivedEventArgs e)
		{
			ImageAndDataReceived.OnEvent(this, e);
		}

		public void StopReader()
        {
			ImageReader.Stop();
		}
		#endregion
		

		#region Websocket
		private WebSocket _webSocket;

		public WebSocket WebSocket
		{
			get { return _webSocket; }
			set { _webSocket = value; }
		}

		/// <summary>
		/// Disconnects first, so calling it repeatedly yields a fresh connection instead of
		/// stacking calls on an open one.
		/// </summary>
		internal void ConnectToWebsocket()
		{
			DisconnectFromWebsocket();
			WebSocket.Connect();
		}
		private void DisconnectFromWebsocket()
		{
			WebSocket.Disconnect();
		}
        /// <summary>
        /// Stops streaming, waits 500 ms, runs the action, then restarts streaming only if
        /// startAfterwards is true. If the action throws, the exception propagates and the restart
        /// is skipped.
        /// </summary>
        public void ApplyWhileStreamingIsStopped(Action action, bool startAfterwards)
        {
            WebSocket.StopStreaming();
            Thread.Sleep(500);

            action.Invoke();
            
            if (startAfterwards)
            {
                WebSocket.StartStreaming();
            }
        }

        public void SetPreviewInterval(int interval)
        {
            Settings.ManualPreviewImageInterval = interval;
            WebSocket.SetFramesInterval(interval);
        }

        public long RequestFrames(Time timestamp, DateTime date, Time rewindTime)
        {
	        return WebSocket.RequestFrames(timestamp, date, rewindTime);
        }
		#endregion
		#region Control commands

        /// <summary>
        /// The control commands that follow share one order: Settings is updated before the
        /// WebSocket call, so if the send throws, Settings already holds the new value.
        /// </summary>
        public void SetRotation(Rotations rotate)
        {
            Settings.Rotation = rotate;
            WebSocket.SetRotation(rotate);
        }

        public void SetGamma(Gammas gamma)
        {
            Settings.Gamma = gamma;
            WebSocket.SetGamma(gamma);
        }

        public void SetImageQuality(int quality)
        {
            Settings.ImageQuality = quality;
            WebSocket.SetImageQuality(quality);
        }

        /// <summary>
        /// Stores both the auto flag and the gain value, even when auto is true.
        /// </summary>
        public void SetGain(bool auto, int gain)
        {
            Settings.AutoGain = auto;
            Settings.Gain = gain;
            WebSocket.SetGain(auto, gain);
        }

        public void SetBinning(bool enabled)
        {
            Settings.Binning = enabled;
            WebSocket.SetBinning(enabled);
        }

        public void SetLinerateDoubling(bool enabled)
        {
	        Settings.LinerateDoubling = enabled;
	        WebSocket.SetLinerateDoubling(enabled);
        }

        public void SetLinescanRate(int newValue)
        {
            Settings.LinescanRate = newValue;
            WebSocket.SetLinescanRate(newValue);
        }

        public void SetOutputFormat(OutputFormats outputFormat)
        {
            Settings.OutputFormat = outputFormat;
            WebSocket.SetOutputFormat(outputFormat);
        }

		internal void SetImageSharpening(int sharpening)
		{
			Settings.ImageSharpening = sharpening;
			WebSocket.SetImageSharpening(sharpening);
		}
		
		internal void SetNoiseReduction(bool enabled)
		{
			Settings.NoiseReduction = enabled;
			WebSocket.SetNoiseReduction(enabled);
		}

		public void SetFlickerReduction(bool enabled)
		{
			Settings.FlickerReduction = enabled;
			WebSocket.SetFlickerReduction(enabled);
		}

		internal void SetBrightness(int brightness)
		{
			Settings.Brightness = brightness;
			WebSocket.SetBrightness(brightness);
		}
		
		internal void SetAutoIris(bool enabled)
		{
			Settings.AutoIris = enabled;
			WebSocket.SetAutoIris(enabled);
		}

        internal void SetAutoShutter(bool enabled)
        {
	        Settings.AutoShutter = enabled;
	        WebSocket.SetAutoShutter(enabled);
        }

        public void SetAutoExposure(bool enable)
        {
	        Settings.AutoExposure = enable;
	        WebSocket.SetAutoExposure(enable);
        }
        #endregion

		#region Timing
		private Timing _timing;

		public Timing Timing
		{
			get { return _timing; }
			set { _timing = value; }
		}
		/// <summary>
		/// Timing.Settings is rebuilt from GetTimingSettings(this) on each connect instead of being
		/// reused.
		/// </summary>
		private void StartDeviceIdentificationListener()
		{
			this.Timing.Settings = Timing.GetTimingSettings(this);
			this.Timing.Connect();
		}
		private void StopDeviceIdentificationListener()
		{
			this.Timing.Disconnect();
		}
		#endregion

		#region Licensing
		public event EventHandler<EventArgs> CameraLicensesChanged;

		private CameraLicense _licensedFeatures;

		public CameraLicense LicensedFeatures
		{
			get { return _licensedFeatures; }
			private set { _licensedFeatures = value; }
		}


		/// <summary>
		/// The Is*Licensed properties are computed from LicensedFeatures and have no setters, so a
		/// PropertyChanged is raised for each of them by hand. CameraLicensesChanged is then
		/// invoked directly on the calling thread, not through synchronizationObject.
		/// </summary>
		public void SetCameraLicenses(CameraLicense license)
		{
			LicensedFeatures = license;
			OnPropertyChanged(nameof(IsMotionDetectionLicensed));
			OnPropertyChanged(nameof(IsBinningLicensed));
			OnPropertyChanged(nameof(IsLineRateDoublingLicensed));
			OnPropertyChanged(nameof(IsWtnLicensed));
			OnPropertyChanged(nameof(IsMotorzoomLicensed));
			OnPropertyChanged(nameof(IsHiResLicensed));
			OnPropertyChanged(nameof(IsHighSpeedLicensed));
            
			CameraLicensesChanged?.Invoke(this, new EventArgs());
        }

		public bool IsMotionDetectionLicensed => IsFeatureLicensed(CameraFeatures.MotionDetection);
        /// <summary>
        /// Binning is gated by the ExtremeLux feature flag.
        /// </summary>
        public bool IsBinningLicensed => IsFeatureLicensed(CameraFeatures.ExtremeLux);
        public bool IsLineRateDoublingLicensed => IsFeatureLicensed(CameraFeatures.LineDoubling);
        public bool IsWtnLicensed => IsFeatureLicensed(CameraFeatures.WirelessTimingNetwork);
        public bool IsMotorzoomLicensed => IsFeatureLicensed(CameraFeatures.Motorzoom);
        public bool IsHiResLicensed => IsFeatureLicensed(CameraFeatures.HiRes);
        public bool IsHighSpeedLicensed => IsFeatureLicensed(CameraFeatures.HighSpeedVideo);

        /// <summary>
        /// Returns false while no license has been set.
        /// </summary>
        public bool IsFeatureLicensed(CameraFeatures feature)
        {
	        return LicensedFeatures?.IsFeatureLicenses(feature) ?? false;
        }
        #endregion

        #region Motion detection

        public event EventHandler<MotionDetectionChangedEventArgs> MotionDetectionChanged;

        /// <summary>
        /// Unlike the other OnEvent calls in this class, this one also passes
        /// synchronizationObject.
        /// </summary>
        public void OnMotionDetectionChanged(bool isMotionDetected, Time time)
        {
	        MotionDetectionChanged.OnEvent(this, new MotionDetectionChangedEventArgs
	                                             {
		                                             IsMotionDetected = isMotionDetected,
		                                             Time = time
	                                             }, synchronizationObject);
        }
        #endregion

        public void SetLineOffset(int offset)
        {
	        // Integer division truncates toward zero, so the offset is made even by rounding
	        // toward zero: 7 becomes 6 and -7 becomes -6. The rounded value is what both Settings
	        // and the camera receive.
	        offset = offset / 2 * 2;
	        Settings.LineOffset = offset;
	        WebSocket.SetLineOffset(offset);
        }

        public void SetMotionDetectionBottom(int pixel)
        {
            Settings.MotionDetectionPixelBottom = pixel;
            WebSocket.SetMotionDetectionBottom(pixel);
        }

        public void SetMotionDetectionTop(int pixel)
        {
            Settings.MotionDetectionPixelTop = pixel;
            WebSocket.SetMotionDetectionTop(pixel);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local so that a subscriber removed on another thread cannot
        /// null it between the check and the call. ISynchronizeInvoke.Invoke runs the handler
        /// synchronously on the object's thread and blocks the caller until it returns.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
	        var handler = PropertyChanged; if (handler == null) return;

	        var ep = new PropertyChangedEventArgs(propertyName);
	        if (synchronizationObject != null) synchronizationObject.Invoke(handler, new object[] { this, ep });
	        else                               handler(this, ep);
        }
    }
}
