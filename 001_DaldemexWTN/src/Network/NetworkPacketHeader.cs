/*
 * Maps device types to fixed string IDs and back, and reads the network packet header: 16 fixed
 * bytes, optionally followed by 5-byte not-acknowledged addresses. TryToParse copies the header
 * bytes out of a received buffer into the object's own array and sets Size. The byte-backed
 * properties then read and write fixed offsets of that array, so they need a header built by
 * TryToParse. ToCsvString and GetCsvHeader give one header as a semicolon-separated row with a
 * matching column order, plus a label taken from the endpoint and command bytes. TimesyncEndpoint
 * exposes the endpoint number 8 and its command id.
 */
using System;
using System.Text;

namespace Daldemex.WTN.Network
{
	[Serializable()]	
	public class DeviceType
	{
		/// <summary>
		/// Numbers 11 to 17 and 0x13 name no device. IsWTN2Device treats every id from 0x12 upward,
		/// except 0xFFFF, as WTN2, so a new WTN2 id has to sit in that range.
		/// </summary>
		public enum DeviceTypeId:ushort
		{
			DEVICETYPE_WTN_V110601      = 0,
			DEVICETYPE_PR1AW_V111006    = 1,    
			DEVICETYPE_CKN_V130516      = 2,
			DEVICETYPE_GAZ_WTN_V111201  = 3,
			DEVICETYPE_WTN_REV1212      = 4,
			DEVICETYPE_TIMY3WTN_V121001 = 5,
			DEVICETYPE_PB_V131212       = 6,	
			DEVICETYPE_OPTICWTN_V121001 = 7,
			DEVICETYPE_SJS2_REV2		= 8,
			DEVICETYPE_SJC2_REV1		= 9,
			DEVICETYPE_BANG2_REV1		= 10,		
			DEVICETYPE_WTN2_PB_BDE_RFSTAR	= 0x012,
			DEVICETYPE_WTN2_PB_E_STARTW		= 0x014,
			DEVICETYPE_WTN2_PR1AW			= 0x015,
			DEVICETYPE_WTN2_DB				= 0x016,
			DEVICETYPE_WTN2_WS			    = 0x017,
			UNKOWN							= 0xFFFF
		};

        // strings of device type ids should NEVER be translated, because
        // they serve as ID

		public const string WTN_110601			= "WTN (ref 110601)";
		public const string PR1AW_111006		= "PR1AW (rev 111006)";
		public const string CKN_130516			= "CKN (rev 130516)";
		public const string GAZ_111201			= "GAZ_WTN (rev 111201)";
		public const string WTN_1212			= "WTN (rev 1212)";
		public const string Timy3WTN_121001		= "Timy3WTN (rev 121001)";
		public const string PB_131212			= "PB (rev 131212)";
		public const string OPTICWTN_121001		= "OPTICWTN (rev 121001)";	
		public const string SJS2_REV2			= "SJS2 (REV2)";	
		public const string SJC2_REV1			= "SJC2 (REV1)";
		public const string BANG2_REV1			= "BANG2 (REV1)";
		public const string WTN2_PB_BDE_RFSTAR	= "PB (WTN2)";
		public const string WTN2_PB_ESTART		= "E-START-W (WTN2)";
		public const string WTN2_PR1AW			= "PR1AW (WTN2)";
		public const string WTN2_DB				= "DB (WTN2)";
		public const string WTN2_WS				= "WS (WTN2)";
		
