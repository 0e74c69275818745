/*
 * Parses a keep-alive payload made of consecutive tagged items into one object per item type. The
 * AliveMessage constructor reads a type byte and looks up that item's fixed size in
 * AliveMessageItemType. It copies that many bytes, type byte included, into a new array, hands the
 * array to the item's constructor, and then moves on to the next item. Every item class derives
 * from AliveMessageItemType, which keeps the array and reads the type from its first byte; each
 * subclass decodes its fields at fixed offsets from 1 upward. DeviceState's length depends on the
 * major version held in a DeviceInfo item, so DeviceInfo must come earlier in the buffer.
 */
using System;
using System.Linq;
using System.Text;

namespace Daldemex.WTN.Network
{
    /// <summary>
    /// Holds at most one decoded item per type. A later item of the same type in the buffer
    /// replaces the earlier one, and a type that never appears leaves its property null.
    /// </summary>
    [Serializable]
    public class AliveMessage
    {
        /// <summary>
        /// Type byte of the last item the constructor accepted, not a summary of the whole message;
        /// it stays at its default (DEVICEINFO, value 0) if no item was read.
        /// </summary>
        public AliveMessageItemType.AliveMessage_Itemtype AliveMessageType {
            get;
            set;
        }
        public DeviceInfo DeviceInfo {
            get;
            set;
        }
        public SocketModeData SocketModeData {
            get;
            set;
        }
        public DeviceState DeviceState {
            get;
            set;
        }
        public TimeState TimeState {
            get;
            set;
        }
        public AliveMsgState AliveMsgState {
            get;
            set;
        }
        public ChannelStatistics ChannelStatistics {
            get;
            set;
        }
        public SendDataState SendDataState {
            get;
            set;
        }
        public DataConfirmationState DataConfirmationState {
            get;
            set;
        }
        public USARTStatistics USARTStatistics {
            get;
            set;
        }
        public UartStatistics UartStatistics {
            get;
            set;
        }
        public MacRadioDefsStatistics MacRadioDefsStatistics {
            get;
            set;
        }
        public MacRxStatistics MacRxStatistics {
            get;
            set;
        }
        public MacTxStatistics MacTxStatistics {
            get;
            set;
        }
        public HalMacCfgStatistics HalMacCfgStatistics {
            get;
            set;
        }
        public ChannelDataStatistics ChannelDataStatistics {
            get;
            set;
        }
        public SyncStatistics SyncStatistics {
            get;
            set;
        }
        public OSALMemoryStatistics OSALMemoryStatistics {
            get;
            set;
        }
        public RFState RFState {
            get;
            set;
        }
        public ShowMaskData ShowMaskData {
            get;
            set;
        }

        /// <summary>
        /// Private, so code outside this class can only create instances through the parsing
        /// constructor.
        /// </summary>
        private AliveMessage()
        {
        }

