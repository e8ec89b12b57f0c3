/*
 * Pins the CRC-16 routine to one expected value, and checks that its array and list overloads
 * agree on it.
 */
using System.Collections.Generic;
using System.Text;
using ChecksumLibrary;
using Xunit;

namespace Libraries.Tests
{
    public class ChecksumTests
    {
        [Fact]
        public void Crc16OfTheCheckStringAndBothOverloadsAgree()
        {
            // Offset 2 and count 9 skip the leading "xx", so only the nine digits are summed.
            byte[] data = Encoding.ASCII.GetBytes("xx123456789");

            Assert.Equal(0x31C3, CRC16_CCITT.ComputeChecksum(data, 2, 9));
            Assert.Equal(0x31C3, CRC16_CCITT.ComputeChecksum(new List<byte>(data), 2, 9));
        }
    }
}
