/*
 * Runs a USB serial link. Open builds a SerialPort from the application settings, opens it and
 * starts a background read loop. While useProtocolForData is true, the loop reads chunks of bytes
 * and queues a copy of each chunk to a worker thread, which runs checkAndProcessMessageData on it.
 * While the flag is false, the loop only marks the connection as up every 100 ms. Close aborts the
 * worker, stops the loop and waits briefly for it, then releases the port and sets
 * DataContext.IsConnected to false.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using EvKit;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;

namespace Connection
{
    public class SerialPortInterface : ConnectionBase
    {
        /// <summary>
        /// Serial port
        /// </summary>
        public SerialPort _serialPort;

        /// <summary>
        /// Used by Open and restored by ResetDefaultReadTimeout, so a changed timeout lasts only
        /// until one of those runs.
        /// </summary>
        private const int defaultReadTimeout = 2500; // in ms

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortInterface()
        {
            // Close discards the worker, and Open creates a new one if none exists, so the
            // read loop always has somewhere to hand received bytes after reopening.
            workerThread = new MyWorkerThread("SerialDataHandler");
                workerThread.Priority = ThreadPriority.Highest;
                workerThread.Start();
        }

        /// <summary>
        /// Opens serial port
        /// </summary>
        public void Open()
        {
            if (workerThread == null)
            {
                workerThread = new MyWorkerThread("SerialDataHandler");
                workerThread.Priority = ThreadPriority.Highest;
                workerThread.Start();
            }
            // A fresh Thread is created on every Open because a .NET Thread cannot be started a
            // second time once it has run.
            readThread = new Thread(Read);
            readThread.IsBackground = true;
            readThread.Priority = ThreadPriority.Highest;
            readThread.Name = "Serial_Read";

            // A new SerialPort object is needed because Close disposes the previous one and sets
            // the field to null.
            _serialPort = new SerialPort();

            // The port name is chosen in order: with Auto_connect on, Auto_COM_port is used as is,
            // even if empty; otherwise COM_port is used if it is non-empty; otherwise COM1. For
            // example, Auto_connect off with an empty COM_port gives COM1 and an error line.
            if (EvKit.Properties.Settings.Default.Auto_connect)
            {
                _serialPort.PortName = EvKit.Properties.Settings.Default.Auto_COM_port;
            }
            else
            {
                if (EvKit.Properties.Settings.Default.COM_port != "")
                {
                    _serialPort.PortName = EvKit.Properties.Settings.Default.COM_port;
                }
                else
                {
                    Console.Error.WriteLine("settings error --> using default com port value");
                    _serialPort.PortName = "COM1";
                }
            }
            _serialPort.BaudRate = ConnectionInterface.GetBaudRateForUSB();
            _serialPort.ReadTimeout = defaultReadTimeout;
            _serialPort.RtsEnable = true;
            _serialPort.DtrEnable = true;
            // Read requests ten times this size per call, so 5120 bytes.
            _serialPort.ReadBufferSize = 512;
            try
            {
                // The flag is cleared before the port opens, so the read loop starts in idle mode
                // and only reports the link as connected.
                ConnectionInterface.useProtocolForData = false;
                _serialPort.Open();
                continueFlag = true;
                readThread.Start();
            }
            catch (Exception e)
            {
                // If the failure happened before readThread.Start, that thread is not alive, so
                // Close skips the join and only removes the worker and the port.
                Close();
                Console.Error.WriteLine(string.Format("Error when opening COM port {0}", e));
                LogHelper.Instance.PrintToAppErrorLog("SerialPortInterface::Open", e, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Closes serial port
        /// </summary>
        public void Close()
        {
            try
            {
                if (workerThread != null)
                {
                    workerThread.Abort();
                    workerThread = null;
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("SerialPortInterface::Close:Data handle thread abort:", e, LogMsgType.ERROR);
            }
            try
            {
                // Clearing the flag first lets the read loop leave at its next check. Join waits
                // at most one second.
                continueFlag = false;

                if (readThread != null)
                {
                    if (readThread.IsAlive)
                    {
                        // Wait for read thread to terminate;
                        readThread.Join(1000);
                    }
                }

                if (_serialPort != null)
                {
                    // Close and Dispose sit in separate try blocks, so a failure in Close does not
                    // stop Dispose, and neither one aborts the rest of the shutdown.
                    try
                    {
                        _serialPort.Close();
                    }
                    catch (Exception) { }
                    try
                    {
                        _serialPort.Dispose();
                    }
                    catch (Exception) { }
                }
            }
            catch (NullReferenceException) { /* do nothing*/ }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("SerialPortInterface::Close", e, LogMsgType.ERROR);
            }
            finally
            {
                // This runs on every path, so after Close the port field is always null and the
                // connection is reported as down.
                _serialPort = null;
                DataContext.IsConnected = false;
            }
        }

        /// <summary>
        /// Checks if port is open
        /// </summary>
        /// <returns>True if open</returns>
        public bool IsOpen()
        {
            bool isOpen = false;
            if (_serialPort != null && _serialPort.IsOpen)
            {
                // With auto-connect on, a port that SerialPort still reports as open counts as
                // closed once its name is missing from GetPortNames. An empty Auto_COM_port skips
                // this check.
                if(EvKit.Properties.Settings.Default.Auto_connect==true
                    && EvKit.Properties.Settings.Default.Auto_COM_port != "" 
                    && !SerialPort.GetPortNames().Contains(EvKit.Properties.Settings.Default.Auto_COM_port))
                {
                    isOpen = false;
                }
                else
                {
                    isOpen = true;
                }
            }
            return isOpen;
        }

        /// <summary>
        /// Each outer pass checks the connection type and the port first, so switching away from
        /// USB or losing the port ends the thread.
        /// </summary>
        private void Read()
        {
            int dataLength = 0;
            timer.Restart();
           
            while (continueFlag)
            {
                try
                {
                    if ((uint)DataContext.Connection != (uint)ConnectionType.USB)
                    {
                        DataContext.IsConnected = false;
                        break;
                    }

                    if (_serialPort == null)
                    {
                        DataContext.IsConnected = false;
                        break;
                    }

                    if (_serialPort.IsOpen)
                    {
                        if (ConnectionInterface.useProtocolForData)
                        {
                            int count = 1;
                            // The inner loop keeps reading while calls return bytes. A read that
                            // exceeds ReadTimeout throws TimeoutException, which is caught below,
                            // and then the outer loop checks again.
                            while (count > 0)
                            {
                                // This check lets protocol mode be switched off between reads
                                // without waiting for the outer loop.
                                if (!ConnectionInterface.useProtocolForData)
                                   break;

                                int numBytes4Read = _serialPort.ReadBufferSize * 10;
                                byte[] inputBuffer = new byte[numBytes4Read];
                                count = _serialPort.Read(inputBuffer, 0, numBytes4Read);
                                if (count > 0)
                                {
                                    if (workerThread != null)
                                    {
                                        // The closure runs later on the worker, so it gets its own
                                        // array trimmed to the bytes actually read. For example,
                                        // 37 bytes read gives a 37-byte array.
                                        byte[] bytes2Process = new byte[count];
                                        Array.Copy(inputBuffer, 0, bytes2Process, 0, count);
                                        Action action = () =>
                                        {
                                            checkAndProcessMessageData(bytes2Process);
                                        };
                                        // Bytes are handed to the worker only while it exists.
                                        // After Close has set it to null, chunks that are read are
                                        // not queued.
                                        workerThread.Add(action);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In idle mode nothing is read from the port. The 100 ms sleep keeps
                            // this pass from spinning.
                            DataContext.IsConnected = true;
                            Thread.Sleep(100);
                        }

                        dataLength++;
                    }
                    else
                    {
                        DataContext.IsConnected = false;
                    }
                }
                catch (TimeoutException)
                {
                    // A timeout only means no bytes arrived within ReadTimeout, so the loop
                    // continues without changing the connection state.
                    Console.Out.WriteLine("SerialPortInterface::Read: timeout occurred");
                }
                catch (FormatException e)
                {
                    LogHelper.Instance.PrintToAppErrorLog("SerialPortInterface::Read", e, LogMsgType.ERROR);
                }
                catch (Exception e)
                {
                    // Other errors mark the link as down but do not end the loop. The next pass
                    // sets the state again from the port's condition.
                    DataContext.IsConnected = false;
                    LogHelper.Instance.PrintToAppErrorLog("SerialPortInterface::Read", e, LogMsgType.ERROR);
                }
            }
            // Whichever way the loop ends, the connection is reported as down.
            DataContext.IsConnected = false;
        }

        /// <summary>
        /// Set read timeout in ms
        /// </summary>
        /// <param name="timeout">Timeout in ms. Set to SerialPort.InfiniteTimeout to no time.</param>
        public void SetReadTimeout(int timeout)
        {
            // Without an open port there is nothing to configure, and the value is not kept; the
            // next Open applies the default instead.
            if (_serialPort != null)
            {
                _serialPort.ReadTimeout = timeout;
            }
        }

        /// <summary>
        /// Set read timeout to default
        /// </summary>
        public void ResetDefaultReadTimeout()
        {
            if (_serialPort != null)
            {
                _serialPort.ReadTimeout = defaultReadTimeout;
            }
        }
    }
}
