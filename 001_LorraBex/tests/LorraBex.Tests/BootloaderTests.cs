/*
 * Tests the bootloader code end to end against a PSoC5BootloaderBoard standing in for the device
 * behind IKxTransportBase. Line builds .cyacd row text that HexDataFile parses. BootloaderSession
 * then writes each parsed row to the board, and the test reads the board's stored rows and
 * checksums back. Other tests feed corrupt image lines, a reply with a wrong checksum and a
 * disconnected link, and expect exceptions. Recorder sits between session and board and captures
 * the exact bytes of one program-row frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PSoC5Bootloader;
using Xunit;

namespace LorraBex.Tests
{
    public class BootloaderTests
    {
        const string Header = "2E1230690000";

        // One .cyacd row line: array, row and length big-endian, data, two's-complement checksum.
        static string Line(byte arrayId, ushort rowId, byte[] data, int lengthField = -1)
        {
            // A negative lengthField means the length field uses the real data count. The
            // inconsistent-length test passes 64 here while carrying only 10 bytes.
            int length = lengthField < 0 ? data.Length : lengthField;
            List<byte> bytes = new List<byte> { arrayId, (byte)(rowId >> 8), (byte)rowId, (byte)(length >> 8), (byte)length };
            bytes.AddRange(data);
            // The byte sum is negated and only its low byte is kept, so all bytes of the line add
            // up to 0 mod 256. For example, 01 02 sums to 3 and gets FD.
            bytes.Add((byte)-bytes.Sum(b => b));
            return ":" + Convert.ToHexString(bytes.ToArray());
        }

        /// <summary>
        /// Each byte is i*7+seed, wrapped to a byte. A different seed per row makes every row's
        /// data differ, so a row written to the wrong place is caught.
        /// </summary>
        static byte[] Data(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();

        [Fact]
        public void ProgramsEveryRowOfTheImage()
        {
            HexDataFile image = new HexDataFile(new[]
            {
                Header,
                Line(0, 0x10, Data(64, 1)),
                Line(0, 0x11, Data(64, 2)),
                Line(1, 0x0102, Data(50, 3)), // a multiple of 25: program-row carries no data
            });
            // GetFlashSize must report this LastRow, and the rows used below lie under it.
            PSoC5BootloaderBoard board = new PSoC5BootloaderBoard { LastRow = 0x1FF };
            BootloaderSession session = new BootloaderSession(board);

            PSOC5BootloaderEnterResp enter = session.EnterBootloader();
            Assert.Equal(board.SiliconId, enter.JtagId);
            Assert.Equal(board.VersionMajor, enter.BootloaderComponentVersion.Major);
            PSOC5BootloaderGetFlashSizeResp flash = session.GetFlashSize(1);
            Assert.Equal((0, 0x1FF), (flash.FirstRow, flash.LastRow));

            foreach (KeyValuePair<byte, List<HexDataFile.Row>> array in image.Rows)
                foreach (HexDataFile.Row row in array.Value)
                    session.Program(array.Key, row.RowId, row.RowData, 0x19);

            Assert.Equal(3u, image.GetTotalRowCount());
            Assert.Equal(3, board.Rows.Count);
            foreach (KeyValuePair<byte, List<HexDataFile.Row>> array in image.Rows)
                foreach (HexDataFile.Row row in array.Value)
                {
                    // The board keys its stored rows by (array, row), so a mix-up of array ids
                    // fails here even where row ids repeat.
                    Assert.Equal(row.RowData, board.Rows[(array.Key, row.RowId)]);
                    Assert.Equal(row.CheckSum, session.GetRowChecksum(array.Key, row.RowId).CheckSum);
                }
            Assert.NotEqual(0, session.GetApplicationChecksum().CheckSum);
        }

        [Fact]
        public void CorruptImageLinesAreRejected()
        {
            string badChecksum = Line(0, 1, Data(64, 1));
            // The last two hex digits are the checksum byte, and they are overwritten with 00.
            badChecksum = badChecksum.Substring(0, badChecksum.Length - 2) + "00";
            Exception e = Assert.Throws<Exception>(() => new HexDataFile(new[] { Header, badChecksum }));
            Assert.Contains("check sum failure", e.Message);

            e = Assert.Throws<Exception>(() => new HexDataFile(new[] { Header, Line(0, 1, Data(10, 1), 64) }));
            Assert.Contains("inconsistent length", e.Message);
        }

        [Fact]
        public void BadReplyOrClosedLinkStopsTheSession()
        {
            // start, status, length 1, data 0x5A, checksum that should be 0xFFA4, end
            byte[] reply = { 0x01, 0x00, 0x01, 0x00, 0x5A, 0x00, 0x00, 0x17 };
            // The checksum field holds 0000, which does not match the frame.
            Exception e = Assert.Throws<Exception>(() => new PSOC5BootloaderCheckSumResp().Deserialize(reply));
            Assert.Contains("check sum failure", e.Message);

            // With Connected false, the link reports it is not connected before any bytes move.
            BootloaderSession session = new BootloaderSession(new PSoC5BootloaderBoard { Connected = false });
            e = Assert.Throws<Exception>(() => session.EnterBootloader());
            Assert.Equal(Properties.Resources.ConnectionFailStr, e.Message);
            // Without this, an empty resource string would let the equality check above pass
            // without proving the message was raised.
            Assert.False(string.IsNullOrEmpty(e.Message));
        }

        /// <summary>
        /// Copies every byte the session writes before passing it on to a real board, so replies
        /// still arrive.
        /// </summary>
        class Recorder : IKxTransportBase
        {
            public readonly List<byte> Sent = new List<byte>();
            readonly IKxTransportBase board = new PSoC5BootloaderBoard { LastRow = 0x1FF };
            public int Read(byte[] buffer, int offset, int count) => board.Read(buffer, offset, count);
            public void Write(byte[] buffer, int offset, int count)
            {
                Sent.AddRange(buffer.Skip(offset).Take(count));
                board.Write(buffer, offset, count);
            }
            public bool IsConnected() => true;
            public void Flush() { }
        }

        [Fact]
        public void ProgramRowFrameHasTheBootloaderLayout()
        {
            Recorder link = new Recorder();
            // In the expected frame the length is 05 00, little-endian, counting array 1, row 2
            // and data 2. The row 0x0102 goes out low byte first, as 02 01.
            new BootloaderSession(link).Program(0x01, 0x0102, new byte[] { 0xAA, 0xBB }, 0x19);

            // 01+39+05+00+01+02+01+AA+BB = 0x1A8; two's complement 0xFE58, little-endian.
            Assert.Equal(new byte[] { 0x01, 0x39, 0x05, 0x00, 0x01, 0x02, 0x01, 0xAA, 0xBB, 0x58, 0xFE, 0x17 }, link.Sent.ToArray());
        }
    }
}
