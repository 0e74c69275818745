/*
 * Turns received display lines and configured templates into display text. Parse accepts a line
 * only if its leading address letter matches Address, or both are absent, then rebuilds
 * DisplayString by picking characters through the settings' ByteMapping, which raises
 * PropertyChanged. GetTemplateOutput works the other way: it renders a DisplayTemplateSettings as
 * clock, date, runtime, countdown or text, formats it with the GazDLine builder chosen by the
 * settings' Mode, and prefixes Address. GetTime supplies the time-difference modes, clamping and
 * padding them to the device's precision.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using evdaro.Competition;

namespace evdaro.Display.Wpf
{
    [Serializable]
	[TypeConverter(typeof(evdaro.Settings.ExpandableConverter<DisplayTemplateSettings>))]
	public class DisplayTemplateSettings
	{
		public enum TemplateModes
		{
            Clear,
			TimeOfDay,
			CountdownRuntime,
			Runtime,
			Countdown,
			Text,
			Date
		}

		public string Name { get; set; }
		public TemplateModes Mode { get; set; }
		public int DisplayIndex { get; set; }
		public string Text { get; set; }
		public string ReferenceTimeOfDay { get; set; }
		public Precision Precision { get; set; }
		public string ClockFormat { get; set; }
		public string DateFormat { get; set; }

		public DisplayTemplateSettings()
		{
            Name = "";
            Mode = TemplateModes.Clear;
            DisplayIndex = 0;
            Text = "";
            ReferenceTimeOfDay = "";
            Precision = Precision.p1_100;
            ClockFormat = "HH:mm:ss";
            DateFormat = "dd.MM.yy";
		}

		/// <summary>
		/// Example: Name "Start", DisplayIndex 2, Countdown and reference "10:00:00" give "Start -
		/// 2 Countdown (10:00:00)"; an empty Name drops the prefix.
		/// </summary>
		public override string ToString()
		{
            string str = this.Name != "" ? this.Name + " - " : "";
            str += DisplayIndex + " " + Mode.ToString();
			switch (Mode)
			{
				case TemplateModes.CountdownRuntime:
				case TemplateModes.Countdown:
				case TemplateModes.Runtime:
                    str += " (" + ReferenceTimeOfDay + ")";
                    break;
                case TemplateModes.Text:
                    str += " (" + Text + ")";
                    break;
			}
            return str;
		}
	}

    public class GazDlineDisplay : INotifyPropertyChanged
    {
        /// <summary>
        /// Reused by every Parse call and cleared before each rebuild.
        /// </summary>
        StringBuilder sb = new StringBuilder();
        #region Properties

        private GazDlineDisplaySettings settings;
        private string displayString = "";

        public GazDlineDisplaySettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public string DisplayString
        {
            get
            {
                return displayString;
            }
            set
            {
                displayString = value;
                OnPropertyChanged("DisplayString");
            }
        }

        #endregion Properties

        public GazDlineDisplay(GazDlineDisplaySettings settings)
        {
            this.Settings = settings;
        }

        public void Parse(string line)
        {
            if (string.IsNullOrEmpty(line))
            {
                return;
            }
            // On a match with a non-empty Address the leading letter is removed from line, so
            // ByteMapping positions count from the first character after it.
            if (!IsForThisDevice(ref line))
            {
                return;
            }

            // ByteMapping must not be empty, since Max throws on an empty sequence; a line shorter
            // than the largest position leaves DisplayString unchanged.
            var max = this.Settings.ByteMapping.Max();
            if (line.Length >= max) 
            {
                sb.Clear();
                // Positions are 1-based and 0 yields a space. Example: mapping 2,3,0,5 on "12345"
                // gives "23 5".
                foreach (var t in this.Settings.ByteMapping)
                {
                    if (t == 0)
                    {
                        sb.Append(" ");
                    }
                    else if (t <= line.Length)
                    {
                        sb.Append(line[t - 1]);
                    }
                    else
                    {
                        sb.Append("?");
                    }
                }
                this.DisplayString = sb.ToString();
            }
        }

        /// <summary>
        /// Matches when the extracted letter equals Address: Address "" accepts only lines that do
        /// not start with A-I, and an Address outside A-I never matches.
        /// </summary>
        private bool IsForThisDevice(ref string a)
        {
            string str = IsForThisDevice_GetAddress(a);
            string str1 = Address;
            bool flag = str ==str1;
            if (flag && str1 != "")
            {
                a = a.Substring(1);
            }
            return flag;
        }

        private string IsForThisDevice_GetAddress(string a)
        {
            // line must be non-empty here; Parse checks that before calling.
            string str = a.Substring(0, 1);
            switch (str)
            {
                case "A":
                case "B":
                case "C":
                case "D":
                case "E":
                case "F":
                case "G":
                case "H":
                case "I":
                    return str;

                default:
                    return "";
            }
        }

        public string Address
        {
            get
            {
                // A single digit 1-9 maps to the letters A-I, so "3" becomes "C"; letters are
                // upper-cased and any other value is returned as trimmed.
                string str = this.Settings.Address.Trim().ToUpper();
                if (str.Length == 1)
                {
                    switch (str[0])
                    {
                        case '1':
                            {
                                str = "A";
                                break;
                            }

                        case '2':
                            {
                                str = "B";
                                break;
                            }

                        case '3':
                            {
                                str = "C";
                                break;
                            }

                        case '4':
                            {
                                str = "D";
                                break;
                            }

                        case '5':
                            {
                                str = "E";
                                break;
                            }

                        case '6':
                            {
                                str = "F";
                                break;
                            }

                        case '7':
                            {
                                str = "G";
                                break;
                            }

                        case '8':
                            {
                                str = "H";
                                break;
                            }

                        case '9':
                            {
                                str = "I";
                                break;
                            }
                    }
                }
                return str;
            }
        }

        #region INotifyPropertyChanged

	    public event PropertyChangedEventHandler PropertyChanged;

	    private void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
        #endregion INotifyPropertyChanged

        /// <summary>
        /// TimeOfDay and Date use DateTime.Now, and the three time-difference modes come from
        /// GetTime. Clear yields blank digits, for example "   e  :  :  a  " in the hours layout.
        /// </summary>
        public string GetTemplateOutput(DisplayTemplateSettings template)
        {
            string str = "";
            string specialChars = null;
            switch (template.Mode)
            {
                case DisplayTemplateSettings.TemplateModes.Clear:
                    str = "";
                    break;
                case DisplayTemplateSettings.TemplateModes.TimeOfDay:
                    var dt = DateTime.Now;
                    str = dt.ToString(template.ClockFormat);
                    // Unless the format ends in fractions, colons are replaced by spaces on odd
                    // seconds, so they show only on even ones.
                    if (!template.ClockFormat.EndsWith("f") && dt.Second % 2 != 0)
                    {
                        str = str.Replace(":", " ");
                    }
                    // Passed as the fixed seconds separator, so the clock keeps ':' there instead
                    // of the separator chosen from its text.
                    specialChars = ":";
                    break;
                case DisplayTemplateSettings.TemplateModes.Date:
                    str = DateTime.Now.ToString(template.DateFormat);
                    break;
                case DisplayTemplateSettings.TemplateModes.CountdownRuntime:
                    str = GetTime(template);
                    break;
                case DisplayTemplateSettings.TemplateModes.Runtime:
                    str = GetTime(template);
                    break;
                case DisplayTemplateSettings.TemplateModes.Countdown:
                    str = GetTime(template);
                    break;
                case DisplayTemplateSettings.TemplateModes.Text:
                    str = template.Text;
                    break;
                default:
                    throw new NotImplementedException();
            }
            // evdaro and HoursMinutesSeconds_BibRank use the hours layout, the two
            // MinutesSecondsFractions modes use the minutes layout, and every other Mode uses the
            // comma-interleaved GetDLineString.
            if (Settings.Mode == GazDlineDisplaySettings.Modes.evdaro || Settings.Mode == GazDlineDisplaySettings.Modes.HoursMinutesSeconds_BibRank)
            {
                str = GazDLine.GetGazStringForDLineHours(0, 0, str);
            }
            else if (Settings.Mode == GazDlineDisplaySettings.Modes.MinutesSecondsFractions || Settings.Mode == GazDlineDisplaySettings.Modes.MinutesSecondsFractions_BibRank)
            {
                str = GazDLine.GetGazStringForDLine(0, 0, str, specialChars);
            }
            else
            {
                str = GazDLine.GetDLineString(str);
            }

            return this.Address + str;
        }

        private string GetTime(DisplayTemplateSettings a)
        {
            // diff is the current Clock time minus the reference time, so it is negative before
            // the reference and positive after it.
            var refTime = new Time(a.ReferenceTimeOfDay, true);
            var diff = Clock.CurrentTime.Subtract(refTime);
            // The device limit is p1_1000 for Dline and p1_100 otherwise, lowered to the
            // template's precision if that is smaller in enum order.
            var usedDeviceMaxPrecision = this.Settings.Type == GazDlineDisplaySettings.Types.Dline ? Precision.p1_1000 : Precision.p1_100;
            if (usedDeviceMaxPrecision > a.Precision)
            {
                usedDeviceMaxPrecision = a.Precision;
            }

            // Runtime shows zero before the reference and Countdown shows zero after it;
            // CountdownRuntime keeps the signed value. A clamped zero uses the template's own
            // precision, so no padding follows.
            switch (a.Mode)
            {
                case DisplayTemplateSettings.TemplateModes.Runtime:
                    if (diff.Value < 0)
                    {
                        diff.Value = 0;
                        usedDeviceMaxPrecision = a.Precision;
                    }
                    break;
                case DisplayTemplateSettings.TemplateModes.Countdown:
                    if (diff.Value > 0)
                    {
                        diff.Value = 0;
                        usedDeviceMaxPrecision = a.Precision;
                    }
                    break;
            }

            // When the device limit cuts precision, trailing spaces equal to the numeric
            // difference of the two Precision values are added.
            var spacesCount = a.Precision != usedDeviceMaxPrecision ? new string(' ', Math.Abs((int)usedDeviceMaxPrecision - (int)a.Precision)) : "";
            var specialChars = "";

            // A marker character is prepended only while a positive difference is under one
            // minute, chosen by whether seconds are at least 10.
            if (diff.Hours == 0 && diff.Minutes == 0 && diff.Value > 0)
            {
                if (diff.Seconds >= 10)
                {
                    specialChars += "Ά";
                }
                else
                {
                    specialChars += "Ώ";
                }
            }

            specialChars = specialChars + diff.ToString(usedDeviceMaxPrecision, false, Competition.RoundingMode.Trim) + spacesCount;
            return specialChars;
        }
    }
}
