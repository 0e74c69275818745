/*
 * Starts the application and holds its shared state. Startup shows a splash image chosen by
 * install path, hooks assembly resolution, creates the data and log folders, starts logging, loads
 * settings, then applies the language and sleep options. On exit the settings are saved and the
 * camera manager is stopped. CreateEvaluationMarker has the user edit a marker for the selected
 * frame, stores it, announces it on transponder-manager timing ports and hands it to
 * SendFrameWithEvaluationMarker, which sends the selected camera frames over the communication
 * port. CameraManager must be set before OnExit or either marker method runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using evdaro.Assorted;
using evdaro.CameraCapture;
using evdaro.Communication.Network.WebSocket;
using evdaro.Communication.Timing.Usb;
using evdaro.Competition;
using evdaro.ExceptionHandling;
using evdaro.Logging;
using evdaro.Settings;
using evdaro.Wpf;
using IDCam.Packets;
using evdaro.Communication.Timing;

namespace IDCam
{
	internal partial class App : Application
	{
		internal SplashScreen splashScreen;

		internal string DataFolder { get; set; }

		/// <summary>
		/// The settings file, the layout and the window placement live in the data folder.
		/// </summary>
		internal string SettingsDirectory => DataFolder;

		internal string WindowPlacementFilename => Path.Combine(SettingsDirectory, "WindowPlacement.xml");

		internal Settings Settings { get; set; }

		internal WindowLayout Layout { get; set; }

		public CameraManager CameraManager { get; set; }

		public Logging Logging { get; set; }

		internal Capture StartupTasks { get; set; }

		public bool IsDaldemexVersion { get; set; }

		protected override void OnStartup(StartupEventArgs e)
		{
			// The check lower-cases the base directory and looks for "imagedetect".
			// AppContext.BaseDirectory is tried only when the AppDomain path does not match.
			IsDaldemexVersion = AppDomain.CurrentDomain.BaseDirectory.ToLower().Contains("imagedetect");
			if (!IsDaldemexVersion)
			{
				IsDaldemexVersion = AppContext.BaseDirectory.ToLower().Contains("imagedetect");
			}
			splashScreen = new SplashScreen(IsDaldemexVersion ? "Daldemex_Logo.png" : "idcam-RGB-Logo.cdr.png");
			splashScreen.Show(false);
			// The resolver is registered before base.OnStartup, so assembly loads during the rest
			// of startup already go through it.
			AppDomain.CurrentDomain.AssemblyResolve += App_CurrentDomain_AssemblyResolve;

			base.OnStartup(e);

			evdaro.Assorted.Environment.CheckIsSingleInstance(true);

			// The global handler is attached only without a debugger, so exceptions still break
			// into the debugger while debugging.
			if (!System.Diagnostics.Debugger.IsAttached)
			{
				ExceptionHandler.Attach();
			}

			System.Windows.Forms.Application.EnableVisualStyles();
			// CommonDocuments is the public documents folder, so every user of the machine shares
			// these settings, logs and competitions.
			DataFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), "ID-Cam");
			if (!Directory.Exists(DataFolder))
			{
				Directory.CreateDirectory(DataFolder);
			}
			var logDirectory = Path.Combine(DataFolder, "Logs");
			if (!Directory.Exists(logDirectory))
			{
				Directory.CreateDirectory(logDirectory);
			}

			Logging = new Logging(new SynchronizeInvokeWrapper(Dispatcher), logDirectory, "IDCam", true);
			LoadSettings();
			// This has to follow LoadSettings, because Settings is null until then.
			evdaro.Assorted.Environment.SetLanguage(Settings.Language);

			StartupTasks = new Capture();
			if (Settings.PreventSystemFromSleeping)
			{
				evdaro.Assorted.Environment.PreventSystemToSleep();
			}
		}

		private Assembly App_CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// The DaldemexTimy resolver is tried first; the fallback handles only what it returns null
			// for.
			var assembly = DaldemexTimy.ResolveAssembly(sender, args);
			if (assembly != null)
			{
				return assembly;
			}
			return evdaro.Assorted.Environment.AssemblyResolveForObfuscation(sender, args);
		}

		private void LoadSettings()
		{
			var settingsLocation = Path.Combine(DataFolder, "IDCamSettings.xml");
			Settings = XMLSettings.LoadFromFile<Settings>(settingsLocation, null, null);
			// A missing camera list becomes an empty array, so code that reads Settings.Cameras
			// can enumerate it without a null check.
			if (Settings.Cameras == null)
			{
				Settings.Cameras = new CameraCaptureSettings[] { };
			}
			if (String.IsNullOrEmpty(Settings.CompetitionLocation))
			{
				Settings.CompetitionLocation = Path.Combine(DataFolder, "Competitions");
			}
			// This runs for a user-configured location too, so a path that does not exist yet is
			// created rather than failing later.
			if (!Directory.Exists(Settings.CompetitionLocation))
			{
				Directory.CreateDirectory(Settings.CompetitionLocation);
			}
			// The static Current exposes the same instance to code that has no reference to App.
			IDCam.Settings.Current = Settings;
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);
			// The settings are saved before the cameras are stopped, so an exception from Stop
			// cannot lose them.
			Settings.Save();
			CameraManager.Stop();
		}

		internal void CreateEvaluationMarker(bool fromMatchingRecordMarker)
		{
			var frameMarker = CameraManager.Competition.SelectedFrameMarker;
			if (frameMarker == null)
			{
				return;
			}

			EditEvaluationMarkerWindow editEvaluationMarkerWindow;
			// With a matching record marker, the dialog starts from that marker's timestamp. It
			// falls back to the frame marker when the list is empty.
			if (fromMatchingRecordMarker)
			{
				var firstMatchingRecordMarker = frameMarker.MatchingRecordMarker.FirstOrDefault();
				if (firstMatchingRecordMarker != null)
					editEvaluationMarkerWindow = new EditEvaluationMarkerWindow(firstMatchingRecordMarker.Timestamp);
				else
					editEvaluationMarkerWindow = new EditEvaluationMarkerWindow(frameMarker);
			}
			else
				editEvaluationMarkerWindow = new EditEvaluationMarkerWindow(frameMarker);
			editEvaluationMarkerWindow.Owner = MainWindow;

			var result = editEvaluationMarkerWindow.ShowDialog();
			// ShowDialog returns bool?, so both false and null count as cancel, and nothing is
			// stored or sent.
			if (result != true)
			{
				return;
			}
			var marker = editEvaluationMarkerWindow.DataContext as EvaluationMarker;

			CameraManager.Competition.AddEvaluationMarker(marker);
			CameraManager.Competition.Save();
			CameraManager.UpdateCurrentFrame();

			foreach (var port in this.CameraManager.Timing.TimingPort.Ports)
			{
				if (port.TimingSettings.Device == Devices.evdaro_TransponderManager)
				{
					// The message reads "EVALUATION_MARKER:CHANNEL:<channel>:<bib>:<timestamp>",
					// with the timestamp at 1/10000 precision and trimmed rather than rounded.
					port.SendEncapsulated("EVALUATION_MARKER:CHANNEL:" + this.Settings.Timing.EvaluationMarkerChannel + ":" + marker.Bib + ":"+ marker.Timestamp.ToString(Precision.p1_10000, true, RoundingMode.Trim));
				}
			}
			SendFrameWithEvaluationMarker(marker);
		}

		/// <summary>
		/// Called without arguments, every marker field is null, Source is its default, the camera
		/// index is 0 and the point is (0,0). The timestamp always comes from the selected frame
		/// marker, not from the marker.
		/// </summary>
		internal void SendFrameWithEvaluationMarker(EvaluationMarker marker = null, int clickedCameraIndex = 0, System.Windows.Point clickedPoint = default(System.Windows.Point))
		{
			if (CameraManager.Competition.SelectedFrameMarker != null)
			{
				var frameWithEvaluationMarker = new FrameWithEvaluationMarker()
				{
					Competition = marker?.Competition,
					Description = marker?.Description,
					Source = marker?.Source ?? default(EvaluationSources),
					Heat = marker?.Heat,
					Bib = marker?.Bib,
					Lane = marker?.Lane,
					Speed = marker?.Speed,
					Touch = marker?.Touch,
					Transponder = marker?.Transponder,
					Runtime = marker?.Runtime,
					Channel = marker?.Channel,
          ClickedCameraIndex = clickedCameraIndex,
          ClickedPoint = clickedPoint,
          Timestamp = CameraManager.Competition.SelectedFrameMarker.Timestamp.ToTimeSpan()
        };
				// ToList iterates a copy, so changes to the selection during the loop do not break
				// enumeration. A null entry adds an empty array, so Bytes keeps one entry per
				// selected camera in order.
				foreach (var selectedFrameMarker in CameraManager.Competition.SelectedCameraFrameMarkers.ToList())
				{
					var bytes = selectedFrameMarker?.GetBytes() ?? new byte[] { };
					frameWithEvaluationMarker.Bytes.Add(bytes);
				}
				CameraManager.CommunicationPort.Send(frameWithEvaluationMarker);
			}
			else
			{
				// With no selected frame an empty packet is still sent.
				CameraManager.CommunicationPort.Send(new FrameWithEvaluationMarker() { });
			}
		}
	}
}
