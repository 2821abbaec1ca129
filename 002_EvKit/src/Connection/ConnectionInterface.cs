using System;
using System.Collections.Generic;
using System.Threading;
using EvKit;
using static EvKit.SensorInfrastructure.Values.Enums;

namespace Connection
{
    /// <summary>
    /// The link between the program and the board: it holds the open transport that
    /// DataContext.Connection chooses, and the board and stream configuration.
    /// </summary>
    public static partial class ConnectionInterface
    {
        public static MainViewModel DataContext;
        public static MainWindow myMainWindow;
        public static volatile bool useProtocolForData = false;
        public static bool boardConfigured = false;
        public static bool streamConfigured = false;
        public static bool shutdownInitiated = false;
        public static bool connectingSolnotoIotUsb = false;
        public static bool disableStreamDuringRegisterReadWrite = false;
        public const int DeviceNotFound = -1;
        public const int defaultFFTBufferLength = 256;

        public static readonly object connAccessLock = new object();
        public static readonly object messagingLock = new object();
        public static readonly object syncMsgLock = new object();
        public static readonly object fftLock = new object();

        public static List<byte> streamStartMsg = new List<byte>();
        public static List<List<byte>> streamStartMsgs = new List<List<byte>>();
        public static List<byte> streamIndList = new List<byte>();
        public static List<int> streamDataLengths = new List<int>();
        public static List<byte> syncRespMsgs = new List<byte>();
        public static List<byte> syncRespMsgLengths = new List<byte>();
        public static Dictionary<byte, byte[]> syncRespMsgDatas = new Dictionary<byte, byte[]>();

        public static FixedSizedQueue<double> fftQueue = new FixedSizedQueue<double>(defaultFFTBufferLength);
        public static Timer fftTimer;
        public static Timer fftTimerFIFO;

        public static IEnumerable<ADCNode> ADCNodeList { get { throw Pending(); } }

        private static Exception Pending() => new NotImplementedException("pending: ConnectionInterface");

        public static void AutoConnectUSB() => throw Pending();
        public static void Connect() => throw Pending();
        public static void Disconnect(bool shutdown) => throw Pending();
        public static void DisconnectUSB() => throw Pending();
        public static void ChangeConnection(bool boardChanged) => throw Pending();
        public static void ResetConnection() => throw Pending();
        public static bool IsConnected() => throw Pending();
        public static SerialComPortInfo[] SearchForComPorts() => throw Pending();
        public static string GetCOMPort() => throw Pending();
        public static int GetBaudRateForUSB() => throw Pending();
        public static void ConnectPLinApi() => throw Pending();
        public static void DisconnectPLinApi() => throw Pending();
        public static void sendResetMessage() => throw Pending();
        public static void enable9DFusionForUnity() => throw Pending();

        public static void write(byte[] data, int length) => throw Pending();
        public static int readByte(bool readMax = false) => throw Pending();
        public static void read(ref byte[] buffer, int length, bool readMax = false, byte expectedMsgType = 0) => throw Pending();
        public static void SetReadTimeout(int ms) => throw Pending();
        public static void ResetDefaultReadTimeout() => throw Pending();
        public static void FlushConnection() => throw Pending();
        public static void ConsoleOut(string msg) => throw Pending();

        public static void configureBoard(bool force) => throw Pending();
        public static void configureStream(bool fromUI, string name) => throw Pending();
        public static bool enableStream(bool enable) => throw Pending();
        public static bool writeRegisters(string[] sections) => throw Pending();
        public static void activateStream() => throw Pending();
        public static void deactivateStream() => throw Pending();
        public static bool checkMessageType(byte[] msg) => throw Pending();

        public static byte[] readRegister(string part, byte address, int length) => throw Pending();
        public static byte[] readRegister(string part, byte[] address, Endian addressEndian, Endian dataEndian, int length) => throw Pending();
        public static bool writeRegister(string part, byte address, byte value) => throw Pending();
        public static bool writeRegister(string part, byte address, byte[] values, bool bigEndian) => throw Pending();
        public static bool writeRegister(string part, byte[] address, byte[] values, Endian addressEndian, Endian dataEndian) => throw Pending();
        public static int GetDeviceIdentifier(string sensorName) => throw Pending();
        public static string GetDeviceNameIdentifier(string name) => throw Pending();
        public static List<string> GetDeviceNameListFromBoardConfig() => throw Pending();
        public static int getPartCount(string bus) => throw Pending();
        public static byte GetPartIdSPI(string deviceId) => throw Pending();
        public static void ClearBoardConfigurationData() => throw Pending();
        public static void TakePropertyValuesFromBaseClass(object source, object target) => throw Pending();

        public static int CalculateCrc8(byte[] data, int poly, int init, string bitOrder, CRC crcData = null) => throw Pending();
        public static byte[] CalculateCrc16(byte[] data, int poly, int init, CRC crcData, bool flag) => throw Pending();
        public static int xnorErrorDetection(byte busLine, byte value) => throw Pending();
        public static byte[] REFLECT_BIT_ORDER_TABLE = new byte[256];
    }
}