        /// <summary>
        /// Walks the buffer from startIndex, and each pass consumes one item and moves startIndex
        /// past it by the item's fixed size. Parsing ends at the end of the buffer, at the first
        /// byte that is not a defined item type, or at a DeviceState item seen before any
        /// DeviceInfo item. Items parsed before the stop are kept.
        /// </summary>
        public AliveMessage(byte[] data, int startIndex)
        {
            // A null buffer, or a startIndex at or past the end, yields a message with every item
            // property null.
            while(data != null && data.Length > startIndex)
            {
                byte bItemType = data[startIndex];
                // Enum.IsDefined is given the raw byte, which matches the enum's byte underlying
                // type. Values 19 and above fail the check and end parsing, so any bytes after an
                // unknown tag are ignored.
                if (Enum.IsDefined(typeof(AliveMessageItemType.AliveMessage_Itemtype), bItemType) == false)
                {
                    break;
                }

                // Set before the switch, so it holds the tag of the item being parsed even when
                // the DeviceState case then stops parsing.
                AliveMessageType = (AliveMessageItemType.AliveMessage_Itemtype)bItemType;

                // Every defined tag has a case, and every case except the early return advances
                // startIndex by at least 3, so the loop always makes progress.
                switch (AliveMessageType)
                {
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DEVICEINFO:
                        // Example: bytes 00 0D 02 xx yy at startIndex 0 give a DeviceInfo with
                        // major 13, minor "02" and a device type from bytes 3–4; startIndex then
                        // moves to 5.
                        this.DeviceInfo = new DeviceInfo(this.copy(data, DeviceInfo.DeviceInfoSize, startIndex));
                        startIndex += DeviceInfo.DeviceInfoSize;
                        break;

                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DEVICESTATE:
                        // DeviceState has no size constant of its own here: its length is chosen
                        // from the DeviceInfo major version, so a DeviceInfo item has to precede
                        // it.
                        if (this.DeviceInfo != null)
                        {
                            // MajorVersion is the decimal text of the version byte, so a byte of
                            // 13 gives "13" and selects the 4-byte layout without
                            // TransmitPowerMode; any other version, e.g. 14, takes 5 bytes.
                            if (this.DeviceInfo.MajorVersion.CompareTo("13") == 0)
                            {
                                this.DeviceState = new DeviceState(this.copy(data, 4, startIndex));
                                startIndex += 4;
                            }
                            else
                            {
                                this.DeviceState = new DeviceState(this.copy(data, 5, startIndex));
                                startIndex += 5;
                            }
                        }
                        else
                        {
                            // Without a version the DeviceState length is unknown and the offsets
                            // of later items cannot be found, so parsing stops here and the rest
                            // of the buffer is dropped.
                            return;
                        }
                        break;

                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_TIMESTATE:
                        // TimeState takes 16 bytes; its constructor also decodes the 5-byte
                        // compressed address inside them.
                        this.TimeState = new TimeState(this.copy(data, TimeState.TimeStateSize, startIndex));
                        startIndex += TimeState.TimeStateSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_RFSTATE:
                        this.RFState = new RFState(this.copy(data, RFState.RFStateSize, startIndex));
                        startIndex += RFState.RFStateSize;
                        break;

                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_ALIVEMSGSTATE:
                        // 3 bytes: the type byte and a 16-bit sequence number.
                        this.AliveMsgState = new AliveMsgState(this.copy(data, AliveMsgState.AliveMsgStateSize, startIndex));
                        startIndex += AliveMsgState.AliveMsgStateSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_CHANNELSTATISTICS:
                        this.ChannelStatistics = new ChannelStatistics(this.copy(data, ChannelStatistics.ChannelStatisticsSize, startIndex));
                        startIndex += ChannelStatistics.ChannelStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SENDDATASTATE:
                        this.SendDataState = new SendDataState(this.copy(data, SendDataState.SendDataStateSize, startIndex));
                        startIndex += SendDataState.SendDataStateSize;
                        break;

                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_DATACONFIRMATIONSTATE:
                        this.DataConfirmationState = new DataConfirmationState(this.copy(data, DataConfirmationState.DataConfirmationStateSize, startIndex));
                        startIndex += DataConfirmationState.DataConfirmationStateSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_USARTSTATISTICS:
                        // USART items hold two 2-byte entries after the type byte; UART items hold
                        // a count byte and four nibble-packed bytes.
                        this.USARTStatistics = new USARTStatistics(this.copy(data, USARTStatistics.USARTStatisticsSize, startIndex));
                        startIndex += USARTStatistics.USARTStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_UARTSTATISTICS:
                        this.UartStatistics = new UartStatistics(this.copy(data, UartStatistics.UartStatisticsSize, startIndex));
                        startIndex += UartStatistics.UartStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_MACRADIODEFSSTATISTICS:
                        this.MacRadioDefsStatistics = new MacRadioDefsStatistics(this.copy(data, MacRadioDefsStatistics.MacRadioDefsStatisticsSize, startIndex));
                        startIndex += MacRadioDefsStatistics.MacRadioDefsStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_MACRXSTATISTICS:
                        this.MacRxStatistics = new MacRxStatistics(this.copy(data, MacRxStatistics.MacRxStatisticsSize, startIndex));
                        startIndex += MacRxStatistics.MacRxStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_MACTXSTATISTICS:
                        this.MacTxStatistics = new MacTxStatistics(this.copy(data, MacTxStatistics.MacTxStatisticsSize, startIndex));
                        startIndex += MacTxStatistics.MacTxStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_HALMACCFGSTATISTICS:
                        this.HalMacCfgStatistics = new HalMacCfgStatistics(this.copy(data, HalMacCfgStatistics.HalMacCfgStatisticsSize, startIndex));
                        startIndex += HalMacCfgStatistics.HalMacCfgStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_CHANNELDATASTATISTICS:
                        this.ChannelDataStatistics = new ChannelDataStatistics(this.copy(data, ChannelDataStatistics.ChannelDataStatisticsSize, startIndex));
                        startIndex += ChannelDataStatistics.ChannelDataStatisticsSize;
                        break;

                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SYNCSTATISTICS:
                        this.SyncStatistics = new SyncStatistics(this.copy(data, SyncStatistics.SyncStatisticsSize, startIndex));
                        startIndex += SyncStatistics.SyncStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_OSALMEMORYSTATISTICS:
                        // The largest item at 267 bytes; a buffer cut short inside it yields
                        // zero-filled fields and ends the loop, as for any truncated item.
                        this.OSALMemoryStatistics = new OSALMemoryStatistics(this.copy(data, OSALMemoryStatistics.OSALMemoryStatisticsSize, startIndex));
                        startIndex += OSALMemoryStatistics.OSALMemoryStatisticsSize;
                        break;
                    
                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SOCKETMODEDATA:
                        this.SocketModeData = new SocketModeData(this.copy(data, SocketModeData.SocketModeDataSize, startIndex));
                        startIndex += SocketModeData.SocketModeDataSize;
                        break;

                    case AliveMessageItemType.AliveMessage_Itemtype.ALIVEMSG_ITEMTYPE_SHOWMASKDATA:
                        this.ShowMaskData = new ShowMaskData(this.copy(data, ShowMaskData.ShowMaskDataSize, startIndex));
                        startIndex += ShowMaskData.ShowMaskDataSize;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a new array of exactly size bytes taken from data at startIndex, giving each
        /// item its own buffer apart from the caller's array. If fewer than size bytes remain,
        /// nothing is copied and the result is all zeros, so the item is still created with its
        /// type byte read as 0. The caller still adds size to startIndex, which moves it past the
        /// end and stops the loop. Example: 10-byte data, startIndex 8, size 5 gives five zero
        /// bytes and startIndex 13.
        /// </summary>
        private byte[] copy(byte[] data, int size, int startIndex)
        {
            byte[] dataPart = new byte[size];
            if (data.Length - startIndex >= dataPart.Length)
            {
                Array.Copy(data, startIndex, dataPart, 0, dataPart.Length);
            }

            return dataPart;
        }


        /// <summary>
        /// Builds a summary of the device info and socket-mode fields. Both DeviceInfo and
        /// SocketModeData must have been parsed, since a null item here throws
        /// NullReferenceException.
        /// </summary>
        public override String ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("WTNAliveMessage:");
            sb.Append(" DeviceType=").Append(DeviceInfo.DeviceType);
            sb.Append(" Major=").Append(DeviceInfo.MajorVersion);
            sb.Append(" Minor=").Append(DeviceInfo.MinorVersion);
            sb.Append(" SM.IsMaster=").Append(SocketModeData.IsMaster);
            sb.Append(" SM.Active=").Append(SocketModeData.SocketEnumerationActive);
            sb.Append(" SM.Requested=").Append(SocketModeData.SocketEnumerationRequested);
            sb.Append(" SM.AssignedNumber=").Append(SocketModeData.AssignedSocketNumber);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Base of all item classes: holds the item's bytes with the type tag at index 0 and the fields
    /// from index 1, and lists the tag values and the byte size of each item.
    /// </summary>
    [Serializable]
    public class AliveMessageItemType
    {
        /// <summary>
        /// Item bytes read by subclass getters and, for SocketModeData, written by setters. The
        /// array is held by reference, so for parsed items it is the array AliveMessage.copy
        /// created.
        /// </summary>
        protected byte[] _data;

        /// <summary>
        /// Tag values found at the start of each item; AliveMessage uses membership in this enum to
        /// decide whether to keep parsing.
        /// </summary>
        public enum AliveMessage_Itemtype : byte
        {
            ALIVEMSG_ITEMTYPE_DEVICEINFO = 0,
            ALIVEMSG_ITEMTYPE_DEVICESTATE = 1,
            ALIVEMSG_ITEMTYPE_TIMESTATE = 2,
            ALIVEMSG_ITEMTYPE_RFSTATE = 3,

            ALIVEMSG_ITEMTYPE_ALIVEMSGSTATE = 4,
            ALIVEMSG_ITEMTYPE_CHANNELSTATISTICS = 5,
            ALIVEMSG_ITEMTYPE_SENDDATASTATE = 6,
            ALIVEMSG_ITEMTYPE_DATACONFIRMATIONSTATE = 7,
            ALIVEMSG_ITEMTYPE_USARTSTATISTICS = 8,
            ALIVEMSG_ITEMTYPE_UARTSTATISTICS = 9,
            ALIVEMSG_ITEMTYPE_MACRADIODEFSSTATISTICS = 10,
            ALIVEMSG_ITEMTYPE_MACRXSTATISTICS = 11,
            ALIVEMSG_ITEMTYPE_MACTXSTATISTICS = 12,
            ALIVEMSG_ITEMTYPE_HALMACCFGSTATISTICS = 13,
            ALIVEMSG_ITEMTYPE_CHANNELDATASTATISTICS = 14,
            ALIVEMSG_ITEMTYPE_SYNCSTATISTICS = 15,
            ALIVEMSG_ITEMTYPE_OSALMEMORYSTATISTICS = 16,

            ALIVEMSG_ITEMTYPE_SOCKETMODEDATA = 17,
            ALIVEMSG_ITEMTYPE_SHOWMASKDATA = 18
        }

        /// <summary>
        /// Filled from data[0] at construction; it is settable, but changing it does not touch
        /// _data.
        /// </summary>
        public AliveMessage_Itemtype AliveMsgItemType {
            get;
            set;
        }

        public AliveMessageItemType(byte[] data)
        {
            _data = data;
            // An empty array throws IndexOutOfRangeException here, and a null array throws
            // NullReferenceException.
            AliveMsgItemType = (AliveMessage_Itemtype)data[0];
        }

        /// <summary>
        /// Reachable only from subclasses; leaves _data null and the type at its default.
        /// </summary>
        protected AliveMessageItemType()
        { 
        }

        /// <summary>
        /// Item sizes in bytes, each counting the leading type byte; DeviceInfo is the type byte,
        /// major, minor and a 2-byte device type.
        /// </summary>
        public const int DeviceInfoSize = 5;
        /// <summary>
        /// DeviceState is 4 bytes for major version 13, with no TransmitPowerMode byte, and 5 bytes
        /// otherwise.
        /// </summary>
        public const int DeviceStateSize14 = 5;
        public const int DeviceStateSize13 = 4;
        /// <summary>
        /// 1 type + 5 compressed address + 4 ms + 2 us + 1 starts + 1 stops + 2 sequence number =
        /// 16.
        /// </summary>
        public const int TimeStateSize = 16;

        public const int AliveMsgStateSize = 3;
        public const int SocketModeDataSize = 3;
        /// <summary>
        /// 1 type + 5 in-activation bytes + 5 out-activation bytes = 11.
        /// </summary>
        public const int ChannelStatisticsSize = 11;
        public const int SendDataStateSize = 3;
        public const int DataConfirmationStateSize = 9;
        public const int USARTStatisticsSize = 5;
        public const int UartStatisticsSize = 6;
        public const int MacRadioDefsStatisticsSize = 3;
        public const int MacRxStatisticsSize = 7;
        public const int MacTxStatisticsSize = 3;
        public const int HalMacCfgStatisticsSize = 7;
        public const int ChannelDataStatisticsSize = 3;
        public const int SyncStatisticsSize = 6;
        /// <summary>
        /// 1 type + 1 failure count + 256 object bytes + 1 reserved + two 4-byte GC counters = 267.
        /// </summary>
        public const int OSALMemoryStatisticsSize = 267;
        public const int RFStateSize = 4;
        public const int ShowMaskDataSize = 5;

    }
}
