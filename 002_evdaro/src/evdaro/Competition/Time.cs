using System;
using System.Globalization;
using System.Text;

namespace evdaro.Competition
{
    /// <summary>
    /// A time of day or a duration, held as <see cref="Value"/> in steps of 1/10000 s (the finest <see cref="Precision"/>).
    /// Mutable and XML-serialisable through <see cref="Value"/>; every operator and factory returns a new instance.
    /// </summary>
    public class Time
    {
        const int PerSecond = 10000, PerMinute = 60 * PerSecond, PerHour = 60 * PerMinute;
        const long TicksPerStep = TimeSpan.TicksPerSecond / PerSecond;
        static readonly int[] Steps = { 10000, 1000, 100, 10, 1 };

        /// <summary>The time in 1/10000 s; negative for a negative duration.</summary>
        public int Value { get; set; }

        public Time() { }

        /// <summary>A value counted in steps of the given precision, e.g. (4000, p1_10000) is 0.4 s and (5, p1_1) is 5 s.</summary>
        public Time(int value, Precision precision)
        {
            Value = value * Step(precision);
        }

        /// <summary>
        /// Parses "h:mm:ss.ffff", "m:ss.ff", "ss.f" or "h:mm" (the latter only when <paramref name="timeOfDay"/> is set;
        /// without it two fields without fraction are minutes and seconds). '.' or ',' mark the fraction, surrounding blanks
        /// and a leading sign are allowed. Null, empty or blank text gives zero; any other text that is no time throws a FormatException.
        /// </summary>
        public Time(string text, bool timeOfDay)
        {
            Value = ParseValue(text, timeOfDay);
        }

        /// <summary>A new zero time.</summary>
        public static Time Zero => new Time();

        public static Time FromSeconds(int seconds) => new Time(seconds, Precision.p1_1);
        public static Time FromSeconds(double seconds) => new Time { Value = checked((int)Math.Round(seconds * PerSecond)) };
        /// <summary>Digits below 1/10000 s are cut off, as when parsing.</summary>
        public static Time FromSeconds(decimal seconds) => new Time { Value = (int)decimal.Truncate(seconds * PerSecond) };

        /// <summary>Whole 1/10000 s of the span; finer parts are cut off.</summary>
        public static Time FromTimeSpan(TimeSpan span) => new Time { Value = checked((int)(span.Ticks / TicksPerStep)) };

        /// <summary>The time of day of the date.</summary>
        public static Time FromDateTime(DateTime dateTime) => FromTimeSpan(dateTime.TimeOfDay);

        /// <summary>Parses like the (string, bool) constructor and cuts the result to <paramref name="precision"/>.</summary>
        public static Time Parse(string text, bool timeOfDay, Precision precision = Precision.p1_10000)
        {
            return new Time { Value = Reduce(ParseValue(text, timeOfDay), precision, RoundingMode.Trim) };
        }

        /// <summary>Whole hours (not wrapped at 24); this and the other parts are those of the magnitude of a negative time.</summary>
        public int Hours => Math.Abs(Value / PerHour);
        public int Minutes => Math.Abs(Value / PerMinute % 60);
        public int Seconds => Math.Abs(Value / PerSecond % 60);
        /// <summary>The part below a second in 1/10000 s (0..9999).</summary>
        public int Fractions => Math.Abs(Value % PerSecond);
        public decimal TotalSeconds => Value / (decimal)PerSecond;
        public double TotalMilliseconds => Value / 10.0;
        public double TotalHours => Value / (double)PerHour;

        public TimeSpan ToTimeSpan() => TimeSpan.FromTicks(Value * TicksPerStep);

        /// <summary>This time minus <paramref name="other"/>; a missing (null) time counts as zero.</summary>
        public Time Subtract(Time other) => new Time { Value = Value - (other?.Value ?? 0) };

        /// <summary>The difference cut (<see cref="RoundingMode.Trim"/>) to <paramref name="precision"/>, as a runtime is.</summary>
        public Time Subtract(Time other, Precision precision) => new Time { Value = Reduce(Value - (other?.Value ?? 0), precision, RoundingMode.Trim) };

