/*
 * Static helpers that turn register and bitfield descriptions held as strings into numbers, byte
 * arrays and display strings. The bit extractors format a value as a zero-padded binary string and
 * slice it. The resolve* methods map size and order text to BitSize, Endian and byte counts, and
 * resolveRegisterAddressSize chains two of them. The three bitpos parsers share an
 * "access@token:token:..." format in which "x" marks an unused bit. Many methods log through
 * LogHelper.Instance and return a fallback such as 0, -1 or their input, and the Print* byte-array
 * methods reverse the caller's array in place on little-endian hosts.
 */
using EvKit.SensorInfrastructure.Logger;
using static EvKit.SensorInfrastructure.Values.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EvKit.SensorInfrastructure.Helpers
{
    public static class ConversionHelper
    {
        /// <summary>
        /// Reads a size-bit field starting startpos bits above the low end of a 16-character binary
        /// string, with the index counted from the left: "0000000000110100", size 3, startpos 2
        /// gives index 11, substring "101", result 5. A shorter string or a field that runs past
        /// bit 15 makes Substring throw.
        /// </summary>
        public static int StringBinaryInteger16ex(string binary, int size, int startpos)
        {
            var index = 16 - (startpos + size);
            var b = binary.Substring(index, size);
            return Convert.ToInt32(b, 2);
        }

        /// <summary>
        /// Returns bit number bitposition (0 = least significant) as 0 or 1 by indexing the
        /// 32-digit binary text from the left: currentValue 5 with bitposition 2 reads index 29,
        /// which is '1'. A bitposition above 31 gives a negative index and Substring throws.
        /// </summary>
        public static byte GetValue32(UInt32 currentValue, UInt32 mask, int bitposition)
        {
            var x = Convert.ToString(currentValue, 2).PadLeft(32, '0');
            var t = x.Substring(32 - bitposition - 1, 1);
            var ab = Convert.ToInt32(t, 2);
            var value = (byte)ab;
            return value;
        }

        /// <summary>
        /// Each value becomes two bytes in host order from BitConverter, and BIG_ENDIAN reverses
        /// each pair. On a little-endian host 0x1234 gives 34 12, or 12 34 with BIG_ENDIAN. The
        /// output is twice the length of the input.
        /// </summary>
        public static byte[] ConvertUShortToByteArray(UInt16[] buffer, Endian endian)
        {
            List<byte> l = new List<byte>();

            foreach (UInt16 t1 in buffer)
            {
                var x = BitConverter.GetBytes(t1);
                if (endian == Endian.BIG_ENDIAN)
                {
                    Array.Reverse(x);
                }
                l.AddRange(x);
            }
            return l.ToArray();
        }


        /// <summary>
        /// Parses base-2 text, and any character other than 0 or 1 throws FormatException.
        /// </summary>
        public static int binaryTouInt(string binary)
        {
            return Convert.ToInt32(binary, 2);
        }

        /// <summary>
        /// Same bit test as GetValue32 on 16-digit text: currentValue 0x8000 with bitposition 15
        /// reads index 0 and returns 1.
        /// </summary>
        public static byte GetValue16(int currentValue, int bitposition)
        {
            var x = Convert.ToString(currentValue, 2).PadLeft(16, '0');
            var t = x.Substring(16 - bitposition - 1, 1);
            var ab = Convert.ToInt32(t, 2);
            var value = (byte)ab;
            return value;
        }

        /// <summary>
        /// Parses decimal text only. TryParse leaves 0 on failure, so empty, unparsable and hex
        /// input such as "0x10" all give 0.
        /// </summary>
        public static UInt32 StringToUintAddress(string data)
        {
            if (String.IsNullOrEmpty(data))
                return 0;

            UInt32 address = 0;
            UInt32.TryParse(data, out address);

            return address;
        }

        /// <summary>
        /// A single byte is widened as is, and two bytes are read in host order by BitConverter.
        /// Empty or longer arrays are logged with className and give 0.
        /// </summary>
        public static UInt16 ByteArrayToUShort(byte[] data, string className)
        {
            if (data.Length == 0 || data.Length > 2)
            {
                LogHelper.Instance.PrintToAppErrorLog(String.Format("{0} data length is not supported data length {1} ", className, data.Length), Interfaces.LogMsgType.ERROR);
                return 0;
            }
            else if (data.Length == 1)
                return data[0];

            return BitConverter.ToUInt16(data, 0); ;
        }
        /// <summary>
        /// Gives the same result as StringToUintAddress: a decimal parse with 0 for empty or
        /// unparsable text.
        /// </summary>
        public static UInt32 stringToUIntAddress(string data, string size, string order)
        {
            if (String.IsNullOrEmpty(data))
                return 0;

            UInt32 address = 0;
            UInt32.TryParse(data, out address);

            return address;
        }

        /// <summary>
        /// Turns size text into a byte count through resolveRegisterBitSize and then
        /// resolveEndianRegisterBitSize: "16" gives BIT_16 and so 2, "24" gives 3, and empty text
        /// gives 1.
        /// </summary>
        public static int resolveRegisterAddressSize(string size)
        {
            if (String.IsNullOrEmpty(size))
                return sizeof(Byte);

            var bitSize = resolveRegisterBitSize(size);
            return resolveEndianRegisterBitSize(bitSize);
        }
        /// <summary>
        /// Takes the low-order bytes of registerAddress in host order, then reverses them when
        /// endian is LITTLE_ENDIAN. On a little-endian host, 0x123456 with BIT_24 becomes 56 34 12,
        /// which is reversed to 12 34 56. Only the BIT_24 branch writes into the bytelength-sized
        /// array, so bytelength must be at least 3 there or Array.Copy throws.
        /// </summary>
        public static Byte[] convertUintRegisterAddressToByteArray(uint registerAddress, int bytelength, BitSize bitSize, Endian endian)
        {
            Byte[] addr = new Byte[bytelength];

            if (bitSize == BitSize.BIT_8)
            {
                addr = new Byte[] { (Byte)registerAddress };
            }
            else if (bitSize == BitSize.BIT_16)
            {
                addr = BitConverter.GetBytes((UInt16)registerAddress);
            }
            else if (bitSize == BitSize.BIT_24)
            {
                byte[] temp = BitConverter.GetBytes(registerAddress);
                Array.Copy(temp, 0, addr, 0, 3);
            }
            else if (bitSize == BitSize.BIT_32)
            {
                addr = BitConverter.GetBytes(registerAddress);
            }

            if (endian == Endian.LITTLE_ENDIAN)
            {
                Array.Reverse(addr);
            }
            return addr;
        }
        /// <summary>
        /// The exact text "8" maps to BIT_8. Other text goes through Convert.ToInt16, so
        /// non-numeric text throws FormatException. The checks run in order, so 9–16 gives BIT_16,
        /// 17–24 gives BIT_24 and 25–32 gives BIT_32: "12" gives BIT_16 and "20" gives BIT_24.
        /// Values of 8 or less and values above 32, such as "40", fall to BIT_8.
        /// </summary>
        public static BitSize resolveRegisterBitSize(string size)
        {
            if (!String.IsNullOrWhiteSpace(size))
            {
                if (size.Equals("8"))
                    return BitSize.BIT_8;
                if (Convert.ToInt16(size) > 8 && Convert.ToInt16(size) <= 16)
                    return BitSize.BIT_16;
                if (Convert.ToInt16(size) > 8 && Convert.ToInt16(size) <= 24)
                    return BitSize.BIT_24;
                if (Convert.ToInt16(size) > 16 && Convert.ToInt16(size) <= 32)
                    return BitSize.BIT_32;
            }

            return BitSize.BIT_8;
        }

        /// <summary>
        /// Matches are exact and case-sensitive. Only "le" and "little-endian" give LITTLE_ENDIAN,
        /// while "be", blank text and variants such as "LE" give BIG_ENDIAN.
        /// </summary>
        public static Endian resolveEndian(string order)
        {
            if (!String.IsNullOrWhiteSpace(order))
            {
                if (order.Equals("be"))
                    return Endian.BIG_ENDIAN;
                if (order.Equals("le"))
                    return Endian.LITTLE_ENDIAN;

                if (order.Equals("little-endian"))
                    return Endian.LITTLE_ENDIAN;
            }

            return Endian.BIG_ENDIAN;
        }


        /// <summary>
        /// Byte count for each BitSize, with 3 for 24-bit. Any value not listed falls back to 1
        /// byte.
        /// </summary>
        public static int resolveEndianRegisterBitSize(BitSize bitSize)
        {
            switch (bitSize)
            {
                case BitSize.BIT_8:
                    return sizeof(Byte);

                case BitSize.BIT_16:
                    return sizeof(UInt16);

                case BitSize.BIT_24:
                    return 3;

                case BitSize.BIT_32:
                    return sizeof(UInt32);

                default:
                    return sizeof(Byte);
            }
        }

        /// <summary>
        /// Converts only when size is "8". Other sizes and blank data give 0. Parse failures such
        /// as "300" or "abc", and a null size, are caught, logged and give 0.
        /// </summary>
        public static byte StringToByte(string data, string size, string MainSyle = "")
        {
            try
            {
                if (string.IsNullOrWhiteSpace(data) || !size.Equals("8"))
                {
                    return 0;
                }
                var ret = byte.Parse(data);
                return ret;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConversionHelper::StringToByte", ex, Interfaces.LogMsgType.ERROR);
                return 0;
            }
        }

        /// <summary>
        /// Returns two bytes holding a UInt16 parsed from decimal text, in host order: "258" on a
        /// little-endian host gives 02 01. Empty data gives two zeros, and so does a "float" style
        /// with any size other than "16". Parse errors are not caught, so "70000" throws
        /// OverflowException.
        /// </summary>
        public static byte[] StringToExceptionByte(string data, string styleMain, string size)
        {
            byte[] b = new byte[2];

            if (string.IsNullOrEmpty(data))
                return b;

            if (styleMain.Equals("float"))
            {
                if (!size.Equals("16") || string.IsNullOrWhiteSpace(data))
                {
                    return b;
                }
            }
            var result = UInt16.Parse(data);
            byte[] tmp = new byte[sizeof(UInt16)];
            tmp = BitConverter.GetBytes(result);
            b[0] = tmp[0];
            b[1] = tmp[1];
            return b;
        }
        /// <summary>
        /// Returns four bytes. The "float" style parses a single-precision float with the current
        /// culture, and por reverses its bytes: "1" on a little-endian host gives 00 00 80 3F, or
        /// 3F 80 00 00 with por. Other styles parse an int. Blank data gives four zeros, and parse
        /// errors propagate.
        /// </summary>
        public static byte[] StringToExceptionByte32(string data, string styleMain, bool por = false)
        {
            byte[] b = new byte[sizeof(UInt32)];

            if (string.IsNullOrWhiteSpace(data))
                return b;

            if (styleMain.Equals("float"))
            {
                var t = float.Parse(data.ToString());
                b = BitConverter.GetBytes(t);
                if (por) Array.Reverse(b);
            }
            else
            {
                var t = int.Parse(data.ToString());
                b = BitConverter.GetBytes(t);
            }
            return b;
        }


        /// <summary>
        /// Returns whichever of name and doc is non-empty, returns one copy when they are equal,
        /// and otherwise returns name and doc on separate lines.
        /// </summary>
        public static string StringToDocPopUpMenu(string name, string doc)
        {
            if (String.IsNullOrEmpty(name) && String.IsNullOrEmpty(doc))
                return string.Empty;

            if (String.IsNullOrEmpty(doc))
                return name;
            if (String.IsNullOrEmpty(name))
                return doc;
            if (doc.Equals(name))
                return doc;

            return string.Join("\n", new string[] { name, doc });
        }


        #region LowLevel_Service_Functions

        public static void PrintHexBytes(byte b, string info = "")
        {
        }
        /// <summary>
        /// Fills b most significant bit first, with bit k of bin at index max-1-k: bin 5 with BIT_8
        /// fills "00000101". Every size except BIT_16 uses 8 bits.
        /// </summary>
        public static void PrintIntBinaryString(BitSize size, int bin)
        {
            char[] b;
            int i = 0;
            int max = 0;
            switch (size)
            {
                case BitSize.BIT_8:
                    b = new char[8];
                    i = 7;
                    max = 8;
                    break;
                case BitSize.BIT_16:
                    b = new char[16];
                    i = 15;
                    max = 16;
                    break;
                default:
                    b = new char[8];
                    i = 7;
                    max = 8;
                    break;
            }
            for (int bit = 0; bit < max; bit++, i--)
            {
                if ((bin & (1 << bit)) != 0)
                {
                    b[i] = '1';
                }
                else
                {
                    b[i] = '0';
                }
            }
        }

        #endregion

        /// <summary>
        /// LEFT shifts left, and any other type shifts right arithmetically: RIGHT, 0x30, 4 gives
        /// 3. C# uses only the low 5 bits of move, so a move of 33 acts as 1.
        /// </summary>
        public static int MakeBinaryShift(ShiftType type, int value, int move)
        {
            try
            {
                return (type == ShiftType.LEFT) ? value << move : value >> move;
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConversionHelper::MakeBinaryShift", e, Interfaces.LogMsgType.ERROR);
                return value;
            }
        }

        /// <summary>
        /// Reversing first on little-endian hosts prints a BitConverter array most significant byte
        /// first, 8 binary digits per byte: GetBytes((ushort)0x0102) prints "0000000100000010". The
        /// caller's array stays reversed afterwards.
        /// </summary>
        public static string PrintByteArrayToString(byte[] values)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(values);

            StringBuilder buffer = new StringBuilder();
            foreach (byte temp in values)
            {
                buffer.Append(Convert.ToString(temp, 2).PadLeft(8, '0'));
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Same byte order as PrintByteArrayToString, with two lowercase hex digits per byte:
        /// GetBytes((ushort)0x0102) prints "0102".
        /// </summary>
        public static string PrintByteArrayToHexString(byte[] values)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(values);

            StringBuilder hex = new StringBuilder(values.Length * 2);
            foreach (byte b in values)
                hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        /// <summary>
        /// After the reversal, two-byte and four-byte arrays are read back through BitConverter, so
        /// input given most significant byte first reads naturally: [01, 02] is reversed to [02,
        /// 01], which reads as 258. Three bytes go through ConvertToBinary24. Any other length
        /// prints only the first byte, and an empty array throws.
        /// </summary>
        public static string PrintByteArrayToStringInt(byte[] values)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(values);

            if (values.Length == 3)
            {
                var resp = ConvertToBinary24(values);
                return Convert.ToInt32(resp, 2).ToString();
            }
            else if (values.Length == 2)
                return BitConverter.ToUInt16(values, 0).ToString();
            else if (values.Length == 4)
                return BitConverter.ToUInt32(values, 0).ToString();
            return values[0].ToString();
        }

        /// <summary>
        /// Needs at least three bytes. On a little-endian host, [0A, 0B, 0C] is reversed to [0C,
        /// 0B, 0A], then indices 2, 1 and 0 are written, which gives the 24 bits of 0x0A0B0C. The
        /// array is left reversed.
        /// </summary>
        private static string ConvertToBinary24(byte[] values)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(values);
            string buffer = "";
            buffer = Convert.ToString(values[2], 2).PadLeft(8, '0') +
                Convert.ToString(values[1], 2).PadLeft(8, '0') +
                Convert.ToString(values[0], 2).PadLeft(8, '0'); ;
            return buffer;
        }

        /// <summary>
        /// On a little-endian host the mask bytes are reversed to most significant first. The
        /// result is the index of the last non-zero byte in that order, so it counts bytes from the
        /// high end: 0x0000FF00 gives 2, 0x000000FF gives 3, and a mask of 0 gives 0.
        /// </summary>
        public static int bitpos(UInt32 mask)
        {
            UInt32 n = mask;
            byte[] bytesOfInt32 = BitConverter.GetBytes(n);
            Array.Reverse(bytesOfInt32);
            int returnValue = 0;
            for (int i = 0; i < bytesOfInt32.Length; i++)
            {
                if (bytesOfInt32[i] != 0)
                {
                    returnValue = i;
                }

            }
            return returnValue;
        }

        /// <summary>
        /// Clears the mask bits and then ORs valueToAdd without masking it, so valueToAdd must
        /// already be shifted into place, and any of its bits outside the mask survive. Current
        /// 0xFF, mask 0x0F and value 0x05 give 0xF5.
        /// </summary>
        public static byte SetBitPattern(byte currentValue, byte valueToAdd, byte mask)
        {
            try
            {
                byte returnValue = (byte)(currentValue & ~mask);
                returnValue |= valueToAdd;
                PrintIntBinaryString(BitSize.BIT_8, Convert.ToInt32(returnValue));
                return returnValue;
            }
            catch (Exception e)
            {

                LogHelper.Instance.PrintToAppErrorLog("ConversionHelper::SetBitPattern", e, Interfaces.LogMsgType.ERROR);
                return currentValue;
            }
        }



        /// <summary>
        /// Masks first and then shifts the field down to bit 0: 0xB6 with mask 0x30 and count 4
        /// gives 0x30 and then 3. On an exception the unmasked currentValue is returned.
        /// </summary>
        public static int GetValue(byte currentValue, byte mask, int count)
        {
            try
            {
                byte returnValue = (byte)(currentValue & mask);
                int a = MakeBinaryShift(ShiftType.RIGHT, Convert.ToInt32(returnValue), count);
                PrintIntBinaryString(BitSize.BIT_8, a);
                return a;
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConversionHelper::GetValue", e, Interfaces.LogMsgType.ERROR);
                return currentValue;
            }
        }

        /// <summary>
        /// Reverses the whole array in place, so two bytes swap and longer arrays are fully
        /// reversed. A null target is logged and left unchanged.
        /// </summary>
        public static void Swap16(ref byte[] target)
        {
            try
            {
                Array.Reverse(target);
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConversionHelper::Swap16", e, Interfaces.LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Parses decimal text, and both blank and unparsable input fall back to 1 rather than 0.
        /// </summary>
        public static uint ConvertTouInt(string stringValue)
        {
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                uint value = 0;
                if (uint.TryParse(stringValue, out value))
                    return value;
            }
            return 1;
        }

        /// <summary>
        /// The fallback is -1, so the text "-1" and invalid text give the same result.
        /// </summary>
        public static int ConvertToInt(string stringValue)
        {
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                int value = -1;
                if (int.TryParse(stringValue, out value))
                    return value;
            }
            return -1;
        }

        /// <summary>
        /// A parseable stringValue wins, and a non-blank but unparsable one gives -1. With blank
        /// stringValue, bitpos must contain '@', or parts[1] throws, and at least one non-"x"
        /// token, because slicelength is a divisor. slicelength is ceil(non-x tokens / 8). Access 0
        /// takes the first Length/slicelength tokens, -1 takes the next 8, and -2 takes the rest.
        /// Each selected "x" becomes a 0 bit and every other token a 1 bit: "0@x:x:1:1:x:x:x:x" has
        /// 8 tokens and 2 set, so slicelength is 1, the bits are "00110000", and the mask is 48.
        /// </summary>
        public static int ConvertToIntMask(string stringValue, string bitpos)
        {
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                int value = -1;
                if (int.TryParse(stringValue, out value))
                    return value;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(bitpos))
                {
                    string[] parts = bitpos.Split(new char[] { '@' });
                    int accessValue = 0;
                    List<string> finalList = new List<string>();
                    List<string> xlist = new List<string>();
                    string binaryString = "";
                    int.TryParse(parts[0], out accessValue);
                    var shortArray = parts[1].Split(new char[] { ':' });
                    for (var x = 0; x < shortArray.Length; x++)
                    {
                        xlist.Add(shortArray[x].ToString());
                    }
                    var finalLength = shortArray.Length - CountOccurenceOfValue(xlist, "x");
                    int slicelength = (int)Math.Ceiling((decimal)finalLength / 8);
                    if (accessValue == 0)
                    {
                        for (var a = 0; a < shortArray.Length / slicelength; a++)
                        {
                            finalList.Add(shortArray[a].ToString());
                        }
                    }
                    else if (accessValue == -1)
                    {

                        for (var a = shortArray.Length / slicelength; a < (shortArray.Length / slicelength) + 8; a++)
                        {
                            finalList.Add(shortArray[a].ToString());
                        }
                    }
                    else if (accessValue == -2)
                    {
                        for (var a = (shortArray.Length / slicelength) + 8; a < shortArray.Length; a++)
                        {
                            finalList.Add(shortArray[a].ToString());
                        }
                    }


                    // Writes the selected tokens to the console.
                    Console.WriteLine(string.Join(":", finalList));

                    for (var z = 0; z < finalList.Count(); z++)
                    {
                        if (finalList.ElementAt(z) == "x")
                        {
                            binaryString += "0";
                        }
                        else
                        {
                            binaryString += "1";
                        }
                    }
                    int val = Convert.ToInt32(binaryString, 2);

                    return val;
                }
            }
            return -1;
        }
        /// <summary>
        /// Uses the same slice selection and mask build as ConvertToIntMask, truncates the mask to
        /// a byte, and returns the index of its lowest set bit. "0@x:x:1:1:x:x:x:x" gives mask 48,
        /// "00110000", which reversed is "00001100", so the result is 4. A mask with no set bits
        /// gives 0.
        /// </summary>
        public static int ConvertToIntBitStartPos(string stringValue, string bitpos)
        {
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                int value = -1;
                if (int.TryParse(stringValue, out value))
                    return value;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(bitpos))
                {
                    string[] parts = bitpos.Split(new char[] { '@' });
                    int accessValue = 0;
                    List<string> finalList = new List<string>();
                    List<string> xlist = new List<string>();
                    string binaryString = "";
                    int.TryParse(parts[0], out accessValue);
                    var shortArray = parts[1].Split(new char[] { ':' });
                    for (var x = 0; x < shortArray.Length; x++)
                    {
                        xlist.Add(shortArray[x].ToString());
                    }
                    var finalLength = shortArray.Length - CountOccurenceOfValue(xlist, "x");
                    int slicelength = (int)Math.Ceiling((decimal)finalLength / 8);
                    if (accessValue == 0)
                    {
                        for (var a = 0; a < shortArray.Length / slicelength; a++)
                        {
                            finalList.Add(shortArray[a].ToString());
                        }
                    }
                    else if (accessValue == -1)
                    {

                        for (var a = shortArray.Length / slicelength; a < (shortArray.Length / slicelength) + 8; a++)
                        {
                            finalList.Add(shortArray[a].ToString());
                        }
                    }
                    else if (accessValue == -2)
                    {
                        for (var a = (shortArray.Length / slicelength) + 8; a < shortArray.Length; a++)
                        {
                            finalList.Add(shortArray[a].ToString());
                        }
                    }

                    Console.WriteLine(string.Join(":", finalList));

                    for (var z = 0; z < finalList.Count(); z++)
                    {
                        if (finalList.ElementAt(z) == "x")
                        {
                            binaryString += "0";
                        }
                        else
                        {
                            binaryString += "1";
                        }
                    }
                    int val = Convert.ToInt32(binaryString, 2);
                    string res = ConvertToBinary((byte)val);

                    #region Calculation for BitStartPos
                    int bitstartPos = 0;
                    char[] charArray = res.ToCharArray();
                    Array.Reverse(charArray);
                    string res_reverse = new string(charArray);
                    for (int i = 0; i < res_reverse.Length; i++)
                    {
                        if (res_reverse.ElementAt(i) == '1')
                        {
                            bitstartPos = i;
                            break;
                        }
                    }
                    #endregion

                    return bitstartPos;
                }
            }
            return -1;
        }

        /// <summary>
        /// Ignores the access prefix and counts every token that is not "x": "0@x:x:1:1:x:x:x:x"
        /// gives 2. The -100 check drops only a token whose text is literally "-100".
        /// </summary>
        public static int ConvertToIntSize(string stringValue, string bitpos)
        {
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                int value = -1;
                if (int.TryParse(stringValue, out value))
                    return value;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(bitpos))
                {
                    string[] parts = bitpos.Split(new char[] { '@' });
                    var shortArray = parts[1].Split(new char[] { ':' });
                    List<string> xlist = new List<string>();

                    for (var x = 0; x < shortArray.Length; x++)
                    {
                        var value = ConvertToInt(shortArray[x]);
                        if (value != -100)
                        {
                            xlist.Add(shortArray[x].ToString());
                        }
                    }
                    var finalLength = xlist.Count() - CountOccurenceOfValue(xlist, "x");
                    return finalLength;
                }
            }
            return -1;
        }

        private static int CountOccurenceOfValue(List<string> list, string valueToFind)
        {
            // Counts exact, case-sensitive matches, so "X" is not counted as "x".
            return list.Where(temp => temp.Equals(valueToFind)).Count();
        }


        /// <summary>
        /// Eight binary digits with leading zeros: 5 gives "00000101".
        /// </summary>
        public static string ConvertToBinary(byte value)
        {
            string buffer = "";
            buffer += Convert.ToString(value, 2).PadLeft(8, '0');
            return buffer;
        }

        /// <summary>
        /// The firmware flag gives lowercase hex with no separators, so [0A, 1B] gives "0a1b".
        /// Otherwise the result is uppercase hex with colons, "0A:1B". Empty or null input gives
        /// "", and null is also logged.
        /// </summary>
        public static string ByteArrayToString(byte[] value, bool isFirmwareVersionRequest)
        {
            StringBuilder b;
            try
            {
                b = new StringBuilder(value.Length * 2);
                if (isFirmwareVersionRequest)
                {
                    foreach (byte a1 in value)
                        b.AppendFormat("{0:x2}", a1);

                    return b.ToString();
                }
                foreach (byte a1 in value)
                    b.AppendFormat("{0:x2}:", a1);

                return b.ToString().ToUpper().TrimEnd(':'); ;
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConversionHelper::ByteArrayToString", e, Interfaces.LogMsgType.ERROR);
                return "";
            }
        }

        /// <summary>
        /// Reads an 8-character binary string with the index counted from the left: "10110110",
        /// size 2, startpos 4 gives index 2, substring "11", result 3.
        /// </summary>
        public static int StringBinaryInteger(string binary, int size, int startpos)
        {
            var _main = 8 - startpos - size;
            var main = binary.Substring(_main, size);
            return Convert.ToInt32(main, 2);
        }

        /// <summary>
        /// The 32-character form of StringBinaryInteger. startpos + size must not exceed 32.
        /// </summary>
        public static int StringBinaryInteger32(string binary, int size, int startpos)
        {
            var _main = 32 - startpos - size;
            var main = binary.Substring(_main, size);
            return Convert.ToInt32(main, 2);
        }

        /// <summary>
        /// Same arithmetic as StringBinaryInteger16ex on a 16-character string.
        /// </summary>
        public static int StringBinaryInteger16(string binary, int size, int startpos)
        {
            var _main = 16 - (size + startpos);
            var main = binary.Substring(_main, size);
            return Convert.ToInt32(main, 2);
        }
        public static bool byteArrayCompare(byte[] a1, byte[] a2)
        {
            // Compares the arrays element by element. Two nulls are equal, a null and an array are
            // not, and arrays of different lengths are not equal.
            return StructuralComparisons.StructuralEqualityComparer.Equals(a1, a2);
        }
    }
}
