/*
 * Drives layouts on a screen server from the timing exchange's state: a live layout (normal or
 * long-distance), a clock, start and result lists, and sponsors. Values are pushed into named
 * layout elements through SetProperty and CallMethod, read from OptiExchange's currentHeat,
 * HeatFinish and HeatRuntimeMode. The live and clock layouts are held in fields, and opening
 * another view closes them. Every live update returns early while no live layout is open, so
 * ShowLiveLayout must run first, either directly, through SetMode(Runtime) or through
 * RunTimeUpdate's auto-open. The mode stored by SetMode decides whether RunTimeUpdate opens the
 * live layout by itself.
 */
using evdaro.AdditionalTimingLibrary.OptiExchange.Exchange;
using evdaro.Competition;
using evdaro.Settings;
using Screens.Exchange;
using Screens.Exchange.Packets;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace evdaro.AdditionalTimingLibrary.OptiExchange
{
    public class ScreensClient : ScreenClient
    {
        private OptiExchange _optiExchange;
        /// <summary>
        /// Cast once in the constructor; if the exchange's ScreensClient settings are not
        /// OptiScreensClientSettings, the cast gives null and the constructor throws at the Enabled
        /// check.
        /// </summary>
        internal OptiScreensClientSettings _optiSettings;

        /// <summary>
        /// Null means not open; every live-update method tests this field before touching the
        /// layout.
        /// </summary>
        private ScreensClientLayout _liveLayout;
        private ScreensClientLayout _clockLayout;

        /// <summary>
        /// Last mode passed to SetMode; until the first call it holds the enum's default value.
        /// </summary>
        private DisplayOutputModes _displayOutputMode;

        private void OpenLiveLayout(string path)
        {
            _liveLayout = LoadLayout(path, "Live");
        }

        private void CloseLiveLayout()
        {
            // Calling this when nothing is open does nothing; clearing the field makes later live
            // updates return early.
            _liveLayout?.Unload();
            _liveLayout = null;
        }

        private void OpenClockLayout(string path)
        {
            _clockLayout = LoadLayout(path, "Clock");
        }

        private void CloseClockLayout()
        {
            _clockLayout?.Unload();
            _clockLayout = null;
        }

        public ScreensClient(OptiExchange optiExchange) : base(null, optiExchange.Settings.ScreensClient)
        {
            _optiExchange = optiExchange;

            _optiSettings = Settings as OptiScreensClientSettings;

            // A disabled client is still constructed but does not connect here.
            if (_optiSettings.Enabled)
            {
                Connect();
            }
        }

        /// <summary>
        /// Called repeatedly to refresh the running time. If no live layout is open and the
        /// settings ask for it, one is opened first, but only while the display mode is Runtime.
        /// </summary>
        internal void RunTimeUpdate()
        {
            if (_liveLayout == null && _optiSettings.ShowLiveLayoutOnStart)
            {
                switch (_displayOutputMode)
                {
                    case DisplayOutputModes.Runtime:
                        ShowLiveLayout(_optiExchange.currentHeat, null);
                        break;
                }
            }

            // Also returns when auto-open is off or the mode is not Runtime and no live layout was
            // opened earlier.
            if (_liveLayout == null)
                return;

            // Runtime is the current clock minus the heat start, clamped at zero; e.g. start 10.0
            // s and clock 9.5 s give -0.5 s, which is shown as 0.
            var runtime = Clock.CurrentTime.Subtract(_optiExchange.currentHeat.Starttime);
            if (runtime.Value < 0)
                runtime.Value = 0;

            // A missing or non-positive start time is treated as not started, so both runtime and
            // hold time are blanked.
            if (_optiExchange.currentHeat.Starttime == null || _optiExchange.currentHeat.Starttime.Value <= 0)
            {
                _liveLayout.CallMethod("Runtime", "UpdateRuntime", "");
                _liveLayout.CallMethod("Runtime", "UpdateHoldtime", "");
            }
            else if (runtime.TotalSeconds <= 1)
            {
                // During the first second after the start, the layout's own timer is started
                // instead of a value being pushed; e.g. 0.8 s elapsed starts the timer, and 1.2 s
                // sends the time.
                _liveLayout.CallMethod("Runtime", "StartTimer");
                _liveLayout.CallMethod("Runtime", "UpdateHoldtime", "");
            }
            else
            {
                _liveLayout.CallMethod("Runtime", "UpdateRuntime", runtime);
                _liveLayout.CallMethod("Runtime", "UpdateHoldtime", "");
            }
        }

        /// <summary>
        /// Resets the live display: zero runtime on the GCT element at the heat's precision, a
        /// blank finish runtime, then the heat's wind is cleared and shown.
        /// </summary>
        internal void ClearRuntime()
        {
            if (_liveLayout == null)
                return;

            // Shows a zero time formatted with the heat's precision, or a new heat's when no heat
            // is set.
            _liveLayout.CallMethod("RuntimeGCT", "UpdateRuntime", new Time().ToString(_optiExchange.currentHeat?.RuntimePrecision ?? default(Precision), false, RoundingMode.Trim));
            _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", "");

            if (_optiExchange.currentHeat != null)
            {
                // The wind is cleared on the heat object before SetLiveWind reads it, so the
                // layout shows the heat's state after the clear.
                _optiExchange.currentHeat.ClearWind();
                SetLiveWind(_liveLayout, _optiExchange.currentHeat);
            }
        }
        /// <summary>
        /// The GCT element gets formatted text plus whole hold-time seconds, truncated by the int
        /// cast (3.7 s becomes 3); the Runtime element gets the raw Time value.
        /// </summary>
        internal void UpdateRuntime(HeatIntermediate intermediate)
        {
            if (_liveLayout == null)
                return;

            _liveLayout.CallMethod("RuntimeGCT", "UpdateRuntime", intermediate.Runtime.ToString(intermediate.RuntimePrecision, false, RoundingMode.Trim), (int)intermediate.HoldTime.TotalSeconds);
            _liveLayout.CallMethod("Runtime", "UpdateRuntime", intermediate.Runtime);
        }

        /// <summary>
        /// Needs an open live layout and a recorded HeatFinish; the text uses currentHeat's
        /// precision, so a current heat must also be set.
        /// </summary>
        internal void SendFinish()
        {
            if (_liveLayout == null)
                return;


            if (_optiExchange.HeatFinish == null)
                return;

            _liveLayout.CallMethod("RuntimeGCT", "UpdateRuntime", _optiExchange.HeatFinish.Runtime.ToString(_optiExchange.currentHeat.RuntimePrecision, false, RoundingMode.Trim));
            _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", _optiExchange.HeatFinish.Runtime);
        }

        internal void UpdateLiveWind()
        {
            if (_liveLayout == null)
                return;

            // The wind properties are set between BeginSetProperties and EndSetProperties, as in
            // UpdateResultlist.
            _liveLayout.BeginSetProperties(false);

            SetLiveWind(_liveLayout, _optiExchange.currentHeat);

            _liveLayout.EndSetProperties();
        }

        /// <summary>
        /// With no heat, the texts are emptied and both range flags are false, as they are when the
        /// heat has no wind reading. With threshold 2, wind 1.5 sets IsWithinRange true and
        /// IsOutOfRange false, and 2.5 the reverse.
        /// </summary>
        private void SetLiveWind(ScreensClientLayout layout, OptiHeat heat)
        {
            if(layout != null)
            {
                var settings = Settings as OptiScreensClientSettings;
                layout.SetProperty("WindUnit", "Text", heat != null ? heat.WindValueUnitString : "");
                layout.SetProperty("WindValue", "Text", heat != null ? heat.WindValueString : "");
                layout.SetProperty("WindUnit_2", "Text", heat != null ? heat.WindUnitString : "");

                layout.SetProperty("Wind_Background", "IsWithinRange", heat != null && heat.Wind.HasValue ? heat.Wind.Value <= settings.WindThreshold : false);
                layout.SetProperty("Wind_Background_2", "IsOutOfRange", heat != null && heat.Wind.HasValue ? heat.Wind.Value > settings.WindThreshold : false);
            }

        }

        /// <summary>
        /// Refreshes the open live layout: heading texts from the current heat, then the runtime
        /// elements chosen by HeatRuntimeMode; with no heat, both runtime elements are blanked.
        /// </summary>
        internal void UpdateResultlist()
        {
            if (_liveLayout == null)
                return;

            _liveLayout.BeginSetProperties(false);

            SetLiveInfo(_liveLayout, _optiExchange.currentHeat);

            if (_optiExchange.currentHeat != null)
            {
                if (_liveLayout != null)
                {
                    IsLongDistance(_optiExchange.currentHeat);

                    // An InProgress mode with a negative start time is changed to Clear on the
                    // exchange itself, so later readers of HeatRuntimeMode see Clear too.
                    if (_optiExchange.HeatRuntimeMode == OptiExchange.HeatRuntimeModes.InProgress && _optiExchange.currentHeat.Starttime.Value < 0)
                        _optiExchange.HeatRuntimeMode = OptiExchange.HeatRuntimeModes.Clear;

                    switch (_optiExchange.HeatRuntimeMode)
                    {
                        case OptiExchange.HeatRuntimeModes.Clear:
                            _liveLayout.CallMethod("Runtime", "UpdateRuntime", "");
                            _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", "");
                            break;
                        case OptiExchange.HeatRuntimeModes.WaitingForStart:
                            // Waiting for the start shows a zero time at the heat's precision
                            // rather than a blank.
                            _liveLayout.CallMethod("Runtime", "UpdateRuntime", new Time().ToString(_optiExchange.currentHeat.RuntimePrecision, false, RoundingMode.Trim));
                            _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", "");
                            break;
                        case OptiExchange.HeatRuntimeModes.InProgress:
                            // Same elapsed-time calculation and zero clamp as in RunTimeUpdate.
                            var runTime = Clock.CurrentTime.Subtract(_optiExchange.currentHeat.Starttime);
                            if (runTime.Value < 0)
                                runTime.Value = 0;
                            _liveLayout.CallMethod("Runtime", "UpdateRuntime", runTime);
                            _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", "");
                            break;
                        case OptiExchange.HeatRuntimeModes.Finished:
                            // Finished needs HeatFinish to be set; the finish runtime goes both to
                            // Runtime as text and to RuntimeFinish as a Time.
                            _liveLayout.CallMethod("Runtime", "UpdateRuntime", _optiExchange.HeatFinish.Runtime.ToString(_optiExchange.currentHeat.RuntimePrecision, false, RoundingMode.Trim));
                            _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", _optiExchange.HeatFinish.Runtime);
                            break;
                    }
                }
            }
            else
            {
                _liveLayout.CallMethod("Runtime", "UpdateRuntime", "");
                _liveLayout.CallMethod("RuntimeFinish", "UpdateRuntime", "");
            }
            _liveLayout.EndSetProperties();
        }

        /// <summary>
        /// Only a leader with rank 1 and a positive display runtime is shown; any other leader, or
        /// null, leaves the winner elements as they are.
        /// </summary>
        internal void ShowWinner(OptiCompetitorResults leader, OptiHeat heat)
        {
            if (_liveLayout == null)
                return;

            if (leader != null)
            {
                if (leader.Rank == 1)
                {
                    if (leader.RuntimeDisplay != null)
                    {
                        if (leader.RuntimeDisplay.Value > 0)
                        {
                            _liveLayout.CallMethod("ResultGCT", "UpdateGCT", leader.RuntimeDisplayString);

                            UpdateLiveCompetitor(_liveLayout, leader);
                        }
                    }
                }
            }
        }
        private void UpdateLiveCompetitor(ScreensClientLayout layout, OptiCompetitorResults leader)
        {
            // A null leader empties all five winner elements; ShowLiveLayout does this before
            // calling ShowWinner.
            layout.SetProperty("WinningAthlete", "Text", leader?.Name ?? "");
            layout.SetProperty("WinningNation", "Text", leader?.Nation ?? "");
            layout.SetProperty("WinningClub", "Text", leader?.Club ?? "");
            layout.SetProperty("WinningBib", "Text", leader?.Bib.ToString() ?? "");
            layout.SetProperty("WinningFlag", "NationCode", leader?.Nation ?? "");
        }

        /// <summary>
        /// Picks the long-distance layout when IsLongDistance is true, opens it, fills headings,
        /// runtime and wind, clears the winner and then applies the leader before showing. A null
        /// heat closes the live layout instead. The clock layout is closed either way, and
        /// IsResultlistOnAir is reset even when the client is disabled.
        /// </summary>
        internal void ShowLiveLayout(OptiHeat heat, OptiCompetitorResults leader = null)
        {
            var settings = Settings as OptiScreensClientSettings;

            if (settings.Enabled)
            {
                if (heat != null)
                {
                    string layoutNameToUse = settings.LiveLayout;

                    if(IsLongDistance(heat))
                    {
                        layoutNameToUse = settings.LiveLongDistanceLayout;
                    }

                    OpenLiveLayout(layoutNameToUse);

                    UpdateResultlist();
                    // Wind is read from the exchange's current heat, not from the heat argument.
                    SetLiveWind(_liveLayout, _optiExchange.currentHeat);
                    UpdateLiveCompetitor(_liveLayout, null);

                    ShowWinner(leader, heat);
                    _liveLayout.Show();
                }
                else
                    CloseLiveLayout();

                CloseClockLayout();

            }
            IsResultlistOnAir = false;
        }

        /// <summary>
        /// True only when the threshold is positive and the heat has a distance at least that long;
        /// with threshold 5000, 5000 m gives true, and 3000 m or no distance gives false.
        /// </summary>
        private bool IsLongDistance(OptiHeat heat)
        {
            var settings = Settings as OptiScreensClientSettings;

            if(heat != null)
            {
                if(settings.LongDistanceSwitchLiveLayoutMeters > 0)
                {
                    if(heat.DistanceMeters.HasValue)
                    {
                        return settings.LongDistanceSwitchLiveLayoutMeters <= heat.DistanceMeters.Value;
                    }
                }
            }

            return false;
        }

        public void ShowStartlist(OptiHeat heat)
        {
            var settings = Settings as OptiScreensClientSettings;

            if (settings.Enabled)
            {
                // The start list layout is loaded on each call and not kept in a field; heat must
                // be non-null here because its Competitors are enumerated.
                var layout = LoadLayout(settings.StartlistLayout);

                layout.BeginSetProperties(false);

                SetLiveInfo(layout, heat);

                var data = new ListData();

                data.Table.Columns.Add("Ind_Lane", typeof(string));
                data.Table.Columns.Add("Ind_Bib", typeof(string));
                data.Table.Columns.Add("Ind_Lastname", typeof(string));
                data.Table.Columns.Add("Ind_Firstname", typeof(string));
                data.Table.Columns.Add("Ind_LastnameFirstname", typeof(string));
                data.Table.Columns.Add("Ind_Club", typeof(string));
                data.Table.Columns.Add("Ind_Nation", typeof(string));
                data.Table.Columns.Add("Ind_RelayTeam", typeof(string));

                int index = 0;
                foreach (OptiCompetitorResults competitor in heat.Competitors)
                {
                    var row = data.Table.NewRow();

                    // Rows are numbered from 0 in the order of heat.Competitors.
                    row["Identifier"] = index++;
                    row["Ind_Lane"] = competitor.LaneString;
                    row["Ind_Bib"] = competitor.BibString;
                    row["Ind_Lastname"] = competitor.Lastname;
                    row["Ind_Firstname"] = competitor.Firstname;
                    // Lastname A and Firstname B give "A, B".
                    row["Ind_LastnameFirstname"] = competitor.Lastname + ", " + competitor.Firstname;
                    row["Ind_Club"] = competitor.Club;
                    row["Ind_Nation"] = competitor.Nation;
                    row["Ind_RelayTeam"] = competitor.Nation;

                    data.Table.Rows.Add(row);
                }

                layout.SetProperty("List", "Data", data);
                layout.EndSetProperties();

                layout.Show();

                // The live and clock layouts are closed only after the list is shown.
                CloseClockLayout();
                CloseLiveLayout();
            }
            IsResultlistOnAir = false;
        }

        /// <summary>
        /// Set true by ShowResultlist while enabled, including when it falls back to the start
        /// list; ShowLiveLayout and ShowStartlist reset it.
        /// </summary>
        public bool IsResultlistOnAir { get; set; } = false;

        internal void ShowResultlist(OptiHeat heat)
        {
            var settings = Settings as OptiScreensClientSettings;

            if (settings.Enabled)
            {
                // With no results yet, the start list is shown instead.
                if (heat.AnyCompetitorHasResults)
                {
                    var layout = LoadLayout(settings.ResultlistLayout);
                    layout.BeginSetProperties(false);
                    SetLiveInfo(layout, heat);
                    SetLiveWind(layout, heat);

                    var data = new ListData();

                    data.Table.Columns.Add("Ind_Rank", typeof(string));
                    data.Table.Columns.Add("Ind_Lane", typeof(string));
                    data.Table.Columns.Add("Ind_Bib", typeof(string));
                    data.Table.Columns.Add("Ind_Lastname", typeof(string));
                    data.Table.Columns.Add("Ind_Firstname", typeof(string));
                    data.Table.Columns.Add("Ind_LastnameFirstname", typeof(string));
                    data.Table.Columns.Add("Ind_Club", typeof(string));
                    data.Table.Columns.Add("Ind_Nation", typeof(string));
                    data.Table.Columns.Add("Ind_RelayTeam", typeof(string));
                    data.Table.Columns.Add("Ind_Result", typeof(string));

                    int index = 0;
                    foreach (OptiCompetitorResults competitor in heat.Competitors)
                    {
                        var row = data.Table.NewRow();
                        // Same row layout as the start list, plus rank and result columns.
                        row["Identifier"] = index++;
                        row["Ind_Rank"] = competitor.RankString;
                        row["Ind_Lane"] = competitor.LaneString;
                        row["Ind_Bib"] = competitor.BibString;
                        row["Ind_Lastname"] = competitor.Lastname;
                        row["Ind_Firstname"] = competitor.Firstname;
                        row["Ind_LastnameFirstname"] = competitor.Lastname + ", " + competitor.Firstname;
                        row["Ind_Club"] = competitor.Club;
                        row["Ind_Nation"] = competitor.Nation;
                        row["Ind_RelayTeam"] = competitor.Nation;
                        row["Ind_Result"] = competitor.ResultString;

                        data.Table.Rows.Add(row);
                    }

                    layout.SetProperty("List", "Data", data);
                    layout.EndSetProperties();

                    layout.Show();

                    CloseClockLayout();
                    CloseLiveLayout();
                }
                else
                {
                    ShowStartlist(heat);
                }

                // Also runs after the start-list fallback, overriding the false that ShowStartlist
                // just set.
                IsResultlistOnAir = true;
            }
        }

        /// <summary>
        /// A null heat empties all five heading elements.
        /// </summary>
        private void SetLiveInfo(ScreensClientLayout layout, OptiHeat heat)
        {
            if (layout != null)
            {
                layout.SetProperty("Meeting", "Text", heat?.MeetingName ?? "");
                layout.SetProperty("Session", "Text", heat?.SessionName ?? "");
                layout.SetProperty("Event", "Text", heat?.EventName ?? "");
                layout.SetProperty("Heat", "Text", heat?.HeatName ?? "");
                layout.SetProperty("LeaderInfo_Line1", "Text", heat?.ConcenatedName ?? "");
            }
        }

        /// <summary>
        /// Shows the sponsor image from settings and closes the clock and live layouts;
        /// IsResultlistOnAir is left unchanged.
        /// </summary>
        internal void ShowSponsors()
        {
            var settings = Settings as OptiScreensClientSettings;

            if (settings.Enabled)
            {
                var layout = LoadLayout(settings.SponsorsLayout, "Sponsors");

                layout.SetProperty("SponsorImage", "Source", settings.SponsorsPath);
                layout.Show();

                CloseClockLayout();
                CloseLiveLayout();
            }
        }

        internal void ShowClockOnAir()
        {
            var settings = Settings as OptiScreensClientSettings;

            if (settings.Enabled)
            {
                // The clock layout stays in its field so a later live, list or sponsors view can
                // close it.
                OpenClockLayout(settings.ClockLayout);
                _clockLayout.Show();

                CloseLiveLayout();
            }
        }

        /// <summary>
        /// Runtime shows the live layout for the given heat, or closes it when heat is null;
        /// Daytime switches to the clock only while a live layout is open. Other modes are only
        /// stored.
        /// </summary>
        internal void SetMode(DisplayOutputModes mode, OptiHeat heat = null)
        {
            switch(mode)
            {
                case DisplayOutputModes.Runtime:
                    ShowLiveLayout(heat, null);
                    break;
                case DisplayOutputModes.Daytime:
                    if (_liveLayout != null)
                    {
                        ShowClockOnAir();
                    }
                    break;
            }

            // Stored after acting, so the next RunTimeUpdate reads the new mode.
            _displayOutputMode = mode;
        }
    }
}
