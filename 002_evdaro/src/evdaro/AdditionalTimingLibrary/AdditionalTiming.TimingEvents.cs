/*
 * Tracks the Timing port's connection state and, for a RaceResult system, sends the login commands
 * once the port opens. It also opens the settings, debug, log and test dialogs and forwards the
 * windspeed mode and device count. WPF dialogs are tied to the host's WinForms form through
 * GetOwnerForm, which picks the first open form whose name contains "Main", or else the first open
 * form.
 */
#region Using statements

using System;
using System.Windows.Forms;
using System.Windows.Interop;
using evdaro.AdditionalTimingLibrary.OptiExchange;
using evdaro.Communication;
using evdaro.Communication.Timing.RaceResult;

#endregion

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    ///     Provides connectivity and events for Daldemex-timers TimyOne or SpeedOne.
    /// </summary>
    public partial class AdditionalTiming
    {
        /// <summary>
        ///     Occures when the communication port's connection state has changed.
        /// </summary>
        public event EventHandler<PortConnectionStateChangedEventArgs> TimingConnectionStateChanged;

        internal void OnTimingPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            // Login runs only on an Open state with a RaceResult device. The state is then saved
            // to Settings, and the constructor reads it to reconnect Timing at the next start when
            // it was Open.
            if (e.ConnectionState == ConnectionStates.Open && Timing.TimingSettings.Device == evdaro.Communication.Timing.Devices.RaceResult_RaceResultSystem)
            {
                OnTimingConnected();
            }
            Settings.LastTimingPortConnectionState = e.ConnectionState;
            TimingConnectionStateChanged?.Invoke(this, e);
        }

        internal void OnTimingConnected()
        {
            RaceResultSystem.lastTimeReceived = DateTime.Now;

            var raceResultVersion = string.IsNullOrEmpty(Settings.RaceResultVersion) ? "5.0.1.1" : Settings.RaceResultVersion;
            Timing.SendEncapsulated("<ECHOENCAPSULATED_NETWORKVERSION>" + raceResultVersion);
            OptiExchange.RaiseLogEvent(LogLevels.Error, "Anmeldung am Timingsystem... Softwareversion: " + raceResultVersion, null);
            Timing.SendEncapsulated("<ECHOENCAPSULATED_OPTICOUTPUTFORMAT>");
            OptiExchange.RaiseLogEvent(LogLevels.Error, $"Anfrage von Optionale Timingoutputformate für iDCam.", null);
        }

        private static Form GetOwnerForm()
        {
            // Returns null only when no form is open. With forms open but none whose name contains
            // "Main", the first open form becomes the owner.
            var owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            if (owner == null)
            {
                return null;
            }
            foreach (Form openForm in Application.OpenForms)
            {
                if (openForm.Name.Contains("Main"))
                {
                    owner = openForm;
                    break;
                }
            }
            return owner;
        }

        internal static void SetOwnerForOpenForms(System.Windows.Window window)
        {
            Form ownerForm = GetOwnerForm();
            if (ownerForm == null)
            {
                return;
            }
            // Setting Owner on the interop helper makes the WinForms form the owner of the WPF
            // window, so the window stays above it. The helper object itself is not kept.
            WindowInteropHelper platformServicesWindow = new WindowInteropHelper(window)
            {
                Owner = ownerForm.Handle
            };
            // The tool-window style is applied only when an owner was found. Without open forms
            // the window keeps its style and has no owner.
            window.WindowStyle = System.Windows.WindowStyle.ToolWindow;
        }

        /// <summary>
        /// Gives the WPF window the icon of the host's main form, if a form is open.
        /// </summary>
        internal static void ApplyWindowIcon(System.Windows.Window window)
        {
            var icon = GetOwnerForm()?.Icon;
            if (icon != null)
            {
                window.Icon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        ///     Shows the communication settings dialog.
        /// </summary>
        public void ShowSettings()
        {
            var window = new AtlSettingsWindow(this);
            SetOwnerForOpenForms(window);
            window.ShowDialog();
        }

        public void ShowSettingsWindow()
        {
            var window = new ExpertSettingsWindow(this);
            window.ShowIdCamInstanceSettings = true;
            SetOwnerForOpenForms(window);
            window.ShowDialog();
        }

        /// <summary>
        ///     Shows the debug window.
        /// </summary>
        public void ShowDebugWindow()
        {
            var window = new DebugWindow(this);
            SetOwnerForOpenForms(window);
            window.ShowDialog();
        }

        /// <summary>
        ///     Shows the TimyUsbtester window.
        /// </summary>
        public void ShowTimyUsbWindow()
        {
            // Unlike the other dialogs, this one gets no owner.
            evdaro.Communication.Timing.Usb.TestUi testUi = new evdaro.Communication.Timing.Usb.TestUi(TimyUsb);
            testUi.ShowDialog();
        }

        /// <summary>
        ///     Shows the timing logwindow.
        /// </summary>
        public void ShowTimingWindow()
        {
            var window = new evdaro.Communication.Wpf.CommunicationWindow(Timing, "Timing Log");
            SetOwnerForOpenForms(window);
            window.ShowDialog();
        }

        /// <summary>
        ///     Gets the number of connected devices.
        /// </summary>
        public int CountConnectedTimys
        {
            get { return TimyUsb.CountConnectedDevices; }
        }

        /// <summary>
        /// Setzt den Messmodus für alle Windspeed Sensoren
        /// </summary>
        public void SetWindspeedMode(evdaro.Communication.Timing.Windspeed.MeasurementModes mode)
        {
            // Both windspeed devices receive the same mode, the Timy device first.
            timyWindspeed.SetMeasurementMode(mode);
            timetronicWindspeed.SetMeasurementMode(mode);
        }
    }
}
