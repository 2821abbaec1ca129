using System;
using System.Linq;
using EvKit;

namespace Connection
{
    /// <summary>
    /// The check values of the sensor bus frames (WPF-free, so the tests compile it in by link).
    /// </summary>
    public static partial class ConnectionInterface
    {
        /// <summary>
        /// Each byte with its bit order reversed: 0x01 becomes 0x80, 0x0F becomes 0xF0.
        /// </summary>
        public static readonly byte[] REFLECT_BIT_ORDER_TABLE = Enumerable.Range(0, 256)
            .Select(b => (byte)Enumerable.Range(0, 8).Sum(i => ((b >> i) & 1) << (7 - i))).ToArray();

        /// <summary>
        /// CRC-8 with the polynomial given with or without its x^8 term (0x131 and 0x31 are the
        /// same), the initial value and the bit order ("msb", or "lsb" for reflected input and
        /// output). A board-config crc object, when given, sets all of them instead.
        /// </summary>
        public static int CalculateCrc8(byte[] data, int poly, int init, string bitOrder, CRC crcData = null)
        {
            bool lsb = bitOrder == "lsb";
            return crcData == null ? Crc(data, 8, poly, init, lsb, lsb, 0) : Crc(data, 8, crcData);
        }

        /// <summary>
        /// CRC-16 (the UART frames use poly 0x8005, init 0), or the board-config crc object's
        /// parameters when one is given. The two bytes come low byte first when littleEndian is
        /// set, else high byte first.
        /// </summary>
        public static byte[] CalculateCrc16(byte[] data, int poly, int init, CRC crcData, bool littleEndian)
        {
            int crc = crcData == null ? Crc(data, 16, poly, init, false, false, 0) : Crc(data, 16, crcData);
            return littleEndian ? new[] { (byte)crc, (byte)(crc >> 8) } : new[] { (byte)(crc >> 8), (byte)crc };
        }

        /// <summary>
        /// The check byte of a protocol-15 transfer: the bitwise XNOR of bus line and data.
        /// </summary>
        public static int xnorErrorDetection(byte busLine, byte value) => ~(busLine ^ value) & 0xFF;

        private static int Crc(byte[] data, int width, CRC c) =>
            Crc(data, width, Hex(c.Polynomial), Hex(c.Initial_value), c.Reflect_input, c.Reflect_output, Hex(c.Xor_output));

        private static int Hex(string value) => string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value, 16);

        private static int Crc(byte[] data, int width, int poly, int init, bool reflectIn, bool reflectOut, int xorOut)
        {
            int mask = (1 << width) - 1, top = 1 << (width - 1), crc = init & mask;
            foreach (byte b in data)
            {
                crc ^= (reflectIn ? REFLECT_BIT_ORDER_TABLE[b] : b) << (width - 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = ((crc & top) != 0 ? (crc << 1) ^ poly : crc << 1) & mask;
                }
            }
            if (reflectOut)
            {
                crc = width == 8 ? REFLECT_BIT_ORDER_TABLE[crc] : (REFLECT_BIT_ORDER_TABLE[crc & 0xFF] << 8) | REFLECT_BIT_ORDER_TABLE[crc >> 8];
            }
            return (crc ^ xorOut) & mask;
        }
    }
}
