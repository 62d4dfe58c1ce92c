namespace JalveLor.Protocols.Seltedor
{
    /// <summary>
    /// CRC-8/MAXIM (reflected polynomial 0x31, init 0) over the frame bytes of the Seltedor
    /// protocols.
    /// </summary>
    public static class Checksum
    {
        /// <summary>
        /// Covers data[start] up to and including data[lastIndexInclusive]; bytes 12 01 80 give 0x4D.
        /// </summary>
        public static byte CalcCrc8(byte[] data, int start, int lastIndexInclusive)
        {
            byte crc = 0;
            for (var i = start; i <= lastIndexInclusive; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x01) != 0 ? (byte)((crc >> 1) ^ 0x8C) : (byte)(crc >> 1);
                }
            }

            return crc;
        }
    }
}
