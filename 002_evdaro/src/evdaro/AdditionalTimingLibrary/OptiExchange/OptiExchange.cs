/*
 * Sits between the timing application and the many result exchange components. It builds one
 * import, export or display component of each kind, hands each of them a reference to itself, and
 * then passes incoming notifications on to them. Heat changes are routed either by a ChangeReasons
 * value or by which settings object was passed in. Live timing events (start, intermediate,
 * finish, wind) are acted on only when their HeatId matches the heat last given to
 * SetFinishFocusHeat, so that call has to come first. The shared runtime state (HeatRuntimeMode,
 * HeatFinish, HeatWind) is updated here before the screens' result list is refreshed.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Competition;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Timers;
using System.Globalization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    /// <summary>
    /// Owns every exchange component and is the single entry point the timing side calls for heat
    /// changes, live timing events, imports and logging.
    /// </summary>
    public class OptiExchange
    {
        /// <summary>
        /// Host object this exchange belongs to. The constructor reads its settings from here.
        /// </summary>
        internal AdditionalTiming additionalTiming;


        /// <summary>
        /// OptiExchange section of the host settings. The ProcessHeatChanged overload that takes
        /// portSettings matches its sub-objects by reference, so that overload only works if
        /// callers pass these exact instances.
        /// </summary>
        internal OptiExchangeSettings Settings { get; set; }

        internal AthleticaFileExport AthleticaFileExport { get; set; }
        internal LegacyRaceFilesImport LegacyRaceFilesImport { get; set; }
        internal LegacyColumnsOutput LegacyColumnsOutput { get; set; }
        internal LegacyExcelTextFileExport LegacyExcelTextFileExport { get; set; }

        internal DaldemexOutput DaldemexOutput { get; set; }

        internal DaldemexVersatileExchangeOutput DaldemexVersatileExchangeOutput { get; set; }

        internal DaldemexDisplayOutput DaldemexDisplayOutput { get; set; }

        internal FinishLynxImport FinishLynxImport { get; set; }

        internal FinishLynxExport FinishLynxExport { get; set; }

        internal OptiXmlImport OptiXmlImport { get; set; }
        internal OptiXmlExport OptiXmlExport { get; set; }

        internal ScreensClient ScreensClient { get; set; }

        internal OptiXmlSockets OptiXmlSockets { get; set; }
        internal HttpExchange HttpExchange { get; set; }

        internal NSWHarnessScoreboardOutput NSWHarnessScoreboardOutput { get; set; }
        internal NSWHarnessStartlistcoreboardOutput NSWHarnessStartlistcoreboardOutput { get; set; }

        internal Infosystem Infosystem { get; set; }


        /// <summary>
        /// Settings is assigned before any component is created, so it is already set if a
        /// component reads it while being constructed. Every component receives this instance and
        /// reaches shared state and logging through it.
        /// </summary>
        public OptiExchange(AdditionalTiming additionalTiming)
        {
            this.additionalTiming = additionalTiming;
            // Requires additionalTiming.Settings to be loaded already. A null settings object here
            // would fail before any component exists.
            this.Settings = additionalTiming.Settings.OptiExchange;

            this.AthleticaFileExport = new AthleticaFileExport(this);
            this.LegacyRaceFilesImport = new LegacyRaceFilesImport(this);
            this.LegacyColumnsOutput = new LegacyColumnsOutput(this);
            this.LegacyExcelTextFileExport = new LegacyExcelTextFileExport(this);
            this.DaldemexOutput = new DaldemexOutput(this);
            this.DaldemexVersatileExchangeOutput = new DaldemexVersatileExchangeOutput(this);
            this.DaldemexDisplayOutput = new DaldemexDisplayOutput(this);
            this.FinishLynxImport = new FinishLynxImport(this);
            this.FinishLynxExport = new FinishLynxExport(this);
            this.OptiXmlImport = new OptiXmlImport(this);
            this.OptiXmlExport = new OptiXmlExport(this);
            this.NSWHarnessScoreboardOutput = new NSWHarnessScoreboardOutput(this);
            this.NSWHarnessStartlistcoreboardOutput = new NSWHarnessStartlistcoreboardOutput(this);
            this.ScreensClient = new ScreensClient(this);
            this.Infosystem = new Infosystem(this);
            this.OptiXmlSockets = new OptiXmlSockets(this);
            this.HttpExchange = new HttpExchange(this);
        }

        /// <summary>
        /// Reconnects the streaming outputs one by one and restarts the OptiXml socket listener
        /// last. File exports and importers are not touched.
        /// </summary>
        public void Reconnect()
        {
            this.LegacyColumnsOutput.Reconnect();
            this.DaldemexOutput.Reconnect();
            this.DaldemexVersatileExchangeOutput.Reconnect();
            this.DaldemexDisplayOutput.Reconnect();
            this.NSWHarnessScoreboardOutput.Reconnect();
            this.NSWHarnessStartlistcoreboardOutput.Reconnect();
            this.Infosystem.Reconnect();
            this.OptiXmlSockets.StartListening();
        }

        /// <summary>
        /// Opens the settings window modally, so the call does not return until the user closes it.
        /// </summary>
        public void ShowSettings()
        {
            var window = new ExchangeSettingsWindow(this);
            AdditionalTiming.ApplyWindowIcon(window);
            window.ShowDialog();
        }

        //Events

        public event EventHandler<HeatReactionTimeEventArgs> HeatReactiontimesReceived;
        /// <summary>
        /// Raises HeatReactiontimesReceived with this instance as sender. With no subscribers
        /// nothing happens.
        /// </summary>
        public void OnReactiontimesReceived(HeatReactionTimeEventArgs e)
        {
            this.HeatReactiontimesReceived?.Invoke(this, e);
        }


        /// <summary>
        /// Heat last shown live on the videowall. SetDisplayboardMode passes it to ScreensClient
        /// when the mode changes.
        /// </summary>
        OptiHeat currentDisplayboardHeat;
        /// <summary>
        /// Heat in finish focus. Start, intermediate, finish and wind events for any other HeatId
        /// are ignored.
        /// </summary>
        internal OptiHeat currentHeat;
        /// <summary>
        /// Shows the heat's result list on the screens and sends the same heat to the infosystem.
        /// </summary>
        public void ProcessVideowallHeat(OptiHeat heat)
        {
            this.ScreensClient.ShowResultlist(heat);
            this.Infosystem.SendData(heat);
        }

        public void ProcessVideowallLive(OptiHeat heat)
        {
            // Stored before the mode check so a later SetDisplayboardMode can switch the screens
            // using this heat.
            currentDisplayboardHeat = heat;
            // In Runtime mode the wall shows the time of the competitor ranked 1. FirstOrDefault
            // yields null when nobody has rank 1 yet. In any other mode the clock is shown.
            if (currentDisplayboardMode == DisplayOutputModes.Runtime)
            {
                this.ScreensClient.ShowLiveLayout(heat, heat.Competitors.FirstOrDefault(c => c.Rank == 1));
            }
            else
            {
                this.ScreensClient.ShowClockOnAir(); 
            }
        }
        public void ShowVideowallSponsors()
        {
            this.ScreensClient.ShowSponsors();
        }
        public void ShowVideowallClock()
        {
            this.ScreensClient.ShowClockOnAir();
        }
        /// <summary>
        /// Each if block is tested on its own rather than as an else chain. A reason can therefore
        /// trigger more than one block, as DataChanged and RightClickInsertTime also do further
        /// down.
        /// </summary>
        public void ProcessHeatChanged(OptiHeat heat, OptiCompetitorResults competitor, ChangeReasons reason)
        {
            this.RaiseLogEvent(LogLevels.Information, "HeatChanged: "+(heat?.Id.ToString() ?? "none") + " Reason:" + reason + " Competitor: " + (competitor?.ToString() ?? "none"));

            // A push from the user sends the final results to every result output, file export and
            // the web endpoint at once.
            if (reason == ChangeReasons.PushFromUser)
            {
                this.LegacyColumnsOutput.SendResults(heat);
                this.DaldemexVersatileExchangeOutput.SendResults(heat);
                // ScreensClient's own settings decide whether a user push also puts the result
                // list on air.
                if (this.ScreensClient._optiSettings.ShowResultlistOnSendResults)
                {
                    this.ScreensClient.ShowResultlist(heat);
                }
                this.Infosystem.SendData(heat);
                this.OptiXmlSockets.SendXmlMessage(heat);
                this.OptiXmlExport.ExportResults(heat);
                this.LegacyExcelTextFileExport.ExportResults(heat);
                this.FinishLynxExport.ExportResults(heat);
                this.HttpExchange.OnHeatResultsAvailable(heat);
            }
            // A time inserted by right click reaches the NSW harness scoreboard and the infosystem
            // directly. The OptiXml socket only gets it when its DataChanged option is on.
            if (reason == ChangeReasons.RightClickInsertTime)
            {
                this.NSWHarnessScoreboardOutput.SendResults(heat);
                this.Infosystem.SendData(heat);
                if (this.Settings.OptiXmlSocket.SendResultlistOnHeatDataChanged)
                {
                    this.OptiXmlSockets.SendXmlMessage(heat);
                }
            }
            // An ordinary data change updates the infosystem every time. The socket and the
            // versatile output are updated only when their SendResultlistOnHeatDataChanged flags
            // allow it.
            if (reason == ChangeReasons.DataChanged)
            {
                this.Infosystem.SendData(heat);
                if (this.Settings.OptiXmlSocket.SendResultlistOnHeatDataChanged)
                {
                    this.OptiXmlSockets.SendXmlMessage(heat);
                }
                if (this.Settings.DaldemexVersatileExchangeProtocolOutput.SendResultlistOnHeatDataChanged)
                {
                    this.DaldemexVersatileExchangeOutput.SendResults(heat);
                }
            }
            // This block and the next test the same reason. Both run in turn, so the NSW startlist
            // goes out before the OptiXml startlist export.
            if (reason == ChangeReasons.UserChangedToAHeatWithNoResultsInIt)
            {
                if (this.Settings.NSWHarnessStartlistScoreboardOutput.SendOutOnHeatChange)
                {
                    this.NSWHarnessStartlistcoreboardOutput.SendStartlist(heat);
                }
            }
            if (reason == ChangeReasons.UserChangedToAHeatWithNoResultsInIt)
            {
                if (this.Settings.OptiXmlSocket.SendStartlistOnHeatChange)
                {
                    this.OptiXmlSockets.ExportStartlist(heat);
                }
            }
            // Refreshes the screens only if a result list is already on air, so a data change
            // never switches a screen away from what it shows.
            if (reason == ChangeReasons.DataChanged || reason == ChangeReasons.RightClickInsertTime)
            {
                if (this.ScreensClient.IsResultlistOnAir && this.Settings.ScreensClient.UpdateResultlistWhenHeatChanges)
                {
                    this.ScreensClient.ShowResultlist(heat);
                }
            }
            // An explicit startlist push always reaches the NSW startlist scoreboard and the
            // OptiXml sockets. The screens depend on the ShowStartlistOnHeatChange setting.
            if (reason == ChangeReasons.PushStartlistFromUser)
            {
                this.NSWHarnessStartlistcoreboardOutput.SendStartlist(heat);
                if (this.ScreensClient._optiSettings.ShowStartlistOnHeatChange)
                {
                    this.ScreensClient.ShowStartlist(heat);
                }
                this.OptiXmlSockets.ExportStartlist(heat);
            }
        }

        /// <summary>
        /// Sends one heat to a single endpoint, chosen by comparing portSettings by reference with
        /// each settings object in turn. The first match wins. If nothing matches, no output is
        /// sent, endpointName stays empty, and only the log line is written.
        /// </summary>
        public void ProcessHeatChanged(OptiHeat heat, OptiCompetitorResults competitor, object portSettings)
        {
            String endpointName = "";
            if (portSettings == this.Settings.NSWHarnessScoreboardOutput)
            {
                this.NSWHarnessScoreboardOutput.SendResults(heat);
                endpointName = "NSW Harness Scoreboard";
            }
            else if (portSettings == this.Settings.NSWHarnessStartlistScoreboardOutput)
            {
                this.NSWHarnessStartlistcoreboardOutput.SendStartlist(heat);
                endpointName = "NSW Harness Startlist Scoreboard";
            }
            else if (portSettings == this.Settings.DaldemexOutputPort)
            {
                this.DaldemexOutput.SendHeat(heat);
                endpointName = "Daldemex Legacy";
            }
            else if (portSettings == this.Settings.DaldemexVersatileExchangeProtocolOutput)
            {
                this.DaldemexVersatileExchangeOutput.SendResults(heat);
                endpointName = "Daldemex Versatile";
            }
            else if (portSettings == this.Settings.LegacyColumnsOutput)
            {
                this.LegacyColumnsOutput.SendResults(heat);
                endpointName = "Legacy Raceresults File";
            }
            else if (portSettings == this.Settings.LegacyExcelTextFileExport)
            {
                this.LegacyExcelTextFileExport.ExportResults(heat);
                endpointName = "Legacy Excel Results File";
            }
            else if (portSettings == this.Settings.OptiXmlSocket)
            {
                this.OptiXmlSockets.SendXmlMessage(heat);
                endpointName = "OptiXml Socket";
            }
            else if (portSettings == this.Settings.OptiXmlExport)
            {
                this.OptiXmlExport.ExportResults(heat);
                endpointName = "OptiXml File";
            }
            else if (portSettings == this.Settings.AthleticaFileExport)
            {
                this.AthleticaFileExport.ExportResults(heat);
                endpointName = "Athletica File";
            }
            else if (portSettings == this.Settings.FinishLynxExport)
            {
                this.FinishLynxExport.ExportResults(heat);
                endpointName = "FinishLynx File";
            }
            // Logged after the dispatch, so the message names the endpoint that was actually used.
            this.RaiseLogEvent(LogLevels.Information, "ProcessHeatChanged Heat:" + (heat?.Id.ToString() ?? "none") + " (" + endpointName + ") Competitor:" + (competitor?.ToString() ?? "none"));
        }


        /// <summary>
        /// Fixed cultures for formatting that must not depend on the machine's regional settings.
        /// </summary>
        internal static CultureInfo myCulture = new CultureInfo("en-GB");

        internal static CultureInfo en_US = new CultureInfo("en-US");
        /// <summary>
        /// en_us refers to the same instance as en_US. CultureInfoNumberSep is simply the invariant
        /// culture.
        /// </summary>
        internal static CultureInfo en_us = en_US;
        internal static CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
        internal static CultureInfo CultureInfoNumberSep = CultureInfo.InvariantCulture;

        /// <summary>
        /// Describes this side in the versatile-exchange fragments (their version attribute).
        /// </summary>
        internal const string StaticCompetitionManagementSystemDescription = "OptiExchange";

        /// <summary>
        /// Sends the competitor at the cursor position to the legacy column, Daldemex, display,
        /// versatile exchange and screen winner outputs, in that order. The log line tolerates a
        /// null competitor.
        /// </summary>
        public void ProcessCursorTime(OptiCompetitorResults competitor, OptiHeat heat)
        {
            this.RaiseLogEvent(LogLevels.Information, "Got Competitor setting cursor to (ID) " + (competitor?.Id.ToString() ?? "null") + " Time " + (competitor?.Finishtime?.ToString() ?? "null")+ " Rank " + (competitor?.Rank.ToString() ?? "null"));
            this.LegacyColumnsOutput.SendResults(competitor, heat);
            this.DaldemexOutput.SendResults(competitor, heat);
            this.DaldemexDisplayOutput.ShowResult(competitor, heat);
            this.DaldemexVersatileExchangeOutput.SendResults(competitor, heat);
            this.ScreensClient.ShowWinner(competitor, heat);
        }



        /// <summary>
        /// Sets currentHeat and derives HeatRuntimeMode from the heat's stored times. A positive
        /// Runtime means Finished, a positive Starttime means InProgress, anything else means
        /// WaitingForStart, and a null heat means Clear.
        /// </summary>
        public void SetFinishFocusHeat(OptiHeat finishFocusHeat)
        {
            this.RaiseLogEvent(LogLevels.Information,"New finishfocus: " + (finishFocusHeat?.Id.ToString() ?? "none"));
            currentHeat = finishFocusHeat;
            if (finishFocusHeat != null)
            {
                if (finishFocusHeat.Runtime != null && finishFocusHeat.Runtime.Value > 0)
                {
                    // Rebuilds HeatFinish from the heat's own runtime so the screens can show the
                    // final time straight away after a focus change.
                    HeatFinish = new HeatFinish() { HeatId = finishFocusHeat.Id, EventId = finishFocusHeat.EventId, Runtime = finishFocusHeat.Runtime, RuntimePrecision = finishFocusHeat.RuntimePrecision };
                    HeatRuntimeMode = HeatRuntimeModes.Finished;
                }
                else if (finishFocusHeat.Starttime != null && finishFocusHeat.Starttime.Value > 0)
                {
                    // A running heat keeps whatever HeatFinish was set before. Only the mode
                    // changes here.
                    HeatRuntimeMode = HeatRuntimeModes.InProgress;
                }
                else
                {
                    // Prepares an empty HeatFinish with no Runtime but with ids and precision, so
                    // a later finish for this heat has a matching context.
                    HeatFinish = new HeatFinish() { HeatId = finishFocusHeat.Id, EventId = finishFocusHeat.EventId, RuntimePrecision = finishFocusHeat.RuntimePrecision };
                    HeatRuntimeMode = HeatRuntimeModes.WaitingForStart;
                }
            }
            else
            {
                // With no focus heat, later timing events are ignored because currentHeat is null.
                HeatRuntimeMode = HeatRuntimeModes.Clear;
                HeatFinish = null;
            }
            // Called in every branch so the screens always pick up the new mode and HeatFinish.
            this.ScreensClient.UpdateResultlist(); 
        }


        /// <summary>
        /// The two focus lists are replaced as a whole by their setters and never hold null.
        /// </summary>
        List<OptiHeat> currentStartFocusHeat = new List<OptiHeat>();
        List<OptiHeat> currentRecordingFocusHeat = new List<OptiHeat>();
        /// <summary>
        /// A null list is stored as an empty list, and the log counts it as 0 heats.
        /// </summary>
        public void SetStartFocusHeats(List<OptiHeat> startFocusHeats)
        {
            this.RaiseLogEvent(LogLevels.Information, "New startfocus: " + (startFocusHeats?.Count ?? 0)+" heats");
            this.currentStartFocusHeat = startFocusHeats ?? new List<OptiHeat>();
        }
        /// <summary>
        /// Same rule as SetStartFocusHeats: null becomes an empty list.
        /// </summary>
        public void SetRecodingFocusHeats(List<OptiHeat> recordingFocusHeats)
        {
            this.RaiseLogEvent(LogLevels.Information, "New recordingfocus: " + (recordingFocusHeats?.Count ?? 0)+" heats");
            this.currentRecordingFocusHeat = recordingFocusHeats ?? new List<OptiHeat>();
        }

        /// <summary>
        /// Runtime state written by the focus and timing methods here, each of which calls
        /// ScreensClient.UpdateResultlist afterwards.
        /// </summary>
        public HeatRuntimeModes HeatRuntimeMode { get; set; }
        public HeatFinish HeatFinish { get; set; }
        public HeatWind HeatWind { get; set; }

        /// <summary>
        /// Acts only on a start for the focus heat. For any other HeatId, or with no focus heat,
        /// the start is only logged.
        /// </summary>
        public void ProcessHeatStart(HeatStart start)
        {
            this.RaiseLogEvent(LogLevels.Information, "Got Start: HeatID " + (start?.HeatId.ToString() ?? "null") + " Time " + (start.TimeOfDay?.ToString() ?? "null"));
            if (currentHeat != null)
            {
                if (currentHeat.Id == start.HeatId)
                {
                    // A TimeOfDay above zero counts as a valid start and clears the previous
                    // finish. A missing, zero or negative time is treated as a false start and
                    // resets the heat to WaitingForStart.
                    if (start.TimeOfDay != null && start.TimeOfDay.Value > 0)
                    {
                        // Writes the start time into the heat object itself, so the later finish
                        // and wind checks see that the heat has started.
                        currentHeat.Starttime = start.TimeOfDay;
                        HeatRuntimeMode = HeatRuntimeModes.InProgress;
                        HeatFinish = null;
                        // Notifies the versatile output, the screens and the HTTP endpoint, in
                        // that order, and only for a valid start.
                        DaldemexVersatileExchangeOutput.SendStart(start);
                        ScreensClient.UpdateResultlist();
                        HttpExchange.OnHeatStart(start);
                    }
                    else
                    {
                        // Clearing Starttime makes a following wind event be dropped and a finish
                        // with no runtime count as a false start.
                        currentHeat.Starttime = null;
                        HeatRuntimeMode = HeatRuntimeModes.WaitingForStart;
                        DaldemexVersatileExchangeOutput.SendFalseStart(start);
                        ScreensClient.UpdateResultlist();
                    }
                    // The legacy Daldemex output gets the raw time in both cases, including a null or
                    // negative one.
                    DaldemexOutput.SendStart(start.TimeOfDay);
                }
            }
        }
        /// <summary>
        /// Intermediate times for the focus heat only. For example, a Runtime of 0 or null skips
        /// the three live outputs but is still logged and still passes TimeOfDay to the legacy
        /// output.
        /// </summary>
        public void ProcessHeatIntermediate(HeatIntermediate intermediate)
        {
            this.RaiseLogEvent(LogLevels.Information, "Got intermediate: HeatID " + (intermediate?.HeatId.ToString() ?? "null") + " Time " + (intermediate.Runtime?.ToString() ?? "null"));
            if (currentHeat != null)
            {
                if (currentHeat.Id == intermediate.HeatId)
                {
                    // Only a positive runtime is forwarded to the live displays. The legacy Daldemex
                    // output still receives the time of day regardless.
                    if (intermediate.Runtime != null && intermediate.Runtime.Value > 0)
                    {
                        DaldemexVersatileExchangeOutput.SendTimeSplit(intermediate);
                        ScreensClient.UpdateRuntime(intermediate);
                        DaldemexDisplayOutput.ShowIntermediate(intermediate);
                    }
                    DaldemexOutput.SendIntermediate(intermediate.TimeOfDay);
                }
            }
        }
        /// <summary>
        /// A finish with a positive Runtime becomes the new HeatFinish and sets Finished. A finish
        /// without a runtime for a heat that never started resets it to WaitingForStart. If the
        /// heat had started, the mode is left unchanged.
        /// </summary>
        public void ProcessHeatFinish(HeatFinish finish)
        {
            this.RaiseLogEvent(LogLevels.Information, "Got Finish: HeatID " + (finish?.HeatId.ToString() ?? "null") + " Time " + (finish.Runtime?.ToString() ?? "null"));
            if (currentHeat != null)
            {
                if (currentHeat.Id == finish.HeatId)
                {
                    if (finish.Runtime != null && finish.Runtime.Value > 0)
                    {
                        HeatFinish = finish;
                        HeatRuntimeMode = HeatRuntimeModes.Finished;
                        DaldemexVersatileExchangeOutput.SendFinish(finish);
                        ScreensClient.UpdateResultlist();
                    }
                    else if (currentHeat.Starttime == null || currentHeat.Starttime.Value <= 0)//There was an end, but no start, so falsestart
                    {
                        // HeatFinish is not cleared here, so an earlier value stays in place until
                        // the next start or focus change.
                        HeatRuntimeMode = HeatRuntimeModes.WaitingForStart;
                    }
                    // The legacy Daldemex output receives the finish time of day in every case,
                    // valid or not.
                    DaldemexOutput.SendFinish(finish.TimeOfDay);
                }
            }
        }

        /// <summary>
        /// Wind is stored only for the focus heat and only once it has a positive Starttime. Any
        /// earlier reading is discarded.
        /// </summary>
        public void ProcessHeatWind(HeatWind heat)
        {
            this.RaiseLogEvent(LogLevels.Information, "Got Wind: HeatID " + (heat?.HeatId.ToString() ?? "null") + " Wind " + (heat.Wind.HasValue ? heat.Wind.ToString() : "null"));
            if (currentHeat != null)
            {
                if (currentHeat.Id == heat.HeatId)
                {
                    if (currentHeat.Starttime != null && currentHeat.Starttime.Value > 0)//wind already available after first failed attempt
                    {
                        // Copies the value and its unit onto the heat before updating HeatWind, so
                        // both the heat and the live screens carry the same reading.
                        currentHeat.Wind = heat.Wind;
                        currentHeat.WindUnit = heat.WindUnit;
                        HeatWind = heat;
                        ScreensClient.UpdateLiveWind();
                        DaldemexVersatileExchangeOutput.SendWind(heat);
                    }
                }
            }
        }

        /// <summary>
        /// Sets our watches to this time
        /// </summary>
        public void ProcessChannelTime(string channel, Time timestamp, string originalLine = null)
        {
            // Only timestamp is used. channel and originalLine are not read here.
            Clock.Set(timestamp);
        }

        /// <summary>
        /// Event whose handler returns the current meet structure. With several subscribers, Invoke
        /// returns the value from the last one.
        /// </summary>
        public delegate OptiMeet GetMeetStructureHandler();

        public event GetMeetStructureHandler GetMeetStructure;
        /// <summary>
        /// Raises GetMeetStructure and ignores the meet it returns.
        /// </summary>
        public void RaiseGetMeetStructureEventHandler()
        {
            GetMeetStructure?.Invoke();
        }

        public event EventHandler<LogEventArgs> Log;

        /// <summary>
        /// Drops empty messages and everything when EnableLogging is off, and adds the Optiexchange
        /// prefix to the rest.
        /// </summary>
        public void RaiseLogEvent(LogLevels logLevel, string message, Exception ex = null)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (!this.Settings.EnableLogging)
            {
                return;
            }

            message = "Optiexchange: " + message;

            // Copied to a local first so a subscriber that removes itself between the check and
            // the call cannot leave a null delegate.
            EventHandler<LogEventArgs> handler = this.Log;
            handler?.Invoke(this, new LogEventArgs { LogLevel = logLevel, Message = message, Exception = ex });
        }


        public event EventHandler<RecordingEventArgs> RecordingStateChanged;
        /// <summary>
        /// The event args are created only when there is at least one subscriber.
        /// </summary>
        public void RaiseRecordingStateChanged(bool record, TimeSpan timeout)
        {
            EventHandler<RecordingEventArgs> handler = this.RecordingStateChanged;
            if (handler != null)
            {
                RecordingEventArgs e = new RecordingEventArgs(record, timeout);
                handler(this, e);
            }
        }

        /// <summary>
        /// Both import kinds are always reported as available.
        /// </summary>
        public bool IsHeatImportPossible { get { return true; } }
        public bool IsMeetImportPossible { get { return true; } }
        

        /// <summary>
        /// Queries for every xml an corresponding heat object and returns it
        /// </summary>
        /// <returns>multiple src objects, <c>null</c> if none</returns>
        public List<OptiHeat> QueryForFilenameAndGetHeats()
        {
            // Lets the user pick several files and collects the heats from all of them. If the
            // dialog is cancelled or no file yields a heat, an empty list is returned.
            this.RaiseLogEvent(LogLevels.Information, "Importing heat");
            var dlg = new OpenFileDialog();
            dlg.Title = "Choose heat file to import";
            dlg.Filter = "All supported files (legacy or opti heat/meet)|*.ddf;*.xml;*.finishlynx-eventfile;*.fxpkg|Legacy result files (*.ddf)|*.ddf|OptiXml-Results (*.xml)|*.xml|FinishLynx event files (*.finishlynx-eventfile, *.fxpkg)|*.finishlynx-eventfile;*.fxpkg";
            // Starts in the last import folder if it still exists. Otherwise the dialog chooses
            // its own default.
            dlg.InitialDirectory = Directory.Exists(this.Settings.ImportMostRecentDirectory) ? this.Settings.ImportMostRecentDirectory : null;
            dlg.Multiselect = true;

            var heatList = new List<OptiHeat>();

            if (dlg.ShowDialog() == true)
            {
                foreach (var filename in dlg.FileNames)
                {
                    List<OptiHeat> heats = new List<OptiHeat>();
                    // The name is lowercased before the extension is taken, so ".DDF" and ".ddf"
                    // go to the same branch.
                    var fileExtension = Path.GetExtension(filename.ToLower());
                    switch (fileExtension)
                    {
                        case ".ddf":
                            // A legacy file yields at most one heat. A null result is skipped.
                            var heat = this.LegacyRaceFilesImport.ReadLegacyDataFile(filename, true);
                            if (heat == null) break;
                            heats.Add(heat);
                            break;
                        case ".xml":
                            var heatFromOptiXml = this.OptiXmlImport.ProcessHeatFile(filename);
                            if (heatFromOptiXml == null) break;
                            heats.Add(heatFromOptiXml);
                            break;
                        case ".finishlynx-eventfile":
                        case ".fxpkg":
                            var meetFromHL = this.FinishLynxImport.ProcessEventFile(filename);
                            // With the setting on, heats comes from GetSingleEventHeats. With it
                            // off, heats stays the empty list, and the selection dialog below
                            // always opens.
                            if (this.Settings.FinishLynxImport.ImportAllHeatsIfContainsSingleRoundOnly) heats = meetFromHL.GetSingleEventHeats();

                            // If no heats were taken automatically, the user picks them from the
                            // meet. A null entry in the selection is dropped.
                            if (heats == null || heats.Count == 0)
                            {
                                var selectHeatDialog = new SelectHeatFromMeetWindow(this,meetFromHL);
                                var result = selectHeatDialog.ShowDialog();
                                if (result == true)
                                {
                                    // Selected heats go straight into heatList, not into heats, so
                                    // the check below does not add them a second time.
                                    heatList.AddRange(selectHeatDialog.SelectedHeats.Where(h => h != null));
                                }else
                                {
                                    // A cancelled selection adds nothing for this file.
                                    heats = null;
                                }
                            }
                            break;

                        default:
                            break;
                    }
                    // Files with an unknown extension, or with no heats, add nothing to the
                    // result.
                    if (heats != null && heats.Count>0)
                    {
                        heatList.AddRange(heats);
                    }
                }

                this.RaiseLogEvent(LogLevels.Information, "Imported heat files");
                // With several files selected, FileName is the first one. All of them come from
                // the same folder, so that folder is remembered.
                this.Settings.ImportMostRecentDirectory = Path.GetDirectoryName(dlg.FileName);
            }

            return heatList;
        }

        /// <summary>
        /// Single-file version for a whole meet. Returns null on cancel or for an unknown
        /// extension.
        /// </summary>
        public OptiMeet QueryForFilenameAndGetMeet()
        {
            this.RaiseLogEvent(LogLevels.Information, "Importing meet");
            var dlg = new OpenFileDialog();
            dlg.Title = "Choose meet file to import";
            dlg.Filter = "All supported meet files (FinishLynx or OptiXML)|*.xml;*.finishlynx-eventfile;*.fxpkg|OptiXml-Meets (*.xml)|*.xml|FinishLynx event files (*.finishlynx-eventfile, *.fxpkg)|*.finishlynx-eventfile;*.fxpkg";
            dlg.InitialDirectory = Directory.Exists(this.Settings.ImportMostRecentDirectory) ? this.Settings.ImportMostRecentDirectory : null;

            OptiMeet meetFile = null;
            if (dlg.ShowDialog() == true)
            {
                // Lowercased before the extension is taken, as in the heat import.
                var fileExtension = Path.GetExtension(dlg.FileName.ToLower());
                switch (fileExtension)
                {
                    case ".xml":
                        meetFile = this.OptiXmlImport.ProcessMeetFile(dlg.FileName);
                        break;
                    case ".finishlynx-eventfile":
                    case ".fxpkg":
                        meetFile = this.FinishLynxImport.ProcessEventFile(dlg.FileName);
                        break;
                    // An unsupported extension leaves meetFile null, but the log line and the
                    // remembered folder below are still updated.
                    default:
                        break;
                }

                this.RaiseLogEvent(LogLevels.Information, "Imported meet file");
                this.Settings.ImportMostRecentDirectory = Path.GetDirectoryName(dlg.FileName);
            }
            return meetFile;
        }

        /// <summary>
        /// Walks the imported meet and takes the Id for each session, event and heat from the
        /// matching element, by tag, of the meet returned by GetMeetStructure. The current meet is
        /// fetched once and reused for all of them.
        /// </summary>
        private void ConnectToMeet(OptiMeet meetFile)
        {
            // Invoke is called without a null check, so this needs a GetMeetStructure subscriber.
            var currentMeet = GetMeetStructure.Invoke();
            foreach (var session in meetFile.Sessions)
            {
                PopulateSessionFromMeet(session, currentMeet);
                foreach (var e in session.Events)
                {
                    PopulateEventFromMeet(e, currentMeet);
                    foreach (var heat in e.Heats)
                    {
                        PopulateHeatFromMeet(heat, currentMeet);
                    }
                }
            }
        }

        /// <summary>
        /// Searches every session of the current meet for an event whose tag matches, ignoring
        /// case, and copies its Id onto e. The first match wins. If e has no tag, or nothing
        /// matches, e is left unchanged.
        /// </summary>
        private void PopulateEventFromMeet(OptiEvent e, OptiMeet currentMeetFile)
        {

            if (!string.IsNullOrEmpty(e.Tag))
            {
                foreach (var session in currentMeetFile.Sessions)
                {
                    foreach (var tempEvent in session.Events)
                    {
                        // Both tags are compared after ToLower, so "Heat-A" and "heat-a" match.
                        if (!string.IsNullOrEmpty(tempEvent.Tag) && tempEvent.Tag.ToLower() == e.Tag.ToLower())
                        {
                            e.Id = tempEvent.Id;
                            return;
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Matches the session by tag, ignoring case, and takes the first match's Id. An empty tag
        /// leaves the session as it is.
        /// </summary>
        private void PopulateSessionFromMeet(OptiSession session, OptiMeet currentMeetFile)
        {
            if (!string.IsNullOrEmpty(session.Tag))
            {
                foreach (var tempSession in currentMeetFile.Sessions)
                {
                    if (!string.IsNullOrEmpty(tempSession.Tag) && tempSession.Tag.ToLower() == session.Tag.ToLower())
                    {
                        session.Id = tempSession.Id;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Matches a heat by tag, ignoring case, across all sessions and events, and copies the
        /// first match's Id. currentMeetFile is optional, and when it is omitted the meet is
        /// fetched through GetMeetStructure.
        /// </summary>
        private void PopulateHeatFromMeet(OptiHeat heat, OptiMeet currentMeetFile = null)
        {
            if(!string.IsNullOrEmpty(heat.Tag))
            {
                if(currentMeetFile == null)
                {
                    // The meet is fetched only when a tag is present, so untagged heats need no
                    // GetMeetStructure subscriber.
                    currentMeetFile = GetMeetStructure.Invoke();
                }

                foreach (var session in currentMeetFile.Sessions)
                {
                    foreach (var e in session.Events)
                    {
                        foreach (var tempHeat in e.Heats)
                        {
                            if (!string.IsNullOrEmpty(tempHeat.Tag) && tempHeat.Tag.ToLower() == heat.Tag.ToLower())
                            {
                                heat.Id = tempHeat.Id;
                                this.RaiseLogEvent(LogLevels.Information, "Match for " + heat.HeatName + " with tag:" + heat.Tag + " found, Heat Id " + tempHeat.Id + " from matching meets");
                                return;
                            }
                        }
                    }
                }
            }
                                                                           
            // Reached both when the tag is empty and when no heat matched. Either way the heat Id
            // is left unchanged.
            this.RaiseLogEvent(LogLevels.Information, "Match for " + heat.HeatName + " not found in matching meets");
        }


        /// <summary>
        /// Builds a line that begins with an apostrophe, followed by the Clock date as dd.MM.yyyy
        /// and the Clock time as a long time string in the current culture.
        /// </summary>
        public static string GetExportCommentLine()
        {
            return "'" + " Date: " + Clock.CurrentDateTime.ToString("dd.MM.yyyy") + " Time: " + Clock.CurrentDateTime.ToLongTimeString();
        }


        /// <summary>
        /// Mode last set by SetDisplayboardMode. ProcessVideowallLive reads it to choose between
        /// the live layout and the clock.
        /// </summary>
        DisplayOutputModes currentDisplayboardMode;

        /// <summary>
        /// Only the Daldemex display takes a shift mode. The screens are not told.
        /// </summary>
        public void SetDisplayboardShiftMode(DisplayDaytimeShiftModes shiftMode)
        {
            this.DaldemexDisplayOutput.SetShiftMode(shiftMode);
        }

        /// <summary>
        /// Stores the mode first so later ProcessVideowallLive calls use it, then switches the
        /// display board and the screens, which receive the last live heat.
        /// </summary>
        public void SetDisplayboardMode(DisplayOutputModes displayMode)
        {
            this.currentDisplayboardMode = displayMode;
            this.DaldemexDisplayOutput.SetMode(displayMode);
            this.ScreensClient.SetMode(displayMode, currentDisplayboardHeat);
        }

        /// <summary>
        /// Forces the mode back to InProgress without touching HeatFinish or the heat's times, then
        /// refreshes the screens.
        /// </summary>
        public void SetDisplayBoardContinue()
        {
            this.HeatRuntimeMode = HeatRuntimeModes.InProgress;
            ScreensClient.UpdateResultlist();
        }


        public void SetFinishMode(FinishModes mode)
        {
        }
        /// <summary>
        /// Runtime states of the focus heat, in the order a heat passes through them. Clear means
        /// no heat is in focus.
        /// </summary>
        public enum HeatRuntimeModes
        {
            Clear,
            WaitingForStart,
            InProgress,
            Finished
        }
    }
}
