using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Numerics;
using System.Threading;
using EvKit;
using EvKit.LIN_API;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using MathNet.Numerics.IntegralTransforms;
using Newtonsoft.Json.Linq;
using Peak.Lin;

namespace Connection
{
    /// <summary>
    /// The link between the program and the board: it holds the open transport that
    /// DataContext.Connection chooses, and the board and stream configuration.
    /// </summary>
    public static partial class ConnectionInterface
    {
        public static MainViewModel DataContext;
        public static MainWindow myMainWindow => DataContext?.myMainWindow;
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
        public static Timer fftTimer = new Timer(_ => ComputeFFT(false), null, Timeout.Infinite, Timeout.Infinite);
        public static Timer fftTimerFIFO = new Timer(_ => ComputeFFT(true), null, Timeout.Infinite, Timeout.Infinite);

        // The open transport: at most one of these is set, or the PLIN handles for a LIN board.
        private static SerialPortInterface serial;
        private static SocketPortInterface socket;
        private static BluetoothInterface bluetooth;
        private static ushort linClient, linHardware;
        private static readonly Queue<byte> linReceived = new Queue<byte>();

        private const int defaultReadTimeout = 2500;
        // How long a reply is awaited while the read thread owns the port, and on LIN.
        private static int readTimeout = defaultReadTimeout;
        // The reply id of the last request written (requests and replies differ by one).
        private static byte expectedResponse;
        // The reply id that readByte has already taken off the link, for the read that follows.
        private static int takenReplyType = -1;

        #region Connection lifecycle

        /// <summary>
        /// Called every 2 s: while USB is chosen and the link is down, it drops a link whose board
        /// was unplugged and, with auto-connect on, connects again.
        /// </summary>
        public static void AutoConnectUSB()
        {
            if (DataContext == null || DataContext.Connection != ConnectionType.USB || DataContext.ConnectionChanging || IsConnected())
            {
                return;
            }
            if (serial != null || linHardware != 0)
            {
                Disconnect(false);
            }
            if (Settings.Default.Auto_connect)
            {
                Connect();
            }
        }

