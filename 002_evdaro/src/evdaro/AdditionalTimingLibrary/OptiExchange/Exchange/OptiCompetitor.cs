/*
 * Holds one competitor's entry data as plain settable properties: identity numbers, names,
 * affiliation, horse details, class and distance. The constructor fills most text fields with
 * empty strings so callers can concatenate or compare them without null checks.
 */
namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class OptiCompetitor
    {
        public int Id { get; set; }
        public int Bib { get; set; }
        public int Lane { get; set; }
        public string Code { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Club { get; set; }
        public string Nation { get; set; }
        public string Gender { get; set; }
        public string YearOrBirthday { get; set; }
        public string Horse { get; set; }
        public string HorseDriver { get; set; }
        public string HorseOwner { get; set; }
        public string City { get; set; }
        public string Team { get; set; }
        public string Class { get; set; }
        public decimal Distance { get; set; }
        public string Reserved1 { get; set; }
        public string Reserved2 { get; set; }
        public string Reserved3 { get; set; }
        public string Reserved4 { get; set; }
        public string Reserved5 { get; set; }

        /// <summary>
        /// YearOrBirthday and Reserved1 to Reserved5 are not set here and start as null, unlike the
        /// other text fields; numeric fields such as Bib, Lane and Distance start at zero.
        /// </summary>
        public OptiCompetitor()
        {
            Code = "";
            Firstname = "";
            Lastname = "";
            Club = "";
            Nation = "";
            Gender = "";
            Horse = "";
            HorseDriver = "";
            HorseOwner = "";
            City = "";
            Team = "";
            Class = "";
        }


        public override string ToString()
        {
            return "Lane " + Lane.ToString() + " (Bib " + Bib.ToString();
        }
    }
}
