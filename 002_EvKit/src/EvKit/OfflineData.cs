/*
 * Replays a recorded data file through SensorFusion on a background thread. The thread polls the
 * main view model every 100 ms until Offline is set and OfflineDataFile is non-empty.
 */
using System.Threading;
using System.Windows;
using SensorFusion;

namespace EvKit
{
    public static class OfflineData
    {
        private static Thread readThread = null;
        /// <summary>
        /// This runs when the class is first touched, so the main window and its DataContext must
        /// already exist and be reached from the UI thread.
        /// </summary>
        private static MainViewModel dataContext = (MainViewModel)Application.Current.MainWindow.DataContext;

        public static void start()
        {
            // The null check keeps repeated start calls to a single reader thread.
            if (readThread == null)
            {
                readThread = new Thread(getData);
                readThread.IsBackground = true;
                readThread.Name = "Offline_Read";
                readThread.Start();
            }
        }

        private static void getData()
        {
        while (true)
            {
                if (!dataContext.Offline || dataContext.OfflineDataFile == "")
                    Thread.Sleep(100);
                else
                    SensorFusion.SensorFusion.ReadFileData(dataContext.OfflineDataFile, false);
            }
        }
    }
}
