using PelraVik.OptiC3;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for DaldemexOptiC3CameraSettingsControl.xaml
    /// </summary>
    public partial class DaldemexOptiC3CameraSettingsControl : UserControl
    {
        private DaldemexOptiC3CameraSettings Data;
        /// <summary>
        /// Shared by every instance of this control; it must be assigned before any instance loads,
        /// because the Loaded handler enumerates it without a null check.
        /// </summary>
        public static List<CameraDiscoveredEventArgs> IpPresets { set => ipPresets = value; get => ipPresets; }
        private static List<CameraDiscoveredEventArgs> ipPresets;
        private DaldemexOptiC3Camera aoc3c;
        public DaldemexOptiC3CameraSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the data for this user control
        /// </summary>
        private void DaldemexOptiC3CameraSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            Data = DataContext as DaldemexOptiC3CameraSettings;
            if (Data == null)
            {
                return;
            }

            foreach (CameraDiscoveredEventArgs i in IpPresets)
            {
                HostTextBox.Items.Add(i.Address);
            }

            // The camera is taken only when the instance tag is an DaldemexOptiC3Camera; otherwise the
            // field keeps any earlier value and the settings button stays disabled.
            if (Data.InstanceTag is DaldemexOptiC3Camera)
            {
                aoc3c = Data.InstanceTag as DaldemexOptiC3Camera;
            }

            SettingsButton.IsEnabled = aoc3c != null;
        }

        private void HostTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the chosen preset address into the editable text, so a picked preset and a
            // typed host end up in the same place.
            if (HostTextBox.SelectedItem != null)
            {
                HostTextBox.Text = HostTextBox.SelectedItem.ToString();
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            if (aoc3c != null)
            {
                SettingsWindow win = new SettingsWindow(aoc3c.opti, SoftwareTypes.IDCam);
                win.ShowDialog();
            }
        }
    }
}
