/*
 * Encodes and decodes SLIP-style frames for SlipCommunicationService. END closes a frame, and an
 * END or ESC byte in the payload is sent as ESC followed by ESC_END or ESC_ESC. Frames have no
 * start marker: Unslip takes the payload after the last END that comes before the final one.
 */
namespace Daldemex.WTN.Slip
{
    public class SLIPer
    {
        public const byte END       = 0xc0;
        public const byte ESC       = 0xdb;
        public const byte ESC_END   = 0xdc;
        public const byte ESC_ESC   = 0xdd;

        /// <summary>
        /// Requires the final byte of data[0..count) to be END, and otherwise throws
        /// IllegalSlipPacketException. It counts the payload bytes after the last earlier END,
        /// ignoring ESC, then decodes; for example, 01 DB DC DB DD C0 with count 6 yields 01 C0 DB.
        /// Decoding more bytes than were counted raises IndexOutOfRangeException, which
        /// SlipCommunicationService catches to drop the frame.
        /// </summary>
        public static byte[] Unslip(byte[] data, int count)
        {
            int headingSpaces = 0;
            int frameBeginning = 0;

            for (int i = 0; i < (count-1); i++)
            {
                if (data[i] == ESC)
                {
                    continue;
                }
                else if (data[i] == END)
                {
                    frameBeginning = i + 1;
                    headingSpaces = 0;
                }
                else
                {
                    headingSpaces++;
                }
            }
            if (data[count-1] != END) {
                throw new IllegalSlipPacketException(data);
            }

            byte[] result = new byte[headingSpaces];
            int resultCount= 0;

            for (int i = frameBeginning; i < (count - 1); i++)
            {
                if (data[i] == ESC)
                {
                    i++;
                    if (data[i] == ESC_END)
                    {
                        result[resultCount++] = END;
                    }
                    else if (data[i] == ESC_ESC)
                    {
                        result[resultCount++] = ESC;
                    }
                    else
                    {
                        // An ESC followed by any other byte yields that byte unchanged.
                        result[resultCount++] = data[i];
                    }
                }
                else
                {
                    result[resultCount++] = data[i];
                }
            }

            return result;
        }

        /// <summary>
        /// The length is the input plus one END plus one per END or ESC byte; for example, 01 C0 DB
        /// gives 1 + 3 + 2 = 6 bytes: 01 DB DC DB DD C0. No END is placed in front, and an empty
        /// input gives a lone END.
        /// </summary>
        public static byte[] Slip(byte[] data)
        {
            int memorySize = 1 + data.Length;

            for (int i = 0; i < data.Length; ++i)
            {
                if (data[i] == END || data[i] == ESC)
                {
                    memorySize++;
                }
            }

            byte[] result = new byte[memorySize];
            int resultOffset = 0;

            for (int i = 0; i < data.Length; ++i)
            {
                switch (data[i])
                {
                    case END:
                        // escape characters
                        result[resultOffset++] = ESC;
                        result[resultOffset++] = ESC_END;
                        break;

                    case ESC:
                        // escape esc characters
                        result[resultOffset++] = ESC;
                        result[resultOffset++] = ESC_ESC;
                        break;

                    default:
                        result[resultOffset++] = data[i];
                        break;
                }
            }

            result[memorySize-1] = END;

            return result;
        }
    }
}
