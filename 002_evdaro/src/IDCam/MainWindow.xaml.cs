/*
 * Connects the main window to the application's CameraManager, turning its events into status-bar
 * and menu updates and user input into camera, recording and export actions. Window_Loaded creates
 * the layout and manager, subscribes to the manager's events, binds the port status items, starts
 * the manager and starts a 100 ms timer that refreshes the clock and runs a throttled disk-space
 * check. Key presses go through GetKeyboardMeaning and are dispatched to zoom, recording, playback
 * or marker actions, and remote packets repeat the zoom actions. Export handlers walk the current
 * competition's markers or frames and write each image either from database bytes or by copying
 * its file. Almost every handler reads m_Application, which is set only in Window_Loaded. Manager
 * events that may come from another thread reach the controls through Dispatcher.Invoke.
 */
using IDCam.Library;
using Microsoft.VisualBasic;
using SoftwareUpdate;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using evdaro.Assorted;
using evdaro.Communication;
using evdaro.Communication.Timing.Usb;
using evdaro.CameraCapture;
using evdaro.Competition;
using evdaro.UserInterface;
using evdaro.Wpf;
using ManagedUPnP;

namespace IDCam
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public bool DeleteLayoutWhenClosingForReset = false;
        /// <summary>
        /// Current App instance, assigned in Window_Loaded and null before that;
        /// SyncToNextImpulseMenuItem_Checked tests it because the checked state can change before
        /// loading.
        /// </summary>
        private App m_Application = null;
        /// <summary>
        /// MinValue makes the elapsed time on the first check very large, so the first disk check
        /// runs on the first timer tick once an interval is configured.
        /// </summary>
        private DateTime m_LastDiskSpaceCheck = DateTime.MinValue;
        /// <summary>
        /// Created only when UseGlobalKeyboardHook is set and null otherwise, which is why
        /// Window_Closing checks it before unhooking.
        /// </summary>
        private KeyboardListener m_KeyboardListener = null;
        /// <summary>
        /// True only while a left-button press that began on RecordingGrid is held, so MouseLeave
        /// stops a recording only when this grid started it.
        /// </summary>
        private bool m_IsMouseInGrid = false;


        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order here matters: the manager is built, its events are subscribed and the status
        /// items are attached before Start, so events raised during start-up reach these handlers.
        /// The default competition is initialised last.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_Application = Application.Current as App;
            m_Application.Layout = new WindowLayout();
            m_Application.CameraManager = new CameraManager(new SynchronizeInvokeWrapper(Dispatcher), m_Application.Settings, this, m_Application.Logging, m_Application.IsDaldemexVersion);
            // The pack URI resolves an icon resource in the application assembly, and the
            // IsDaldemexVersion flag picks which of the two icon names is used.
            Icon = new BitmapImage(new Uri("pack://application:,,,/" + (m_Application.CameraManager.IsDaldemexVersion ? "Daldemex" : "Evdaro") + ".ico", UriKind.Absolute));
            Title = m_Application.CameraManager.IsDaldemexVersion ? "DALDEMEX IDCam" : "evdaro IDCam";

            m_Application.CameraManager.RecordStateChanged += Manager_RecordStateChanged;

            // The 100 ms period matches the tenth-of-a-second precision of the clock label.
            // CheckDiskspace is called on every tick and throttles itself.
            DispatcherTimer dispatcherTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Start();


            m_Application.CameraManager.Synchronized += Manager_Synchronized;
            m_Application.CameraManager.ApplicationVersion.ApplicationVersionChanged += ApplicationVersion_ApplicationVersionChanged;
            m_Application.CameraManager.CompetitionLoading += Manager_CompetitionLoading;
            m_Application.CameraManager.CompetitionLoaded += Manager_CompetitionLoaded;

            // These status items are not kept in fields. Each one is handed a port, or a list of
            // ports, and the menu item that shows its state.
            new evdaro.Communication.Wpf.StatusBarItem(m_Application.CameraManager.Timing.TimingPort.Ports.Cast<evdaro.Communication.Communication>().ToList(), TimingMenuItem);
            new evdaro.Communication.Timing.Usb.Wpf.StatusBarItem(m_Application.CameraManager.Timing.TimyUsb, TimyUsbMenuItem);
            new evdaro.Communication.Wpf.StatusBarItem(m_Application.CameraManager.CommunicationPort, OptiMenuItem);
            new evdaro.Communication.Wpf.StatusBarItem(m_Application.CameraManager.ExchangePort, AxisExchangeMenuItem);
            new evdaro.Communication.Wpf.StatusBarItem(m_Application.CameraManager.DaldemexOutputPort, DaldemexOutputMenuItem);

            // Calls the change handler directly with the current version, so the license banner
            // and menu colours are correct before any change event fires. The handler ignores its
            // sender, so null is fine.
            ApplicationVersion_ApplicationVersionChanged(null, new ApplicationVersionChangedEventArgs { ApplicationVersion = m_Application.CameraManager.ApplicationVersion.CurrentApplicationVersion });

            m_Application.CameraManager.Start();

            // Setting IsChecked raises the menu item's Checked event. Otherwise the clock
            // background highlight is cleared here, and Manager_Synchronized clears it after a
            // sync.
            if (m_Application.Settings.SyncToNextImpulseAfterStartup)
            {
                SyncToNextImpulseMenuItem.IsChecked = true;
            }
            else
            {
                ClockLabel.ClearValue(BackgroundProperty);
            }

            // Compares lowercased names, so a machine named "ADMIN-PC" or the user "Admin" both
            // make the debug menu visible.
            DebugMenuItem.Visibility = System.Environment.MachineName.ToLower().StartsWith("admin") || System.Environment.UserName.ToLower() == "admin" ? Visibility.Visible : Visibility.Collapsed;

            // Subscribed after Start, so packets that arrive during Start are not handled here.
            m_Application.CameraManager.PacketReceived += CameraManager_PacketReceived;

            // Check the firewall rules for UPnP
            var firewallStatus = WindowsFirewall.UPnPPortsOpen;

            // A status value outside the enum throws here, and the remaining steps are skipped:
            // splash close, update check, keyboard hook and default competition.
            if (!Enum.IsDefined(typeof(WindowsFirewall.Status), firewallStatus))
            {
                throw new ArgumentOutOfRangeException();
            }

            // A status still in Checking is replaced by True before the firewall rules are
            // checked.
            if (firewallStatus == WindowsFirewall.Status.Checking)
            {
                WindowsFirewall.UPnPPortsOpen = WindowsFirewall.Status.True;
            }

            WindowsFirewall.CheckUPnPFirewallRules(null);
            // TimeSpan.Zero closes the splash screen at once, without a fade.
            m_Application.splashScreen.Close(TimeSpan.Zero);

            // The update check runs on the thread pool so loading is not delayed, and every
            // exception is swallowed so a failed check cannot affect the window.
            Task.Run(() =>
            {
                try
                {
                    new SoftwareUpdateService(m_Application.CameraManager.IsDaldemexVersion
                        ? SoftwareUpdateServiceSettings.ForDaldemex("IDCam")
                        : SoftwareUpdateServiceSettings.ForEvdaro("IDCam"))
                        .AutomaticallyCheckForUpdates();
                }
                catch (Exception)
                {
                }
            });

            // With the global hook, KeyboardListener_KeyDown gets keys even when the window is not
            // focused.
            if (m_Application.Settings.UseGlobalKeyboardHook)
            {
                m_KeyboardListener = new KeyboardListener();
                m_KeyboardListener.KeyDown += KeyboardListener_KeyDown;
            }

            m_Application.CameraManager.InitializeDefaultCompetition();
        }

        /// <summary>
        /// Demo versions show the purchase notice and always close. Other versions may be cancelled
        /// through the AskBeforeExit prompt, in which case none of the clean-up below runs.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_Application.CameraManager.ApplicationVersion.IsDemo)
            {
                MessageBox.Show(this, Translation.GetText("Please buy a license for this software or visit www.timing-software.example for more information."), Translation.GetText("IDCam"), MessageBoxButton.OK);
            }
            else
            {
                if (m_Application.Settings.AskBeforeExit)
                {
                    if (MessageBox.Show(Translation.GetText("IDCam stoppen?"), Translation.GetText("IDCam"), MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            m_Application.Layout.CloseLayout();

            WindowPlacement.SavePlacement(this, m_Application.WindowPlacementFilename);

            foreach (var camera in m_Application.CameraManager.Cameras)
            {
                camera.BaseSettings.GenerateBitmapSource = true;
            }

            // The handler is detached before Dispose so no hooked key reaches the window while it
            // closes.
            if (m_KeyboardListener != null)
            {
                m_KeyboardListener.KeyDown -= KeyboardListener_KeyDown;
                m_KeyboardListener.Dispose();
            }
        }

        /// <summary>
        /// Only ImpulseRecord is taken from the global hook. Window_PreviewKeyDown skips that
        /// meaning while the hook is active, so each press is processed once.
        /// </summary>
        private void KeyboardListener_KeyDown(object sender, RawKeyEventArgs e)
        {
            var key = m_Application.CameraManager.GetKeyboardMeaning(e.Key);

            if (key == KeyboardMeanings.ImpulseRecord)
            {
                m_Application.CameraManager.ProcessKeyboard(key);
            }
        }

        private void ShowApplicationVersion()
        {
            // Null becomes an empty string because Clipboard.SetText rejects null.
            var s = m_Application.CameraManager.ApplicationVersion.ToCombinedString() ?? "";

            MessageBox.Show(s);
            Clipboard.SetText(s);
        }

        /// <summary>
        /// Remote packets repeat the zoom keyboard actions on each frame control selected in the
        /// records window. Packet types not tested here are ignored.
        /// </summary>
        private void CameraManager_PacketReceived(object sender, object packet)
        {
            if (packet is IDCam.Packets.ResetZoom)
            {
                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                    frame.ResetZoom();
            }
            else if (packet is IDCam.Packets.SetZoom)
            {
                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                {
                    // The packet's ZoomIn flag picks the direction, and the same direction applies
                    // to every selected frame.
                    if ((packet as IDCam.Packets.SetZoom).ZoomIn)
                    {
                        frame.ZoomIn();
                    }
                    else
                    {
                        frame.ZoomOut();
                    }
                }
            }
            else if (packet is IDCam.Packets.MoveVisibleCameraDisplay)
            {
                var vcd = packet as IDCam.Packets.MoveVisibleCameraDisplay;

                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                    frame.OffsetScreen(vcd.Offset);
            }
        }

        /// <summary>
        /// Invoke runs the control updates on the window's thread, whichever thread raises the
        /// event. IsChecked mirrors the manager's SyncToNextImpulse, which may raise the item's
        /// Checked or Unchecked event.
        /// </summary>
        private void Manager_Synchronized(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                ClockLabel.ClearValue(BackgroundProperty);
                SyncToNextImpulseMenuItem.IsChecked = m_Application.CameraManager.SyncToNextImpulse;
            });
        }

        /// <summary>
        /// SourceInitialized comes before Loaded, so m_Application is still null here. The
        /// placement is restored through Application.Current before the window first appears.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            WindowPlacement.LoadPlacement(this, (Application.Current as App).WindowPlacementFilename);
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The menu header is the translated enum name. Each known version sets the status item,
        /// the header colour and the license banner; for example, Demo gives a salmon header and
        /// shows "License is missing". Any other value leaves the previous colours and banner as
        /// they were.
        /// </summary>
        private void ApplicationVersion_ApplicationVersionChanged(object sender, ApplicationVersionChangedEventArgs e)
        {
            CurrentApplicationVersionMenuItem.Header = Translation.GetText(e.ApplicationVersion.ToString());

            switch (e.ApplicationVersion)
            {
                case ApplicationVersion.ApplicationVersions.Evaluation:
                    {
                        evdaroStatusBarItem.Visibility = Visibility.Collapsed;
                        CurrentApplicationVersionMenuItem.ClearValue(BackgroundProperty);
                        LicenseBorder.Visibility = Visibility.Visible;
                        LicenseTextBlock.Text = Translation.GetText("Lizenz fehlt");
                        break;
                    }

                case ApplicationVersion.ApplicationVersions.Demo:
                    {
                        evdaroStatusBarItem.Visibility = Visibility.Collapsed;
                        CurrentApplicationVersionMenuItem.Background = new SolidColorBrush(Colors.Salmon);
                        LicenseBorder.Visibility = Visibility.Visible;
                        LicenseTextBlock.Text = Translation.GetText("License is missing");
                        break;
                    }

                case ApplicationVersion.ApplicationVersions.Professional_Dongle:
                    {
                        evdaroStatusBarItem.Visibility = Visibility.Visible;
                        CurrentApplicationVersionMenuItem.Background = new SolidColorBrush(Colors.LightGreen);
                        LicenseBorder.Visibility = Visibility.Collapsed;
                        break;
                    }

                case ApplicationVersion.ApplicationVersions.Daldemex_Camera:
                    {
                        evdaroStatusBarItem.Visibility = Visibility.Collapsed;
                        CurrentApplicationVersionMenuItem.Background = new SolidColorBrush(Colors.LightGreen);
                        LicenseBorder.Visibility = Visibility.Collapsed;
                        break;
                    }
            }

            // The tooltip is set for every version, including the licensed ones.
            LicenseBorder.ToolTip = m_Application.CameraManager.ApplicationVersion.InvalidReason;
        }

        /// <summary>
        /// Maps the connection state to the timing item's colour: green for connected, orange for
        /// connecting, salmon for disconnected. Other states keep the current colour.
        /// </summary>
        private void ApplicationVersion_TimingConnectionStateChanged(object sender, enumConnectionState e)
        {
            switch (e)
            {
                case enumConnectionState.Connected:
                    {
                        TimingMenuItem.Background = new SolidColorBrush(Colors.LightGreen);
                        break;
                    }

                case enumConnectionState.Connecting:
                    {
                        TimingMenuItem.Background = new SolidColorBrush(Colors.Orange);
                        break;
                    }

                case enumConnectionState.Disconnected:
                    {
                        TimingMenuItem.Background = new SolidColorBrush(Colors.Salmon);
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows the number of connected devices, and the item turns salmon exactly when that count
        /// is 0.
        /// </summary>
        private void ApplicationVersion_TimyUsbDevicesChanged(object sender, DeviceChangedEventArgs e)
        {
            TimyUsbMenuItem.Content = Translation.GetText("evdaro Camera-Timy: {0}", m_Application.CameraManager.Timing.TimyUsb.CountConnectedDevices.ToString());
            TimyUsbMenuItem.Background = new SolidColorBrush(m_Application.CameraManager.Timing.TimyUsb.CountConnectedDevices == 0 ? Colors.Salmon : Colors.LightGreen);
        }

        /// <summary>
        /// Colours the item the same way as the timing state. The connected-client count text is
        /// refreshed on every state change, whatever the state.
        /// </summary>
        private void CommunicationPort_ConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            switch (e.ConnectionState)
            {
                case enumConnectionState.Connected:
                    {
                        OptiMenuItem.Background = new SolidColorBrush(Colors.LightGreen);
                        break;
                    }

                case enumConnectionState.Connecting:
                    {
                        OptiMenuItem.Background = new SolidColorBrush(Colors.Orange);
                        break;
                    }

                case enumConnectionState.Disconnected:
                    {
                        OptiMenuItem.Background = new SolidColorBrush(Colors.Salmon);
                        break;
                    }
            }

            OptiMenuItem.Content = Translation.GetText("OPTI: {0}", m_Application.CameraManager.CommunicationPort.ConnectedClientsCount.ToString());
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The clock is shown to a tenth of a second, with extra digits trimmed rather than
            // rounded.
            ClockLabel.Content = Clock.CurrentTime.ToString(Precision.p1_10, true, RoundingMode.Trim);

            CheckDiskspace();
        }

        /// <summary>
        /// Checks free space on the drive that holds the competition's settings file, at most once
        /// per configured interval. Exceptions are swallowed so a failing drive query cannot escape
        /// the timer tick.
        /// </summary>
        private void CheckDiskspace()
        {
            try
            {
                // A zero or negative interval turns the check off.
                if (m_Application.Settings.CheckDiskspaceInterval != null && m_Application.Settings.CheckDiskspaceInterval.TotalSeconds > 0)
                {
                    // The interval is cut to whole seconds. For example, 90.7 s becomes 90, so the
                    // check runs once 90 seconds have passed since m_LastDiskSpaceCheck.
                    if ((DateTime.Now - this.m_LastDiskSpaceCheck).TotalSeconds >= (long)m_Application.Settings.CheckDiskspaceInterval.TotalSeconds)
                    {
                        if (m_Application.CameraManager.Competition != null)
                        {
                            var drive = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(m_Application.CameraManager.Competition.SettingsFilename));
                            // Bytes are converted to megabytes. For example, 2 147 483 648 bytes
                            // gives 2048 MB, which the warning shows as "2.0" GB.
                            var free = drive.AvailableFreeSpace / 1024f / 1024f;

                            if (free <= m_Application.Settings.CheckDiskspaceWarningBelowMegabytes)
                            {
                                // The timestamp is set before the modal box opens. MessageBox.Show
                                // runs a nested dispatcher loop in which timer ticks keep firing,
                                // and without this each tick could open another warning.
                                this.m_LastDiskSpaceCheck = DateTime.Now;
                                MessageBox.Show($"Es sind noch {free / 1024f:0.0#} GB Speicherplatz verfübar.\n\nBitte nehmen Sie sobald wie möglich Kontakt mit der Sportwebseite auf.", "Warnung", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }

                        // The timestamp is also updated when there is enough space or no
                        // competition, so the next check again waits a full interval.
                        this.m_LastDiskSpaceCheck = DateTime.Now;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Besides updating the indicator, the new recording state is sent as a packet over the
        /// communication port.
        /// </summary>
        private void Manager_RecordStateChanged(object sender, RecordStateChangedEventArgs e)
        {
            RecordingGrid.Background = e.IsRecording ? new SolidColorBrush(Colors.LightGreen) : StatusBar.Background;
            RecordingTextBlock.Text = e.IsRecording ? Translation.GetText("Aufnahme läuft") : Translation.GetText("Aufnahme nicht aktiv");

            m_Application.CameraManager.CommunicationPort.Send(new IDCam.Packets.RecordingState { IsRecording = e.IsRecording });
        }

        private void SettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var settings = new EditSettings(m_Application.Settings);
            settings.ShowDialog();
        }

        private void SettingsWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var settings = new IDCamSettingsWindow(m_Application.CameraManager);
            settings.Owner = this;
            settings.ShowDialog();
        }

        private void TimingSettingsWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var settings = new TimingSettingsWindow(m_Application.CameraManager);
            settings.Owner = this;
            settings.ShowDialog();
        }

        /// <summary>
        /// Handled starts as true, so matched keys do not reach other controls. Only the None
        /// meaning, and the fallback while a text or combo box has focus, hand the key back to WPF.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;

            KeyboardMeanings key = m_Application.CameraManager.GetKeyboardMeaning(e);

            if (key == KeyboardMeanings.Help)
            {
                this.ShowHelpFile();
            }
            else if (key == KeyboardMeanings.ToggleAllowRecording)
            {
                this.ToggleAllowRecording();
            }
            else if (key == KeyboardMeanings.GainFocus)
            {
                this.m_Application.Layout.RecordsWindow.FocusElement.Focus();
            }
            else if (key == KeyboardMeanings.ZoomIn)
            {
                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                    frame.ZoomIn();
            }
            else if (key == KeyboardMeanings.ZoomOut)
            {
                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                    frame.ZoomOut();
            }
            else if (key == KeyboardMeanings.ResetZoom)
            {
                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                    frame.ResetZoom();
            }
            else if (key == KeyboardMeanings.Zoom2 || key == KeyboardMeanings.Zoom3 || key == KeyboardMeanings.Zoom4 || key == KeyboardMeanings.Zoom5)
            {
                foreach (var frame in m_Application.Layout.RecordsWindow.SelectedFrameControls)
                    frame.Zoom(key);
            }
            else if (key == KeyboardMeanings.Record)
            {
                m_Application.CameraManager.ProcessKeyboard(key);
            }
            else if (key == KeyboardMeanings.ImpulseRecord)
            {
                // With the global hook active, ImpulseRecord is left to KeyboardListener_KeyDown
                // so one press does not trigger twice.
                if (!m_Application.Settings.UseGlobalKeyboardHook)
                {
                    m_Application.CameraManager.ProcessKeyboard(key);
                }
            }
            else if (key == KeyboardMeanings.StartRecord)
            {
                // The manual endurance flag is set before StartRecord and cleared before
                // StopRecord, so the manager sees the mode already in effect during each call.
                m_Application.CameraManager.IsManualEnduranceRecording = true;

                m_Application.CameraManager.StartRecord(RecordMarker.RecordReasons.Manual, null, m_Application.Settings.TakeMemoryFramesWhenManuallyRecording);
            }
            else if (key == KeyboardMeanings.StopRecord)
            {
                m_Application.CameraManager.IsManualEnduranceRecording = false;

                m_Application.CameraManager.StopRecord();
            }
            else if (key == KeyboardMeanings.AddEvaluationMarker)
            {
                // Holding Left Shift asks for a single matching record marker, as does the
                // UseSingleMatchingRecordMarkerForAddNewEvaluationMarker setting.
                m_Application.CreateEvaluationMarker(m_Application.Settings.UseSingleMatchingRecordMarkerForAddNewEvaluationMarker || (Keyboard.IsKeyDown(Key.LeftShift)));
            }
            else if (key == KeyboardMeanings.PlayPause)
            {
                if (m_Application.CameraManager.Player.PlayMode == IDCam.Library.Player.PlayModes.Playing)
                {
                    m_Application.CameraManager.Player.Pause();
                }
                else
                {
                    m_Application.CameraManager.Player.Play();
                }
            }
            else if (key == KeyboardMeanings.None)
            {
                e.Handled = false;
            }
            else
            {
                // Any other meaning is processed unless a TextBox or ComboBox has focus, in which
                // case the key goes to that control. The early return means the version shortcut
                // below is checked only for the branches above and for None.
                if (this.HasAnyFocus)
                {
                    e.Handled = false;
                }
                else
                {
                    m_Application.CameraManager.ProcessKeyboard(key);
                }

                return;
            }

            // Ctrl+Shift+F12 needs the left Ctrl and left Shift keys to be held.
            if (e.Key == Key.F12 && Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift))
            {
                ShowApplicationVersion();
            }
        }

        /// <summary>
        /// The help PDF is chosen from the two-letter UI culture code. For example, de-CH gives
        /// HelpFileDe.pdf and fr-FR falls back to HelpFileEn.pdf, both in the application
        /// directory.
        /// </summary>
        private void ShowHelpFile()
        {
            CultureInfo curCI = System.Threading.Thread.CurrentThread.CurrentUICulture;

            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpFile");

            switch (curCI.TwoLetterISOLanguageName)
            {
                case "de":
                    fileName += "De";
                    break;
                case "it":
                    fileName += "It";
                    break;
                case "sk":
                    fileName += "Sk";
                    break;
                case "sv":
                    fileName += "Sv";
                    break;
                case "ja":
                    // The Japanese culture code "ja" maps to the file suffix "Jp".
                    fileName += "Jp";
                    break;
                default:
                    fileName += "En";
                    break;

            }

            fileName += ".pdf";

            if (File.Exists(fileName))
            {
                System.Diagnostics.Process.Start(fileName);
            }
            else
            {
                 MessageBox.Show("No help file found.", "Help", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ToggleAllowRecording()
        {
            // The overlay grid is visible exactly when recording is not allowed, so it always
            // matches the manager's flag after a toggle.
            m_Application.CameraManager.AllowRecording = !m_Application.CameraManager.AllowRecording;
            AllowRecordingGrid.Visibility = m_Application.CameraManager.AllowRecording == false ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Looks at the element focused in this window's focus scope. It is true only for TextBox
        /// and ComboBox, the controls that need typed keys.
        /// </summary>
        private bool HasAnyFocus
        {
            get
            {
                var focusedElement = FocusManager.GetFocusedElement(this);

                if (focusedElement is TextBox || focusedElement is ComboBox)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Together with the Record branch of PreviewKeyDown, this makes Record a press-and-hold
        /// key: releasing it stops the recording.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            KeyboardMeanings key = this.m_Application.CameraManager.GetKeyboardMeaning(e);

            if (key == KeyboardMeanings.Record)
            {
                m_Application.CameraManager.StopRecord();
            }
        }

        private void grid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
           
        }

        private void SyncManualmenuItem_Click(object sender, RoutedEventArgs e)
        {
            // An empty answer, which is also what InputBox returns on Cancel, leaves the clock
            // unchanged.
            string value = Interaction.InputBox(Translation.GetText("Time e.g. 10:15:30.1"), Translation.GetText("Sync IDCam clock to"), "", -1, -1);

            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            Clock.Set(new evdaro.Competition.Time(value, true));
        }

        private void ClockLabel_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any mouse button on the clock label opens its context menu, placed at the label.
            ClockContextMenu.PlacementTarget = ClockLabel;
            ClockContextMenu.IsOpen = true;
        }

        private void ResetSyncmenuItem_Click(object sender, RoutedEventArgs e)
        {
            Clock.Reset();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (m_Application.CameraManager.IsDaldemexVersion)
            {
                var about = new AboutScreenDALDEMEX("IDCam", "ABOUT_INFO_PLACEHOLDER", ThirdPartyLicenses.AvalonDock);
                about.ShowDialog();
            }
            else
            {
                var about = new AboutScreen("IDCam", "ABOUT_INFO_PLACEHOLDER", "", true);
                about.ShowDialog();
            }
        }

        private void DebugMenuItemButton_Click(object sender, RoutedEventArgs e)
        {
            m_Application.CameraManager.Timing.TimingPort.Ports[0].LoadFromFile(@"\\203.0.113.10\Public\Temp\EchtzeitHeute.TXT");
        }

        private void UpdateValidDaldemexSerialNumbersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The license update runs on the thread pool so the UI stays responsive. The Impl
            // method reaches the menu item through the Dispatcher.
            new Task(() => UpdateValidDaldemexSerialNumbersMenuItem_ClickImpl()).Start();
        }

        private void StatusVersionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var s = m_Application.CameraManager.ApplicationVersion.InvalidReason;

            MessageBox.Show(s);
            // The reason is both shown and copied to the clipboard.
            evdaro.Assorted.Environment.CopyToClipboard(s);
        }

        private void TransponderMappingWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var wnd = new TransponderMappingWindow();
            wnd.Show();
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.ShowHelpFile();
        }

        private void AxisIpUtilityMenuItem_Click(object sender, RoutedEventArgs e)
        {
            OpenAxisIpUtility();
        }

        private void OpenAxisIpUtility()
        {
            var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AXIS_IP_Utility.exe");

            var startinfo = new System.Diagnostics.ProcessStartInfo();
            startinfo.FileName = fileName;
            // The "runas" verb asks for elevation. A refused elevation prompt or a missing file
            // makes Start throw, and that exception is swallowed here.
            startinfo.Verb = "runas";

            try
            {
                System.Diagnostics.Process.Start(startinfo);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Exports one JPEG per evaluation marker that has a bib. It starts at the selected
        /// marker's timestamp, or covers all markers when none is selected. The competition's
        /// selection is moved on each pass, so the last exported marker stays selected.
        /// </summary>
        private void ExportSelectedFramesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var exportFrames = new System.Windows.Forms.FolderBrowserDialog();

            if (exportFrames.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int frameOffset = 0;

                // If the input cannot be parsed, TryParse leaves the offset at 0, and no offset is
                // applied.
                int.TryParse(Interaction.InputBox(Translation.GetText("Which offset in frames from the timestamp of the inspection timestamp shoud be used?"), Translation.GetText("Frame offset"), "0"), out frameOffset);

                Time first = m_Application.CameraManager.Competition.SelectedEvaluationMarker?.Timestamp;

                foreach (var evaluationMarker in m_Application.CameraManager.Competition.EvaluationMarker.Where(d=>first != null ? d.Timestamp >= first : true))
                {
                    // Selecting the evaluation marker is what sets SelectedFrameMarker, which the
                    // steps below read.
                    m_Application.CameraManager.Competition.SelectedEvaluationMarker = evaluationMarker;

                    if (m_Application.CameraManager.Competition.SelectedFrameMarker != null)
                    {
                        if (frameOffset > 0)
                        {
                            // Worked example: with SelectedFrameMarkerIndex 10 and offset 3, index
                            // is 9 and Frames[12] is chosen. If that index is past the end, the
                            // marker's own frame is kept.
                            int index = m_Application.CameraManager.Competition.SelectedFrameMarkerIndex - 1;

                            if (index + frameOffset < m_Application.CameraManager.Competition.Frames.Count)
                            {
                                m_Application.CameraManager.Competition.SelectedFrameMarker = m_Application.CameraManager.Competition.Frames[index + frameOffset];
                            }
                        }

                        if (evaluationMarker.Bib != null)
                        {
                            // The bib is left-padded with zeros to four characters, so bib "7"
                            // becomes 0007.jpg.
                            string path = Path.Combine(exportFrames.SelectedPath, evaluationMarker.Bib.PadLeft(4, '0'));

                            string stagePath = path + ".jpg";

                            // Nicht neu speichern, wenn das ìnspection camera image schon gespeichert wurde
                            if (!File.Exists(stagePath) || m_Application.CameraManager.Settings.ExportMultipleEvaluationMarkers)
                            {
                                int i = 1;

                                while (File.Exists(stagePath))
                                {
                                    stagePath = path + "__" + i++ + ".jpg";
                                }

                                // A logo or markers need the frame to be drawn through the export
                                // window; otherwise the stored image is written unchanged.
                                if (m_Application.Settings.ExportFramesWithLogo || m_Application.Settings.ExportFramesWithMarkers)
                                {
                                    var wnd = new SelectedFrameExportWindow();
                                    m_Application.CameraManager.Competition.SelectedFrameMarker.LoadImage();
                                    wnd.DataContext = m_Application.CameraManager.Competition.SelectedFrameMarker;
                                    wnd.ExportToJpeg(stagePath);
                                }
                                else
                                {
                                    // With database storage the frame's bytes are written, and a
                                    // frame the database does not return is skipped. With file
                                    // storage the image file is copied with overwrite.
                                    if (Competition.CurrentCompetition.UsesDatabaseForImages)
                                    {
                                        var frame = Competition.CurrentCompetition.GetDatabaseFrame(m_Application.CameraManager.Competition.SelectedFrameMarker);

                                        if (frame != null)
                                        {
                                            System.IO.File.WriteAllBytes(stagePath, frame.Bytes);
                                        }
                                    }
                                    else
                                    {
                                        System.IO.File.Copy(m_Application.CameraManager.Competition.SelectedFrameMarker.Filename, stagePath, true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exports the frame of every record marker, named by the marker timestamp, with a numbered
        /// suffix whenever the name is already taken. The default offset is 3 frames and is applied
        /// with the same index arithmetic as the evaluation export.
        /// </summary>
        private void ExportSelectedEnduranceFramesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var exportFrames = new System.Windows.Forms.FolderBrowserDialog();

            if (exportFrames.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int frameOffset = 0;

                int.TryParse(Interaction.InputBox("Which offset in frames from the timestamp of the frame should be used?", "Frame offset", "3"), out frameOffset);

                foreach (var recordMarker in m_Application.CameraManager.Competition.RecordMarker)
                {
                    m_Application.CameraManager.Competition.SelectedRecordMarker = recordMarker;

                    if (m_Application.CameraManager.Competition.SelectedFrameMarker != null)
                    {
                        if (frameOffset > 0)
                        {
                            int index = m_Application.CameraManager.Competition.SelectedFrameMarkerIndex - 1;

                            if (index + frameOffset < m_Application.CameraManager.Competition.Frames.Count)
                            {
                                m_Application.CameraManager.Competition.SelectedFrameMarker = m_Application.CameraManager.Competition.Frames[index + frameOffset];
                            }
                        }

                        var path = Path.Combine(exportFrames.SelectedPath, recordMarker.Timestamp.ToFileString());

                        string stagePath = path + ".jpg";
                        int i = 1;

                        while (File.Exists(stagePath))
                        {
                            stagePath = path + "__" + i++ + ".jpg";
                        }

                        if (Competition.CurrentCompetition.UsesDatabaseForImages)
                        {
                            var databaseFrame = Competition.CurrentCompetition.GetDatabaseFrame(m_Application.CameraManager.Competition.SelectedFrameMarker);

                            if (databaseFrame != null)
                            {
                                System.IO.File.WriteAllBytes(stagePath, databaseFrame.Bytes);
                            }
                        }
                        else
                        {
                            // This copy does not overwrite, but the loop above has already chosen
                            // a name that does not exist.
                            System.IO.File.Copy(m_Application.CameraManager.Competition.SelectedFrameMarker.Filename, stagePath);
                        }
                    }
                }
            }

        }

        private void ShutdownMenuItem_Click(object sender, RoutedEventArgs e)
        {
            m_Application.Shutdown();
        }

        private void ShowCameraSerialsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var s = m_Application.CameraManager.ApplicationVersion.ToSupportString();

            Clipboard.SetText(s);
            MessageBox.Show(s);
        }

        private void SyncToNextImpulseMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            if (m_Application != null)
            {
                m_Application.CameraManager.SyncToNextImpulse = SyncToNextImpulseMenuItem.IsChecked;
            }
        }

        private void ResetWindowLayoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.IO.File.Delete(m_Application.Layout.panesConfigFile);
            }
            catch (Exception)
            {

            }

            m_Application.Layout.ShowLayout();
        }

        private void RecordingGrid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.m_IsMouseInGrid = true;
            m_Application.CameraManager.StartRecord(RecordMarker.RecordReasons.Manual, null, false);
        }

        private void RecordingGrid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.m_IsMouseInGrid = false;
            m_Application.CameraManager.StopRecord();
        }

        private void RecordingGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_IsMouseInGrid)
            {
                m_IsMouseInGrid = false;
                m_Application.CameraManager.StopRecord();
            }
        }

        private void AllowRecordingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ToggleAllowRecording();
        }

        private void RecordingDisabledElement_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ToggleAllowRecording();
        }

        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var exitApplication = new SoftwareUpdateService(m_Application.CameraManager.IsDaldemexVersion ? SoftwareUpdateServiceSettings.ForDaldemex("IDCam") : SoftwareUpdateServiceSettings.ForEvdaro("IDCam")).CheckForUpdatesAndShowDialog(null, true);

            if (exitApplication != null)
            {
                if (exitApplication == true)
                {
                    Close();
                }
            }
        }

        private void LicenseBorder_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MessageBox.Show(m_Application.CameraManager.ApplicationVersion.InvalidReason);
        }

        private void CurrentApplicationVersionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(m_Application.CameraManager.ApplicationVersion.InvalidReason);
        }

        /// <summary>
        /// Writes every frame of the competition. Each name is the running count, the camera index
        /// and the timestamp with colons changed to underscores, for example "0-1-10_15_30.1".
        /// </summary>
        private void ExportAllImagesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var exportFrames = new System.Windows.Forms.FolderBrowserDialog();

            if (exportFrames.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int count = 0;
                var path = "";

                foreach (var frame in m_Application.CameraManager.Competition.Frames)
                {
                    path = Path.Combine(exportFrames.SelectedPath, string.Format("{0}-{1}-{2}", count++, frame.CameraIndex, frame.Timestamp.ToString().Replace(":", "_")));

                    if (Competition.CurrentCompetition.UsesDatabaseForImages)
                    {
                        var databaseFrame = Competition.CurrentCompetition.GetDatabaseFrame(frame);

                        if (databaseFrame != null)
                        {
                            System.IO.File.WriteAllBytes(path, databaseFrame.Bytes);
                        }
                    }
                    else
                    {
                        System.IO.File.Copy(frame.Filename, path, true);
                    }
                }
            }
        }

        /// <summary>
        /// Disables the whole main window and shows the loading panel with the manager's message
        /// until Manager_CompetitionLoaded reverses it. Invoke keeps these updates on the UI
        /// thread.
        /// </summary>
        private void Manager_CompetitionLoading(object sender, CompetitionLoadingEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                m_Application.MainWindow.Cursor = Cursors.Wait;
                m_Application.MainWindow.IsEnabled = false;

                LoadDatabasePanel.Visibility = Visibility.Visible;
                LoadDatabaseMessageTextBlock.Text = e.Message ?? "";
            });
        }

        private void Manager_CompetitionLoaded(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                LoadDatabasePanel.Visibility = Visibility.Collapsed;

                m_Application.MainWindow.IsEnabled = true;
                m_Application.MainWindow.Cursor = Cursors.Arrow;
            });
        }

        /// <summary>
        /// The shrink runs on the thread pool while the window is disabled. After the await the
        /// code is back on the UI thread, so the panel is hidden and the window re-enabled whether
        /// or not an error was shown.
        /// </summary>
        private async void CompactDatabaseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            m_Application.MainWindow.Cursor = Cursors.Wait;
            m_Application.MainWindow.IsEnabled = false;

            ShrinkingDatabasePanel.Visibility = Visibility.Visible;

            try
            {
                await Task.Run(new Action(ShrinkDatabase));
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message, "Compact the database", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            ShrinkingDatabasePanel.Visibility = Visibility.Collapsed;

            m_Application.MainWindow.IsEnabled = true;
            m_Application.MainWindow.Cursor = Cursors.Arrow;
        }

        private void ShrinkDatabase()
        {
            m_Application.CameraManager.Competition.ShrinkDatabase();
        }

        private void SyncMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Whatever is typed is parsed into a Time, and a result whose Value is 0 stops the
            // sync before any camera is touched.
            var time = new Time(Interaction.InputBox("Which Zeit (hh:mm:ss.f) do you want the cameras to sync to the next start impulse (e.g. 13:45:05.34)", "Sync to next impulse", "13:45:05.34", -1, -1), true);

            if (time.Value == 0)
            {
                return;
            }

            // Only cameras of the type tested in the filter receive the sync request; other
            // cameras are left alone.
            foreach (var camera in m_Application.CameraManager.Cameras.Where(d => d is DaldemexOptiC3Camera))
            {
                ((DaldemexOptiC3Camera)camera).SyncToNextImpulse(time);
            }

            m_Application.Logging.Log(string.Format("Syncing the cameras to next impulse {0}", time), false);
        }

        private void ShowCommandBindingWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            m_Application.CameraManager.CommandBindings.ShowWindow();
        }

        /// <summary>
        /// Runs on a background thread. It deletes the updated file, logs out all devices and
        /// updates the licenses, in that order. The first step that fails shows its error and ends
        /// the sequence, so later steps never run after a failure.
        /// </summary>
        private void UpdateValidDaldemexSerialNumbersMenuItem_ClickImpl()
        {
            // Disables the menu item through the Dispatcher, because this method does not run on
            // the UI thread.
            Dispatcher.Invoke(() => UpdateValidDaldemexSerialNumbersMenuItem.IsEnabled = false);

            try
            {
                this.m_Application.Logging.Log("Starting to delete updated-file", false);
                this.m_Application.CameraManager.ApplicationVersion.DeleteUpdatedFile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Translation.GetText("Ein Fehler ist aufgetreten:\n\n{0}\n\n{1}", ex.ToCombinedString("", false, int.MaxValue), "Bitte kontaktieren Sie Ihren Sportveranstalter."), Translation.GetText("Lizenzen aktualisieren"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // Logout all devices
                this.m_Application.Logging.Log("Starting to logout all devices", false);
                this.m_Application.CameraManager.ApplicationVersion.LogoutAllDevices();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Translation.GetText("Ein Fehler ist aufgetreten:\n\n{0}\n\n{1}", ex.ToCombinedString("", false, int.MaxValue), "Bitte kontaktieren Sie Ihren Sportveranstalter."), Translation.GetText("Lizenzen aktualisieren"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // Update the licenses
                this.m_Application.Logging.Log("Starting to update licenses", false);
                this.m_Application.CameraManager.ApplicationVersion.UpdateLicenses();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Translation.GetText("Ein Fehler ist aufgetreten:\n\n{0}\n\n{1}", ex.ToCombinedString("", false, int.MaxValue), "Bitte kontaktieren Sie Ihren Sportveranstalter."), Translation.GetText("Lizenzen aktualisieren"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Reached only when all three steps succeed, and the menu item is re-enabled before
            // the success message appears.
            Dispatcher.Invoke(() => UpdateValidDaldemexSerialNumbersMenuItem.IsEnabled = true);

            this.m_Application.Logging.Log(Translation.GetText("Fertig mit der Aktualisierung der Lizenzen!"), false);
            MessageBox.Show(Translation.GetText("Fertig mit der Aktualisierung der Lizenzen!"), Translation.GetText("Lizenzen aktualisiert"), MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
