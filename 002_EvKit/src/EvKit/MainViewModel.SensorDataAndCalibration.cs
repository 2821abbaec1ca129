/*
 * Handles the connection choices, incoming sensor samples and the two-axis inclinometer
 * calibration for the main view model. Sensor callbacks wrap each sample as an action on
 * workerThread, update the sub-channel table and live angle row at throttled intervals, and while
 * Calibrating is set they collect samples into calibratingDataAxis. The calibration commands drive
 * a four-position sequence: each Next press clears the samples, collects for one second, averages
 * them and stores one position. After the fourth position, the extreme averages give a gain and
 * offset per axis, which can be saved to or loaded from a JSON file.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using LiveCharts;
using LiveCharts.Wpf;

using System.Diagnostics;
using System.Security.Principal;
using Path = System.IO.Path;
using LiveCharts.Defaults;
using System.Dynamic;
using System.Runtime.CompilerServices;
using Connection;
using System.Linq.Expressions;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Rebuilds ConnectionList from the bus2 connections in the given board file, or in the
        /// default board configuration when the path is empty or missing. It keeps Connection
        /// pointing at a listed entry. Entries whose connection text starts with "USB" or "BLE" add
        /// USB or WIN__BLE once each, and SOCKET is added when RD mode is on or the socket board
        /// exists.
        /// </summary>
        private void ToogleConnectionListVisibility(string boardConfigFilePath)
        {
            // The list is cleared rather than replaced, so bindings to the existing collection
            // keep working.
            if (ConnectionList != null)
                ConnectionList.Clear();

            if (ConnectionList == null)
                ConnectionList = new ObservableCollection<ConnectionType>();

            bool socketPossible = RDModeEnabled || BoardExists("rokix_board_rpi3_socket");
            dynamic connections;

            if ((boardConfigFilePath != "") && (File.Exists(boardConfigFilePath)))
            {
                // Entries come back as dynamic objects, so a missing connection member reads as
                // null and the entry is skipped.
                connections = ReadJSON(Path.GetFullPath(boardConfigFilePath), "configuration.bus2.connections");
            }
            else
            {
                connections = ReadBoardConfigJSON("configuration.bus2.connections");
            }

            if (connections != null)
            {
                foreach (var connection in connections)
                {
                    if (connection.connection != null)
                    {
                        string type = connection.connection;
                        if (type.StartsWith("USB"))
                        {
                            if (!ConnectionList.Contains(ConnectionType.USB))
                            {
                                ConnectionList.Add(ConnectionType.USB);
                            }
                        }

                        if (type.StartsWith("BLE"))
                        {
                            if (!ConnectionList.Contains(ConnectionType.WIN__BLE))
                            {
                                ConnectionList.Add(ConnectionType.WIN__BLE);
                            }
                        }
                    }
                }
            }

            if (socketPossible)
            {
                if (!ConnectionList.Contains(ConnectionType.SOCKET))
                {
                    ConnectionList.Add(ConnectionType.SOCKET);
                }
            }

            // Only on the first call is the saved connection name restored. It is parsed
            // case-insensitively and used only if the rebuilt list offers it; otherwise the first
            // entry is used.
            if (startup)
            {
                ConnectionType tmpConnection;
                Enum.TryParse(_selectedConnection, true, out tmpConnection);
                if (ConnectionList.Contains(tmpConnection))
                {
                    Connection = tmpConnection;
                }
                else
                {
                    Connection = ConnectionList.FirstOrDefault();
                }
                startup = false;

            }


            // On every call, a selection the new board no longer offers falls back to the first
            // entry, or to the enum default when the list is empty.
            if (!ConnectionList.Contains(Connection))
            {
                Connection = ConnectionList.FirstOrDefault();
            }

            // The property change is raised even when Connection did not change, so the view
            // re-reads the selection after the list was rebuilt.
            RaisePropertyChanged("Connection");
        }

        public PlotModel PlotModel
        {
            get { return plotModel; }
            private set
            {
                plotModel = value;
                RaisePropertyChanged("PlotModel");
            }
        }
        /// <summary>
        /// Handles a sensor event by queuing it on workerThread instead of processing it on the
        /// caller's thread.
        /// </summary>
        public void PlotterSensorDataEvent(SensorDataEvent e)
        {
            Action action = () =>
            {
                handleSensorDataItem(e);
            };

            workerThread.Add(action);

            // For event data, a zero-valued block of the same width is queued right after the
            // event.
            if (DataType == "event")
            {
                AddZeroBlockForEventData(e.SENSOR_DATA.Length);
            }
        }
        /// <summary>
        /// Builds a sample one slot longer than the input, with slot 3 set to the angle atan2(y, x)
        /// in radians. For input (100, 100, z) the angle is about 0.785. With exactly three input
        /// values, slot 3 is the new slot.
        /// </summary>
        public void CollectInclinometerData(double[] sensorData)
        {
            double[] inclinometerCollectedData = new double[sensorData.Length + 1];

            Array.Copy(sensorData, 0, inclinometerCollectedData, 0, sensorData.Length);
            inclinometerCollectedData[3] = Math.Atan2(sensorData[1], sensorData[0]);

            long timerElapsedMillis = timer.ElapsedMilliseconds;
            // Throttles the live row: it is refreshed only when at least
            // inclinometerViewRefreshRate milliseconds have passed since the last refresh.
            if (!(Math.Abs(timerElapsedMillis - inclinometerViewRefreshingValue) < inclinometerViewRefreshRate))
            {
                inclinometerViewRefreshingValue = timerElapsedMillis;
                myMainWindow.Dispatcher.InvokeAsync(() =>
                {
                    // The UI keeps a single live row, created by registerCalibrationCommands, and
                    // it is replaced here. Formatting to three decimals and parsing back rounds
                    // the shown values.
                    LiveRowDatas[LiveRowDatas.Count - 1] = new LiveRowData()
                    {
                        Ax = double.Parse(inclinometerCollectedData[0].ToString("0.000")),
                        Ay = double.Parse(inclinometerCollectedData[1].ToString("0.000")),
                    };
                });
            }

            if (Calibrating)
            {

                // A new collection task starts only when none exists or the previous one is not in
                // the Running state. A sample that arrives while a task is running is not added.
                if (calibratingTask == null || (calibratingTask != null && calibratingTask.Status != TaskStatus.Running))
                {
                    calibratingTask = Task.Run(async () =>
                    {
                        {
                            await CalibratingSensor(inclinometerCollectedData);
                        }
                    });
                }

            }
        }


        /// <summary>
        /// Same path as PlotterSensorDataEvent for callers that deliver a bare array. The array,
        /// time stamp and stream index are packed into an event first.
        /// </summary>
        public void PlotterSensorData(double[] sensorData, long timeStamp, int streamIndex)
        {
            // Move SensorDataEvent as a temporary storage for current sensor data.
            SensorDataEvent dataEvent = new SensorDataEvent();
            dataEvent.SENSOR_DATA = sensorData;
            dataEvent.TIME_STAMP = timeStamp;
            dataEvent.STREAM_INDEX = streamIndex;

            Action action = () =>
            {
                handleSensorDataItem(dataEvent);
            };

            workerThread.Add(action);

            if (DataType == "event")
            {
                AddZeroBlockForEventData(dataEvent.SENSOR_DATA.Length);
            }
        }
        /// <summary>
        /// Writes the latest values of one stream into the dynamic table, at most once per
        /// subChannelViewRefreshRate milliseconds and not while the plotter is paused. The i-th
        /// table row listed for the stream receives the i-th value of the event.
        /// </summary>
        public void Add2SubChannelView(SensorDataEvent e)
        {
            if (DigitalOutputEnabled)
            {
                int itemIndex = 0;
                long timerElapsedMillis = timer.ElapsedMilliseconds;

                if (Math.Abs(timerElapsedMillis - subChannelViewRefreshingValue) >= subChannelViewRefreshRate && !PausePlotter)
                {
                    subChannelViewRefreshingValue = timerElapsedMillis; // Use delta check to set a minimum interval for the dynamic table refreshing.

                    foreach (int dTableDataIndex in plotterSubChannelLineIndexes[e.STREAM_INDEX])
                    {
                        // Raw mode shows raw counts. For inclinometer streams the processed array
                        // is shown instead: whole numbers, except the last element, which gets
                        // four decimals.
                        if (RawDataInUse)
                        {
                            if (StreamSupportsInclinometer)
                            {
                                if (itemIndex == e.PROCESSED_SENSOR_DATA.Length - 1)
                                {
                                    DTableData[dTableDataIndex].ValueProperty = e.PROCESSED_SENSOR_DATA[itemIndex].ToString("0.0000");
                                }
                                else
                                {
                                    DTableData[dTableDataIndex].ValueProperty = e.PROCESSED_SENSOR_DATA[itemIndex].ToString("0");
                                }
                            }
                            else
                            {
                                DTableData[dTableDataIndex].ValueProperty = e.RAW_SENSOR_DATA[itemIndex].ToString();
                            }
                        }
                        else
                        {
                            DTableData[dTableDataIndex].ValueProperty = e.SENSOR_DATA[itemIndex].ToString("0.0000");
                        }
                        itemIndex++;
                    }
                }
            }
        }
        /// <summary>
        /// Runs on a pool task started by CollectInclinometerData and appends one sample for the
        /// current calibration window.
        /// </summary>
        private async Task CalibratingSensor(double[] sensordata)
        {
            try
            {
                // Collection tasks add under the list's lock, as the calibration commands clear
                // and read it on the UI thread.
                lock (calibratingDataAxis)
                {
                    calibratingDataAxis.Add(sensordata);
                }
            }
            catch(Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("Calibrating : ", err, LogMsgType.ERROR);
            }

        }



        /// <summary>
        /// Returns true when the new position's averages lie within CalibrationDelta, measured as
        /// straight-line distance, of any stored position. For a stored (1000, 0) and a current
        /// (1003, 4), the distance is 5, which counts as too close when the setting is above 5.
        /// Stored values are the truncated integer averages.
        /// </summary>
        private bool calculateDeltaPosition(double currentAverageX, double currentAverageY, double delta)
        {
            foreach (var position in calibratedDataClassList)
            {
                double diffrenceBetweenCaverageXs = position.Ax - currentAverageX;
                double diffrenceBetweenCaverageYs = position.Ay - currentAverageY;


                double distanceSquared = Math.Sqrt(Math.Pow(diffrenceBetweenCaverageXs, 2) + Math.Pow(diffrenceBetweenCaverageYs, 2));
                if (distanceSquared < Properties.Settings.Default.CalibrationDelta)
                {
                    return true;
                }

            }
            return false;
        }



        /// <summary>
        /// Holds the single row shown as the live inclinometer reading.
        /// </summary>
        public ObservableCollection<LiveRowData> LiveRowDatas
        {
            get { return _liveRowDatas; }
            set
            {
                _liveRowDatas = value;
                RaisePropertyChanged("liveRowDatas");
            }
        }
        public ObservableCollection<CalibratedDataClass> CalibratedData
        {
            get { return _calibratedDataClass; }
            set
            {
                _calibratedDataClass = value;
                RaisePropertyChanged("CalibratedData");
            }
        }

        public string CalibrationFile
        {
            get { return calibrationFile; }
            set { calibrationFile = value; RaisePropertyChanged("CalibrationFile"); }
        }



        /// <summary>
        /// Register command handlers for the calibration GUI
        /// </summary>
        private void registerCalibrationCommands()
        {
            calibratingDataAxis = new List<double[]>();
            CalibratedData = new ObservableCollection<CalibratedDataClass>();
            calibratedDataClassList = new List<CalibratedDataClass>();
            LiveRowDatas = new ObservableCollection<LiveRowData>();
            LiveRowDatas.Add(new LiveRowData { Ax = 0, Ay = 0 });

            ODRWarningMessage = Properties.Settings.Default.ODRWarningMessage;

            // Resets the sequence to the first position: counters, collected samples, stored
            // positions, the done flag and the file name. It then shows the first placement image
            // and enables Next.
            StartCalibrationCommand = new DelegateCommand(() =>
            {
                string base_uri = "pack://application:,,,/Resources/";
                string uri_first_position = Path.Combine(base_uri, "first_position.PNG");
                counter = 0;
                lock (calibratingDataAxis)
                {
                    calibratingDataAxis.Clear();
                }
                CalibratingDone = false;
                count = 0;
                calibratedDataClassList.Clear();
                CalibratedData.Clear();
                CalibrationFile = "";
                DisplayedImagePath = uri_first_position;
                ShowNextCalibrationIsEnabled = true;

            });
            // Each press handles one position. It shows the placement image, collects samples for
            // one second, averages them and stores the position, and computes gain and offset
            // after the fourth. Any failure shows an error and restarts from the first position.
            ShowNextCalibrationCommand = new DelegateCommand(() =>
            {
                try
                {

                    lock (calibratingDataAxis)
                    {
                        calibratingDataAxis.Clear();
                    }
                    string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources");
                    // count indexes imageList and runs 0 to 3, while counter numbers the positions
                    // taken in the current run.
                    DisplayedImagePath = Path.Combine(directory, imageList.ElementAt(count));
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    // The command stays in this loop for one second with Calibrating set. During
                    // that time the sensor callbacks on other threads add samples to
                    // calibratingDataAxis.
                    while (stopWatch.Elapsed.TotalSeconds < 1)
                    {
                        Calibrating = true;

                    }
                    //stop collecting data for calibration files
                    stopWatch.Stop();
                    count++;
                    counter++;
                    Calibrating = false;
                    // On the fourth press count wraps to 0 and the done flag is set. The rest of
                    // this press still averages and stores the fourth position before the gain and
                    // offset are computed.
                    if (count == 4)
                    {
                        count = 0;
                        ShowNextCalibrationIsEnabled = false;
                        Calibrating = false;
                        CalibratingDone = true;
                        CalibratedText = "Inclinometer calibrated";
                    }
                    double sumX = 0;
                    double sumY = 0;
                    double sumZ = 0;
                    double sumInclinometer = 0;
                    double deltaX;
                    double averageX;
                    double averageY;
                    double maxX = 0;
                    double minX = 0;
                    int countdata;
                    var acc_x = new List<double>();


                    // A collection task started inside the window may still add a sample, so the
                    // list is read under its lock and the count is that of the samples summed.
                    lock (calibratingDataAxis)
                    {
                        foreach (double[] data in calibratingDataAxis)
                        {

                            sumX += data[0];
                            sumY += data[1];
                            sumZ += data[2];
                            sumInclinometer += data[3];
                            acc_x.Add(data[0]);
                        }
                    }
                    // With no samples collected, Min throws, and the outer handler restarts
                    // calibration.
                    minX = acc_x.Min();
                    maxX = acc_x.Max();
                    deltaX = Math.Abs(maxX - minX);
                    countdata = acc_x.Count;
                    averageX = sumX / countdata;
                    averageY = sumY / countdata;

                    // From the second position on, a position too close to an earlier one is
                    // rejected and the whole sequence restarts.
                    if (counter > 1)
                    {

                        if (calculateDeltaPosition(averageX, averageY, deltaX))//if position 2 axis value is too close to position 1 x axis value calibration is not complete
                        {
                            MessageBox.Show($"Please re-calibrate the sensor from the initial position. Place the sensor as displayed and press Next", "Calibration Error");
                            StartCalibrationCommand.Execute();
                            return;
                        }
                    }
                    previousAverageX = sumX / countdata;

                    // Ax and Ay are stored as integer averages: only the sum is cast, so the
                    // division by the int count is an integer division. A sum of 1001.7 over 2
                    // samples gives 1001 / 2 = 500.
                    CalibratedData.Add(
                        new CalibratedDataClass()
                        {
                            position = counter,
                            Ax = ((int)sumX / countdata),
                            Ay = ((int)sumY / countdata),
                            InclinometerAverage = (sumInclinometer / countdata),
                        }
                    );
                    // The same values go into a plain list used by the distance check and the gain
                    // calculation, separate from the bound collection shown in the UI.
                    calibratedDataClassList.Add(
                        new CalibratedDataClass()
                        {
                            position = counter,
                            Ax = ((int)sumX / countdata),
                            Ay = ((int)sumY / countdata),
                            InclinometerAverage = (sumInclinometer / countdata),
                        }
                    );
                    if (calibratingDone)
                    {
                        try
                        {
                            // Positions are keyed by Ax. Two positions with the same integer Ax
                            // make Add throw, which shows the position message and restarts.
                            var xyDictionary = new Dictionary<double, double>();
                            foreach (var position in calibratedDataClassList)
                            {
                                xyDictionary.Add(position.Ax, position.Ay);

                            }
                            // Sorting descending puts the largest value first and the smallest
                            // last. The four values passed on are therefore max X, min X, max Y
                            // and min Y, in the order calculateOffsetGain expects.
                            var sortXDictionary = xyDictionary.OrderByDescending(i => i.Key);
                            var sortYDictionary = xyDictionary.OrderByDescending(i => i.Value);
                            var maxX_dict = sortXDictionary.FirstOrDefault().Key;
                            var maxX_dict_value = sortXDictionary.LastOrDefault().Key;

                            var minY_dict = sortYDictionary.FirstOrDefault().Value;
                            var minY_dict_value = sortYDictionary.LastOrDefault().Value;


                            calculateOffsetGain(maxX_dict, maxX_dict_value, minY_dict, minY_dict_value);
                            changeSuccessState("Calibration Done", false);
                        }
                        catch (Exception err)
                        {
                            MessageBox.Show($"Please change the calibration position as displayed in the picture that shows up and press Next", "Error");
                            LogHelper.Instance.PrintToAppErrorLog("MainViewModel::ShowNextCalibrationCommand: Unable to calculate calibration", err, LogMsgType.ERROR);
                            StartCalibrationCommand.Execute();
                            return;
                        }

                    }
                }
                catch (Exception err)
                {

                    ShowSystemMessageBox($"Error ccurred. Make sure the device is connected and restart calibration", "Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                    LogHelper.Instance.PrintToAppErrorLog("MainViewModel::ShowNextCalibrationCommand:", err, LogMsgType.ERROR);
                    StartCalibrationCommand.Execute();
                }

            });
            // Saves the current gain and offset as JSON, starting the dialog in a log_files folder
            // next to the executable, which is created if missing.
            SaveCalibrationCommand = new DelegateCommand(async () =>
            {
                string logDirectory = Path.Combine(LogHelper.GetExecutableDirectory(), "log_files");
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "JSON file|*.json";
                saveFileDialog.Title = "Save calibration to a file";
                saveFileDialog.FileName = "calibration";
                saveFileDialog.InitialDirectory = logDirectory;
                // FileName is preset to "calibration", so the empty check passes and the result
                // depends on the dialog.
                if (saveFileDialog.FileName != "" && saveFileDialog.ShowDialog() == true)
                {
                    // FileName is a full path, so SaveAllToCalibrationFile's Path.Combine yields
                    // that same path.
                    SaveAllToCalibrationFile(Path.GetDirectoryName(saveFileDialog.FileName), saveFileDialog.FileName);
                    CalibrationFile = saveFileDialog.FileName;
                }

            });

            // Loads gain and offset from a JSON file. Any read or parse error is logged, and the
            // calibration text and file name are left unchanged.
            LoadCalibrationCommand = new DelegateCommand(() =>
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "load saved calibration";
                openFileDialog.Filter = "JSON file|*.json";
                openFileDialog.InitialDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "log_files");

                if (openFileDialog.ShowDialog() == true)
                {
                    string selectedFileName = openFileDialog.FileName;
                    try
                    {
                        // The file's axis names come from the first two entries of dataaxisList.
                        // The same renaming is used when saving, so saved files read back into
                        // axis1 and axis2.
                        PropertyRenameAndIgnoreSerializerContractResolver propertyRenameAndIgnoreSerializerContractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();

                        propertyRenameAndIgnoreSerializerContractResolver.RenameProperty(typeof(DataWriteToFileClass), "axis1", dataaxisList.ElementAt(0));
                        propertyRenameAndIgnoreSerializerContractResolver.RenameProperty(typeof(DataWriteToFileClass), "axis2", dataaxisList.ElementAt(1));
                        var serializerSettings = new JsonSerializerSettings();
                        serializerSettings.ContractResolver = propertyRenameAndIgnoreSerializerContractResolver;
                        DataWriteToFileClass dataFromFileJson = JsonConvert.DeserializeObject<DataWriteToFileClass>(File.ReadAllText(selectedFileName), serializerSettings);
                        calculateCalibrationFromFile(dataFromFileJson);
                        CalibratedText = $"Inclinometer calibrated from {openFileDialog.SafeFileName}";
                        CalibrationFile = openFileDialog.SafeFileName;


                    }
                    catch (Exception err)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("MainViewModel::LoadCalibrationCommand: Unable to Load from JSON file ", err, LogMsgType.ERROR);
                    }
                }
            });
        }
        /// <summary>
        /// Copies gain and offset for both axes from the file and marks calibration as done. It
        /// does not update dataWriteToFileClass, so a later save writes what the last computed
        /// calibration produced. If acc_y is missing, the X values are already set when the
        /// exception is logged.
        /// </summary>
        private void calculateCalibrationFromFile(DataWriteToFileClass dataFromFileJson)
        {
            try
            {

                gainX = dataFromFileJson.acc_x.gain;
                gainY = dataFromFileJson.acc_y.gain;
                offsetX = dataFromFileJson.acc_x.offset;
                offsetY = dataFromFileJson.acc_y.offset;
                CalibratingDone = true;
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("MainViewModel::calculateCalibrationFromFile: Unable to calculate calibration from JSON file ", err, LogMsgType.ERROR);
            }

        }
        /// <summary>
        /// Derives gain and offset so that value * gain + offset maps max to counts_to_g and min to
        /// minus counts_to_g. For max 1100 and min -900, the span is 2000, gain = counts_to_g /
        /// 1000 and offset = -0.1 * counts_to_g. Equal max and min give a zero span and infinite or
        /// NaN results.
        /// </summary>
        private void calculateOffsetGain(double maxX, double minX, double maxY, double minY)
        {
            measured_2gX = maxX - minX;
            gainX = 2 * (counts_to_g / measured_2gX);
            offsetX = -counts_to_g * ((maxX + minX) / measured_2gX);


            //FOR Y
            measured_2gY = maxY - minY;
            gainY = 2 * (counts_to_g / measured_2gY);
            offsetY = -counts_to_g * ((maxY + minY) / measured_2gY);
            // The result is kept in dataWriteToFileClass, which SaveAllToCalibrationFile
            // serializes.
            dataWriteToFileClass = GetDataWriteToFileClass(offsetX, gainX, offsetY, gainY);
            return;
        }
        private DataWriteToFileClass GetDataWriteToFileClass(double offsetX, double gainX, double offsetY, double gainY)
        {
            var dataWriteToFileClass = new DataWriteToFileClass()
            {

                acc_x = new offsetGain() { offset = offsetX, gain = gainX },
                acc_y = new offsetGain() { offset = offsetY, gain = gainY }

            };
            return dataWriteToFileClass;
        }
        /// <summary>
        /// Replaces any existing file at the target path with the indented JSON of
        /// dataWriteToFileClass. The property names are renamed the same way as when loading. Write
        /// errors are logged, not thrown.
        /// </summary>
        private void SaveAllToCalibrationFile(string folderPath, string fileNameFormat)
        {
            string pth = Path.Combine(folderPath, string.Format(fileNameFormat));
            if (File.Exists(pth)) File.Delete(pth);

            PropertyRenameAndIgnoreSerializerContractResolver propertyRenameAndIgnoreSerializerContractResolver = new PropertyRenameAndIgnoreSerializerContractResolver();
            propertyRenameAndIgnoreSerializerContractResolver.RenameProperty(typeof(DataWriteToFileClass), "axis1", dataaxisList.ElementAt(0));
            propertyRenameAndIgnoreSerializerContractResolver.RenameProperty(typeof(DataWriteToFileClass), "axis2", dataaxisList.ElementAt(1));
            var serializerSettings = new JsonSerializerSettings();
            serializerSettings.ContractResolver = propertyRenameAndIgnoreSerializerContractResolver;
            string json = JsonConvert.SerializeObject(dataWriteToFileClass, Formatting.Indented, serializerSettings);
            try
            {
                // Write that JSON to txt file

                using (StreamWriter streamWriter = File.CreateText(pth))
                {
                    streamWriter.Write(json);
                    streamWriter.Close();
                }
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("MainViewModel::SaveAllToCalibrationFile: Unable to write to a file ", err, LogMsgType.ERROR);
            }

        }

        /// <summary>
        /// Queues an all-zero block of the given width as its own event through the same handler as
        /// real data. Only SENSOR_DATA is set on that event.
        /// </summary>
        private void AddZeroBlockForEventData(int length)
        {
            double[] dataArray = new double[length];
            SensorDataEvent zeroEvent = new SensorDataEvent { SENSOR_DATA = dataArray };

            Action action = () =>
            {
                handleSensorDataItem(zeroEvent);
            };

            workerThread.Add(action);
        }

        public int SampleRange
        {
            get { return sampleRange; }
            set
            {
                sampleRange = value;
                RaisePropertyChanged("SampleRange");

            }
        }

        public bool RollMode
        {
            get { return rollMode; }
            set
            {
                rollMode = value;
                RaisePropertyChanged("RollMode");
            }
        }


        /// <summary>
        /// Each assignment is also stored in the application settings and saved at once, so the
        /// stream config survives a restart.
        /// </summary>
        public string UserStreamConfig
        {
            get { return user_stream_config; }
            set
            {
                user_stream_config = value;
                Properties.Settings.Default.Stream_config = value;

                Properties.Settings.Default.Save();

                RaisePropertyChanged("UserStreamConfig");
            }
        }
    }
}
