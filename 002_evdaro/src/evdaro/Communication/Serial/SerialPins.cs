/*
 * Lists four RS-232 control lines; DataTerminalReady is an output and the other three are status
 * inputs.
 */
using System.IO.Ports;
using System.Runtime.CompilerServices;

namespace evdaro.Communication.Serial
{
    public enum SerialPins
    {
        DatasetReady,
        ClearToSend,
        CarrierDetected,
        DataTerminalReady
    }
}
