/*
 * Turns a camera type enum value into WPF visibility for bindings. The result is Visible when the
 * value's name matches the converter parameter's text and Collapsed otherwise. It handles the
 * MJPEG and static JPEG camera-type enums, and any other value gives null. Converting back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using evdaro.CameraCapture;

namespace evdaro.CameraCapture.ValueConverters
{
    public class CameraTypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MjpegCameraCaptureSettings.MjpegCameraTypes)
            {
                // Matching is by enum member name against the parameter's text, so the binding
                // passes the member name as the parameter.
                return ((MjpegCameraCaptureSettings.MjpegCameraTypes)value).ToString() == parameter.ToString() ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }
            else if (value is StaticJpegCameraCaptureSettings.StaticJpegCameraTypes)
            {
                return ((StaticJpegCameraCaptureSettings.StaticJpegCameraTypes)value).ToString() == parameter.ToString() ?
                    Visibility.Visible :
                    Visibility.Collapsed;
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
