using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using LorraBex.Properties;

namespace LorraBex
{
    /// <summary>
    /// Start window: choose the .cyacd image, set the USB device filter, program the board.
    /// </summary>
    public partial class MainWindow : Window
    {
        string fileName;

        public MainWindow()
        {
            InitializeComponent();
        }

        // The three methods below are called from the programming run off the UI thread.
        public void AppendToLogView(string text)
        {
            Dispatcher.Invoke(() =>
            {
                // Each run logs the same strings: a container of its own lets the view scroll to this entry, not the first equal one.
                ListBoxItem item = new ListBoxItem() { Content = text };
                LogView.Items.Add(item);
                LogView.ScrollIntoView(item);
            });
        }

        public void SetProgessBarDefault(int min, int max)
        {
            Dispatcher.Invoke(() =>
            {
                ProgressBar.Minimum = min;
                ProgressBar.Maximum = max;
                ProgressBar.Value = min;
            });
        }

        public void UpdateProgessBar(int value)
        {
            Dispatcher.Invoke(() => ProgressBar.Value = value);
        }

        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog() { Filter = "Bootloader image (*.cyacd)|*.cyacd|All files (*.*)|*.*" };
            if (dialog.ShowDialog(this) == true)
            {
                fileName = dialog.FileName;
                FileNameText.Text = fileName;
            }
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            FilterWindow filterWindow = new FilterWindow(this, Settings.Default.vid, Settings.Default.pid);
            filterWindow.FilterUpdated += FilterWindow_FilterUpdated;
            filterWindow.ShowDialog();
        }

        private void FilterWindow_FilterUpdated(object sender, FilterArgs e)
        {
            // Null means the dialog was cancelled; the filter stays as it was.
            if (e == null)
                return;
            Settings.Default.vid = e.Vid;
            Settings.Default.pid = e.Pid;
            Settings.Default.Save();
            AppendToLogView("Device filter: VID " + e.Vid + ", PID " + e.Pid);
        }

        private async void ProgramButton_Click(object sender, RoutedEventArgs e)
        {
            if (fileName == null)
            {
                AppendToLogView("Choose a .cyacd file first");
                return;
            }
            ProgramButton.IsEnabled = false;
            string file = fileName, vid = Settings.Default.vid, pid = Settings.Default.pid;
            await Task.Run(() => ProgramDevice(file, vid, pid));
            ProgramButton.IsEnabled = true;
        }

        void ProgramDevice(string file, string vid, string pid)
        {
            SerialTransport transport = new SerialTransport(this);
            try
            {
                HexDataFile hexData = new HexDataFile(File.ReadAllLines(file));
                if (!transport.SearchCdcDevice(vid, pid))
                {
                    AppendToLogView("No device found with VID " + vid + ", PID " + pid);
                    return;
                }
                // A port that fails to open is logged by ConnectDevice; the session then stops
                // with the connection failure.
                transport.ConnectDevice();
                BootloaderHost host = new BootloaderHost(this, new BootloaderSession(transport), hexData);
                host.EnterBootloaderMode();
                host.VerifyFlash();
                host.GetMetaData();
                host.Program();
                host.ExitBootloaderMode();
            }
            catch (Exception ex)
            {
                AppendToLogView(ex.Message);
            }
            finally
            {
                transport.CloseDevice();
            }
        }
    }
}
