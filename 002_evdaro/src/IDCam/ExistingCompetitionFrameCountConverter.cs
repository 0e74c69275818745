/*
 * Maps a frame count to 1 when it is positive and 0.5 otherwise, one way only.
 */
using System;
using System.Windows.Data;

namespace IDCam
{
	public class ExistingCompetitionFrameCountConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Both -1 and 0 give 0.5, 3 gives 1, and any non-int value falls through to 1.
			if (value is int i)
				return i > 0 ? 1 : 0.5;
			return 1;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

}
