using System;
using System.Windows;
using Vapix;

namespace evdaro.CameraCapture
{
    /// <summary>
    /// Interaction logic for AxisMjpegCameraSettingsWindow.xaml
    /// </summary>
    public partial class AxisMjpegCameraSettingsWindow : Window
    {
        /// <summary>
        /// The camera whose settings this window is managing
        /// </summary>
        private AxisMjpegCameraCapture Camera;

        public AxisMjpegCameraSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves Camera null; this overload must be used for Loaded
        /// and the buttons to work.
        /// </summary>
        public AxisMjpegCameraSettingsWindow(AxisMjpegCameraCapture camera)
            : this()
        {
            Camera = camera;
        }

        /// <summary>
        /// Sets up initial data for this window
        /// </summary>
        private void CameraCaptureSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WhiteBalanceComboBox.ItemsSource = WhiteBalance.Values;
            MaxExposureTimesComboBox.ItemsSource = ExposureTime.Values;
            MinExposureTimesComboBox.ItemsSource = ExposureTime.Values;
            // The camera becomes the DataContext only after the combo boxes have their value
            // lists, so bound selections can match items already present.
            DataContext = Camera;
            // Read the values from the camera
            ReadSettingsValues();
        }

        /// <summary>
        /// Tries to read the current settings from the camera
        /// </summary>
        private void ReadSettingsValues()
        {
            // A read failure is shown in a message box instead of thrown, so the window still
            // opens and the user can retry with the read button.
            try
            {
                Camera.QueryDefaultSettings();
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not read image settings: " + e.Message,
                    "Read failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ReadValuesButton_Click(object sender, RoutedEventArgs e)
        {
            ReadSettingsValues();
        }

        private void SetValuesButton_Click(object sender, RoutedEventArgs e)
        {
            // Unlike reading, applying the values has no error handling, so any exception from the
            // camera propagates out of the click handler.
            Camera.ApplyWhiteBalance();
        }

    }
}
