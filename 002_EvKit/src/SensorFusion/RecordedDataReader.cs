using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Connection;

namespace SensorFusion
{
    /// <summary>
    /// Reads back the fusion samples of a file that Logger.DataLogger wrote. Lines starting with
    /// "#" are comments and column headers. A data line holds the timestamp in seconds, the stream
    /// id, the raw acc, mag and gyro counts (x, y, z each), and after them the quaternion, which is
    /// not read. Lines of another stream id than the first one, and lines too short for a sample,
    /// are skipped.
    /// </summary>
    public class RecordedDataReader
    {
        /// <summary>
        /// Counts to m/s², µT and °/s, the factors of ConvertFuncs.GetFusionMultiplierForChannel.
        /// </summary>
        public static readonly double[] FusionMultipliers =
        {
            0.0005981445428915322, 0.0005981445428915322, 0.0005981445428915322,
            0.03662109375, 0.03662109375, 0.03662109375,
            0.0625, 0.0625, 0.0625
        };

        private readonly string[] separators;
        private readonly string decimalMark;

        /// <summary>
        /// The stream id of the samples read, as the logger writes it after the timestamp.
        /// </summary>
        public byte StreamId { get; private set; }

        /// <param name="separator">The Log_separator setting, e.g. ";\t"; spaces and tabs around a mark are ignored.</param>
        /// <param name="decimalMark">The Log_decimal_settings setting.</param>
        public RecordedDataReader(string separator, string decimalMark)
        {
            separators = new[] { separator.Trim() != "" ? separator.Trim() : separator };
            this.decimalMark = decimalMark;
        }

        /// <summary>
        /// Yields each sample with SENSOR_DATA scaled for the fusion, RAW_SENSOR_DATA as recorded
        /// and TIME_STAMP in Stopwatch ticks.
        /// </summary>
        /// <param name="rangeEnd">Last sample to read, 1-based; 0 reads to the end.</param>
        public IEnumerable<SensorDataEvent> Read(TextReader reader, long rangeEnd)
        {
            long count = 0;
            bool idKnown = false;
            string line;
            while ((line = reader.ReadLine()) != null && (rangeEnd == 0 || count < rangeEnd))
            {
                if (line.StartsWith("#"))
                {
                    continue;
                }
                string[] fields = line.Split(separators, StringSplitOptions.None);
                double[] values = new double[11];
                bool valid = fields.Length >= values.Length;
                for (int i = 0; valid && i < values.Length; i++)
                {
                    valid = double.TryParse(fields[i].Trim().Replace(decimalMark, "."), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                }
                if (!valid || (idKnown && values[1] != StreamId))
                {
                    continue;
                }
                idKnown = true;
                StreamId = (byte)values[1];
                count++;
                double[] raw = new double[9];
                double[] scaled = new double[9];
                for (int i = 0; i < 9; i++)
                {
                    raw[i] = values[i + 2];
                    scaled[i] = raw[i] * FusionMultipliers[i];
                }
                yield return new SensorDataEvent()
                {
                    SENSOR_DATA = scaled,
                    RAW_SENSOR_DATA = raw,
                    TIME_STAMP = (long)Math.Round(values[0] * Stopwatch.Frequency)
                };
            }
        }
    }
}
