/*
 * Holds one competitor's result record and derives display strings and status codes from it.
 * DisqualificationIndex is the single source of status: it drives State, which in turn drives
 * AthleticaStatus, while HasStatus and HasValidResult decide whether ResultString shows a time,
 * the disqualification text or nothing. Synchronization carries only a time of day.
 */
using evdaro.Competition;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.AdditionalTimingLibrary.OptiExchange.Messages;
using System;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    /// <summary>
    /// Extends the competitor record with timing and ranking fields; several derived values, such
    /// as time differences, speeds and deltas, are already formatted as strings.
    /// </summary>
    public class OptiCompetitorResults : OptiCompetitor
    {
        public int DisplayIndex { get; set; }
        public int Rank { get; set; }
        public string Disqualification { get; set; }
        /// <summary>
        /// Null means the competitor has no status; any value is an index that State maps to a
        /// status code.
        /// </summary>
        public int? DisqualificationIndex { get; set; }
        public Time Starttime { get; set; }
        public Time Finishtime { get; set; }
        public Time RuntimeInternal { get; set; }
        public Time RuntimeDisplay { get; set; }
        public Precision RuntimeDisplayPrecision { get; set; }
        public string DifferenceToWinner { get; set; }
        public string DifferenceToPrevious { get; set; }
        public string ReactionTime { get; set; }
        public string CycleTime { get; set; }
        public string KilometerTime { get; set; }
        public int MissingLaps { get; set; }
        public string AverageSpeed { get; set; }
        public string HorseUnits { get; set; }
        public string AustralianDelta { get; set; }

        /// <summary>
        /// Strings start empty and times start as new Time instances, so the display properties
        /// yield text rather than null right after construction, and State reads OK.
        /// </summary>
        public OptiCompetitorResults() :
            base()
        {
            DisqualificationIndex = null;
            Disqualification = "";
            Starttime = new Time();
            Finishtime = new Time();
            RuntimeDisplay = new Time();
            DifferenceToPrevious = "";
            DifferenceToWinner = "";
            ReactionTime = "";
            RuntimeInternal = new Time();
            KilometerTime = "";
            AverageSpeed = "";
            HorseUnits = "";
            AustralianDelta = "";
        }

        /// <summary>
        /// Appends the display time trimmed to RuntimeDisplayPrecision; the Disqualification text
        /// is used only when RuntimeDisplay has been set to null.
        /// </summary>
        override public string ToString()
        {
            return base.ToString() + ' ' + (RuntimeDisplay != null ? RuntimeDisplay.ToString(RuntimeDisplayPrecision, false, RoundingMode.Trim) : Disqualification);
        }

        /// <summary>
        /// Translates DisqualificationIndex into a status code; a null index means OK.
        /// </summary>
        public States State
        {
            get
            {
                if (DisqualificationIndex != null)
                {
                    switch (DisqualificationIndex)
                    {
                        case 0:
                            return States.DNS;
                        case 1:
                            return States.DNF;
                        case 2:
                            return States.DSQ;
                        case 3:
                            return States.CAN;
                        case 4:
                            return States.SUR;
                        case 5:
                            return States.DQR;
                        case 6:
                            return States.DQB;
                        case 7:
                            return States.DQA;
                        case 8:
                            return States.PAF;
                        case 9:
                            return States.GAF;
                        case 10:
                            return States.FAL;
                        case 11:
                            return States.DRL;
                        case 12:
                            return States.FR1;
                        case 13:
                            return States.FR2;
                        case 14:
                            return States.FR3;
                        case 15:
                            return States.FR4;
                        case 16:
                            return States.FR5;
                        // Any index outside 0 to 16, for example 17 or -1, is treated as DSQ.
                        default:
                            return States.DSQ;
                    }
                }
                else
                {
                    return States.OK;
                }
            }
        }

        /// <summary>
        /// Reduces State to a four-value numeric status: OK gives 3, DNS gives 0, DNF and SUR give
        /// 1, and everything else gives 2.
        /// </summary>
        public int AthleticaStatus
        {
            get
            {
                switch (State)
                {
                    case States.OK:
                        return 3;
                    case States.DNS:
                        return 0;
                    case States.DNF:
                    case States.SUR:
                        return 1;
                    case States.DSQ:
                        return 2;
                    // Every other state, for example FAL or DQR, reports 2, the same as DSQ.
                    default:
                        return 2;
                }
            }
        }

        public string RuntimeDisplayString
        {
            get
            {
                // A null RuntimeDisplay yields an empty string instead of throwing.
                return RuntimeDisplay?.ToString(RuntimeDisplayPrecision, false, RoundingMode.Trim) ?? "";
            }
        }
        public string RankString
        {
            get
            {
                // Only ranks from 1 to int.MaxValue - 1 are printed, so Rank 0, a negative rank or
                // int.MaxValue all give "". Bib and lane below follow the same rule.
                if (Rank > 0 && Rank < int.MaxValue)
                {
                    return Rank.ToString();
                }
                return "";
            }
        }
        public string BibString
        {
            get
            {
                if (Bib > 0 && Bib < int.MaxValue)
                {
                    return Bib.ToString();
                }
                return "";
            }
        }
        public string LaneString
        {
            get
            {
                if (Lane > 0 && Lane < int.MaxValue)
                {
                    return Lane.ToString();
                }
                return "";
            }
        }

        public bool HasValidResult
        {
            get
            {
                // A status always wins over a time: a competitor with DisqualificationIndex 1 is
                // invalid even if RuntimeDisplay holds a positive value.
                return !HasStatus && RuntimeDisplay != null && RuntimeDisplay.Value > 0;
            }
        }

        public bool HasStatus
        {
            get
            {
                return DisqualificationIndex != null;
            }
        }

        public string Name
        {
            get
            {
                // Last name comes first, followed by one space and the first name.
                return Lastname + ' ' + Firstname;
            }
        }

        /// <summary>
        /// Checked in priority order: a valid time, then the disqualification text, and otherwise
        /// an empty string, for example when there is no status and the display time is not
        /// positive.
        /// </summary>
        public string ResultString
        {
            get
            {
                if (HasValidResult)
                {
                    return RuntimeDisplayString;
                }
                else if (HasStatus)
                {
                    return Disqualification;
                }
                else
                {
                    return "";
                }
            }
        }
    }

    /// <summary>
    /// Carries the current time of day, initialized to a new Time so it is never null after
    /// construction.
    /// </summary>
    public class Synchronization
    {
        public Time CurrentTimeOfDay { get; set; }

        public Synchronization()
        {
            CurrentTimeOfDay = new Time();
        }
    }

}
