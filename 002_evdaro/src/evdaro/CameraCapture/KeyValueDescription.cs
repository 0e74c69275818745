/*
 * Lookup tables that pair the raw parameter strings of an Axis camera with readable descriptions,
 * for white balance and exposure-time limits. Entries are compared by their Value string against
 * camera replies and written back as that same string, so each Value must match the camera's exact
 * text.
 */
using System.Collections.Generic;

namespace evdaro.CameraCapture
{
    public class KeyValueDescription
    {
        private string _Value;
        public string Value
        {
            get { return _Value; }
            // Internal setters let only this assembly build entries; ToString shows an entry as,
            // for example, 1200 (Daylight).
            internal set { _Value = value; }
        }
        private string _Description;
        public string Description
        {
            get { return _Description; }
            internal set { _Description = value; }
        }

        public override string ToString()
        {
            return Value + " (" + Description + ")";
        }
    }

    public class WhiteBalance : KeyValueDescription
    {
        /// <summary>
        /// Name of the camera parameter, used as the dictionary key when reading the reply and as
        /// the parameter name when writing.
        /// </summary>
        public static readonly string Key = "WhiteBalance";
        public static List<WhiteBalance> Values = new List<WhiteBalance>(){
            new WhiteBalance(){ Value = "50", Description = "Manual"},
            new WhiteBalance(){ Value = "1000", Description = "Automatic (on)"},
            new WhiteBalance(){ Value = "1200", Description="Daylight"},
            new WhiteBalance(){ Value = "1300", Description="Cool white"},
            new WhiteBalance(){ Value = "1400", Description="Fluorescent 1"},
            new WhiteBalance(){ Value = "1500", Description="Fluorescent 2"},
            new WhiteBalance(){ Value = "1600", Description="Incandescent off"}
        };
    }
    public class ExposureTime : KeyValueDescription
    {
        /// <summary>
        /// Converts a shutter denominator to whole microseconds, truncating the fraction: 30 gives
        /// 33333, 6 gives 166666 and 8500 gives 117.
        /// </summary>
        public static string ToMicroseconds(float denominator)
        {
            return ((int)((1f / denominator) * 1000000f)).ToString("D");
        }

        /// <summary>
        /// Each Value is computed at type initialization through ToMicroseconds, so the strings
        /// compared with the camera are these truncated microsecond counts, not the denominators
        /// shown in Description.
        /// </summary>
        public static List<ExposureTime> Values = new List<ExposureTime>(){
            new ExposureTime(){Value = ToMicroseconds(6), Description = "inverse: 6"},
            new ExposureTime(){Value = ToMicroseconds(10), Description = "inverse: 10"},
            new ExposureTime(){Value = ToMicroseconds(12), Description = "inverse: 12"},
            new ExposureTime(){Value = ToMicroseconds(25), Description = "inverse: 25"},
            new ExposureTime(){Value = ToMicroseconds(30), Description = "inverse: 30"},
            new ExposureTime(){Value = ToMicroseconds(50), Description = "inverse: 50"},
            new ExposureTime(){Value = ToMicroseconds(60), Description = "inverse: 60"},
            new ExposureTime(){Value = ToMicroseconds(100), Description = "inverse: 100"},
            new ExposureTime(){Value = ToMicroseconds(120), Description = "inverse: 120"},
            new ExposureTime(){Value = ToMicroseconds(250), Description = "inverse: 250"},
            new ExposureTime(){Value = ToMicroseconds(500), Description = "inverse: 500"},
            new ExposureTime(){Value = ToMicroseconds(1000), Description = "inverse: 1000"},
            new ExposureTime(){Value = ToMicroseconds(2000), Description = "inverse: 2000"},
            new ExposureTime(){Value = ToMicroseconds(4000), Description = "inverse: 4000"},
            new ExposureTime(){Value = ToMicroseconds(8500), Description = "inverse: 8500"},
            new ExposureTime(){Value = ToMicroseconds(18000), Description = "inverse: 18000"},
            new ExposureTime(){Value = ToMicroseconds(37000), Description = "inverse: 37000"},
        };

        /// <summary>
        /// Parameter names used as keys into the QueryCameraProps reply for the upper and lower
        /// exposure limits.
        /// </summary>
        public static readonly string MaxExposureTime = "MaxExposureTime";
        public static readonly string MinExposureTime = "MinExposureTime";


    }
}
