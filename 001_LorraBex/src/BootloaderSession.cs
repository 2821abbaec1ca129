/*
 * Frames bootloader commands, sends them over an IKxTransportBase and reads back replies whose
 * length is given in their header. Each command method fills a request with start byte 0x01, its
 * command code, payload length and end byte 0x17, serializes it, passes it through SendAndReceive
 * and deserializes the reply into the matching response type. Program cuts a row into pieces with
 * the Split extension: all but the last go out as data-only commands, and the last goes out as a
 * program-row command that carries the array and row id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorraBex
{
    public static class Extensions
    {
        /// <summary>
        /// Yields Length / size + 1 slices of up to size elements; 60 elements with size 25 give
        /// slices of 25, 25 and 10. Each slice is a lazy Skip/Take over arr that is evaluated again
        /// each time it is enumerated.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Split<T>(this T[] arr, int size)
        {
            for (var i = 0; i < arr.Length / size + 1; i++)
            {
                yield return arr.Skip(i * size).Take(size);
            }
        }
    }
    class BootloaderSession
    {
        IKxTransportBase transport;

        public BootloaderSession(IKxTransportBase transport)
        {
            this.transport = transport;
        }

        /// <summary>
        /// Reads the reply in two stages: first the 4-byte header, whose last two bytes hold the
        /// payload length, then the payload plus 3 bytes for the 2-byte checksum and the end byte.
        /// A header 01 00 08 00 gives an 8-byte payload and a 15-byte buffer. Both stages loop
        /// because the transport may return fewer bytes than asked for.
        /// </summary>
        public byte[] SendAndReceive(byte[] data, bool read = true)
        { 
            if (!transport.IsConnected()) throw new System.Exception(Properties.Resources.ConnectionFailStr);
            transport.Write(data, 0, data.Length);
            if (read)
            {
                byte[] retData = new byte[4];
                int len = transport.Read(retData, 0, retData.Length);
                if (len < 4)
                {
                    while (len != retData.Length)
                    {
                        len += transport.Read(retData, len, retData.Length - len);
                    }
                }

                // Low byte first, so bytes 08 00 give a length of 8.
                UInt16 contentLen = (UInt16)(retData[2] | (retData[3] << 8));
                // Resizing keeps the 4 header bytes already read at the front, so the payload is
                // read in after them at offset 4.
                Array.Resize(ref retData, contentLen + 4 + 3);
                if (!transport.IsConnected()) throw new System.Exception(Properties.Resources.ConnectionFailStr);
                len += transport.Read(retData, 4, (int)contentLen + 3);

                if (len != (4 + contentLen + 3))
                {
                    while (len != retData.Length)
                    {
                        len += transport.Read(retData, len, retData.Length - len);
                    }
                }
                return retData;
            }
            // With read false nothing is read from the transport and null is returned.
            return null;
        }

        public PSOC5BootloaderEnterResp EnterBootloader()
        {
            PSOC5BootloaderEnterReq request = new PSOC5BootloaderEnterReq()
            {
                StartOfPacket = 0x01,
                Command = 0x38,
                Length = 0x0000,
                SecurityKey = null,
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            PSOC5BootloaderEnterResp response = new PSOC5BootloaderEnterResp();
            response.Deserialize(retData);
            return response;
        }

        public void ExitBootloader()
        {
            PSOC5BootloaderExitReq request = new PSOC5BootloaderExitReq()
            {
                StartOfPacket = 0x01,
                Command = 0x3B,
                Length = 0x0000,
                EndOfPacket = 0x17
            };
            // Sent with read false, so no reply is awaited and retData is null.
            var retData = SendAndReceive(request.Serialize(), false);
        }

        public PSOC5BootloaderGetFlashSizeResp GetFlashSize(byte ArrayId)
        {
            PSOC5BootloaderGetFlashSizeReq request = new PSOC5BootloaderGetFlashSizeReq()
            {
                StartOfPacket = 0x01,
                Command = 0x32,
                Length = 0x0001,
                FlashArrayId = ArrayId,
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            PSOC5BootloaderGetFlashSizeResp response = new PSOC5BootloaderGetFlashSizeResp();
            response.Deserialize(retData);
            return response;
        }

        public PSOC5BootloaderGetMetaDataResp GetMetaData(byte ApplicationId = 0)
        {
            PSOC5BootloaderGetMetaDataReq request = new PSOC5BootloaderGetMetaDataReq()
            {
                StartOfPacket = 0x01,
                Command = 0x3C,
                Length = 0x0001,
                ApplicationId = ApplicationId,
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            PSOC5BootloaderGetMetaDataResp response = new PSOC5BootloaderGetMetaDataResp();
            response.Deserialize(retData);
            return response;
        }

        PSOC5BootloaderGenericResp SendData(byte[] Data)
        {
            PSOC5BootloaderSendDataReq request = new PSOC5BootloaderSendDataReq()
            {
                StartOfPacket = 0x01,
                Command = 0x37,
                Length = (ushort)Data.Length,
                Data = Data,
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            // GenericResp.Deserialize returns without parsing, so the reply is taken off the
            // transport but its status is not examined here; BootloaderHost.Program checks the row
            // checksum afterwards.
            PSOC5BootloaderGenericResp response = new PSOC5BootloaderGenericResp();
            response.Deserialize(retData);
            return response;
        }

        PSOC5BootloaderGenericResp ProgramRow(byte ArrayId, UInt16 RowId, byte[] Data)
        {
            PSOC5BootloaderProgramRowReq request = new PSOC5BootloaderProgramRowReq()
            {
                StartOfPacket = 0x01,
                Command = 0x39,
                ArrayId = ArrayId,
                RowId = RowId,
                Length = (ushort)(Data.Length + 3 /* adding sizes of rowId and arrayId members*/),
                Data = Data,
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            PSOC5BootloaderGenericResp response = new PSOC5BootloaderGenericResp();
            response.Deserialize(retData);
            return response;
        }

        public void Program(byte ArrayId, UInt16 RowId, byte[] Data, int ChunkSize)
        {
            // Split is lazy: Count() enumerates the slices once and the foreach enumerates them
            // again.
            var chunks = Data.Split(ChunkSize);
            int count = chunks.Count();
            int rowCount = 0;

            foreach (var chunk in chunks)
            {
                rowCount++;
                var chunk_data = chunk.Select(i => (byte)i).ToArray();
                // Only the last chunk goes through ProgramRow, so the device receives all earlier
                // chunks first and then the row address together with the final piece.
                if (count == rowCount)
                {
                    ProgramRow(ArrayId, RowId, chunk_data);
                    break;
                }
                else
                    SendData(chunk_data);
            }
        }  
        
        public PSOC5BootloaderCheckSumResp GetRowChecksum(byte ArrayId, UInt16 RowId)
        {
            PSOC5BootloaderRowCheckSumReq request = new PSOC5BootloaderRowCheckSumReq()
            {
                StartOfPacket = 0x01,
                Command = 0x3A,
                ArrayId = ArrayId,
                RowId = RowId,
                Length = 0x0003, //size of members in command
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            PSOC5BootloaderCheckSumResp response = new PSOC5BootloaderCheckSumResp();
            response.Deserialize(retData);
            return response;
        }

        public PSOC5BootloaderCheckSumResp GetApplicationChecksum()
        {
            PSOC5BootloaderApplicationCheckSumReq request = new PSOC5BootloaderApplicationCheckSumReq()
            {
                StartOfPacket = 0x01,
                Command = 0x31,
                Length = 0x0000,
                EndOfPacket = 0x17
            };
            var retData = SendAndReceive(request.Serialize());
            PSOC5BootloaderCheckSumResp response = new PSOC5BootloaderCheckSumResp();
            response.Deserialize(retData);
            return response;
        }
    }
}
