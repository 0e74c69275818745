/*
 * Plain data holders for live heat messages. HeatLive carries the session, event and heat numbers,
 * three tags and a time of day. HeatStart, HeatFinish, HeatIntermediate and HeatWind add a reason,
 * a runtime with precision and hold time, a finish mode, or a wind reading. Every constructor
 * chains to HeatLive's, which gives TimeOfDay a fresh Time, so a new instance of any of them
 * starts with a non-null TimeOfDay.
 */
using System;
using System.Xml.Serialization;
using evdaro.Competition;

namespace evdaro.AdditionalTimingLibrary.OptiExchange.Exchange
{
    public class HeatLive
    {
        private int sessionId;
        private int eventId;
        private int heatId;
        private string tag;
        private string eventTag;
        private string sessionTag;
        private Time timeOfDay;

        public int SessionId { get { return sessionId; } set { sessionId = value; } }

        public int EventId { get { return eventId; } set { eventId = value; } }

        public int HeatId { get { return heatId; } set { heatId = value; } }

        public string Tag { get { return tag; } set { tag = value; } }

        public string EventTag { get { return eventTag; } set { eventTag = value; } }

        public string SessionTag { get { return sessionTag; } set { sessionTag = value; } }

        public Time TimeOfDay 
        { 
            get 
            { 
                return timeOfDay; 
            } 
            set 
            { 
                timeOfDay = value;
            } 
        }

        /// <summary>
        /// Gives each instance its own Time, so subclasses inherit a non-null TimeOfDay without
        /// setting it themselves.
        /// </summary>
        public HeatLive() : base()
        {
            TimeOfDay = new Time();
        }
    }

    public class HeatStart : HeatLive
    {
        private ImpulseReasons reason;
        public ImpulseReasons Reason { get { return reason; } set { reason = value; } }

        public HeatStart() : base()
        {
            // Runs after the base constructor, so TimeOfDay receives a second fresh Time here.
            TimeOfDay = new Time();
        }
    }

    public class HeatFinish : HeatLive
    {
        private Time runtime;
        private Precision runtimePrecision;
        private ImpulseReasons reason;
        
        /// <summary>
        /// holdTime starts at TimeSpan.Zero and the enum fields at their zero value, since no
        /// constructor sets them.
        /// </summary>
        private TimeSpan holdTime;
        private FinishModes finishMode;

        public Time Runtime { get { return runtime; } set { runtime = value; } }

        public Precision RuntimePrecision { get { return runtimePrecision; } set { runtimePrecision = value; } }

        public ImpulseReasons Reason { get { return reason; } set { reason = value; } }

        public TimeSpan HoldTime { get { return holdTime; } set { holdTime = value; } }

        public FinishModes FinishMode { get { return finishMode; } set { finishMode = value; } }

        public HeatFinish()
            : base()
        {
            // Only Runtime is created here; RuntimePrecision, Reason, HoldTime and FinishMode keep
            // their default values.
            Runtime = new Time();
        }
    }

    public class HeatIntermediate : HeatLive
    {
        private Time runtime;
        private Precision runtimePrecision;
        private TimeSpan holdTime;
        private ImpulseReasons reason;

        public Time Runtime { get { return runtime; } set { runtime = value; } }

        public Precision RuntimePrecision { get { return runtimePrecision; } set { runtimePrecision = value; } }

        public TimeSpan HoldTime { get { return holdTime; } set { holdTime = value; } }

        public ImpulseReasons Reason { get { return reason; } set { reason = value; } }

        public HeatIntermediate() : base()
        {
            // Runtime starts as a fresh Time, as in HeatFinish.
            Runtime = new Time();
        }
    }

    public class HeatWind : HeatLive
    {
        /// <summary>
        /// Wind stays null until it is set, since the constructor leaves it alone.
        /// </summary>
        private decimal? wind;
        private WindUnits windUnit;

        public decimal? Wind { get { return wind; } set { wind = value; } }

        public WindUnits WindUnit { get { return windUnit; } set { windUnit = value; } }

        public HeatWind()
            : base()
        {

        }
    }
}
