/*
 * Implements IKxTransportBase over a serial port that is located by USB vendor and product id.
 * SearchCdcDevice finds the device through WMI and stores its COM name in PortName, which
 * ConnectDevice then uses to open the port. Reads, writes, flush and the connection check all
 * forward to the single SerialPort instance. Reads block for up to the configured bootloader
 * timeout.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;

namespace LorraBex
{
    public class SerialTransport : IKxTransportBase
    {
        /// <summary>
        /// Set only when SearchCdcDevice finds a match.
        /// </summary>
        private int vid, pid;
        readonly SerialPort _serialPort;
        MainWindow mainWindow;

        public SerialTransport(MainWindow mainWindow)
        {
            // RTS and DTR are held off. ReadTimeout, in milliseconds, makes Read throw
            // TimeoutException when no byte arrives in time.
            _serialPort = new SerialPort
            {
                ReadTimeout = Properties.Settings.Default.bootloader_timeout,
                RtsEnable = false,
                DtrEnable = false
            };
            this.mainWindow = mainWindow;
        }

        [Browsable(true), DefaultValue("COM1"), MonitoringDescription("PortName")]
        public string PortName { get; set; }

        public bool SearchCdcDevice(string vid, string pid)
        {
            // vid and pid must be hex strings; non-hex input throws FormatException before any
            // search starts.
            int vidValue = Int32.Parse(vid, System.Globalization.NumberStyles.HexNumber);
            int pidValue = Int32.Parse(pid, System.Globalization.NumberStyles.HexNumber);
            
            string[] portNames = SerialPort.GetPortNames();
            // When no COM ports exist, the WMI query is not run and false is returned.
            if (0 != portNames.Length)
            {
                // The LIKE pattern only narrows the query; the loop below parses the ids from each
                // result again and compares them as numbers.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort WHERE PNPDeviceID LIKE '%VID_" + vid + "%&PID_" + pid + "%'"))
                {
                    using (ManagementObjectCollection objectCollection = searcher.Get())
                    {
                        foreach (var tempData in objectCollection)
                        {
                            var deviceId = string.Empty;
                            var pnpDeviceId = string.Empty;

                            try
                            {
                                deviceId = tempData.GetPropertyValue("DeviceID").ToString();
                                pnpDeviceId = tempData.GetPropertyValue("PNPDeviceID").ToString();
                            }
                            finally
                            {
                                // Each management object is disposed as soon as its two properties
                                // have been read.
                                tempData.Dispose();
                            }
                            
                            var vidIndex = pnpDeviceId.IndexOf("VID_");
                            var pidIndex = pnpDeviceId.IndexOf("PID_");

                            if (vidIndex != -1 || pidIndex != -1)
                            {
                                // The four characters after each marker are parsed as hex, so
                                // PNPDeviceID "USB\VID_1234&PID_ABCD\5" gives 0x1234 and 0xABCD.
                                var vidPresentValue = Int32.Parse(pnpDeviceId.Substring(vidIndex + 4).Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                                var pidPresentValue = Int32.Parse(pnpDeviceId.Substring(pidIndex + 4).Substring(0, 4), System.Globalization.NumberStyles.HexNumber);

                                // A match also needs DeviceID, such as "COM3", to be among the
                                // port names the OS currently lists.
                                if (portNames.Contains(deviceId) && vidValue == vidPresentValue && pidValue == pidPresentValue)
                                {
                                    this.vid = vidValue;
                                    this.pid = pidValue;
                                    PortName = deviceId;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        public bool ConnectDevice()
        {
            try
            {
                // PortName must already be set, for example by SearchCdcDevice, before this call.
                _serialPort.PortName = PortName;
                _serialPort.Open();
            }
            catch (Exception ex)
            {
                // Open errors are logged and reported as false instead of being thrown.
                mainWindow.AppendToLogView(string.Format("Error when opening COM port {0}", ex));
                _serialPort.Close();
                return false;
            }

            return true;
        }

        public bool IsDeviceConnected() => _serialPort.IsOpen;

        public void CloseDevice()
        {
            _serialPort.Close();
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            _serialPort.Write(buffer, offset, count);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // SerialPort.Read returns once any bytes are available, which may be fewer than count;
            // this is why BootloaderSession loops on it.
            return _serialPort.Read(buffer, offset, count);
        }

        /// <summary>
        /// The explicit interface members repeat the public Read and Write, and both paths use the
        /// same port.
        /// </summary>
        int IKxTransportBase.Read(byte[] buffer, int offset, int count)
        {
            return _serialPort.Read(buffer, offset, count);
        }

        void IKxTransportBase.Write(byte[] buffer, int offset, int count)
        {
            _serialPort.Write(buffer, offset, count);
        }

        bool IKxTransportBase.IsConnected()
        {
            return _serialPort.IsOpen;
        }

        void IKxTransportBase.Flush()
        {
            _serialPort.BaseStream.Flush();
        }     
    }
}