		/// <summary>
		/// Every named id except UNKOWN has its own string, so FromString(ToString(id)) gives id
		/// back. UNKOWN and unnamed numbers give "&lt;unknown&gt;", which FromString turns into
		/// UNKOWN.
		/// </summary>
		public static string ToString(DeviceTypeId deviceType)
		{
			switch(deviceType)
			{
				case DeviceTypeId.DEVICETYPE_WTN_V110601:			return WTN_110601;		
				case DeviceTypeId.DEVICETYPE_PR1AW_V111006:		return PR1AW_111006;	
				case DeviceTypeId.DEVICETYPE_CKN_V130516:			return CKN_130516;		
				case DeviceTypeId.DEVICETYPE_GAZ_WTN_V111201:		return GAZ_111201;		
				case DeviceTypeId.DEVICETYPE_WTN_REV1212:			return WTN_1212;		
				case DeviceTypeId.DEVICETYPE_TIMY3WTN_V121001:	return Timy3WTN_121001;
				case DeviceTypeId.DEVICETYPE_PB_V131212:			return PB_131212;
				case DeviceTypeId.DEVICETYPE_OPTICWTN_V121001:	return OPTICWTN_121001;
				case DeviceTypeId.DEVICETYPE_SJS2_REV2:			return SJS2_REV2;
				case DeviceTypeId.DEVICETYPE_SJC2_REV1:			return SJC2_REV1;
				case DeviceTypeId.DEVICETYPE_BANG2_REV1:			return BANG2_REV1;
				case DeviceTypeId.DEVICETYPE_WTN2_PB_BDE_RFSTAR:	return WTN2_PB_BDE_RFSTAR;
				case DeviceTypeId.DEVICETYPE_WTN2_PB_E_STARTW: 	return WTN2_PB_ESTART;
				case DeviceTypeId.DEVICETYPE_WTN2_PR1AW:			return WTN2_PR1AW;
				case DeviceTypeId.DEVICETYPE_WTN2_DB:				return WTN2_DB;
				case DeviceTypeId.DEVICETYPE_WTN2_WS:				return WTN2_WS;
				default:											return "<unknown>";
			}
		}

		public static bool IsWTN2Device(string deviceType) => IsWTN2Device(FromString(deviceType));
		/// <summary>
		/// Example: 0x15 gives true and 10 gives false. UNKOWN is excluded explicitly, because
		/// 0xFFFF would otherwise pass the &gt;= 18 test.
		/// </summary>
		public static bool IsWTN2Device(DeviceTypeId id) => id != DeviceTypeId.UNKOWN && (ushort)id >= 18;
		/// <summary>
		/// The cast keeps only the low 16 bits, so -1 becomes 0xFFFF, which is UNKOWN, and the
		/// result is false.
		/// </summary>
		public static bool IsWTN2Device(int deviceTypeId) => IsWTN2Device((DeviceTypeId)(ushort)deviceTypeId);
		
		/// <summary>
		/// The match is exact and case-sensitive, and any other text falls through to UNKOWN.
		/// deviceType must not be null, since Equals is called on it.
		/// </summary>
		public static DeviceTypeId FromString(string deviceType)
		{
			if(deviceType.Equals(WTN_110601))			return DeviceTypeId.DEVICETYPE_WTN_V110601;
			if(deviceType.Equals(WTN_1212))			return DeviceTypeId.DEVICETYPE_WTN_REV1212;
			if(deviceType.Equals(Timy3WTN_121001))	return DeviceTypeId.DEVICETYPE_TIMY3WTN_V121001;
			if(deviceType.Equals(OPTICWTN_121001))	return DeviceTypeId.DEVICETYPE_OPTICWTN_V121001;
			if(deviceType.Equals(PB_131212))			return DeviceTypeId.DEVICETYPE_PB_V131212;
			if(deviceType.Equals(PR1AW_111006))		return DeviceTypeId.DEVICETYPE_PR1AW_V111006;
			if(deviceType.Equals(CKN_130516))			return DeviceTypeId.DEVICETYPE_CKN_V130516;
			if(deviceType.Equals(GAZ_111201))			return DeviceTypeId.DEVICETYPE_GAZ_WTN_V111201;
			if(deviceType.Equals(SJS2_REV2))			return DeviceTypeId.DEVICETYPE_SJS2_REV2;
			if(deviceType.Equals(SJC2_REV1))			return DeviceTypeId.DEVICETYPE_SJC2_REV1;
			if(deviceType.Equals(BANG2_REV1))			return DeviceTypeId.DEVICETYPE_BANG2_REV1;
			if(deviceType.Equals(WTN2_PB_BDE_RFSTAR))	return DeviceTypeId.DEVICETYPE_WTN2_PB_BDE_RFSTAR;
			if(deviceType.Equals(WTN2_DB))			return DeviceTypeId.DEVICETYPE_WTN2_DB;
			if(deviceType.Equals(WTN2_WS))			return DeviceTypeId.DEVICETYPE_WTN2_WS;
			if(deviceType.Equals(WTN2_PB_ESTART))		return DeviceTypeId.DEVICETYPE_WTN2_PB_E_STARTW;
			if(deviceType.Equals(WTN2_PR1AW))			return DeviceTypeId.DEVICETYPE_WTN2_PR1AW;	
			return DeviceTypeId.UNKOWN;
		}
	};
	
