/*
 * Implements the main view model's user commands, board-configuration filtering, FFT plotting and
 * connection-state properties. Commands are created on first access and then cached, and most of
 * them only flip a property or hand off to a helper. FFT results are queued onto a worker and
 * drawn into the plot's line series while holding the plot model's lock. The connection flags are
 * linked: setting IsConnected moves EVKState between Disconnected and Connected. The board-check
 * and connection-changing flags decide whether change notifications and the wait cursor are
 * raised, and some settings are written to Settings.Default as soon as they change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connection;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Logger;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using static SensorFusion.SensorFusion;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {

        /// <summary>
        /// Switches the board-config list to BLE-only. RefreshBoardConfigList runs before the
        /// filter because the filter reads BoardConfigList and then replaces it.
        /// CheckFilterBoardConfigList runs last, against the filtered result.
        /// </summary>
        public void filterBleBoardConfigs()
        {
            ShowAllBoardConfigsIsEnable = false;
            RefreshBoardConfigList();
            FilterBoardConfigListByBLe();
            CheckFilterBoardConfigList();
        }
        /// <summary>
        /// Keeps a config only when its structure_version is at least 2.1 and at least one entry in
        /// configuration.bus2.connections has a connection name starting with "BLE". If
        /// structure_version is missing, it stays 0 and the config is dropped. Example: version 2.0
        /// with a "BLE_x" connection is dropped, while version 2.1 with the same connection is
        /// kept.
        /// </summary>
        private void FilterBoardConfigListByBLe()
        {
            double structureVersion = 0;
            // Holds the JsonName values already added. A config with several BLE connections is
            // added once, and a later config with the same JsonName is skipped.
            HashSet<String> addedConnections = new HashSet<String>();
            List<BoardConfigData> filterBoardConfiguration = new List<BoardConfigData>();

            // The path map is rebuilt from scratch, so configs that are not BLE lose their
            // entries.
            boardConfigFilePaths.Clear();
            foreach (BoardConfigData config in BoardConfigList)
            {
                string modelName = Path.GetFileNameWithoutExtension(config.FileName);
                dynamic connections = ReadJSON(config.FullFileName, "configuration.bus2.connections");
                dynamic boardIdJson = ReadJSON(config.FullFileName, "configuration.board_id");
                dynamic structure_version = ReadJSON(config.FullFileName, "structure_version"); 


                string jsonName = config.JsonName;
                // Reset for each config so one file's version does not carry over to the next
                // file.
                structureVersion = 0;

                if (structure_version != null)
                {
                    structureVersion = structure_version;
                }

                if (connections != null)
                {
                    foreach (dynamic connection in connections)
                    {
                        if (connection.connection != null)
                        {
                            if (structureVersion >= 2.1)
                            {
                                string connectionName = connection.connection;
                                if (connectionName.StartsWith("BLE"))
                                {
                                    if (!addedConnections.Contains(jsonName))
                                    {
                                        filterBoardConfiguration.Add(new BoardConfigData
                                        {
                                            FileName = config.FileName,
                                            JsonName = config.JsonName,
                                            FullFileName = config.FullFileName,
                                            Supported = Versions.supported_board_structure_versions.Contains(structureVersion),
                                        });
                                        // Keyed by the file name without extension. If two kept
                                        // configs share that name, the later one's path wins.
                                        boardConfigFilePaths[modelName] = Path.GetFullPath(config.FullFileName);
                                    }
                                    addedConnections.Add(jsonName);
                                }
                            }
                        }
                    }
                }
            }
            // Both collections are built from the same list of items, so each holds the same
            // objects but in its own collection.
            FilterBoardConfigList = new ObservableCollection<BoardConfigData>(filterBoardConfiguration);
            BoardConfigList = new ObservableCollection<BoardConfigData>(filterBoardConfiguration);
        }

        /// <summary>
        /// Scans the current channel names case-insensitively for "WU" or "WAKE" and stops at the
        /// first match. An empty channel list gives false.
        /// </summary>
        public bool StreamSupportsWakeUpInterrupt
        {
            get
            {
                bool supportsWakeUp = false;
                foreach (string channel in this.GetCurrentChannels)
                {
                    if (channel.ToUpper().Contains("WU")
                        || channel.ToUpper().Contains("WAKE"))
                    {
                        supportsWakeUp = true;
                        break;
                    }
                }
                return supportsWakeUp;
            }
        }


        /// <summary>
        /// Truncates the sample to an int and tests its two lowest bits. Example: 2.7 becomes 2,
        /// and 2 &amp; 3 = 2 gives true. 4.0 becomes 4, and 4 &amp; 3 = 0 gives false.
        /// </summary>
        private bool WakeUpDetectedInStream(double sensorData)
        {
            int bWakeUp = 3;

            return ((int)sensorData & bWakeUp) != 0;
        }

        public bool OutputRegisterWrites
        {
            get { return outputRegisterWrites; }
            set
            {
                outputRegisterWrites = value;
                RaisePropertyChanged("OutputRegisterWrites");
            }
        }


        /// <summary>
        /// Each change is saved to the user settings at once, so it persists across restarts.
        /// </summary>
        public bool DigitalOutputEnabled
        {
            get { return digitalOutputEnabled; }
            set
            {
                digitalOutputEnabled = value;

                Settings.Default.Digital_output_enabled = value;
                Settings.Default.Save();

                RaisePropertyChanged("DigitalOutputEnabled");
            }
        }

        /// <summary>
        /// Only zoom changes are handled. A user zoom turns off auto-scaling so the next update
        /// does not override the chosen range.
        /// </summary>
        private void plotterAxis_AxisChanged(object sender, AxisChangedEventArgs e)
        {
            // Axis zooming and panning done by user
            if (e.ChangeType == AxisChangeTypes.Zoom)
            {
                if (AutoScaling)
                {
                    AutoScaling = false;
                }

                // Linear Y-axis, store last user defined values for Y-axis minimum and maximum values.
                if (plotterYAxisType == PlotterAxisType.Linear)
                {
                    // Reads the actual range from the plotterAxis field rather than from the
                    // sender.
                    plotterYAxisLastActualLinearMinimum = plotterAxis.ActualMinimum;
                    plotterYAxisLastActualLinearMaximum = plotterAxis.ActualMaximum;
                }
            }
        }



        /// <summary>
        /// Draws one FFT result into the first plot line, only while plot refresh is on and the FFT
        /// plotter is in use. Bin 0 is skipped and only bins below Length/2 are plotted. Example: 8
        /// bins plot i = 1..3, which gives 3 points.
        /// </summary>
        public void SetFFTDataEvent(Connection.FFTDataEvent e)
        {

            if (refreshPlot && FFTPlotterInUse)
            {
                // The lock keeps the point list from being changed while the plot renders it.
                lock (PlotModel.SyncRoot)
                {
                    if (plotterLines.Count < 1)
                    {
                        return;
                    }
                    plotterLines[0].Points.Clear();
                    // Redraws once after clearing, so the emptied line is shown before the new
                    // points arrive.
                    RefreshPlot(false);

                    for (int i = 1; i < e.FFT_DATA.Length / 2; i++)
                    {
                        // Checked on every bin so switching away from FFT mode stops the loop.
                        // That early return skips the final redraw.
                        if (!FFTPlotterInUse)
                        {
                            return;
                        }

                        UpdatePlotWithValue(e.FFT_DATA[i].Magnitude);
                    }
                    RefreshPlot(false);
                }
            }
        }

        /// <summary>
        /// Queues the work on workerThread and returns without waiting, so the caller does not
        /// block on plotting.
        /// </summary>
        public void HandleFFTDataEvents(FFTDataEvent[] fftEvents)
        {

            Action useDispatcher = () => {
                __handleFFTDataEvents(fftEvents);
            };
            workerThread.Add(useDispatcher);
        }

       

        /// <summary>
        /// Maps each event to the plot line at the same index. Processing stops, without a redraw,
        /// if there are more events than lines or an event has fewer than 2 bins. Any lines already
        /// filled by then keep their new points.
        /// </summary>
        private void __handleFFTDataEvents(FFTDataEvent[] fftEvents)
        {
           if (refreshPlot && FFTPlotterInUse)
           {
               int chIndex = 0;
                lock (PlotModel.SyncRoot)
                {
                        foreach (FFTDataEvent e in fftEvents)
                        {
                            if (plotterLines.Count < chIndex + 1)
                            {
                                return;
                            }

                            if(e.FFT_DATA.Length<2)
                            {
                                return;
                            }

                            LineSeries plotterLine = plotterLines[chIndex];
                            double xAxis = 0;
                            plotterLine.Points.Clear();
                            // Zeroes the first two bins in the caller's array so they do not set
                            // the maximum used for scaling the rest.
                            e.FFT_DATA[0] = 0;
                            e.FFT_DATA[1] = 0;

                            var fftVariables = e.FFT_DATA.ToList();
                            // The maximum is taken after the zeroing, over all bins of this event.
                            var MaxMagnitude = fftVariables.Max(t => t.Magnitude);


                            // Starts at bin 1, so the first point at x = 0 is the zeroed bin 1.
                            // Unlike SetFFTDataEvent, every remaining bin is plotted, up to the
                            // full length.
                            for (int i = 1; i < e.FFT_DATA.Length; i++)
                            {
                                if (!FFTPlotterInUse)
                                {
                                    return;
                                }
                                plotterLine.Points.Add(new DataPoint(xAxis, ConnectionBase.ConvertFuncs.ConvertDataForFFT(e.FFT_DATA[i].Magnitude, MaxMagnitude, currentFFTbufferSize)));
                                xAxis++;
                            }
                            chIndex++;
                    }
                  }
                // The redraw runs after the lock is released and once for all channels.
                RefreshPlot(false);
           }
        }
        public ICommand SpaceCommand
        {
            get
            {
                // Each command here is built on first read and cached in its field, so bindings
                // always get the same instance.
                return spaceCommand ?? (spaceCommand = new ActionCommand(() =>
                {
                    // Stores the current quaternion, then closes the reset window.
                    myMainWindow.StoreQuaternion();
                    ResetWindowEnabled = false;
                }));
            }
        }

        public ICommand FusionMode1
        {
            get
            {
                return fusionMode1 ?? (fusionMode1 = new ActionCommand(() =>
                {
                    // Goes through the SensorFusionType setter, so the fusion change and the
                    // calibration status-bar update both run.
                    SensorFusionType = SensorFusionType.ACC__GYRO;
                }));
            }
        }

        public ICommand FusionMode2
        {
            get
            {
                return fusionMode2 ?? (fusionMode2 = new ActionCommand(() =>
                {
                    SensorFusionType = SensorFusionType.ACC__MAG__GYRO;
                }));
            }
        }

        public ICommand FusionMode3
        {
            get
            {
                return fusionMode3 ?? (fusionMode3 = new ActionCommand(() =>
                {
                    SensorFusionType = SensorFusionType.ACC__MAG;
                }));
            }
        }

        public ICommand SetLogging
        {
            get
            {
                return setLogging ?? (setLogging = new ActionCommand(() =>
                {
                    // Ignored until the EVK is ready. When ready, each call toggles logging on or
                    // off.
                    if (EVKReady)
                    {
                        Logging = !Logging;
                    }
                }));
            }
        }

        public ICommand SetStreaming
        {
            get
            {
                return setStreaming ?? (setStreaming = new ActionCommand(() =>
                {
                    // Same readiness gate as logging, toggling streaming instead.
                    if (EVKReady)
                    {
                        Streaming = !Streaming;
                    }
                }));
            }
        }

        public ICommand SpecialCommand
        {
            get
            {
                return specialCommand ?? (specialCommand = new ActionCommand(() =>
                {
                    MessageBox.Show("Special command");
                }));
            }
        }

        public ICommand ResetConnection
        {
            get
            {
                return resetConnection ?? (resetConnection = new ActionCommand(() =>
                {
                    // The GPIO/PWM/ADC lines are set after the connection reset.
                    ConnectionInterface.ResetConnection();
                    SetGPIOPWMADCLines();

                }));
            }
        }

        public ICommand ClearPlotterCommand
        {
            get
            {
                return clearPlotterCommand ?? (clearPlotterCommand = new ActionCommand(() =>
                {
                    // Clears only when the plotter tab is selected, so the shortcut does nothing
                    // on other tabs.
                    if (SelectedTab == SelectedTab.Plotter)
                    {
                        ClearPlot();
                    }
                }));
            }
        }

        public ICommand AcknowledgeCommand
        {
            get
            {
                return acknowledgeCommand ?? (acknowledgeCommand = new ActionCommand(() =>
                {
                    // Closes the version window and marks the ODR warning as acknowledged in one
                    // step.
                    VersionWindowEnabled = false;
                    ODRWindowAcknowledged = true;
                }));
            }
        }

        public ICommand ShowEventsViewCommand
        {
            get
            {
                return showEventsViewCommand ?? (showEventsViewCommand = new ActionCommand(() =>
                {
                    NotificationsVisible = !NotificationsVisible;
                }));
            }
        }

        public ICommand DigitalOutputInSubChannelViewCommand
        {
            get
            {
                return digitalOutputInSubChannelViewCommand ?? (digitalOutputInSubChannelViewCommand = new ActionCommand(() =>
                {
                    DigitalOutputEnabled = !DigitalOutputEnabled;
                }));
            }
        }

        public ICommand ReferenceLineCommand
        {
            get
            {
                return referenceLineCommand ?? (referenceLineCommand = new ActionCommand(() =>
                {
                    ReferenceLineVisible = !ReferenceLineVisible;
                }));
            }
        }

        public ICommand WakeUpTriggerCommand
        {
            get
            {
                return wakeUpTriggerCommand ?? (wakeUpTriggerCommand = new ActionCommand(() =>
                {
                    WakeUpInterruptIsVisible = !WakeUpInterruptIsVisible;
                }));
            }
        }

        public ICommand RegisterDumpCommand
        {
            get
            {
                return registerDumpCommand ?? (registerDumpCommand = new ActionCommand(() =>
                {

                     // Uses the register XML path currently held by the sensor view model.
                     PerformRegisterDump(sensorViewModel.XmlFilePath);

                }));
            }
        }

        public ICommand ShowAllBoardConfigsCommand
        {
            get
            {
                return showAllBoardConfigsCommand ?? (showAllBoardConfigsCommand = new ActionCommand(() =>
                {
                    ShowAllBoardConfigs = !ShowAllBoardConfigs;

                }));
            }
        }
        public ICommand ODRWarningTriggerCommand
        {
            get
            {
                return oDRWarningTriggerCommand ?? (oDRWarningTriggerCommand = new ActionCommand(() =>
                {
                    ODRWindowIsVisible = !ODRWindowIsVisible;
                }));
            }
        }
        public ICommand SaveRegisterToFile
        {
            get
            {
                return saveRegisterToFile ?? (saveRegisterToFile = new ActionCommand(() =>
                {
                    storeRegisterToFile();
                }));
            }
        }

        public ICommand VerifyWriteCommand
        {
            get
            {
                return verifyWriteCommand ?? (verifyWriteCommand = new ActionCommand(() =>
                {
                    VerifyWriteInRegisterEditor = !VerifyWriteInRegisterEditor;
                }));
            }
        }

        public ICommand LoadRegisterToFile
        {
            get
            {
                return loadRegisterToFile ?? (loadRegisterToFile = new ActionCommand(() =>
                {
                    loadRegisterFromFile();
                }));
            }
        }
        public ICommand ReadAllRegister
        {
            get
            {
                return readAllRegister ?? (readAllRegister = new ActionCommand(() =>
                {
                    // With no device items loaded, a notification is shown instead of reading.
                    if(!sensorViewModel.SetDeviceItems.Any())
                    {
                        ShowSystemMessageBox("Register XML needs to be loaded first before the read all operation!",
                                            "Notification",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Hand,
                                            MessageBoxResult.OK);
                    }
                    else
                    sensorViewModel.ReadAll.Execute();

                }));

            }
        }

        public ICommand WriteAllRegister
        {
            get
            {
                return writeAllRegister ?? (writeAllRegister = new ActionCommand(() =>
                {
                    // Same guard as ReadAllRegister, applied before writing.
                    if (!sensorViewModel.SetDeviceItems.Any())
                    {
                        ShowSystemMessageBox("Register XML needs to be loaded first before the write all operation!",
                                            "Notification",
                                            MessageBoxButton.OK,
                                            MessageBoxImage.Hand,
                                            MessageBoxResult.OK);
                    }
                    else
                    sensorViewModel.WriteAll.Execute();
                }));
            }
        }

        public ICommand ReconfigureProductFamily
        {
            get
            {
                return reconfigureProductFamily ?? (reconfigureProductFamily = new ActionCommand(() =>
                {
                    // Passes true to HandleConfigurationKeys.
                    HandleConfigurationKeys(true);
                }));
            }
        }

        public ICommand ProgramFirmware
        {
            get
            {
                return programFirmware ?? (programFirmware = new ActionCommand(() =>
                {
                    StartFirmwareProgrammer();

                }));
            }
        }

       public ICommand ResetBoard
        {
            get
            {
                return resetBoard ?? (resetBoard = new ActionCommand(() =>
                {
                    // Lines are set before the board is configured. A Connected board is promoted
                    // to Ready only when there is no protocol version mismatch, and any other
                    // state is left unchanged.
                    SetGPIOPWMADCLines();
                    ConnectionInterface.configureBoard(false);
                    if (!ProtocolVersionMismatch)
                    {
                        if (EVKState == EVK_state.Connected)
                        {
                            EVKState = EVK_state.Ready;
                        }
                    }
                }));
            }
        }

        public SensorFusionType SensorFusionType
        {
            get { return sensorFusionType; }
            set
            {
                // There is no equality check, so setting the same value still reruns
                // ChangeFusionType.
                sensorFusionType = value;

                ChangeFusionType();

                // Both no-fusion values hide the calibration status item, and every other fusion
                // type shows it.
                if (sensorFusionType == SensorFusionType.NO_FUSION || sensorFusionType == SensorFusionType.NO__FUSION)
                {
                    ToggleStatusBarVisibility(StatusBarItems.CALIBRATION, Visibility.Hidden);
                }
                else
                {
                    ToggleStatusBarVisibility(StatusBarItems.CALIBRATION, Visibility.Visible);
                }

                RaisePropertyChanged("SensorFusionType");
                // SelectedFusion is raised too, so views bound to it refresh alongside
                // SensorFusionType.
                RaisePropertyChanged("SelectedFusion");
            }
        }

        public ConnectionType Connection
        {
            get { return connection; }
            set
            {
                // Switching the connection, notifying, logging and closing the menu happen only
                // when the value actually changes.
                if (connection != value)
                {
                    connection = value;
                    ConnectionInterface.ChangeConnection(false);

                    RaisePropertyChanged("Connection");
                    RaisePropertyChanged("SelectedConnection");

                    LogHelper.Instance.PrintToSystemLog($"Connection: {connection}", false);
                    ((MenuItem)myMainWindow.ConnectionListView.Parent).IsSubmenuOpen = false;
                    myMainWindow.Focus();
                }
                // Saved even when the value did not change, so the stored choice always matches
                // the last value set.
                _selectedConnection = value.ToString();
                Settings.Default.Selected_Connection = _selectedConnection;
                Settings.Default.Save();
            }
        }

        public ObservableCollection<ConnectionType> ConnectionList
        {
            get { return connectionList; }
            set
            {
                // Compares references, so only assigning a different collection instance raises
                // the notification.
                if (connectionList != value)
                {
                    connectionList = value;
                    RaisePropertyChanged("ConnectionList");
                }
            }
        }

        /// <summary>
        /// Connected indicates the connection to the EVK is
        /// there, which is independent from the EVK state 
        /// having been verified and versions matched.  So this should be usrd
        /// primarily to handle signals and threads, but evk_state_ready should
        /// must be true to verify the EVK is ready to operate.
        /// </summary>
        public Boolean IsConnected
        {
            // Reading this property also pushes the combined value (connected and EVK state ready)
            // into the sensor view model as a side effect.
            get
            {
                sensorViewModel.IsConnected = isConnected && evk_state_ready;
                return isConnected;
            }
            set
            {
                // Repeated sets with the same value return here, so no notification or state
                // change happens.
                if (isConnected == value)
                    return;

                isConnected = value;

                // Reads through the getter, so it also refreshes the sensor view model. On
                // disconnect, every output row's GPIO pins are cleared.
                if (!IsConnected)
                {
                    foreach (DynamicTableDataItem item in DTableDataOuput)
                    {
                        item.GPIOPins = 0;
                    }
                }

                // A USB link to an unpowered Solnoto IoT board is treated as not connected,
                // unless the connection is being changed. EVKState below follows this overridden
                // value.
                if (ConnectionChanging == false && SolnotoIoTconnected && Connection == ConnectionType.USB && SolnotoIotPoweredOn == false)
                {
                    isConnected = false;
                }

                // Notifications are held back during a board check. BoardCheckOngoing raises them
                // again when it changes.
                if (BoardCheckOngoing == false)
                {
                    RaisePropertyChanged("IsConnected");
                    RaisePropertyChanged("ConnectionStatus");
                }

                // Connected is entered only from Disconnected, so a Ready state survives a
                // repeated true. Any false, including the override above, forces Disconnected.
                if (isConnected && EVKState == EVK_state.Disconnected)
                {
                    EVKState = EVK_state.Connected;
                }
                else if (!isConnected)
                {
                    EVKState = EVK_state.Disconnected;
                }
                RaisePropertyChanged("EVKState");
            }
        }

        /// <summary>
        /// Raises IsConnected so bindings re-read the getter. The setter is not rerun, so the power
        /// override only applies at the next connection change.
        /// </summary>
        public bool SolnotoIotPoweredOn
        {
            get { return solnotoIotPoweredOn; }
            set
            {
                solnotoIotPoweredOn = value;
                RaisePropertyChanged("SolnotoIotPoweredOn");
                RaisePropertyChanged("IsConnected");
            }
        }

        public Boolean ConnectionChanging
        {
            get { return connectionChanging; }
            set
            {
                connectionChanging = value;
                // The wait cursor is left alone while a board check is running.
                if (BoardCheckOngoing == false)
                {
                    ShowWaitCursor(value);
                }
                RaisePropertyChanged("ConnectionChanging");
            }
        }

        /// <summary>
        /// Raises IsConnected and ConnectionStatus so the views catch up on the notifications the
        /// IsConnected setter held back during the check.
        /// </summary>
        public Boolean BoardCheckOngoing
        {
            get { return boardCheckOngoing; }
            set
            {
                boardCheckOngoing = value;
                RaisePropertyChanged("BoardCheckOngoing");
                RaisePropertyChanged("IsConnected");
                RaisePropertyChanged("ConnectionStatus");
            }
        }

        public Boolean StreamChanging
        {
            get { return streamChanging; }
            set
            {
                streamChanging = value;
                // Unlike ConnectionChanging, the wait cursor is always shown or hidden here.
                ShowWaitCursor(value);
                RaisePropertyChanged("StreamChanging");
            }
        }

        public Boolean StreamingChanging
        {
            get { return streamingChanging; }
            set
            {
                streamingChanging = value;
                ShowWaitCursor(value);
                RaisePropertyChanged("StreamingChanging");
            }
        }

        public Boolean IsStreaming
        {
            get { return _isStreaming; }
            set
            {
                _isStreaming = value;
                RaisePropertyChanged("IsStreaming");
            }
        }

        /// <summary>
        /// Blocks the calling thread. It waits up to 10 × 100 ms for StreamingChanging to become
        /// true, and if it does, up to another 40 × 100 ms for it to become false. That is about 5
        /// s at most. It returns silently on timeout, and the flag makes an overlapping call return
        /// at once.
        /// </summary>
        public void WaitForStreamingChange()
        {
            if (waitingForStreamingChange)
                return;   // we are already waiting for state change - just return

            try
            {
                waitingForStreamingChange = true;
                // Wait for the state change to start
                for (int changeStarted = 0; changeStarted < 10; changeStarted++)
                {
                    if (StreamingChanging)
                        break;  // State change has started - continue on with wait sequence
                    Thread.Sleep(100);
                }

                if (StreamingChanging)
                {
                    // Wait for the state change to complete
                    for (int waitCount = 0; waitCount < 40 && StreamingChanging; waitCount++)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            finally
            {
                // Cleared in finally so an exception does not leave later calls returning
                // immediately.
                waitingForStreamingChange = false;
            }
        }

     
        public Boolean ODRNotChanging
        {
            get { return odrNotChanging; }
            set
            {
                odrNotChanging = value;
                RaisePropertyChanged("ODRNotChanging");
            }
        }

        public Boolean ODRWindowIsVisible
        {
            get { return oDRWindowIsVisible; }
            set
            {
                oDRWindowIsVisible = value;
                
                // Persisted on every set, like DigitalOutputEnabled.
                Settings.Default.ODRWindowIsVisible = value;
                Settings.Default.Save();

                RaisePropertyChanged("ODRWindowIsVisible");
            }
        }
        /// <summary>
        /// Unlike ODRWindowIsVisible, this flag is not saved to the settings, so it resets on
        /// restart.
        /// </summary>
        public Boolean ODRWindowAcknowledged
        {
            get { return odrWindowAcknowledged; }
            set
            {
                odrWindowAcknowledged = value;
                RaisePropertyChanged("ODRWindowAcknowledged");
            }
        }
    }
}