        public static Time operator +(Time a, Time b) => new Time { Value = a.Value + b.Value };
        public static Time operator -(Time a, Time b) => new Time { Value = a.Value - b.Value };
        // Like nullable comparisons: false when either side is null.
        public static bool operator <(Time a, Time b) => a is object && b is object && a.Value < b.Value;
        public static bool operator <=(Time a, Time b) => a is object && b is object && a.Value <= b.Value;
        public static bool operator >(Time a, Time b) => a is object && b is object && a.Value > b.Value;
        public static bool operator >=(Time a, Time b) => a is object && b is object && a.Value >= b.Value;

        /// <summary>The time of day at full precision, "HH:MM:SS.ffff".</summary>
        public override string ToString() => ToString(Precision.p1_10000);

        /// <summary>Full precision, as a time of day ("HH:MM:SS.ffff") or as a duration ("m:ss.ffff").</summary>
        public string ToString(bool timeOfDay) => ToString(Precision.p1_10000, timeOfDay);

        /// <summary>
        /// The time reduced to <paramref name="precision"/> by <paramref name="roundingMode"/>, with as many fraction digits as the precision has.
        /// A time of day is "HH:MM:SS.ff" ("H:MM:SS.ff" with <paramref name="removeZero"/>); a duration leaves out zero
        /// leading fields: "5.23", "1:05.23", "1:02:03.23". Negative times start with "-".
        /// </summary>
        public string ToString(Precision precision, bool timeOfDay = true, RoundingMode roundingMode = RoundingMode.Trim, bool removeZero = false)
        {
            int value = Reduce(Value, precision, roundingMode);
            int a = Math.Abs(value), h = a / PerHour, m = a / PerMinute % 60, s = a / PerSecond % 60;
            var sb = new StringBuilder(value < 0 ? "-" : "");
            if (timeOfDay)
                sb.Append(h.ToString(removeZero ? "0" : "00", CultureInfo.InvariantCulture)).Append(':').Append(Two(m)).Append(':').Append(Two(s));
            else if (h > 0)
                sb.Append(h.ToString(CultureInfo.InvariantCulture)).Append(':').Append(Two(m)).Append(':').Append(Two(s));
            else if (m > 0)
                sb.Append(m.ToString(CultureInfo.InvariantCulture)).Append(':').Append(Two(s));
            else
                sb.Append(s.ToString(CultureInfo.InvariantCulture));
            return sb.Append(FractionText(a, precision)).ToString();
        }

        /// <summary>A duration cut to <paramref name="precision"/> with its sign always shown ("+1.23", "-1:05.20"), e.g. a runtime against a target time.</summary>
        public string ToDifferenceString(Precision precision)
        {
            string text = ToString(precision, false);
            return text.StartsWith("-") ? text : "+" + text;
        }

        /// <summary>
        /// The 13-character time column of the Daldemex device lines: "HH:MM:SS.ffff" cut to <paramref name="precision"/>,
        /// the unused fraction places filled with blanks ("12:34:56.78  ").
        /// </summary>
        public string ToDaldemexTime(Precision precision)
        {
            return ToString(precision, true, RoundingMode.Trim).PadRight(13);
        }

        /// <summary>
        /// The 16 characters between the identifier and the rank of a 22-character GAZ/D-Line board line: four blanks and the
        /// 12-character "HH:MM:SS.zht" field (at most 1/1000 s), leading zeros and separators blanked, unused places blank,
        /// e.g. "          12.3  " for 12.3 s at p1_10.
        /// </summary>
        public string ToDaldemexGazTime(Precision precision)
        {
            if (precision > Precision.p1_1000) precision = Precision.p1_1000;
            int value = Reduce(Value, precision, RoundingMode.Trim);
            char[] field = new Time { Value = Math.Abs(value) }.ToString(precision, true, RoundingMode.Trim).PadRight(12).ToCharArray();
            int i = 0;
            // The units digit of the seconds (index 7) always stays.
            for (; i < 7 && (field[i] == '0' || field[i] == ':'); i++) field[i] = ' ';
            if (value < 0 && i > 0) field[i - 1] = '-';
            return "    " + new string(field);
        }

        /// <summary>The time of day for file names, "HH-MM-SS.ffff"; replacing '-' by ':' gives text the (string, true) constructor reads back.</summary>
        public string ToFileString() => ToString(Precision.p1_10000, true).Replace(':', '-');

