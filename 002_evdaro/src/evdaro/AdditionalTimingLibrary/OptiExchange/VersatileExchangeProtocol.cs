namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// The versatile exchange protocol with the element and attribute names of the result
    /// fragments the exchange outputs send. Names within one fragment are all different, because
    /// an element cannot carry one attribute twice.
    /// </summary>
    public class VersatileExchangeProtocol : Communication.Timing.Daldemex.VersatileExchangeProtocol
    {
        /// <summary>
        /// The result tags use the same names as HeatProtocol's Tag, SessionTag and EventTag.
        /// </summary>
        public const string READER_RESULT = "Result";
        public const string READER_RESULT_HEATTAG = "Tag";
        public const string READER_RESULT_SESSIONTAG = "SessionTag";
        public const string READER_RESULT_EVENTTAG = "EventTag";
        public const string BIB = "Bib";

        public const string RESULT_RANK = "Rank";
        public const string RESULT_FINISH_TIME = "Finishtime";
        public const string RESULT_LANE = "Lane";
        public const string RESULT_DISQUALIFICATION = "Disqualification";
        public const string RESULT_RUNTIME_DISPLAY = "Runtime";
        public const string RESULT_RUNTIME_INTERNAL = "RuntimeFullPrecision";
        public const string RESULT_DISTANCE = "Distance";
        public const string RESULT_DIFFERENCE_TO_WINNER = "DifferenceToWinner";
        public const string RESULT_DIFFERENCE_TO_PREVIOUS = "DifferenceToPrevious";
        /// <summary>
        /// Reserved4 sits with the result names, while 1–3 and 5 sit with the competitor names. A
        /// new reserved name must not reuse any of them.
        /// </summary>
        public const string RESULT_RESERVED_4 = "Reserved4";
        public const string RESULT_STATE = "State";

        public const string MINI_COMPETITOR = "Comp";
        public const string MINI_COMPETITOR_CLASS = "Class";
        public const string MINI_COMPETITOR_LAST_NAME = "Lastname";
        public const string MINI_COMPETITOR_FIRST_NAME = "Firstname";
        public const string MINI_COMPETITOR_NATION = "Nation";
        public const string MINI_COMPETITOR_CLUB = "Club";
        public const string MINI_COMPETITOR_TEAM = "Team";
        /// <summary>
        /// The sent name is "Year", shorter than the constant, so match on the value.
        /// </summary>
        public const string MINI_COMPETITOR_YEAR_BIRTHDAY = "Year";
        public const string MINI_COMPETITOR_GENDER = "Gender";
        public const string MINI_COMPETITOR_CITY = "City";
        public const string MINI_COMPETITOR_CODE = "Code";
        public const string MINI_COMPETITOR_HORSE_DRIVER = "HorseDriver";
        public const string MINI_COMPETITOR_HORSE_OWNER = "HorseOwner";
        public const string MINI_COMPETITOR_HORSE = "Horse";
        public const string MINI_COMPETITOR_HORSE_UNITS = "HorseUnits";
        public const string MINI_COMPETITOR_RESERVED_1 = "Reserved1";
        public const string MINI_COMPETITOR_RESERVED_2 = "Reserved2";
        public const string MINI_COMPETITOR_RESERVED_3 = "Reserved3";
        public const string MINI_COMPETITOR_RESERVED_5 = "Reserved5";

        /// <summary>
        /// Application and version pass unchanged to the base protocol.
        /// </summary>
        public VersatileExchangeProtocol(string application, string version) : base(application, version)
        {
        }
    }

    /// <summary>
    /// Element and attribute names of the heat fragments (heat, start, intermediate, finish, wind).
    /// </summary>
    public static class HeatProtocol
    {
        public const string HEAT = "Heat";
        public const string HEAT_START = "HeatStart";
        public const string HEAT_START_OFFICIAL = "HeatStartOfficial";
        public const string HEAT_INTERMEDIATE = "HeatIntermediate";
        public const string HEAT_FINISH_UNOFFICIAL = "HeatFinishUnofficial";
        public const string HEAT_WIND = "HeatWind";

        /// <summary>
        /// The heat tag goes by two attribute names, "HeatTag" and "Tag". Which one a fragment uses
        /// depends on the constant chosen.
        /// </summary>
        public const string HEAT_TAG = "HeatTag";
        public const string HEAT_TAG_WITHOUT_PREFIX = "Tag";
        public const string HEAT_SESSION_TAG = "SessionTag";
        public const string HEAT_EVENT_TAG = "EventTag";

        public const string HEAT_START_TIME = "Starttime";
        public const string HEAT_FINISH_TIME = "Finishtime";
        public const string HEAT_RUNTIME = "Runtime";
        public const string HEAT_FULL_NAME = "FullName";
        public const string HEAT_WIND_VALUE = "Wind";
        public const string HEAT_WIND_UNIT = "WindUnit";
        public const string HEAT_DISTANCE = "Distance";

        /// <summary>
        /// TimeOfDay and Runtime repeat across start, intermediate and finish. Each sits in its own
        /// element, so no element carries one twice.
        /// </summary>
        public const string HEAT_START_TIMEOFDAY = "TimeOfDay";
        public const string HEAT_INTERMEDIATE_TIMEOFDAY = "TimeOfDay";
        public const string HEAT_INTERMEDIATE_RUNTIME = "Runtime";
        public const string HEAT_FINISH_TIMEOFDAY = "TimeOfDay";
        public const string HEAT_FINISH_RUNTIME = "Runtime";
    }
}
