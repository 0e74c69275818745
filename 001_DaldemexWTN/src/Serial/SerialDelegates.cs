/*
 * Handler signatures for invalid-command, packet-received and pin-change events, each taking the
 * sender and its arguments.
 */
namespace Daldemex.WTN.Serial
{
    public delegate void InvalidCmdReceivedEventHandler(object sender, InvalidCmdArgs args);
    public delegate void PacketReceivedEventHandler(object sender, PacketReceivedEventArgs args);
    public delegate void PinChangedHandler(object sender, PinChangedArgs args);
}
