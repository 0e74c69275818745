/*
 * Decodes the 6-byte sync statistics item. Bytes 1 and 5 are whole-byte values, and bytes 2, 3 and
 * 4 each pack two 4-bit counters. After the shared prefix, each enum name lists the fields of its
 * byte, low nibble first.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class SyncStatistics : AliveMessageItemType
    {
        public enum Index
        {
            SyncFrameReceived_AlreadyReceived = 1,
            SyncFrameReceived_IllegalSyncTime_FoundWrongTimeserverShouldBeSelf = 2,
            SyncFrameReceived_FoundWrongTimeserverShouldBeOther_SetSelfTimeServer = 3,
            SyncFrameReceived_SyncOk_TooLargeTimeDifference = 4,
            SyncFrameReceived_RFU = 5,
        };

        public SyncStatistics(byte[] data) : base(data) { }

        public byte SyncFrameReceivedAlreadyReceived
        {
            get
            {
                // Whole byte at offset 1, range 0–255.
                return _data[(int)Index.SyncFrameReceived_AlreadyReceived];
            }
        }

        public byte SyncFrameReceivedIllegalSyncTime
        {
            get
            {
                // Low nibble of byte 2; e.g. 0x93 gives 3 here and 9 for
                // FoundWrongTimeserverShouldBeSelf.
                return (byte)((_data[(int)Index.SyncFrameReceived_IllegalSyncTime_FoundWrongTimeserverShouldBeSelf] & 0x0F));
            }
        }

        public byte SyncFrameReceivedFoundWrongTimeserverShouldBeSelf
        {
            get
            {
                return (byte)((_data[(int)Index.SyncFrameReceived_IllegalSyncTime_FoundWrongTimeserverShouldBeSelf] >> 4) & 0x0F);
            }
        }

        public byte SyncFrameReceivedFoundWrongTimeserverShouldBeOther
        {
            get
            {
                // Byte 3 holds the should-be-other count in the low nibble and the set-self count
                // in the high nibble.
                return (byte)((_data[(int)Index.SyncFrameReceived_FoundWrongTimeserverShouldBeOther_SetSelfTimeServer]) & 0x0F);
            }
        }

        public byte SyncFrameReceivedSetSelfTimeServer
        {
            get
            {
                return (byte)((_data[(int)Index.SyncFrameReceived_FoundWrongTimeserverShouldBeOther_SetSelfTimeServer] >> 4) & 0x0F);
            }
        }

        public byte SyncFrameReceivedSyncOk
        {
            get
            {
                // Byte 4 holds successful syncs in the low nibble and too-large time differences
                // in the high nibble.
                return (byte)((_data[(int)Index.SyncFrameReceived_SyncOk_TooLargeTimeDifference]) & 0x0F);
            }
        }

        public byte SyncFrameReceivedTooLargeTimeDifference
        {
            get
            {
                return (byte)((_data[(int)Index.SyncFrameReceived_SyncOk_TooLargeTimeDifference] >> 4) & 0x0F);
            }
        }

        public byte SyncFrameReceivedRFU
        {
            get
            {
                // Offset 5 is the last byte of the item.
                return _data[(int)Index.SyncFrameReceived_RFU];
            }
        }
    }
}
