namespace Daldemex.WTN.Utility
{
    /// <summary>
    /// Computes a 16-bit CRC over a part of a byte array. Rs485Command stores it in the last two
    /// bytes of a bus packet.
    /// </summary>
    public abstract class CRC16Calculator
    {
        public abstract ushort CalcCRC16(byte[] data, int offset, int count);
    }

    /// <summary>
    /// CRC-16/MODBUS, the CRC of RS485 bus devices: reflected polynomial 0xA001 (0x8005), seed
    /// 0xFFFF, no final XOR.
    /// </summary>
    public class DaldemexCRC16Calculator : CRC16Calculator
    {
        public override ushort CalcCRC16(byte[] data, int offset, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }

    /// <summary>
    /// The CRC of the MSP430 CRC module: CRC-CCITT, polynomial 0x1021, shifted MSB first from a
    /// seed. CFDefault is the module's default, seed 0xFFFF (CRC-16/CCITT-FALSE).
    /// </summary>
    public class CRC16CalculatorMsp430 : CRC16Calculator
    {
        public static readonly CRC16CalculatorMsp430 CFDefault = new CRC16CalculatorMsp430(0xFFFF);

        private readonly ushort _seed;

        public CRC16CalculatorMsp430(ushort seed)
        {
            _seed = seed;
        }

        public override ushort CalcCRC16(byte[] data, int offset, int count)
        {
            ushort crc = _seed;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
