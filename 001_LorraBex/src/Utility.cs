/*
 * Holds the filter dialog's event data and the checksum used for both .cyacd records and
 * bootloader packets.
 */
using System;
using System.Linq;

namespace LorraBex
{
    public class FilterArgs : EventArgs
    {
        public string Vid { get; set; }
        public string Pid { get; set; }
    }

    public static class Utility
    {
        public static UInt16 Sum2complementCheckSum(Byte[] data)
        {
            // Negates the byte sum modulo 65536, so a sum of 3 gives 0xFFFD.
            return (UInt16)((1 + ~data.Sum(x => x)) & 0xFFFF);
        }
    }
}