        /// <summary>
        /// Opens the transport of DataContext.Connection. USB opens the PLIN adapter when the board
        /// config has a "lin" target, else the serial port: with auto-connect, the first port
        /// whose VID/PID the board config lists (any USB port when it lists none).
        /// </summary>
        public static void Connect()
        {
            try
            {
                switch (DataContext.Connection)
                {
                    case ConnectionType.WIN__BLE:
                        (bluetooth = new BluetoothInterface()).Open();
                        break;
                    case ConnectionType.SOCKET:
                    case ConnectionType.ANDROID__BLE:
                        (socket = new SocketPortInterface(DataContext.Connection == ConnectionType.ANDROID__BLE)).Open();
                        break;
                    default:
                        if (Targets().Any(t => (string)t["name"] == "lin"))
                        {
                            EVK_LIN_API.Open();
                        }
                        else if (!Settings.Default.Auto_connect || FindBoardPort())
                        {
                            (serial = new SerialPortInterface()).Open();
                            // A Solnoto IoT node counts as connected once the version drain has
                            // seen it powered on.
                            if (DataContext.SolnotoIoTconnected && serial.IsOpen())
                            {
                                connectingSolnotoIotUsb = true;
                                Protocol.GetProtocolVersion(true);
                            }
                        }
                        break;
                }
                // In CLI the UI thread waits in App.OnStartup and runs no Dispatcher.Invoke from a
                // worker, so the thread that connects confirms the board, as the EVK-state setter does.
                if (((App)System.Windows.Application.Current).options.CLI)
                {
                    configureBoard(false);
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConnectionInterface::Connect", e, LogMsgType.ERROR);
            }
            // The status bar shows the open COM port.
            DataContext.RefreshProperty("SelectedConnection");
        }

        /// <summary>
        /// Stops streaming, closes the transport and forgets the board's protocol version.
        /// shutdown is true when the program is closing.
        /// </summary>
        public static void Disconnect(bool shutdown)
        {
            shutdownInitiated = shutdown;
            try
            {
                if (useProtocolForData && IsConnected())
                {
                    enableStream(false);
                }
                serial?.Close();
                socket?.Close();
                bluetooth?.Close();
                if (linClient != 0)
                {
                    EVK_LIN_API.Close();
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConnectionInterface::Disconnect", e, LogMsgType.ERROR);
            }
            serial = null;
            socket = null;
            bluetooth = null;
            useProtocolForData = false;
            boardConfigured = false;
            Protocol.ClearProtocolVersionInfo();
            DataContext.RefreshProperty("SelectedConnection");
        }

        /// <summary>
        /// Releases the USB serial port, so that another program can use it.
        /// </summary>
        public static void DisconnectUSB()
        {
            if (serial != null)
            {
                Disconnect(false);
            }
        }

        /// <summary>
        /// Re-creates the link for the connection type, port or board now chosen (boardChanged
        /// when the board config changed).
        /// </summary>
        public static void ChangeConnection(bool boardChanged)
        {
            DataContext.ConnectionChanging = true;
            try
            {
                Disconnect(false);
                Connect();
            }
            finally
            {
                DataContext.ConnectionChanging = false;
            }
        }

        public static void ResetConnection() => ChangeConnection(false);

        public static bool IsConnected() =>
            linHardware != 0 || serial?.IsOpen() == true || socket?.IsOpen() == true || bluetooth?.IsOpen() == true;

        /// <summary>
        /// The serial ports the system knows (WMI); DeviceID holds the PNP id with VID_xxxx&amp;PID_xxxx.
        /// </summary>
        public static SerialComPortInfo[] SearchForComPorts()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
                {
                    return searcher.Get().Cast<ManagementBaseObject>().Select(port => new SerialComPortInfo
                    {
                        PortName = (string)port["DeviceID"],
                        DeviceID = (string)port["PNPDeviceID"] ?? "",
                        Description = (string)port["Description"],
                        Caption = (string)port["Caption"]
                    }).ToArray();
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConnectionInterface::SearchForComPorts", e, LogMsgType.ERROR);
                return new SerialComPortInfo[0];
            }
        }

        public static string GetCOMPort() => serial?.IsOpen() == true ? serial._serialPort.PortName : "";

        /// <summary>
        /// USB CDC boards take any baud rate; this is the one the port is opened with.
        /// </summary>
        public static int GetBaudRateForUSB() => 115200;

        /// <summary>
        /// Takes the first PLIN adapter as LIN master and enters the board config's frames in its
        /// frame table.
        /// </summary>
        public static void ConnectPLinApi()
        {
            ushort[] hardware = new ushort[8];
            PLinApi.RegisterClient("EvKit", IntPtr.Zero, out linClient);
            if (PLinApi.GetAvailableHardware(hardware, hardware.Length, out int count) != TLINError.errOK || count == 0
                || PLinApi.ConnectClient(linClient, hardware[0]) != TLINError.errOK
                || PLinApi.InitializeHardware(linClient, hardware[0], TLINHardwareMode.modMaster, 19200) != TLINError.errOK)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConnectionInterface::ConnectPLinApi: no PLIN adapter", LogMsgType.INFO);
                DisconnectPLinApi();
                return;
            }
            linHardware = hardware[0];
            foreach (byte id in new[] { LIN_API_client.version_req_frame_id, LIN_API_client.set_address_frame_id, LIN_API_client.write_frame_id, LIN_API_client.macro_frame_id,
                LIN_API_client.version_resp_frame_id, LIN_API_client.read_frame_id, LIN_API_client.macro_resp_frame_id })
            {
                var entry = new TLINFrameEntry { FrameId = id, Length = 8, ChecksumType = TLINChecksumType.cstEnhanced, Direction = IsLinResponse(id) ? TLINDirection.dirSubscriber : TLINDirection.dirPublisher };
                PLinApi.SetFrameEntry(linClient, linHardware, ref entry);
            }
            DataContext.IsConnected = true;
        }

        public static void DisconnectPLinApi()
        {
            if (linHardware != 0)
            {
                PLinApi.DisconnectClient(linClient, linHardware);
                DataContext.IsConnected = false;
            }
            if (linClient != 0)
            {
                PLinApi.RemoveClient(linClient);
            }
            linClient = linHardware = 0;
            linReceived.Clear();
            DataContext.PLinApiConnectionInUse = false;
        }

