/*
 * Holds one transponder passing read from a fixed-width decoder line. FromLine cuts the line at
 * fixed columns into input type, code, time of day, signal power, hit count, battery state and a
 * decimal checksum. It stamps the local receive time and records whether the checksum matches.
 * Substring, Enum.Parse and int.Parse throw on short or malformed input, so callers must catch;
 * TimingDataHandler wraps the call in a try block. A failed checksum does not throw; it only
 * leaves Valid false.
 */
using System;

namespace evdaro.Communication.Timing.TagHeuer
{
    public class Passing
    {
        /// <summary>
        /// FromLine only ever assigns New.
        /// </summary>
        public enum PassingTypes
        {
            New,
            DecoderRetransmission,
            Totzeit,
            ManualRetransmission,
            Manual
        }

        /// <summary>
        /// The order matters, because battery digits 0–3 are cast straight to these values: 0 is
        /// Percentage100_75 and 3 is Percentage25_0.
        /// </summary>
        public enum BatteryPowerStates
        {
            Percentage100_75,
            Percentage75_50,
            Percentage50_25,
            Percentage25_0,
            Unknown
        }

        /// <summary>
        /// Parsed by name from columns 1–3, such as "B01". Enum.Parse also accepts numeric text, so
        /// "000" gives STA.
        /// </summary>
        public enum InputTypes
        {
            STA,
            BOX,
            MAN,
            B01,
            B02,
            B03,
            B04,
            B05,
            B06,
            B07,
            B08,
            B09,
            B10,
            Unknown
        }

        /// <summary>
        /// The local clock at parse time, as opposed to Time, which comes from the decoder line.
        /// </summary>
        private Competition.Time _timeReceived;

        public Competition.Time TimeReceived
        {
            get
            {
                return _timeReceived;
            }
            set
            {
                _timeReceived = value;
            }
        }
        private string _line;

        public string Line
        {
            get
            {
                return _line;
            }
            set
            {
                _line = value;
            }
        }
        private InputTypes _inputType;

        public InputTypes InputType
        {
            get
            {
                return _inputType;
            }
            set
            {
                _inputType = value;
            }
        }
        /// <summary>
        /// Holds the decimal value with its leading zeros removed.
        /// </summary>
        private string _code;

        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }
        private string _bib;

        public string Bib
        {
            get
            {
                return _bib;
            }
            set
            {
                _bib = value;
            }
        }
        private Competition.Time _time;

        public Competition.Time Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }
        /// <summary>
        /// Two digits read from columns 25–26.
        /// </summary>
        private int _maxPower = 0;

        public int MaxPower
        {
            get
            {
                return _maxPower;
            }
            set
            {
                _maxPower = value;
            }
        }
        /// <summary>
        /// Two digits read from columns 28–29.
        /// </summary>
        private int _numberTimesSeen = 0;

        public int NumberTimesSeen
        {
            get
            {
                return _numberTimesSeen;
            }
            set
            {
                _numberTimesSeen = value;
            }
        }
        private BatteryPowerStates _batteryState;

        public BatteryPowerStates BatteryState
        {
            get
            {
                return _batteryState;
            }
            set
            {
                _batteryState = value;
            }
        }
        /// <summary>
        /// The value read from the line, not one that was computed.
        /// </summary>
        private int _checksum = 0;

        public int Checksum
        {
            get
            {
                return _checksum;
            }
            set
            {
                _checksum = value;
            }
        }
        /// <summary>
        /// Set by FromLine from CheckChecksum; it is false on a mismatch.
        /// </summary>
        private bool _valid = false;

        public bool Valid
        {
            get
            {
                return _valid;
            }
            set
            {
                _valid = value;
            }
        }

        private PassingTypes _type = PassingTypes.New;

        public PassingTypes Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public Passing()
        {
        }

        public static Passing FromLine(string line)
        {
            Passing passing = new Passing();
            passing.Line = line;
            passing.TimeReceived = Competition.Clock.CurrentTime;
            passing.Type = PassingTypes.New;

            int batteryValue = 0;

            passing.InputType = (InputTypes)Enum.Parse(typeof(InputTypes), line.Substring(1, 3));
            // Round-tripping through int drops leading zeros: "000123" becomes "123".
            passing.Code = (int.Parse(line.Substring(5, 6).Trim())).ToString();
            // Rebuilt as HH:MM:SS.mmm from columns 12–13, 15–16, 18–19 and 21–23, so the separator
            // characters in the line itself are ignored.
            passing.Time = new Competition.Time((line.Substring(12, 2) + ':' + line.Substring(15, 2) + ':' + line.Substring(18, 2) + '.' + line.Substring(21, 3)), true);
            passing.MaxPower = int.Parse(line.Substring(25, 2));
            passing.NumberTimesSeen = int.Parse(line.Substring(28, 2));

            // A non-digit in column 31, or a digit above 3, gives Unknown.
            if (int.TryParse(line.Substring(31, 1), out batteryValue))
            {
                if (batteryValue > 3)
                    passing.BatteryState = BatteryPowerStates.Unknown;
                else
                    passing.BatteryState = (BatteryPowerStates)batteryValue;
            }
            else
                passing.BatteryState = BatteryPowerStates.Unknown;

            // Four decimal digits at columns 33–36; a line shorter than 37 characters throws here.
            passing.Checksum = int.Parse(line.Substring(33, 4));
            passing.Valid = passing.CheckChecksum();

            return passing;
        }

        public bool CheckChecksum()
        {
            // ASCII encoding turns characters above 127 into '?', which changes the sum.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(this.Line);
            int cs = 0;

            // Sums the bytes at indices 1 to 32, skipping the first character, and compares the
            // total with the decimal Checksum.
            for (int i = 2; i <= 33; i++)

                cs += bytes[i - 1];

            if (cs == this.Checksum)
                return true;
            else
                return false;
        }

        public override string ToString()
        {
            // FromLine never sets Bib, so it prints empty unless the caller assigns it.
            return "Bib: " + this.Bib + " Code: " + this.Code + " Time: " + this.Time.ToString();
        }
    }
}
