/*
 * Lists wind measurement windows, numbered 0 to 6; their numeric order does not follow the window
 * length.
 */
using evdaro.Shared.General;

namespace evdaro.Communication.Timing.Windspeed
{
    public enum MeasurementModes
    {
        Measuring13Seconds,
        Measuring10Seconds,
        Measuring5Seconds,
        EverySecond,
        Measuring10SecondsAfter10Seconds,
        Measuring8Seconds,
        Measuring12Seconds
    }
}
