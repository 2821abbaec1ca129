/*
 * Replays synthetic recordings through RecordedDataReader and drives FusionFilter with built
 * samples at 100 Hz. It checks how recorded lines are parsed, scaled and timestamped, and how the
 * filter orients the board. A sample has nine values, each as x, y and z: acceleration in m/s²,
 * magnetic field in µT and angular rate in °/s. Timestamps are Stopwatch ticks. The helpers read
 * the quaternion back as a yaw or a total rotation angle in degrees.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EvKit;
using SensorFusion;
using Xunit;

namespace EvKit.Tests
{
    public class SensorFusionTests
    {
        const double G = 9.80665;
        /// <summary>
        /// i * Tick is the timestamp of the i-th sample, 10 ms apart.
        /// </summary>
        static readonly long Tick = Stopwatch.Frequency / 100;   // 100 Hz

        /// <summary>Acc (m/s²), mag (µT) and gyro (°/s) of a flat board whose heading is headingDeg.</summary>
        static double[] Flat(double headingDeg, double gyroX = 0, double gyroZ = 0)
        {
            double h = headingDeg * Math.PI / 180;
            // The 30 µT horizontal field points along x at heading 0 and along -y at 90°; the -40
            // µT vertical part and gravity on z stay fixed.
            return new[] { 0, 0, G, 30 * Math.Cos(h), -30 * Math.Sin(h), -40, gyroX, 0, gyroZ };
        }

        /// <summary>
        /// For a rotation about z alone the quaternion is (cos θ/2, 0, 0, sin θ/2), so twice its
        /// atan2 gives θ.
        /// </summary>
        static double YawDeg(FusionFilter f) => 2 * Math.Atan2(f.Z, f.W) * 180 / Math.PI;
        /// <summary>
        /// Twice acos |w| is the total rotation angle; Min(1) keeps a rounded |w| above 1 from
        /// giving NaN.
        /// </summary>
        static double AngleDeg(FusionFilter f) => 2 * Math.Acos(Math.Min(1, Math.Abs(f.W))) * 180 / Math.PI;

        /// <summary>A log as DataLogger writes it: its header, then timestamp, stream id, the sensor counts (acc, mag, gyro by default) and the quaternion.</summary>
        static string Recording(int samples, string sep, string dec, string counts = "0 0 16394 819 0 -1092 0 0 16")
        {
            string[] values = counts.Split(' ');
            var sb = new StringBuilder();
            sb.AppendLine("# Log File Format Version = 1.0");
            sb.AppendLine("# Board Configuration = board_k1");
            sb.AppendLine("# Stream Configuration = acc_mag_gyro");
            sb.AppendLine("# Stream Configuration File = acc_mag_gyro.json");
            sb.AppendLine("## Logger version = EvKit 1.0");
            sb.AppendLine("## 2024-01-02 03:04:05:006");
            sb.AppendLine("## Log sensor data: True");
            sb.AppendLine("## Log quaternion data: True");
            sb.AppendLine("## Sensor fusion: Accelerometer + Magnetometer + Gyroscope");
            // There is one "x;y;z" header group per three count values, so the header matches the
            // data columns.
            sb.AppendLine("# timestamp;1;" + string.Join(";", Enumerable.Repeat("x;y;z", values.Length / 3)) + ";qx;qy;qz;qw");
            for (int i = 0; i < samples; i++)
            {
                string ts = (i * 0.01).ToString("F9", System.Globalization.CultureInfo.InvariantCulture).Replace(".", dec);
                sb.AppendLine(string.Join(sep, new[] { ts, "1" }.Concat(values).Concat(new[] { "1" + dec + "00000000", "0" + dec + "00000000", "0" + dec + "00000000", "0" + dec + "00000000" })));
                if (i == 2)
                {
                    // A line of another stream (raw-data path) is not a fusion sample.
                    sb.AppendLine(string.Join(sep, ts, "2", "5", "6", "7"));
                }
            }
            return sb.ToString();
        }

        [Fact]
        public void Replay_of_a_recorded_file_gives_one_quaternion_per_sample()
        {
            // Recorded where the decimal mark is a comma: ";\t" between columns, "," in the numbers.
            var reader = new RecordedDataReader(";\t", SensorFusionType.ACC__MAG__GYRO);
            var filter = new FusionFilter { Type = SensorFusionType.ACC__MAG__GYRO };
            var samples = reader.Read(new StringReader(Recording(50, ";\t", ",")), 0).ToList();
            // Update returns true when it yields a quaternion, so counting the true results counts
            // the quaternions.
            int quaternions = samples.Count(s => filter.Update(s.SENSOR_DATA, s.TIME_STAMP));

            Assert.Equal(50, quaternions);
            Assert.Equal(1, reader.StreamId);
            Assert.Equal(16394, samples[0].RAW_SENSOR_DATA[2]);
            // The acc count is scaled by 0.0005981445428915322 m/s² per count, about G for 16394,
            // and 16 gyro counts make 1 °/s.
            Assert.Equal(16394 * 0.0005981445428915322, samples[0].SENSOR_DATA[2], 9);
            Assert.Equal(1.0, samples[0].SENSOR_DATA[8], 9);
            // Sample 49 was written at 0.49 s, and one Stopwatch tick of rounding is allowed.
            Assert.InRange(samples[49].TIME_STAMP, Stopwatch.Frequency * 49 / 100 - 1, Stopwatch.Frequency * 49 / 100 + 1);
            // With NO__FUSION the same sample yields no quaternion.
            Assert.False(new FusionFilter { Type = SensorFusionType.NO__FUSION }.Update(samples[0].SENSOR_DATA, 0));
        }

        [Fact]
        public void Replay_of_an_acc_gyro_recording_reads_its_gyro_columns()
        {
            // Acc and gyro counts, then the quaternion: 45 °/s about z for 2 s.
            var reader = new RecordedDataReader(";\t", SensorFusionType.ACC__GYRO);
            var filter = new FusionFilter { Type = SensorFusionType.ACC__GYRO };
            // A gyro z count of 720 at 16 counts per °/s is 45 °/s, and 201 samples span 200 steps
            // of 10 ms.
            var samples = reader.Read(new StringReader(Recording(201, ";\t", ".", "0 0 16394 0 0 720")), 0).ToList();
            samples.ForEach(s => filter.Update(s.SENSOR_DATA, s.TIME_STAMP));

            Assert.Equal(201, samples.Count);
            Assert.InRange(YawDeg(filter), 89, 91);
        }

        [Theory]
        [InlineData(0, 5)]
        [InlineData(3, 3)]
        [InlineData(9, 5)]
        public void Replay_stops_after_the_range_end(long rangeEnd, int expected)
        {
            var reader = new RecordedDataReader(";", SensorFusionType.ACC__MAG__GYRO);
            // A range end of 0 reads all five samples, 3 stops after three, and 9, past the end,
            // reads all five; the stream 2 line is not counted.
            Assert.Equal(expected, reader.Read(new StringReader(Recording(5, ";\t", ".")), rangeEnd).Count());
        }

        [Fact]
        public void A_board_lying_still_gives_a_steady_quaternion()
        {
            // Tilted 30° about x, field pointing north and down.
            double c = Math.Cos(Math.PI / 6), s = Math.Sin(Math.PI / 6);
            // Gravity and the Flat(0) field are both turned 30° about x, so the two vectors agree
            // on one tilt.
            double[] data = { 0, G * s, G * c, 30, -40 * s, -40 * c, 0, 0, 0 };
            var filter = new FusionFilter { Type = SensorFusionType.ACC__MAG__GYRO };
            filter.Update(data, 0);
            double[] first = { filter.W, filter.X, filter.Y, filter.Z };
            for (int i = 1; i <= 500; i++)
            {
                filter.Update(data, i * Tick);
            }
            // With zero rates and consistent vectors, 500 more updates (5 s) leave every component
            // within 1e-6 of the first result.
            Assert.Equal(first, new[] { filter.W, filter.X, filter.Y, filter.Z }, (a, b) => Math.Abs(a - b) < 1e-6);
            Assert.Equal(30, AngleDeg(filter), 3);
        }

        [Fact]
        public void A_constant_gyro_rate_turns_the_quaternion_by_the_integrated_angle()
        {
            var filter = new FusionFilter { Type = SensorFusionType.ACC__GYRO };
            for (int i = 0; i <= 200; i++)
            {
                // ACC__GYRO has no field to pull the heading back, so 200 steps of 10 ms at 45 °/s
                // give 90°, with X and Y left at zero.
                filter.Update(Flat(0, gyroZ: 45), i * Tick);   // 45 °/s for 2 s
            }
            Assert.InRange(YawDeg(filter), 89, 91);
            Assert.InRange(Math.Abs(filter.X) + Math.Abs(filter.Y), 0, 1e-6);
        }

        [Theory]
        [InlineData(SensorFusionType.ACC__GYRO, 2.0, 0.0)]      // gravity holds the tilt
        [InlineData(SensorFusionType.ACC__MAG__GYRO, 0.0, 2.0)] // the field holds the heading
        public void Gyro_drift_is_pulled_back(SensorFusionType type, double biasX, double biasZ)
        {
            var filter = new FusionFilter { Type = type };
            for (int i = 0; i <= 3000; i++)
            {
                filter.Update(Flat(0, biasX, biasZ), i * Tick);   // 30 s of a 2 °/s bias: 60° uncorrected
            }
            // The bias is on the axis that this type's reference vector can correct, and the
            // filter must keep the total angle under 15°.
            Assert.InRange(AngleDeg(filter), 0, 15);
        }

        [Fact]
        public void Acc_mag_heading_follows_the_magnetic_field()
        {
            var filter = new FusionFilter { Type = SensorFusionType.ACC__MAG };
            for (int i = 0; i < 100; i++)
            {
                filter.Update(Flat(0), i * Tick);
            }
            // The heading follows the field alone: 100 samples at heading 0 give 0, and 100 more
            // at heading 90 turn the yaw to 90 while the board stays flat.
            Assert.InRange(YawDeg(filter), -0.1, 0.1);
            for (int i = 100; i < 200; i++)
            {
                filter.Update(Flat(90), i * Tick);
            }
            Assert.InRange(YawDeg(filter), 89, 91);
            Assert.InRange(Math.Abs(filter.X) + Math.Abs(filter.Y), 0, 1e-6);
        }
    }
}
