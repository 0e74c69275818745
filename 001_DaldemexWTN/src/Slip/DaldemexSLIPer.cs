/*
 * Stuffs and unstuffs frames for the SOH/EOT protocol used by Rs485CommunicationService. Slip
 * wraps data in SOH and EOT and replaces each SOH, EOT or DLE byte in the payload by DLE followed
 * by a code byte. Unslip reverses this, sizing its output in a first pass and decoding in a
 * second. Both depend on the three code bytes differing from the framing bytes, so a frame holds
 * no bare SOH or EOT except at its ends.
 */
using System;

namespace Daldemex.WTN.Slip
{
    public class DaldemexSLIPer
    {
        public const byte SOH      = 0x01;
        public const byte EOT      = 0x04;
        public const byte DLE      = 0x10;   
        public const byte DLE_SOH  = 0x81; // Escape art 0x01
        public const byte DLE_EOT  = 0x84; // Escape art 0x04
        public const byte DLE_DLE  = 0x90; // Escape art 0x10

        /// <summary>
        /// Expects data[0..count) to end with EOT; the payload starts after the last SOH before
        /// that, so leading noise and any earlier unterminated frame are skipped. For 01 05 10 84
        /// 10 90 04 with count 7, the first pass counts 3 payload bytes and the result is 05 04 10.
        /// A missing final EOT, or a decode that does not fit the counted size, throws
        /// IllegalSlipPacketException carrying the passed buffer.
        /// </summary>
        public static byte[] Unslip(byte[] data, int count)
        {
            int headingSpaces = 0;
            int frameBeginning = 0;

            for (int i = 0; i < (count - 1); i++)
            {
                byte b = data[i];
                switch( b)
                {
                    case EOT:
                    continue;
                    case DLE:
                    continue;
                    case SOH:
                        frameBeginning = i + 1;
                        headingSpaces = 0;
                        continue;
                }
                // Counts one output byte for each byte that is neither a framing byte nor DLE, so
                // an escape pair counts once, through its code byte.
                headingSpaces++;
                    
            }
            if (data[count-1] != EOT) {
                throw new IllegalSlipPacketException(data);
            }

            byte[] result = new byte[headingSpaces];
            int resultCount= 0;

            try {   
                for (int i = frameBeginning; i < (count - 1); i++)
                {
                    if (data[i] == DLE)
                    {
                        // The code byte after DLE is consumed here; a code other than the three
                        // known ones is kept as it is.
                        i++;
                        byte b = data[i];
                        switch(b)
                        {
                            case DLE_EOT:
                                result[resultCount++] = EOT;
                                break;
                            case DLE_SOH:
                                result[resultCount++] = SOH;
                                break;

                            case DLE_DLE:
                                result[resultCount++] = DLE;
                                break;

                            default:
                                result[resultCount++] = data[i];
                                break;
                                
                        }
                    }
                    else
                    {
                        result[resultCount++] = data[i];
                    }
                }
            } 
            catch (System.Exception) {
                // Index errors from the decode loop, such as writing past the counted size, come
                // out as IllegalSlipPacketException.
                throw new IllegalSlipPacketException(data);
            }
            return result;
        }

        /// <summary>
        /// The output length is 2 framing bytes, plus one per input byte, plus one per byte that
        /// needs escaping. For example, 05 04 10 gives 2 + 3 + 2 = 7 bytes: 01 05 10 84 10 90 04.
        /// An empty input gives just 01 04.
        /// </summary>
        public static byte[] Slip(byte[] data)
        {
            int memorySize = 2 + data.Length;

            for (int i = 0; i < data.Length; ++i)
            {
                switch( data[i] )
                {
                    case DLE:
                    case SOH:
                    case EOT:
                        memorySize++;
                        break;
                }
            }

            byte[] result = new byte[memorySize];
            int resultOffset = 0;
            result[resultOffset++] = SOH;

            for (int i = 0; i < data.Length; ++i)
            {
                byte tmp = data[i];
                switch (tmp)
                {
                    case EOT:
                        result[resultOffset++] = DLE;
                        result[resultOffset++] = DLE_EOT;
                        break;

                    case SOH:
                        result[resultOffset++] = DLE;
                        result[resultOffset++] = DLE_SOH;
                        break;

                    case DLE:
                        result[resultOffset++] = DLE;
                        result[resultOffset++] = DLE_DLE;
                        break;

                    default:
                        result[resultOffset++] = data[i];
                        break;
                }
            }
            // Written at the last index, which equals resultOffset once every input byte has been
            // written.
            result[memorySize-1] = EOT;

            return result;
        }
    }
}