	[Serializable()]	
	public class NetworkPacketHeader
	{
		/// <summary>
		/// These flags use the low nibble of the Options byte, and the high nibble holds the ack
		/// count. TryToParse tests 0x04 as a literal rather than through NETWORKOPTION_ACKPACKET.
		/// </summary>
		public const byte NETWORKOPTION_HIGHPRIO            = 0x01;
		public const byte NETWORKOPTION_REQUESTACK          = 0x02;
		public const byte NETWORKOPTION_ACKPACKET			= 0x04;			
		public const byte NETWORKOPTION_EXTENDEDHEADER		= 0x08;
		public const int NETWORK_HEADER_STANDARD_SIZE       = 16;
		public const int NETWORK_HEADER_STARDARD_NO_ACK_PACKETS = (NETWORK_HEADER_STANDARD_SIZE/4);
		
		/// <summary>
		/// Byte offsets into _data: SrcNodeAddr spans 0-4, SrcSeqNr 6-7 and CRC 14-15.
		/// ExtendedHeaderStart equals the standard size, where the 5-byte addresses begin.
		/// </summary>
		private enum Index : int
		{
			SrcNodeAddr 		 = 0,
			Radius				 = 5,
			SrcSeqNr 			 = 6,
			Options 			 = 8,
			DestGroupID 		 = 9,
			DestEndpoint		 = 10,
			CommandID			 = 11,
			RawExtendedOptions	 = 12,
			RFU2				 = 13,
			CRC					 = 14,
			ExtendedHeaderStart  = 16
		};
		
		/// <summary>
		/// Endpoint 1 has no entry, so ResolveCommandId labels it NotResolvable.
		/// </summary>
		private enum Endpoint : int
		{
			NETWORK_ENDPOINT				= 0,
			SYNC_ENDPOINT					= 2,
			STOPWATCH_ENDPOINT				= 3,
			GAZ_ENDPOINT					= 4,
			CHDATA_ENDPOINT					= 5,
			SOCKETMANAGER_ENDPOINT			= 6,
			SERIAL_DATA_ENDPOINT			= 7,
			TIMESYNCPROFILE_REMOTING_ENDPOINT = 8,
			MAINTENANCE_ENDPOINT					= 9
		};
		
		/// <summary>
		/// StopwatchEndpoint transmits 2 events: STOPWATCH_TRIGGERON and STOPWATCH_PULSEHOLD_DETECTED
		/// </summary>
		private enum StopwatchEndpointCommands : int
		{
			TRIGGER				 = 0x01,
			PULSEHOLDDETECTED	 = 0x03
		};
		
		/// <summary>
		/// Stays null until TryToParse allocates it. Its length then equals Size.
		/// </summary>
		private byte[] _data = null;
		public int Size {get; set;}
		
		private const string DELIMITER = ";";
		
		public NetworkPacketHeader()
		{
			this.Size = NETWORK_HEADER_STANDARD_SIZE;
		}
		
