namespace LightNet
{
    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, initial and final value 0xFFFFFFFF)
    /// that the TCP client writes into each frame header. With useSeq the packet sequence byte is
    /// run through the register ahead of the body, so the result equals the plain CRC-32 of
    /// [seq, body...] and a frame replayed under another sequence fails the check.
    /// </summary>
    public static class CRC
    {
        static readonly uint[] m_Table = CreateTable();

        static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public static uint crc32(byte[] data, bool useSeq, byte seq)
        {
            uint crc = 0xFFFFFFFFu;
            if (useSeq)
                crc = m_Table[(crc ^ seq) & 0xFF] ^ (crc >> 8);
            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                    crc = m_Table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
