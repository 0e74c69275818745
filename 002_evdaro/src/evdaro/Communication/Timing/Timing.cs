/*
 * Turns raw serial traffic from many kinds of timing devices into timing events, and builds and
 * sends device-specific commands back to them. The Device value in the settings picks the path
 * each time: incoming bytes, lines, pin changes and connection-state changes are each routed to a
 * parser for that device. Most parsers receive the shared TimingEvents object, while some get this
 * instance. The outgoing helpers build a command string for the current device and return it empty
 * or null when that device has no such command. The Send variants transmit only non-empty results.
 * Serial framing and line delimiters for a device come from ApplySerialDefaults, which should run
 * after Device changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using evdaro.Assorted;
using evdaro.Communication.Serial;
using evdaro.Communication.Timing.Daldemex;
using evdaro.Communication.Timing.Evdaro;
using evdaro.Communication.Timing.DigitechTiming;
using evdaro.Communication.Timing.Localization;
using evdaro.Communication.Timing.Macsha;
using evdaro.Communication.Timing.Matrix;
using evdaro.Communication.Timing.Microgate;
using evdaro.Communication.Timing.MyLaps;
using evdaro.Communication.Timing.RaceResult;
using evdaro.Communication.Timing.TagHeuer;
using evdaro.Competition;

namespace evdaro.Communication.Timing
{
    public class Timing : Communication
    {
        /// <summary>
        /// Shared sink that every line and byte parser taking TimingEvents writes into. It is
        /// created in each constructor with this instance as its owner, so it exists before any
        /// serial event can arrive.
        /// </summary>
        public TimingEvents TimingEvents;

        /// <summary>
        /// Variant without a synchronizing wrapper, so TimingEvents is given null in place of one.
        /// </summary>
        public Timing(TimingSettings settings) : base(settings)
        {
            TimingEvents = new TimingEvents(null, this);
            // The handler reads Device each time a pin changes, not once at construction.
            // Switching Device to or from the serial handshake device later therefore takes effect
            // without re-subscribing. Pin changes for any other device are ignored.
            SerialPinChanged += (sender, e) =>
            {
                if (TimingSettings.Device == Devices.evdaro_SerialHandshake)
                    SerialHandshake.ParsePinChange(TimingEvents, e);
            };
        }

        /// <summary>
        /// Same wiring as the other constructor, but the wrapper is handed to both the base class
        /// and TimingEvents.
        /// </summary>
        public Timing(ISynchronizeInvoke wrapper, TimingSettings settings) : base(wrapper, settings)
        {
            TimingEvents = new TimingEvents(wrapper, this);
            SerialPinChanged += (sender, e) =>
            {
                if (TimingSettings.Device == Devices.evdaro_SerialHandshake)
                    SerialHandshake.ParsePinChange(TimingEvents, e);
            };
        }

        public override string ToString()
        {
            return settings.ToString();
        }

        /// <summary>
        /// Only two devices parse the raw byte stream here. For the Chronelec decoder the bytes go
        /// to TimingDataHandler, and its lines also go there through OnLineReceived, so that device
        /// is fed by both paths. Every other device falls through the switch and relies on line
        /// parsing.
        /// </summary>
        protected override void OnBytesReceived(object sender, BytesReceivedEventArgs e)
        {
            // A parser failure is reported through OnDebug instead of being rethrown. The base
            // handler below still runs, so one bad packet never stops later bytes from being
            // processed.
            try
            {
                switch (TimingSettings.Device)
                {
                    case Devices.MyLaps_P3Protocol:
                        P3Protocol.ParseBytes(TimingEvents, e.Bytes);
                        break;
                    case Devices.TagHeuer_ChronelecDecoder:
                        TimingDataHandler.ProcessBytes(this, e.Bytes);
                        break;
                }
            }
            catch (Exception ex)
            {
                OnDebug(this, new DebugOccuredEventArgs { Message = "Timing::OnBytesReceived", Exception = ex });
            }

            base.OnBytesReceived(sender, e);
        }

        /// <summary>
        /// Only the All4One device reacts to connection-state changes here, and it is notified
        /// before the base class raises its own handling.
        /// </summary>
        protected override void OnPortConnectionStateChanged(object sender, PortConnectionStateChangedEventArgs e)
        {
            if (TimingSettings.Device == Devices.Macsha_All4One)
                All4One.OnTimingOnOnPortConnectionStateChanged(this, e);
            
            base.OnPortConnectionStateChanged(sender, e);
        }

        /// <summary>
        /// Holds the untrimmed text of the previous line. SelftimerSF3 is the only parser that
        /// reads it, so it can pair the current line with the one before.
        /// </summary>
        string lastLineReceived;

        /// <summary>
        /// One case per line-based device hands the NUL-trimmed line to its parser. P3 and the
        /// serial handshake device are deliberately empty cases, because their data arrives as
        /// bytes or pin changes. Any Device value without a case throws NotSupportedException. That
        /// exception is caught below, so an unsupported device produces one debug message per
        /// received line rather than a crash.
        /// </summary>
        protected override void OnLineReceived(object sender, LineReceivedEventArgs e)
        {
            try
            {
                var line = e.Line;
                // Strips NUL characters from both ends only; NULs inside the line are kept.
                line = line.Trim('\x00');

                switch (TimingSettings.Device)
                {
                    case Devices.Daldemex_Comet_Stopwatch:
                        CometStopwatch.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Comet_Memotimer:
                        CometMemotimer.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_S3:
                        S3.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_S4_Channel:
                        S4_Channel.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_S4_Sequential:
                        S4_SplitSequential.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Tdc_4000:
                        Tdc4000.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Tdc_8000:
                        Tdc8000.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_Backup:
                        TimyBackup.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_PCTimer:
                        TimyPcTimer.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_Stopwatch:
                        TimyStopwatch.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_TrackTimer:
                        TimyTrackTimer.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Tdc_8000_ShowJumping:
                        TdC8000_ShowJumping.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Tdc_8000_Speed:
                        TdC8000_Speed.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Tdc_8000_Parallel:
                        Tdc8000_Parallel.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_Speed:
                        TimySpeed.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_TrainingRef:
                        TimyTrainingRef.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Timy_ParallelDiff:
                        TimyParallelDiff.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Opti:
                        Opti.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_SelftimerSF3:
                        SelftimerSF3.ParseLine(TimingEvents, line, lastLineReceived);
                        break;
                    case Devices.Daldemex_Timy_LapTimer:
                        TimyLapTimer.ParseLine(TimingEvents, line);
                        break;
                    case Devices.TagHeuer_Cp540:
                        Cp540.ParseLine(TimingEvents, line);
                        break;
                    case Devices.TagHeuer_ChronelecDecoder:
                        TimingDataHandler.ProcessLine(this, line);
                        break;
                    case Devices.evdaro_TransponderManager:
                        TransponderManager.ParseLine(TimingEvents, line);
                        break;
                    case Devices.MyLaps_Orbits:
                        FixedWidthPassingParser.ParseLine(TimingEvents, line);
                        break;
                    case Devices.RaceResult_RaceResultSystem:
                        RaceResultSystem.ParseRaceResultLine(this, line);
                        break;
                    case Devices.MyLaps_ToolkitTcpIpExporter:
                        ToolkitTcpIpExporter.ParseLine(this, line);
                        break;
                    case Devices.DigitechTiming_Master:
                        Master.ParseLine(this, line);
                        break;
                    case Devices.Macsha_All4One:
                        All4One.ParseLine(this, line);
                        break;
                    case Devices.Matrix_Powertag:
                        Powertag.Produce(this, line);
                        break;
                    case Devices.Daldemex_Mt1:
                        Mt1.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Ted2:
                        Ted2.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Daldemex_Asc3:
                        Asc3.ParseLine(TimingEvents, line);
                        break;
                    case Devices.Microgate_Rei2:
                        // Rei2 also gets the raw bytes of the line, alongside the trimmed text.
                        Rei2Protocol.ParseLine(TimingEvents, line, e.Bytes);
                        break;
                    case Devices.MyLaps_P3Protocol:
                    case Devices.evdaro_SerialHandshake:
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception ex)
            {
                // The message includes the original line, so the failing input can be seen in the
                // debug output.
                OnDebug(this, new DebugOccuredEventArgs { Message = "Timing::OnLineReceived" + e.Line, Exception = ex });
            }

            // Updated after parsing and even when parsing threw. The next SelftimerSF3 call
            // therefore always sees the immediately preceding line, whether or not it parsed.
            lastLineReceived = e.Line;

            base.OnLineReceived(sender, e);
        }

        /// <summary>
        ///     gets a list of all names defined by @see Devices
        /// </summary>
        public static string[] GetAllTimingDevices()
        {
            // Returns the enum names, not the values. Callers compare and filter on these strings.
            return Enum.GetNames(typeof(Devices));
        }

        /// <summary>
        ///     gets all timing devices filtered by argument
        /// </summary>
        /// <param name="startsWithArgument">the devices should only start with this</param>
        /// <param name="ignoreDevice">the device that must not be included</param>
        public static string[] GetTimingDevices(string startsWithArgument, string ignoreDevice = "")
        {
            // With no starting filter and no ignore value, the full name list is returned
            // unchanged.
            var holder = GetAllTimingDevices();

            if (!String.IsNullOrWhiteSpace(startsWithArgument))
                holder = holder.Where(device => device.StartsWith(startsWithArgument)).ToArray();

            if (!String.IsNullOrWhiteSpace(ignoreDevice))
                holder = holder.Where(device => !ignoreDevice.Contains(device)).ToArray();

            return holder;
        }

        /// <summary>
        ///     gets all timing devices which do not require configuring the port
        /// </summary>
        public static string[] GetTimingDevicesUsb()
        {
            // Builds a separate copy so entries can be removed from it while looping over the
            // original; removing from the list being enumerated would throw.
            var all = new List<string>(Enum.GetNames(typeof(Devices)));
            var usb = new List<string>(all);

            // Keeps only names that begin with "Usb", matched case-sensitively. If no enum name
            // starts that way, the result is an empty array.
            foreach (var device in all)
                if (!device.StartsWith("Usb"))
                    usb.Remove(device);

            return usb.ToArray();
        }


        /// <summary>
        ///     gets the connection settings casted to @see TimingSettings
        /// </summary>
        public TimingSettings TimingSettings => settings as TimingSettings;

        /// <summary>
        ///     sets the default values for the current device
        /// </summary>
        public void ApplySerialDefaults()
        {
            // S3 is the only device given 7 data bits and two stop bits. Every other device,
            // including any added later, gets 8 data bits, no parity and one stop bit.
            if (TimingSettings.Device == Devices.Daldemex_S3)
            {
                TimingSettings.SerialSettings.Databits = 7;
                TimingSettings.SerialSettings.Parity = System.IO.Ports.Parity.None;
                TimingSettings.SerialSettings.Stopbits = System.IO.Ports.StopBits.Two;
            }
            else
            {
                TimingSettings.SerialSettings.Databits = 8;
                TimingSettings.SerialSettings.Parity = System.IO.Ports.Parity.None;
                TimingSettings.SerialSettings.Stopbits = System.IO.Ports.StopBits.One;
            }

            // Line delimiters are character codes, 13 being carriage return and 10 line feed. Rei2
            // lines end with CR LF and all others with CR alone. The begin delimiter is cleared in
            // both branches, so a value left over from an earlier device never survives a device
            // change.
            if (TimingSettings.Device == Devices.Microgate_Rei2)
            {
                TimingSettings.LineBeginDelimiter = new int[] { };
                TimingSettings.LineEndDelimiter = new[] { 13, 10 };
            }
            else
            {
                TimingSettings.LineBeginDelimiter = new int[] { };
                TimingSettings.LineEndDelimiter = new[] { 13 };
            }
        }

        /// <summary>
        ///     requests all channel times
        /// </summary>
        public void RequestChannelTimes()
        {
            // Devices without a case send nothing and give no sign of it, so callers cannot tell
            // whether a request went out.
            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Tdc_4000:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                    SendEncapsulated("KL");
                    break;
                case Devices.Daldemex_Comet_Stopwatch:
                    // Sent raw rather than through SendEncapsulated. The char 16 bytes and the
                    // carriage return wrap the text by hand for this device.
                    SendPlain(((char)16) + "receive kl" + ((char)13) + ((char)16));
                    break;
                case Devices.Daldemex_S4_Channel:
                case Devices.Daldemex_S4_Sequential:
                    // The S4 devices get the same two-byte request, ending in carriage return,
                    // here and in all three classement requests. They answer all four kinds of
                    // request with the same traffic.
                    SendBytes(new byte[] { 0x85, 0x0D }, null);
                    break;
                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Timy_Backup:
                case Devices.Daldemex_Timy_PCTimer:
                case Devices.Daldemex_Timy_LapTimer:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    SendEncapsulated("KL");
                    break;
                case Devices.Daldemex_Asc3:
                    SendEncapsulated("ML");
                    break;
            }
        }

        /// <summary>
        ///     requests all class times
        /// </summary>
        public void RequestClassementTotal()
        {
            // Most Tdc and Timy-family devices share one command here. Asc3 uses its own shorter
            // command, and unlisted devices send nothing.
            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                    SendEncapsulated("KLtotal");
                    break;

                case Devices.Daldemex_Tdc_4000:
                    SendEncapsulated("KLtotal");
                    break;

                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    SendEncapsulated("KLtotal");
                    break;

                case Devices.Daldemex_S4_Channel:
                case Devices.Daldemex_S4_Sequential:
                    SendBytes(new byte[] { 0x85, 0x0D }, null);
                    break;
                case Devices.Daldemex_Asc3:
                    SendEncapsulated("KLt");
                    break;
            }
        }

        /// <summary>
        ///     requests all class times
        /// </summary>
        public void RequestClassementRun()
        {
            // Same device grouping as RequestClassementTotal; only the command text differs.
            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                    SendEncapsulated("KLmanche");
                    break;

                case Devices.Daldemex_Tdc_4000:
                    SendEncapsulated("KLmanche");
                    break;

                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    SendEncapsulated("KLmanche");
                    break;

                case Devices.Daldemex_S4_Channel:
                case Devices.Daldemex_S4_Sequential:
                    SendBytes(new byte[] { 0x85, 0x0D }, null);
                    break;
                case Devices.Daldemex_Asc3:
                    SendEncapsulated("KLr");
                    break;
            }
        }

        /// <summary>
        ///     requests all class times
        /// </summary>
        public void RequestClassementMemory()
        {
            // Same device grouping as the other classement requests, with a third command text.
            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                    SendEncapsulated("KLspeicher");
                    break;

                case Devices.Daldemex_Tdc_4000:
                    SendEncapsulated("KLspeicher");
                    break;

                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    SendEncapsulated("KLspeicher");
                    break;

                case Devices.Daldemex_S4_Channel:
                case Devices.Daldemex_S4_Sequential:
                    SendBytes(new byte[] { 0x85, 0x0D }, null);
                    break;
                case Devices.Daldemex_Asc3:
                    SendEncapsulated("KLm");
                    break;
            }
        }

        /// <summary>
        ///     sends the line to the printer
        /// </summary>
        /// <returns>whether successfull</returns>
        public bool PrintLine(string line)
        {
            // Only the Timy family and Cp540 can print; each delegates to its own protocol class.
            // Returning true means the line was handed to that class, not that the device
            // confirmed printing.
            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Timy_LapTimer:
                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Timy_Backup:
                case Devices.Daldemex_Timy_PCTimer:
                case Devices.Daldemex_Timy_TrackTimer:
                    Daldemex.Timy.PrintLine(this, line);
                    break;
                case Devices.TagHeuer_Cp540:
                    Cp540.PrintLine(this, line);
                    break;
                default:
                    // Returns before anything is sent, so a false result guarantees no traffic
                    // went out.
                    return false;
            }

            return true;
        }

        /// <summary>
        ///     Fills a ComboBox with all possible precision values
        /// </summary>
        public static void FillPrecision(System.Windows.Controls.ComboBox comboBox)
        {
            // Clearing first makes the call repeatable without duplicating entries.
            comboBox.Items.Clear();

            // Items are added in the order Enum.GetValues returns them, which is by underlying
            // value. A selected index therefore maps back to the Precision at that position, and
            // the localized text cannot be parsed back into the enum.
            foreach (Precision p in Enum.GetValues(typeof(Precision)))
                comboBox.Items.Add(Localization.Localization.GetText(p.ToString()));
        }

        /// <summary>
        ///     returns the string to send to change a channel time
        /// </summary>
        public string GetChannelString(string bib, string channel, Competition.Time time)
        {
            // Starts empty so devices without a case return "" instead of null, which SendChannel
            // treats as "nothing to send".
            var holder = "";

            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Timy_Backup:
                case Devices.Daldemex_Timy_PCTimer:
                case Devices.Daldemex_Timy_Speed:
                case Devices.Daldemex_Opti:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                case Devices.Daldemex_Timy_LapTimer:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    // Fields are joined as "-", bib, "-", channel, "-", time and a trailing "a".
                    // The bib goes through StringExtensions.Trim with width 4 and fill "0", and
                    // the channel with width 3 and fill "-". The time is always rendered at the
                    // 1/10000 precision regardless of settings.
                    holder = "-" + bib.Trim(4, StringExtensions.enumAlignment.Right, "0", false) + "-" +
                             channel.Trim(3, StringExtensions.enumAlignment.Left, "-", false) + "-" +
                             time.ToDaldemexTime(Precision.p1_10000) + "a";
                    break;
                case Devices.TagHeuer_Cp540:
                    holder = "w" + bib.Trim(4, StringExtensions.enumAlignment.Right, "0", false) + "=" +
                             channel.Trim(1, StringExtensions.enumAlignment.Left, "-", false) + "-" +
                             time.ToDaldemexTime(Precision.p1_10000);
                    // Cp540 builds "w", bib, "=", channel (width 1), "-", time. The finished
                    // command then goes through Trim once more with width 36 and a space fill.
                    holder = holder.Trim(36, StringExtensions.enumAlignment.Left, " ", false);
                    break;
                case Devices.evdaro_TransponderManager:
                    // No width handling for this device. Channel "1" and bib "23" yield "k1=23="
                    // followed by the time text and "$". The time uses the 1/10000 precision with
                    // RoundingMode.Trim.
                    holder = "k" + channel + "=" + bib + "=" +
                             time.ToString(Precision.p1_10000, true, RoundingMode.Trim) + "$";
                    break;
            }

            return holder;
        }

        /// <summary>
        ///     sends the channel time
        /// </summary>
        public string SendChannel(string bib, string channel, Competition.Time time)
        {
            // Returns the built string even when nothing was sent. An empty result tells the
            // caller the current device has no channel command.
            var holder = GetChannelString(bib, channel, time);

            if (!string.IsNullOrEmpty(holder))
                SendEncapsulated(holder);

            return holder;
        }

        /// <summary>
        ///     gets the string, that enables or disables the finish printer
        /// </summary>
        public string GetChangePrinterStateString(bool enabled)
        {
            // Unlike the other builders, this returns null, not "", for unsupported devices.
            // Callers must handle null.
            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                    // The last letter selects the state: "A" for enabled and "B" for disabled.
                    return "&%&&&&" + (enabled ? "A" : "B");
                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Timy_Backup:
                case Devices.Daldemex_Timy_PCTimer:
                case Devices.Daldemex_Timy_Speed:
                case Devices.Daldemex_Timy_TrackTimer:
                case Devices.Daldemex_Timy_TrainingRef:
                case Devices.Daldemex_Timy_LapTimer:
                    return "aKal8 " + (enabled ? "on" : "off");
            }

            return null;
        }

        /// <summary>
        ///     sends either printer on or printer off to timing
        /// </summary>
        public string SendChangePrinterState(bool enabled)
        {
            var holder = GetChangePrinterStateString(enabled);

            // IsNullOrEmpty covers the null returned for unsupported devices, so nothing is sent
            // for them.
            if (!string.IsNullOrEmpty(holder))
                SendEncapsulated(holder);

            return holder;
        }

        /// <summary>
        ///     returns the string that sends the time to timing for sync (timing waits for event trigger)
        /// </summary>
        public string GetWaitForSyncTimeString(Competition.Time time)
        {
            // Only builds the command; nothing in this class sends it, so the caller must pass it
            // to a send method. Returns "" for devices outside the list.
            var holder = "";

            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Timy_Backup:
                case Devices.Daldemex_Timy_PCTimer:
                case Devices.Daldemex_Timy_Speed:
                case Devices.Daldemex_Opti:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                case Devices.Daldemex_Timy_LapTimer:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    // The "yd" prefix is followed by the time at the 1/10000 precision. It differs
                    // from the immediate-sync command only in that prefix.
                    holder = "yd" + time.ToDaldemexTime(Precision.p1_10000);
                    break;
            }

            return holder;
        }

        /// <summary>
        ///     returns the string that sends the time to timing for immediate sync
        /// </summary>
        public string GetSyncNowTimeString(Competition.Time time)
        {
            // Same device list and time format as GetWaitForSyncTimeString, but with the "yj"
            // prefix. Like that method it only returns the string and leaves sending to the
            // caller.
            var holder = "";

            switch (TimingSettings.Device)
            {
                case Devices.Daldemex_Tdc_8000:
                case Devices.Daldemex_Timy_Stopwatch:
                case Devices.Daldemex_Timy_Backup:
                case Devices.Daldemex_Timy_PCTimer:
                case Devices.Daldemex_Timy_Speed:
                case Devices.Daldemex_Opti:
                case Devices.Daldemex_Tdc_8000_Speed:
                case Devices.Daldemex_Tdc_8000_ShowJumping:
                case Devices.Daldemex_Tdc_8000_Parallel:
                case Devices.Daldemex_Timy_LapTimer:
                case Devices.Daldemex_Mt1:
                case Devices.Daldemex_Ted2:
                    holder = "yj" + time.ToDaldemexTime(Precision.p1_10000);
                    break;
            }

            return holder;
        }
    }
}
