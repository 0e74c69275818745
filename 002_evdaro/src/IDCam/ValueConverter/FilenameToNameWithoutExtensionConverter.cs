/*
 * One-way value converter that turns a path string into the file's name with the directory and
 * extension removed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

namespace IDCam.ValueConverter
{
    /// <summary>
    /// value converter to get a file's name without extension from its path
    /// </summary>
    public class FilenameToNameWithoutExtensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any input that is not a string, null included, gives null; for example
            // C:\data\run1.jpg becomes run1.
            if (value is string stringValue)
            {
                return Path.GetFileNameWithoutExtension(stringValue);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the source-to-target direction is supported.
            throw new NotSupportedException();
        }
    }
}
