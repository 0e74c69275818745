/*
 * Represents one heat with its session and event naming, scheduled and measured times, ranking
 * settings, wind reading and competitor results. The wind properties turn the nullable Wind and
 * WindUnit into text and return empty strings while no wind is set; ClearWind empties both
 * together.
 */
using evdaro.Competition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class OptiHeat
    {
        public int Id { get; set; }
        public string Tag { get; set; }
        public string SessionTag { get; set; }
        public string EventTag { get; set; }
        public string HeatName { get; set; }
        public int Nr { get; set; }
        public string MeetingName { get; set; }
        public DateTime Date { get; set; }

        public Time ScheduledStarttime { get; set; }
        public Time Starttime { get; set; }
        public Time Finishtime { get; set; }
        public Time Runtime { get; set; }

        public Precision RuntimePrecision { get; set; }
        public bool UseRoundedTimeForRanking { get; set; }

        public decimal? Wind { get; set; }
        public WindUnits? WindUnit { get; set; }
        public WindMeasurements? WindMeasurement { get; set; }
        public int? DistanceMeters { get; set; }
        public string DistanceUser { get; set; }
        public DistanceTypes? DistanceType { get; set; }
        public List<OptiCompetitorResults> Competitors { get; set; }

        /// <summary>
        /// Falls back to HeatName while the stored full name is null or empty, so a heat with only
        /// a short name still shows one; the constructor's empty assignment starts it in this
        /// fallback state.
        /// </summary>
        public string FullName
        {
            get
            {
                if(string.IsNullOrEmpty(mFullName))
                {
                    return HeatName;
                }

                return mFullName;
            }
            set
            {
                mFullName = value;
            }
        }

        private string mFullName = "";

        /// <summary>
        /// Joins session, event and heat names with underscores, e.g. Day1, 100m and Final give
        /// Day1_100m_Final; a null name adds nothing, leaving adjacent underscores.
        /// </summary>
        public string ConcenatedName
        {
            get
            {
                return SessionName + "_" + EventName + "_" + HeatName;
            }
        }

        public int SessionId { get; set; }
        public int SessionNr { get; set; }
        public string SessionName { get; set; }
        public int EventId { get; set; }
        public int EventNr { get; set; }
        public string EventName { get; set; }

        /// <summary>
        /// Each time gets its own Time instance so none is null; ranking defaults to the rounded
        /// time and the unit to metres per second while Wind itself stays null.
        /// </summary>
        public OptiHeat()
        {
            Id = -1;
            HeatName = "";
            FullName = "";
            Competitors = new List<OptiCompetitorResults>();

            ScheduledStarttime = new Time();
            Starttime = new Time();
            Finishtime = new Time();
            Runtime = new Time();
            UseRoundedTimeForRanking = true;
            WindUnit = WindUnits.MetersPerSecond;
        }


        public override string ToString()
        {
            return HeatName + " --> " + Competitors.Count.ToString() + " Competitors (" + FullName;
        }

        internal void ClearWind()
        {
            Wind = null;
            WindUnit = null;
        }

        /// <summary>
        /// Any WindUnit not matched above, null included, falls to the default branch and yields
        /// knots.
        /// </summary>
        public string WindUnitString
        {
            get
            {
                switch (WindUnit)
                {
                    case WindUnits.MilesPerHour:
                    {
                        return "mph";
                    }
                    case WindUnits.MetersPerSecond:
                    {
                        return "m/s";
                    }
                    case WindUnits.FeetsPerSecond:
                    {
                        return "ft/s";
                    }
                    default:
                    {
                        return "knots";
                    }
                }
            }
        }

        /// <summary>
        /// True once at least one competitor has a status or a valid result; an empty competitor
        /// list gives false.
        /// </summary>
        public bool AnyCompetitorHasResults
        {
            get
            {
                return Competitors.Any(a => a.HasStatus || a.HasValidResult);
            }
        }

        /// <summary>
        /// Formats with one decimal in the current culture, e.g. 2 becomes 2.0; returns empty when
        /// no wind is recorded.
        /// </summary>
        public string WindValueString
        {
            get
            {
                if(!Wind.HasValue)
                {
                    return "";
                }
                return Wind.Value.ToString("0.0");
            }
        }

        /// <summary>
        /// Two spaces separate value and unit, e.g. 2.0  m/s.
        /// </summary>
        public string WindValueUnitString
        {
            get
            {
                if (!Wind.HasValue)
                {
                    return "";
                }
                return WindValueString + "  " + WindUnitString;
            }
        }       
    }
}
