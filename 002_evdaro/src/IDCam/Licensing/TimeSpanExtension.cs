/*
 * Formats a TimeSpan as text starting at its largest nonzero unit, followed by every smaller unit,
 * each part ending in a space. For example, 90 seconds gives "1m 30s 000ms ". A zero or wholly
 * negative span gives "", and a null nullable span gives "-none-".
 */
using System;

namespace IDCam.Licensing
{
    static class TimeSpanExtension
    {
        public static string ToStringX(this TimeSpan ts, bool millisec = true)
        {
            string res = "";

            if ( ts.Days > 0)
            {
                res += $"{ts.Days:0}d ";
            }

            if (ts.Days > 0 || ts.Hours > 0)
            {
                res += $"{ts.Hours:0}h ";
            }

            if (ts.Days > 0 || ts.Hours > 0 || ts.Minutes > 0)
            {
                res += $"{ts.Minutes:0}m ";
            }

            if (ts.Days > 0 || ts.Hours > 0 || ts.Minutes > 0 || ts.Seconds > 0)
            {
                res += $"{ts.Seconds:0}s ";
            }

            if ( millisec)
            {
                if (ts.Days > 0 || ts.Hours > 0 || ts.Minutes > 0 || ts.Seconds > 0 || ts.Milliseconds > 0)
                {
                    // Milliseconds are padded to three digits; passing millisec false drops this
                    // part.
                    res += $"{ts.Milliseconds:000}ms ";
                }
            }

            return res;
        }
        public static string ToStringX(this TimeSpan? ts)
        {
            if ( ts.HasValue )
            {
                return ts.Value.ToStringX() ;
            }
            return "-none-";
        }
    }
}
