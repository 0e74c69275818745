/*
 * Maps the fixed byte layouts of RS-485 command frames onto typed properties, plus a helper that
 * turns a list of device categories into a 32-bit mask and back. Every command class derives from
 * Rs485Command and reads or writes its fields in the shared buffer _data, at DataIndex plus a
 * fixed offset taken from a private Index enum, while PayloadSize reports the fixed payload length
 * to the base class. Each class has two ways in: a constructor taking raw frame bytes for
 * decoding, and a constructor taking an address and field values, which lets the base build the
 * frame and then fills it through the property setters. Both paths finish by setting Cmd to the
 * class's command identifier. Multi-byte fields go through BitConverter, so they use the host's
 * byte order.
 */
using System;
using System.Collections.Generic;
using Daldemex.WTN.Network;


namespace Daldemex.WTN.Rs485
{

    /// <summary>
    /// Device categories for devices selectively to be included in or excluded from a match,
    /// encoded as a bit mask.
    /// </summary>
    [Serializable]
    public class DeviceCategory
    {
        /// <summary>
        /// For Serialization.
        /// </summary>
        public DeviceCategory() { }


        /// <summary>
        /// Device category defining the devices.
        /// </summary>
        public enum DeviceCategories : int
        {
            /// <summary>
            /// Each member occupies exactly one bit, so categories combine with OR into a mask and
            /// can be tested one at a time. A new member needs an unused bit; a value that shared
            /// bits with an existing member would be reported together with it by GetList. For
            /// example, the mask 0x00000003 decodes to WTN and PR1AW.
            /// </summary>
            DEVICETYPE_WTN = 0x00000001,
            DEVICETYPE_PR1AW = 0x00000002,
            DEVICETYPE_CKN = 0x00000004,
            DEVICETYPE_GAZ = 0x00000008,
            DEVICETYPE_TIMY3 = 0x00000010,
            DEVICETYPE_PB = 0x00000020,
            DEVICETYPE_SJS2 = 0x00000040,
            DEVICETYPE_SJC2 = 0x00000080,
            DEVICETYPE_BANG2 = 0x00000100,
        }

        /// <summary>
        /// ORs every listed category into one mask, so an empty list gives 0 and duplicates change
        /// nothing because OR is idempotent. A null list throws from the foreach. Worked example:
        /// [WTN, CKN, BANG2] gives 0x1 | 0x4 | 0x100 = 0x105.
        /// </summary>
        public static UInt32 GetBitMask(List<DeviceCategories> deviceCategories)
        {
            UInt32 bitMask = 0;
            foreach (var deviceCategory in deviceCategories)
            {
                // The enum's underlying type is int, so each value is cast to UInt32 before it is
                // ORed in; all defined values are positive single bits.
                bitMask |= (UInt32)deviceCategory;
            }
            return bitMask;
        }

        /// <summary>
        /// Inverse of GetBitMask: it walks every defined category and keeps those whose bit is set.
        /// Bits with no defined member are dropped, and the output follows the ascending value
        /// order of Enum.GetValues rather than any original list order. For example, 0x105 gives
        /// WTN, CKN, BANG2; 0x200 and 0 both give an empty list.
        /// </summary>
        public static List<DeviceCategories> GetList(UInt32 bitMask)
        {
            var deviceCategories = new List<DeviceCategories>();
            foreach (DeviceCategories deviceCategory in Enum.GetValues(typeof(DeviceCategories)))
            {
                // On an unsigned mask, "greater than zero" here means the category's bit is set,
                // which holds for every single-bit member including the highest ones.
                if ((bitMask & (UInt32)deviceCategory) > 0)
                    deviceCategories.Add(deviceCategory);
            }
            return deviceCategories;
        }
    }


    #region commands with request- and response structure

    #region commands_with_request_and_response_structure
    /*********************************************/
    /** commands with request- and response ***/
    /********************************************/

