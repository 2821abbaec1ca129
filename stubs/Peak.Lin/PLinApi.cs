// Stand-in for PEAK's PLIN-API (Peak.Lin), the driver interface of the PLIN-USB LIN adapter,
// which is not served here. The adapter is a device: this stand-in holds only the types and calls
// that EvKit's LIN code uses, and no adapter is ever present. A client can be registered, the
// hardware list is always empty, and every call that needs an adapter answers errIllegalHardware.
namespace Peak.Lin
{
    /// <summary>The checksum model of a LIN frame.</summary>
    public enum TLINChecksumType : byte
    {
        /// <summary>Checksum over the protected identifier and the data (LIN 2.x).</summary>
        cstEnhanced = 2
    }

    /// <summary>The result of a PLIN call.</summary>
    public enum TLINError
    {
        errOK = 0,
        errRcvQueueEmpty = 2,
        errIllegalHardware = 4
    }

    /// <summary>How the adapter takes part in the bus.</summary>
    public enum TLINHardwareMode : byte
    {
        modSlave = 1,
        modMaster = 2
    }

    /// <summary>Who sends the data of a frame: the master publishes, a slave answers a subscribed header.</summary>
    public enum TLINDirection : byte
    {
        dirPublisher = 1,
        dirSubscriber = 2
    }

    /// <summary>One entry of the adapter's frame table.</summary>
    public struct TLINFrameEntry
    {
        public byte FrameId;
        public byte Length;
        public TLINDirection Direction;
        public TLINChecksumType ChecksumType;
    }

    /// <summary>A frame to send; FrameId is the protected identifier.</summary>
    public struct TLINMsg
    {
        public byte FrameId;
        public byte Length;
        public TLINDirection Direction;
        public TLINChecksumType ChecksumType;
        public byte[] Data;
    }

    /// <summary>A frame received from the bus.</summary>
    public struct TLINRcvMsg
    {
        public byte FrameId;
        public byte Length;
        public byte[] Data;
    }

    /// <summary>The PLIN calls, with no adapter attached.</summary>
    public static class PLinApi
    {
        public static TLINError RegisterClient(string name, System.IntPtr window, out ushort client)
        {
            client = 1;
            return TLINError.errOK;
        }

        public static TLINError RemoveClient(ushort client) => TLINError.errOK;

        public static TLINError GetAvailableHardware(ushort[] handles, int size, out int count)
        {
            count = 0;
            return TLINError.errOK;
        }

        public static TLINError ConnectClient(ushort client, ushort hardware) => TLINError.errIllegalHardware;
        public static TLINError DisconnectClient(ushort client, ushort hardware) => TLINError.errIllegalHardware;
        public static TLINError InitializeHardware(ushort client, ushort hardware, TLINHardwareMode mode, ushort baudrate) => TLINError.errIllegalHardware;
        public static TLINError SetFrameEntry(ushort client, ushort hardware, ref TLINFrameEntry frame) => TLINError.errIllegalHardware;
        public static TLINError Write(ushort client, ushort hardware, ref TLINMsg msg) => TLINError.errIllegalHardware;

        public static TLINError Read(ushort client, out TLINRcvMsg msg)
        {
            msg = new TLINRcvMsg { Data = new byte[8] };
            return TLINError.errRcvQueueEmpty;
        }

        /// <summary>Turns a 6-bit frame id into its protected id: parity bits P0 (bit 6) and P1 (bit 7).</summary>
        public static TLINError GetPID(ref byte frameId)
        {
            int id = frameId & 0x3F;
            int b(int i) => (id >> i) & 1;
            frameId = (byte)(id | ((b(0) ^ b(1) ^ b(2) ^ b(4)) << 6) | ((~(b(1) ^ b(3) ^ b(4) ^ b(5)) & 1) << 7));
            return TLINError.errOK;
        }
    }
}
