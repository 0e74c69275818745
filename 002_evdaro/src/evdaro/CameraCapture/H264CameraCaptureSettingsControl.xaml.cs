/*
 * Fills the camera-type combo box with every member of the H.264 camera type enum when the control
 * loads, then selects the type stored in the settings taken from the DataContext; without such
 * settings, nothing is filled.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for H264CameraCaptureSettingsControl.xaml
    /// </summary>
    public partial class H264CameraCaptureSettingsControl : UserControl
    {
        private H264CameraCaptureSettings data;

        public H264CameraCaptureSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the data for this user control
        /// </summary>
        private void TrillumPtzCameraCaptureSettingsControl_Loaded(object sender, RoutedEventArgs e)
        {
            data = this.DataContext as H264CameraCaptureSettings;
            if (data == null)
            {
                return;
            }
            // Loaded can run again when the control re-enters the visual tree, so the list is
            // cleared first to avoid duplicate entries.
            CameraTypesComboBox.Items.Clear();
            foreach(var type in Enum.GetValues(typeof(H264CameraCaptureSettings.H264CameraTypes)))
            {
                CameraTypesComboBox.Items.Add(type);
            }
            // The enum value is used as a list index, so it only matches when the members are
            // numbered 0, 1, 2 and so on in value order.
            CameraTypesComboBox.SelectedIndex = (int)data.CameraType;
        }

    }
}
