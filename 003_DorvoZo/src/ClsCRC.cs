using System;
using System.IO;

namespace DorvoZo
{
    /// <summary>
    /// CRC-32 (IEEE) of a stream, as 8 upper-case hex digits.
    /// </summary>
    public class ClsCRC
    {
        private Stream stream;
        /// <summary>
        /// Built once on first use and then shared by all instances. A concurrent first call may
        /// build it twice, but both tables are identical.
        /// </summary>
        private static uint[] m_aTable = null;

        public ClsCRC(Stream stream)
        {
            this.stream = stream;
        }

        public string GetCrC(ClsCRC oCRC)
        {
            if (m_aTable == null)
            {
                uint[] aTable = new uint[256];
                for (uint i = 0; i < 256; i++)
                {
                    uint c = i;
                    for (int k = 0; k < 8; k++)
                    {
                        // Reflected form of the CRC-32 polynomial, processing the low bit first.
                        c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    }
                    aTable[i] = c;
                }
                m_aTable = aTable;
            }

            // Starts at all ones and is complemented on return, so an empty stream gives
            // "00000000".
            uint crc = 0xFFFFFFFF;
            byte[] buf = new byte[4096];
            int nRead;
            // Reads the stream of oCRC from its current position to the end. The stream is neither
            // rewound nor closed.
            while ((nRead = oCRC.stream.Read(buf, 0, buf.Length)) > 0)
            {
                for (int i = 0; i < nRead; i++)
                {
                    crc = m_aTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
                }
            }

            return (~crc).ToString("X8");
        }
    }
}