		public static NetworkPacketHeader TryToParse(byte[] data, int offset)
		{									
			NetworkPacketHeader networkPacketHeader = new NetworkPacketHeader();				
			
			// Options byte at offset 8: the high nibble counts piggybacked acks, bit 0x04 marks an
			// ack packet. Input shorter than a standard header returns null before it is read.
			if(data.Length-offset < NETWORK_HEADER_STANDARD_SIZE)
			{
				return null;
			}
			int numberOfAcks = (data[8+offset] & 0xF0) >> 4; //byte RawNumberOfAcks
			
			//if the ack packet flag is not set and the numbers of acks are > 0
			if((data[8+offset] & 0x04) == 0 && numberOfAcks > 0)
			{
				//there are additional Acks included. We have to create an extended network header.
				if(data.Length-offset >= NETWORK_HEADER_STANDARD_SIZE + (numberOfAcks * 5))
				{
					// Example: an Options byte of 0x31 is not an ack packet and announces 3 acks,
					// so 16 + 15 = 31 bytes are needed and copied, and Size becomes 31.
					int extraBytesForAcks = (numberOfAcks * 5);
					networkPacketHeader.Size = NETWORK_HEADER_STANDARD_SIZE + extraBytesForAcks;
					networkPacketHeader._data = new byte[NETWORK_HEADER_STANDARD_SIZE + extraBytesForAcks];
					Array.Copy(data, offset, networkPacketHeader._data, 0, NETWORK_HEADER_STANDARD_SIZE + extraBytesForAcks);
				}
				else
				{
					//length of data too small
					return null;
				}
			}
			else
			{
				//standard network header
				if(data.Length-offset >= NETWORK_HEADER_STANDARD_SIZE)
				{
					// Reached for an ack packet, whose high nibble is not counted, or when no acks
					// are announced. Exactly 16 bytes are copied and Size stays 16.
					networkPacketHeader._data = new byte[NETWORK_HEADER_STANDARD_SIZE];
					Array.Copy(data, offset, networkPacketHeader._data, 0, NETWORK_HEADER_STANDARD_SIZE);		
				}
				else
				{
					return null;
				}
			}	
			return networkPacketHeader;
		}
		
		public int NumOfAcks
		{
			get
			{
				return (_data[(int)Index.Options] & 0xF0) >> 4;
			}
			// Only the low 4 bits of value are stored, so 17 becomes 1, and the flag nibble is
			// kept. Neither Size nor the array length changes.
			set
			{
				_data[(int)Index.Options] = (byte)((_data[(int)Index.Options] & 0x0F) | ((value & 0x0F) << 4));
			}
		}
					
		public CompressedAddress SrcNodeAddr
		{
			get
			{
				return new CompressedAddress(_data, (int)Index.SrcNodeAddr);
			}
			set
			{
				// Exactly 5 bytes from the address's array overwrite offsets 0-4.
				Array.Copy(value.GetDataArray(),0,_data, (int)Index.SrcNodeAddr,5);
			}
		}
		
		public byte Radius
		{
			get
			{
				return _data[(int)Index.Radius];
			}
			set
			{
				_data[(int)Index.Radius] = value; 
			}
		}
		
		public ushort SrcSeqNr
		{
			get
			{
				// BitConverter uses the machine's byte order, for both this field and CRC.
				return BitConverter.ToUInt16(_data, (int)Index.SrcSeqNr);
			}
			set
			{
				Array.Copy(BitConverter.GetBytes(value),0,_data, (int)Index.SrcSeqNr,2);
			}
		}
		
		public byte Options
		{
			get
			{
				return _data[(int)Index.Options];
			}
			set
			{
				_data[(int)Index.Options] = value; 
			}
		}
		
		public byte DestGroupID
		{
			get
			{
				return _data[(int)Index.DestGroupID];
			}
			set
			{
				_data[(int)Index.DestGroupID] = value; 
			}
		}
		
