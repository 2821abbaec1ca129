using System;
using System.Diagnostics;
using EvKit;

namespace SensorFusion
{
    /// <summary>
    /// The orientation filter, a complementary filter: the gyroscope rate is integrated into the
    /// quaternion, and the drift is pulled back toward the directions that gravity and, where the
    /// fusion type uses it, the magnetic field give. ACC+MAG has no rate to integrate, so it
    /// follows the orientation of those two vectors, smoothed. The quaternion turns board
    /// coordinates into earth coordinates: x to magnetic north (or the first heading without the
    /// magnetometer), y to the west, z up.
    /// </summary>
    public class FusionFilter
    {
        /// <summary>
        /// How fast, in 1/s, gravity and the magnetic field pull the integrated orientation back.
        /// </summary>
        public double Gain = 1.0;
        /// <summary>
        /// Smoothing time constant of ACC+MAG, in seconds.
        /// </summary>
        public double AccMagTimeConstant = 0.1;
        public SensorFusionType Type = SensorFusionType.ACC__MAG__GYRO;

        public double W { get; private set; } = 1;
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        private long lastTicks;
        private bool started = false;

        /// <summary>
        /// The next sample sets the orientation from gravity and the magnetic field afresh.
        /// </summary>
        public void Reset()
        {
            W = 1; X = Y = Z = 0;
            started = false;
        }

        /// <summary>
        /// Takes one sample: acc x,y,z (m/s²), mag x,y,z (µT) and gyro x,y,z (°/s), stamped in
        /// Stopwatch ticks. Returns false when the type is no fusion, so there is no orientation.
        /// </summary>
        public bool Update(double[] data, long ticks)
        {
            if (Type != SensorFusionType.ACC__GYRO && Type != SensorFusionType.ACC__MAG__GYRO && Type != SensorFusionType.ACC__MAG)
            {
                return false;
            }
            bool useMag = Type != SensorFusionType.ACC__GYRO;
            double dt = (double)(ticks - lastTicks) / Stopwatch.Frequency;
            // A stream that was stopped, or a step back in time, has no rate to integrate.
            if (dt < 0 || dt > 1)
            {
                dt = 0;
            }
            lastTicks = ticks;
            double w, x, y, z;
            if (!started)
            {
                started = true;
                if (FromVectors(data, useMag, out w, out x, out y, out z))
                {
                    Set(w, x, y, z);
                }
                return true;
            }
            if (Type == SensorFusionType.ACC__MAG)
            {
                if (FromVectors(data, true, out w, out x, out y, out z))
                {
                    // q and -q are the same orientation; blend toward the nearer one.
                    if (w * W + x * X + y * Y + z * Z < 0)
                    {
                        w = -w; x = -x; y = -y; z = -z;
                    }
                    double k = 1 - Math.Exp(-dt / AccMagTimeConstant);
                    Set(W + k * (w - W), X + k * (x - X), Y + k * (y - Y), Z + k * (z - Z));
                }
                return true;
            }

            double toRad = Math.PI / 180.0;
            double gx = data[6] * toRad, gy = data[7] * toRad, gz = data[8] * toRad;
            double ex = 0, ey = 0, ez = 0;
            double ax = data[0], ay = data[1], az = data[2];
            double aNorm = Math.Sqrt(ax * ax + ay * ay + az * az);
            if (aNorm > 0)
            {
                ax /= aNorm; ay /= aNorm; az /= aNorm;
                // Up, as the present orientation sees it in board coordinates.
                double vx = 2 * (X * Z - W * Y);
                double vy = 2 * (W * X + Y * Z);
                double vz = W * W - X * X - Y * Y + Z * Z;
                ex += ay * vz - az * vy;
                ey += az * vx - ax * vz;
                ez += ax * vy - ay * vx;

                double mx = data[3], my = data[4], mz = data[5];
                double mNorm = Math.Sqrt(mx * mx + my * my + mz * mz);
                if (useMag && mNorm > 0)
                {
                    mx /= mNorm; my /= mNorm; mz /= mNorm;
                    // The field in earth coordinates, turned into the north-up plane.
                    double hx = 2 * (mx * (0.5 - Y * Y - Z * Z) + my * (X * Y - W * Z) + mz * (X * Z + W * Y));
                    double hy = 2 * (mx * (X * Y + W * Z) + my * (0.5 - X * X - Z * Z) + mz * (Y * Z - W * X));
                    double bx = Math.Sqrt(hx * hx + hy * hy);
                    double bz = 2 * (mx * (X * Z - W * Y) + my * (Y * Z + W * X) + mz * (0.5 - X * X - Y * Y));
                    // That field as the present orientation expects it in board coordinates.
                    double wx = 2 * (bx * (0.5 - Y * Y - Z * Z) + bz * (X * Z - W * Y));
                    double wy = 2 * (bx * (X * Y - W * Z) + bz * (W * X + Y * Z));
                    double wz = 2 * (bx * (X * Z + W * Y) + bz * (0.5 - X * X - Y * Y));
                    ex += my * wz - mz * wy;
                    ey += mz * wx - mx * wz;
                    ez += mx * wy - my * wx;
                }
            }
            gx += Gain * ex; gy += Gain * ey; gz += Gain * ez;
            double h = 0.5 * dt;
            Set(W + h * (-X * gx - Y * gy - Z * gz),
                X + h * (W * gx + Y * gz - Z * gy),
                Y + h * (W * gy - X * gz + Z * gx),
                Z + h * (W * gz + X * gy - Y * gx));
            return true;
        }

