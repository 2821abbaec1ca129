/*
 * Declares the command-line switches as properties that the CommandLine library fills from their
 * Option attributes. A switch that is left out keeps its Default, so the ranges and the sample
 * count read 0, the connection reads usb and the port reads 27015. GetUsage builds the help screen
 * from this same type, so it always lists the options and help texts declared here.
 */
using CommandLine;
using CommandLine.Text;

namespace EvKit
{
	/// <summary>
	/// The command-line options. Every run with --cli works without the main window: it replays a
	/// recorded file, runs a board test, or sends the live data to a named pipe or a socket.
	/// </summary>
	public class Options
    {
        [Option("cli", HelpText = "Run in command-line mode.")]
        public bool CLI { get; set; }

        [Option("input", HelpText = "Recorded data file to replay through the sensor fusion.")]
        public string InputFile { get; set; }

        [Option("output", HelpText = "Output file. Default: the input file's name with _output, or the test's name.")]
        public string OutputFile { get; set; }

        [Option("sensor_fusion", HelpText = "Fusion type: acc_gyro, acc_mag_gyro or acc_mag.")]
        public string SensorFusion { get; set; }

        [Option("timestamp", HelpText = "Add the timestamp column to the output.")]
        public bool AddTimeStamp { get; set; }

        [Option("sensor_data", HelpText = "Add the sensor data columns to the output.")]
        public bool AddSensorData { get; set; }

        [Option("quaternion", HelpText = "Add the quaternion columns to a test's output.")]
        public bool AddQuaternionData { get; set; }

        [Option("range_start", Default = 0L, HelpText = "First sample to use (1-based, 0 = from the start).")]
        public long DataRangeStart { get; set; }

        /// <summary>
        /// When the replay runs from the command line, SensorFusion.ReadFileData passes this value
        /// to RecordedDataReader.Read, which stops after that many accepted samples. For example,
        /// range_end 20 yields samples 1 to 20, and lines of another stream id do not count toward
        /// the 20.
        /// </summary>
        [Option("range_end", Default = 0L, HelpText = "Last sample to use (1-based, 0 = to the end).")]
        public long DataRangeEnd { get; set; }

        [Option("test", HelpText = "Test mode: connect to a board, stream and log the samples.")]
        public bool TestMode { get; set; }

        [Option("board_config", Default = "", HelpText = "Board configuration name (test and messaging modes).")]
        public string BoardConfig { get; set; }

        [Option("stream_config", Default = "", HelpText = "Stream configuration name (test and messaging modes).")]
        public string StreamConfig { get; set; }

        [Option("connection", Default = "usb", HelpText = "Connection: usb, win_ble or android_ble.")]
        public string Connection { get; set; }

        [Option("sample_count", Default = 0L, HelpText = "Test mode: stop after this many samples (0 = no limit).")]
        public long TestSampleCount { get; set; }

        [Option("pipe", HelpText = "Send the live data to the named pipe SolnotoEvKitUnity.")]
        public bool UseNamedPipe { get; set; }

        [Option("socket", HelpText = "Send the live data over TCP on 127.0.0.1.")]
        public bool SocketMode { get; set; }

        /// <summary>
        /// Read only together with --socket; --socket_port 5000 alone changes nothing.
        /// </summary>
        [Option("socket_port", Default = 27015, HelpText = "TCP port of the socket mode.")]
        public int SocketPort { get; set; }

        public string GetUsage()
        {
            // A lone --help makes the parse end in a help request rather than in options, and
            // AutoBuild turns that result into the usage text. The two lambdas pass the built text
            // and its examples through unchanged.
            return HelpText.AutoBuild(new Parser().ParseArguments<Options>(new[] { "--help" }), h => h, e => e).ToString();
        }
    }
}
