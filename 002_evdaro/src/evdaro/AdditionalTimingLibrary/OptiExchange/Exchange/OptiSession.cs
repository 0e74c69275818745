/*
 * Describes one session of a meet, with its place, type and date, and owns the events held in it.
 */
using System;
using System.Collections.Generic;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class OptiSession
    {
        public int Id { get; set; }
        public string Tag { get; set; }
        public string Name { get; set; }
        public int Nr { get; set; }
        public string Location { get; set; }
        public string Type { get; set; }
        public DateTime Date { get; set; }
        public List<OptiEvent> Events { get; set; }


        /// <summary>
        /// Date starts at DateTime.MinValue rather than a real day and Id at -1; Tag stays null
        /// while Events starts empty.
        /// </summary>
        public OptiSession()
        {
            Id = -1;
            Name = "";
            Location = "";
            Type = "";
            Date = DateTime.MinValue;
            Events = new List<OptiEvent>();
        }


        public override string ToString()
        {
            return Name + " --> " + Events.Count.ToString() + " Events";
        }
    }
}
