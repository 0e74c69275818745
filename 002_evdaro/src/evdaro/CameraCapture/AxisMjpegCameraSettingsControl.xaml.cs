/*
 * A WPF settings panel for an Axis MJPEG camera that fills its host combo box from a shared preset
 * list when loaded. Picking a preset copies it into the editable host text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace evdaro.CameraCapture
{
    public partial class AxisMjpegCameraSettingsControl : UserControl
    {
        private  AxisMjpegCameraCaptureSettings settings;

        /// <summary>
        /// Static, so all instances share one list. It must be assigned before a control loads,
        /// because OnLoaded enumerates it.
        /// </summary>
        private static  List<string> ipPresets;
        public static List<string> IpPresets {
            get {
                return ipPresets;
            }
            set {
                ipPresets = value;
            }
        }

        public AxisMjpegCameraSettingsControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e) 
        {
            settings = DataContext as AxisMjpegCameraCaptureSettings;
            // Without a matching DataContext, no presets are added.
            if (settings == null) return;

            foreach (string preset in IpPresets)
            {
                HostTextBox.Items.Add(preset);
            }
        }

        private void OnHostSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // SelectedItem becomes null when the selection is cleared, and the typed text is then
            // kept.
            if (HostTextBox.SelectedItem != null) {
                HostTextBox.Text  =  HostTextBox.SelectedItem.ToString();
            }
        }
    }
}
