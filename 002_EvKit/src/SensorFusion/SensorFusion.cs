using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using EvKit;
using Connection;

namespace SensorFusion
{
    public delegate void QuaternionEventHandler(object sender, QuaternionEvent e);

    /// <summary>
    /// One orientation of the board, with the sensor data it was computed from.
    /// </summary>
    public class QuaternionEvent : EventArgs
    {
        public float W;
        public float X;
        public float Y;
        public float Z;
        public double[] SENSOR_DATA;
        public double[] RAW_SENSOR_DATA;
        public long TIME_STAMP;
    }

    /// <summary>
    /// Turns the accelerometer, magnetometer and gyroscope stream into an orientation quaternion,
    /// and counts the samples of every stream into the view model's ODR once a second.
    /// </summary>
    public static class SensorFusion
    {
        public static MainViewModel DataContext;
        public static long sampleCounter = 0;
        public static event QuaternionEventHandler QuaternionChanged;

        private static readonly FusionFilter filter = new FusionFilter();
        private static readonly object filterLock = new object();
        private static Timer odrTimer = null;
        private static long lastSampleCount = 0;

        /// <summary>
        /// Applies the fusion type and, in the window, starts the once-a-second rate count.
        /// </summary>
        public static void Initialize()
        {
            ChangeFusionType();
            if (odrTimer == null && !((App)Application.Current).options.CLI)
            {
                odrTimer = new Timer(OnOdrTimerElapsed, null, 1000, 1000);
            }
        }

        /// <summary>
        /// Applies MainViewModel.SensorFusionType; the orientation starts again from the next sample.
        /// </summary>
        public static void ChangeFusionType()
        {
            // The view model sets its fusion type while it is built, before it is handed here.
            if (DataContext == null)
            {
                return;
            }
            lock (filterLock)
            {
                filter.Type = DataContext.SensorFusionType;
                filter.Reset();
            }
        }

        /// <summary>
        /// Fusion input: SENSOR_DATA holds acc, mag and gyro x,y,z scaled to m/s², µT and °/s,
        /// TIME_STAMP is in Stopwatch ticks. Raises QuaternionChanged with the new orientation.
        /// </summary>
        public static void SetSensorDataEvent(SensorDataEvent e)
        {
            QuaternionEvent q;
            lock (filterLock)
            {
                sampleCounter++;
                if (!filter.Update(e.SENSOR_DATA, e.TIME_STAMP))
                {
                    return;
                }
                q = new QuaternionEvent()
                {
                    W = (float)filter.W,
                    X = (float)filter.X,
                    Y = (float)filter.Y,
                    Z = (float)filter.Z,
                    SENSOR_DATA = e.SENSOR_DATA,
                    RAW_SENSOR_DATA = e.RAW_SENSOR_DATA,
                    TIME_STAMP = e.TIME_STAMP
                };
            }
            QuaternionChanged?.Invoke(null, q);
        }

        /// <summary>
        /// Counts a sample of a stream without fusion.
        /// </summary>
        public static void IncreaseSampleCount(SensorDataEvent e)
        {
            sampleCounter++;
        }

        /// <summary>
        /// Samples of the last second give the ODR. A rate that stays at 0 while streaming opens the
        /// no-data popup.
        /// </summary>
        private static void OnOdrTimerElapsed(object state)
        {
            if (DataContext == null)
            {
                return;
            }
            long count = sampleCounter;
            int odr = (int)(count - lastSampleCount);
            lastSampleCount = count;
            DataContext.ODRNotChanging = odr == DataContext.ODR;
            DataContext.ODR = odr;
            DataContext.NoDataWindowVisible = DataContext.Streaming && odr == 0 && DataContext.ODRNotChanging;
        }

        /// <summary>
        /// Replays a file that Logger.DataLogger wrote through the fusion, and returns at its end.
        /// The command line replays at full speed up to Options.DataRangeEnd; the logger leaves out
        /// the samples before Options.DataRangeStart, which still settle the orientation. The window
        /// replays at the recorded pace and returns early when the offline mode is left.
        /// </summary>
        public static void ReadFileData(string file, bool cliMode)
        {
            string separator = EvKit.Properties.Settings.Default.Log_separator.Trim().Replace("\\t", "\t").Replace("\"", "");
            long rangeEnd = cliMode ? ((App)Application.Current).options.DataRangeEnd : 0;
            lock (filterLock)
            {
                filter.Reset();
                // Without a fusion type, all the recorded sensors are used.
                if (filter.Type == SensorFusionType.NO__FUSION || filter.Type == SensorFusionType.NO_FUSION)
                {
                    filter.Type = SensorFusionType.ACC__MAG__GYRO;
                }
            }
            RecordedDataReader reader = new RecordedDataReader(separator, filter.Type);
            long startTicks = Stopwatch.GetTimestamp();
            long? firstTimeStamp = null;
            using (StreamReader stream = new StreamReader(file))
            {
                foreach (SensorDataEvent e in reader.Read(stream, rangeEnd))
                {
                    // The logger writes this stream id after each timestamp.
                    if (ConnectionInterface.streamIndList.Count == 0)
                    {
                        ConnectionInterface.streamIndList.Add(reader.StreamId);
                    }
                    // The logger takes a timestamp of 0 as not set, so replayed time starts now.
                    e.TIME_STAMP += startTicks;
                    if (!cliMode)
                    {
                        if (!DataContext.Offline)
                        {
                            return;
                        }
                        firstTimeStamp = firstTimeStamp ?? e.TIME_STAMP;
                        while (Stopwatch.GetTimestamp() - startTicks < e.TIME_STAMP - firstTimeStamp)
                        {
                            Thread.Sleep(1);
                        }
                    }
                    SetSensorDataEvent(e);
                }
            }
        }
    }
}