		public byte DestEndpoint
		{
			get
			{
				return _data[(int)Index.DestEndpoint];
			}
			set
			{
				_data[(int)Index.DestEndpoint] = value; 
			}
		}
		
		public byte CommandID
		{
			get
			{
				return _data[(int)Index.CommandID];
			}
			set
			{
				_data[(int)Index.CommandID] = value; 
			}
		}
		
		public byte RawExtendedOptions
		{
			get
			{
				return _data[(int)Index.RawExtendedOptions];
			}
			set
			{
				_data[(int)Index.RawExtendedOptions] = value; 
			}
		}
		
		public byte Version
		{
			get
			{
				// Example: a RawExtendedOptions of 0x2C gives Version 2 with the sync bit set. The
				// setter masks value to 4 bits and keeps the low nibble.
				return (byte)((RawExtendedOptions & 0xf0) >> 4);
			}
			set
			{
				RawExtendedOptions = (byte)(((value & 0x0F) << 4) | (RawExtendedOptions & 0x0F));
			}
		}
		
		public bool IsSyncFrame
		{
			get
			{
				return ((RawExtendedOptions & 0x08) >> 3) == 0x01;
			}
			// Only bit 0x08 changes; the version nibble and the low three bits are kept.
			set
			{
				if (value)
				{
					RawExtendedOptions |= 0x08;
				}
				else
				{
					RawExtendedOptions &= 0xf7;
				}
			}
		}

		public byte RFU2
		{
			get
			{
				return _data[(int)Index.RFU2];
			}
			set
			{
				_data[(int)Index.RFU2] = value; 
			}
		}
		
		/// <summary>
		/// Only stored and read here; nothing in this class computes or checks it.
		/// </summary>
		public ushort CRC
		{
			get
			{
				return BitConverter.ToUInt16(_data, (int)Index.CRC);
			}
			set
			{
				Array.Copy(BitConverter.GetBytes(value),0,_data, (int)Index.CRC,2);
			}
		}
		
		/// <summary>
		/// Address i starts at 16 + 5·i; for example, the third address reads bytes 26-30. The
		/// count comes from the Options nibble, not from Size.
		/// </summary>
		public CompressedAddress[] GetNotAcknowledgedAddresses()
		{
			CompressedAddress[] notAcknowledgedAddresses = new CompressedAddress[this.NumOfAcks];
			for(int i=0; i < this.NumOfAcks; i++)
			{
				notAcknowledgedAddresses[i] = new CompressedAddress(_data, NETWORK_HEADER_STANDARD_SIZE+i*5);
			}
			return notAcknowledgedAddresses;			
		}
		
		/// <summary>
		/// Only the stopwatch endpoint looks at the command byte. For example, endpoint 3 with
		/// command 3 gives "PulseHoldCmd" and with command 2 gives "StopwatchCmd", while an
		/// unlisted endpoint gives "NotResolvable".
		/// </summary>
		private string ResolveCommandId(byte destEndpoint, byte commandId)
        {		
			string comment;
            switch (destEndpoint)
            {
                case (byte)Endpoint.NETWORK_ENDPOINT: comment = "NetworkCmd"; break;
                case (byte)Endpoint.SYNC_ENDPOINT: comment = "SyncCmd"; break;
                case (byte)Endpoint.STOPWATCH_ENDPOINT: 
					switch(commandId)
					{
						 case (byte)StopwatchEndpointCommands.TRIGGER: comment = "TriggerCmd"; break;
				         case (byte)StopwatchEndpointCommands.PULSEHOLDDETECTED: comment = "PulseHoldCmd"; break;
						default: comment = "StopwatchCmd"; break;
					}
				        break;
                case (byte)Endpoint.GAZ_ENDPOINT: comment = "GAZCmd"; break;
                case (byte)Endpoint.CHDATA_ENDPOINT: comment = "ChDataCmd"; break;
                case (byte)Endpoint.SOCKETMANAGER_ENDPOINT: comment = "SocketManagerCmd"; break;
                case (byte)Endpoint.SERIAL_DATA_ENDPOINT: comment = "SerialDataCmd"; break;
				case (byte)Endpoint.TIMESYNCPROFILE_REMOTING_ENDPOINT: comment = "TimeSyncProfileCmd"; break;
				case (byte)Endpoint.MAINTENANCE_ENDPOINT:	comment = "MaintenanceCmd"; break;
                default: comment = "NotResolvable"; break;
            }           
			return comment;
        }	
				
