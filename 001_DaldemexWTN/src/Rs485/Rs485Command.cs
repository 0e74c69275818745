/*
 * Holds one RS485 frame in a single byte array laid out as address, command id, payload and a
 * two-byte CRC, and parses received frames into typed commands. ParseCommand strips the
 * acknowledge bit, picks a subclass by id, restores the bit, then rejects the frame unless
 * HasValidChecksum accepts it. Subclasses declare PayloadSize and read or write fields at
 * DataIndex plus an offset, so a frame they build is four bytes plus that size. Building a frame
 * leaves the CRC unset; CalculateChecksum covers all bytes before it, so it has to run after the
 * last field change.
 */
using System;
using Daldemex.WTN.Command;
using Daldemex.WTN.Utility;

namespace Daldemex.WTN.Rs485
{
  [Serializable]
  public class Rs485Command
  {
    /// <summary>
    /// Address byte, command byte and two CRC bytes, 4 in all; a frame's payload length is its
    /// total length minus this.
    /// </summary>
    public const int COMMAND_ENVELOP_SIZE = (sizeof(byte) + sizeof(byte) + sizeof(ushort));
    public static readonly byte RS485_ADDR_BROADCAST = 0x0;

    public const byte DEFAULT_DEVICE_ADDR = 0;
    public const byte OPTIC_DEVICE_ADDR = 2;

    /// <summary>
    /// ORed into a request id to form its response id, e.g. 0x13 becomes 0x93.
    /// </summary>
    public const byte COMMAND_RESPONSE = 0x80;
    /// <summary>
    /// Acknowledge flag carried inside the command byte; ParseCommand strips it before the id
    /// lookup and SetAcknowledged sets or clears it.
    /// </summary>
    public const byte COMMAND_ACKN = 0x40;

    public enum CommandId : byte
    {
      TESTING_CMD = 0x10,
      DELAYED_TIME,
      CHANNEL_DELAY_TIME,
      REQUEST_BASIC_STATE,
      /// <summary>
      /// Equals 0x93, the request id with the response bit set.
      /// </summary>
      REQUEST_BASIC_STATE_RSP= REQUEST_BASIC_STATE + COMMAND_RESPONSE,
      /// <summary>
      /// The explicit value restarts counting at 0x14; without it this member would follow on from
      /// 0x93.
      /// </summary>
      BASIC_STATE = 0x14,
      SET_TEAM,
      SET_RADIO_CHANNEL,
      GAZ_BAUD_RATE,
      RS232_BAUD_RATE,
      RF_POWER,
      PC_UPDATE,
      RF_UPDATE,
      EDGE_MODE,
      EVENT_MASK,
      SOCKETS_ENUMERATION,
      SOCKETS_LISTENING,
      PULSE_HOLD,
      PULSE_HOLD_DETECTED,
      PROPAGATE_SETTINGS,
      FORWARD_COMMANDS,
      FORWARDED_COMMAND,
      SHOWMASK_COMMAND,
      REQUESTDATAMASK_COMMAND,
      RESPONSEDATAMASK_COMMAND,
      LEAVESOCKETMODE_COMMAND,
      REQUEST_ALIVE_MSG_COMMAND,
      RS485_CMD_DEADTIMETRIGGER,
      PRINT_TRIGGERS_ON_CHANNELDATA_COMMAND,
      /// <summary>
      /// Ids jump to 0x30 here, so 0x2C to 0x2F are unnamed and ParseCommand keeps such frames
      /// untyped.
      /// </summary>
      ASSIGN_SOCKET_NUMBER_COMMAND = 0x30,
      STARTEXTSYNC,
      EXTSYNC,
      EXTSYNCSTARTED,
      REMOTE_RF_UPDATE,
      TRIGGER_CHANNEL,
      /// <summary>
      /// Stands for a command id that none of the above names.
      /// </summary>
      Unknown = 0xFF,
    } ;

    public enum OptiCommandId : byte
    {
      LEAVE_RS485_MODE = 0x11,
    }

