using System;
using System.Diagnostics;
using System.IO;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;

namespace AdbHandler
{
    /// <summary>
    /// The Android debug bridge's port forward, through which the Android BLE link reaches the
    /// board.
    /// </summary>
    public static class AdbHandlerInterface
    {
        private static bool forwarded = false;

        /// <summary>
        /// Forwards local TCP Socket_port to the same port on the phone (adb is ADB_path, the adb
        /// in that folder, or the one on the PATH).
        /// </summary>
        public static void Start()
        {
            forwarded = RunAdb(string.Format("forward tcp:{0} tcp:{0}", Settings.Default.Socket_port));
        }

        /// <summary>
        /// Removes the forward that Start made.
        /// </summary>
        public static void Stop()
        {
            if (forwarded)
            {
                RunAdb(string.Format("forward --remove tcp:{0}", Settings.Default.Socket_port));
                forwarded = false;
            }
        }

        private static bool RunAdb(string arguments)
        {
            try
            {
                string path = Settings.Default.ADB_path;
                string adb = string.IsNullOrEmpty(path) ? "adb" : Directory.Exists(path) ? Path.Combine(path, "adb") : path;
                using (Process process = Process.Start(new ProcessStartInfo(adb, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    return process.WaitForExit(5000) && process.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("AdbHandlerInterface::" + arguments, e, LogMsgType.ERROR);
                return false;
            }
        }
    }
}
