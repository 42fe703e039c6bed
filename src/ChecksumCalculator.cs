namespace MineNo
{
    /// <summary>
    /// Represents a way to get a checksum from an EEPROM data block.
    /// </summary>
    public static class ChecksumCalculator
    {
        /// <summary>
        /// Calculates checksum as a sum of WORDs. Accepts data block and index and length of data within block.
        /// </summary>
        /// <param name="data_block">Source data sequence.</param>
        /// <param name="index">Beginning index for data.</param>
        /// <param name="length">Length of data.</param>
        /// <returns>Checksum, adjusted to 16 LSB.</returns>
        public static ushort GetChecksum(ushort[] data_block, ushort index, ushort length)
        {
            // The sum is kept in a ushort, so it wraps modulo 0x10000: 0xFFFF + 0x0002 gives
            // 0x0001.
            ushort checksum = 0;

            // A length of 0 returns 0; indexes past the end of data_block throw
            // IndexOutOfRangeException.
            for (ushort data_ptr = 0; data_ptr != length; ++data_ptr)
            {
                checksum += data_block[data_ptr + index];
            }

            checksum &= 0xffff;

            return checksum;
        }
    }
}
