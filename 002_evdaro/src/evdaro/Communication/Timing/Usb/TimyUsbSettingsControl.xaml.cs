/*
 * Edits the device program of a USB timing settings object. When the control loads, it reads the
 * settings from its DataContext, builds a USB-only device facade from the current program and
 * binds the program combo box to that facade. Each combo box selection then writes the chosen
 * device back into the settings.
 */
using System.Windows;
using System.Windows.Controls;

namespace evdaro.Communication.Timing.Usb
{
    /// <summary>
    /// Interaction logic for TimyUsbSettingsControl.xaml
    /// </summary>
    public partial class TimyUsbSettingsControl : UserControl
    {
        /// <summary>
        /// Assigned in Loaded from the DataContext; stays null when the DataContext is not an
        /// DaldemexTimyUsbSettings.
        /// </summary>
        private DaldemexTimyUsbSettings settings;
        private SupportedTimingDeviceFacade timingDeviceFacade;

        public TimyUsbSettingsControl()
        {
            InitializeComponent();
        }

        #region Settings

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            settings = DataContext as DaldemexTimyUsbSettings;
            if (settings == null)
                return;

            timingDeviceFacade = SupportedTimingDeviceFacade.CreateForUsbOnly((Devices)settings.Program);
            ProgramComboBox.DataContext = timingDeviceFacade;
        }

        private void ProgramComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Converts the selected TimingDevice's Device back to TimyDevices, the type of
            // settings.Program, so the choice is stored in the settings object.
            settings.Program = (TimyDevices)(ProgramComboBox.SelectedItem as TimingDevice).Device;
        }

        #endregion

    }
}
