/*
 * Parses Timy training-reference lines into a TrainingRefEventArgs and raises
 * OnTrainingRefReceived for every line of at least 22 characters. The reference-run flag comes
 * from column 0, the bib from columns 1-4 and the run number from the last two characters.
 * GetMeasurementPoint must run first, because it sets the Type that the switch then uses to choose
 * between reading a time and reading a speed. The method returns false in all cases.
 */
using System;
using evdaro.Competition;
using System.Globalization;

namespace evdaro.Communication.Timing.Daldemex
{
    /// <summary>
    /// A data holder filled by TimyTrainingRef.ParseLine. It carries either Runtime or Speed,
    /// depending on Type.
    /// </summary>
    public class TrainingRefEventArgs : EventArgs
    {
        private bool _isReferenceRun;
        private int _bib;
        private int _run;
        private TrainingRefMeasurementPoints _measurementPoint;
        private int _intermediateNumber;
        private TrainingRefmeasurementTypes _type;
        private Time _runtime;
        private decimal _speed;

        public bool IsReferenceRun
        {
            get { return _isReferenceRun; }
            set {_isReferenceRun = value; }
        }
        public int Bib
        {
            get { return _bib; }
            set { _bib = value; }
        }
        public int Run
        {
            get { return _run; }
            set { _run = value; }
        }
        public TrainingRefMeasurementPoints MeasurementPoint
        {
            get { return _measurementPoint; }
            set { _measurementPoint = value; }
        }
        public int IntermediateNumber
        {
            get { return _intermediateNumber; }
            set { _intermediateNumber = value; }
        }
        public TrainingRefmeasurementTypes Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public Time Runtime
        {
            get { return _runtime; }
            set { _runtime = value; }
        }
        public decimal Speed
        {
            get { return _speed; }
            set { _speed = value; }
        }
    }

    public class TimyTrainingRef
    {
        /// <summary>
        /// Fixed en-US so that speeds with a dot separator parse the same on any machine culture.
        /// </summary>
        internal static CultureInfo cultureInfoStopwatch = new CultureInfo("en-US");
        public static bool ParseLine(TimingEvents timing, string line)
        {
            if (line.Length < 22) return false;
            TrainingRefEventArgs ti = new TrainingRefEventArgs();
            // Only an uppercase "R" at column 0 marks a reference run.
            ti.IsReferenceRun = line.Substring(0, 1) == "R";
            int intvalueReader = 0;
            int.TryParse(line.Substring(1, 4), out intvalueReader);
            ti.Bib = intvalueReader;
            int intValue = 0;
            // The run number is read from the end of the line, whatever its length. A line ending
            // "03" gives run 3, and a non-numeric ending gives 0.
            int.TryParse(line.Substring(line.Length - 2, 2), out intValue);
            ti.Run = intValue;

            // For a tag that matches no branch, MeasurementPoint, Type and IntermediateNumber keep
            // their default values.
            GetMeasurementPoint(line, ti);

            switch (ti.Type)
            {
                case TrainingRefmeasurementTypes.Runtime:
                    // The time length is capped by the line length, so the 22-character minimum
                    // still yields a 12-character field.
                    ti.Runtime = Timy.ParseTimeOfDay(line.Substring(10, Math.Min(13, line.Length - 10)), false);
                    break;
                case TrainingRefmeasurementTypes.Speed:
                    // Decimal.Parse throws on a malformed field, so such a line raises no event.
                    ti.Speed = Decimal.Parse(line.Substring(12,6), cultureInfoStopwatch);
                    break;
                case TrainingRefmeasurementTypes.Section:
                    // Section times use the full 13 characters of columns 10-22.
                    ti.Runtime = Timy.ParseTimeOfDay(line.Substring(10, 13), false);
                    break;
            }
            timing.OnTrainingRefReceived(ti);
            return false;
        }

        static private void GetMeasurementPoint(string line, TrainingRefEventArgs ti)
        {
            // The three-character tag in columns 6-8 decides both the measurement point and
            // whether the value is a time or a speed.
            string channel = line.Substring(6, 3);
            if (channel == "cro")
            {
                ti.MeasurementPoint = TrainingRefMeasurementPoints.Start;
                // A start line is a speed line only when this marker text occurs anywhere in the
                // line. Otherwise it is a run time.
                if (line.Contains("ad92ADÅRE"))
                {
                    ti.Type = TrainingRefmeasurementTypes.Speed;
                }
                else
                {
                    ti.Type = TrainingRefmeasurementTypes.Runtime;
                }
            }
            else if (channel == "crG")
            {
                ti.MeasurementPoint = TrainingRefMeasurementPoints.Finish;
                ti.Type = TrainingRefmeasurementTypes.Runtime;
            }
            else if (channel == "crH")
            {
                ti.MeasurementPoint = TrainingRefMeasurementPoints.Finish;
                ti.Type = TrainingRefmeasurementTypes.Speed;
            }
            else if (channel.StartsWith("cr1"))
            {
                ti.MeasurementPoint = TrainingRefMeasurementPoints.Intermediate;
                ti.Type = TrainingRefmeasurementTypes.Runtime;
                // Column 8 is the last character of the tag tested above, so the number is the
                // digit in that prefix: 1 here, and 2 in the "cr2" branch.
                ti.IntermediateNumber = int.Parse(line.Substring(8, 1));
            }
            else if (channel.StartsWith("cr2"))
            {
                ti.MeasurementPoint = TrainingRefMeasurementPoints.Intermediate;
                ti.Type = TrainingRefmeasurementTypes.Speed;
                ti.IntermediateNumber = int.Parse(line.Substring(8, 1));
            }
        }
    }
}
