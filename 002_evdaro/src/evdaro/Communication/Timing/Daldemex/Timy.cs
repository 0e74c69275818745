/*
 * Helpers shared by the Timy parsers and the output code. PrintLine sends a display line through
 * the port, prefixed with the "@p" command text. ParseTimeOfDay turns a device time field into a
 * Time value.
 */
using System;
using evdaro.Assorted;
using evdaro.Competition;
using System.Globalization;

namespace evdaro.Communication.Timing.Daldemex
{
    public static class Timy
    {
        static System.Globalization.CultureInfo cultureInfoStopwatch = new CultureInfo("en-US");
        public static void PrintLine(Communication port, string line, string preAndPostfix = "")
        {
            if (!string.IsNullOrEmpty(preAndPostfix))
            {
                // With a wrapper string, the trimmed line is framed by that string on both sides.
                // An empty or null wrapper sends the line unchanged.
                line = preAndPostfix + line.Trim(22, StringExtensions.enumAlignment.Left, " ") + preAndPostfix;
            }
            port.SendEncapsulated("@p" + line);
        }

        static public Time ParseTimeOfDay(string str, bool timeOfDay)
        {
            // Fields containing a colon are clock-style times and go straight to the Time
            // constructor.
            if (str.Contains(":"))
            {
                 return new Time(str, timeOfDay);
            }
            // Otherwise the field is read as plain seconds. The device's dot is swapped for the
            // current culture's separator, so under a comma culture "12.345" becomes "12,345" and
            // yields 12.345 seconds; unparseable text yields Time.Zero.
            if (decimal.TryParse(str.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out decimal decimalResult))
            {
                return Time.FromSeconds(decimalResult);
            }
            return Time.Zero;
        }
    }
}
