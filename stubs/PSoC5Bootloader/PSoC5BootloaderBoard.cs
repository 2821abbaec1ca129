// Stand-in for a PSoC5 board running its USB serial bootloader, which can't be had here. It
// implements LorraBex.IKxTransportBase in place of SerialTransport: it parses the request frames
// that BootloaderSession writes, keeps the programmed flash rows in memory and answers from them.
// Like a serial port, a Read hands back at most a few bytes, and times out when no reply waits.
using System;
using System.Collections.Generic;
using System.Linq;
using LorraBex;

namespace PSoC5Bootloader
{
    public class PSoC5BootloaderBoard : IKxTransportBase
    {
        const int MaxBytesPerRead = 3;
        const byte Success = 0x00, ErrData = 0x04, ErrCommand = 0x05,
            ErrChecksum = 0x08, ErrRow = 0x0A, ErrApp = 0x0C;

        readonly List<byte> request = new List<byte>();
        readonly Queue<byte> reply = new Queue<byte>();
        readonly List<byte> rowBuffer = new List<byte>();
        readonly Dictionary<(byte, ushort), byte[]> rows = new Dictionary<(byte, ushort), byte[]>();

        public uint SiliconId { get; set; } = 0x2E123069;
        public byte Revision { get; set; } = 0x00;
        public byte VersionMajor { get; set; } = 1;
        public byte VersionMinor { get; set; } = 30;
        public byte ArrayCount { get; set; } = 4;
        public ushort FirstRow { get; set; } = 0;
        public ushort LastRow { get; set; } = 255;
        public bool Connected { get; set; } = true;

        /// <summary>Programmed flash, keyed by array id and row id.</summary>
        public IReadOnlyDictionary<(byte, ushort), byte[]> Rows => rows;

        public bool IsConnected() => Connected;

        public void Flush() { }

        public void Write(byte[] buffer, int offset, int count)
        {
            request.AddRange(buffer.Skip(offset).Take(count));
            while (request.Count >= 4)
            {
                int frameLength = 4 + (request[2] | request[3] << 8) + 3;
                if (request.Count < frameLength)
                    return;
                byte[] frame = request.Take(frameLength).ToArray();
                request.RemoveRange(0, frameLength);
                Handle(frame);
            }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // An empty reply queue throws at once, with no waiting, whereas
            // System.IO.Ports.SerialPort.Read blocks until a byte arrives or its ReadTimeout
            // passes before throwing TimeoutException.
            if (reply.Count == 0)
                throw new TimeoutException("The board sent no reply.");
            int n = Math.Min(Math.Min(count, reply.Count), MaxBytesPerRead);
            for (int i = 0; i < n; i++)
                buffer[offset + i] = reply.Dequeue();
            return n;
        }

        static ushort Checksum(IEnumerable<byte> bytes) => (ushort)-bytes.Sum(b => b);

        void Handle(byte[] frame)
        {
            byte command = frame[1];
            byte[] payload = frame.Skip(4).Take(frame.Length - 7).ToArray();
            if (frame[0] != 0x01 || frame[frame.Length - 1] != 0x17)
                Answer(ErrData);
            else if (Checksum(frame.Take(frame.Length - 3)) != (frame[frame.Length - 3] | frame[frame.Length - 2] << 8))
                Answer(ErrChecksum);
            else if (command == 0x38)
                Answer(Success, BitConverter.GetBytes(SiliconId).Concat(new byte[] { Revision, VersionMinor, VersionMajor, 0 }));
            else if (command == 0x32)
                Answer(payload[0] < ArrayCount ? Success : ErrData,
                    payload[0] < ArrayCount ? BitConverter.GetBytes(FirstRow).Concat(BitConverter.GetBytes(LastRow)) : null);
            else if (command == 0x3C)
                MetaData();
            else if (command == 0x37)
            {
                rowBuffer.AddRange(payload);
                Answer(Success);
            }
            else if (command == 0x39)
                ProgramRow(payload);
            else if (command == 0x3A)
                VerifyRow(payload);
            else if (command == 0x31)
                Answer(Success, new byte[] { (byte)(rows.Count > 0 ? 1 : 0) });
            else if (command == 0x3B)
                rowBuffer.Clear(); // the board resets into the application and sends nothing
            else
                Answer(ErrCommand);
        }

        bool InRange(byte arrayId, ushort rowId) => arrayId < ArrayCount && rowId >= FirstRow && rowId <= LastRow;

        void ProgramRow(byte[] payload)
        {
            byte arrayId = payload[0];
            ushort rowId = (ushort)(payload[1] | payload[2] << 8);
            rowBuffer.AddRange(payload.Skip(3));
            if (InRange(arrayId, rowId))
                rows[(arrayId, rowId)] = rowBuffer.ToArray();
            rowBuffer.Clear();
            Answer(InRange(arrayId, rowId) ? Success : ErrRow);
        }

        void VerifyRow(byte[] payload)
        {
            ushort rowId = (ushort)(payload[1] | payload[2] << 8);
            if (rows.TryGetValue((payload[0], rowId), out byte[] data))
                Answer(Success, new byte[] { (byte)Checksum(data) });
            else
                Answer(ErrRow);
        }

        // The metadata is the first 56 of the last 64 bytes of the last array's last row.
        void MetaData()
        {
            if (rows.TryGetValue(((byte)(ArrayCount - 1), LastRow), out byte[] data) && data.Length >= 64)
                Answer(Success, data.Skip(data.Length - 64).Take(56));
            else
                Answer(ErrApp);
        }

        void Answer(byte status, IEnumerable<byte> data = null)
        {
            byte[] body = (data ?? Enumerable.Empty<byte>()).ToArray();
            List<byte> frame = new List<byte> { 0x01, status, (byte)body.Length, (byte)(body.Length >> 8) };
            frame.AddRange(body);
            ushort sum = Checksum(frame);
            frame.AddRange(new byte[] { (byte)sum, (byte)(sum >> 8), 0x17 });
            foreach (byte b in frame)
                reply.Enqueue(b);
        }
    }
}
