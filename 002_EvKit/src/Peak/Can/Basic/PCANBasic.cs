using System;
using System.Runtime.InteropServices;

namespace Peak.Can.Basic
{
    /// <summary>
    /// The sequential layout must follow the native channel information struct exactly. Reordering
    /// fields or changing their types shifts every later offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TPCANChannelInformation
    {
        /// <summary>
        /// Marshaled as two bytes at offset 0.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)] public UInt16 channel_handle;
        /// <summary>
        /// One byte at offset 2, matching TPCANDevice's byte base type.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public TPCANDevice device_type;
        /// <summary>
        /// Offset 3, so device_features starts aligned at offset 4.
        /// </summary>
        public byte controller_number;
        /// <summary>
        /// Four bytes at offsets 4 to 7.
        /// </summary>
        public UInt32 device_features;

        /// <summary>
        /// Stored inline as 33 ANSI characters at offset 8, since ANSI is the default character set
        /// for this struct. The count includes the terminating null, so at most 32 characters come
        /// through.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string device_name;

        /// <summary>
        /// The name ends at offset 41, so default packing adds three padding bytes and this field
        /// sits at offset 44.
        /// </summary>
        public UInt32 device_id;
        /// <summary>
        /// Offset 48, which makes the whole struct 52 bytes.
        /// </summary>
        public UInt32 channel_condition;
    }

    /// <summary>
    /// Represents a PCAN message
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TPCANMsg
    {
        /// <summary>
        /// 11/29-bit message identifier
        /// </summary>
        public uint ID;

        /// <summary>
        /// Type of the message
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public TPCANMessageType MSGTYPE;

        /// <summary>
        /// Data Length Code of the message (0..8)
        /// </summary>
        public byte LEN;

        /// <summary>
        /// Data of the message (DATA[0]..DATA[7])
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] DATA;
    }

    /// <summary>
    /// Represents a PCAN-message
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TPCANMsgFD
    {
        /// <summary>
        /// 11/29-bit message identifier
        /// </summary>
        public uint ID;

        /// <summary>
        /// Type of the message
        /// </summary>
        [MarshalAs(UnmanagedType.U1)] public TPCANMessageType MSGTYPE;

        /// <summary>
        /// Data Length Code of the message (0..15)
        /// </summary>
        public byte DLC;

        /// <summary>
        /// Data of the message (DATA[0]..DATA[63])
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] DATA;
    }

    /// <summary>
    /// Represents the type of PCAN hardware to be initialized
    /// </summary>
    public enum TPCANDevice : byte
    {
        /// <summary>
        /// Unspecified value
        /// </summary>
        PCAN_NONE = 0x00,

        /// <summary>
        /// PEAK-System Non-Plug&Play devices(not in use)
        /// </summary>
        PCAN_PEAKCAN = 0x01,
        /// <summary>
        /// PEAK-System Non-Plug&Play devices(not in use)
        /// </summary>
        PCAN_ISA = 0x02,
        /// <summary>
        /// PEAK-System Non-Plug&Play devices(not in use)
        /// </summary>
        PCAN_DNG = 0x03,

        /// <summary>
        /// PEAK-System PCI devices
        /// </summary>
        PCAN_PCI = 0x04,
        /// <summary>
        /// PEAK-System USB devices
        /// </summary>
        PCAN_USB = 0x05,
        /// <summary>
        /// PEAK-System PC/104-Plus devices(not in use)
        /// </summary>
        PCAN_PCC = 0x06,

        /// <summary>
        /// Virtual implementation of a CAN hardware
        /// </summary>
        PCAN_VIRTUAL = 0x07,

        /// <summary>
        /// PEAK-System Gateway devices
        /// </summary>
        PCAN_LAN = 0x08
    }

    /// <summary>
    /// Represents the type of a PCAN message
    /// </summary>
    [Flags]
    public enum TPCANMessageType : byte
    {
        /// <summary>
        /// The PCAN message is a CAN Standard Frame (11-bit identifier)
        /// </summary>
        PCAN_MESSAGE_STANDARD = 0x00,

        /// <summary>
        /// The PCAN message is a CAN Remote-Transfer-Request Frame
        /// </summary>
        PCAN_MESSAGE_RTR = 0x01,

        /// <summary>
        /// The PCAN message is a CAN Extended Frame (29-bit identifier)
        /// </summary>
        PCAN_MESSAGE_EXTENDED = 0x02,

        /// <summary>
        /// The PCAN message represents a FD frame in terms of CiA Specs
        /// </summary>
        PCAN_MESSAGE_FD = 0x04,

        /// <summary>
        /// The PCAN message represents a FD bit rate switch (CAN data at a higher bit rate)
        /// </summary>
        PCAN_MESSAGE_BRS = 0x08,

        /// <summary>
        /// The PCAN message represents a FD error state indicator(CAN FD transmitter was error active)
        /// </summary>
        PCAN_MESSAGE_ESI = 0x10,

        /// <summary>
        /// The PCAN message represents an error frame
        /// </summary>
        PCAN_MESSAGE_ERRFRAME = 0x40,

        /// <summary>
        /// The PCAN message represents a PCAN status message (not used currently)
        /// </summary>
        PCAN_MESSAGE_STATUS = 0x80
    }

    /// <summary>
    /// Represents a PCAN filter mode
    /// </summary>
    public enum TPCANMode : byte
    {
        /// <summary>
        /// Standard mode (11-bit identifier)
        /// </summary>
        PCAN_MODE_STANDARD = 0x00,

        /// <summary>
        /// Extended mode (29-bit identifier)
        /// </summary>
        PCAN_MODE_EXTENDED = 0x02
    }
}