        /// <summary>The date nearest to <paramref name="reference"/> (within 12 hours) that has this time of day.</summary>
        internal DateTime ToDateTimeNear(DateTime reference)
        {
            DateTime candidate = reference.Date + TimeSpan.FromTicks(((long)Value % (24L * PerHour) + 24L * PerHour) % (24L * PerHour) * TicksPerStep);
            if (candidate - reference > TimeSpan.FromHours(12)) return candidate.AddDays(-1);
            if (reference - candidate > TimeSpan.FromHours(12)) return candidate.AddDays(1);
            return candidate;
        }

        /// <summary>The value reduced to steps of <paramref name="precision"/>: Trim cuts toward zero, Round goes to the nearest step (halves away from zero), RoundUp toward +∞, RoundDown toward −∞.</summary>
        internal static int Reduce(int value, Precision precision, RoundingMode mode)
        {
            int step = Step(precision), rest = value % step, trimmed = value - rest;
            if (rest == 0) return value;
            switch (mode)
            {
                case RoundingMode.Round: return Math.Abs(rest) * 2 >= step ? trimmed + Math.Sign(value) * step : trimmed;
                case RoundingMode.RoundUp: return value > 0 ? trimmed + step : trimmed;
                case RoundingMode.RoundDown: return value < 0 ? trimmed - step : trimmed;
                default: return trimmed;
            }
        }

        /// <summary>Fraction digits of the precision (0..4); also the index of its step.</summary>
        static int Digits(Precision precision) => Math.Max(0, Math.Min(4, (int)precision));

        static int Step(Precision precision) => Steps[Digits(precision)];

        static string Two(int n) => n.ToString("00", CultureInfo.InvariantCulture);

        /// <summary>"." and the fraction digits of <paramref name="magnitude"/> at <paramref name="precision"/>, empty for whole seconds.</summary>
        static string FractionText(int magnitude, Precision precision)
        {
            int digits = Digits(precision);
            return digits == 0 ? "" : "." + (magnitude % PerSecond / Step(precision)).ToString(new string('0', digits), CultureInfo.InvariantCulture);
        }

        static int ParseValue(string text, bool timeOfDay)
        {
            string s = (text ?? "").Trim();
            if (s.Length == 0) return 0;
            bool negative = s[0] == '-';
            if (negative || s[0] == '+') s = s.Substring(1);
            string[] fields = s.Split(':');
            if (fields.Length > 3) throw Invalid(text);
            string last = fields[fields.Length - 1];
            int mark = last.IndexOfAny(new[] { '.', ',' });
            string fraction = mark < 0 ? "" : last.Substring(mark + 1).Trim();
            if (mark >= 0) fields[fields.Length - 1] = last.Substring(0, mark);
            // Place values from the last field back: seconds, minutes, hours; "h:mm" only for a time of day without fraction.
            int[] units = fields.Length == 2 && mark < 0 && timeOfDay ? new[] { PerHour, PerMinute } : new[] { PerHour, PerMinute, PerSecond };
            long total = 0;
            bool anyDigit = false;
            for (int i = 0; i < fields.Length; i++)
            {
                string field = fields[i].Trim();
                if (field.Length == 0 && (i < fields.Length - 1 || mark < 0)) throw Invalid(text);
                long n = ReadNumber(field, text);
                anyDigit |= field.Length > 0;
                // Fields after the first are bounded: minutes and seconds below 60.
                if (i > 0 && n >= 60) throw Invalid(text);
                total += n * units[units.Length - fields.Length + i];
            }
            if (fraction.Length > 0)
            {
                ReadNumber(fraction, text);
                anyDigit = true;
                // Only 1/10000 s is kept; further digits are cut off.
                total += ReadNumber(fraction.Length > 4 ? fraction.Substring(0, 4) : fraction.PadRight(4, '0'), text);
            }
            if (!anyDigit || total > int.MaxValue) throw Invalid(text);
            return (int)(negative ? -total : total);
        }

        static long ReadNumber(string digits, string text)
        {
            long n = 0;
            foreach (char c in digits)
            {
                if (c < '0' || c > '9' || n > int.MaxValue) throw Invalid(text);
                n = n * 10 + (c - '0');
            }
            return n;
        }

        static FormatException Invalid(string text) => new FormatException("'" + text + "' is not a time.");
    }
}