        /// <summary>
        /// Stops the board's streams before a BLE link is torn down.
        /// </summary>
        public static void sendResetMessage()
        {
            if (useProtocolForData)
            {
                enableStream(false);
            }
        }

        /// <summary>
        /// Messaging mode: picks the first stream config with accelerometer, magnetometer and
        /// gyroscope, and starts streaming so that sensor fusion sends quaternions.
        /// </summary>
        public static void enable9DFusionForUnity()
        {
            foreach (string stream in DataContext.streamConfigFilePaths.Keys.ToList())
            {
                if (DataContext.SensorFusionType == SensorFusionType.ACC__MAG__GYRO)
                {
                    break;
                }
                DataContext.SensorStreamConfig = stream;
            }
            DataContext.Streaming = true;
            DataContext.WaitForStreamingChange();
        }

        private static IEnumerable<JToken> BoardConnections(params string[] kinds) =>
            (DataContext?.ReadBoardConfigJSON("configuration.bus2.connections") as JArray ?? new JArray()).Where(c => kinds.Contains((string)c["connection"]));

        /// <summary>
        /// Sets Settings.Auto_COM_port to the port of an attached board; false when none is found.
        /// </summary>
        private static bool FindBoardPort()
        {
            DataContext.FindConnectedDevicesPidVid();
            var ids = BoardConnections("USB", "USB_SERIAL").SelectMany(c => c["hw_id"]?.Children() ?? Enumerable.Empty<JToken>())
                .Select(id => (Convert.ToInt32(id["vid"]), Convert.ToInt32(id["pid"]))).ToList();
            SerialComPortInfo port = SearchForComPorts().FirstOrDefault(p => HexAfter(p.DeviceID, "VID_") >= 0
                && (ids.Count == 0 || ids.Contains((HexAfter(p.DeviceID, "VID_"), HexAfter(p.DeviceID, "PID_")))));
            if (port != null)
            {
                Settings.Default.Auto_COM_port = port.PortName;
            }
            return port != null;
        }

        private static int HexAfter(string id, string key)
        {
            int i = id.IndexOf(key);
            return i < 0 || i + key.Length + 4 > id.Length ? -1 : Convert.ToInt32(id.Substring(i + key.Length, 4), 16);
        }

        #endregion

        #region Request and response

        /// <summary>
        /// Sends count bytes of data on the open link; throws when there is none.
        /// </summary>
        public static void write(byte[] data, int length)
        {
            takenReplyType = -1;
            if (length > 1)
            {
                expectedResponse = (byte)(data[1] + 1);
                if (useProtocolForData)
                {
                    // The read thread owns the port: ConnectionBase keeps the reply for read.
                    lock (syncMsgLock)
                    {
                        syncRespMsgDatas.Remove(expectedResponse);
                        if (!syncRespMsgs.Contains(expectedResponse))
                        {
                            syncRespMsgs.Add(expectedResponse);
                        }
                    }
                }
            }
            if (DataContext.PLinApiConnectionInUse)
            {
                WriteLin(data.Take(length).ToArray());
            }
            else if (bluetooth != null)
            {
                bluetooth.Write(data.Take(length).ToArray());
            }
            else if (serial?._serialPort != null)
            {
                serial._serialPort.Write(data, 0, length);
            }
            else if (socket?._stream != null)
            {
                socket._stream.Write(data, 0, length);
            }
            else
            {
                throw new IOException("No open connection");
            }
        }

        /// <summary>
        /// The length byte of the next reply (it counts itself), or 0 when none came in time.
        /// </summary>
        public static int readByte(bool readMax = false)
        {
            if (bluetooth != null)
            {
                try { return bluetooth.ReadByte(); } catch (TimeoutException) { return 0; }
            }
            if (useProtocolForData && !DataContext.PLinApiConnectionInUse)
            {
                byte[] reply = AwaitReply(expectedResponse, false);
                return reply == null ? 0 : reply.Length + 1;
            }
            byte[] head = new byte[2];
            for (var waited = Stopwatch.StartNew(); waited.ElapsedMilliseconds < readTimeout && ReadRaw(head, 0, 1) == 1;)
            {
                if (readMax || head[0] < 2 || DataContext.PLinApiConnectionInUse)
                {
                    return head[0];
                }
                if (ReadRaw(head, 1, 1) != 1)
                {
                    return 0;
                }
                if (head[1] == expectedResponse)
                {
                    takenReplyType = head[1];
                    return head[0];
                }
                // Any other frame is dropped (a stream packet sent after the stream was stopped, or
                // the second reply of GetProtocolVersion, which sends its request twice and reads
                // one reply), so that each request reads its own reply.
                byte[] rest = new byte[head[0] - 2];
                read(ref rest, rest.Length);
            }
            return 0;
        }

