/*
 * Names the colours and brightness levels for the LED display, with explicit numbers; colours run
 * from Black at 0 to LightBlue at 10.
 */
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;

namespace evdaro.Display.Mled
{
    public enum MledColor
    {
        Black = 0,
        Red = 1,
        Green = 2,
        Blue = 3,
        Yellow = 4,
        Magenta = 5,
        Cyan = 6,
        White = 7,
        Orange = 8,
        DeepPink = 9,
        LightBlue = 10
    }

    /// <summary>
    /// Brightness starts at 1, so this enum's default value 0 is not a named level.
    /// </summary>
    public enum MledBrightness
    {
        Dark = 1,
        Medium = 2,
        Bright = 3
    }
}
