using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Connection;
using EvKit;

namespace SensorFusion
{
    /// <summary>
    /// Reads back the fusion samples of a file that Logger.DataLogger wrote. Lines starting with
    /// "#" are comments and column headers. A data line holds the timestamp in seconds, the stream
    /// id, the raw counts of the stream's sensors (x, y, z each), and after them maybe the
    /// quaternion, which is not read. The first column header line names the sensor columns, and
    /// qx, qy, qz, qw after them; without one, they are acc, mag and gyro. Six columns are acc and
    /// gyro, or acc and mag for ACC+MAG. The logger writes numbers in the current culture, so "."
    /// and "," are both read as the decimal mark. Lines of another stream id than the first one,
    /// and lines too short for a sample, are skipped.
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
        private readonly SensorFusionType fusionType;

        /// <summary>
        /// The stream id of the samples read, as the logger writes it after the timestamp.
        /// </summary>
        public byte StreamId { get; private set; }

        /// <param name="separator">The Log_separator setting, e.g. ";\t"; spaces and tabs around a mark are ignored.</param>
        /// <param name="fusionType">The fusion type of the replay.</param>
        public RecordedDataReader(string separator, SensorFusionType fusionType)
        {
            separators = new[] { separator.Trim() != "" ? separator.Trim() : separator };
            this.fusionType = fusionType;
        }

        /// <summary>
        /// Yields each sample with SENSOR_DATA scaled for the fusion in the acc, mag, gyro layout,
        /// RAW_SENSOR_DATA as recorded and TIME_STAMP in Stopwatch ticks.
        /// </summary>
        /// <param name="rangeEnd">Last sample to read, 1-based; 0 reads to the end.</param>
        public IEnumerable<SensorDataEvent> Read(TextReader reader, long rangeEnd)
        {
            long count = 0;
            bool idKnown = false;
            int columns = 0;
            string line;
            while ((line = reader.ReadLine()) != null && (rangeEnd == 0 || count < rangeEnd))
            {
                if (line.StartsWith("#"))
                {
                    if (columns == 0 && line.StartsWith("# timestamp"))
                    {
                        // "# timestamp", the stream id, the sensor columns and maybe qx, qy, qz, qw;
                        // the header takes ";" between names, or "," where that is the separator.
                        string[] names = line.Split(';', ',');
                        int quaternion = Array.IndexOf(names, "qx");
                        columns = (quaternion < 0 ? names.Length : quaternion) - 2;
                    }
                    continue;
                }
                columns = columns > 0 ? columns : 9;
                string[] fields = line.Split(separators, StringSplitOptions.None);
                double[] values = new double[2 + columns];
                bool valid = fields.Length >= values.Length;
                for (int i = 0; valid && i < values.Length; i++)
                {
                    valid = double.TryParse(fields[i].Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                }
                if (!valid || (idKnown && values[1] != StreamId))
                {
                    continue;
                }
                idKnown = true;
                StreamId = (byte)values[1];
                count++;
                double[] raw = new double[columns];
                Array.Copy(values, 2, raw, 0, columns);
                double[] scaled = new double[9];
                for (int i = 0; i < columns && i < 9; i++)
                {
                    int slot = i < 3 || columns != 6 || fusionType == SensorFusionType.ACC__MAG ? i : i + 3;
                    scaled[slot] = raw[i] * FusionMultipliers[slot];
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
