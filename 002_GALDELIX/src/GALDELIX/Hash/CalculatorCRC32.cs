/*
 * Computes CRC-32 with a 256-entry lookup table built once for the type. Each instance keeps a
 * running register that starts at all ones, so UpdateCRC can be called on successive pieces and
 * CRC32 read at the end. S_CalculateCRC32 does both steps for a single block.
 */
namespace GALDELIX.Hash
{
    /// <summary>CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320), whole blocks or piece by piece.</summary>
    internal class CalculatorCRC32
    {
        private static readonly uint[] S_Table = MakeTable();
        private uint m_Crc = 0xFFFFFFFFu;

        private static uint[] MakeTable()
        {
            uint[] t = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                // Each table entry is its index byte run through eight steps of the reflected
                // algorithm: shift right, and xor in the polynomial when the bit shifted out is 1.
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[i] = c;
            }
            return t;
        }

        public void UpdateCRC(byte[] buf, int offset, int count)
        {
            // Each byte needs one table lookup: the low byte of register xor input selects an
            // entry, and that entry is xored into the register shifted right by 8.
            for (int i = offset; i < offset + count; i++) m_Crc = S_Table[(m_Crc ^ buf[i]) & 0xFF] ^ (m_Crc >> 8);
        }

        /// <summary>
        /// The result is the register xored with all ones; reading it does not change the register,
        /// so more data can still be added afterwards.
        /// </summary>
        public uint CRC32 { get { return m_Crc ^ 0xFFFFFFFFu; } }

        public static uint S_CalculateCRC32(byte[] buf, int offset, int count)
        {
            CalculatorCRC32 c = new CalculatorCRC32();
            c.UpdateCRC(buf, offset, count);
            return c.CRC32;
        }
    }
}
