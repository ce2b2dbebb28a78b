using System.Text;

namespace Nexus
{
    /// <summary>
    /// Standard CRC-32 (reflected polynomial 0xEDB88320), the same value as zip and
    /// SharpZipLib's Crc32.
    /// </summary>
    public class CRC32
    {
        private static readonly uint[] Table = BuildTable();

        public long GetCrc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }

        /// <summary>
        /// CRC-32 of the UTF-8 bytes of text, as an int: the marker the material controller writes
        /// with a delayed material update.
        /// </summary>
        public int GetGammaCrc32(string text)
        {
            return unchecked((int)GetCrc32(Encoding.UTF8.GetBytes(text)));
        }

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }
    }
}
