/*
 * Drives one display line. A background loop, started by Initialize, runs every 10 ms while the
 * port is enabled and every 5 s while it is disabled. Each pass builds a text from the display
 * mode and the exchange's heat runtime mode, optionally appends a clock line and a heat and event
 * id line, and sends the result only when it differs from the previous text. CheckResult and
 * ShowIntermediate only set fields that the loop reads on its next pass, and a held intermediate
 * replaces the live runtime until its hold time has passed. The settings class holds the switches
 * the loop reads and defaults to disabled, with clock and id sending on.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel;
using evdaro.Display;
using evdaro.Settings;
using evdaro.Communication;
using Lp = evdaro.AdditionalTimingLibrary.Localization.Strings;
using evdaro.Competition;
using evdaro.Assorted;
using evdaro.Communication.Wpf;
using System.Linq;
using evdaro.Communication.Interfaces;
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class DaldemexDisplayOutputPort : GazDLine
    {
        #region Variables
        /// <summary>
        /// Set by Initialize, which has to be called before the loop dereferences this field.
        /// </summary>
        private DaldemexDisplayOutput _daldemexDisplayOutputs;
        internal DaldemexDisplayOutputPortSettings _portSettings;

        /// <summary>
        /// The winner kept by CheckResult; it is shown only in Finished mode and cleared in every
        /// other runtime mode.
        /// </summary>
        private OptiCompetitorResults _competitorResult;
        /// <summary>
        /// Null means no intermediate is being held; otherwise the live runtime is replaced until
        /// this moment.
        /// </summary>
        private DateTime? _intermediateWaitUntil;
        private HeatIntermediate _intermediate;
        #endregion

        #region Constructor / Destuctor
        public DaldemexDisplayOutputPort(ISynchronizeInvoke synchronizeObject, DaldemexDisplayOutputPortSettings settings)
            : base(synchronizeObject, settings)
        {
            _portSettings = settings;
            // The connection is opened here, before Initialize starts the loop that sends through
            // it.
            Connect();
        }
        #endregion

        #region Methods

        #region Public
        public void Initialize(DaldemexDisplayOutput daldemexDisplayOutput)
        {
            _daldemexDisplayOutputs = daldemexDisplayOutput;
            // Each call starts its own background thread; the thread does not keep the process
            // alive, and its loop never returns.
            var thread = new Thread(new ThreadStart(Runner));
            thread.IsBackground = true;
            thread.Name = "hcw(41670)";
            thread.Start();
        }
        #endregion

        #region Private
        private void Runner()
        {
            // Starts empty, so an empty first text is never sent.
            string oldData = "";

            while (true)
            {
                // While the port is disabled, oldData keeps its last value, so after re-enabling,
                // an unchanged text is not sent again.
                if (Settings.Enabled)
                {
                    // Setup variables
                    string value = "";
                    // Any other mode leaves value empty, and the empty text is sent only if the
                    // previous text was not empty.
                    switch (_portSettings.Mode)
                    {
                        case DisplayOutputModes.Runtime:
                            switch (_daldemexDisplayOutputs._optiExchange.HeatRuntimeMode)
                            {
                                case OptiExchange.HeatRuntimeModes.Clear:
                                    // Clearing the held winner and intermediate stops stale data
                                    // from reappearing when the next heat runs.
                                    _competitorResult = null;
                                    _intermediate = null;
                                    _intermediateWaitUntil = null;
                                    value = GetString("hcw(44942)");
                                    break;
                                case OptiExchange.HeatRuntimeModes.WaitingForStart:
                                    _competitorResult = null;
                                    _intermediate = null;
                                    _intermediateWaitUntil = null;
                                    // Shows a zero time, using the finish precision when
                                    // HeatFinish exists and thousandths otherwise.
                                    value = GazDLine.GetGazOrDLineString(new Time(), _daldemexDisplayOutputs._optiExchange.HeatFinish?.RuntimePrecision ?? Precision.p1_1000);
                                    break;
                                case OptiExchange.HeatRuntimeModes.InProgress:
                                    _competitorResult = null;
                                    // Example: ShowIntermediate at 12:00:00 with a 3 s hold shows
                                    // the intermediate until 12:00:03; after that, the else branch
                                    // clears it and the live runtime follows below.
                                    if (_intermediateWaitUntil != null && _intermediateWaitUntil > DateTime.Now)
                                    {
                                        value = GazDLine.GetGazOrDLineString(_intermediate.Runtime, _intermediate.RuntimePrecision);
                                        // Replaces the fourth character of the formatted time with
                                        // a fixed text, so the formatted string must be at least
                                        // four characters long.
                                        value = value.Substring(0, 3) + "hcw(44952)" + value.Substring(4);
                                    }
                                    else
                                    {
                                        _intermediate = null;
                                        _intermediateWaitUntil = null;
                                    }
                                    // Also reached right after the else branch above, so an
                                    // expired intermediate falls straight through to the live
                                    // runtime.
                                    if (_intermediateWaitUntil == null)
                                    {
                                        if (_daldemexDisplayOutputs._optiExchange.currentHeat != null)
                                        {
                                            Time runtime = Clock.CurrentTime.Subtract(_daldemexDisplayOutputs._optiExchange.currentHeat.Starttime);
                                            // Clamps a clock that is still before the start time
                                            // to zero instead of showing a negative runtime.
                                            if (runtime.Value < 0) runtime.Value = 0;
                                            // DeviceType 0 gives tenths of a second; any other
                                            // value gives hundredths.
                                            value = GazDLine.GetGazOrDLineString(runtime, GazDLineSettings.DeviceType == 0 ? Precision.p1_10 : Precision.p1_100);
                                            value = value.Substring(0, 3) + "hcw(44956)" + value.Substring(4);
                                        }
                                        else
                                        {
                                            value = GetString("hcw(44942)");
                                        }
                                    }
                                    break;
                                case OptiExchange.HeatRuntimeModes.Finished:
                                    _intermediate = null;
                                    _intermediateWaitUntil = null;
                                    // The winner's display time is used only if CheckResult
                                    // accepted one and the option is enabled; otherwise the heat
                                    // finish runtime is shown.
                                    if (_competitorResult != null && _portSettings.ShowWinnerTimeWhenAvailable)
                                    {
                                        value = GazDLine.GetGazOrDLineString(_competitorResult.RuntimeDisplay, _daldemexDisplayOutputs._optiExchange.HeatFinish.RuntimePrecision);
                                    }
                                    else
                                    {
                                        value = GazDLine.GetGazOrDLineString(_daldemexDisplayOutputs._optiExchange.HeatFinish.Runtime, _daldemexDisplayOutputs._optiExchange.HeatFinish.RuntimePrecision);
                                    }
                                    value = value.Substring(0, 3) + "hcw(44130)" + value.Substring(4);
                                    break;
                            }
                            break;
                        case DisplayOutputModes.Daytime:
                            // A shift mode other than these two leaves value empty.
                            Time time = Clock.CurrentTime;
                            switch (_portSettings.ShiftMode)
                            {
                                case DisplayDaytimeShiftModes.NoShift:
                                    value = string.Format("hcw(44262)", time.Hours, time.Minutes, time.Seconds);
                                    break;
                                case DisplayDaytimeShiftModes.ShiftTwoDigitsRight:
                                    value = string.Format("hcw(44174)", time.Hours, time.Minutes, time.Seconds);
                                    break;
                            }
                            break;
                    }

                    // Construct string
                    string newData = value;

                    if (_portSettings.SendClock)
                    {
                        // Extra lines go out on any non-serial layer, or on serial only above 2400
                        // baud; for example 9600 baud sends them and 2400 does not.
                        if (settings.Layer != ComLayer.Serial || settings.SerialSettings.Baudrate > 2400)
                        {
                            string clock = "hcw(44397)" + GazDLine.GetGazOrDLineString(Clock.CurrentTime, Precision.p1_1);
                            // Each extra line follows the configured parsed line end.
                            newData += Settings.lineEndParsed + clock;
                        }
                    }

                    if (_portSettings.SendHeatAndEventId)
                    {
                        if (settings.Layer != ComLayer.Serial || settings.SerialSettings.Baudrate > 2400)
                        {
                            // Event id then heat id, each passed through the Trim extension with 3
                            // and right alignment; without a current heat a fixed text is used.
                            string heatAndEventId = _daldemexDisplayOutputs._optiExchange.currentHeat != null ? _daldemexDisplayOutputs._optiExchange.currentHeat.EventId.ToString().Trim(3, StringExtensions.enumAlignment.Right, "hcw(44403)", culture: false) + _daldemexDisplayOutputs._optiExchange.currentHeat.Id.ToString().Trim(3, StringExtensions.enumAlignment.Right, "hcw(44403)", culture: false) : "hcw(44942)";
                            string data = "hcw(44952)" + GazDLine.GetGazStringForDLine(0, 0, heatAndEventId);
                            newData += Settings.lineEndParsed + data;
                        }
                    }

                    // Send data
                    if (newData != oldData)
                    {
                        SendEncapsulated(newData);
                    }
                    // Update old message
                    oldData = newData;

                    // Sleep
                    Thread.Sleep(10);
                }
                else { Thread.Sleep(5000); }
            }
        }
        #endregion

        #region Internal
        /// <summary>
        /// The heat argument is not read. A call with a competitor that does not qualify keeps the
        /// previously stored winner.
        /// </summary>
        internal void CheckResult(OptiCompetitorResults competitor, OptiHeat heat)
        {
            if (competitor != null)
            {
                if (competitor.Rank == 1)
                {
                    if (competitor.RuntimeDisplay != null)
                    {
                        if (competitor.RuntimeDisplay.Value > 0)
                        {
                            _competitorResult = competitor;
                        }
                    }
                }
            }
        }

        internal void ShowIntermediate(HeatIntermediate intermediate)
        {
            _intermediate = intermediate;
            // The intermediate is assigned before the deadline, because the loop checks only the
            // deadline and then reads _intermediate.
            _intermediateWaitUntil = DateTime.Now.Add(intermediate.HoldTime);
        }
        #endregion

        #endregion
    }

    /// <summary>
    /// Contains the settings of a <see cref="DaldemexDisplayOutputPort"/>.
    /// </summary>
    [TypeConverter(typeof(ExpandableConverter<DaldemexDisplayOutputPortSettings>))]
    public class DaldemexDisplayOutputPortSettings : GazDLineSettings
    {
        #region Properties
        /// <summary>
        /// Gets or sets if the clock should also be sent.
        /// </summary>
        [LocalizedCategory("EnhancedSettings")]
        public bool SendClock { get; set; }
        /// <summary>
        /// Gets or sets if the heat and event id should also be sent.
        /// </summary>
        [LocalizedCategory("EnhancedSettings")]
        public bool SendHeatAndEventId { get; set; }
        /// <summary>
        /// Gets or sets if the time of the winner should be shown once is is available.
        /// </summary>
        [LocalizedCategory("EnhancedSettings")]
        public bool ShowWinnerTimeWhenAvailable { get; set; }
        /// <summary>
        /// Gets or sets the display output mode.
        /// </summary>
        [LocalizedCategory("EnhancedSettings")]
        public DisplayOutputModes Mode { get; set; }
        /// <summary>
        /// Gets or sets how the daytime should be shifted.
        /// </summary>
        [LocalizedCategory("EnhancedSettings")]
        public DisplayDaytimeShiftModes ShiftMode { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// A new port is disabled by default, with clock and heat and event id sending switched on.
        /// </summary>
        public DaldemexDisplayOutputPortSettings()
        {
            Enabled = false;
            SendClock = true;
            SendHeatAndEventId = true;
        }
        #endregion

        #region Methods

        #region Override
        /// <summary>
        /// Returns a <see langword="string"/> with a description of this object.
        /// </summary>
        /// <returns>A string that describes this object</returns>
        public override string ToString()
        {
            // Build list
            List<string> print = new List<string>();
            // Only the enabled state, the clock switch and the base description are listed; the
            // other switches do not appear.
            print.Add(Enabled ? Lp.Enabled : Lp.Disabled);

            // When enabled, add setings as well
            if (Enabled)
            {
                if (SendClock) print.Add(Lp.SendClock);
                print.Add(base.ToString());
            }

            // Return final string
            return string.Join(", ", print);
        }
        #endregion

        #endregion
    }
}
