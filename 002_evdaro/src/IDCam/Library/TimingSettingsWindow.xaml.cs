using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using evdaro.Communication.Timing;
using evdaro.Settings;
using evdaro.Communication.Timing.Usb;
using System.Windows.Input;

using Strings = IDCam.Localization.Strings;
using ul = IDCam.ApplicationVersion;

namespace IDCam.Library
{
	/// <summary>
	/// Interaction logic for TimingSettingsWindow.xaml
	/// </summary>
	public partial class TimingSettingsWindow : Window
	{
		/// <summary>
		/// Liefert oder setzt den CameraManager
		/// </summary>
		CameraManager cameraManager;

		/// <summary>
		/// Beschreibt, ob die Settingsgeändert worden sind und benötigt werden
		/// </summary>
		bool settingsChanged;

		/// <summary>
		/// Initialisiert einen neue Instanz eine Anwendung
		/// </summary>
		public TimingSettingsWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initialisierung
		/// </summary>
		/// <param name="cameraManager">Kameramanager</param>
		public TimingSettingsWindow(CameraManager cameraManager)
		{
			// The supported device list is global and must be set before InitializeComponent, so
			// the timing controls created there already see it.
			SupportedTimingDeviceFacade.GlobalSupportedDevices = new List<Devices>()
			{
				Devices.Daldemex_Comet_Memotimer,
				Devices.Daldemex_Comet_Stopwatch,
				Devices.Daldemex_S3,
				Devices.Daldemex_S4_Channel,
				Devices.Daldemex_Tdc_4000,
				Devices.Daldemex_Tdc_8000,
				Devices.Daldemex_Tdc_8000_Speed,
				Devices.Daldemex_Timy_Backup,
				Devices.Daldemex_Timy_PCTimer,
				Devices.Daldemex_Timy_Speed,
				Devices.Daldemex_Timy_Stopwatch,
				Devices.Daldemex_Timy_TrackTimer,
				Devices.Daldemex_SelftimerSF3,
				Devices.Daldemex_Mt1,
				Devices.evdaro_TransponderManager,
				Devices.MyLaps_Orbits,
				Devices.MyLaps_P3Protocol,
				Devices.TagHeuer_ChronelecDecoder,
				Devices.TagHeuer_Cp540,
				Devices.RaceResult_RaceResultSystem,
				Devices.MyLaps_ToolkitTcpIpExporter,
				Devices.DigitechTiming_Master,
				Devices.evdaro_SerialHandshake,
				Devices.Macsha_All4One,
				Devices.Microgate_Rei2
			};

			this.cameraManager = cameraManager;
			// DataContext is set before InitializeComponent so that bindings resolve against the
			// timing settings as soon as they are created.
			this.DataContext = cameraManager.Timing.Settings;
			InitializeComponent();
      
      // The dongle version swaps the simple device control for the full multi-device control.
      if (cameraManager.ApplicationVersion.CurrentApplicationVersion == ul.ApplicationVersions.Professional_Dongle)
      {
        multipleSimpleTimingControls.Visibility = System.Windows.Visibility.Collapsed;
        multipleTimingControls.Visibility = System.Windows.Visibility.Visible;
      }
		}

		/// <summary>
		/// Beim Laden
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Argumente</param>
		void TimingSettingsWindow_Loaded(object sender, RoutedEventArgs e)
		{
		}

		/// <summary>
		/// Beim drücken auf den OK-Button
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Argumente</param>
		void Buttonok_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
    
		/// <summary>
		/// Beim Schliessen
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Argumente</param>
		void TimingSettingsWindow_Closing(object sender, CancelEventArgs e)
		{
			// Settings are saved before reconnecting, so Connect and the Timy USB restart work
			// with the values from this dialog. This runs on every close, whether through OK or
			// the window's close button.
			cameraManager.PersistSettings();

      // Without an activated free key, only Daldemex devices are allowed, so the user is warned about
      // any other device.
      if (cameraManager.ApplicationVersion.FreekeyActivated == false)
      {
        if (cameraManager.Timing.TimingPort.AllArePelraVikDevice == false)
        {
          MessageBox.Show(Strings.TimingNotPossibleInNamelessVersion,
            Strings.Timing_Title,
            MessageBoxButton.OK, MessageBoxImage.Warning);
        }
      }
			if (settingsChanged)
			{
				// The hint is shown only when a device was added or removed in this dialog.
				MessageBox.Show(Strings.TimingChangeHint,
					Strings.Hint,
					MessageBoxButton.OK, MessageBoxImage.Information);
			}

			cameraManager.Timing.Connect();

			if (!cameraManager.Settings.Timing.TimyUsb.Enabled)
			{
				cameraManager.Timing.TimyUsb.Stop();
			}
			else
			{
				// A running Timy USB connection is stopped and started again with a 500 ms pause,
				// so changed settings take effect.
				cameraManager.Timing.TimyUsb.Stop();
				System.Threading.Thread.Sleep(500);
				cameraManager.Timing.TimyUsb.Start();
			}
		}

		/// <summary>
		/// Beim klicken auf die zus. Einstellungen
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Argumente</param>
		void MoreSettingsLinkLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			BaseSettings.ShowDialog(cameraManager.Settings.Timing, "");
		}

		/// <summary>
		/// Beim hinzufügen oder entfernen eines Geräts
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">Argumente</param>
		void Controls_DeviceAddedOrRemoved(object sender, EventArgs e)
		{
			// Only sets the flag for the hint on close; the device list itself is handled by the
			// controls.
			settingsChanged = true;
		}
	}
}
