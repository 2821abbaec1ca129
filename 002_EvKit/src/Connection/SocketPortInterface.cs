/*
 * Opens a TCP connection and runs a background read loop that hands received bytes to a worker
 * thread for processing. With useADB set it starts the ADB handler and connects to localhost;
 * otherwise it connects to the configured IP address. Both use the configured port. While
 * ConnectionInterface.useProtocolForData is true, the loop copies each chunk it reads and queues a
 * checkAndProcessMessageData call on the worker thread. Otherwise it only reports the link as
 * connected and polls every 100 ms. Open starts the reader after setting continueFlag, and Close
 * clears continueFlag, waits briefly for the reader, then closes the shared static socket.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using EvKit;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;

namespace Connection
{
    /// <summary>
    /// A class that provide interface implementation of socket connection.
    /// </summary>
    public class SocketPortInterface : ConnectionBase
    {
        /// <summary>
        /// Static, so every instance shares one client; Close sets it to null, which makes a
        /// running Read loop exit.
        /// </summary>
        private static TcpClient socket;
        /// <summary>
        /// Read once from settings when the type is first used.
        /// </summary>
        private static readonly int port = Settings.Default.Socket_port;
        public NetworkStream _stream;

        /// <summary>
        /// Milliseconds, used both for the pause after connecting and as the stream's read timeout;
        /// ResetDefaultReadTimeout restores it after SetReadTimeout changes it.
        /// </summary>
        private const int defaultReadTimeout = 500;

        private bool useADB = true;

        /// <summary>
        /// The worker thread starts here, before Open; Open only builds a new one if Close has
        /// cleared it.
        /// </summary>
        public SocketPortInterface(bool useADB = true)
        {
            this.useADB = useADB;
            workerThread = new MyWorkerThread("SocketDataHandler");
            workerThread.Priority = ThreadPriority.Highest;
            workerThread.Start();
        }

        public void Open()
        {
            if (workerThread == null)
            {
                workerThread = new MyWorkerThread("SocketDataHandler");
                workerThread.Priority = ThreadPriority.Highest;
                workerThread.Start();
            }
            if (useADB)
            {
                AdbHandler.AdbHandlerInterface.Start();
            }
            // A new Thread is built on each Open because a started Thread cannot be started again;
            // as a background thread it does not keep the process alive.
            readThread = new Thread(Read);
            readThread.IsBackground = true;
            readThread.Priority = ThreadPriority.Highest;
            readThread.Name = "Socket_Read";

            try
            {
                // Cleared so the reader starts in idle polling mode until other code sets the flag
                // to true.
                ConnectionInterface.useProtocolForData = false;
                socket = new TcpClient();
                if (useADB)
                {
                    // Waits up to one second; on timeout the exception is caught below, so the
                    // read thread is never started.
                    if (!socket.ConnectAsync("localhost", port ).Wait(1000))
                    {
                        throw new TimeoutException("Timeout error when opening socket port");
                    }
                }
                else
                {
                    if (!socket.ConnectAsync(Settings.Default.Socket_ip_address, port).Wait(1000))
                    {
                        throw new TimeoutException("Timeout error when opening socket port");
                    }

                    // Linger disabled: closing returns at once rather than blocking for unsent
                    // data.
                    socket.LingerState = new LingerOption(false, 0);
                }
                Thread.Sleep(defaultReadTimeout);

                _stream = socket.GetStream();
                // A blocking read now gives up after 500 ms; that surfaces as an IOException
                // wrapping a TimedOut SocketException, which Read ignores.
                _stream.ReadTimeout = defaultReadTimeout;
                ClearBuffers();

                // Must be set before Start, or the loop's first check would end the thread
                // immediately.
                continueFlag = true;
                readThread.Start();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; callers learn of the failure only through IsOpen.
                Console.Error.WriteLine("Error when opening socket port {0}", ex);
                LogHelper.Instance.PrintToAppErrorLog("SocketPortInterface::Open", ex, LogMsgType.ERROR);
            }
        }

        public void Close()
        {
            try
            {
                if (workerThread != null)
                {
                    // Clearing workerThread also stops Read from queuing further work, since it
                    // checks for null before adding.
                    workerThread.Abort();
                    workerThread = null;
                }
            }
            catch (Exception gex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SocketPortInterface::Close:Data handle thread abort:", gex, LogMsgType.ERROR);
            }

            try
            {
                continueFlag = false;

                // Join is bounded to one second, roughly two default read timeouts.
                if (readThread != null && readThread.IsAlive)
                {
                    readThread.Join(1000);
                }

                if(socket != null )
                { 
                    socket.Close();
                }
                // Called even when useADB is false.
                AdbHandler.AdbHandlerInterface.Stop();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SocketPortInterface::Close", ex, LogMsgType.ERROR);
            }
            finally
            {
                // Runs even if closing threw, so the shared socket is always dropped and the link
                // marked disconnected.
                socket = null;
                DataContext.IsConnected = false;
            }
        }

        public bool IsOpen()
        {
            bool open = false;

            // TcpClient.Connected reflects the state as of the last I/O, not a live check of the
            // peer.
            if (socket != null && socket.Connected)
            {
                open = true;
            }

            return open;
        }

        private void Read()
        {
            int counter = 0;
            timer.Restart();
            while (continueFlag)
            {
                try
                {
                    // Ends the loop once the selected connection type is neither of these two.
                    if ( ( DataContext.Connection != ConnectionType.ANDROID__BLE ) &&
                         ( DataContext.Connection != ConnectionType.SOCKET ) )
                    {
                        DataContext.IsConnected = false;
                        break;
                    }
                    else if( socket == null )
                    {
                        DataContext.IsConnected = false;
                        break;
                    }
                    else if (socket != null && _stream != null && socket.Connected)
                    {
                        if (ConnectionInterface.useProtocolForData)
                        {
                            int numBytes = 1;
                            // Keeps reading until Read returns 0 or protocol mode is switched off.
                            while (numBytes > 0)
                            {
                                if (!ConnectionInterface.useProtocolForData)
                                {
                                    break;
                                }

                                // A fresh buffer of ReceiveBufferSize bytes is allocated for every
                                // read.
                                byte[] bytes = new byte[socket.ReceiveBufferSize];
                                numBytes = _stream.Read(bytes, 0, socket.ReceiveBufferSize);

                                if (numBytes > 0)
                                {
                                    if (workerThread != null && IsOpen())
                                    {
                                        // Copies exactly the bytes read so the queued action owns
                                        // its own array; for example, 37 bytes read into an
                                        // 8192-byte buffer yield a 37-byte array.
                                        byte[] bytes2Process = new byte[numBytes];
                                        Array.Copy(bytes, 0, bytes2Process, 0, numBytes);

                                        Action act = () =>
                                        {
                                            checkAndProcessMessageData(bytes2Process);
                                        };
                                        workerThread.Add(act);
                                    }
                                }
                            }
                            // NetworkStream.Read returns 0 only when the remote side has closed
                            // the connection, so the loop stops.
                            if (numBytes == 0)
                            {
                                DataContext.IsConnected = false;
                                break;
                            }
                        }
                        else
                        {
                            // Idle mode: no bytes are read, the link is only reported as up.
                            DataContext.IsConnected = true;
                            Thread.Sleep(100);
                        }
                        counter++;
                    }
                }
                catch (TimeoutException)
                {
                    // Marks the link down but keeps looping.
                    DataContext.IsConnected = false;
                }
                catch (FormatException fex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("SocketPortInterface::Read", fex, LogMsgType.ERROR);
                }
                catch (IOException ioex) when ((ioex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    // No data arrived within the read timeout; keep reading.
                }
                catch (Exception ex)
                {
                    // Other errors also leave the loop running; it ends only by a break or by
                    // continueFlag turning false.
                    DataContext.IsConnected = false;

                    LogHelper.Instance.PrintToAppErrorLog("SocketPortInterface::Read", ex, LogMsgType.ERROR);
                }
            }
            // However the loop ends, the link is reported as disconnected.
            DataContext.IsConnected = false;
        }

        /// <summary>
        /// Takes milliseconds and has no effect before Open has created the stream; the next Open
        /// sets the default again.
        /// </summary>
        public void SetReadTimeout(int timeout)
        {
            if (_stream != null)
            {
                _stream.ReadTimeout = timeout;
            }
        }

        public void ResetDefaultReadTimeout()
        {
            if (_stream != null)
            {
                _stream.ReadTimeout = defaultReadTimeout;
            }
        }

    }
}
