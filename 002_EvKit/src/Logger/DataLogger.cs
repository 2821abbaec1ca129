/*
 * Turns sensor and quaternion events into semicolon- or tab-separated log lines, or into hex
 * frames sent over a named pipe or TCP socket. Start (GUI) and StartCli (command line) subscribe
 * to SensorFusion.QuaternionChanged and start a low-priority worker. Producers only queue actions
 * on that worker, so each file write runs on that one thread. Lines produced before WriteHeader
 * has run are held in tempBuffer and written ahead of the next line once the header exists. Stop
 * waits for the queue to drain, then closes the file and resets the timestamp base and header
 * state for the next log.
 */
using Connection;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.IO.Pipes;
using System.Net.Sockets;
using EvKit;

namespace Logger
{
    /// <summary>
    /// Data Logger class that writes sensor and quaternion data into a log file
    /// </summary>
    static public class DataLogger
    {
        /// <summary>
        /// A null stream means no log is open: WriteHeader and both line writers then write
        /// nothing, and Stop skips file cleanup.
        /// </summary>
        static StreamWriter logStream = null;
        static Options options = null;
        static string outputFileName = "";
        /// <summary>
        /// Incremented once per event reaching a line writer, including events that are
        /// range-skipped or suppressed, and never reset by Stop; the CLI data range is compared
        /// against it.
        /// </summary>
        public static long dataIndex = 0;
        /// <summary>
        /// Latest accelerometer, magnetometer and gyroscope values; they become the nine sensor
        /// columns whenever an event carries no raw sensor data.
        /// </summary>
        static float[] acc_data = new float[3], gyro_data = new float[3], mag_data = new float[3];
        static MainViewModel dataContext = null;
        /// <summary>
        /// Read without null checks in WriteHeader, StartCli and the line writers, so it has to be
        /// assigned before any of them runs.
        /// </summary>
        public static MainViewModel DataContext
        {
            get { return dataContext; }
            set { dataContext = value; }
        }
        /// <summary>
        /// Set only by StartCli. It decides whether column choices come from options or from
        /// DataContext.
        /// </summary>
        static bool cliMode = false;
        /// <summary>
        /// Buffered lines are written with this default replaced by the current logSeparator, so
        /// they match lines written later.
        /// </summary>
        static string defaultLogSeparator = ";\t";
        static string logSeparator = defaultLogSeparator;
        /// <summary>
        /// Decimal mark wanted in the file; logDecimalUsersettings holds the other mark, which is
        /// swapped for it in sensor-only lines.
        /// </summary>
        static string logDecimalSettings;
        static string logDecimalUsersettings;
        /// <summary>
        /// False until WriteHeader finishes and reset by Stop; while false, data lines are buffered
        /// rather than written.
        /// </summary>
        static bool headerWritten = false;
        static List<string> tempBuffer = new List<string>();
        /// <summary>
        /// Stopwatch tick of the first logged event; timestamps are written as seconds since this
        /// tick, and zero means no base is set yet.
        /// </summary>
        static long currTicks = 0;
        /// <summary>
        /// Held while a messaging frame is built and sent. It is public, so code outside this class
        /// can take the same lock.
        /// </summary>
        public static object messagingLock = new object();
        static Thread messagingThread = null;
        /// <summary>
        /// Sensor string of the previous test-mode line; empty before the first one, so the first
        /// line never changes sensorDataChanges.
        /// </summary>
        static string prevSensorData = "";
        public static bool sensorDataChanges = false;

        /// <summary>
        /// Every header line goes through here and gets one leading '#', so callers that put "#" in
        /// their own text produce lines beginning "##".
        /// </summary>
        static void WriteCommentLine(string lineToBeWritten)
        {
            logStream.WriteLine(string.Format("#{0}", lineToBeWritten));
        }

