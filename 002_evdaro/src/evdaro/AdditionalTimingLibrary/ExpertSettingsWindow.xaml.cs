/*
 * Shows a WPF dialog whose controls bind to an AdditionalTiming instance's settings. On load it
 * fills the windspeed port and baud rate combo boxes from the serial layer and selects the
 * configured values. Two optional rows are hidden unless a flag is set first.
 */
using evdaro.Communication.Serial;
using System.Windows;
using evdaro.Communication.Timing;
using System.Windows.Controls;
using System.Windows.Input;

namespace evdaro.AdditionalTimingLibrary
{
    /// <summary>
    /// Interaktionslogik für ExpertSettingsWindow.xaml
    /// </summary>
    public partial class ExpertSettingsWindow : Window
    {
        private AdditionalTiming at;
        public bool ShowOnlyDaldemexDevices = false;
        /// <summary>
        /// Read only in Window_Loaded, so it must be set before the window is shown.
        /// </summary>
        public bool ShowIdCamInstanceSettings = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpertSettingsWindow" /> class.
        /// </summary>
        public ExpertSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpertSettingsWindow" /> class.
        /// </summary>
        /// <param name="additionalTiming">The additional timing.</param>
        public ExpertSettingsWindow(AdditionalTiming additionalTiming)
        {
            at = additionalTiming;
            // Set before InitializeComponent so the XAML bindings resolve against the settings
            // object as they are created.
            DataContext = additionalTiming.Settings;

            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!ShowIdCamInstanceSettings)
            {
                // Zero height hides rows 4 and 5, so these indexes must match the XAML row layout.
                SettingsGrid.RowDefinitions[4].Height = new GridLength(0);
                SettingsGrid.RowDefinitions[5].Height = new GridLength(0);
            }

            WindspeedPortsComboBox.Items.Clear();
            foreach (string port in SerialPort.AvailablePorts)
            {
                WindspeedPortsComboBox.Items.Add(port);
            }

            // If the configured port is not among the available ports, the combo box is left with
            // no selection.
            WindspeedPortsComboBox.SelectedItem = at.Settings.Windspeed.PortSettings.SerialSettings.Port;

            WindspeedBaudratesComboBox.Items.Clear();
            foreach (var baudrate in SerialPort.ValidBaudrates)
            {
                WindspeedBaudratesComboBox.Items.Add(baudrate);
            }

            WindspeedBaudratesComboBox.SelectedItem = at.Settings.Windspeed.PortSettings.SerialSettings.Baudrate;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }

        private void MoreSettings_Click(object sender, MouseButtonEventArgs e)
        {
            at.Settings.ShowDialog();
        }
    }
}