    /// <summary>
    /// Command class for basic state command request and response.
    /// </summary>
    [Serializable]
    public class BasicStateCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a BASIC_STATE_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Offsets are relative to DataIndex. Offsets 0 to 21 are one-byte version numbers and
            /// counters, 22 is the flag byte, 23 to 29 are single-byte settings, 30 to 31 hold the
            /// device type and 32 to 33 the RFU word, 34 bytes in all.
            /// </summary>
            MajorVersion = 0,
            MinorVersion = 1,
            NumberOfConnectedWTNs = 2,
            NumberOfWTNsInTeam = 3,
            NumberOfWTNsInOtherTeams = 4,
            NumberOfSerialDataPkgs = 5,
            NumberOfGazPkgs = 6,
            NumberOfSocketEnumerations = 7,
            NumberOfRemotingCmds = 8,
            NumberOfMaintenanceCmds = 9,
            NumberOfChannelDataPkgs = 10,
            NumberOfOldVersionDetectedPkgs = 11,
            NumberOfC4 = 12,
            NumberOfC3 = 13,
            NumberOfC2 = 14,
            NumberOfC1 = 15,
            NumberOfC0 = 16,
            NumberOfSyncStateChanges = 17,
            NumberOfWriteMemoryCmds = 18,
            NumberOfLQIRssiChanges = 19,
            NumberOfMemberCountChanges = 20,
            NumberOfSettingsChanged = 21,
            Flags = 22,
            Lqi = 23,
            Rssi = 24,
            Team = 25,
            RadioChannel = 26,
            RFPower = 27,
            GazBaudrate = 28,
            Rs232Baudrate = 29,
            /// <summary>
            /// DeviceType and RFU are two bytes wide each, which is why RFU starts at 32 and the
            /// payload ends at 34. The short form of the frame stops before offset 30 and carries
            /// neither.
            /// </summary>
            DeviceType = 30,
            RFU = 32,
            // 34
        };

        /// <summary>
        /// Drives the length check in the raw-data constructors: a full frame is 34 + 4 = 38 bytes,
        /// and the accepted short frame is 34 - 4 + 4 = 34 bytes.
        /// </summary>
        protected override int PayloadSize { get { return 34; } }

        /// <summary>
        /// Version bytes sit at offsets 0 and 1; neither value-based constructor writes them.
        /// </summary>
        public byte MajorVersion
        {
            get { return _data[(int)(DataIndex + Index.MajorVersion)]; }
            set { _data[(int)(DataIndex + Index.MajorVersion)] = value; }
        }
        public byte MinorVersion
        {
            get { return _data[(int)(DataIndex + Index.MinorVersion)]; }
            set { _data[(int)(DataIndex + Index.MinorVersion)] = value; }
        }

        /// <summary>
        /// The major version is formatted in decimal and the minor version as two lowercase hex
        /// digits, so major 2 and minor 0x0A give "2" and "0a". ToString uses the same formats,
        /// with a "0x" prefix on the minor version.
        /// </summary>
        public string GetMajorVersion()
        {
             return string.Format("{0}", MajorVersion);
           
        }
        public string GetMinorVersion()
        {
            return string.Format("{0:x2}", MinorVersion);
        }

        /// <summary>
        /// The three team counters are public and read or write a single byte each, so their range
        /// is 0 to 255.
        /// </summary>
        public byte NumberOfConnectedWTNs
        {
            get { return _data[DataIndex + (int)Index.NumberOfConnectedWTNs]; }
            set { _data[DataIndex + (int)Index.NumberOfConnectedWTNs] = value; }
        }

        public byte NumberOfWTNsInTeam
        {
            get { return _data[DataIndex + (int)Index.NumberOfWTNsInTeam]; }
            set { _data[DataIndex + (int)Index.NumberOfWTNsInTeam] = value; }
        }

        public byte NumberOfWTNsInOtherTeams
        {
            get { return _data[DataIndex + (int)Index.NumberOfWTNsInOtherTeams]; }
            set { _data[DataIndex + (int)Index.NumberOfWTNsInOtherTeams] = value; }
        }

        /// <summary>
        /// This counter and the other private ones through NumberOfSettingsChanged can be read only
        /// inside the class, where ToString uses them. From outside, their bytes can only arrive in
        /// the raw frame.
        /// </summary>
        private byte NumberOfSerialDataPkgs
        {
            get { return _data[DataIndex + (int)Index.NumberOfSerialDataPkgs];  }
            set { _data[DataIndex + (int)Index.NumberOfSerialDataPkgs] = value; }
        }

        private byte NumberOfGazPkgs
        {
            get { return _data[DataIndex + (int)Index.NumberOfGazPkgs]; }
            set { _data[DataIndex + (int)Index.NumberOfGazPkgs] = value; }
        }

        private byte NumberOfSocketEnumerations
        {
            get { return _data[DataIndex + (int)Index.NumberOfSocketEnumerations]; }
            set { _data[DataIndex + (int)Index.NumberOfSocketEnumerations] = value; }
        }

        private byte NumberOfRemotingCmds
        {
            get { return _data[DataIndex + (int)Index.NumberOfRemotingCmds]; }
            set { _data[DataIndex + (int)Index.NumberOfRemotingCmds] = value; }
        }

        private byte NumberOfMainteanceCmds
        {
            get { return _data[DataIndex + (int)Index.NumberOfMaintenanceCmds]; }
            set { _data[DataIndex + (int)Index.NumberOfMaintenanceCmds] = value; }
        }

        private byte NumberOfChannelDataPkgs
        {
            get { return _data[DataIndex + (int)Index.NumberOfChannelDataPkgs]; }
            set { _data[DataIndex + (int)Index.NumberOfChannelDataPkgs] = value; }
        }

        public byte NumberOfOldVersionDetectedPkgs
        {
            get { return _data[DataIndex + (int)Index.NumberOfOldVersionDetectedPkgs]; }
            set { _data[DataIndex + (int)Index.NumberOfOldVersionDetectedPkgs] = value; }
        }

        private byte NumberOfC4
        {
            get { return _data[DataIndex + (int)Index.NumberOfC4]; }
            set { _data[DataIndex + (int)Index.NumberOfC4] = value; }
        }

        private byte NumberOfC3
        {
            get { return _data[DataIndex + (int)Index.NumberOfC3]; }
            set { _data[DataIndex + (int)Index.NumberOfC3] = value; }
        }

        private byte NumberOfC2
        {
            get { return _data[DataIndex + (int)Index.NumberOfC2]; }
            set { _data[DataIndex + (int)Index.NumberOfC2] = value; }
        }

        private byte NumberOfC1
        {
            get { return _data[DataIndex + (int)Index.NumberOfC1]; }
            set { _data[DataIndex + (int)Index.NumberOfC1] = value; }
        }

        private byte NumberOfC0
        {
            get { return _data[DataIndex + (int)Index.NumberOfC0]; }
            set { _data[DataIndex + (int)Index.NumberOfC0] = value; }
        }

        private byte NumberOfSyncStateChanges
        {
            get { return _data[DataIndex + (int)Index.NumberOfSyncStateChanges]; }
            set { _data[DataIndex + (int)Index.NumberOfSyncStateChanges] = value; }
        }

        private byte NumberOfWriteMemoryCmds
        {
            get { return _data[DataIndex + (int)Index.NumberOfWriteMemoryCmds]; }
            set { _data[DataIndex + (int)Index.NumberOfWriteMemoryCmds] = value; }
        }

        private byte NumberOfLQIRssiChanges
        {
            get { return _data[DataIndex + (int)Index.NumberOfLQIRssiChanges]; }
            set { _data[DataIndex + (int)Index.NumberOfLQIRssiChanges] = value; }
        }

        private byte NumberOfMemberCountChanges
        {
            get { return _data[DataIndex + (int)Index.NumberOfMemberCountChanges]; }
            set { _data[DataIndex + (int)Index.NumberOfMemberCountChanges] = value; }
        }

        private byte NumberOfSettingsChanged
        {
            get { return _data[DataIndex + (int)Index.NumberOfSettingsChanged]; }
            set { _data[DataIndex + (int)Index.NumberOfSettingsChanged] = value; }
        }

        /// <summary>
        /// Bit assignments inside the flag byte at offset 22. Each of the five flag properties
        /// below owns one bit and leaves the others untouched, so they can be set in any order.
        /// </summary>
        [Flags]
        enum Flags : byte
        {
            Synchronized = 0x01,
            TwoEdgeMode = 0x02,
            PcUpdade = 0x04,
            RfUpdateOngoing = 0x08,
            CompatilityMode = 0x10,
        }

        private Flags FlagsValue
        {
            get { return (Flags)_data[DataIndex + (int)Index.Flags]; }
        }

        /// <summary>
        /// Bit 0x01 set reads as remotely and clear reads as locally. For example, a flag byte of
        /// 0x03 reads as remotely synchronized in TwoEdgesMode.
        /// </summary>
        public SynchronizationState Synchronized
        {
            get { return (_data[DataIndex + (int)Index.Flags] & (byte)Flags.Synchronized) == (byte)Flags.Synchronized ? SynchronizationState.remotely : SynchronizationState.locally; }
            // The setter is a read-modify-write of the shared flag byte. The unchecked cast is
            // needed because ~ promotes the byte to int, giving the negative constant -2, which a
            // checked constant conversion to byte rejects at compile time; unchecked yields 0xFE.
            set
            {
                if (value == SynchronizationState.remotely)
                    _data[DataIndex + (int)Index.Flags] |= (byte)Flags.Synchronized;
                else
                    _data[DataIndex + (int)Index.Flags] &= unchecked((byte)~(byte)Flags.Synchronized); // lint !e502
            }
        }
        /// <summary>
        /// Bit 0x02 set reads as TwoEdgesMode and clear reads as OneEdgeMode. EdgeModeCommand, by
        /// contrast, stores the enum value as a whole byte.
        /// </summary>
        public EdgeMode EdgeMode
        {
            get { return (_data[DataIndex + (int)Index.Flags] & (byte)Flags.TwoEdgeMode) == (byte)Flags.TwoEdgeMode ? Rs485.EdgeMode.TwoEdgesMode : Rs485.EdgeMode.OneEdgeMode; }
            set
            {
                if (value == Rs485.EdgeMode.TwoEdgesMode)
                    _data[DataIndex + (int)Index.Flags] |= (byte)Flags.TwoEdgeMode;
                else
                    _data[DataIndex + (int)Index.Flags] &= unchecked((byte)~(byte)Flags.TwoEdgeMode);  // lint !e502
            }
        }
        /// <summary>
        /// Bit 0x04 maps to On when set and Off when clear.
        /// </summary>
        public OnOff PcUpdate
        {
            get { return (_data[DataIndex + (int)Index.Flags] & (byte)Flags.PcUpdade) == (byte)Flags.PcUpdade ? OnOff.On : OnOff.Off; }
            set
            {
                if (value == OnOff.On)
                    _data[DataIndex + (int)Index.Flags] |= (byte)Flags.PcUpdade;
                else
                    _data[DataIndex + (int)Index.Flags] &= unchecked((byte)~(byte)Flags.PcUpdade);  // lint !e502
            }
        }
        /// <summary>
        /// Bit 0x08 maps to On when set and Off when clear.
        /// </summary>
        public OnOff RfUpdateOngoing
        {
            get { return (_data[DataIndex + (int)Index.Flags] & (byte)Flags.RfUpdateOngoing) == (byte)Flags.RfUpdateOngoing ? OnOff.On : OnOff.Off; }
            set
            {
                if (value == OnOff.On)
                    _data[DataIndex + (int)Index.Flags] |= (byte)Flags.RfUpdateOngoing;
                else
                    _data[DataIndex + (int)Index.Flags] &= unchecked((byte)~(byte)Flags.RfUpdateOngoing);  // lint !e502
            }
        }
        /// <summary>
        /// Bit 0x10 is exposed as a plain bool. Bits 0x20 to 0x80 have no property and keep
        /// whatever value the frame carried.
        /// </summary>
        public bool CompatibilityMode
        {
            get { return (_data[DataIndex + (int)Index.Flags] & (byte)Flags.CompatilityMode) == (byte)Flags.CompatilityMode; }
            set
            {
                if (value)
                    _data[DataIndex + (int)Index.Flags] |= (byte)(byte)Flags.CompatilityMode;
                else
                    _data[DataIndex + (int)Index.Flags] &= unchecked((byte)~(byte)Flags.CompatilityMode);  // lint !e502
            }
        }

        public byte Lqi
        {
            get { return _data[DataIndex + (int)Index.Lqi]; }
            set { _data[DataIndex + (int)Index.Lqi] = value; }
        }

        public byte Rssi
        {
            get { return _data[DataIndex + (int)Index.Rssi]; }
            set { _data[DataIndex + (int)Index.Rssi] = value; }
        }

        /// <summary>
        /// These enum casts do no range check, so any byte value is accepted in both directions. An
        /// undefined value shows up as its number in ToString.
        /// </summary>
        public Team Team
        {
            get { return (Team)_data[DataIndex + (int)Index.Team]; }
            set { _data[DataIndex + (int)Index.Team] = (byte)value; }
        }

        public RadioChannel RadioChannel
        {
            get { return (RadioChannel)_data[DataIndex + (int)Index.RadioChannel]; }
            set { _data[DataIndex + (int)Index.RadioChannel] = (byte)value; }
        }

        public RFPower RFPower
        {
            get { return (RFPower)_data[DataIndex + (int)Index.RFPower]; }
            set { _data[DataIndex + (int)Index.RFPower] = (byte)value; }
        }

        public Baudrate GazBaudrate
        {
            get { return (Baudrate)_data[DataIndex + (int)Index.GazBaudrate]; }
            set { _data[DataIndex + (int)Index.GazBaudrate] = (byte)value; }
        }

        public Baudrate Rs232Baudrate
        {
            get { return (Baudrate)_data[DataIndex + (int)Index.Rs232Baudrate];}
            set { _data[DataIndex + (int)Index.Rs232Baudrate] = (byte)value; }
        }

        /// <summary>
        /// DeviceType and RFU are auto-properties held apart from the buffer. Setting them does not
        /// change bytes 30 to 33, and ToString prints these properties rather than the buffer. The
        /// response class copies the buffer values into them.
        /// </summary>
        public DeviceType.DeviceTypeId DeviceType { get; set; }
        /// <summary>
        /// Reads or writes two bytes at offset 30 in host byte order through BitConverter. On a
        /// little-endian host, 0x0102 is stored as 0x02 followed by 0x01.
        /// </summary>
        protected UInt16 DeviceTypeValue
        {
            get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.DeviceType); }
            set {Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.DeviceType, sizeof(UInt16));}
        }
        public UInt16 RFU { get; set; }
        /// <summary>
        /// Same two-byte host-order access as DeviceTypeValue, at offset 32.
        /// </summary>
        protected UInt16 RFUValue
        {
            get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.RFU); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.RFU, sizeof(UInt16)); }
        }


        /// <summary>
        /// Initializes a BasicState class from raw data
        /// </summary>
        /// <param name="cmdData"></param>
        public BasicStateCommand(byte[] cmdData = null) : base(cmdData)
        {
            // Accepts only the full 38-byte frame or the 34-byte frame without device type and
            // RFU, and throws ArgumentException for any other length. Only the short case assigns
            // DeviceType and RFU here, setting them to UNKOWN and 0.
            if (cmdData.Length != PayloadSize + 4) // payload size + 4 (len, id and addr)
            {
                if (cmdData.Length == PayloadSize - 4 + 4) // payload size - 4 + 4 (len, id and addr)
                {
                    DeviceType = Network.DeviceType.DeviceTypeId.UNKOWN;
                    RFU = 0;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            // Runs after the base constructor, so this identifier replaces whatever the base took
            // from the frame. BasicStateCommandResponse overwrites it again afterwards.
            Cmd = (byte)CommandId.BASIC_STATE;
        }

        /// <summary>
        /// Shared by the request and response constructors, which differ only in the CommandId they
        /// pass. base(addr, commandId) runs first and supplies the buffer that every setter below
        /// writes into. Version bytes, counters, CompatibilityMode and device type are not
        /// parameters and are left as the base produced them.
        /// </summary>
        protected BasicStateCommand(CommandId commandId, byte addr, byte nrOfConnectedWtns, byte nrOfWtnsInTeam, byte nrOfWtnsInOtherTeams, byte[] eventsOccurred, SynchronizationState synchronized, EdgeMode edgeMode, OnOff pcUpdate, OnOff rfUpdateOngoing, byte lqi, byte rssi, Team team, RadioChannel radioChannel, RFPower rfPower, Baudrate gazBaudrate, Baudrate rs232Baudrate)
            : base(addr, commandId)
        {
            NumberOfConnectedWTNs = nrOfConnectedWtns;
            NumberOfWTNsInTeam = nrOfWtnsInTeam;
            NumberOfWTNsInOtherTeams = nrOfWtnsInOtherTeams;
            // The four flag setters each touch a different bit of offset 22, so their order here
            // does not matter.
            this.Synchronized = synchronized;
            this.EdgeMode = edgeMode;
            PcUpdate = pcUpdate;
            RfUpdateOngoing = rfUpdateOngoing;
            Lqi = lqi;
            Rssi = rssi;
            this.Team = team;
            this.RadioChannel = radioChannel;
            this.RFPower = rfPower;
            GazBaudrate = gazBaudrate;
            Rs232Baudrate = rs232Baudrate;
        }
        /// <summary>
        /// Builds a request frame by passing BASIC_STATE to the shared protected constructor.
        /// </summary>
        public BasicStateCommand(byte addr, byte nrOfConnectedWtns, byte nrOfWtnsInTeam, byte nrOfWtnsInOtherTeams, byte[] eventsOccurred, SynchronizationState synchronized, EdgeMode edgeMode, OnOff pcUpdate, OnOff rfUpdateOngoing, byte lqi, byte rssi, Team team, RadioChannel radioChannel, RFPower rfPower, Baudrate gazBaudrate, Baudrate rs232Baudrate)
            : this(CommandId.BASIC_STATE, addr, nrOfConnectedWtns, nrOfWtnsInTeam, nrOfWtnsInOtherTeams, eventsOccurred, synchronized, edgeMode, pcUpdate, rfUpdateOngoing, lqi, rssi, team, radioChannel, rfPower, gazBaudrate, rs232Baudrate)
        {
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation.</returns>
        public override string ToString()
        {
            // Appends all 36 fields in Index order, including the private counters. Flags are
            // shown as their enum or bool values, and DeviceType is formatted by
            // Network.DeviceType.ToString from the auto-property.
            return base.ToString() + String.Format(
                ", MajorVersion: {0}, MinorVersion: 0x{1:x2}, "
                + "NumberOfConnectedWtns: {2}, NumberOfWtnsInTeam: {3}, NumberOfWtnsInOtherTeams: {4}, "
                + "NumberOfSerialDataPkg: {5}, NumberOfGazPkgs: {6}, NumberOfSocketEnumerations: {7}, "
                + "NumberOfRemotingCmds: {8}, NumberOfMainteanceCmds: {9}, NumberOfChannelDataPkgs: {10}, "
                + "NumberOfOldVersionDetectedPkgs: {11}, NumberOfC4: {12}, NumberOfC3: {13}, "
                + "NumberOfC2: {14}, NumberOfC1: {15}, NumberOfC0: {16}, NumberOfSyncStateChanges: {17}, "
                + "NumberOfWriteMemoryCmds: {18}, NumberOfLQIRssiChanges: {19}, NumberOfMemberCountChanges: {20}, "
                + "NumberOfSettingsChanged: {21}, Synchronized: {22}, EdgeMode: {23}, PcUpdate: {24}, RfUpdateOngoing: {25}, "
                + "CompatibilityMode: {26}, Lqi: {27}, Rssi: {28}, "
                + "Team: {29}, RadioChannel: {30}, RFPower: {31}, GazBaudrate: {32}, Rs232Baudrate: {33}, "
                + "DeviceType: {34}, RFU: {35}",
                MajorVersion, MinorVersion,
                NumberOfConnectedWTNs, NumberOfWTNsInTeam, NumberOfWTNsInOtherTeams,
                NumberOfSerialDataPkgs, NumberOfGazPkgs, NumberOfSocketEnumerations,
                NumberOfRemotingCmds, NumberOfMainteanceCmds, NumberOfChannelDataPkgs,
                NumberOfOldVersionDetectedPkgs, NumberOfC4, NumberOfC3,
                NumberOfC2, NumberOfC1, NumberOfC0, NumberOfSyncStateChanges,
                NumberOfWriteMemoryCmds, NumberOfLQIRssiChanges, NumberOfMemberCountChanges,
                NumberOfSettingsChanged, Synchronized, EdgeMode, PcUpdate, RfUpdateOngoing,
                CompatibilityMode, Lqi, Rssi,
                Team, RadioChannel, RFPower, GazBaudrate, Rs232Baudrate, Network.DeviceType.ToString(DeviceType), RFU
            );
        }
    }


    /// <summary>
    /// Command class for the Gaz baudrate command
    /// </summary>
    [Serializable]
    public class GazBaudrateCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a GAZ_BAUDRATE_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// The payload is a single byte holding the Baudrate enum value.
            /// </summary>
            Baudrate = 0,
            // 1
        };

        protected override int PayloadSize { get { return 1; } }

        /// <summary>
        /// The setter accepts only byte values from BR_1200 to BR_1028571 inclusive, which relies
        /// on the enum's numeric order, and throws ArgumentException otherwise unless
        /// AllowInvalidValues is true. The getter performs no check.
        /// </summary>
        public Baudrate Baudrate
        {
            get { return (Baudrate)_data[DataIndex + (int)Index.Baudrate]; }
            set
            {
                if (AllowInvalidValues || ((byte)value >= (byte)Baudrate.BR_1200 && (byte)value <= (byte)Baudrate.BR_1028571))
                    _data[DataIndex + (int)Index.Baudrate] = (byte)value;
                else
                    throw new ArgumentException();
            }
        }
        /// <summary>
        /// Not part of the payload. It defaults to false, and the raw-data constructor never
        /// changes it, so it only affects setter calls after the value-based constructor.
        /// </summary>
        private bool AllowInvalidValues { get; set; }

        /// <summary>
        /// Initializes a GazBaudrate class from raw data.
        /// </summary>
        /// <param name="cmdData"></param>
        public GazBaudrateCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            // No range check happens on this path, so an out-of-range byte in received data is
            // still readable through Baudrate.
            Cmd = (byte)CommandId.GAZ_BAUD_RATE;
        }

        /// <summary>
        /// Initializes a GazBaudrate class.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="baudrate"></param>
        /// <param name="allowInvalidValues"></param>
        public GazBaudrateCommand(byte addr, Baudrate baudrate, bool allowInvalidValues = false)
            : base(addr, CommandId.GAZ_BAUD_RATE)
        {
            // AllowInvalidValues must be assigned before Baudrate. In the other order the setter
            // would still see false and reject an out-of-range value even when the caller asked to
            // allow it.
            AllowInvalidValues = allowInvalidValues;
            Baudrate = baudrate;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {
            return base.ToString() + String.Format(", Baudrate: {0}", Baudrate);
        }
    }

    /// <summary>
    /// Command class for edge mode command
    /// </summary>
    [Serializable]
    public class EdgeModeCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a EDGE_MODE_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// A single byte holding the EdgeMode enum value directly, not a flag bit.
            /// </summary>
            EdgeMode = 0,
            // 1
        };

        protected override int PayloadSize { get { return 1; } }

        /// <summary>
        /// Cast without validation, so any byte value round-trips.
        /// </summary>
        public EdgeMode EdgeMode
        {
            get { return (EdgeMode)_data[DataIndex + (int)Index.EdgeMode]; }
            set { _data[DataIndex + (int)Index.EdgeMode] = (byte)value; }
        }

        /// <summary>
        /// Initializes a Edge mode class from raw data.
        /// </summary>
        /// <param name="cmdData"></param>
        public EdgeModeCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.EDGE_MODE;
        }

        /// <summary>
        /// Initializes a Edge mode class.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="mode"></param>
        public EdgeModeCommand(byte addr, EdgeMode mode)
            : base(addr, CommandId.EDGE_MODE)
        {
            // base(addr, EDGE_MODE) has already prepared the buffer when this setter writes offset
            // 0.
            EdgeMode = mode;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {
            return base.ToString() + String.Format(", EdgeMode: {0}", EdgeMode);
        }
    }

    /// <summary>
    /// Command class for Event flag configuration
    /// </summary>
    [Serializable]
    public class EventMaskCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a EVENT_MASK_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Interval occupies offsets 0 and 1, followed by one byte for each event mask, four
            /// bytes in all.
            /// </summary>
            Interval = 0,
            // 2
            Events1 = 2,
            Events2 = 3,
            // 4
        };

        protected override int PayloadSize { get { return 4; } }

        /// <summary>
        /// Two bytes in host byte order through BitConverter; on a little-endian host, 500 is
        /// stored as 0xF4 followed by 0x01.
        /// </summary>
        public UInt16 Interval
        {
            get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.Interval); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Interval, sizeof(UInt16)); }
        }
        /// <summary>
        /// Each mask is the whole byte cast to its enum type with no validation.
        /// </summary>
        public EventMask1 Events1
        {
            get { return (EventMask1)_data[DataIndex + (int)Index.Events1]; }
            set { _data[DataIndex + (int)Index.Events1] = (byte)value; }
        }
        public EventMask2 Events2
        {
            get { return (EventMask2)_data[DataIndex + (int)Index.Events2]; }
            set { _data[DataIndex + (int)Index.Events2] = (byte)value; }
        }

        /// <summary>
        /// Initializes a Event flag configuration command class from raw data.
        /// </summary>
        /// <param name="cmdData"></param>
        public EventMaskCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            // The class is named EventMask; its identifier is EVENT_MASK, which the receiving
            // side matches on.
            Cmd = (byte)CommandId.EVENT_MASK;
        }

        /// <summary>
        /// Initializes a Event flag configuration command class.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="interval"></param>
        /// <param name="events1"></param>
        /// <param name="events2"></param>
        public EventMaskCommand(byte addr, UInt16 interval, EventMask1 events1, EventMask2 events2)
            : base(addr, CommandId.EVENT_MASK)
        {
            // The three fields occupy disjoint bytes, so their assignment order is free.
            Interval = interval;
            Events1 = events1;
            Events2 = events2;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {
            // The string lists only the two event masks; Interval is not included.
            return base.ToString() + String.Format(", Events1: {0}, Events2: {1}", Events1, Events2);
        }
    }
    
    /// <summary>
    /// Command class for basic state command response.
    /// </summary>
    [Serializable]
    public class BasicStateCommandResponse : BasicStateCommand
    {
        /// <summary>
        /// Initializes a BasicState class from raw data
        /// </summary>
        /// <param name="cmdData"></param>
        public BasicStateCommandResponse(byte[] cmdData = null)
            : base(cmdData)
        {
            // The base constructor has already applied the same length rule. This block then fills
            // DeviceType and RFU for either accepted length: defaults for the short frame, buffer
            // values for the full one.
            if (cmdData.Length != PayloadSize + 4) // payload size + 4 (len, id and addr)
            {
                if (cmdData.Length == PayloadSize - 4 + 4) // payload size - 4 + 4 (len, id and addr)
                {
                    DeviceType = Network.DeviceType.DeviceTypeId.UNKOWN;
                    RFU = 0;
                }
                else
                {
                    throw new ArgumentException();
                }
            }
            else
            {
                // The full frame copies bytes 30 to 33 into the auto-properties so that ToString
                // and callers see the received device type and RFU. The ushort is cast to
                // DeviceTypeId without validation.
                DeviceType = (DeviceType.DeviceTypeId)DeviceTypeValue;
                RFU = RFUValue;
            }
            // The last assignment wins, replacing the BASIC_STATE identifier set by the base
            // constructor.
            Cmd = (byte)CommandId.REQUEST_BASIC_STATE_RSP;
        }

        /// <summary>
        /// Builds a response frame through the same protected constructor, differing from the
        /// request only in REQUEST_BASIC_STATE_RSP.
        /// </summary>
        public BasicStateCommandResponse(byte addr, byte nrOfConnectedWtns, byte nrOfWtnsInTeam, byte nrOfWtnsInOtherTeams, byte[] eventsOccurred, SynchronizationState synchronized, EdgeMode edgeMode, OnOff pcUpdate, OnOff rfUpdateOngoing, byte lqi, byte rssi, Team team, RadioChannel radioChannel, RFPower rfPower, Baudrate gazBaudrate, Baudrate rs232Baudrate)
            : base(CommandId.REQUEST_BASIC_STATE_RSP, addr, nrOfConnectedWtns, nrOfWtnsInTeam, nrOfWtnsInOtherTeams, eventsOccurred, synchronized, edgeMode, pcUpdate, rfUpdateOngoing, lqi, rssi, team, radioChannel, rfPower, gazBaudrate, rs232Baudrate)
        {
        }
    }

    /// <summary>
    /// Command class for forward command.
    /// </summary>
    [Serializable]
    public class ForwardCommands : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a FORWARD_CMDS_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Four one-byte fields. Offset 3 has no property and is never written here.
            /// </summary>
            Endpoint = 0,
            Cid = 1,
            Enable = 2,
            Rfu = 3
            // 4
        };

        protected override int PayloadSize { get { return 4; } }

        /// <summary>
        /// Any nonzero byte reads as true, and writes store exactly 1 or 0. A received 0x02 reads
        /// true, and setting true afterwards stores 0x01.
        /// </summary>
        public bool Enable
        {
            get { return _data[DataIndex + (int)Index.Enable] != 0; }
            set { _data[DataIndex + (int)Index.Enable] = (byte)(value ? 1 : 0); }
        }

        public byte Endpoint
        {
            get { return _data[DataIndex + (int)Index.Endpoint]; }
            set{_data[DataIndex + (int)Index.Endpoint] = value;}
        }

        public byte Cid
        {
            get { return _data[DataIndex + (int)Index.Cid]; }
            set { _data[DataIndex + (int)Index.Cid] = value; }
        }

        /// <summary>
        /// Initializes a forward commands class from raw data.
        /// </summary>
        /// <param name="cmdData"></param>
        public ForwardCommands(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.FORWARD_COMMANDS;
        }

        /// <summary>
        /// Each setter writes its own byte, so the order of assignment does not matter.
        /// </summary>
        public ForwardCommands(byte addr, byte endpoint, byte cid, bool enable)
            : base(addr, CommandId.FORWARD_COMMANDS)
        {
            Endpoint = endpoint;
            Cid = cid;
            Enable = enable;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation.</returns>
        public override string ToString()
        {
            // Endpoint and Cid are printed as at least two lowercase hex digits, for example 10 as
            // "0a".
            return base.ToString() + String.Format(", Endpoint: {0:x2}, Cid: {1:x2}, Enable: {2}", Endpoint, Cid, Enable);
        }
    }

    /// <summary>
    /// Command class for forwarded commands.
    /// </summary>
    [Serializable]
    public class ForwardedCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a FORWARDED_CMDS_CMD(_RSP)-Command.
        /// </summary>
        enum Index
        {
            /// <summary>
            /// Source address fills offsets 0 to 4, the sequence number 6 to 7, and the content
            /// starts at 13. PayloadSize 13 covers only this fixed header; the content length comes
            /// from the byte at offset 12.
            /// </summary>
            SrcNodeAddr = 0,
            Radius = 5,
            SrcSeqNr = 6,
            Options = 8,
            GroupId = 9,
            Endpoint = 10,
            Cid = 11,
            Len = 12,
            Content = 13,
        };

        /// <summary>
        /// Only the 13-byte header is declared here; the content bytes follow it with the length
        /// held in Len.
        /// </summary>
        protected override int PayloadSize { get { return 13; } }

        /// <summary>
        /// Builds a new CompressedAddress on each read from the buffer and the field's offset.
        /// </summary>
        public CompressedAddress SrcNodeAddr
        {
            get { return new CompressedAddress(_data, DataIndex + (int)Index.SrcNodeAddr); }
        }

        public byte Radius
        {
            get { return _data[DataIndex + (int)Index.Radius]; }
        }

        /// <summary>
        /// Two bytes at offset 6 in host byte order through BitConverter.
        /// </summary>
        public UInt16 SrcSeqNr
        {
            get { return BitConverter.ToUInt16(_data, DataIndex + (int)Index.SrcSeqNr); }
        }

        public byte Options
        {
            get { return _data[DataIndex + (int)Index.Options]; }
        }

        public byte GroupId
        {
            get { return _data[DataIndex + (int)Index.GroupId]; }
        }

        public byte Endpoint
        {
            get { return _data[DataIndex + (int)Index.Endpoint]; }
        }

        public byte Cid
        {
            get { return _data[DataIndex + (int)Index.Cid]; }
        }

        /// <summary>
        /// A single byte, so Content is at most 255 bytes long.
        /// </summary>
        public byte Len
        {
            get { return _data[DataIndex + (int)Index.Len]; }
        }


        /// <summary>
        /// Returns a new array on every call, copying Len bytes starting at header offset 13. Len 0
        /// gives an empty array, and Len 3 copies offsets 13 to 15. If the buffer ends before
        /// DataIndex + 13 + Len, Array.Copy throws ArgumentException.
        /// </summary>
        public byte[] Content
        {
            get
            {
                byte[] data = new byte[Len];
                Array.Copy(_data, DataIndex + (int)Index.Content, data, 0, Len);
                return data;
            }
        }

        /// <summary>
        /// Initializes a forwarded commands class from raw data.
        /// </summary>
        /// <param name="cmdData"></param>
        public ForwardedCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            // Every property is read-only, so instances come only from received raw data through
            // this constructor.
            Cmd = (byte)CommandId.FORWARDED_COMMAND;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation.</returns>
        public override string ToString()
        {
            // Prints the header fields only; Len and Content are left out. The x2 format gives at
            // least two hex digits, so SrcSeqNr 0x1234 prints as "1234".
            return base.ToString() + String.Format(
                                         ", SrcNodeAddr: {0}, Radius: {1:x2}, SrcSeqNr: {2:x2}, Options: {3:x2}, DestGroupId: {4:x2}, DestEndpoint: {5:x2}, Cid: {6:x2}",
                                         SrcNodeAddr,
                                         Radius,
                                         SrcSeqNr,
                                         Options,
                                         GroupId,
                                         Endpoint,
                                         Cid);
        }
    }
    #endregion
    #endregion

    #region commands_without_response_structure
    /*********************************************************/
    /** commands without response structure ***/
    /********************************************************/

    /// <summary>
    /// Command class for the DeadTimeTrigger command and the DeadTimeTrigger_RSP
    /// </summary>
    [Serializable]
    public class DeadTimeTriggerCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a dead time trigger command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Byte 1 packs four fields: 0x80 marks the edge (clear means falling), 0x40 valid,
            /// 0x20 Estart, and the low five bits the timing channel. Delay is a four-byte Int32 at
            /// offsets 2 to 5.
            /// </summary>
            Terminal = 0,
            IsFallingEdgeAndTimingChannel = 1,
            //3
            Delay = 2,
            // 6
        };

        protected override int PayloadSize { get { return 6; } }

        /// <summary>
        /// Most setters are protected, so outside code sets these fields only through the
        /// constructor; TimingChannel alone has a public setter.
        /// </summary>
        public byte Terminal
        {
            get { return _data[(int)DataIndex + (int)Index.Terminal]; }
            protected set { _data[DataIndex + (int)Index.Terminal] = value; }
        }
        /// <summary>
        /// The bit is inverted: 0x80 clear means falling edge. For example, byte 0x45 reads as
        /// falling, valid, not Estart, channel 5, while 0xC5 reads as rising.
        /// </summary>
        public bool IsFallingEdge
        {
            get { return (_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x80) != 0x80; }
            protected set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0x7F; // lint !e502
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x80;
            }
        }
        /// <summary>
        /// Bit 0x40; the mask 0xBF clears only that bit and keeps the rest.
        /// </summary>
        public bool IsValid
        {
            get { return (_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x40) == 0x40; }
            protected set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x40;
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xBF; // lint !e502
            }
        }
        /// <summary>
        /// Bit 0x20; the mask 0xDF clears only that bit. The value-based constructor has no
        /// parameter for it.
        /// </summary>
        public bool IsEstart
        {
            get { return (_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x20) == 0x20; }
            protected set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x20;
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xDF; // lint !e502
            }
        }
        /// <summary>
        /// The channel uses the low five bits, range 0 to 31. The setter clears them with 0xE0 and
        /// then ORs in the masked value, keeping the three flag bits. Channel 35 becomes 3, so 0xE7
        /// turns into 0xE3.
        /// </summary>
        public byte TimingChannel
        {
            get { return (byte)(_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x1f); }
            set
            {
                _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xE0;
                _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= (byte)(value & 0x1f);
            }
        }
        /// <summary>
        /// A signed 32-bit value in host byte order, so the type permits negative delays.
        /// </summary>
        public int Delay
        {
            get { return BitConverter.ToInt32(_data, DataIndex + (int)Index.Delay); }
            protected set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Delay, sizeof(Int32)); }
        }


        /// <summary>
        /// Initializes a DeadTimeTrigger class from raw data
        /// </summary>
        /// <param name="cmdData"></param>
        public DeadTimeTriggerCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            // Decoding only replaces the command identifier; the fields are read lazily from the
            // buffer.
            Cmd = (byte)CommandId.RS485_CMD_DEADTIMETRIGGER;
        }

        /// <summary>
        /// Initializes a DeadTimeTrigger class.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="terminal"></param>
        /// <param name="isFallingEdge"></param>
        /// <param name="isValid"></param>
        /// <param name="timingChannel"></param>
        /// <param name="delay"></param>
        public DeadTimeTriggerCommand(byte addr, byte terminal, bool isFallingEdge, bool isValid, byte timingChannel, Int32 delay)
            : base(addr, CommandId.RS485_CMD_DEADTIMETRIGGER)
        {
            // The three writes to byte 1 touch disjoint bits, so their order is irrelevant. Bit
            // 0x20 keeps whatever the buffer held.
            Terminal = terminal;
            IsFallingEdge = isFallingEdge;
            IsValid = isValid;
            TimingChannel = timingChannel;
            Delay = delay;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {
            // Terminal and TimingChannel print as 0x followed by two hex digits, and Delay prints
            // in decimal.
            return base.ToString() + String.Format("DeadTimeTrigger!, Terminal: 0x{0:x2}, IsFallingEdge: {1}, IsValid: {2}, IsEstart: {3} TimingChannel: 0x{4:x2}, Delay: {5}",
                Terminal, IsFallingEdge, IsValid, IsEstart, TimingChannel, Delay);
        }
    }

    /// <summary>
    /// Command class for the triggerChannel command and the triggerChannel_RSP
    /// </summary>
    [Serializable]
    public class TriggerChannel : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a trigger channel command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Channel at offset 0, an unsigned one-byte delay at offset 1, and two RFU bytes at 2
            /// to 3 with no property.
            /// </summary>
            Channel = 0,
            // 1
            Delay = 1,
            // 2
            RFU = 2,
            // 4
        };

        protected override int PayloadSize { get { return 4; } }

        /// <summary>
        /// Both getter and setter mask to five bits, range 0 to 31. Unlike the other channel
        /// setters, this one stores only the masked value, so the upper three bits become zero
        /// rather than being preserved. Channel 33 is stored as 1.
        /// </summary>
        public byte Channel
        {
            get { return (byte)(_data[DataIndex + (int)Index.Channel] & 0x1F); }
            set { _data[DataIndex + (int)Index.Channel] = (byte)(value & 0x1F); }
        }    
        
        /// <summary>
        /// A single unsigned byte, range 0 to 255, not the Int32 delay used by the timing commands.
        /// </summary>
        public byte Delay
        {
            get { return _data[DataIndex + (int)Index.Delay]; }
            set { _data[DataIndex + (int)Index.Delay] = value; }
        }

        /// <summary>
        /// Initializes a TriggerChannel class from raw data
        /// </summary>
        /// <param name="cmdData"></param>
        public TriggerChannel(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.TRIGGER_CHANNEL;
        }

        public TriggerChannel(byte addr, byte channel, byte delay)
            : base(addr, CommandId.TRIGGER_CHANNEL)
        {
            // The two setters write separate bytes, so their order does not matter.
            Channel = channel;
            Delay = delay;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {

            // Both values print in decimal.
            return base.ToString() + String.Format(", Channel: {0}, Delay: {1}", 
                Channel, Delay);
        }
    }

    /// <summary>
    /// Command class for the variable delayed Time Command and the Response
    /// </summary>
    [Serializable]
    public class DelayedTimeCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a DELAYED_TIME_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Same six-byte layout and bit packing as DeadTimeTriggerCommand: terminal, a packed
            /// edge/valid/Estart/channel byte, then an Int32 delay.
            /// </summary>
            Terminal = 0,
            IsFallingEdgeAndTimingChannel = 1,
            //3
            Delay = 2,
            // 6
        };

        protected override int PayloadSize { get { return 6; } }

        public byte Terminal
        {
            get { return _data[DataIndex + (int)Index.Terminal]; }
            protected set { _data[DataIndex + (int)Index.Terminal] = value; }
        }
        /// <summary>
        /// Inverted bit again: 0x80 clear means falling edge, set means rising.
        /// </summary>
        public bool IsFallingEdge
        {
            get { return (_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x80) != 0x80; }
            protected set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0x7F; // lint !e502
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x80;
            }
        }
        /// <summary>
        /// Bit 0x40, cleared with the mask 0xBF.
        /// </summary>
        public bool IsValid
        {
            get { return (_data[DataIndex + (int) Index.IsFallingEdgeAndTimingChannel] & 0x40) == 0x40; }
            protected set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x40;
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xBF; // lint !e502
            }
        }
        /// <summary>
        /// Bit 0x20, cleared with 0xDF; the value-based constructor does not set it.
        /// </summary>
        public bool IsEstart
        {
            get { return (_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x20) == 0x20; }
            protected set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x20;
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xDF; // lint !e502
            }
        }
        /// <summary>
        /// Low five bits, 0 to 31; the three flag bits are preserved by the 0xE0 mask before the
        /// OR.
        /// </summary>
        public byte TimingChannel
        {
            get { return (byte)(_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x1f); }
            set { 
                _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xE0;
                _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= (byte)(value & 0x1f);
            }
        }
        /// <summary>
        /// Signed Int32 at offsets 2 to 5 in host byte order.
        /// </summary>
        public int Delay
        {
            get { return BitConverter.ToInt32(_data, DataIndex + (int)Index.Delay); }
            protected set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Delay, sizeof(Int32)); }
        }


        /// <summary>
        /// Initializes a DelayedTime class from raw data
        /// </summary>
        /// <param name="cmdData"></param>
        public DelayedTimeCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.DELAYED_TIME;
        }

        /// <summary>
        /// Initializes a DelayedTime class.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="terminal"></param>
        /// <param name="isFallingEdge"></param>
        /// <param name="isValid"></param>
        /// <param name="timingChannel"></param>
        /// <param name="delay"></param>
        public DelayedTimeCommand(byte addr, byte terminal, bool isFallingEdge, bool isValid, byte timingChannel, Int32 delay)
            : base(addr, CommandId.DELAYED_TIME)
        {
            // These writes touch disjoint bits of byte 1 and separate bytes otherwise, so their
            // order is irrelevant.
            Terminal = terminal;
            IsFallingEdge = isFallingEdge;
            IsValid = isValid;
            TimingChannel = timingChannel;
            Delay = delay;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {

            // Terminal and TimingChannel print in hex with a 0x prefix; Delay prints in decimal.
            return base.ToString() + String.Format(", Terminal: 0x{0:x2}, IsFallingEdge: {1}, IsValid: {2}, IsEstart: {3} TimingChannel: 0x{4:x2}, Delay: {5}",
                Terminal, IsFallingEdge, IsValid, IsEstart, TimingChannel, Delay);
        }
    }

    /// <summary>
    /// Command class for the variable delayed Time to all Channels Command and the Response
    /// </summary>
    [Serializable]
    public class ChannelDelayTimeCommand : Rs485Command
    {
        /// <summary>
        /// The index of each field in the payload of a CHANNEL_DELAY_TIME_CMD(_RSP)-Command.
        /// </summary>
        private enum Index
        {
            /// <summary>
            /// Byte positions match the other timing commands, but byte 1 holds only the edge bit
            /// 0x80 and a six-bit channel; there are no valid or Estart properties, and every
            /// setter is public.
            /// </summary>
            Terminal = 0,
            IsFallingEdgeAndTimingChannel = 1,
            //3
            Delay = 2,
            // 6
        };

        protected override int PayloadSize { get { return 6; } }

        public byte Terminal
        {
            get { return _data[DataIndex + (int)Index.Terminal]; }
            set { _data[DataIndex + (int)Index.Terminal] = value; }
        }        
        
        /// <summary>
        /// Inverted like the others: writing true clears 0x80, writing false sets it.
        /// </summary>
        public bool IsFallingEdge
        {
            get { return (_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x80) != 0x80; }
            set
            {
                if (value)
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0x7F; // lint !e502
                else
                    _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= 0x80;
            }
        }
        /// <summary>
        /// Six bits give channels 0 to 63. The setter keeps bits 0xC0, including 0x40, which has no
        /// property in this class. Channel 70 is stored as 70 &amp; 0x3F = 6.
        /// </summary>
        public byte TimingChannel
        {
            get { return (byte)(_data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] & 0x3F); }
            set
            {
                _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] &= 0xC0;
                _data[DataIndex + (int)Index.IsFallingEdgeAndTimingChannel] |= (byte)(value & 0x3F);
            }
        }
        /// <summary>
        /// Signed Int32 at offsets 2 to 5 in host byte order.
        /// </summary>
        public int Delay
        {
            get { return BitConverter.ToInt32(_data, DataIndex + (int)Index.Delay); }
            set { Array.Copy(BitConverter.GetBytes(value), 0, _data, DataIndex + (int)Index.Delay, sizeof(Int32)); }
        }


        /// <summary>
        /// Initializes a DelayedTime to All Channels class from raw data
        /// </summary>
        /// <param name="cmdData"></param>
        public ChannelDelayTimeCommand(byte[] cmdData = null)
            : base(cmdData)
        {
            Cmd = (byte)CommandId.CHANNEL_DELAY_TIME;
        }

        /// <summary>
        /// Initializes a DelayedTime to All Channels class.
        /// </summary>
        /// <param name="addr"></param>
        /// <param name="terminal"></param>
        /// <param name="edge"></param>
        /// <param name="channel"></param>
        /// <param name="delay"></param>
        public ChannelDelayTimeCommand(byte addr, byte terminal, EdgeType edge, byte channel, Int32 delay)
            : base(addr, CommandId.CHANNEL_DELAY_TIME)
        {
            // Only EdgeType.FallingEdge clears bit 0x80; any other EdgeType sets it. The channel
            // setter that follows keeps bit 7, so this edge value survives.
            Terminal = terminal;
            IsFallingEdge = edge == EdgeType.FallingEdge;
            TimingChannel = channel;
            Delay = delay;
        }

        /// <summary>
        /// Converts the value of the current object to its equivalent string.
        /// </summary>
        /// <returns>the string representation</returns>
        public override string ToString()
        {
            // Terminal and TimingChannel print as two hex digits with 0x; Delay prints in decimal.
            return base.ToString() + String.Format(", Terminal: 0x{0:x2}, IsFallingEdge: {1}, TimingChannel: 0x{2:x2}, Delay: {3}",
                Terminal, IsFallingEdge, TimingChannel, Delay);
        }
    }

    #endregion // commands_without_response_structure
}
