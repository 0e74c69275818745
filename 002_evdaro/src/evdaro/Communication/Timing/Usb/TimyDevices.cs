/*
 * Lists USB device types whose numbers equal their ordinals in Devices, so a value casts between
 * the two unchanged.
 */
using evdaro.Shared.General;

namespace evdaro.Communication.Timing.Usb
{
    public enum TimyDevices
    {
        Daldemex_Timy_Stopwatch = 7,
        /// <summary>
        /// Unnumbered members continue from 7, so Backup is 8 through TrackTimer at 11.
        /// </summary>
        Daldemex_Timy_Backup,
        Daldemex_Timy_PCTimer,
        Daldemex_Timy_Speed,
        Daldemex_Timy_TrackTimer,
        Daldemex_Timy_ParallelDiff = 17,
        Daldemex_Timy_TrainingRef = 24,
        Daldemex_Timy_LapTimer = 26
    }
}