        /// <summary>
        /// Reads the rest of a reply into buffer (grown when too small): count bytes, or with
        /// readMax whatever of them arrives in one read. While streaming, the reply kept for
        /// expectedMsgType (or for the last request) is taken instead.
        /// </summary>
        public static void read(ref byte[] buffer, int length, bool readMax = false, byte expectedMsgType = 0)
        {
            if (buffer == null || buffer.Length < length)
            {
                Array.Resize(ref buffer, Math.Max(length, 0));
            }
            if (bluetooth != null)
            {
                try { bluetooth.Read(buffer, length); } catch (TimeoutException) { }
                return;
            }
            if (useProtocolForData && !DataContext.PLinApiConnectionInUse)
            {
                byte[] reply = AwaitReply(expectedMsgType != 0 ? expectedMsgType : expectedResponse, true);
                Array.Copy(reply ?? new byte[0], buffer, Math.Min(reply?.Length ?? 0, length));
                return;
            }
            int taken = 0;
            if (takenReplyType >= 0 && length > 0)
            {
                buffer[taken++] = (byte)takenReplyType;
            }
            takenReplyType = -1;
            for (int done = taken, n; done < length && (n = ReadRaw(buffer, done, length - done)) > 0; done += n)
            {
                if (readMax)
                {
                    break;
                }
            }
        }

        public static void SetReadTimeout(int ms)
        {
            readTimeout = ms;
            serial?.SetReadTimeout(ms);
            socket?.SetReadTimeout(ms);
        }

        public static void ResetDefaultReadTimeout()
        {
            readTimeout = defaultReadTimeout;
            serial?.ResetDefaultReadTimeout();
            socket?.ResetDefaultReadTimeout();
        }