    public enum SJS2CommandId : byte
    {
      SOCKET_MODE_ANSWER_COMMAND = 0x11,
      NO_DATA_COMMAND = 0x13,
      REACTION_TIME_DATA_COMMAND = 0x14,
      REQUEST_DECISION_DATA_COMMAND = 0x15,
      DECISION_DATA_COMMAND = 0x16,
      ALIVE_MESSAGE_COMMAND = 0x17,
      GET_RUNNER_STATE_COMMAND = 0x18,
      RUNNER_STATE_COMMAND = 0x19,
      TRIGGER_FALSE_START_COMMAND = 0x1B,
      SET_VOLUME_COMMAND = 0x1D,
      PLAY_TEST_SOUND_COMMMAND = 0x1F,
      REQUEST_DATA_COMMAND = 0x2C,
      ENABLE_C0_COMMAND = 0x2B,
      RECALL_INFO_COMMAND = 0x25,
      SET_STARTJUDGE_SERVICE_SETTINGS = 0x20,
      REQUEST_MISSING_DECISION_DATA_COMMAND = 0x2D,
      SWITCH_FALSE_START_TRIGGERING = 0x2E,
      TRIGGER_CHANNEL = 0x2F,
    } ;


    public byte Addr { get { return _data[ADDR_INDEX]; } }
    public byte Cmd { get { return _data[CMD_INDEX]; } protected set { _data[CMD_INDEX] = value; } }

    protected const int ADDR_INDEX = 0;
    protected const int CMD_INDEX = 1;
    /// <summary>
    /// Shared by all instances; checking accepts a CRC from either calculator, while
    /// CalculateChecksum writes only the Msp430 one.
    /// </summary>
    private static CRC16Calculator _crcCalculatorDaldemex = new DaldemexCRC16Calculator();
    private static CRC16Calculator _crcCalculatorMsp430 = CRC16CalculatorMsp430.CFDefault;
    protected byte[] _data;

    /// <summary>
    /// Always the last two bytes of the array, so enlarged frames still end in the CRC.
    /// </summary>
    protected int CrcIndex { get { return _data.Length - sizeof(ushort); } }
    protected int DataIndex { get { return CMD_INDEX + sizeof(byte); } }
    /// <summary>
    /// Reads the CRC bytes high byte first, while CalculateChecksum stores the low byte first;
    /// HasValidChecksum compares both byte orders, so either layout passes.
    /// </summary>
    public ushort Crc { get { return (ushort)((_data[CrcIndex]<<8) | (_data[CrcIndex+1])); } }
    public byte[] Payload 
    { 
      get 
      {
        // Length is frame length minus 4; e.g. a 9-byte frame yields a fresh copy of bytes 2 to 6.
        byte[] temp = new byte[_data.Length - COMMAND_ENVELOP_SIZE];
        Array.Copy(_data, DataIndex, temp, 0, temp.Length);
        return temp;
      } 
    }

    public int Size { get { return COMMAND_ENVELOP_SIZE+PayloadSize; } }
    protected virtual int PayloadSize { get { return 0; } }

    /// <summary>
    /// With a payload, the frame is sized from it and the payload copied in at index 2; without
    /// one, it is zero-filled to Size. Size calls the virtual PayloadSize, so a subclass gets its
    /// own length here.
    /// </summary>
    public Rs485Command(byte addr, CommandId cmd, byte[] payload = null)
    {
      if (payload == null)
        {
          _data = new byte[this.Size];
        }
      else
        {
          _data = new byte[COMMAND_ENVELOP_SIZE+payload.Length];
          Array.Copy(payload, 0, _data, DataIndex, payload.Length);
        }

      _data[ADDR_INDEX] = addr;
      _data[CMD_INDEX] = (byte)cmd;
    }

    /// <summary>
    /// For frames with a variable tail: e.g. PayloadSize 17 and enlargement 8 give 4 + 17 + 8 = 29
    /// bytes; zero or negative enlargement gives just Size.
    /// </summary>
    public Rs485Command(byte addr, CommandId cmd, int enlargePayLoadSize)
    {
        if (enlargePayLoadSize <= 0)
        {
            _data = new byte[this.Size];
        }
        else
        {
            _data = new byte[this.Size + enlargePayLoadSize];
        }

        _data[ADDR_INDEX] = addr;
        _data[CMD_INDEX] = (byte)cmd;
    }

    /// <summary>
    /// Copies the received bytes, so later edits to the caller's array don't reach the command;
    /// null gives a zeroed frame of Size bytes.
    /// </summary>
    public Rs485Command(byte[] cmdData = null)
    {
      if (cmdData == null)
        {
          _data = new byte[Size];
        }
      else
        {
          _data = new byte[cmdData.Length];
          Array.Copy(cmdData, _data, cmdData.Length);
        }
    }

