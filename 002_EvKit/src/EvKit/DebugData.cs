/*
 * Produces a fake orientation stream for testing without hardware. A background thread turns a
 * quaternion about the Y axis one degree at a time and raises QuaternionChanged for each step,
 * with a null sender.
 */
using System.Threading;
using System.Windows.Media.Media3D;

namespace EvKit
{
    public static class DebugData
    {
        private static Thread debugThread;
        public static event SensorFusion.QuaternionEventHandler QuaternionChanged;

        private static void OnQuaternionChanged(SensorFusion.QuaternionEvent e)
        {
            if (QuaternionChanged != null)
            {
                QuaternionChanged(null, e);
            }
        }

        public static void Start()
        {
            // Each call starts another thread. Because it is a background thread, it does not keep
            // the process alive.
            debugThread = new Thread(SendDebugData);
            debugThread.IsBackground = true;
            debugThread.Name = "DebugData";
            debugThread.Start();
        }

        private static void SendDebugData()
        {
            while (true)
            {
                for (int i = 0; i < 360; i++)
                {
                    Vector3D axis = new Vector3D(0, 1, 0);
                    // WPF takes this angle in degrees, so i runs through one full turn.
                    Quaternion quaternion = new Quaternion(axis, i);
                    SensorFusion.QuaternionEvent q = new SensorFusion.QuaternionEvent();
                    q.W = (float)quaternion.W;
                    q.X = (float)quaternion.X;
                    q.Y = (float)quaternion.Y;
                    q.Z = (float)quaternion.Z;
                    Thread.Sleep(10);
                    // This is raised on the worker thread, so UI subscribers must marshal to their
                    // dispatcher. At 10 ms per step, a full turn takes about 3.6 s.
                    OnQuaternionChanged(q);
                }
            }
        }
    }
}
