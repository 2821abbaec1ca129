using EvKit;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using Logger;
using SensorFusion;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace Connection
{
    /// <summary>
    /// All other connection class inherit from this class.
    /// </summary>
    public class ConnectionBase : IDisposable
    {
        /// <summary>
        /// Gets the data context of the MainViewModel, which represents the main view model for the application.
        /// </summary>
        /// <value>
        /// The data context.
        /// </value>
        public static MainViewModel DataContext = ConnectionInterface.DataContext;


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposed flag is set here; a second call returns at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
        }

        /// <summary>
        /// This timer starts when the type loads and is shared by all connections. ElapsedTicks are
        /// Stopwatch ticks, Stopwatch.Frequency per second, not TimeSpan ticks.
        /// </summary>
        public static readonly Stopwatch timer = Stopwatch.StartNew();

        /// <summary>
        /// Gets or sets a value indicating whether the continue flag is set.
        /// </summary>
        /// <value>
        /// <c>true</c> if the continue flag is set; otherwise, <c>false</c>.
        /// </value>
        public static volatile bool continueFlag = false;

        /// <summary>
        /// Gets or sets the read thread.
        /// </summary>
        /// <value>
        /// The read thread.
        /// </value>
        public static System.Threading.Thread readThread = null;

        /// <summary>
        /// The worker thread
        /// </summary>
        public static MyWorkerThread workerThread = null;

        /// <summary>
        /// The data stream queue
        /// </summary>
        public static MyDataQueue<byte> dataStreamQueue = new MyDataQueue<byte>();

        #region private members

        private bool disposed = false;

        // use a data conversion table (dictionary) for testing out some logical parsing ...
        private static Dictionary<int, string> dtDict = new Dictionary<int, string>() {
            {0x20,"x-"}, {0x10,"x+"},
            {0x08,"y-"}, {0x04,"y+"},
            {0x02,"z-"}, {0x01,"z+"}
        };

        #endregion private members

        /// <available>Available from API level 1.0</available>
        /// <summary> 
        /// Sends the converted sensor data to the plotter, to sensor fusion and to the data logger.
        /// </summary>
        public static void sendSensorDataEvent(double[] bytes, int streamIndex)
        {
            // sde stays null unless the stream supports fusion, and that null later selects the
            // sample-count path instead of a fusion event.
            SensorDataEvent sde = null;
            double[] sensorData = new double[bytes.Length];
            double[] processedSensorData = new double[bytes.Length];
            double[] rawSensorData = new double[bytes.Length];
            // The extra slot holds the inclinometer angle, written at index 3.
            double[] parsedData = new double[bytes.Length + 1];

            // One timestamp in Stopwatch ticks is shared by the fusion and plot events of this
            // sample.
            long time = timer.ElapsedTicks;
            if (DataContext.StreamSupportsFusion)
            {
                // Without SI multipliers the result is the nine-slot fusion layout. Both calls
                // fill parsedData the same way, since its contents do not depend on
                // useSIMultipliers.
                sensorData = ConvertFuncs.ConvertData(bytes, streamIndex, false, ref parsedData);
                sde = new SensorDataEvent();
                sde.SENSOR_DATA = sensorData;
                sde.TIME_STAMP = time;
                sde.STREAM_INDEX = streamIndex;
            }
            // processedSensorData.
            // for fusion this represents data not scaled to SI units ...
            // for plotter this represent processed data for plotter
            SensorDataEvent sdeForPlot = new SensorDataEvent();
            processedSensorData = ConvertFuncs.ConvertData(bytes, streamIndex, true, ref parsedData);
            sdeForPlot.PROCESSED_SENSOR_DATA = parsedData;
            sdeForPlot.SENSOR_DATA = processedSensorData;
            sdeForPlot.TIME_STAMP = time;
            sdeForPlot.STREAM_INDEX = streamIndex;
            // if we want raw data, we can just use bytes (not processed) here --> also when logging below is enabled we can write raw data ...
            Array.Copy(bytes, 0, rawSensorData, 0, bytes.Length);
            // The same raw copy is shared by both events and by the inclinometer collector.
            sdeForPlot.RAW_SENSOR_DATA = rawSensorData;

            if (DataContext.StreamSupportsFusion && (DataContext.Logging || ((App)Application.Current).TestMode))
            {
                sde.RAW_SENSOR_DATA = rawSensorData;
                sde.PROCESSED_SENSOR_DATA = parsedData;
            }

            if (DataContext.FFTPlotterInUse)
            {
                lock (ConnectionInterface.fftLock)
                {
                    int y = 0;
                    foreach (int lineIndex in DataContext.PlotterSubChannelLineIndexes[streamIndex])
                    {
                        // When there are at least as many input values as FFT lines, raw values
                        // are queued by position. Otherwise parsedData is used, rounded by
                        // Convert.ToInt32 to the nearest integer with ties to even, so 2.5 gives
                        // 2.
                        if (bytes.Length >= DataContext.PlotterSubChannelLineIndexes[streamIndex].Length)
                        {
                            DataContext.PlotterFFTData[lineIndex].Enqueue(bytes[y]);
                        }
                        else
                        {
                            if (parsedData.Length >= DataContext.PlotterSubChannelLineIndexes[streamIndex].Length)
                            {
                                DataContext.PlotterFFTData[lineIndex].Enqueue(Convert.ToInt32(parsedData[y]));
                            }
                        }
                        y++;
                    }
                }
            }
            else
            {
                if (DataContext.ChannelInPlotterChannels(MainSensorChannels.Inclinometer.ToString(), streamIndex))
                {
                    DataContext.CollectInclinometerData(rawSensorData);
                }           
                DataContext.PlotterSensorDataEvent(sdeForPlot);
            }

            // next, send the data to the sensor fusion library for further processing (conversion to engineering units)
            if (sde != null)
            {
                SensorFusion.SensorFusion.SetSensorDataEvent(sde);
            }
            else
            {
                SensorFusion.SensorFusion.IncreaseSampleCount(sdeForPlot);
            }

            if (DataContext.Logging || ((App)Application.Current).MessagingMode || ((App)Application.Current).TestMode)
            {
                // there is an exception to this (for the non-fusion supporting dev board, don't log the total count, only the count of individual channels)
                // this will avoid the double representation of the data in the plotter
                if (streamIndex != 0 || (streamIndex == 0 ?
                    !DataContext.StreamSupportsFusion : // if not supporting fusion, log only the specific channel counters not the total
                    false)) // if supporting fusion, log the total count as well as the specific channels
                {
                    // The condition above reduces to streamIndex != 0 || !StreamSupportsFusion, so
                    // stream 0 is logged only for boards without fusion.
                    List<double> _sensorData = new List<double>();
                    // Inclinometer streams log parsedData, which carries the angle slot; other
                    // streams log the raw values.
                    if (DataContext.StreamSupportsInclinometer)
                    {
                        _sensorData.AddRange(sdeForPlot.PROCESSED_SENSOR_DATA);
                    }
                    else
                    {
                        _sensorData.AddRange(sdeForPlot.RAW_SENSOR_DATA);
                    }


                    // The header value from streamIndList[streamIndex] goes first in the row, and
                    // nothing is logged until the list has entries.
                    if (ConnectionInterface.streamIndList.Count > 0)
                    {
                        // insert the header inside of the data so we can log it ...
                        _sensorData.Insert(0, ConnectionInterface.streamIndList[streamIndex]);
                        DataLogger.LogData(_sensorData, timer.ElapsedTicks, streamIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when at least one byte is non-zero; an empty or all-zero array returns
        /// false and is skipped by processMessage.
        /// </summary>
        public static bool checkDataValidity(byte[] data)
        {
            bool allZeroValues = false;
            foreach (byte value in data)
            {
                if (value != 0)
                {
                    allZeroValues = true;
                    break;
                }
            }
            return allZeroValues;
        }

        /// <summary>
        /// Returns a new copy on each call, and the parsing loops call it repeatedly.
        /// </summary>
        public int[] getDataLengths()
        {
            return ConnectionInterface.streamDataLengths.ToArray();
        }
        
        public static void processMessage(byte[] data, int streamIndex = 0)
        {
            // %% START - processing a single message (processes data packets of significant size only, avoid 0 0 0 0 sequences)        
            if (checkDataValidity(data))
            {
                double[] arr = ConvertFuncs.ToByteArray(data, streamIndex);

                // In FIFO mode each decoded value is handled as its own one-value sample.
                if (DataContext.FIFOEnabledChannelSelected())
                {
                    for (int k = 0; k < arr.Length; k++)
                    {
                        // FFT samples are counted and queued under fftLock, which the FFT branch
                        // of sendSensorDataEvent also takes.
                        if (DataContext.FFTPlotterInUse)
                        {
                            SensorFusion.SensorFusion.sampleCounter++;
                            lock (ConnectionInterface.fftLock)
                            {
                                ConnectionInterface.fftQueue.Enqueue(arr[k]);
                            }
                            if (DataContext.Logging)
                            {
                                // The logged row has nine slots with only the first set; the rest
                                // stay 0.
                                double[] temp = new double[9];
                                long test = timer.ElapsedTicks;
                                temp[0] = arr[k];
                                Logger.DataLogger.LogData(temp, test, 0);
                            }
                        }
                        else
                        {
                            // if FFT not in use, clear fft queue
                            if (ConnectionInterface.fftQueue.Count > 0)
                            {
                                ConnectionInterface.fftQueue.Clear();
                            }
                            double[] a = new double[] { arr[k] };
                            sendSensorDataEvent(a, streamIndex);
                        }
                    }
                }
                else
                {
                    sendSensorDataEvent(arr, streamIndex);
                }

            }
            // %% END - processing a single message
        }

        /// <summary>
        /// Checks if the data byte array starts with a stream header byte sequence.
        /// A stream header sequence contains a byte that is one of the possible data lengths over
        /// the stream given the configuration.
        /// </summary>
        private bool DataStartswithStreamHeader(byte[] data)
        {
            // Needs at least two bytes: a configured data length, then a known stream header byte.
            if (data.Length >= 2 &&
                this.getDataLengths().Contains(data[0]) &&
                ConnectionInterface.streamIndList.Contains(data[1]))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool DataStartswithSyncHeader(byte[] data)
        {
            if (ConnectionInterface.syncRespMsgs.Count > 0)
            {
                // A match records data[0] as a response length every time it succeeds. This check
                // must therefore be made only right before handleSyncMessageDataDuringStreaming,
                // which reads the most recently recorded length. A first byte that is also a
                // stream data length is never taken as a response.
                if ((data.Length >= 2) && !this.getDataLengths().Contains(data[0]) && (ConnectionInterface.syncRespMsgs.Contains(data[1]))) // responses have non zero lengths ...           
                {
                    // The byte sequence can contain the response. Add its length also in responses ...
                    lock (ConnectionInterface.syncMsgLock)
                    {
                        ConnectionInterface.syncRespMsgLengths.Add(data[0]);
                    }
                    return true;
                }
            }
            return false;
        }
        
        private void handleSyncMessageDataDuringStreaming(byte[] dataArray)
        {
            try
            {                
                // last is the length most recently recorded by DataStartswithSyncHeader, and that
                // length counts the length byte itself.
                int last = ConnectionInterface.syncRespMsgLengths.Count > 0 ?
                    ConnectionInterface.syncRespMsgLengths.Last() : 0;
                // A response shorter than its stated length is queued whole, length byte included,
                // so the next read can complete it.
                if (dataArray.Length >= last)
                {
                    // initiate critical section
                    lock (ConnectionInterface.syncMsgLock)
                    {
                        List<byte> myArr = dataArray.ToList();
                        // remove length from beginning
                        myArr.RemoveAt(0);

                        // handle sync messages by their first byte (one to one mapped)
                        byte syncResp = myArr[0];

                        // Only the first response per id is kept; while an entry for that id
                        // exists, later responses with the same id are dropped.
                        if (!ConnectionInterface.syncRespMsgDatas.ContainsKey(syncResp))
                        {
                            // Example: last 5 and bytes [5, id, a, b, c, s1, s2] store [id, a, b,
                            // c] under id and queue [s1, s2].
                            ConnectionInterface.syncRespMsgDatas.Add(syncResp, myArr.Take(last - 1).ToArray());

                        }

                        // handle all streaming data below ...
                        myArr.RemoveRange(0, last - 1);
                        dataArray = myArr.ToArray();
                    }
                    // the above part must complete before the streaming data processing part
                }
                if (dataArray.Length > 0)
                {
                    // the remaining bytes are streaming data, store them for the next processing round
                    for (int k = 0; k < dataArray.Length; k++)
                    {
                        dataStreamQueue.Enqueue(dataArray[k]);
                    }
                }
            }
            catch (Exception e)
            {
                // After an exception the bytes of this call are logged as an error and never
                // queued.
                string msg = string.Format("ConnectionBase::handleSyncMessageDataDuringStreaming --> processing error: {0}", e.ToString());
                Console.Error.WriteLine(msg);
                LogHelper.Instance.PrintToAppErrorLog(msg, LogMsgType.DEBUG);
            }
        }

        /// <available>Available from API level 1.0</available>
        /// <summary>
        /// This method
        /// 
        /// a) validates and processes an incoming byte stream (to see that lengths present in the byte lengths list recieved are supported)
        /// 
        /// b) validates and processes possible sync messages from the message protocol, and then also calls processMessages
        /// 
        /// </summary>
        /// <param name="data"></param>
        public void checkAndProcessMessageData(byte[] data)
        {
            // This returns before the queue is read, so leftover bytes wait for the next non-empty
            // read.
            if (data.Length == 0)
            {
                Console.Error.WriteLine("No data received");
                return;
            }

            // add data to the data queue and process it only if the queue length is large enough ...
            if (ConnectionInterface.streamIndList.Count == 0 || !ConnectionInterface.useProtocolForData)
            {
                return;
            }

            int n = data.Length + dataStreamQueue.Count;
            if (n <= 0)
            {
                // do nothing (there are no bytes to parse, connection not set properly maybe)
                return;
            }
           
            // x holds the queued leftovers first and then the new bytes, so a packet split across
            // reads is joined again.
            byte[] x = new byte[n]; // x is the new beginning byte array
            int index = 0;

            // read all bytes to be processed into queue
            if (dataStreamQueue.Count > 0)
            {
                // increases count by the amount copied (dataStreamQueue.Count)
                int qCount = dataStreamQueue.Count;

                // consumes the queue and returns an array of the consumed elements
                Array.Copy(dataStreamQueue.Empty(), 0, x, index, qCount);
                index = qCount;


                // Queued leftover bytes are discarded only when they start with neither a stream
                // header nor a known response header. The drop needs both sync lists to be
                // non-empty, so while no response is known the queued bytes are always kept. The
                // second byte is tested only when at least two bytes were queued.
                if (
                    (!this.getDataLengths().Contains(x[0]) ||
                        (qCount >= 2 && !ConnectionInterface.streamIndList.Contains(x[1]))) &&
                    (
                        (ConnectionInterface.syncRespMsgLengths.Count > 0 && ConnectionInterface.syncRespMsgs.Count > 0 &&
                            !ConnectionInterface.syncRespMsgLengths.Contains(x[0])) ||
                        (ConnectionInterface.syncRespMsgLengths.Count > 0 && ConnectionInterface.syncRespMsgs.Count > 0 &&
                                qCount >= 2 && !ConnectionInterface.syncRespMsgs.Contains(x[1]))
                    )
                    )
                {
                    // drop the bytes from the queue if the first bytes dont parse correctly ...
                    // re-adjust the working array x streaming and protocol message 
                    // can't start with first bytes in queue
                    n = x.Length - qCount;
                    index = 0;
                    x = new byte[n];
                }



            }
            // process rest of the data queue, which has now been incremented with new data ...
            Array.Copy(data, 0, x, index, n - index);

            // Responses are checked before stream packets, and this call also records a response
            // length.
            if (DataStartswithSyncHeader(x))
            {
                handleSyncMessageDataDuringStreaming(x);
            }
            else
            {
                // take out bytes that do not comply with the data structure from the queue (look from start until you can make inventory that the data start faithfully
                if (!DataStartswithStreamHeader(x))
                {
                    // A single byte cannot be checked against a two-byte header, so it is queued
                    // whole.
                    if (x.Length >= 2)
                    {
                        // The scan stops at the first offset where a stream header or a known
                        // response header pair starts and drops every byte before it, so
                        // dropBytesStartIndex always equals k at the match.
                        int dropBytesStartIndex = 0;
                        bool foundValidHeaderInData = false;

                        // handle response data part as well (check if data starts with response too ...)
                        for (int k = 0; k < x.Length - 1; k++)
                        {

                            if ((this.getDataLengths().Contains(x[k]) &&
                                      ConnectionInterface.streamIndList.Contains(x[k + 1]))
                                    ||
                                (ConnectionInterface.syncRespMsgLengths.Count > 0 && ConnectionInterface.syncRespMsgs.Count > 0 &&
                                    ConnectionInterface.syncRespMsgLengths.Contains(x[k]) && ConnectionInterface.syncRespMsgs.Contains(x[k + 1])))
                            {
                                // valid data starts from here, drop bytes from the queue using the index value as the start ... break from dropping bytes
                                List<byte> lt = x.ToList();
                                lt.RemoveRange(0, dropBytesStartIndex);
                                x = lt.ToArray();
                                foundValidHeaderInData = true;
                                break;
                            }

                            dropBytesStartIndex++;
                        }

                        // With no header anywhere, only the final byte is kept, as it may be the
                        // first half of a header split across reads. Example: ten unmatched bytes
                        // queue only x[9].
                        if (!foundValidHeaderInData)
                        {
                            // return since the data failed all tests ...
                            for (int k = x.Length - 1; k < x.Length; k++)
                            {
                                dataStreamQueue.Enqueue(x[k]);
                            }
                            return;
                        }
                    }
                    else
                    {
                        // nothing to not parse ...
                        dataStreamQueue.Enqueue(x[0]);
                        return;
                    }
                }

                // all messages are streaming start packets (length + stream header)
                // from now on create an array from the packet length (first byte) if the message stream starts with otherwise known stream start header

                int trailingData = 0;

                // With one configured length, the buffer is cut into fixed chunks without reading
                // each length byte. Example: length 8 and 21 bytes give chunks at 0 and 8, and the
                // five trailing bytes are queued. Every chunk goes to stream 0.
                if (this.getDataLengths().Length == 1)
                {
                    // if there is only one stream header, it acts as a split on all incoming messages!
                    // byte data must conform to [length][headerByte] byte sequences!
                    int comparLen = this.getDataLengths()[0];

                    int div = Math.DivRem(x.Length, comparLen, out trailingData);
                    
                    for (int i = 0; i < x.Length - trailingData; i += comparLen)
                    {
                        // copy data of message length into data array ready for parsing
                        // including the first byte that describes the header
                        byte[] dataArr = new byte[comparLen];
                        try
                        {
                            // Returning here, rather than breaking, also skips saving the trailing
                            // bytes.
                            if (ConnectionInterface.streamIndList.Count == 0) // can become 0 after the stack has been run through by further connection aborts
                            {
                                // break from the for loop
                                return;
                            }

                            Array.Copy(x, i, dataArr, 0, comparLen);

                            // Sync response handling in streaming mode is handled by this function. 
                            
                            if (DataStartswithStreamHeader(dataArr))
                            {
                                processMessage(dataArr, 0);                                
                            }
                            else if (DataStartswithSyncHeader(dataArr))
                            {
                                handleSyncMessageDataDuringStreaming(dataArr);
                            }
                            else
                            {
                                System.Console.Error.WriteLine(
                                    "Invalid data --> processing error");
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // possible problem here, not all data can be emptied to the file before thread is shut down
                            break;
                        }
                        catch (Exception e)
                        {
                            // After an error the remaining whole chunks are dropped, but the
                            // trailing bytes are still queued because trailingData was set before
                            // the loop.
                            LogHelper.Instance.PrintToAppErrorLog("ConnectionBase::checkAndProcessMessageData:", e, LogMsgType.ERROR);
                            // problem happened in data messaging, quit the handling of the rest of the data!
                            break;
                        }
                    }

                    // trailing bytes that do not fill a whole package are kept in the data queue


                }
                else if (this.getDataLengths().Length > 1)
                {
                    // multiple stream headers present --> they must be read into the parsing

                    // there is no clear SPLIT value (length value) so we need to iterate over the data
                    // copying the relevant data into a new data buffer

                    for (int i = 0; i < x.Length;)
                    {
                        // Here the first byte of each packet is its full length, including itself
                        // and the header byte, and it steps i to the next packet.
                        byte length = x[i];
                        try
                        {
                            if (ConnectionInterface.streamIndList.Count == 0) // can become 0 after the stack has been run through by further connection aborts
                            {
                                // break from the for loop
                                return;
                            }

                            // A first byte that is not a configured length ends the loop with
                            // trailingData still 0; bytes from i onward are handled only when they
                            // start with a known response header.
                            if (this.getDataLengths().Contains(length))
                            {
                                int totalLength = (int)length;
                                //Maths.DivRep wont work as easily here, due to varying data lengths
                                if (i + totalLength > x.Length)
                                {
                                    // stream has a tail end buffer size of totalLength - (x.Length - i) that needs to be saved and transferred over to next fetch
                                    trailingData = x.Length - i;
                                    // An incomplete last packet is saved from its length byte on.
                                    // Example: length 10 with 6 bytes left queues those 6.
                                    break;
                                }
                                byte[] dataArr = new byte[totalLength];
                                Array.Copy(x, i, dataArr, 0, totalLength);

                                if (DataStartswithStreamHeader(dataArr))
                                {
                                    // The stream index is the header byte's position in
                                    // streamIndList, and it selects the format string and plotter
                                    // lines for decoding.
                                    processMessage(dataArr, ConnectionInterface.streamIndList.IndexOf(dataArr[1]));
                                }
                                else if (DataStartswithSyncHeader(dataArr))
                                {
                                    handleSyncMessageDataDuringStreaming(dataArr);
                                }
                                else
                                {
                                    System.Console.Error.WriteLine(
                                        "Invalid data --> processing error");
                                }

                                i = i + totalLength;
                            }
                            else
                            {
                                byte[] rest = new byte[x.Length - i];
                                Array.Copy(x, i, rest, 0, rest.Length);
                                if (DataStartswithSyncHeader(rest))
                                {
                                    handleSyncMessageDataDuringStreaming(rest);
                                }
                                // this should not be possible to happen
                                break;
                            }
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                            // Shutting down ... 
                            break;
                        }
                        catch (Exception e)
                        {
                            LogHelper.Instance.PrintToAppErrorLog("ConnectionBase::checkAndProcessMessageData:", e, LogMsgType.ERROR);
                            break;
                        }
                    }
                }

                // save trailing data if present
                if (trailingData > 0)
                {
                    // Trailing bytes go into the queue in order, so they form the start of x on
                    // the next call.
                    for (int i = x.Length - trailingData; i < x.Length; i++)
                    {
                        dataStreamQueue.Enqueue(x[i]);
                    }
                }
            }
        }

        public void ClearBuffers()
        {
            dataStreamQueue.Clear(); // empty res
        }

        /// <summary>
        /// Conversion functions for the stream data
        /// </summary>
        public static class ConvertFuncs
        {

            /// <summary>
            /// Returns 1 for any channel that is not accelerometer, magnetometer or gyroscope,
            /// which leaves those values unscaled.
            /// </summary>
            private static double GetFusionMultiplierForChannel(string channelContent)
            {
                // select the right multiplier from configuration used ...
                double accSIMultiplier = 0.0005981445428915322; //preset if no matches below
                double magSIMultiplier = 0.03662109375; //preset if no matches below
                double gyrSIMultiplier = 0.0625; //preset if no matches below                

                double M = 1;

                if (channelContent == MainSensorChannels.Accelerometer.ToString())
                {
                    M = accSIMultiplier;
                }
                else if (channelContent == MainSensorChannels.Magnetometer.ToString())
                {
                    M = magSIMultiplier;
                }
                else if (channelContent == MainSensorChannels.Gyroscope.ToString())
                {
                    M = gyrSIMultiplier;
                }
                else
                {
                    M = 1;
                }
                return M;
            }

            /// <summary>
            /// Needs at least four bytes.
            /// </summary>
            public static float GetFloatValue(sbyte[] data)
            {
                return bytesToFloat(data[0], data[1], data[2], data[3]);
            }

            // convert a 24 bit mantissa (three bytes) and a decimal exponent (fourth byte) to a float

            static float bytesToFloat(sbyte b0, sbyte b1, sbyte b2, sbyte b3)
            {
                // The mantissa is 24-bit little-endian and unsigned, while the exponent byte stays
                // signed. Example: 0x39, 0x30, 0x00 with -2 gives 12345 × 10^-2 = 123.45.
                int mantissa = (byte)b0 +
               ((byte)b1 << 8) +
               ((byte)b2 << 16);
                return (float)(mantissa * Math.Pow(10, b3));
            }

            /// <summary>
            /// Returns one double per decoded value, not per byte; barometer mode or the stream's
            /// format string decides the layout.
            /// </summary>
            public static double[] ToByteArray(byte[] bytes, int streamIndex = 0) //static trigger: we always use the 0th channel for status byte data
            {
                List<byte> dataByteArr = new List<byte>();

                List<double> doubleArr = new List<double>();
                byte[] t = new byte[4];

                int m = 0;

                // the first two bytes (stream data length byte and header byte) are not copied into the data list
                byte mod = 0;
                byte dataLength = 0;
                int transferLength = bytes.Length;

                int i = 0;
                while (i < transferLength)
                {
                    if (i == 0 || i == 1) // avoid copying of the first two bytes ...
                    {
                        if (i == 0)
                        {
                            mod = bytes[i];
                        }
                        else if (i == 1)
                        {
                            dataLength = bytes[i];
                        }
                    }
                    else
                    {
                        dataByteArr.Add(bytes[i]);
                        m++;
                    }
                    i++;
                }


                m = 0;

                // Barometer packets are decoded by total length only, and any other length returns
                // an empty array.
                if (DataContext.StreamSupportsBarometer)
                {
                    byte rechargeHigh = 0;
                    byte rechargeLow = 0;
                    byte byte0 = 0;
                    byte byte1 = 0;
                    byte byte2 = 0;

                    // Seven bytes leave a five-byte payload: a 16-bit value high byte first, then
                    // a 22-bit value built from two whole bytes and the low six bits of the third.
                    // Example: 0x01, 0x00, 0x05 gives (0x0100 << 6) | 5 = 16389.
                    if (transferLength == 7)
                    {
                        rechargeHigh = dataByteArr[0];
                        rechargeLow = dataByteArr[1];
                        byte0 = dataByteArr[2];
                        byte1 = dataByteArr[3];
                        byte2 = dataByteArr[4];

                        doubleArr.Add(((rechargeHigh << 8) | rechargeLow));
                        doubleArr.Add((((byte0 << 8) | byte1) << 6) | (byte2 & 0x3F));
                    }
                    else if (transferLength == 8)
                    {
                        // Eight-byte packets skip the first payload byte and carry the two values
                        // in the opposite order, and the output order follows.
                        byte0 = dataByteArr[1];
                        byte1 = dataByteArr[2];
                        byte2 = dataByteArr[3];

                        rechargeHigh = dataByteArr[4];
                        rechargeLow = dataByteArr[5];

                        doubleArr.Add((((byte0 << 8) | byte1) << 6) | (byte2 & 0x3F));
                        doubleArr.Add(((rechargeHigh << 8) | rechargeLow));
                    }

                }
                else
                {
                    // the normal operation occurs below
                    string dataString = DataContext.DataFmt;

                    // Without per-stream formats, DataFmt applies to every stream; with them,
                    // streamIndex must be in range.
                    if (DataContext.DataFmts.Count > 0)
                    {
                        dataString = DataContext.DataFmts[streamIndex];
                    }

                    // check if length is too short to cover the dataString
                    if (dataString.Length >= 3)
                    {
                        // big or little endian?
                        char first = dataString.ElementAt(0);
                        // strip off the byte order prefix
                        string currStr = dataString.Remove(0, 2);

                        // Format letters after the two-character prefix are read as follows: 'h'
                        // is signed 16-bit, 'H' unsigned 16-bit, 'g' 13-bit signed in 16 bits, 'B'
                        // an unsigned byte, and any other letter a signed byte. A leading '>'
                        // makes pairs big-endian; otherwise they are little-endian. Example: 0x34,
                        // 0x12 as 'h' gives 0x1234 = 4660.
                        int i1 = 0;
                        // Decoding stops at the end of the payload or of the format, whichever
                        // comes first.
                        while (i1 < transferLength - 2 && m < currStr.Length)
                        {
                            // reading an element from byte stream: Parse and store as two bytes if 'h'
                            short val = 0;
                            ushort valb = 0;
                            bool different = currStr[m] == 'H' || currStr[m] == 'B';
                            bool gtLT = (first.Equals('>'));

                            if (currStr[m] == 'h' || currStr[m] == 'H' || currStr[m] == 'g')
                            {
                                byte h = dataByteArr[i1];
                                byte l = dataByteArr[i1 + 1];
                                if (gtLT) // different byte order
                                {
                                    l = dataByteArr[i1];
                                    h = dataByteArr[i1 + 1];
                                }


                                if (different)
                                {
                                    valb = (ushort)((l << 8) | h);
                                }
                                else
                                {
                                    if (currStr[m] == 'g')
                                    {
                                        // 12-14 bit gyro conversion
                                        if ((l & 0x10) != 0) // potentially 0x1FFF
                                        {
                                            // Sets bits 13-15 when bit 12 is set, sign-extending
                                            // the 13-bit value. Example: 0x1FFF becomes 0xFFFF =
                                            // -1, while 0x0FFF stays 4095.
                                            l |= 0xE0;// potentially 0xE000
                                        }
                                        // BitConverter reads in host byte order, so {h, l} gives
                                        // (l << 8) | h on little-endian hosts.
                                        val = BitConverter.ToInt16(new byte[] { h, l }, 0);
                                    }
                                    else
                                    {
                                        val = (short)((l << 8) | h);
                                    }
                                }

                                i1 = i1 + 2;

                            }
                            else
                            {
                                if (different)
                                {
                                    valb = dataByteArr[i1];
                                }
                                else
                                {
                                    val = (sbyte)dataByteArr[i1];
                                }
                                i1++;
                            }


                            if (currStr[m] == 'f')
                            {
                                // An 'f' first consumes one byte like any other letter. It then
                                // appends currStr.Length four-byte floats in host order, starting
                                // right after the two header bytes and independent of i1.
                                int k = 2; // skip the two status bytes at the start ... (hoping they dont bring out problems in looping

                                for (int h = 0; h < currStr.Length; h++)
                                {
                                    Array.Copy(bytes, k, t, 0, 4);
                                    float myFloat = BitConverter.ToSingle(t, 0);
                                    doubleArr.Add(myFloat);
                                    k = k + 4;
                                }
                            }
                            else
                            {
                                // Hidden sub-channels consume their bytes but add no value, so the
                                // output has fewer entries than the format has letters.
                                if (!DataContext.HiddenSubChannelLineIndexes[streamIndex].Contains(m))
                                {
                                    if (different)
                                    {
                                        doubleArr.Add(valb);
                                    }
                                    else
                                    {
                                        doubleArr.Add(val);
                                    }
                                }
                            }

                            m++;
                        }
                    }
                    else
                    {
                        // With no usable format, the payload is read as little-endian 16-bit
                        // values, and an odd last byte becomes one unsigned value. Example: five
                        // payload bytes give three values.
                        for (int i1 = 0; i1 < transferLength - 2; i1 = i1 + 2)
                        {
                            short val = 0;

                            if (i1 + 1 == transferLength - 2)
                            {
                                // trailing single byte
                                val = dataByteArr[i1];
                            }
                            else
                            {
                                byte l = dataByteArr[i1];
                                byte h = dataByteArr[i1 + 1];
                                val = (short)((h << 8) | l);
                            }
                            // process into double
                            doubleArr.Add(val);
                            m++;
                        }
                    }
                }

                // The whole packet, header bytes included, is forwarded after decoding.
                if (DataContext.SocketOutputEnabled)
                {
                    Logger.DataLogger.Write2Socket(bytes);
                }

                return doubleArr.ToArray();
            }


            /// <available>Available from API level 1.0</available>
            public static int[] ToByteArray(string HexString)
            {
                // Expects 36 hex characters, read as nine big-endian signed 16-bit values; for
                // example, "FFFE" at the start gives -2 first. Non-hex text throws
                // FormatException, and fewer than 36 characters throws
                // ArgumentOutOfRangeException.
                int[] arr = new int[9];
                int NumberChars = 36;
                byte[] bytes = new byte[NumberChars / 2];

                // With exactly 41 characters, the characters at 12 and 13 are skipped and
                // characters 14 to 37 are read. Characters past the ones read are always ignored.
                if (HexString.Count() == 41)
                {
                    int w = 0;
                    for (int i = 0; i < 12; i += 2)
                    {
                        bytes[w] = Convert.ToByte(HexString.Substring(i, 2), 16);
                        w++;
                    }
                    for (int i = 14; i <= NumberChars; i += 2)
                    {
                        bytes[w] = Convert.ToByte(HexString.Substring(i, 2), 16);
                        w++;
                    }
                }
                else
                {
                    for (int i = 0; i < NumberChars; i += 2)
                    {
                        bytes[i / 2] = Convert.ToByte(HexString.Substring(i, 2), 16);
                    }
                }

                int b = 0;
                for (int i = 0; i < (NumberChars / 2); i += 2)
                {
                    byte low = bytes[i + 1];
                    byte high = bytes[i];
                    short combine = (short)((high << 8) | low);
                    arr[b] = (int)combine;
                    b++;
                }
                return arr;
            }

            /// <available>Available from API level 1.0</available>
            /// <summary>
            /// Converts the data for FFT.
            /// </summary>
            /// <returns>The data for FFT.</returns>
            /// <param name="data">Data.</param>
            public static double ConvertDataForFFT(double data, double max, int bufferSize)
            {
                // Logarithmic gives dB relative to max, and the 1e-6 keeps a zero max from
                // dividing by zero; data at max/10 gives about -20 dB and data 0 gives negative
                // infinity. Linear scales by 2/bufferSize, so 512 with bufferSize 1024 gives 1.0.
                // Other axis types return data unchanged.
                double return_val = data;

                // to amplitude in decibels
                if (DataContext.PlotterYAxisType == PlotterAxisType.Logarithmic)
                {
                    // to dB
                    return_val = 20 * Math.Log10(data / (max + 0.000001));
                }
                else if (DataContext.PlotterYAxisType == PlotterAxisType.Linear)
                {
                    return_val = (2.0 / bufferSize) * data;
                }

                return return_val;
            }

            /// <available>Available from API level 1.0</available>
            public static double[] ConvertData(double[] bytes, int streamIndex, bool useSIMultipliers, ref double[] processedData)
            {
                // processedData needs at least four slots for the inclinometer path, and bytes at
                // least two.
                double[] ret;
                int k = 0;
                double M = 1;


                // handle inclinometer fusion calculation separately ...
                bool useInclinometer = DataContext.ChannelInPlotterChannels(MainSensorChannels.Inclinometer.ToString(), streamIndex);

                // the task 1. here is to multiple the calibrated values with static gain and offsets (to convert analog readouts into voltages ...

                double[] calibratedData = new double[2];

                // The first two inputs are x and y. The angle atan2(y, x) in radians goes to slot
                // 3, after applying gain and offset when calibration is done. Example: x = y gives
                // 0.7854.
                if (useInclinometer)
                {
                    Array.Copy(bytes, 0, processedData, 0, bytes.Length);

                    if (DataContext.CalibratingDone)
                    {
                        calibratedData[0] = Math.Round((((DataContext.gainX * processedData[0]) + DataContext.offsetX)), 4, MidpointRounding.AwayFromZero);
                        calibratedData[1] = Math.Round((((DataContext.gainY * processedData[1]) + DataContext.offsetY)), 4, MidpointRounding.AwayFromZero);

                        // do the calculation same EXACTLY as in display and print here ...
                        processedData[3] = Math.Round(Math.Atan2(calibratedData[1], 
                            calibratedData[0]), 4, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        processedData[3] = Math.Round(Math.Atan2(processedData[1], processedData[0]), 4, MidpointRounding.AwayFromZero);
                    }
                }


                int m = 0;

                // the task 2. here is to compute the length of the chart buffers to correctly fit the multiplied/scaled plotter values 
                // into the buffers

                if (useSIMultipliers)
                {
                    // SI results keep the input layout, and the inclinometer adds one slot.
                    if (useInclinometer)
                        ret = new double[bytes.Length + 1];
                    else
                        ret = new double[bytes.Length];
                }
                else
                {
                    // The fusion layout is fixed: accelerometer at 0-2, magnetometer at 3-5,
                    // gyroscope at 6-8.
                    ret = new double[9]; // max length for sensor data from all sensors
                }

                int p = 0;

                foreach (var plotterChannels in DataContext.PlotterChannelNames[streamIndex]) // use the current stream index to get the correct plotter channel for data plotting
                {
                    // this index is used to find the SI multipliers and offsets of the plotter line
                    int i = DataContext.PlotterChannelLineIndexes[streamIndex][p];
                    // The offset is added before multiplying: raw 100, offset -10 and multiplier
                    // 0.5 give 45.
                    double multiplier = DataContext.PlotterSIMultipliers[i];
                    double offset = DataContext.PlotterSIOffsets[i];
                    if (useSIMultipliers)
                    {
                        // there should be one SI modifier per plotter channel, find the one for the current iteration
                        M = multiplier; // a multiplier of zero is replaced by 1 below
                        if (M == 0)
                        {
                            M = 1;
                        }


                        // m runs across all channels in the order of PlotterChannelNames, so each
                        // line's PlotterChannelLengths entry must match its count of decoded
                        // values.
                        for (int n = 0; n < DataContext.PlotterChannelLengths[i]; n++)
                        {
                            if (
                              (useInclinometer)
                              )
                            {
                                ret[k] = ((processedData[m] + offset) * M);
                            }
                            else
                            {
                                ret[k] = ((bytes[m] + offset) * M);
                            }
                            k++;
                            m++;
                        }

                        if (useInclinometer)
                        {
                            // Replaces the scaled slot 3 with the angle in degrees (180/π); 0.7854
                            // rad gives 45.0001.
                            ret[3] = Math.Round((processedData[3] * 57.2957795130823208768), 4, MidpointRounding.AwayFromZero); // round calculations to four decimals
                        }
                    }

                    else
                    {
                        // use internal if checks to know which is which ...
                        int indexOffset = 0;
                        // The channel type is the last space-separated word of the plotter channel
                        // name.
                        string typeString = plotterChannels.Split().Last();
                        M = GetFusionMultiplierForChannel(typeString);
                        if (typeString == MainSensorChannels.Magnetometer.ToString())
                        {
                            indexOffset = 3;
                        }
                        else if (typeString == MainSensorChannels.Gyroscope.ToString())
                        {
                            indexOffset = 6;
                        }

                        // the index variable m is the current index from which we can start reading our data from and transfer AND convert it
                        for (int n = 0; n < DataContext.PlotterChannelLengths[i]; n++)
                        {
                            // Values of other channel types are skipped, but m still advances past
                            // them.
                            if ((typeString == MainSensorChannels.Accelerometer.ToString() || typeString == MainSensorChannels.Magnetometer.ToString() || typeString == MainSensorChannels.Gyroscope.ToString()))
                            {
                                ret[indexOffset] = (double)bytes[m] * M;

                                indexOffset++;
                            }
                            m++;
                        }
                        
                    }

                    p++;
                }
                return ret;
            }

        }
    }
}