        /// <summary>
        /// Write standard header values into the logging file
        /// </summary>
       static void WriteHeader()
        {
            // Worked example: with the setting ".", the mark to replace becomes ","; with any
            // other setting, such as ",", it becomes ".".
            logDecimalSettings = EvKit.Properties.Settings.Default.Log_decimal_settings;
            logDecimalUsersettings = (logDecimalSettings == ".") ? "," : ".";

            if (logStream != null)
            {
                // The CLI branch writes the input-file line for conversions, and in test mode it
                // adds the configuration files and any nonzero sample count. The GUI branch writes
                // board, stream and calibration details when online, and only the stream name when
                // offline.
                WriteCommentLine(" Log File Format Version = 1.0");
                if (cliMode)
                {
                    if (options != null)
                    {
                        if (options.InputFile != null)
                        {
                            WriteCommentLine(string.Format(" {0} CLI output from {1}", options.InputFile, DataContext.myMainWindow.Title));
                        }
                        if (options.TestMode == true)
                        {
                            WriteCommentLine(string.Format(" {0} Test Mode", DataContext.myMainWindow.Title));
                            WriteCommentLine(string.Format(" Stream Configuration File = {0}.json", DataContext.SensorStreamConfig));
                            WriteCommentLine(string.Format("# Board Configuration File = {0}.json", DataContext.BoardConfig));
                            if (options.TestSampleCount != 0)
                            {
                                WriteCommentLine(string.Format("# Test Sample Count = {0}", options.TestSampleCount));
                            }
                        }
                    }
                }
                else
                {
                    if (!DataContext.Offline)
                    {
                        WriteCommentLine(string.Format(" Board Configuration = {0}", DataContext.BoardConfig));
                        WriteCommentLine(string.Format(" Stream Configuration = {0}", DataContext.SelectedSensorStream));
                        WriteCommentLine(string.Format(" Stream Configuration File = {0}.json", DataContext.SensorStreamConfig));
                        if (DataContext.CalibrationFile != "")
                        {
                            WriteCommentLine(string.Format("# Calibration File = {0}", DataContext.CalibrationFile));
                        }
                    }
                    else
                    {
                        WriteCommentLine(string.Format(" Stream = {0}", DataContext.SensorStreamConfig));
                    }
                }
                WriteCommentLine(string.Format("# Logger version = {0}", DataContext.myMainWindow.Title));
                WriteCommentLine(DateTime.Now.ToString("# yyyy-MM-dd HH:mm:ss:fff"));

                if (!cliMode)
                {
                    // When the stream does not support fusion, no flags are written and the flags
                    // are forced to log sensor data only. The line writers read these flags later,
                    // so this step changes which columns every following line gets.
                    if (DataContext.StreamSupportsFusion)
                    {
                        WriteCommentLine(string.Format("# Log sensor data: {0}", DataContext.LogSensorData));
                        WriteCommentLine(string.Format("# Log quaternion data: {0}", DataContext.LogQuaternionData));
                    }
                    else
                    {
                        DataContext.LogSensorData = true;
                        DataContext.LogQuaternionData = false;
                    }
                }
                // Describes which columns a CLI conversion line holds. The four cases follow the
                // AddSensorData and AddTimeStamp options, and a nonzero range start or end gets
                // its own line.
                if (cliMode && options != null && options.TestMode == false)
                {
                    if (options.AddSensorData == false && options.AddTimeStamp == false)
                    {
                        WriteCommentLine("# Line data: Quaternion values");
                    }
                    else if (options.AddSensorData == true && options.AddTimeStamp == true)
                    {
                        WriteCommentLine("# Line data: Timestamp, Sensor data (acc, mag, gyro), Quaternion values");
                    }
                    else if (options.AddSensorData == true)
                    {
                        WriteCommentLine("# Line data: Sensor data (acc, mag, gyro), Quaternion values");
                    }
                    else if (options.AddTimeStamp == true)
                    {
                        WriteCommentLine("# Line data: Timestamp, Quaternion values");
                    }
                    if (options.DataRangeStart != 0)
                    {
                        WriteCommentLine(string.Format("# Starting from data index {0}", options.DataRangeStart));
                    }
                    if (options.DataRangeEnd != 0)
                    {
                        WriteCommentLine(string.Format("# Ending to data index {0}", options.DataRangeEnd));
                    }
                }

                // The fusion name is written only for a type in sensorFusionTypes, and only when
                // options is set and test mode is off.
                if ((cliMode || DataContext.LogQuaternionData) && sensorFusionTypes.Keys.Contains(DataContext.SensorFusionType) && (options != null && options.TestMode == false))
                {
                    WriteCommentLine(string.Format("# Sensor fusion: {0}", sensorFusionTypes[DataContext.SensorFusionType]));
                }

                // Column header lines are written in GUI mode when anything is logged, and in CLI
                // test mode.
                if ((!cliMode && (DataContext.LogQuaternionData || DataContext.LogSensorData)) || (options != null && options.TestMode))
                {
                    List<string> dataHdrs = new List<string>();
                    int dataHdrCounter = 0;
                    string separator = "";

                    // Header columns need a comma or semicolon. A tab or space separator falls
                    // back to ";", and otherwise the trimmed separator is used, so the default
                    // ";\t" becomes ";".
                    if (!logSeparator.Contains(",") && !logSeparator.Contains(";"))
                    {
                        // in order to write headers to the first line
                        separator = ";";
                    }
                    else
                    {
                        separator = logSeparator.Trim();
                    }

                    // A single DataHdr gives one header line; otherwise there is one line per
                    // entry in DataHdrs, and dataHdrCounter indexes streamIndList and
                    // PlotterSubChannelDataNames in step with them.
                    if (DataContext.DataHdr != "")
                    {
                        dataHdrs.Add(DataContext.DataHdr);
                    }
                    else
                    {
                        dataHdrs = DataContext.DataHdrs;
                    }
                    foreach (string hdr in dataHdrs)
                    {
                        // Worked example: with separator ";", stream index 3 and channel names ax
                        // and ay, the first line becomes "# timestamp;3;ax;ay", followed by
                        // ";qx;qy;qz;qw" when quaternions are logged.
                        string hdrNewLine = " timestamp" + separator;
                        if (ConnectionInterface.streamIndList.Count > 0)
                        {
                            hdrNewLine += ConnectionInterface.streamIndList[dataHdrCounter].ToString() + separator;
                            hdrNewLine += string.Join(separator, DataContext.PlotterSubChannelDataNames[dataHdrCounter]);
                        }
                        // Quaternion columns go only on the first header line in GUI mode, or on
                        // every line in test mode when AddQuaternionData is set.
                        if ((dataHdrCounter == 0 && DataContext.LogQuaternionData) || (cliMode && options != null && options.TestMode && options.AddQuaternionData))
                        {
                            hdrNewLine += string.Format("{0}qx{1}qy{2}qz{3}qw", separator, separator, separator, separator);
                        }
                        WriteCommentLine(hdrNewLine);
                        dataHdrCounter++;
                    }
                }

                // From here on, LogData writes straight to the file and first empties tempBuffer.
                headerWritten = true;
            }
        }

