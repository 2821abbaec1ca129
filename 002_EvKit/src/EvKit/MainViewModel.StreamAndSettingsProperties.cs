/*
 * Holds the bound view-model properties for streaming, offline replay, logging, the connection
 * status text, the calibration and streaming popups, and persisted user settings. Most setters
 * store a backing field, sometimes write the value to Properties.Settings.Default and save it at
 * once, and then raise PropertyChanged. Turning Streaming on or off runs EnableStreamTask on a
 * pool thread, and that task alone sets the streaming field from the device's reply;
 * StreamingChanging and StreamingTask hold back a new request while one is still running. The ODR
 * setter compares each received rate with a ±10% band around DataODR, opens or closes the mismatch
 * popup on the UI dispatcher and may resize the FFT axis. StreamModificationsDone,
 * SetStreamAsModified and SelectedSensorStream together build the stream name shown in the UI and
 * the plot legend.
 */
using Connection;
using EvKit.LIN_API;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using Microsoft.Practices.Prism.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Notifications.Wpf;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
namespace EvKit
{
    public partial class MainViewModel : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Property to store the selected ODR (Output Data Rate)
        /// </summary>
        public int ODR
        {
            get
            {
                return odr;
            }
            // Runs on every assignment, including one that repeats the current value, because the
            // mismatch popup has to be rechecked each time. The band is DataODR ±10%, rounded:
            // DataODR 100 gives max 110 and min 90, so a received rate of 85 or 115 counts as a
            // mismatch.
            set
            {
                // Get the Margins
                int expectedODRMax = (int)Math.Round(DataODR + (DataODR * 0.1));
                // Math.Round uses banker's rounding by default. With small rates both ends can
                // round to the same number: DataODR 1 gives 1.1 → 1 and 0.9 → 1.
                int expectedODRMin = (int)Math.Round(DataODR - (DataODR * 0.1));
                // For DataODR 1 this lowers min to 0, so the band becomes 0..1. For DataODR 0 both
                // ends are 0 and min becomes -1.
                if (expectedODRMin == expectedODRMax)
                {
                    // In case of having an ODR = 1, because the sample and hold will make it
                    // have values of both 1 and 2.  Correct for that
                    expectedODRMin = expectedODRMin - 1;
                }
                // FFT axis rescaling is considered only when the rate really changes. The popup
                // check further down runs either way.
                if (odr != value)
                {
                    // Both the user setting and a data rate of at least 100 are needed; slower
                    // streams never resize the FFT axis.
                    if (Properties.Settings.Default.Automatic_FFT_x_axis_scaling && DataODR >= 100)
                    {
                        // Rounds the new rate down to a multiple of 100, so 1234 becomes 1200. A rate
                        // below one step gives 0, and the condition below skips it.
                        int currentODR = value - (value % 100);
                        // currentFFTODR is the rate the FFT axis was last sized for. The distance
                        // is measured from the unrounded value. Example: with currentFFTODR 1200,
                        // a value of 1290 rounds to 1200 and is skipped. A value of 1310 rounds to
                        // 1300 with a distance of 110, so it passes the test below.
                        int difODR = Math.Abs(currentFFTODR - value);
                        // Three conditions must all hold: a different rounded step, a non-zero
                        // step, and a jump of at least 50. This keeps small jitter around a step
                        // boundary from resizing the plot over and over.
                        if ((currentFFTODR != currentODR) && (currentODR != 0) && (difODR >= 50))
                        {
                            // The stored step is updated before the high-rate test. Example: from
                            // 6400, a value of 6550 stores 6500 (distance 150), but does not
                            // resize, because at 6400 and above a jump of at least 200 is needed.
                            currentFFTODR = currentODR;
                            // Below 6400 any change that passed the test above resizes. At 6400
                            // and above only jumps of 200 or more do.
                            if (((currentFFTODR >= 6400) && (difODR >= 200)) || (currentFFTODR < 6400))
                            {
                                // Task must be run in other thread to don't freeze the GUI, when using AdjustPlotterFFTDataSize function
                                Task AdjustPlotter = Task.Run(() => AdjustPlotterFFTDataSize(currentODR));
                            }
                        }
                    }
                }
                // Check margin difference
                if (Application.Current != null)
                {
                    // BeginInvoke queues the check on the UI thread and returns at once. The
                    // lambda captures value and the band limits, but IsStreaming,
                    // ODRWindowIsVisible and ODRWindowAcknowledged are read only when it runs,
                    // which is after odr has been assigned below.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // If data validation is not acknowledged
                        if (IsStreaming && ODRWindowIsVisible
                            && (value > expectedODRMax || value < expectedODRMin) && (ODRWindowAcknowledged == false))
                        {
                            // Check if window with ODR mismatch is not shown already
                            if (ODRPopUpWindow == null)
                            {
                                // Open different ODR popup window
                                ODRPopUpWindow = new TriggeredODRPopUpWindow(myMainWindow, ODRWarningMessage, "Press Esc to acknowledge");
                                // Centred over the plotter before Show, so it first appears in
                                // place. Show is non-modal, so updates keep arriving while it is
                                // open.
                                myMainWindow.CenterWindow2Plotter(ODRPopUpWindow);
                                ODRPopUpWindow.Show();
                            }
                        }
                        else if (ODRPopUpWindow != null)
                        {
                            // Closes the popup once the rate is back in band, streaming stopped,
                            // the user acknowledged it, or the window is hidden. Clearing the
                            // reference lets the next mismatch open a fresh one.
                            ODRPopUpWindow.Close();
                            ODRPopUpWindow = null;
                        }
                    }));
                }
                // Unpdate Data and raise property
                odr = value;
                // ConnectionStatus is raised as well because its text depends on ODR: ODR 0 can
                // show "No data in stream".
                RaisePropertyChanged("ODR");
                RaisePropertyChanged("ConnectionStatus");
            }
        }

        /// <summary>
        /// Property to store the calibration status of the selected sensor stream, values: 0,1 and 2.
        /// </summary>
        public int CalibrationStatus
        {
            get
            {
                return calibStatus;
            }
            // Repeating the same status returns early, so the popup logic and the notification run
            // only on real changes.
            set
            {
                if (calibStatus == value)
                {
                    return;
                }
                // The popup is requested only for status 0, and only while connected and streaming
                // at a non-zero rate with a magnetometer channel, on the sensors-only or air-mouse
                // tab, with a fusion type other than the default or NO__FUSION. Any other
                // combination closes it.
                calibStatus = value;
                // Check if the calibration window should be visible or not
                if (IsConnected && Streaming && ODR != 0
                    && GetCurrentChannels.Contains(MainSensorChannels.Magnetometer.ToString())
                    && (SelectedTab == SelectedTab.SensorsOnly || SelectedTab == SelectedTab.AirMouse)
                    && (SensorFusionType != default(SensorFusionType))
                    && (SensorFusionType != SensorFusionType.NO__FUSION)
                    && (value == 0))
                {
                    // Show calibration popup
                    CalibrationWindowVisible = true;
                }
                else
                {
                    // Check and close the calibration popup
                    CalibrationWindowVisible = false;
                }
                RaisePropertyChanged("CalibrationStatus");
            }
        }
        /// <summary>
        /// Get/Set the offline data from .csv file(s) for offline mode, path selected by the user.
        /// </summary>
        public string OfflineDataFile
        {
            get
            {
                return offlineDataFile;
            }
            // The field is set before OfflineData.start() is called, so the start call sees the
            // new path. Every assignment starts it again, even when the path is the same.
            set
            {
                // For offline mode, get .csv file(s) from the chosed directory
                offlineDataFile = value;
                OfflineData.start();
                RaisePropertyChanged("OfflineDataFile");
            }
        }
        /// <summary>
        /// When true, automatically connect to the LastConnectedBoardKeyname
        /// </summary>
        public bool AutoConnect
        {
            get
            {
                return autoConnect;
            }
            // Like the other settings-backed flags below, the value is written to the application
            // settings and saved at once, so it is kept across restarts without an explicit save
            // step.
            set
            {
                autoConnect = value;
                Properties.Settings.Default.Auto_connect = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("AutoConnect");
            }
        }
        public bool AutoDownload
        {
            get
            {
                return autoDownload;
            }
            set
            {
                autoDownload = value;
                // Only turning the option on calls ResetConfigurationDownloadFlags; turning it off
                // leaves those flags as they are.
                if (autoDownload)
                {
                    ResetConfigurationDownloadFlags();
                }
                Properties.Settings.Default.Automatic_configuration_download = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("AutoDownload");
            }
        }
        public bool AutoStreaming
        {
            get
            {
                return autoStreaming;
            }
            set
            {
                autoStreaming = value;
                Properties.Settings.Default.Automatic_streaming = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("AutoStreaming");
            }
        }
        public bool LogQuaternionData
        {
            get
            {
                return logQuaternionData;
            }
            set
            {
                logQuaternionData = value;
                Properties.Settings.Default.Log_quaternion_data = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("LogQuaternionData");
            }
        }
        public bool LogSensorData
        {
            get
            {
                return logSensorData;
            }
            set
            {
                logSensorData = value;
                Properties.Settings.Default.Log_sensor_data = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("LogSensorData");
            }
        }
        public bool Logging
        {
            get
            {
                return logging;
            }
            // The field is set to true before the file prompt, so the field already reads true
            // while the dialog is open. If the prompt is cancelled it goes back to false.
            set
            {
                logging = value;
                if (value)
                {
                    // get log file name
                    bool logFilenameOK = GetLogFile("Please give a log file name", "");
                    // A cancelled or failed file prompt reverts to not logging; the logger is not
                    // touched.
                    if (!logFilenameOK)
                    {
                        logging = false;
                    }
                    else if (LogFileName != "")
                    {
                        // Stopping first closes any log that is still open before a new file is
                        // started.
                        Logger.DataLogger.Stop();
                        Logger.DataLogger.Start(LogFileName);
                    }
                }
                else
                {
                    // Switching off always stops the logger, even if it was never started.
                    Logger.DataLogger.Stop();
                }
                // Raised after a possible revert, so a bound checkbox shows the cancelled state.
                RaisePropertyChanged("Logging");
            }
        }
        public bool VerifyWriteInRegisterEditor
        {
            get
            {
                return verifyWriteInRegisterEditor;
            }
            set
            {
                verifyWriteInRegisterEditor = value;
                Properties.Settings.Default.VerifyWriteInRegisterEditor = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("VerifyWriteInRegisterEditor");
            }
        }
        public string SelectedConfigKeyName
        {
            get
            {
                return selectedConfigKeyName;
            }
            set
            {
                selectedConfigKeyName = value;
                Properties.Settings.Default.Selected_Configuration = value;
                Properties.Settings.Default.Save();
                RaisePropertyChanged("SelectedConfigKeyName");
            }
        }
        public string SelectedConfigKeyPath
        {
            get
            {
                return selectedConfigKeyPath;
            }
            // Unlike SelectedConfigKeyName, the path is only kept in memory and is not written to
            // the settings.
            set
            {
                selectedConfigKeyPath = value;
                RaisePropertyChanged("SelectedConfigKeyPath");
            }
        }
        /// <summary>
        /// Run on a pool thread by the Streaming setter. enableStream is called synchronously;
        /// Task.FromResult only wraps its already computed result, so the await finishes at once.
        /// This method, not the setter, decides the final value of the streaming field.
        /// </summary>
        private async Task EnableStreamTask(bool enable=true)
        {
            try
            {
                bool result = false;
                if (enable)
                {
                    result = await Task.FromResult(ConnectionInterface.enableStream(true));
                }
                else
                {
                    result = await Task.FromResult(ConnectionInterface.enableStream(false));
                }
                // Cleared before the result is published so a new toggle can be accepted. The
                // finally block clears it again on the exception paths.
                StreamingChanging = false;
                // The field takes the requested state only if the device reported success and the
                // board is still connected. Any failure, even a failed stop, leaves it reading
                // false.
                if (result && IsConnected)
                {
                    streaming = enable;
                }
                else
                {
                    // Error while enabling/disabling stream
                    streaming = false;
                }
                RaisePropertyChanged("Streaming");
                RaisePropertyChanged("ConnectionStatus");
                // Assigning LogFileName to itself reruns its setter, which rebuilds
                // LogFileNameInfo now that Streaming has its new value.
                if (Logging)
                {
                    // Refresh the logging information text
                    LogFileName = LogFileName;
                }
            }
            catch (TaskCanceledException)
            {
                // A cancelled task is treated as "not streaming" and is not written to the error
                // log.
                streaming = false;
                RaisePropertyChanged("Streaming");
            }
            catch (Exception err)
            {
                // Any other error is logged, and the state falls back to not streaming.
                LogHelper.Instance.PrintToAppErrorLog(string.Format("MainViewModel::EnableStreamTask: {0}", err.ToString()), LogMsgType.ERROR);
                streaming = false;
                RaisePropertyChanged("Streaming");
            }
            finally
            {
                // Guarantees the in-flight guard is released whatever happened, so a later toggle
                // is not blocked forever.
                StreamingChanging = false;
            }
        }
        public bool Streaming
        {
            get
            {
                return streaming;
            }

            set
            {
                try
                {
                    // A request is ignored while a change is still in flight or the previous task
                    // has not finished. A rejected request still forces the field to false, and
                    // the finally block raises Streaming.
                    if ((StreamingChanging) || ((StreamingTask != null) && (StreamingTask.Status != TaskStatus.RanToCompletion)))
                    {
                        streaming = false;
                        return;
                    }
                    // Set before the task starts; EnableStreamTask clears it when the device has
                    // answered.
                    StreamingChanging = true;
                    if (value)
                    {
                        // Starting a stream leaves offline replay first. Offline = false takes the
                        // setter's plain branch, and then the stream configuration list is
                        // refreshed.
                        if (Offline)
                        {
                            // Offline is ON
                            Offline = false;
                            CheckSensorStreamConfigFileList();
                        }
                        // The streaming field is not changed here, so Streaming keeps its old
                        // value until the task finishes. IsStreaming, in contrast, shows the
                        // request at once.
                        StreamingTask = Task.Run(() => EnableStreamTask(true));
                        StreamingTask.ConfigureAwait(false); // If connection goes away - call back on any available thread - does not return to caller, shuts down the task thread (we discard the task)
                        IsStreaming = true;
                        // Cleared so the ODR mismatch popup can appear again in the new session.
                        ODRWindowAcknowledged = false;
                    }
                    else
                    {
                        StreamingTask = Task.Run(() => EnableStreamTask(false));
                        StreamingTask.ConfigureAwait(false);
                        IsStreaming = false;
                        // Stopping unpauses the plotter, so the next session does not start
                        // paused.
                        if (PausePlotter)
                        {
                            PausePlotter = !PausePlotter;
                        }
                        // Clearing the flag goes through its setter, which restores the unmodified
                        // stream name.
                        StreamModificationsDone = false;
                        // Check if triggered information window must be shown
                        ShowTriggeredPopupWindow(PopUpWindowVisibleType.STREAMING_STOP);
                    }
                }
                catch (TaskCanceledException err)
                {
                    // The task may not have started, so the guard is cleared here; otherwise every
                    // later toggle would be rejected.
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("MainViewModel::Streaming:TaskCanceledException: {0}", err.ToString()), LogMsgType.ERROR);
                    streaming = false;
                    StreamingChanging = false;
                }
                catch (Exception err)
                {
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("MainViewModel::Streaming: {0}", err.ToString()), LogMsgType.ERROR);
                    streaming = false;
                    StreamingChanging = false;
                }
                finally
                {
                    // Runs for every assignment, including rejected and failed ones: Streaming is
                    // always raised and averaging is always switched off.
                    RaisePropertyChanged("Streaming");
                    Averaging = false;
                }
            }
        }
        public bool StreamModificationsDone
        {
            get
            {
                return streamModificationsDone;
            }
            // The rename and the tab-name refresh happen only on a real transition.
            // PropertyChanged is raised every time.
            set
            {
                bool notifyChanges = (streamModificationsDone != value);
                if (notifyChanges)
                {
                    if (value)
                    {
                        SetStreamAsModified(true);
                    }
                    else
                    {
                        SetStreamAsModified(false);
                    }
                }
                // Assigned after SetStreamAsModified, so code that reads the flag during the
                // rename still sees the old value.
                streamModificationsDone = value;
                RaisePropertyChanged("StreamModificationsDone");
                if (notifyChanges)
                {
                    // Dispatcher.Invoke blocks until the UI thread has updated the register tab. A
                    // failure is logged and not rethrown, so the flag change stands.
                    try
                    {
                        // We might be changing the name inside a register that's being displayed (GUI)
                        myMainWindow.Dispatcher.Invoke(() =>
                        {
                            if (sensorViewModel.SelectedSensorRegister != null)
                            {
                                sensorViewModel.SetRegisterTabName(sensorViewModel.SelectedSensorRegister.Name);
                            }
                        });
                    }
                    catch (Exception err)
                    {
                        LogHelper.Instance.PrintToAppErrorLog(string.Format("MainViewModel::StreamModificationsDone: Unable "
                            + "to update register tab name: {0}", err.ToString()), LogMsgType.ERROR);
                    }
                }
            }
        }
        /// <summary>
        /// With true, " (MODIFIED)" is appended once: "Demo" becomes "Demo (MODIFIED)", and a name
        /// that already ends with it is left as is. With false, the name read by SensorStreamName
        /// is restored. Both results pass through the SelectedSensorStream setter, which may prefix
        /// the configuration name.
        /// </summary>
        private void SetStreamAsModified(bool modified)
        {
            string sensorStreamName = SelectedSensorStream;
            if (modified)
            {
                // Stream modifications done, need to store modifications!
                if (!sensorStreamName.EndsWith("(MODIFIED)"))
                {
                    // Because the result ends in "(MODIFIED)", the setter stores it unchanged,
                    // without adding a prefix.
                    sensorStreamName = string.Format("{0} (MODIFIED)", SelectedSensorStream);
                }
            }
            else
            {
                // Restore the original stream name
                SelectedSensorStream = SensorStreamName;
                sensorStreamName = SensorStreamName;
            }
            SelectedSensorStream = sensorStreamName;
            // The plot legend shows the stored name, including any prefix the setter added.
            PlotModel.LegendTitle = SelectedSensorStream;
        }
        /// <summary>
        /// The first matching branch wins: firmware programming, then paused, disconnected,
        /// connected, mismatch and ready. The getter also has side effects on each read: it may
        /// call SetGPIOPWMADCLines and it updates IsRDModeDisabledAndProtocolVersionMismatch. Every
        /// raise of ConnectionStatus therefore runs them.
        /// </summary>
        public string ConnectionStatus
        {
            get
            {
                string ret = "Connected";
                if (ProgrammingFirmware)
                {
                    ret = "Programming firmware";
                }
                else if (PausePlotter)
                {
                    ret = "Plotter paused";
                }
                else if (EVKDisconnected)
                {
                    ret = "EVK Disconnected";
                    if (ConnectionInterface.boardConfigured)
                    {
                        SetGPIOPWMADCLines();
                    }
                }
                else if (EVKConnected && (ProtocolVersionMismatch == false) && (EVKReady == false))
                {
                    ret = "EVK Connected";
                }
                else if (EVKConnected && ProtocolVersionMismatch && (EVKReady == false))
                {
                    ret = "EVK Mismatch";
                }
                else if (EVKReady)
                {
                    ret = "EVK Ready";
                    // A running macro takes precedence over the streaming text while the EVK is
                    // ready.
                    if (currentlyExecutedMacroName != "")
                    {
                        ret = string.Format("Executing \"{0}\"", currentlyExecutedMacroName);
                    }
                    else if (Streaming)
                    {
                        // "No data in stream" needs a zero rate and ODRNotChanging to be true. A
                        // zero rate alone still shows "Streaming".
                        if (ODR == 0 && ODRNotChanging)
                        {
                            ret = "No data in stream";
                        }
                        else
                        {
                            ret = "Streaming";
                        }
                    }
                }
                // Recomputed on every read of the status, so it follows RDModeEnabled and
                // ProtocolVersionMismatch without its own notification.
                IsRDModeDisabledAndProtocolVersionMismatch = !RDModeEnabled && ProtocolVersionMismatch;
                return ret;
            }
        }
        public bool StreamSupportsInclinometer
        {
            get
            {
                return streamSupportsInclinometer;
            }
            set
            {
                streamSupportsInclinometer = value;
                if (value == false)
                {
                    CalibratingDone = false;
                }
                RaisePropertyChanged("StreamSupportsInclinometer");
            }
        }
        public bool StreamConfigExists
        {
            get
            {
                return streamConfigExists;
            }
            set
            {
                streamConfigExists = value;
                RaisePropertyChanged("StreamConfigExists");
            }
        }
        /// <summary>
        /// With the default -1 every stream's channel list is searched. With an index, only that
        /// list is checked, and an index past the end returns false: with 2 lists, index 2 fails
        /// Count &gt;= 3. An empty list of streams always gives false.
        /// </summary>
        public bool ChannelInPlotterChannels(string channelName, int streamIndex = -1)
        {
            if (PlotterChannelNames.Count > 0)
            {
                if (streamIndex == -1)
                {
                    // No stream index given
                    foreach (string[] plotterChannels in PlotterChannelNames)
                    {
                        // Each entry is a string array; the cast lets IList.Contains do an exact,
                        // case-sensitive match.
                        if (((IList<String>)plotterChannels).Contains(channelName))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    if (PlotterChannelNames.Count >= (streamIndex + 1))
                    {
                        return ((IList<String>)PlotterChannelNames[streamIndex]).Contains(channelName);
                    }
                }
            }
            return false;
        }
        public bool StreamSupportsFusion
        {
            get
            {
                // Offline replay always counts as fusion-capable, whatever SensorFusionType holds.
                return Offline ? true : (SensorFusionType != SensorFusionType.NO__FUSION);
            }
        }
        public bool StreamSupportsBarometer
        {
            get
            {
                return streamSupportsBarometer;
            }
            set
            {
                streamSupportsBarometer = value;
                RaisePropertyChanged("StreamSupportsBarometer");
            }

        }
        public bool Offline
        {
            get
            {
                return offline;
            }
            // Only turning offline on while no configuration is loading does the full switch.
            // Setting it to true while loading only stores the flag.
            set
            {
                // Check if we want to select offline mode and if we are not still loading a sensor stream configuration
                if (value && !LoadingOngoingProgressBar)
                {
                    offline = value;
                    // Streaming = false goes through the Streaming setter and its in-flight guard.
                    // The fusion type is set to ACC__MAG__GYRO for replayed data.
                    SensorStreamConfig = "Offline";
                    Streaming = false;
                    SensorFusionType = SensorFusionType.ACC__MAG__GYRO;
                    // Moves to the cube tab unless the sensors-only tab is active.
                    if (SelectedTab != SelectedTab.SensorsOnly)
                    {
                        // Show cube Tab
                        myMainWindow.CubeTab.IsSelected = true;
                    }
                    // Ask for the recorded file; choosing one starts its replay.
                    GetOfflineDataFile();
                }
                else
                {
                    offline = value;
                }
                RaisePropertyChanged("Offline");
            }
        }
        public bool PLinApiConnectionInUse
        {
            get
            {
                return pLinApiConnectionInUse;
            }
            // On true, the DLL-missing flag is cleared. The LIN API client is initialised only if
            // the setting allows it and a board configuration is loaded.
            set
            {
                pLinApiConnectionInUse = value;
                if (value)
                {
                    // Check dll exist already happened and exist
                    PLinApiDllNotFound = false;
                    if (Properties.Settings.Default.UseEVKLinAPI && (BoardConfigJSON != null))
                    {
                        LIN_API_client.Initialize(BoardConfigJSON);
                    }
                }
                RaisePropertyChanged("PLinApiConnectionInUse");
                // SelectedConnection is raised because its USB text can become "USB (LIN)".
                RaisePropertyChanged("SelectedConnection");
            }
        }
        public bool PCANBasicConnectionInUse
        {
            get
            {
                return pCANBasicConnectionInUse;
            }
            set
            {
                pCANBasicConnectionInUse = value;
                if (value)
                {
                    // Check dll exist already happened and exist
                    PCANBasicDllNotFound = false;
                }
                RaisePropertyChanged("PCANBasicConnectionInUse");
                // Raised so the connection text can switch to "USB (CAN)".
                RaisePropertyChanged("SelectedConnection");
            }
        }
        public bool PLinApiDllNotFound
        {
            get
            {
                return pLinApiDllNotFound;
            }
            set
            {
                pLinApiDllNotFound = value;
                RaisePropertyChanged("PLinApiDllNotFound");
            }
        }
        public bool PCANBasicDllNotFound
        {
            get
            {
                return pCANBasicDllNotFound;
            }
            set
            {
                pCANBasicDllNotFound = value;
                RaisePropertyChanged("PCANBasicDllNotFound");
            }
        }
        public string SelectedFusion
        {
            get
            {
                // Double underscores become " + ", so ACC__MAG__GYRO reads "ACC + MAG + GYRO".
                // Streams without fusion show an empty string.
                return StreamSupportsFusion ? SensorFusionType.ToString().Replace("__", " + ") : "";
            }
        }
        public string SensorStreamName
        {
            get
            {
                // Falls back to the raw configuration name. The JSON "name" is read only when the
                // name is non-empty, listed in sensorStreamConfigFileList and has a known path.
                // The file is read again on every get.
                string retStreamName = SensorStreamConfig;
                if ((SensorStreamConfig != "") && sensorStreamConfigFileList.Contains(SensorStreamConfig) && streamConfigFilePaths.Keys.Contains(SensorStreamConfig))
                {
                    dynamic sensorStreamName = ReadJSON(streamConfigFilePaths[SensorStreamConfig], "name");
                    if (sensorStreamName != null)
                    {
                        retStreamName = sensorStreamName;
                    }
                }
                return retStreamName;
            }
        }
        public string SelectedSensorStream
        {
            get
            {
                return selectedSensorStream;
            }
            // Names ending in "(MODIFIED)" and null are stored unchanged. Any other name is
            // prefixed with the configuration name up to the first '['. Example: config "Demo[x]"
            // with value "Run" stores "Demo / Run"; a value of "Demo" is stored unchanged.
            set
            {
                // Get sensor stream name
                string originalSensorStreamName = SensorStreamConfig.Split(new char[] { '[' })?.First();
                // Check stream name modified when user tries to rename const streams
                bool keepOldSensorStreamName = (value != null) && (!value.EndsWith("(MODIFIED)"));
                if ((value != null) && (originalSensorStreamName != value) && keepOldSensorStreamName)
                {
                    selectedSensorStream = string.Format("{0} / {1}", originalSensorStreamName, value);
                }
                else
                {
                    selectedSensorStream = value;
                }
                RaisePropertyChanged("SelectedSensorStream");
            }
        }
        public string SelectedConnection
        {
            // The getter also changes UI state: it resets the status bar item to width 100 (160
            // for BLE with a MAC), updates the ShowAllBoardConfigs flags for USB and socket, and
            // raises WindowsBLEConnectionInUse.
            get
            {
                string ret = "";
                StatusBarItem connection_value = (StatusBarItem)myMainWindow.FindName("Connection_value");
                if (connection_value != null)
                {
                    connection_value.Width = 100;
                }
                if (Connection == ConnectionType.ANDROID__BLE)
                {
                    ret = "Android BLE";
                }
                else if (Connection == ConnectionType.WIN__BLE)
                {
                    string MAC = Properties.Settings.Default.Selected_BLE_MAC;
                    if (MAC != "")
                    {
                        ret = string.Format("Win BLE ({0})", MAC);
                        if (connection_value != null)
                        {
                            connection_value.Width = 160;
                        }
                    }
                    else
                    {
                        ret = "Win BLE";
                    }
                }
                else if (Connection == ConnectionType.USB)
                {
                    ShowAllBoardConfigsIsEnable = true;
                    // A COM port takes precedence. Without one, the LIN flag is checked before the
                    // CAN flag, and plain "USB" is the last choice.
                    string COMPort = ConnectionInterface.GetCOMPort();
                    if (COMPort != "")
                    {
                        ret = string.Format("USB ({0})", COMPort);
                    }
                    else if (PLinApiConnectionInUse)
                    {
                        // LIN API
                        ret = "USB (LIN)";
                    }
                    else if (PCANBasicConnectionInUse)
                    {
                        // CAN Basic API
                        ret = "USB (CAN)";
                    }
                    else
                    {
                        ret = "USB";
                    }
                }
                else if (Connection == ConnectionType.SOCKET)
                {
                    // Socket connections always show all board configurations and disable the
                    // toggle.
                    ShowAllBoardConfigsIsEnable = false;
                    ShowAllBoardConfigs = true;
                    ret = "Socket";
                }
                else
                {
                    ret = Connection.ToString();
                }
                RaisePropertyChanged("WindowsBLEConnectionInUse");
                return ret;
            }
        }
        public bool WindowsBLEConnectionInUse
        {
            get
            {
                return Connection == ConnectionType.WIN__BLE;
            }
        }
        public string LogFileName
        {
            get
            {
                return logFileName;
            }
            // The info text depends on Streaming and Offline at the moment of assignment, which is
            // why EnableStreamTask assigns the name again. A full path ending in "run.csv" gives
            // "Logging to run.csv".
            set
            {
                logFileName = value;
                RaisePropertyChanged("LogFileName");
                if (Streaming || Offline)
                {
                    LogFileNameInfo = string.Format("Logging to {0}", Path.GetFileName(logFileName));
                }
                else
                {
                    LogFileNameInfo = "Enable streaming to start logging";
                }
            }
        }
        public string LogFileNameInfo
        {
            get
            {
                return logFileNameInfo;
            }
            set
            {
                logFileNameInfo = value;
                RaisePropertyChanged("LogFileNameInfo");
            }
        }
        public bool CalibrationWindowVisible
        {
            get
            {
                return calibrationWindowVisible;
            }
            // calibrationWindowShown tracks the real popup apart from the requested flag, so show
            // and close each run once per change. Dispatcher.Invoke lets this setter be called
            // from worker threads and waits for the UI to finish.
            set
            {
                if (calibrationWindowVisible == value)
                {
                    return;
                }
                calibrationWindowVisible = value;
                if (value)
                {
                    if (!calibrationWindowShown)
                    {
                        calibrationWindowShown = true;
                        myMainWindow.Dispatcher.Invoke(() =>
                        {
                            myMainWindow.ShowCalibrationPopup();
                        });
                    }
                }
                else
                {
                    if (calibrationWindowShown)
                    {
                        myMainWindow.Dispatcher.Invoke(() =>
                        {
                            myMainWindow.CloseCalibrationPopup();
                        });
                        calibrationWindowShown = false;
                    }
                }
                RaisePropertyChanged("CalibrationWindowVisible");
            }
        }
        public bool MacroExecutionOngoing
        {
            get
            {
                return macroExecutionOngoing;
            }
            set
            {
                macroExecutionOngoing = value;
                RaisePropertyChanged("MacroExecutionOngoing");
            }
        }

        public bool LoadingOngoing
        {
            get
            {
                return _loadingOngoing;
            }
            set
            {
                _loadingOngoing = value;
                RaisePropertyChanged("LoadingOngoing");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; the Offline setter reads it to refuse a
        /// mode switch during a load.
        /// </summary>
        public bool LoadingOngoingProgressBar { get; set; }

        public bool SucessLoadingOngoing
        {
            get
            {
                return _successTextOngoing;
            }
            set
            {
                _successTextOngoing = value;
                RaisePropertyChanged("SucessLoadingOngoing");
            }
        }
        public bool ShowNextCalibrationIsEnabled
        {
            get
            {
                return _showNextCalibrationIsEnabled;
            }

            set
            {
                _showNextCalibrationIsEnabled = value;
                RaisePropertyChanged("ShowNextCalibrationIsEnabled");
            }
        }

        public bool Calibrating
        {
            get
            {
                return calibrating;
            }
            set
            {
                calibrating = value;
                RaisePropertyChanged("Calibrating");
            }
        }

        public bool CalibratingDone
        {
            get
            {
                return calibratingDone;
            }
            set
            {
                calibratingDone = value;
                RaisePropertyChanged("CalibratingDone");
            }
        }

        public string CalibratedText
        {
            get
            {
                return _calibratedText;
            }
            set
            {
                _calibratedText = value;
                RaisePropertyChanged("CalibratedText");
            }
        }

        public bool LoadingCalibration
        {
            get
            {
                return _loadingCalibration;
            }
            set
            {
                _loadingCalibration = value;
                RaisePropertyChanged("LoadingCalibration");
            }
        }

        public string DisplayedImagePath
        {
            get
            {
                return _displayedImagePath;
            }
            set
            {
                _displayedImagePath = value;
                RaisePropertyChanged("DisplayedImagePath");
            }
        }

        /// <summary>
        /// Command objects are exposed with public setters; creating and wiring them happens
        /// elsewhere in the class.
        /// </summary>
        public DelegateCommand CancelProgressBar { get; set; }

        public DelegateCommand StartCalibrationCommand { get; set; }

        public DelegateCommand ShowNextCalibrationCommand { get; set; }

        public DelegateCommand LoadCalibrationCommand { get; set; }

        public DelegateCommand ClearCalibrationCommand { get; set; }

        public DelegateCommand SaveCalibrationCommand { get; set; }

        public bool DownloadInProgress
        {
            get
            {
                return _downloadInProgress;
            }
            set
            {
                _downloadInProgress = value;
                RaisePropertyChanged("DownloadInProgress");
            }
        }
        public bool StreamingWindowVisible
        {
            get
            {
                return streamingWindowVisible;
            }
            // Follows the same pattern as CalibrationWindowVisible: equal values return early, and
            // streamingWindowShown ensures each popup is shown or closed only once, on the UI
            // thread.
            set
            {
                if (streamingWindowVisible == value)
                {
                    return;
                }
                streamingWindowVisible = value;
                if (value)
                {
                    if (!streamingWindowShown)
                    {
                        streamingWindowShown = true;
                        myMainWindow.Dispatcher.Invoke(() =>
                        {
                            myMainWindow.ShowStreamingPopup();
                        });
                    }
                }
                else if (streamingWindowShown)
                {
                    myMainWindow.Dispatcher.Invoke(() =>
                    {
                        myMainWindow.CloseStreamingPopup();
                    });
                    streamingWindowShown = false;
                }
                RaisePropertyChanged("StreamingWindowVisible");
            }
        }
    }
}
