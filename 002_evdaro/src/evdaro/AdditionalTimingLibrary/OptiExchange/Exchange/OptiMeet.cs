/*
 * Top of the exchange hierarchy: a meet with its organising details and the list of sessions, each
 * holding events and their heats. GetSingleEventHeats offers a shortcut to the heats when the meet
 * holds just one event.
 */
using System.Collections.Generic;
using System.Linq;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class OptiMeet
    {
        public int Id { get; set; }
        public string Tag { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string Nation { get; set; }
        public string Organizer { get; set; }
        public string Promoter { get; set; }
        public string Timekeeping { get; set; }
        public List<OptiSession> Sessions { get; set; }

        public OptiMeet()
        {
            Id = -1;
            Name = "";
            City = "";
            Nation = "";
            Organizer = "";
            Promoter = "";
            Timekeeping = "";
            Sessions = new List<OptiSession>();
        }

        public override string ToString()
        {
            return Name + " --> " + Sessions.Count.ToString() + " Sessions";
        }

        /// <summary>
        /// Returns the first event's heat list itself, not a copy, only when there is exactly one
        /// session holding exactly one event; zero or several of either returns null.
        /// </summary>
        internal List<OptiHeat> GetSingleEventHeats()
        {
            if(Sessions.Count != 1)
            {
                return null;
            }

            if(Sessions.First().Events.Count != 1)
            {
                return null;
            }
            
            return Sessions.First().Events.First().Heats;
        }
    }
}
