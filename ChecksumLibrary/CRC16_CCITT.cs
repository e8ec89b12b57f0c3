/*
 * Computes a 16-bit CRC over a byte range with a table-driven algorithm that works from the most
 * significant bit first. A static constructor fills a 256-entry table once, and each
 * ComputeChecksum overload starts the register at zero and folds in one byte per table lookup. The
 * byte-array result can also be returned as two bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ChecksumLibrary
{
    public class CRC16_CCITT
    {
        static ushort[] _table;

        static CRC16_CCITT()
        {
            ushort poly = 4129;
            _table = new ushort[256];

            for (int i = 0; i < _table.Length; ++i)
            {
                ushort temp, a;
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    // Shifts byte i through the register top bit first; for example, i=1 reaches
                    // the top bit only at j=7, so _table[1] equals poly, 4129.
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                _table[i] = temp;
            }
        }

        public static ushort ComputeChecksum(byte[] buffer, int offset, int count)
        {
            ushort crc = 0;

            for (int i = 0; i < count; ++i)
            {
                // Because & binds before ^, this is (crc >> 8) ^ byte, which always falls in
                // 0..255.
                int index = (crc >> 8 ^ 0xff & (buffer[i + offset]));
                crc = (ushort)((crc << 8) ^ _table[index]);
            }

            return crc;
        }

        public static ushort ComputeChecksum(List<byte> buffer, int offset, int count)
        {
            ushort crc = 0;

            for (int i = 0; i < count; ++i)
            {
                int index = (crc >> 8 ^ 0xff & (buffer[i + offset]));
                crc = (ushort)((crc << 8) ^ _table[index]);
            }

            return crc;
        }

        public static byte[] ComputeChecksumBytes(byte[] buffer, int offset, int count)
        {
            // The order of the two bytes follows BitConverter.IsLittleEndian.
            return BitConverter.GetBytes(ComputeChecksum(buffer, offset, count));
        }
    }
}