    /// <summary>
    /// Hands out the internal array itself, so writes to it change this command.
    /// </summary>
    public byte[] GetBytes()
    {
      return _data;
    }

    /// <summary>
    /// True only when bit 0x40 is set and the frame is longer than the 4-byte envelope, so a 4-byte
    /// frame with the bit set counts as unacknowledged. Needs at least two bytes, else the index
    /// throws.
    /// </summary>
    public static bool IsAcknowledgedCmd(byte[] data)
    {
        if ((data[CMD_INDEX] & COMMAND_ACKN) > 0 && data.Length > COMMAND_ENVELOP_SIZE)
        {
            return true;
        }
        return false;
    }

    public static Rs485Command ParseCommand(byte[] data, bool untyped = false)
    {
      // Thrown before the try block, so it is not wrapped in InvalidCommandPacketException; the
      // BitConverter-based fields assume little-endian order.
      if (!BitConverter.IsLittleEndian)
      {
        throw new System.NotSupportedException("Only a System with little Endian is supported by now.");
      }
      Rs485Command command = null;
      try
      {
          byte cmd = data[CMD_INDEX];
          
          // Example: id byte 0x5A in a frame with payload has the ack bit, so 0x5A & ~0x40 = 0x1A
          // selects PCUpdateCommand.
          if (IsAcknowledgedCmd(data))
              cmd &= unchecked((byte)~COMMAND_ACKN);

          if (untyped)
          {
              command = new Rs485Command(data);
          }
          else
          {
              if (Enum.IsDefined(typeof(CommandId), cmd))
              {
                  switch ((CommandId)cmd)
                  {
                      case CommandId.TESTING_CMD: command = new Rs485Command(data); break;
                      case CommandId.DELAYED_TIME: command = new DelayedTimeCommand(data); break;
                      case CommandId.CHANNEL_DELAY_TIME: command = new ChannelDelayTimeCommand(data); break;
                      case CommandId.REQUEST_BASIC_STATE: command = new RequestBasicStateCommand(data); break;
                      case CommandId.BASIC_STATE: command = new BasicStateCommand(data); break;
                      case CommandId.SET_TEAM: command = new SetTeamCommand(data); break;
                      case CommandId.SET_RADIO_CHANNEL: command = new SetRadioChannelCommand(data); break;
                      case CommandId.GAZ_BAUD_RATE: command = new GazBaudrateCommand(data); break;
                      case CommandId.RS232_BAUD_RATE: command = new Rs232BaudrateCommand(data); break;
                      case CommandId.RF_POWER: command = new RFPowerCommand(data); break;
                      case CommandId.PC_UPDATE: command = new PCUpdateCommand(data); break;
                      case CommandId.RF_UPDATE: command = new RFUpdateCommand(data); break;
                      case CommandId.EDGE_MODE: command = new EdgeModeCommand(data); break;
                      case CommandId.EVENT_MASK: command = new EdgeModeCommand(data); break;
                      case CommandId.SOCKETS_LISTENING: command = new SocketsListeningCommand(data); break;
                      case CommandId.SOCKETS_ENUMERATION: command = new SocketsEnumerationCommand(data); break;
                      case CommandId.REQUEST_BASIC_STATE_RSP: command = new BasicStateCommandResponse(data); break;
                      case CommandId.PULSE_HOLD_DETECTED: command = new PulseHoldDetectedCommand(data); break;
                      case CommandId.PROPAGATE_SETTINGS: command = new PropagateSettingsCommand(data); break;
                      case CommandId.FORWARD_COMMANDS: command = new ForwardCommands(data); break;
                      case CommandId.FORWARDED_COMMAND: command = new ForwardedCommand(data); break;
                      case CommandId.SHOWMASK_COMMAND: command = new ShowMaskCommand(data); break;
                      case CommandId.REQUESTDATAMASK_COMMAND: command = new RequestDataMaskCommand(data); break;
                      case CommandId.RESPONSEDATAMASK_COMMAND: command = new ResponseDataMaskCommand(data); break;
                      case CommandId.LEAVESOCKETMODE_COMMAND: command = new LeaveSocketModeCommand(data); break;
                      case CommandId.REQUEST_ALIVE_MSG_COMMAND: command = new RequestAliveMessageCommand(data); break;
                      case CommandId.EXTSYNCSTARTED: command = new StartedExternalSyncCommand(data); break;
                      case CommandId.EXTSYNC: command = new ExternalSyncCommand(data); break;
                      case CommandId.STARTEXTSYNC: command = new StartExternalSyncCommand(data); break;
                      case CommandId.RS485_CMD_DEADTIMETRIGGER: command = new DeadTimeTriggerCommand(data); break;
                      case CommandId.ASSIGN_SOCKET_NUMBER_COMMAND: command = new AssignSocketNumberCommand(data); break;
                      case CommandId.REMOTE_RF_UPDATE: command = new RemoteRfUpdateCommand(data); break;
                      // Named ids without a case here, such as PULSE_HOLD or TRIGGER_CHANNEL,
                      // throw and end up as InvalidCommandPacketException.
                      default: throw new NotSupportedException();
                  }
              }
              else
              {
                  command = new Rs485Command(data); 
              }
          }
          // Subclass constructors overwrite the id byte with their bare id, dropping the ack bit,
          // so it is set again here from the raw data.
          if (IsAcknowledgedCmd(data))
          {
              command.SetAcknowledged(true);
          }
      }
      catch (Exception e)
      {
        // this throw mechanism for malformatted commands is okay,
        // both Rs232 and Rs485 are time sliced. we know multi-byte
        // protocol command packets can reside in a queue for some time,
        // but since we know the protocol framing, we know when they're complete

        throw new InvalidCommandPacketException(e);
      }
      
      // Runs outside the try, so a bad checksum raises InvalidCommandPacketCRCException unwrapped;
      // it comes after the ack bit is restored because that bit is part of the checksummed bytes.
      if(!command.HasValidChecksum())
      {
        _crcCalculatorDaldemex.CalcCRC16(command._data, 0, command._data.Length - sizeof(ushort));
        throw new InvalidCommandPacketCRCException();
      }
      
      return command;
    }

