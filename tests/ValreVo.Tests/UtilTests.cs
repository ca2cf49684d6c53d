/*
 * Pins the behaviour of the static Util helpers, namely wavelength colours, hex and byte
 * conversions, CRC, Unix time and typed value conversions, plus the stuff_ methods that load
 * placeholder values into Laser and MultiLaser. Every check calls a helper directly on literal
 * inputs, with no shared state.
 */
using System;
using System.Drawing;
using System.Net;
using System.Text;
using Xunit;

namespace ValreVo.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// The rows mark the band edges: 349 and 781 give black, 350 is already a dim violet and
        /// 740 a dimmed red, while 440 to 645 hit pure blue, cyan, green, yellow and red.
        /// </summary>
        [Theory]
        [InlineData(349, 0, 0, 0)]
        [InlineData(350, 76, 0, 76)]
        [InlineData(440, 0, 0, 255)]
        [InlineData(490, 0, 255, 255)]
        [InlineData(510, 0, 255, 0)]
        [InlineData(580, 255, 255, 0)]
        [InlineData(645, 255, 0, 0)]
        [InlineData(740, 166, 0, 0)]
        [InlineData(781, 0, 0, 0)]
        public void WavelengthColours(int wavelength, int red, int green, int blue)
        {
            Assert.Equal(Color.FromArgb(red, green, blue), Util.getColorFromWaveLength(wavelength));
        }

        [Fact]
        public void HexConversions()
        {
            // A 0x prefix and lower case are both accepted; an odd digit count or a non-hex
            // character throws ArgumentException.
            Assert.Equal(new byte[] { 0xE0, 0x98 }, Util.hex2bytes("0xE098"));
            Assert.Equal(new byte[] { 0xE0, 0x98 }, Util.hex2bytes("e098"));
            Assert.Throws<ArgumentException>(() => Util.hex2bytes("0xABC"));
            Assert.Throws<ArgumentException>(() => Util.hex2bytes("ZZ"));
            // The two ints after the array are offset and count, so bytes 1 and 2 give "0203";
            // with true each byte gets a " 0x" prefix; string2hex writes each character's byte
            // code, "Ja" giving 4A and 61.
            Assert.Equal("0203", Util.bytes2hex(new byte[] { 1, 2, 3, 4 }, 1, 2));
            Assert.Equal(" 0xAB 0x01", Util.bytes2hex(new byte[] { 0xAB, 0x01 }, true));
            Assert.Equal("4A61", Util.string2hex("Ja"));
        }

        [Fact]
        public void ByteConversions()
        {
            // BytesAreSame is false for a length mismatch as well as for a differing byte;
            // stripDecimal cuts rather than rounds, so "12.75" gives "12".
            Assert.Equal(new byte[] { 1, 2, 3 }, Util.CombineBytes(new byte[] { 1 }, new byte[] { 2, 3 }));
            Assert.True(Util.BytesAreSame(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(Util.BytesAreSame(new byte[] { 1, 2 }, new byte[] { 1, 3 }));
            Assert.False(Util.BytesAreSame(new byte[] { 1 }, new byte[] { 1, 2 }));
            Assert.Equal(new byte[] { 3, 2, 1 }, Util.ReverseBytes(new byte[] { 1, 2, 3 }));
            Assert.Equal("LP=1", Util.bytes2string(Util.string2bytes("LP=1")));
            Assert.Equal("12", Util.stripDecimal("12.75"));
        }

        [Fact]
        public void CrcOfTheCheckString()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // calcCRC takes a seed, buffer, offset and length; the second assert shows a run can
            // be split by passing the CRC of the first four bytes as the seed for the remaining
            // five.
            Assert.Equal(0x2189, Util.calcCRC(0, check, 0, check.Length));
            Assert.Equal(Util.calcCRC(Util.calcCRC(0, check, 0, 4), check, 4, 5), Util.calcCRC(0, check, 0, 9));
        }

        [Fact]
        public void UnixTimeThereAndBack()
        {
            // One day after the epoch is 86400 seconds; the second assert is a round trip through
            // UnixToTime.
            Assert.Equal(86400u, Util.TimeToUnix(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
            Assert.Equal(1700000000u, Util.TimeToUnix(Util.UnixToTime(1700000000)));
        }

        [Fact]
        public void TypedValuesAndBytes()
        {
            // Integers come out least significant byte first, so 0x01020304 gives 4,3,2,1. A
            // string starting with 0x is read as hex, other strings round-trip as text, and an
            // IPAddress is stored with its octets reversed. A double has no mapping, giving empty
            // bytes one way and null the other.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, Util.object2bytes(0x01020304));
            Assert.Equal(0x01020304, Util.bytes2object(new byte[] { 4, 3, 2, 1 }, typeof(int)));
            Assert.Equal((ushort)0xFFFE, Util.bytes2object(Util.object2bytes((ushort)0xFFFE), typeof(ushort)));
            Assert.Equal(new byte[] { 0x12 }, Util.object2bytes("0x12"));
            Assert.Equal("LE", Util.bytes2object(Util.object2bytes("LE"), typeof(string)));
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, Util.object2bytes(IPAddress.Parse("1.2.3.4")));
            Assert.Equal(IPAddress.Parse("1.2.3.4"), Util.bytes2object(new byte[] { 4, 3, 2, 1 }, typeof(IPAddress)));
            Assert.Equal(new byte[] { }, Util.object2bytes(1.5));
            Assert.Null(Util.bytes2object(new byte[] { 1 }, typeof(double)));
        }

        [Fact]
        public void ObjectToObjectAndString()
        {
            // Integer targets keep the bit pattern, so 65535 becomes -1 as a short and -1 becomes
            // uint.MaxValue; a hex string can become a byte array, and a double asked for as int
            // comes back unchanged.
            Assert.Equal((short)-1, Util.object2object((ushort)65535, typeof(short)));
            Assert.Equal(uint.MaxValue, Util.object2object(-1, typeof(uint)));
            Assert.Equal(long.MinValue, Util.object2object(0x8000000000000000UL, typeof(long)));
            Assert.Equal(new byte[] { 0xAB }, Util.object2object("AB", typeof(byte[])));
            Assert.Equal(1.5, Util.object2object(1.5, typeof(int)));

            // null prints as NULL, byte arrays as upper-case hex and a UTC DateTime as
            // year/month/day time followed by UTC.
            Assert.Equal("NULL", Util.object2string(null));
            Assert.Equal("AB01", Util.object2string(new byte[] { 0xAB, 0x01 }));
            Assert.Equal("1970/01/02 00:00:00 UTC", Util.object2string(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
            Assert.Equal("5", Util.object2string(5));
        }
    }

    /// <summary>
    /// Checks that stuffing overwrites fields with fixed placeholders, whatever they held before.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public void StuffingRestoresTheDefaults()
        {
            Laser laser = new Laser();
            // LaserID holds a full ?LI reply, yet the placeholders still win over it and over the
            // serial number set next.
            laser.LaserID = "1.?LI=VL1, 2, 488nm, 50mW, E";
            laser.SerialNum = "VL1";
            laser.Delay = 0;
            laser.stuff_Laser();
            Assert.Equal("VL12345678", laser.SerialNum);
            Assert.Equal("12345", laser.PartNum);
            Assert.Equal("000", laser.NominalWavelength);
            Assert.Equal("C", laser.Shape);
            Assert.Equal(1, laser.Delay);
            Assert.Equal("xxxxx", laser.FaultDesc);

            MultiLaser multiLaser = new MultiLaser();
            multiLaser.BPTemp = 20;
            multiLaser.TECOn = 1;
            multiLaser.SysFirmwareVersion2 = "2.0";
            // BPTemp and SysFirmwareVersion return to 30 and "0.00.00", while SysFirmwareVersion2
            // keeps "2.0".
            multiLaser.stuff_MultiLaser();
            Assert.Equal(30, multiLaser.BPTemp);
            Assert.Equal("0.00.00", multiLaser.SysFirmwareVersion);
            Assert.Equal(1, multiLaser.TECOn);
            Assert.Equal("2.0", multiLaser.SysFirmwareVersion2);
        }
    }
}