        private void Set(double w, double x, double y, double z)
        {
            double n = Math.Sqrt(w * w + x * x + y * y + z * z);
            W = w / n; X = x / n; Y = y / n; Z = z / n;
        }

        /// <summary>
        /// The orientation that gravity (and the magnetic field, if used) give at once. Without the
        /// field it is the smallest turn that brings the board's up to the earth's up.
        /// </summary>
        private static bool FromVectors(double[] data, bool useMag, out double w, out double x, out double y, out double z)
        {
            w = 1; x = y = z = 0;
            double[] up = Normalized(data[0], data[1], data[2]);
            if (up == null)
            {
                return false;
            }
            double[] west = useMag ? Normalized(up[1] * data[5] - up[2] * data[4], up[2] * data[3] - up[0] * data[5], up[0] * data[4] - up[1] * data[3]) : null;
            if (west == null)
            {
                if (1 + up[2] < 1e-9)
                {
                    // Upside down: half a turn about x.
                    w = 0; x = 1;
                }
                else
                {
                    double n = Math.Sqrt((1 + up[2]) * (1 + up[2]) + up[1] * up[1] + up[0] * up[0]);
                    w = (1 + up[2]) / n; x = up[1] / n; y = -up[0] / n;
                }
                return true;
            }
            double[] north = { west[1] * up[2] - west[2] * up[1], west[2] * up[0] - west[0] * up[2], west[0] * up[1] - west[1] * up[0] };
            // The rows of the rotation matrix are north, west and up in board coordinates.
            double m00 = north[0], m01 = north[1], m02 = north[2];
            double m10 = west[0], m11 = west[1], m12 = west[2];
            double m20 = up[0], m21 = up[1], m22 = up[2];
            double trace = m00 + m11 + m22;
            if (trace > 0)
            {
                double s = 2 * Math.Sqrt(trace + 1);
                w = s / 4; x = (m21 - m12) / s; y = (m02 - m20) / s; z = (m10 - m01) / s;
            }
            else if (m00 > m11 && m00 > m22)
            {
                double s = 2 * Math.Sqrt(1 + m00 - m11 - m22);
                w = (m21 - m12) / s; x = s / 4; y = (m01 + m10) / s; z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                double s = 2 * Math.Sqrt(1 + m11 - m00 - m22);
                w = (m02 - m20) / s; x = (m01 + m10) / s; y = s / 4; z = (m12 + m21) / s;
            }
            else
            {
                double s = 2 * Math.Sqrt(1 + m22 - m00 - m11);
                w = (m10 - m01) / s; x = (m02 + m20) / s; y = (m12 + m21) / s; z = s / 4;
            }
            return true;
        }

        private static double[] Normalized(double x, double y, double z)
        {
            double n = Math.Sqrt(x * x + y * y + z * z);
            return n > 0 ? new[] { x / n, y / n, z / n } : null;
        }
    }
}