        /// <summary>
        /// Drops whatever has arrived and not been read yet.
        /// </summary>
        public static void FlushConnection()
        {
            ConnectionBase.dataStreamQueue.Clear();
            lock (syncMsgLock)
            {
                syncRespMsgs.Clear();
                syncRespMsgLengths.Clear();
                syncRespMsgDatas.Clear();
            }
            linReceived.Clear();
            try
            {
                serial?._serialPort?.DiscardInBuffer();
                while (socket?._stream?.DataAvailable == true)
                {
                    socket._stream.Read(new byte[4096], 0, 4096);
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConnectionInterface::FlushConnection", e, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Protocol traffic trace, written when Settings.LogLowLevelTraffic is on.
        /// </summary>
        public static void ConsoleOut(string msg)
        {
            if (Settings.Default.LogLowLevelTraffic)
            {
                Console.Out.WriteLine(msg);
            }
        }

        /// <summary>
        /// Reads from the serial port, the socket or the LIN frames received; 0 on timeout.
        /// </summary>
        private static int ReadRaw(byte[] buffer, int offset, int count)
        {
            try
            {
                if (DataContext.PLinApiConnectionInUse)
                {
                    if (linReceived.Count == 0)
                    {
                        ReceiveLin();
                    }
                    int n = Math.Min(count, linReceived.Count);
                    for (int i = 0; i < n; i++)
                    {
                        buffer[offset + i] = linReceived.Dequeue();
                    }
                    return n;
                }
                return serial?._serialPort?.Read(buffer, offset, count) ?? socket?._stream?.Read(buffer, offset, count) ?? 0;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException || e is InvalidOperationException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Waits up to the read timeout for the reply that ConnectionBase keeps for id while
        /// streaming; take removes it.
        /// </summary>
        private static byte[] AwaitReply(byte id, bool take)
        {
            var clock = Stopwatch.StartNew();
            do
            {
                lock (syncMsgLock)
                {
                    if (syncRespMsgDatas.TryGetValue(id, out byte[] reply))
                    {
                        if (take)
                        {
                            syncRespMsgDatas.Remove(id);
                        }
                        return reply;
                    }
                }
                Thread.Sleep(1);
            } while (clock.ElapsedMilliseconds < readTimeout);
            return null;
        }

        private static bool IsLinResponse(byte frameId) => frameId == LIN_API_client.version_resp_frame_id
            || frameId == LIN_API_client.read_frame_id || frameId == LIN_API_client.macro_resp_frame_id;

        /// <summary>
        /// Publishes data on EVK_LIN_API.FrameId; a register write leads with device id and address.
        /// </summary>
        private static void WriteLin(byte[] data)
        {
            SendLinFrame(EVK_LIN_API.FrameId, EVK_LIN_API.FrameId == LIN_API_client.write_frame_id
                ? new[] { EVK_LIN_API.DeviceId, EVK_LIN_API.Address }.Concat(data).ToArray() : data);
        }

        /// <summary>
        /// Asks the slave for the answer to EVK_LIN_API.FrameId (a register read first publishes
        /// device id and address) and queues the data of the frame it returns.
        /// </summary>
        private static void ReceiveLin()
        {
            byte frame = EVK_LIN_API.FrameId == LIN_API_client.version_req_frame_id ? LIN_API_client.version_resp_frame_id
                : EVK_LIN_API.FrameId == LIN_API_client.macro_frame_id ? LIN_API_client.macro_resp_frame_id : EVK_LIN_API.FrameId;
            if (frame == LIN_API_client.read_frame_id)
            {
                SendLinFrame(LIN_API_client.set_address_frame_id, new[] { EVK_LIN_API.DeviceId, EVK_LIN_API.Address });
            }
            SendLinFrame(frame, null);
            PLinApi.GetPID(ref frame);
            for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < readTimeout; Thread.Sleep(1))
            {
                if (PLinApi.Read(linClient, out TLINRcvMsg msg) == TLINError.errOK && msg.FrameId == frame)
                {
                    msg.Data.Take(msg.Length).ToList().ForEach(linReceived.Enqueue);
                    return;
                }
            }
        }

        /// <summary>
        /// Sends one LIN frame (at most 8 bytes); null data sends only the header of a frame that
        /// the slave answers.
        /// </summary>
        private static void SendLinFrame(byte frameId, byte[] data)
        {
            var msg = new TLINMsg { FrameId = frameId, Length = (byte)Math.Min(8, data?.Length ?? 8), ChecksumType = EVK_LIN_API.ChecksumType,
                Direction = data == null ? TLINDirection.dirSubscriber : TLINDirection.dirPublisher, Data = new byte[8] };
            Array.Copy(data ?? new byte[0], msg.Data, Math.Min(8, data?.Length ?? 0));
            PLinApi.GetPID(ref msg.FrameId);
            if (linHardware == 0 || PLinApi.Write(linClient, linHardware, ref msg) != TLINError.errOK)
            {
                throw new IOException("PLIN write failed");
            }
        }

        #endregion

        #region FFT

        /// <summary>
        /// fftTimer: the spectrum of each plotter channel's samples; fftTimerFIFO: that of the FIFO
        /// stream's samples.
        /// </summary>
        private static void ComputeFFT(bool fifo)
        {
            try
            {
                if (fifo)
                {
                    FFTDataEvent fft;
                    lock (fftLock)
                    {
                        fft = Spectrum(fftQueue.GetArray());
                    }
                    DataContext.SetFFTDataEvent(fft);
                }
                else
                {
                    FFTDataEvent[] ffts;
                    lock (fftLock)
                    {
                        ffts = DataContext.PlotterFFTData.Select(q => Spectrum(q.GetArray())).ToArray();
                    }
                    DataContext.HandleFFTDataEvents(ffts);
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("ConnectionInterface::ComputeFFT", e, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// The samples through the Hamming window (its length is the FFT length, missing samples
        /// count as 0), transformed.
        /// </summary>
        private static FFTDataEvent Spectrum(double[] samples)
        {
            double[] window = DataContext.HammingPeriod;
            Complex[] data = new Complex[window.Length];
            for (int i = 0; i < Math.Min(samples.Length, window.Length); i++)
            {
                data[i] = samples[i] * window[i];
            }
            Fourier.Forward(data, FourierOptions.Matlab);
            return new FFTDataEvent { FFT_DATA = data };
        }

        #endregion
    }
}
