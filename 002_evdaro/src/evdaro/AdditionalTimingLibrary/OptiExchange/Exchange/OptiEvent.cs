/*
 * Describes one event of a session with its distance and wind settings and owns its heats, sitting
 * between OptiSession and OptiHeat.
 */
using System.Collections.Generic;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class OptiEvent
    {
        public int Id { get; set; }
        public string Tag { get; set; }
        public string Name { get; set; }
        public int Nr { get; set; }
        public WindMeasurements? WindMeasurement { get; set; }
        public int? DistanceMeters { get; set; }
        public string DistanceUser { get; set; }
        public DistanceTypes? DistanceType { get; set; }
        public List<OptiHeat> Heats { get; set; }


        /// <summary>
        /// Id starts at -1 and Heats as an empty list, so counting heats never meets null; Tag and
        /// DistanceUser stay null.
        /// </summary>
        public OptiEvent()
        {
            Id = -1;
            Name = "";
            Heats = new List<OptiHeat>();
        }


        public override string ToString()
        {
            return Name + " --> " + Heats.Count.ToString() + " Heat/s";
        }
    }
}
