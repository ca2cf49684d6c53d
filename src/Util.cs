using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Text;

namespace ValreVo
{
    /// <summary>
    /// Utility
    /// </summary>
    public class Util
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Util));

        /// <summary>
        /// Local time of the Unix epoch (time(NULL) equals zero)
        /// </summary>
        public static readonly DateTime UnixEpochLocal = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));

        /// <summary>
        /// UTC time when time(NULL) equals zero
        /// </summary>
        public static readonly DateTime UnixEpochUTC = TimeZone.CurrentTimeZone.ToUniversalTime(UnixEpochLocal);

        /// <summary>
        /// Newline string
        /// </summary>
        public static string nl = Environment.NewLine;

        /// <summary>
        /// Remove all decimal placed to right of left-most decimal seperator 
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        public static string stripDecimal(string inString)
        {
            // Only the part before the first '.' is kept; "12.75" gives "12" and ".5" gives an
            // empty string, with no rounding.
            Char[] delimiters = new Char[] { '.' };
            string[] subStrings = inString.Split(delimiters);
            return subStrings[0];
        }


        /// <summary>
        /// Display color to use for different wavelength Laser modules
        /// </summary>
        /// <param name="Wavelength"></param>
        /// <returns></returns>
        public static Color getColorFromWaveLength(int Wavelength)
        {
            double gamma = 1.00;
            int MaxIntensity = 255;
            double factor;
            double red, green, blue;

            if ((Wavelength >= 350) && (Wavelength <= 439))
            {
                // Each branch ramps one channel linearly across its band while the others are held
                // at 0 or 1, so adjacent bands meet with no jump in colour.
                red = -(Wavelength - 440.0) / (440.0 - 350.0);
                green = 0.0;
                // Below 440 nm red fades out linearly: 350 gives red 1.0, 395 gives 0.5, 439 gives
                // about 0.01, so the violet end shades from magenta toward pure blue.
                blue = 1.0;
            }
            else if ((Wavelength >= 440) && (Wavelength <= 489))
            {
                red = 0.0;
                green = (Wavelength - 440.0) / (490.0 - 440.0);
                blue = 1.0;
            }
            else if ((Wavelength >= 490) && (Wavelength <= 509))
            {
                red = 0.0;
                green = 1.0;
                blue = -(Wavelength - 510.0) / (510.0 - 490.0);
            }
            else if ((Wavelength >= 510) && (Wavelength <= 579))
            {
                red = (Wavelength - 510.0) / (580.0 - 510.0);
                green = 1.0;
                blue = 0.0;
            }
            else if ((Wavelength >= 580) && (Wavelength <= 644))
            {
                red = 1.0;
                // Green falls from 1.0 at 580 to about 0.015 at 644; for example 612 gives about
                // 0.51, an orange.
                green = -(Wavelength - 645.0) / (645.0 - 580.0);
                blue = 0.0;
            }
            else if ((Wavelength >= 645) && (Wavelength <= 780))
            {
                red = 1.0;
                green = 0.0;
                blue = 0.0;
            }
            else
            {
                // Anything outside 350 to 780, including zero and negative values, comes out
                // black.
                red = 0.0;
                green = 0.0;
                blue = 0.0;
            };

        

            // The intensity factor dims the ends of the range down to 0.3 so ultraviolet and deep
            // red modules look darker; 385 gives 0.3 + 0.7 * 35 / 70 = 0.65.
            if ((Wavelength >= 350) && (Wavelength <= 419))
            {
                factor = 0.3 + 0.7 * (Wavelength - 350.0) / (420.0 - 350.0);
            }
            else if ((Wavelength >= 420) && (Wavelength <= 700))
            {
                factor = 1.0;
            }
            else if ((Wavelength >= 701) && (Wavelength <= 780))
            {
                // At 701 the factor is about 0.99 and at 780 it is 0.3, which mirrors the ramp at
                // the blue end.
                factor = 0.3 + 0.7 * (780.0 - Wavelength) / (780.0 - 700.0);
            }
            else
            {
                factor = 0.0;
            };

            // With gamma 1.0 each channel is just 255 * channel * factor, rounded; 532 nm gives R
            // = round(255 * 22 / 70) = 80, G = 255, B = 0.
            int R = factorAdjust(red, factor, MaxIntensity, gamma);
            int G = factorAdjust(green, factor, MaxIntensity, gamma);
            int B = factorAdjust(blue, factor, MaxIntensity, gamma);

            return Color.FromArgb(R, G, B);

        }


        /// <summary>
        /// Color adjustment Helper function
        /// </summary>
        /// <param name="Color"></param>
        /// <param name="Factor"></param>
        /// <param name="IntensityMax"></param>
        /// <param name="Gamma"></param>
        /// <returns></returns>
        private static int factorAdjust(double Color, double Factor, int IntensityMax, double Gamma)
        {
            // A zero channel returns 0 directly, so Math.Pow is never asked to raise 0 to a power.
            if (Color == 0.0)
                return 0;
            else
                return (int)(Math.Round(IntensityMax * Math.Pow(Color * Factor, Gamma)));
        }


        /// <summary>
        /// Gets a sequence of bytes from a hex string. Handles hex Strings such as "0xE0980638426F6F6B73204A75" and "E0980638426F6F6B73204A75"
        /// </summary>
        /// <param name="hex">Hex String</param>
        /// <returns>Sequence of bytes</returns>
        public static byte[] hex2bytes(string hex)
        {
            // The input is upper-cased first, so the prefix check accepts both "0x" and "0X" and
            // the hex digits may be in either case.
            StringBuilder s = new StringBuilder(hex.ToUpper());
            // Input shorter than two characters throws IndexOutOfRangeException here rather than
            // ArgumentException.
            if (s[0].Equals('0') && s[1].Equals('X'))
            {
                s.Remove(0, 2);
            }

            // The length is checked after the prefix is removed, so "0xABC" is rejected because
            // three digits remain.
            if (s.Length % 2 != 0)
            {
                throw new ArgumentException("Invalid Hex String");
            }

            byte[] buffer = new byte[s.Length / 2];
            try
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    int startIndex = i * 2;
                    // Each pair of characters becomes one byte: "E098" gives 0xE0, 0x98.
                    buffer[i] = Convert.ToByte(s.ToString(startIndex, 2), 16);
                }
            }
            catch (FormatException e)
            {
                throw new ArgumentException("Invalid Hex String", e);
            }
            return buffer;
        }

        /// <summary>
        /// Converts a sequence of bytes to a Hex String
        /// </summary>
        /// <param name="bytes">bytes to be converted to a Hex string</param>
        /// <returns>Hex String</returns>
        public static string bytes2hex(byte[] bytes)
        {
            return bytes2hex(bytes, 0, bytes.Length);
        }

        public static string bytes2hex(byte[] bytes, bool prepend0x)
        {
            return bytes2hex(bytes, 0, bytes.Length, prepend0x);
        }

        public static string bytes2hex(byte[] bytes, int offset, int length)
        {
            return bytes2hex(bytes, offset, length, false);
        }

        public static string bytes2hex(byte[] bytes, int offset, int length, bool prepend0x)
        {
            if (bytes == null)
            {
                return string.Empty;
            }

            StringBuilder hexString = new StringBuilder();
            for (int counter = offset; counter < offset + length; counter++)
            {
                // With the prefix flag set each byte is written as " 0xNN", so the result begins
                // with a space.
                if (prepend0x)
                    hexString.Append(" 0x");
                hexString.Append(bytes[counter].ToString("X2"));
            }
            return hexString.ToString();
        }

        /// <summary>
        /// Combines two byte arrays into one.
        /// </summary>
        /// <param name="buffer1">first byte array to be appended</param>
        /// <param name="buffer2">Second byte array to be appended</param>
        /// <returns>Combined byte array</returns>
        public static byte[] CombineBytes(byte[] buffer1, byte[] buffer2)
        {
            // Both arrays must be non-null; the result holds buffer1 followed by buffer2.
            byte[] buffer3 = new byte[buffer1.Length + buffer2.Length];
            Buffer.BlockCopy(buffer1, 0, buffer3, 0, buffer1.Length);
            Buffer.BlockCopy(buffer2, 0, buffer3, buffer1.Length, buffer2.Length);
            return buffer3;
        }

        public static bool BytesAreSame(byte[] buf1, byte[] buf2)
        {
            // Arrays of different lengths are unequal; a null argument throws here.
            if (buf1.Length != buf2.Length)
            {
                return false;
            }
            for (int iList = 0; iList < buf1.Length; ++iList)
            {
                if (buf1[iList] != buf2[iList])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Return an array of bytes in reverse order.
        /// </summary>
        /// <param name="bytes">array of bytes</param>
        /// <returns></returns>
        public static byte[] ReverseBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }
            // The array passed in is reversed in place and returned, so the caller's copy changes
            // too.
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Converts from string to array of bytes.
        /// </summary>
        /// <param name="str">string</param>
        /// <returns>Array of bytes</returns>
        public static byte[] string2bytes(String str)
        {
            // Encoding.Default is the system ANSI code page, so the bytes depend on the machine's
            // regional settings.
            return System.Text.Encoding.Default.GetBytes(str);
        }

        /// <summary>
        /// Converts from array of bytes to string.
        /// </summary>
        /// <param name="bytes">Array of bytes</param>
        /// <returns>string </returns>
        public static string bytes2string(byte[] bytes)
        {
            return System.Text.Encoding.Default.GetString(bytes);
        }

        /// <summary>
        /// Converts from string to hex string
        /// </summary>
        /// <param name="str">string</param>
        /// <returns>A HEX string</returns>
        public static string string2hex(string str)
        {
            StringBuilder hex = new StringBuilder();
            char[] charValues = str.ToCharArray();

            foreach (char x in charValues)
            {
                // Each char is cast to a byte, which keeps only the low 8 bits, so characters
                // above U+00FF lose their high byte.
                hex.Append(((byte)x).ToString("X2"));
            }
            return hex.ToString();
        }

        /// <summary>
        /// Computes the CRC (Cyclic Redundancy Check) value for a specified array of bytes.
        /// This code uses the generator polynomial G(X) = x16+ x12+ x5+ 1 to compute the CRC of the data. 
        /// </summary>
        /// <param name="buffer">array of bytes</param>
        /// <param name="crc">Initial value</param>
        /// <param name="index">index of first byte from the array</param>
        /// <param name="length">Length of the buffer</param>
        /// <returns>CRC value</returns>
        public static UInt16 calcCRC(UInt16 crc, byte[] buffer, int index, int length)
        {
            // The running CRC is passed in, so a long buffer can be processed in pieces by feeding
            // each result into the next call.
            for (int i = 0; i < length; i++)
            {
                byte data = buffer[i + index];
                crc = calcCRC(crc, data);
            }

            return crc;
        }

        /// <summary>
        /// Computes the CRC (Cyclic Redundancy Check) value for a given byte.
        /// This code uses the generator polynomial G(X) = x16+ x12+ x5+ 1 to compute the CRC.   
        /// </summary>
        /// <param name="crc">initial value</param>
        /// <param name="data">byte to be computed</param>
        /// <returns>CRC value</returns>
        public static UInt16 calcCRC(UInt16 crc, byte data)
        {
            // This handles the byte one nibble at a time, low nibble first, using a 16-entry step
            // in place of a table; 0x1081 is the polynomial x^16 + x^12 + x^5 + 1 in its reflected
            // form, spread over one nibble.
            UInt16 temp = (UInt16)((crc ^ data) & 0xf);
            crc = (UInt16)((crc >> 4) ^ (temp * 0x1081));

            // The high nibble goes second; processing the nibbles in the other order gives a
            // different CRC.
            temp = (UInt16)((crc ^ (data >> 4)) & 0xf);
            crc = (UInt16)((crc >> 4) ^ (temp * 0x1081));

            return crc;
        }

        /// <summary>
        /// Returns DateTime using UNIX epoch
        /// </summary>
        /// <param name="time">DateTime - Typically DateTime.Now</param>
        /// <returns>Unix epoch as specified in time()</returns>
        public static UInt32 TimeToUnix(DateTime time)
        {
            // The cast to UInt32 truncates fractional seconds, and a time before 1970 gives a
            // negative total that does not convert to a meaningful value.
            return (UInt32)TimeZone.CurrentTimeZone.ToUniversalTime(time).Subtract(UnixEpochUTC).TotalSeconds;
        }

        /// <summary>
        ///  Returns DateTime from Unix Epoch
        /// </summary>
        /// <param name="xtime">integer, Unix time</param>
        /// <returns>Local time</returns>
        public static DateTime UnixToTime(UInt32 xtime)
        {
            // The result is in local time, which reverses TimeToUnix apart from the truncated
            // fractional seconds.
            return TimeZone.CurrentTimeZone.ToLocalTime(UnixEpochUTC.AddSeconds(xtime));
        }

        /// <summary>
        ///  Returns object converted from a byte array based on a type
        /// </summary>
        /// <param name="bytes">bytes</param>
        /// <param name="t">Type to convert to</param>
        /// <returns>converted object</returns>
        public static object bytes2object(byte[] bytes, Type t)
        {
            object value = null;

            if (bytes == null)
            {
                return value;
            }

            // The type is matched by its short Name, so any type sharing one of these names is
            // treated the same way, and unlisted types give null.
            switch (t.Name)
            {
                case "Byte":
                    // A single byte is read; an empty array throws.
                    value = bytes[0];
                    break;
                case "Byte[]":
                    value = bytes;
                    break;
                case "Int16":
                    // BitConverter uses the machine's byte order, which is little-endian on the
                    // supported platforms; the array must be long enough for the type.
                    value = BitConverter.ToInt16(bytes, 0);
                    break;
                case "UInt16":
                    value = BitConverter.ToUInt16(bytes, 0);
                    break;
                case "Int32":
                    value = BitConverter.ToInt32(bytes, 0);
                    break;
                case "UInt32":
                    value = BitConverter.ToUInt32(bytes, 0);
                    break;
                case "Int64":
                    value = BitConverter.ToInt64(bytes, 0);
                    break;
                case "UInt64":
                    value = BitConverter.ToUInt64(bytes, 0);
                    break;
                case "String":
                    // Strings are decoded with Encoding.Default, as object2bytes encodes them.
                    value = Encoding.Default.GetString(bytes);
                    break;
                case "Boolean":
                    value = BitConverter.ToBoolean(bytes, 0);
                    break;
                case "DateTime":
                    value = UnixToTime(BitConverter.ToUInt32(bytes, 0));
                    break;
                case "TimeSpan":
                    value = new TimeSpan(0, 0, (int)BitConverter.ToUInt32(bytes, 0));
                    break;
                case "IPAddress":
                    // A reversed copy of the caller's array builds the IPAddress, because
                    // addresses are stored in reverse byte order; object2bytes reverses them back.
                    byte[] address = (byte[])bytes.Clone();
                    Array.Reverse(address);
                    value = new IPAddress(address);
                    break;
                default:
                    value = null;
                    break;
            }

            return value;

        }

        /// <summary>
        /// Returns an array of bytes object value based on the type .
        /// </summary>
        /// <param name="value">object value to convert</param>
        /// <returns>array of bytes</returns>       
        public static byte[] object2bytes(Object value)
        {
            // A null value gives an empty array, and so do unlisted types.
            if (value == null)
            {
                return new byte[] { };
            }

            byte[] bytes;
            Type t = value.GetType();
            switch (t.Name)
            {
                case "Byte":
                    bytes = new byte[] { (byte)value };
                    break;
                case "Byte[]":
                    // The same array instance is returned, not a copy.
                    bytes = (byte[])value;
                    break;
                case "Int16":
                    bytes = BitConverter.GetBytes((Int16)value);
                    break;
                case "UInt16":
                    bytes = BitConverter.GetBytes((UInt16)value);
                    break;
                case "Int32":
                    bytes = BitConverter.GetBytes((Int32)value);
                    break;
                case "UInt32":
                    bytes = BitConverter.GetBytes((UInt32)value);
                    break;
                case "Int64":
                    bytes = BitConverter.GetBytes((Int64)value);
                    break;
                case "UInt64":
                    bytes = BitConverter.GetBytes((UInt64)value);
                    break;
                case "String":
                    // A string that starts with "0x" is read as hex, so the text "0x12" becomes
                    // the single byte 0x12 rather than four characters.
                    if (((string)value).ToUpper().StartsWith("0X"))
                        bytes = hex2bytes((string)value);
                    else
                        bytes = Encoding.Default.GetBytes((string)value);
                    break;
                case "Boolean":
                    bytes = BitConverter.GetBytes((Boolean)value);
                    break;
                case "DateTime":
                    bytes = BitConverter.GetBytes(TimeToUnix((DateTime)value));
                    break;
                case "TimeSpan":
                    // Fractional seconds are dropped and a negative span does not convert to a
                    // meaningful value.
                    bytes = BitConverter.GetBytes((UInt32)((TimeSpan)value).TotalSeconds);
                    break;
                case "IPAddress":
                    bytes = (value as IPAddress).GetAddressBytes();
                    Array.Reverse(bytes);
                    break;
                default:
                    bytes = new byte[] { };
                    break;
            }

            return bytes;

        }

        /// <summary>
        ///  Converts one object to another
        /// </summary>
        /// <param name="value">the value to convert</param>
        /// <param name="toType">the type to convert to</param>
        /// <returns>Object converted to the specified type.</returns>
        public static object object2object(Object value, Type toType)
        {
            // A null value throws here. Only a signed/unsigned pair of the same width is
            // reinterpreted bit for bit: UInt16 65535 becomes Int16 -1.
            string fromType = value.GetType().Name;

            switch (toType.Name)
            {
                case "Int16":
                    if (fromType == "UInt16")
                        return (short)(ushort)(value);
                    break;
                case "UInt16":
                    if (fromType == "Int16")
                        return (ushort)(short)(value);
                    break;
                case "Int32":
                    if (fromType == "UInt32")
                        return (int)(uint)(value);
                    break;
                case "UInt32":
                    if (fromType == "Int32")
                        return (uint)(int)(value);
                    break;
                case "Int64":
                    if (fromType == "UInt64")
                        return (long)(ulong)(value);
                    break;
                case "UInt64":
                    if (fromType == "Int64")
                        return (ulong)(long)(value);
                    break;
                case "String":
                    switch (fromType)
                    {
                        case "IPAddress":
                            return value.ToString();
                        case "Byte[]":
                            return bytes2hex(value as byte[]);
                    }
                    break;
                case "IPAddress":
                    switch (fromType)
                    {
                        case "String":
                            return IPAddress.Parse(value as string);
                    }
                    break;
                case "Byte[]":
                    switch (fromType)
                    {
                        case "String":
                            return hex2bytes(value as string);
                    }
                    break;
            }
            // A pair that is not listed returns the value unchanged, without converting it.
            return value;
        }

        /// <summary>
        /// Converts an object to a string.
        /// </summary>
        /// <param name="value">object</param>
        /// <returns>String representation of the object</returns>
        public static string object2string(object value)
        {
            if (value == null)
                return "NULL";

            string s;
            Type t = value.GetType();
            switch (t.Name)
            {
                case "Byte[]":
                    s = bytes2hex((byte[])value);
                    break;
                case "DateTime":
                    DateTime dt = (DateTime)value;
                    // Local and unspecified DateTimes are both treated as local time and shown in
                    // UTC, using '/' as the date separator.
                    s = dt.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss UTC");
                    break;
                case "Nullable":
                    s = "NULL";
                    break;
                default:
                    s = value.ToString();
                    break;
            };

            return s;
        }
    }
}
