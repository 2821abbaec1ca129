/*
 * Defines the bootloader packet layouts. A request serializes as start byte, command, 2-byte
 * length, payload, 2-byte checksum and end byte: each request subclass writes its own payload and
 * hands it to the shared Serialize(byte[]). A response is parsed as start byte, status, 2-byte
 * length, payload, checksum and end byte. The base Deserialize checks the checksum and returns the
 * payload, which each response subclass then reads into its own fields. BinaryWriter and
 * BinaryReader handle multi-byte fields little-endian.
 */
using System.Linq;
using System.IO;
using System;

namespace LorraBex
{
    /// <summary>
    /// Header and trailer fields shared by both directions; Command is set only on requests and
    /// Status is filled only from responses.
    /// </summary>
    class PSOC5BootloaderMessages
    {
        public struct Version
        {
            public byte Major { get; set; }
            public byte Minor { get; set; }
        }

        public byte StartOfPacket { get; set; }
        public UInt16 Length { get; set; }
        public byte Command { get; set; }
        public byte Status { get; set; }
        public UInt16 Checksum { get; set; }
        public byte EndOfPacket { get; set; }
    }

    class PSOC5BootloaderRequestMessages : PSOC5BootloaderMessages
    {
        public byte[] Serialize(byte[] data)
        {
            using (MemoryStream requestMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(requestMessage))
                {
                    writer.Write(StartOfPacket);
                    writer.Write(Command);
                    // Length is written exactly as the caller set it and is not derived from the
                    // payload, so it must match the payload size.
                    writer.Write(Length);
                    // A null payload writes no bytes.
                    if (null != data)
                        writer.Write(data);

                    // The checksum covers everything written so far, from the start byte through
                    // the payload. For 01 38 00 00 the sum is 0x39, so the checksum is 0xFFC7,
                    // written as C7 FF.
                    writer.Write(Utility.Sum2complementCheckSum(requestMessage.ToArray()));
                    writer.Write(EndOfPacket);
                }
                return requestMessage.ToArray();
            }
        }
    }

    class PSOC5BootloaderEnterReq : PSOC5BootloaderRequestMessages
    {
        public byte[] SecurityKey { get; set; }

        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memMessage))
                {
                    if (null != SecurityKey)
                        writer.Write(SecurityKey);
                }
                // With SecurityKey null nothing is written, so the payload is empty.
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderExitReq : PSOC5BootloaderRequestMessages
    {
        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderGetFlashSizeReq : PSOC5BootloaderRequestMessages
    {
        public byte FlashArrayId { get; set; }

        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memMessage))
                {
                    writer.Write(FlashArrayId);
                }
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderGetMetaDataReq : PSOC5BootloaderRequestMessages
    {
        public byte ApplicationId { get; set; }

        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memMessage))
                {
                    writer.Write(ApplicationId);
                }
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderSendDataReq : PSOC5BootloaderRequestMessages
    {
        public byte[] Data { get; set; }

        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memMessage))
                {
                    writer.Write(Data);
                }
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderProgramRowReq : PSOC5BootloaderRequestMessages
    {
        public byte ArrayId { get; set; }
        public UInt16 RowId { get; set; }
        public byte[] Data { get; set; }

        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memMessage))
                {
                    writer.Write(ArrayId);
                    // BinaryWriter writes the UInt16 row id low byte first.
                    writer.Write(RowId);
                    writer.Write(Data);
                }
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderRowCheckSumReq : PSOC5BootloaderRequestMessages
    {
        public byte ArrayId { get; set; }
        public UInt16 RowId { get; set; }

        public byte[] Serialize()
        {
            using (MemoryStream memMessage = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memMessage))
                {
                    writer.Write(ArrayId);
                    writer.Write(RowId);
                }
                return Serialize(memMessage.ToArray());
            }
        }
    }

    class PSOC5BootloaderApplicationCheckSumReq : PSOC5BootloaderRequestMessages
    {
        public byte[] Serialize()
        {
            MemoryStream memMessage = new MemoryStream();
            return Serialize(memMessage.ToArray());
        }
    }

    class PSOC5BootloaderResponseMessages : PSOC5BootloaderMessages
    {
        /// <summary>
        /// Returns just the payload bytes. It throws if the checksum over everything except the
        /// last 3 bytes (checksum and end byte) does not match.
        /// </summary>
        public byte[] Deserialize(byte[] data)
        {
            byte[] retVal;
            using (MemoryStream memMessage = new MemoryStream(data))
            {
                using (BinaryReader reader = new BinaryReader(memMessage))
                {
                    StartOfPacket = reader.ReadByte();
                    Status = reader.ReadByte();
                    // ReadUInt16 is little-endian, which matches how SendAndReceive decoded the
                    // same length.
                    Length = reader.ReadUInt16();
                    retVal = reader.ReadBytes((int)Length);
                    Checksum = reader.ReadUInt16();
                    EndOfPacket = reader.ReadByte();

                    byte[] workingData = new byte[data.Length - 3];
                    Array.Copy(data, workingData, data.Length - 3);
                    if (Utility.Sum2complementCheckSum(workingData) != Checksum)
                        throw new System.Exception("Bootloader message check sum failure");
                }
            }
            return retVal;
        }
    }

    class PSOC5BootloaderEnterResp : PSOC5BootloaderResponseMessages
    {
        public UInt32 JtagId { get; set; }
        public byte DeviceRevision { get; set; }
        /// <summary>
        /// This is a field rather than a property so that the member assignments below change the
        /// stored struct; through a property they would act on a copy and not compile.
        /// </summary>
        public Version BootloaderComponentVersion;
        
        public void Deserialize(byte[] data)
        {
            using (MemoryStream memMessage = new MemoryStream(base.Deserialize(data)))
            {
                using (BinaryReader reader = new BinaryReader(memMessage))
                {
                    // BitConverter uses the host's byte order, unlike HexDataFile, which reverses
                    // the bytes first.
                    JtagId = BitConverter.ToUInt32(reader.ReadBytes(4), 0);
                    DeviceRevision = reader.ReadByte();
                    // Minor comes before Major in the payload, followed by a reserved byte, for 8
                    // payload bytes in all.
                    BootloaderComponentVersion.Minor = reader.ReadByte();
                    BootloaderComponentVersion.Major = reader.ReadByte();
                    reader.ReadByte(); // reading reserved byte
                }
            }
        }
    }

    class PSOC5BootloaderGetFlashSizeResp : PSOC5BootloaderResponseMessages
    {
        public UInt16 FirstRow { get; set; }

        public UInt16 LastRow { get; set; }

        public void Deserialize(byte[] data)
        {
            using (MemoryStream memMessage = new MemoryStream(base.Deserialize(data)))
            {
                using (BinaryReader reader = new BinaryReader(memMessage))
                {
                    FirstRow = BitConverter.ToUInt16(reader.ReadBytes(2), 0);
                    LastRow = BitConverter.ToUInt16(reader.ReadBytes(2), 0);
                }
            }
        }
    }

    class PSOC5BootloaderGetMetaDataResp : PSOC5BootloaderResponseMessages
    {
        const int PSOC5MetaDataLength = 56;

        public UInt16 ApplicationVersion { get; set; }

        public UInt16 BootloaderVersion { get; set; }

        public byte[] metaData { get; set; }

        public void Deserialize(byte[] data)
        {
            byte[] retData = base.Deserialize(data);

            // A nonzero status or an empty payload leaves metaData and both versions unset.
            if (0x00 == Status)
            {
                if (retData.Length != 0)
                {
                    using (MemoryStream memMessage = new MemoryStream(retData))
                    {
                        using (BinaryReader reader = new BinaryReader(memMessage))
                        {
                            metaData = reader.ReadBytes(PSOC5MetaDataLength);
                            // The versions come from fixed offsets in the 56-byte block: bytes
                            // 18–19 for the bootloader and 22–23 for the application, both in host
                            // byte order.
                            BootloaderVersion = BitConverter.ToUInt16(metaData.Skip(18).Take(2).ToArray(), 0);
                            ApplicationVersion = BitConverter.ToUInt16(metaData.Skip(22).Take(2).ToArray(), 0);
                        }
                    }
                }
            }
        }
    }

    class PSOC5BootloaderCheckSumResp : PSOC5BootloaderResponseMessages
    {
        public byte CheckSum { get; set; }

        public void Deserialize(byte[] data)
        {
            using (MemoryStream memMessage = new MemoryStream(base.Deserialize(data)))
            {
                using (BinaryReader reader = new BinaryReader(memMessage))
                {
                    // Only the first payload byte is kept; BootloaderHost compares it with the
                    // byte-sized checksum from the file.
                    CheckSum = reader.ReadByte();
                }
            }
        }
    }

    class PSOC5BootloaderGenericResp : PSOC5BootloaderResponseMessages
    {
        /// <summary>
        /// Parses nothing, not even the base header or checksum; SendData and ProgramRow return
        /// this object but their callers do not read it.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            return;
        }
    }
}
