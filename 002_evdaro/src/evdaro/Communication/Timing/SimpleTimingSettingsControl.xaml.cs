/*
 * Edits one TimingSettings taken from DataContext. On load it fills the device, serial port and
 * baud rate combo boxes, selects the current values and shows only the grid for the settings'
 * Layer. Choosing a different device applies that device's defaults and raises PropertyChanged
 * with an empty name, so bindings reread every property. The reset menu item does the same without
 * changing the device.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing
{
    /// <summary>
    /// Interaction logic for SimpleTimingSettingsControl.xaml
    /// </summary>
    public partial class SimpleTimingSettingsControl : UserControl
    {
        private TimingSettings settings;
        private SupportedTimingDeviceFacade devices;
        public SimpleTimingSettingsControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a TimingSettings in DataContext the control is left unpopulated, and
            // UpdateVisibility is not reached.
            settings = DataContext as TimingSettings;

            if (settings == null) return;

            this.devices = SupportedTimingDeviceFacade.CreateForStandardOnly(settings.Device);

            DevicesComboBox.DataContext = devices;

            PortsComboBox.Items.Clear();
            foreach (var item in Serial.SerialPort.AvailablePorts)
                PortsComboBox.Items.Add(item);

            // A stored port that is not among the available ports cannot be selected, so the combo
            // box is left without a selection.
            PortsComboBox.SelectedItem = settings.SerialSettings.Port;

            BaudratesComboBox.Items.Clear();
            foreach (var item in Serial.SerialPort.ValidBaudrates)
                BaudratesComboBox.Items.Add(item);

            BaudratesComboBox.SelectedItem = settings.SerialSettings.Baudrate;

            UpdateVisibility();

        }

        private void DevicesComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            settings = DataContext as TimingSettings;
            var device = (DevicesComboBox.SelectedItem as TimingDevice).Device;


            // Defaults are applied only on an actual change, so selecting the current device again
            // keeps the values the user edited.
            if (settings.Device != device)
            {
                settings.Device = device;
                settings.AppyDefaultSettings();
                // The empty property name tells WPF that every property of settings may have
                // changed.
                settings.OnPropertyChanged("");
            }

            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // A layer other than Serial or TcpClient collapses both grids.
            SerialGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.Serial ? Visibility.Visible : Visibility.Collapsed;
            TcpClientGrid.Visibility = settings.Layer == CommunicationSettings.enumLayer.TcpClient ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ResetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            settings = DataContext as TimingSettings;
            settings.AppyDefaultSettings();
            settings.OnPropertyChanged("");
        }
    }
}
