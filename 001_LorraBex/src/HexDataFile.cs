/*
 * Parses a .cyacd text image. The first line is a hex header carrying the silicon id, version and
 * checksum type, and every later line starting with ':' is one hex-encoded flash row. Rows are
 * grouped by array id in Rows, in file order, and each keeps its data and a checksum over that
 * data, which BootloaderHost compares with the device's value after programming. Each accepted row
 * also adds one to the total that GetTotalRowCount returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorraBex
{
    class HexDataFile
    {
        uint siliconId;
        uint siliconVersion;
        byte checkSumType;
        uint totalFlashRows;

        public class Row
        {
            public UInt16 RowId { get; set; }
            public byte[] RowData { get; set; }
            public byte CheckSum { get; set; }
        }

        public Dictionary<byte, List<Row>> Rows;

        public HexDataFile(String[] lines)
        {
            Rows = new Dictionary<byte, List<Row>>();
            for (int idx = 0; idx < lines.Length; idx++)
            {
                string line = lines[idx];
                if (idx == 0)
                {
                    ParseHeader(line);
                }
                else
                {
                    ParseRow(line);
                }
            }
        }

        public void ParseHeader(String Line)
        {
            using (var ms = new MemoryStream(StringToByteArray(Line)))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    // The bytes are reversed before BitConverter, so on a little-endian host the
                    // first byte in the file becomes the most significant.
                    siliconId = BitConverter.ToUInt32(br.ReadBytes(4).Reverse().ToArray(), 0);
                    siliconVersion = br.ReadByte();
                    checkSumType = br.ReadByte();
                }
            }
        }

        public uint GetTotalRowCount()
        {
            return totalFlashRows;
        }

        public void ParseRow(String Line)
        {
            // Lines that do not start with ':' are skipped without error.
            if (Line[0] == ':')
            {
                // The record after the colon is: array id (1 byte), row number (2, big-endian),
                // data length (2, big-endian), data, checksum (1).
                byte[] overallBuffer = StringToByteArray(Line.Substring(1));
                using (var ms = new MemoryStream(overallBuffer))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        byte arrayId = br.ReadByte();
                        UInt16 rowNum = BitConverter.ToUInt16(br.ReadBytes(2).Reverse().ToArray(), 0);
                        UInt16 dataLen = BitConverter.ToUInt16(br.ReadBytes(2).Reverse().ToArray(), 0);
                        byte[] data = br.ReadBytes(dataLen);
                        // ReadBytes returns fewer bytes when the line is shorter than dataLen
                        // claims, which is what this catches.
                        if (data.Length != dataLen)
                            throw new System.Exception(".cyacd file corrupted, inconsistent length");
                        byte checkSum = br.ReadByte();

                        // The record checksum covers every byte except itself, from the array id
                        // through the data.
                        byte[] workingData = new byte[overallBuffer.Length - 1];
                        Array.Copy(overallBuffer, workingData, overallBuffer.Length - 1);

                        // The cast keeps the low 8 bits of the 16-bit result; bytes summing to
                        // 0x105 give 0xFEFB, so 0xFB.
                        byte calcCheckSum = (byte)Utility.Sum2complementCheckSum(workingData);
                        if (checkSum != calcCheckSum)
                            throw new System.Exception(".cyacd file corrupted, check sum failure");

                        // This checksum covers the data only, which is what BootloaderHost.Program
                        // compares with the device's GetRowChecksum reply.
                        byte rowCheckSum = (byte)Utility.Sum2complementCheckSum(data);

                        if (Rows.ContainsKey(arrayId))
                        {
                            Rows[arrayId].Add(new Row()
                            {
                                RowId = rowNum,
                                RowData = data,
                                CheckSum = rowCheckSum
                            }
                            );
                        }
                        else
                        {
                            Rows.Add(arrayId, new List<Row>()
                            { new Row()
                                {
                                    RowId = rowNum,
                                    RowData = data,
                                    CheckSum = rowCheckSum
                                }
                            }
                            );
                        }
                        totalFlashRows++;
                    }
                }

            }
        }

        /// <summary>
        /// Converts hex digit pairs taken at even offsets, so "0A1F" gives {0x0A, 0x1F}; the input
        /// is expected to have an even length.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }
    }
}
