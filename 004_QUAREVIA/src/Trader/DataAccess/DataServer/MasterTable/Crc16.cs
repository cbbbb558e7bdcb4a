/*
 * Computes a reflected CRC-16 over length bytes starting at offset, XORing each byte into the low
 * end of the register and then shifting out eight bits; an empty range returns 0.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
    /// <summary>CRC-16 (polynomial 0x8005, reflected, initial value 0) of the master table buffers.</summary>
    internal static class Crc16
    {
        private const ushort POLYNOMIAL_REFLECTED = 0xA001;

        public static ushort Calc(byte[] buffer, uint offset, uint length)
        {
            ushort crc = 0;
            for (uint i = offset; i < offset + length; i++)
            {
                crc ^= buffer[i];
                // 0xA001 is 0x8005 with its bits reversed, and it is XORed in only when the bit
                // shifted out was 1.
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ POLYNOMIAL_REFLECTED) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
