using System;
using evdaro.Assorted;
using evdaro.Competition;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Tests
{
    /// <summary>
    /// evdaro.Competition.Time and Clock: parsing, formats, rounding, arithmetic, clock offset.
    /// </summary>
    [TestClass]
    public class TimeTests
    {
        [TestMethod]
        public void ParsesDayTimesAndDurationsFromDeviceColumns()
        {
            // Value counts 1/10000 s. 12*3600 + 34*60 + 56 = 45296 s, so 452_960_000 plus 3_400
            // for the .34.
            Assert.AreEqual(452_963_400, new Time("12:34:56.34", true).Value);
            // Column text from the Daldemex lines: blanks around, fraction cut to 1/10000 s, comma decimal.
            Assert.AreEqual(452_967_890, new Time(" 12:34:56.78901 ", true).Value);
            Assert.AreEqual(123_450, new Time("    12.345   ", false).Value);
            Assert.AreEqual(43_400, new Time("4,34", false).Value);
            // Two fields: hours and minutes for a time of day, minutes and seconds for a duration or with a fraction.
            Assert.AreEqual(495_000_000, new Time("13:45", true).Value);
            // As a duration, 13 min 45 s = 825 s = 8_250_000. As a time of day, 13 h 45 min =
            // 49500 s = 495_000_000.
            Assert.AreEqual(8_250_000, new Time("13:45", false).Value);
            // A fraction makes the two fields minutes and seconds even when the text is a time of
            // day: 825.34 s.
            Assert.AreEqual(8_253_400, new Time("13:45.34", true).Value);
            Assert.AreEqual(-52_300, new Time("-5.23", false).Value);
            // The file name form reads back after '-' is turned into ':' again (IDCam Competition).
            Assert.AreEqual(452_963_400, new Time(new Time("12:34:56.34", true).ToFileString().Replace("-", ":"), true).Value);
            // Parse cuts to the precision.
            Assert.AreEqual(452_963_000, Time.Parse("12:34:56.34", true, Precision.p1_10).Value);
        }

        [TestMethod]
        public void EmptyTextIsZeroButMalformedTextThrows()
        {
            Assert.AreEqual(0, new Time("", true).Value);
            Assert.AreEqual(0, new Time("   ", false).Value);
            Assert.AreEqual(0, new Time(null, true).Value);
            // Each text is rejected for a different reason: a bad digit, too many fields, minutes
            // out of range, an empty field, or no digits.
            foreach (var bad in new[] { "12:3x:00", "1:2:3:4", "12:60:00", "12::00", ":", ".", "abc" })
                Assert.ThrowsExactly<FormatException>(() => new Time(bad, true), bad);
        }

        [TestMethod]
        public void FormatsEachPrecisionAsDayTimeAndAsDuration()
        {
            var t = new Time("01:02:03.4567", true);
            string[] dayTimes = { "01:02:03", "01:02:03.4", "01:02:03.45", "01:02:03.456", "01:02:03.4567" };
            for (int p = 0; p <= 4; p++)
                Assert.AreEqual(dayTimes[p], t.ToString((Precision)p, true, RoundingMode.Trim));
            Assert.AreEqual("01:02:03.4567", t.ToString());
            // removeZero drops the leading zero of the hours.
            Assert.AreEqual("1:02:03", t.ToString(Precision.p1_1, removeZero: true));
            // Durations leave out zero leading fields.
            Assert.AreEqual("1:02:03.45", t.ToString(Precision.p1_100, false, RoundingMode.Trim));
            Assert.AreEqual("2:03.4", new Time("2:03.45", false).ToString(Precision.p1_10, false, RoundingMode.Trim));
            Assert.AreEqual("5.07", new Time("5.07", false).ToString(Precision.p1_100, false, RoundingMode.Trim));
            Assert.AreEqual("0.000", new Time().ToString(Precision.p1_1000, false, RoundingMode.Trim));
            Assert.AreEqual("-3.5", new Time(-35, Precision.p1_10).ToString(Precision.p1_10, false, RoundingMode.Trim));
            Assert.AreEqual("+1.23", new Time(1234, Precision.p1_1000).ToDifferenceString(Precision.p1_100));
            // -1:00.56 becomes -1:00.5, not -1:00.6, so the difference string cuts toward zero
            // here.
            Assert.AreEqual("-1:00.5", new Time("-1:00.56", false).ToDifferenceString(Precision.p1_10));
        }

        [TestMethod]
        public void RoundingModesDifferForPositiveAndNegativeTimes()
        {
            var pos = new Time(12_345, Precision.p1_10000);   // 1.2345 s
            var neg = new Time(-12_345, Precision.p1_10000);
            Assert.AreEqual("1.23", pos.ToString(Precision.p1_100, false, RoundingMode.Trim));
            // Round leaves 1.2345 at 1.23, because the rest, 0.0045, is below half of 0.01.
            Assert.AreEqual("1.23", pos.ToString(Precision.p1_100, false, RoundingMode.Round));
            Assert.AreEqual("1.24", pos.ToString(Precision.p1_100, false, RoundingMode.RoundUp));
            Assert.AreEqual("1.23", pos.ToString(Precision.p1_100, false, RoundingMode.RoundDown));
            Assert.AreEqual("1.235", pos.ToString(Precision.p1_1000, false, RoundingMode.Round));
            Assert.AreEqual("-1.23", neg.ToString(Precision.p1_100, false, RoundingMode.Trim));
            // RoundUp goes toward plus infinity and RoundDown toward minus infinity. For -1.2345
            // that gives -1.23 and -1.24, not the other way round.
            Assert.AreEqual("-1.23", neg.ToString(Precision.p1_100, false, RoundingMode.RoundUp));
            Assert.AreEqual("-1.24", neg.ToString(Precision.p1_100, false, RoundingMode.RoundDown));
            // Round takes a half away from zero: -1.2345 becomes -1.235.
            Assert.AreEqual("-1.235", neg.ToString(Precision.p1_1000, false, RoundingMode.Round));
            // Rounding carries into the next field.
            Assert.AreEqual("01:00:00", new Time("00:59:59.5", true).ToString(Precision.p1_1, true, RoundingMode.Round));
            Assert.AreEqual("1:00.0", new Time("59.99", false).ToString(Precision.p1_10, false, RoundingMode.RoundUp));
        }

        [TestMethod]
        public void ArithmeticComparisonAndConversions()
        {
            var start = new Time("12:00:00.1234", true);
            var finish = new Time("12:01:05.6789", true);
            // 12:01:05.6789 - 12:00:00.1234 = 65.5555 s = 655_555.
            Assert.AreEqual(655_555, (finish - start).Value);
            Assert.AreEqual(655_555, finish.Subtract(start).Value);
            Assert.AreEqual(655_500, finish.Subtract(start, Precision.p1_100).Value);
            // The cut to 1/100 goes toward zero for negative results too: -655_500, not -655_600.
            Assert.AreEqual(-655_500, start.Subtract(finish, Precision.p1_100).Value);
            // Subtracting null returns the time unchanged.
            Assert.AreEqual(finish.Value, finish.Subtract(null).Value);
            Assert.AreEqual(finish.Value, (start + finish.Subtract(start)).Value);
            Assert.IsTrue(start < finish && start <= finish && finish > start && finish >= start && !(finish < start));
            Assert.IsTrue(start <= new Time("12:00:00.1234", true) && start >= new Time("12:00:00.1234", true));
            Time none = null;
            // Every comparison with a null Time is false, in either order.
            Assert.IsFalse(start < none || start > none || none <= start || none >= start);

            var d = new Time("-1:02:03.4567", false);
            // Hours, Minutes, Seconds and Fractions are magnitudes. Only TotalSeconds carries the
            // sign: -(3600 + 120 + 3.4567).
            Assert.AreEqual(1, d.Hours);
            Assert.AreEqual(2, d.Minutes);
            Assert.AreEqual(3, d.Seconds);
            Assert.AreEqual(4567, d.Fractions);
            Assert.AreEqual(-3723.4567m, d.TotalSeconds);
            // Hours do not wrap at 24.
            Assert.AreEqual(36, new Time("36:00:00", true).Hours);
            Assert.AreEqual(1000, Time.FromSeconds(0.1f).Value);
            Assert.AreEqual(20_000, Time.FromSeconds(2).Value);
            // 12.34567 s is 123_456.7 units and is cut, not rounded, to 123_456.
            Assert.AreEqual(123_456, Time.FromSeconds(12.34567m).Value);
            Assert.AreEqual(TimeSpan.FromMilliseconds(1500), Time.FromTimeSpan(TimeSpan.FromMilliseconds(1500)).ToTimeSpan());
            // Only the time of day is taken and the date is dropped. 7_890_000 ticks = 0.789 s.
            Assert.AreEqual(452_967_890, Time.FromDateTime(new DateTime(2024, 5, 1, 12, 34, 56).AddTicks(7_890_000)).Value);
            Assert.AreEqual(4000, new Time(4000, Precision.p1_10000).Value);
            // The number is scaled by its precision: 5 tenths = 5000 units.
            Assert.AreEqual(5000, new Time(5, Precision.p1_10).Value);
        }

        /// <summary>
        /// XmlSerializer needs a public type with a public settable property.
        /// </summary>
        public class Holder { public Time Offset { get; set; } }

        [TestMethod]
        public void SettingsKeepTimesThroughXml()
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Holder));
            var text = new System.IO.StringWriter();
            serializer.Serialize(text, new Holder { Offset = new Time(-4321, Precision.p1_10000) });
            var back = (Holder)serializer.Deserialize(new System.IO.StringReader(text.ToString()));
            Assert.AreEqual(-4321, back.Offset.Value);
        }

        [TestMethod]
        public void DaldemexAndGazColumns()
        {
            // 13-character column at position 10 of the device lines.
            Assert.AreEqual("09:05:03.1234", new Time("9:05:03.12345", true).ToDaldemexTime(Precision.p1_10000));
            // The fraction is cut to the precision and blank-padded, so the column stays 13
            // characters wide.
            Assert.AreEqual("09:05:03.12  ", new Time("9:05:03.12345", true).ToDaldemexTime(Precision.p1_100));
            // .99 is cut, not rounded, at whole seconds.
            Assert.AreEqual("09:05:03     ", new Time("9:05:03.99", true).ToDaldemexTime(Precision.p1_1));
            string line = " 0001 C0  " + new Time("13:45:05.34", true).ToDaldemexTime(Precision.p1_10000) + " 00";
            // The prefix " 0001 C0  " is 10 characters, so the time starts at index 10.
            // 13:45:05.34 = 49505.34 s = 495_053_400.
            Assert.AreEqual(495_053_400, new Time(line.Substring(10, 13), true).Value);

            // 16 characters between identifier and rank; the time field ends at column 19 of the 22-character board line.
            Assert.AreEqual("          12.3  ", new Time("12.34", false).ToDaldemexGazTime(Precision.p1_10));
            Assert.AreEqual("        1:02.34 ", new Time("1:02.345", false).ToDaldemexGazTime(Precision.p1_100));
            // At most three fraction digits fit, so p1_10000 shows .123.
            Assert.AreEqual("    13:45:05.123", new Time("13:45:05.1234", true).ToDaldemexGazTime(Precision.p1_10000));
            Assert.AreEqual("    13:45:05    ", new Time("13:45:05.9", true).ToDaldemexGazTime(Precision.p1_1));
            Assert.AreEqual("           0.0  ", new Time().ToDaldemexGazTime(Precision.p1_10));
            // Negative values are cut toward zero as well: -5.25 becomes -5.2.
            Assert.AreEqual("          -5.2  ", new Time("-5.25", false).ToDaldemexGazTime(Precision.p1_10));
            string board = "  7d" + new Time("13:45:05", true).ToDaldemexGazTime(Precision.p1_1) + " 1";
            Assert.AreEqual(22, board.Length);
            Assert.AreEqual("13:45:05", board.Substring(8, 12).Substring(0, 8));
        }

        [TestMethod]
        public void ClockFollowsSetAndReset()
        {
            try
            {
                // The clock is set from a time of day one hour ahead of the machine clock.
                Clock.Set(new Time(DateTime.Now.AddHours(1).ToString("HH:mm:ss.ffff"), true));
                double ahead = (Clock.CurrentDateTime - DateTime.Now).TotalMinutes;
                Assert.IsTrue(Math.Abs(ahead - 60) < 1, "offset " + ahead);
                // Setting null leaves the current offset in place.
                Clock.Set(null);
                Assert.IsTrue(Math.Abs((Clock.CurrentDateTime - DateTime.Now).TotalMinutes - 60) < 1);
                Clock.Reset();
                Assert.IsTrue(Math.Abs((Clock.CurrentDateTime - DateTime.Now).TotalSeconds) < 1);
                Assert.IsTrue(Math.Abs(Clock.CurrentTime.Subtract(Time.FromDateTime(DateTime.Now)).TotalSeconds) < 1);
            }
            finally
            {
                // Clock is static, so an offset left behind would shift the time seen by every
                // later test.
                Clock.Reset();
            }
        }
    }
}
