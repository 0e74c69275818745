/*
 * Decodes the 11-byte channel statistics item into two 5-byte arrays of activation counts, inbound
 * at offsets 1–5 and outbound at 6–10.
 */
using System;

namespace Daldemex.WTN.Network
{
    [Serializable]
    public class ChannelStatistics : AliveMessageItemType
    {
        public enum Index
        {
            InActivations = 1,
            /// <summary>
            /// 6 = 1 + 5, so the outbound block starts right after the inbound one.
            /// </summary>
            OutActivations = 6,
        }

        private const int InActivationsLength = 5;
        private const int OutActivationsLength = 5;

        public ChannelStatistics(byte[] data) : base(data) { }

        /// <summary>
        /// Each read returns a fresh copy, so changing the returned array leaves the item's bytes
        /// untouched.
        /// </summary>
        public byte[] InActivations
        {
            get
            {
                byte[] activations = new byte[InActivationsLength];
                Array.Copy(_data, (int)Index.InActivations, activations, 0, InActivationsLength );
                return activations;
            }
        }

        public byte[] OutActivations
        {
            get
            {
                byte[] activations = new byte[InActivationsLength];
                Array.Copy(_data, (int)Index.OutActivations, activations, 0, OutActivationsLength);
                return activations;
            }
        }
    }
}
