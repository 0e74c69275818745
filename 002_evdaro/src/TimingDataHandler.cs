/*
 * Handles traffic from a serial transponder decoder. Raw reads are scanned for the bell byte 7,
 * and each one is answered with an escape sequence. Text lines are trimmed and routed by prefix.
 * Lines starting "N000" that are at least 37 characters long are parsed by Passing.FromLine,
 * raised as a passing on the Timing's events and then acknowledged. The last accepted line sits in
 * a static field shared by every Timing, so an identical repeat is acknowledged again but not
 * raised twice.
 */
using System;
using evdaro.Communication;
using evdaro.Communication.Timing;

internal class TimingDataHandler
{
    /// <summary>
    /// Characters trimmed from both ends of each line: bell, NUL, LF, CR, three high code points
    /// and the Unicode replacement character U+FFFD.
    /// </summary>
    private static readonly char[] chars = { (char)7, (char)0, (char)10, (char)13, Convert.ToChar(210), Convert.ToChar(240), Convert.ToChar(204), Convert.ToChar(65533) };
    /// <summary>
    /// Static, so it is shared across all Timing instances; it holds the last line that parsed, and
    /// it starts empty.
    /// </summary>
    private static string beforeID = "";

    /// <summary>
    /// Every byte 7 in the buffer gets its own reply, so two bells in one read send two responses;
    /// the result is always false.
    /// </summary>
    public static bool ProcessBytes(Timing timing, byte[] bytes)
    {
        for (int i = 0; i < bytes.Length; i++)
        {
            if (bytes[i] == 7)
            {
                SendBellResponse(timing);
            }
        }

        return false;
    }

    public static bool ProcessLine(Timing timing, string line)
    {
        // Only the ends are trimmed, so these characters stay inside the line.
        line = line.Trim(chars);

        if (line.StartsWith("*OK91"))
            return ProcessStatusLine(timing, line);

        if (line.StartsWith("N000") && ProcessPassingLine(timing, line))
            return true;

        return false;
    }

    private static bool ProcessPassingLine(Timing timing, string line)
    {
        // Shorter lines are dropped without an acknowledgement; FromLine reads up to Substring(33,
        // 4), which needs index 36.
        if (line.Length >= 37)
        {
            // A repeated line is acknowledged again but not raised twice.
            if (beforeID == line)
            {
                SendAcknowledge(timing);
                return false;
            }

            evdaro.Communication.Timing.TagHeuer.Passing passing = null;

            try
            {
                passing = evdaro.Communication.Timing.TagHeuer.Passing.FromLine(line);
                // Remembered only after FromLine succeeds, so a line that failed to parse is tried
                // again if the decoder repeats it.
                beforeID = line;

                PassingEventArgs e = new PassingEventArgs(passing.Code);

                e.Channel = passing.InputType.ToString();
                e.Time = passing.Time;

                timing.TimingEvents.OnPassing(e);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                SendAcknowledge(timing);
            }

            return true;
        }

        return false;
    }

    private static bool ProcessStatusLine(Timing timing, string line)
    {
        return false;
    }

    // Statische Eigenschaften

    #region DefaultTimingSettings

    public static TimingSettings DefaultTimingSettings
    {
        get
        {
            TimingSettings settings = new TimingSettings();

            settings.Device = Devices.TagHeuer_ChronelecDecoder;
            settings.Layer = CommunicationSettings.enumLayer.Serial;
            settings.SerialSettings.Baudrate = 19200;
            settings.UdpReceiveSettings.ListeningPort = 2008;

            return settings;
        }
    }

    #endregion

    /// <summary>
    /// Sends ESC 0x11; SendBellResponse sends ESC 0x12.
    /// </summary>
    public static void SendAcknowledge(Timing timing)
    {
        byte[] befehl = { 0x1B, 0x11 };

        timing.SendBytes(befehl, null);
    }

    public static void SendBellResponse(Timing timing)
    {
        byte[] befehl = { 0x1B, 0x12 };

        timing.SendBytes(befehl, null);
    }
}