    /// <summary>
    /// Covers every byte before the last two, including address and id, so any later change to
    /// those, e.g. SetAcknowledged, needs a new checksum. Stored low byte first.
    /// </summary>
    public void CalculateChecksum()
    {
      ushort crc = _crcCalculatorMsp430.CalcCRC16(_data, 0, _data.Length - sizeof(ushort));
      _data[CrcIndex] = (byte)(crc & 0xff);
      _data[CrcIndex+1] = (byte)(crc >> 8);
    }

    /// <summary>
    /// Accepts four candidates, each of two CRC algorithms in both byte orders, matched against Crc
    /// as read high byte first.
    /// </summary>
    public bool HasValidChecksum()
    {
      ushort crcDaldemex = _crcCalculatorDaldemex.CalcCRC16(_data, 0, _data.Length - sizeof(ushort));
      ushort reversedCrcDaldemex = (ushort)(((crcDaldemex & 0xff) << 8) | ((crcDaldemex & 0xff00) >> 8));

      ushort crcMsp430 = _crcCalculatorMsp430.CalcCRC16(_data, 0, _data.Length - sizeof(ushort));
      ushort reversedCrcMsp430 = (ushort)(((crcMsp430 & 0xff) << 8) | ((crcMsp430 & 0xff00) >> 8));
      
      return crcDaldemex == Crc || reversedCrcDaldemex == Crc || crcMsp430 == Crc || reversedCrcMsp430 == Crc;
    }

    public override string ToString()
    {
        return string.Format("Addr: 0x{0:x2}, Cmd: {1}, CRC: 0x{2:x4} [{3}]",
            Addr, (CommandId)(Cmd),
            Crc, HasValidChecksum());
    }

    /// <summary>
    /// Changes only bit 0x40 of the id byte, leaving the id itself intact; e.g. 0x1A becomes 0x5A
    /// and back.
    /// </summary>
    public void SetAcknowledged(bool acknowledge)
    {
      if (acknowledge)
      {
          Cmd |= COMMAND_ACKN;
      }
      else
      {
          Cmd &= unchecked((byte)~COMMAND_ACKN);
      }
    }

    public bool IsDataValid()
    {
      return (_data != null && _data.Length >= Size && HasValidChecksum());
    }

    public bool IsAckowledged()
    {
      return (Cmd & COMMAND_ACKN) > 0;
    }

    /// <summary>
    /// The response id is the request's id byte with 0x80 set; e.g. request 0x13 matches 0x93. An
    /// ack bit on the request is carried into the comparison.
    /// </summary>
    public bool IsResponseFor(Rs485Command requestedCommand)
    {
      return requestedCommand != null && (requestedCommand.Cmd | COMMAND_RESPONSE) == Cmd;
    }
  }
}
