/*
 * Event arguments for one sensor sample: three double arrays of readings, a timestamp and a stream
 * index.
 */
using System;
using System.Numerics;

namespace Connection
{
    public class SensorDataEvent : EventArgs
    {
        public double[] SENSOR_DATA { get; set; }
        public double[] RAW_SENSOR_DATA { get; set; }
        public double[] PROCESSED_SENSOR_DATA { get; set;}
        public long TIME_STAMP { get; set; }
        public int STREAM_INDEX { get; set; }
    }
}