		/// <summary>
		/// Numbers are written in decimal. A delimiter always follows RFU2, so a standard header
		/// row ends with ';'. Addresses are joined without a trailing delimiter.
		/// </summary>
		public string ToCsvString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.SrcNodeAddr.ToString());
			sb.Append(DELIMITER);
			sb.Append(this.Radius);
			sb.Append(DELIMITER);
			sb.Append(this.SrcSeqNr);
			sb.Append(DELIMITER);
			sb.Append(this.Options);
			sb.Append(DELIMITER);
			sb.Append(this.DestGroupID);
			sb.Append(DELIMITER);
			sb.Append(this.DestEndpoint);
			sb.Append(DELIMITER);
			sb.Append(this.CommandID);
			sb.Append(DELIMITER);
			sb.Append(this.ResolveCommandId(this.DestEndpoint, this.CommandID));
			sb.Append(DELIMITER);
			sb.Append(this.RawExtendedOptions);
			sb.Append(DELIMITER);
			sb.Append(this.RFU2);
			sb.Append(DELIMITER);			
			// Tests Size rather than NumOfAcks. An ack packet with a non-zero high nibble still
			// has only 16 bytes, and reading addresses from it would go past the array.
			if(this.Size > NETWORK_HEADER_STANDARD_SIZE)
			{
				CompressedAddress[] cAdr = this.GetNotAcknowledgedAddresses();
				for(int i = 0; i < this.NumOfAcks; i++)
				{
					sb.Append(cAdr[i].ToString());
					if(i != this.NumOfAcks-1)
					{
						sb.Append(DELIMITER);
					}
				}
			}
			return sb.ToString();			
		}
		
		/// <summary>
		/// The columns follow ToCsvString's order. There are always four NA columns, while a row
		/// holds NumOfAcks addresses, anywhere from 0 to 15.
		/// </summary>
		public static string GetCsvHeader()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("SrcNodeAddr");
			sb.Append(DELIMITER);
			sb.Append("Radius");
			sb.Append(DELIMITER);
			sb.Append("SrcSeqNr");
			sb.Append(DELIMITER);
			sb.Append("Options");
			sb.Append(DELIMITER);
			sb.Append("DestGroupID");
			sb.Append(DELIMITER);
			sb.Append("DestEndpoint");
			sb.Append(DELIMITER);
			sb.Append("CommandID");
			sb.Append(DELIMITER);
			sb.Append("ResolvedCmd");
			sb.Append(DELIMITER);
			sb.Append("RawExtendedOptions");
			sb.Append(DELIMITER);
			sb.Append("RFU2");
			sb.Append(DELIMITER);			
			sb.Append("NA-Addr1");
			sb.Append(DELIMITER);			
			sb.Append("NA-Addr2");
			sb.Append(DELIMITER);			
			sb.Append("NA-Addr3");
			sb.Append(DELIMITER);			
			sb.Append("NA-Addr4");
			return sb.ToString();
		}
	}
	
	[Serializable()]
	public class TimesyncEndpoint
	{
		public enum CommandId : byte
		{
			AliveMessage = 1
		}

		/// <summary>
		/// Same number as TIMESYNCPROFILE_REMOTING_ENDPOINT, so ResolveCommandId labels these
		/// packets "TimeSyncProfileCmd".
		/// </summary>
		private const byte _address = 8;

		public static byte Address
		{
			get{ return _address; }
		}
	}
}