        /// <summary>
        /// Enters CLI mode
        /// </summary>
        static public void StartCli(Options cliOptions)
        {
            // StartCli follows one of three paths. In messaging mode it connects and serves frames
            // over a pipe or socket. In test mode it connects, starts streaming and logs to a
            // file. Otherwise it logs fusion output for an input file.
            cliMode = true;
            options = cliOptions;
            // An unknown fusion name is reported on stderr and leaves SensorFusionType unchanged;
            // null skips this step.
            if (options.SensorFusion != null)
            {
                if (options.SensorFusion == "acc_gyro")
                {
                    DataContext.SensorFusionType = SensorFusionType.ACC__GYRO;
                }
                else if (options.SensorFusion == "acc_mag_gyro")
                {
                    DataContext.SensorFusionType = SensorFusionType.ACC__MAG__GYRO;
                }
                else if (options.SensorFusion == "acc_mag")
                {
                    DataContext.SensorFusionType = SensorFusionType.ACC__MAG;
                }
                else
                {
                    Console.Error.WriteLine("Invalid sensor fusion type: {0}\nValid values: acc_gyro, acc_mag_gyro, acc_mag", options.SensorFusion);
                }
            }
            if ((Application.Current as App).MessagingMode == true)
            {
                SensorFusion.SensorFusion.Initialize();
                SensorFusion.SensorFusion.QuaternionChanged += OnQuaternionEvent;
                DataContext.BoardConfig = "dralenex_board_k1_build2_i2c";
                // Any value other than "win_ble" or "android_ble", including null, selects USB.
                if (options.Connection == "usb")
                {
                    DataContext.Connection = ConnectionType.USB;
                }
                else if (options.Connection == "win_ble")
                {
                    DataContext.Connection = ConnectionType.WIN__BLE;
                }
                else if (options.Connection == "android_ble")
                {
                    DataContext.Connection = ConnectionType.ANDROID__BLE;
                }
                else
                {
                    DataContext.Connection = ConnectionType.USB;
                }

                DataContext.AutoStreaming = false;

                // USB is auto-connected. For the BLE options, Connect is called only when no
                // connection exists yet.
                if (DataContext.Connection == ConnectionType.USB)
                {
                    ConnectionInterface.AutoConnectUSB();
                }
                else
                {
                    if (ConnectionInterface.IsConnected() == false)
                    {
                        ConnectionInterface.Connect();
                    }
                }
                // Wait until connection is established
                for (int i = 0; i < 5; i++)
                {
                    if (ConnectionInterface.IsConnected() == true)
                    {
                        Thread.Sleep(2000);
                        break;
                    }
                    else
                    {
                        if (i == 4)
                        {
                            Console.Out.WriteLine("Connection to device failed!");
                            Environment.Exit(1);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
                ConnectionInterface.enable9DFusionForUnity();

                // Start messaging in new thread
                if (options.UseNamedPipe == true)
                {
                    messagingThread = new Thread(() => MyPipeHandler.NamedPipe());
                }
                else
                {
                    messagingThread = new Thread(() => MyTcpListener.TcpServer(options.SocketPort));
                }
                messagingThread.IsBackground = true;
                messagingThread.Name = "MessagingThread";
                messagingThread.Start();
            }
            else if ((Application.Current as App).TestMode == true)
            {
                SensorFusion.SensorFusion.Initialize();
                SensorFusion.SensorFusion.QuaternionChanged += OnQuaternionEvent;
                DataContext.AutoStreaming = false;

                // The JSON is cleared before the name is assigned. A null JSON afterwards
                // therefore means the assignment did not fill it in, and the process exits.
                if (options.BoardConfig != "")
                {
                    DataContext.BoardConfigJSON = null;
                    DataContext.BoardConfig = options.BoardConfig;
                    if (DataContext.BoardConfigJSON == null)
                    {
                        Console.Error.WriteLine(string.Format("Invalid board config was given: ({0}) Program will now exit", options.BoardConfig));
                        Environment.Exit(1);
                    }
                }
                if (options.StreamConfig != "")
                {
                    DataContext.StreamConfigJSON = null;
                    DataContext.SensorStreamConfig = options.StreamConfig;
                    if (DataContext.StreamConfigJSON == null)
                    {
                        Console.Error.WriteLine(string.Format("Invalid stream config was given: ({0}) Program will now exit", options.StreamConfig));
                        Environment.Exit(1);
                    }
                }
                // Same connection mapping and wait loop as in messaging mode.
                if (options.Connection== "usb")
                {
                    DataContext.Connection = ConnectionType.USB;
                }
                else if (options.Connection=="win_ble")
                {
                    DataContext.Connection = ConnectionType.WIN__BLE;
                }
                else if (options.Connection=="android_ble")
                {
                    DataContext.Connection = ConnectionType.ANDROID__BLE;
                }
                else
                {
                    DataContext.Connection = ConnectionType.USB;
                }
                if (DataContext.Connection == ConnectionType.USB)
                {
                    ConnectionInterface.AutoConnectUSB();
                }
                else
                {
                    if (ConnectionInterface.IsConnected() == false)
                    {
                        ConnectionInterface.Connect();
                    }
                }
                // Wait until connection is established
                for (int i = 0; i < 5; i++)
                {
                    if (ConnectionInterface.IsConnected() == true)
                    {
                        Thread.Sleep(2000);
                        break;
                    }
                    else
                    {
                        if (i == 4)
                        {
                            Console.Out.WriteLine("Connection to device failed!");
                            Environment.Exit(1);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
                // Streaming is requested and then confirmed. streamIndList is polled up to five
                // times, one second apart, and the process exits if it is still empty.
                DataContext.Streaming = true;
                DataContext.WaitForStreamingChange();

                for (int i = 0; i < 5; i++)
                {
                    if (ConnectionInterface.streamIndList.Count > 0)
                    {
                        break;
                    }
                    else
                    {
                        if (i == 4)
                        {
                            Console.Out.WriteLine("Stream was not enabled!");
                            Environment.Exit(1);
                        }
                        else
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }

                // The file is opened only after the stream list is filled, because WriteHeader
                // reads streamIndList to build the column header lines.
                logStream = new StreamWriter(options.OutputFile);
                WriteHeader();

            }
            else
            {
                // Start logging straight away into the output file.
                if (options.OutputFile != null)
                {
                    outputFileName = options.OutputFile;
                }
                else
                {
                    string justFileName = Path.GetFileNameWithoutExtension(options.InputFile);
                    string directory = Path.GetDirectoryName(options.InputFile);
                    outputFileName = Path.Combine(directory, justFileName + "_output.txt");
                }
                SensorFusion.SensorFusion.QuaternionChanged += OnQuaternionEvent;
                logStream = new StreamWriter(outputFileName);
                WriteHeader();
            }
            // Every StartCli path reaches this point, so the worker exists even in messaging mode,
            // where no file is open.
            loggerThread = new MyWorkerThread("LoggerWorkerThread for CLI");
            loggerThread.Priority = ThreadPriority.Lowest;
            loggerThread.Start();
        }
        
        /// <summary>
        /// Once set, new events are no longer queued, and LogData(SensorDataEvent) writes nothing
        /// more, though dataIndex still counts.
        /// </summary>
        public static bool testSampleCountReachedInCLImode = false;
        /// <summary>
        /// Non-null while logging runs; the producer methods check it before queuing an action.
        /// </summary>
        private static MyWorkerThread loggerThread = null;

        /// <summary>
        /// Initialize necessary event handlers for logging start
        /// </summary>
        /// <param name="outputFile">The filename of output file</param>
        static public void Start(string outputFile)
        {
            // Start listening Quaternion events
            SensorFusion.SensorFusion.QuaternionChanged += OnQuaternionEvent;
            
            // If opening the file or writing the header throws, the exception is written to the
            // application error log, and no worker or separator is set up. The handler subscribed
            // above stays attached.
            try
            {
                logStream = new StreamWriter(outputFile);
                WriteHeader();

                // The separator is read only after WriteHeader, so the header is built with the
                // value held before this call. Quotes are removed and a literal backslash-t
                // becomes a tab, so "\t" in settings gives a tab.
                logSeparator = EvKit.Properties.Settings.Default.Log_separator.Trim().Replace("\\t", "\t").Replace("\"", "");

                // To make gui responsive logging in its own thread
                loggerThread = new MyWorkerThread("LoggerWorkerThread");
                loggerThread.Priority = ThreadPriority.Lowest;
                loggerThread.Start();
            }
            catch (Exception e)
            {
                EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("Logger::Start", e, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            }
        }


        /// <summary>
        /// Disables 9DOF Sensor Fusion event handlers
        /// </summary>
        static public void Stop()
        {
            // Waits up to ten seconds, checking once a second, for the queued actions to run, then
            // aborts the worker whether or not the queue is empty.
            if (loggerThread != null)
            {
                int count = 0;
                while (loggerThread.Count > 0)
                {
                    Thread.Sleep(1000);
                    count += 1;
                    if (count >= 10)
                    {
                        break;
                    }
                }
                try
                {
                    loggerThread.Abort();
                    loggerThread = null;
                }
                catch (Exception ex)
                {
                    EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("DataLogger::Stop:Logger thread abort:", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                }
            }

            // Only the file path is cleaned up here. The handler is detached, then the stream is
            // flushed and closed, and the header flag and timestamp base are reset so the next log
            // starts from zero seconds with a new header.
            if (logStream != null)
            {
                // Stop listening Quaternion events
                SensorFusion.SensorFusion.QuaternionChanged -= OnQuaternionEvent;

                logStream.Flush();
                logStream.Close();
                logStream.Dispose();
                logStream = null;

                // Reset variables for next log
                headerWritten = false;
                currTicks = 0;
            }
        }

        /// <summary>
        /// The array references are stored as they are, so later changes to the caller's arrays
        /// show up in the fallback columns.
        /// </summary>
        static public void StoreSensorData(float[] acc, float[] mag, float[] gyro)
        {
            acc_data = acc;
            mag_data = mag;
            gyro_data = gyro;
        }

        /// <summary>
        /// Each value is masked to its low 16 bits and written as four hex digits, so -1 gives
        /// "FFFF" and 300 gives "012C".
        /// </summary>
        private static string toHexString(List<Int32> values)
        {
            string s = "";
            foreach (Int32 value in values)
            {
                s += string.Format("{0:X4}", (value & 0xffff));
            }
            return s;
        }

        /// <summary>
        /// Each float becomes its four bytes in machine byte order, two hex digits per byte; on a
        /// little-endian machine 1.0f gives "0000803F".
        /// </summary>
        private static string toHexString(List<float> values)
        {
            string s = "";
            foreach (float value in values)
            {
                Byte[] arr = BitConverter.GetBytes(value);
                StringBuilder sb = new StringBuilder();
                foreach (var item in arr) sb.Append(item.ToString("X2"));
                s += sb.ToString();
            }
            return s;
        }

        /// <summary>
        /// Runs on the thread that raises the event and only queues the work, so formatting and
        /// writing happen on the logger worker.
        /// </summary>
        private static void OnQuaternionEvent(object sender, SensorFusion.QuaternionEvent e)
        {
            if (loggerThread != null && !testSampleCountReachedInCLImode)
            {
                Action act = () => { LogData(e); };
                loggerThread.Add(act);
            }
        }

        /// <summary>
        /// Public entry points for raw samples. Each wraps the data and timestamp in a
        /// SensorDataEvent on the worker; samples are dropped when no worker runs, the data is
        /// null, or the sample limit has been reached.
        /// </summary>
        public static void LogData(double[] sensorData, long ts, int streamIndex=0)
        {
            if (loggerThread != null && sensorData!=null && !testSampleCountReachedInCLImode)
            {
                Action act = () => { LogData(new SensorDataEvent() { RAW_SENSOR_DATA=sensorData, TIME_STAMP=ts, STREAM_INDEX=streamIndex }); };
                loggerThread.Add(act);
            }
        }

        /// <summary>
        /// The list is captured and converted only when the action runs, so the values written are
        /// those the list holds at that time.
        /// </summary>
        public static void LogData(List<int> sensorData, long ts, int streamIndex = 0)
        {
            if (loggerThread != null && sensorData != null && !testSampleCountReachedInCLImode)
            {
                Action act = () =>
                {
                    SensorDataEvent se = new SensorDataEvent();
                    se.RAW_SENSOR_DATA = sensorData.Select(Convert.ToDouble).ToArray();
                    se.TIME_STAMP = ts;
                    se.STREAM_INDEX = streamIndex;
                    LogData(se); 
                };
                loggerThread.Add(act);
            }

        }

        public static void LogData(List<double> sensorData, long ts, int streamIndex = 0)
        {
            if (loggerThread != null && sensorData != null && !testSampleCountReachedInCLImode)
            {
                Action act = () =>
                {
                    LogData(new SensorDataEvent() { RAW_SENSOR_DATA = sensorData.ToArray(), TIME_STAMP = ts, STREAM_INDEX = streamIndex });
                };
                loggerThread.Add(act);
            }

        }

        /// <summary>
        /// Builds a line of timestamp and sensor columns, with no quaternion columns, and writes it
        /// with the decimal-mark swap applied.
        /// </summary>
        static void LogData(SensorDataEvent e)
        {
            dataIndex++;
            if (testSampleCountReachedInCLImode)
            {
                // Do nothing
            }
            else if (logStream != null)
            {
                string logLine = "";
                string sensorDataStr = "";
                List<double> sensorData = new List<double>();
                // With no raw data, the nine stored acc, mag and gyro values are written instead.
                if (e.RAW_SENSOR_DATA != null)
                {
                    sensorData.AddRange(e.RAW_SENSOR_DATA);
                }
                if (sensorData.Count > 0)
                {
                    sensorDataStr = string.Join(logSeparator, sensorData);
                }
                else
                {
                    sensorDataStr = string.Join(logSeparator, acc_data[0].ToString(),
                        acc_data[1].ToString(), acc_data[2].ToString(), mag_data[0].ToString(), mag_data[1].ToString(),
                        mag_data[2].ToString(), gyro_data[0].ToString(), gyro_data[1].ToString(), gyro_data[2].ToString());
                }
                // In test mode this records whether the sensor string differs from the previous
                // line's, through the public sensorDataChanges flag.
                if (cliMode && options != null && options.TestMode == true)
                {
                    if (prevSensorData != "")
                    {
                        if (prevSensorData == sensorDataStr)
                        {
                            sensorDataChanges = false;
                        }
                        else
                        {
                            sensorDataChanges = true;
                        }
                    }
                    prevSensorData = sensorDataStr;
                }
                // Worked example: with start 10 and end 20, events at indices 1 to 9 and from 21
                // on are counted but not written.
                if (cliMode && options != null && ((options.DataRangeStart != 0 && options.DataRangeStart > dataIndex)
                    || (options.DataRangeEnd != 0) && (options.DataRangeEnd < dataIndex)))
                {
                    // User has give end index (dataIndex) after which no logging will be made.
                    return;
                }
                string[] components = new string[] { "time_stamp", "sensor_data" };
                bool separatorWritten = false;
                foreach (string component in components)
                {
                    // The timestamp is seconds since currTicks, which is the first event's tick or
                    // reset to an earlier tick when time goes backwards. A difference of
                    // Stopwatch.Frequency/2 ticks gives "0.500000000".
                    if (component == "time_stamp")
                    {   // Log always in GUI mode; in cli mode only if option was selected from cli args OR if test mode
                        if (!cliMode || (cliMode && options.AddTimeStamp == true) || (cliMode && options != null && options.TestMode == true))
                        {
                            if (separatorWritten)
                            {
                                logLine += logSeparator;
                            }
                            if (currTicks == 0)
                            {   // For the first additon
                                currTicks = e.TIME_STAMP;
                            }
                            if (currTicks > e.TIME_STAMP)
                            {   // Case when the streaming is intentionally interupted OR unintentionally i.e. data is lost
                                currTicks = e.TIME_STAMP;
                            }
                            var currTimeInSeconds = (Convert.ToDouble(e.TIME_STAMP-currTicks) / Convert.ToDouble(Stopwatch.Frequency));
                            logLine += string.Format("{0:F9}", currTimeInSeconds);
                            separatorWritten = true;
                        }
                        else
                        {
                            separatorWritten = false;
                        }
                    }
                    else if (component == "sensor_data")
                    {
                        // In CLI mode the AddSensorData option decides whether sensor columns are
                        // written; in GUI mode the LogSensorData flag does.
                        if ((cliMode && options.AddSensorData == true) || (!cliMode && DataContext.LogSensorData))
                        {
                            if (separatorWritten)
                            {
                                logLine += logSeparator;
                            }
                            logLine += sensorDataStr;
                            separatorWritten = true;
                        }
                        else
                        {
                            separatorWritten = false;
                        }
                    }
                }
                if (logLine != "")
                {
                    // Lines are held until WriteHeader has run, so data never comes before the
                    // header.
                    if (headerWritten == false)
                    {
                        tempBuffer.Add(logLine);
                    }
                    else
                    {
                        if (tempBuffer.Count > 0)
                        {   // Writes buffered comment lines
                            foreach (string bufferLine in tempBuffer)
                            {
                                logStream.WriteLine(bufferLine.Replace(defaultLogSeparator, logSeparator));
                            }
                            tempBuffer.Clear();
                        }
                        // The line is split on the separator and the mark is swapped in each part
                        // only, so a comma separator is left untouched. With "," as the setting,
                        // "0.5" becomes "0,5".
                        logLine = string.Join(logSeparator, logLine.Split(new string[] { logSeparator }, StringSplitOptions.None).Select(part => part.Replace(logDecimalUsersettings, logDecimalSettings)));
                        logStream.WriteLine(logLine);
                        logStream.Flush();
                    }
                }
            }
        }

        private static void LogData(SensorFusion.QuaternionEvent e)
        {
            // In CLI messaging mode each quaternion event becomes a hex frame for the pipe or
            // socket instead of a file line.
            if (options != null && (Application.Current as App).MessagingMode)
            {
                // Taken while the frame is built and sent, so frames from concurrent events are
                // not interleaved.
                lock (messagingLock)
                {
                    // Get raw data in most recent units and convert to real world values
                    double acc_scale = 0.0005981445428915322;   // 2G setting
                    double mag_scale = 0.03662109375;
                    double gyro_scale = 0.0625;
                    // The first nine SENSOR_DATA entries are read as acc, mag and gyro triples and
                    // divided by their scale factors; the results also replace the stored arrays
                    // used as fallback file columns.
                    acc_data = new float[] { (float)(e.SENSOR_DATA[0] / acc_scale), (float)(e.SENSOR_DATA[1] / acc_scale), (float)(e.SENSOR_DATA[2] / acc_scale) };
                    mag_data = new float[] { (float)(e.SENSOR_DATA[3] / mag_scale), (float)(e.SENSOR_DATA[4] / mag_scale), (float)(e.SENSOR_DATA[5] / mag_scale) };
                    gyro_data = new float[] { (float)(e.SENSOR_DATA[6] / gyro_scale), (float)(e.SENSOR_DATA[7] / gyro_scale), (float)(e.SENSOR_DATA[8] / gyro_scale) };

                    // Swap data axles to correct orientation
                    List<Int32> sensorData = new List<Int32>(new Int32[] { (Int32)gyro_data[0], (Int32)gyro_data[2], (Int32)gyro_data[1],
                    (Int32)acc_data[0], (Int32)acc_data[2], (Int32)acc_data[1] });

                    List<float> quaternionData = new List<float>();
                    string messageToSend = toHexString(sensorData);
                    if (options.AddQuaternionData)
                    {
                        quaternionData.Add(e.W);
                        quaternionData.Add(e.X);
                        quaternionData.Add(e.Y);
                        quaternionData.Add(e.Z);
                        messageToSend += toHexString(quaternionData);
                    }
                    // Frames are sent only to a connected pipe or socket. Write failures are
                    // ignored, and the frame is dropped.
                    if (options.UseNamedPipe)
                    {
                        if (MyPipeHandler.serverStream != null && MyPipeHandler.serverStream.IsConnected == true)
                        {
                            byte[] bBuf = System.Text.Encoding.UTF8.GetBytes(messageToSend);
                            try
                            {
                                MyPipeHandler.serverStream.Write(bBuf, 0, bBuf.Length);
                            }
                            catch (Exception)
                            {
                                // Can't write to the pipe.
                            }
                        }
                    }
                    else
                    {
                        if (MyTcpListener.stream != null && MyTcpListener.client != null && MyTcpListener.client.Connected == true)
                        {
                            byte[] bBuf = System.Text.Encoding.UTF8.GetBytes(messageToSend);
                            try
                            {
                                MyTcpListener.stream.Write(bBuf, 0, bBuf.Length);
                            }
                            catch (IOException)
                            {
                                // Can't write to the socket.
                            }
                        }
                    }
                }
            }
            else
            {
                // Proceed with normal logging
                dataIndex++;
                if (logStream != null)
                {
                    string logLine = "";
                    string sensorDataStr = "";
                    // Each quaternion value has eight decimals, for example 0.70710678; the values
                    // are joined in W, X, Y, Z order.
                    string quaternionDataStr = string.Join(logSeparator, e.W.ToString("0.00000000"), e.X.ToString("0.00000000"), e.Y.ToString("0.00000000"), e.Z.ToString("0.00000000"));
                    List<double> sensorData = new List<double>();
                    if (e.RAW_SENSOR_DATA != null)
                    {
                        sensorData.AddRange(e.RAW_SENSOR_DATA);
                    }
                    if (sensorData.Count > 0)
                    {
                        sensorDataStr = string.Join(logSeparator, sensorData);
                    }
                    else
                    {
                        sensorDataStr = string.Join(logSeparator, acc_data[0].ToString(),
                            acc_data[1].ToString(), acc_data[2].ToString(), mag_data[0].ToString(), mag_data[1].ToString(),
                            mag_data[2].ToString(), gyro_data[0].ToString(), gyro_data[1].ToString(), gyro_data[2].ToString());
                    }
                    if (cliMode && options!=null && options.TestMode == true)
                    {
                        if (prevSensorData != "")
                        {
                            if (prevSensorData == sensorDataStr)
                            {
                                sensorDataChanges = false;
                            }
                            else
                            {
                                sensorDataChanges = true;
                            }
                        }
                        prevSensorData = sensorDataStr;
                    }
                    if (cliMode && options!= null && ((options.DataRangeStart != 0 && options.DataRangeStart > dataIndex)
                        || (options.DataRangeEnd != 0) && (options.DataRangeEnd < dataIndex)))
                    {
                        // User has give end index (dataIndex) after which no logging will be made.
                        return;
                    }
                    string[] components = new string[] { "time_stamp", "sensor_data", "quaternion_data" };
                    bool separatorWritten = false;
                    foreach (string component in components)
                    {
                        if (component == "time_stamp")
                        {   // Log always in GUI mode; in cli mode only if option was selected from cli args OR if test mode
                            if (!cliMode || (cliMode && options.AddTimeStamp == true) || (cliMode && options!= null && options.TestMode == true))
                            {
                                if (separatorWritten)
                                {
                                    logLine += logSeparator;
                                }
                                if (currTicks==0)
                                {   // For the first additon
                                    currTicks = e.TIME_STAMP;
                                }
                                if (currTicks > e.TIME_STAMP)
                                {   // Case when the streaming is intentionally interupted OR unintentionally i.e. data is lost
                                    currTicks = e.TIME_STAMP;
                                }
                                var currTimeInSeconds = (Convert.ToDouble(e.TIME_STAMP - currTicks) / Convert.ToDouble(Stopwatch.Frequency));
                                logLine += string.Format("{0:F9}", currTimeInSeconds);
                                // The first entry of streamIndList follows the time, which
                                // requires the list to be non-empty whenever a timestamp is
                                // written.
                                logLine += string.Format("{0}{1}", logSeparator, ConnectionInterface.streamIndList[0]);
                                separatorWritten = true;
                            }
                            else
                            {
                                separatorWritten = false;
                            }
                        }
                        else if (component == "sensor_data")
                        {
                            if ((cliMode && options.AddSensorData == true) || (!cliMode && DataContext.LogSensorData))
                            {
                                if (separatorWritten)
                                {
                                    logLine += logSeparator;
                                }
                                logLine += sensorDataStr;
                                separatorWritten = true;
                            }
                        }
                        else if (component == "quaternion_data")
                        {
                            // Quaternion columns are always written in CLI conversion, in test
                            // mode only with AddQuaternionData, and in GUI mode when
                            // LogQuaternionData is set.
                            if ((cliMode && options != null && options.TestMode == false) || 
                                (cliMode && options != null && options.TestMode == true && options.AddQuaternionData == true)
                                || DataContext.LogQuaternionData == true)
                            {
                                if (separatorWritten)
                                {
                                    logLine += logSeparator;
                                }
                                logLine += quaternionDataStr;
                            }
                        }
                    }
                    // Same buffering as the sensor-only writer, but these lines are written
                    // without the decimal-mark swap.
                    if (logLine != "")
                    {
                        if (headerWritten == false)
                        {
                            tempBuffer.Add(logLine);
                        }
                        else
                        {
                            if (tempBuffer.Count > 0)
                            {   // Writes buffered comment lines
                                foreach (string bufferLine in tempBuffer)
                                {
                                    logStream.WriteLine(bufferLine.Replace(defaultLogSeparator, logSeparator));
                                }
                                tempBuffer.Clear();
                            }
                            logStream.WriteLine(logLine);
                            logStream.Flush();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Header text for each fusion type; WriteHeader writes a fusion line only for types listed
        /// here.
        /// </summary>
        private static Dictionary<SensorFusionType, string> sensorFusionTypes = new Dictionary<SensorFusionType, string>()
        {
            {SensorFusionType.ACC__GYRO, "Accelerometer + Gyroscope" },
            {SensorFusionType.ACC__MAG__GYRO, "Accelerometer + Magnetometer + Gyroscope" },
            {SensorFusionType.ACC__MAG, "Accelerometer + Magnetometer" }
        };

        /// <summary>
        /// Starts the TCP server thread only when socket output is enabled, a nonzero port is set,
        /// and no messaging thread exists yet.
        /// </summary>
        private static void PrepareSocketOutput()
        {
            // Check if output to be prepared:
            if (EvKit.Properties.Settings.Default.Socket_output && EvKit.Properties.Settings.Default.Socket_port != 0 && messagingThread == null)
            {
                // Create listener
                messagingThread = new Thread(() => MyTcpListener.TcpServer(EvKit.Properties.Settings.Default.Socket_port));
                messagingThread.IsBackground = true;
                messagingThread.Name = "MessagingThread";
                messagingThread.Start();
            }
        }

        /// <summary>
        /// Data is written only when a client is connected and its stream exists; otherwise it is
        /// dropped. An IOException is reported on stderr, while other exceptions reach the caller.
        /// </summary>
        public static void Write2Socket(byte[] data)
        {
            if (messagingThread == null)
            {   // Try to recreate the connection
                PrepareSocketOutput();
            }
            if (MyTcpListener.client != null && MyTcpListener.client.Connected && MyTcpListener.stream != null)
            {
                try
                {
                    MyTcpListener.stream.Write(data, 0, data.Length);
                }
                catch (System.IO.IOException exc)
                {
                    Console.Error.WriteLine("Error in writing to socket: {0}", exc);
                }
            }
        }
    }
}
