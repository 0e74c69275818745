/*
 * Selects the camera output format, with Normal fixed at 0 and Highspeed at 1.
 */
using evdaro.Messages;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows;

namespace evdaro.CameraCapture
{
    public enum DaldemexOptiC3OutputFormats
    {
        Normal = 0,
        Highspeed = 1
    }
}
