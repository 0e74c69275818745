using System;

namespace Daldemex.WTN.Rs485
{
    /// <summary>
    /// RF-Channel
    /// </summary>
    public enum RadioChannel : byte
    {
        /// <summary>
        /// Values are ASCII letters, matching the character sent on the serial line.
        /// </summary>
        ChannelA = (byte)'A',
        ChannelB = (byte)'B',
        ChannelC = (byte)'C',
        ChannelD = (byte)'D',
        ChannelE = (byte)'E',
        ChannelF = (byte)'F',
        ChannelG = (byte)'G',
        ChannelH = (byte)'H',
        ChannelI = (byte)'I',
        ChannelJ = (byte)'J',
        ChannelK = (byte)'K',
        ChannelL = (byte)'L',
        ChannelM = (byte)'M',
        ChannelN = (byte)'N',
        ChannelO = (byte)'O',
        ChannelP = (byte)'P'
    };

    public enum OnOff : byte
    {
        On = (byte)'1',
        Off = (byte)'0'
    };

    [Flags]
    public enum EventMask1 : byte
    {
        NumberOfNeigborStateChanges = 0x01,
        GAZDataReceived = 0x02,
        SerialDataReceived = 0x04,
        ChannelDataReceived = 0x08,
        RfWriteMemoryReceived = 0x10,
        SyncChanged = 0x20,
        LQIRssiChanged = 0x40,
        TriggerOccurred = 0x80
    };

    [Flags]
    public enum EventMask2 : byte
    {
        SettingsChanged = 0x01,
        RemotingCommandReceived = 0x02,
		MaintenanceCommandReceived = 0x04,
		OldVersionDetected = 0x08
    };

    /// <summary>
    /// Team Number
    /// </summary>
    public enum Team : byte
    {
        Team1 = (byte)'1',
        Team2 = (byte)'2',
        Team3 = (byte)'3',
        Team4 = (byte)'4',
        Team5 = (byte)'5',
        Team6 = (byte)'6',
        Team7 = (byte)'7',
        Team8 = (byte)'8',
        Team9 = (byte)'9',
        TeamA = (byte)'A',
        TeamB = (byte)'B',
        TeamC = (byte)'C',
        TeamD = (byte)'D',
        TeamE = (byte)'E',
        TeamF = (byte)'F',
        /// <summary>
        /// No team: the fallback for a team byte that names none of the above.
        /// </summary>
        T_OFF = (byte)'0'
    };

    [Serializable()]
    public enum Baudrate : byte
    {
        /// <summary>
        /// Off is byte 0 while the rates use digit characters '1' to '7'.
        /// </summary>
        Off = 0,
        Baud2400 = (byte)'1',
        Baud4800 = (byte)'2',
        Baud9600 = (byte)'3',
        Baud19200 = (byte)'4',
        Baud38400 = (byte)'5',
        Baud57600 = (byte)'6',
        Baud115200 = (byte)'7',
        /// <summary>
        /// Bounds of the GAZ baud-rate series, which takes in the rates above.
        /// </summary>
        BR_1200 = (byte)'0',
        BR_1028571 = (byte)'8'
    };

    /// <summary>
    /// RF power level
    /// </summary>
    public enum RFPower : byte
    {
        PowerLow = (byte)'0',
        Power10mW = (byte)'1',
        Power25mW = (byte)'2',
        Power50mW = (byte)'3',
        Power100mW = (byte)'4',
        Power3dBm = (byte)'5',
        Full = (byte)'6',
        /// <summary>
        /// Fallback for a power byte that names none of the levels above.
        /// </summary>
        P_99_0mW = 99
    };

    public enum SynchronizationState : byte
    {
        locally = (byte)'0',
        remotely = (byte)'1'
    };

    /// <summary>
    /// Same digits as Baudrate but mapping to different rates, so the two enums are not
    /// interchangeable.
    /// </summary>
    public enum SerialBaudrate : byte
    {
        Off = (byte)'0',
        B9600 = (byte)'1',
        B19200 = (byte)'2',
        B38400 = (byte)'3',
        B57600 = (byte)'4',
        B115200 = (byte)'5',
        B230400 = (byte)'6'
    };

    /// <summary>
    /// Edge mode of Opto-module.
    /// </summary>
    [Serializable()]
    public enum EdgeMode : byte
    {
        OneEdgeMode = (byte)'1',
        TwoEdgesMode = (byte)'2',
        /// <summary>
        /// The default edge mode of the OptiC3 settings; its byte continues the digit series above.
        /// </summary>
        Global = (byte)'0',
        /// <summary>
        /// Falling edges only: the fallback for an edge-mode byte that names none of the above.
        /// </summary>
        FALLING = (byte)'F'
    };

    /// <summary>
    /// Edge type of Opto-module
    /// </summary>
    [Serializable()]
    public enum EdgeType : byte
    {
        /// <summary>
        /// Unlike EdgeMode, these are raw 0 and 1, not ASCII digits.
        /// </summary>
        FallingEdge = 0,
        RisingEdge = 1
    };
}
