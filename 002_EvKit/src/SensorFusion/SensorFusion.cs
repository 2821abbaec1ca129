using System;
using System.Diagnostics;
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
    /// Turns the accelerometer, magnetometer and gyroscope stream into an orientation quaternion.
    /// </summary>
    public static class SensorFusion
    {
        public static MainViewModel DataContext;
        public static long sampleCounter = 0;
        public static event QuaternionEventHandler QuaternionChanged;

        private static Exception Pending() => new NotImplementedException("pending: SensorFusion");

        public static void Initialize() => throw Pending();
        public static void ChangeFusionType() => throw Pending();
        public static void SetSensorDataEvent(SensorDataEvent e) => throw Pending();
        public static void IncreaseSampleCount(SensorDataEvent e) => throw Pending();
        public static void ReadFileData(string file, bool cliMode) => throw Pending();
    }
}
