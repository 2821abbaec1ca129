/*
 * Holds the state of the main window's view model and sets it up in two stages. The constructor
 * starts the shared stopwatch, loads the settings and configuration keys, derives the download key
 * name and prepares an empty backup folder. InitializeModel, a separate call, starts the plotter
 * worker thread, fills the enable and visibility collections and subscribes the notification
 * handler. Notifications travel through a static event: SendNotificationEvent raises it, and
 * OnNotificationEvent moves each one onto the main window's dispatcher, where it trims the list,
 * scrolls at a limited rate and widens the columns. Configuration keys are "-reader.json" files in
 * a folder beside the executing assembly.
 */
using Connection;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        #region MainViewModel constructor and Initialization

        private ConfigKey selected_config_key = null;

        public ConfigKey PreviousConfigKey { set; get; } = null;

        /// <summary>
        /// Static, so every instance shares one client; it starts as null and must be assigned
        /// before any request uses it.
        /// </summary>
        static HttpClient client = null;

        CancellationTokenSource httpCancellationTokenSource;
        CancellationToken httpCancellationToken;
        CancellationTokenSource isConfigUpToDateCancellationtoken;
        /// <summary>
        /// Evaluated when the view model is constructed, so Application.Current.MainWindow must
        /// already be a MainWindow at that point or the cast throws InvalidCastException.
        /// </summary>
        public MainWindow myMainWindow = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Resolved from the SimpleIoc default container in a field initializer, which runs before
        /// the constructor body, so SensorViewModel must be resolvable from the container before
        /// this class is created.
        /// </summary>
        public SensorViewModel sensorViewModel = SimpleIoc.Default.GetInstance<SensorViewModel>();

        #region All Icommands
        /// <summary>
        /// Backing fields for the commands bound by the view, one for each user action.
        /// </summary>
        private ICommand spaceCommand;
        private ICommand fusionMode1;
        private ICommand fusionMode2;
        private ICommand fusionMode3;
        private ICommand setLogging;
        private ICommand setStreaming;
        private ICommand specialCommand;
        private ICommand resetConnection;
        private ICommand clearPlotterCommand;
        private ICommand showEventsViewCommand;
        private ICommand acknowledgeCommand;
        private ICommand digitalOutputInSubChannelViewCommand;
        private ICommand referenceLineCommand;
        private ICommand wakeUpTriggerCommand;
        private ICommand registerDumpCommand;
        private ICommand showAllBoardConfigsCommand;
        private ICommand oDRWarningTriggerCommand;
        private ICommand saveRegisterToFile;
        private ICommand loadRegisterToFile;
        private ICommand readAllRegister;
        private ICommand writeAllRegister;
        private ICommand verifyWriteCommand;
        private ICommand reconfigureProductFamily;
        private ICommand resetBoard;
        private ICommand programFirmware;
        #endregion

        const int MaxPathLength = 259;
        BLEDevice selectedBLEDevice;
        const int subChannelViewRefreshRate = 136;
        const int inclinometerViewRefreshRate = 136;
        const int wakeUpPopUpRefreshRate = 68;
        /// <summary>
        /// Symmetric bounds for the plotter's Y axis; 21474836 equals int.MaxValue (2147483647)
        /// divided by 100 with the fraction dropped.
        /// </summary>
        const int plotterMinimumY = -21474836;
        const int plotterMaximumY = 21474836;
        /// <summary>
        /// Main constructor.
        /// </summary>
        public MainViewModel()
        {
            // Started first because timer is readonly and can only be set here; its elapsed
            // milliseconds drive the throttling in OnNotificationEvent, where
            // eventViewRefreshingValue starts at 0.
            timer = Stopwatch.StartNew();
            SetAlignment();
            InitializeAppSettings();
            // The configuration keys are handled before GetDownloadKeyName runs, so the name is
            // derived from whatever key is selected at this point; with no selected key it comes
            // out empty.
            HandleConfigurationKeys(false);
            downloadKeyFileName = GetDownloadKeyName();
            // Each construction creates the backup folder or empties an existing one.
            SetUpDirectory();
            // Set last, so startup becomes true only after the earlier setup steps have returned.
            startup = true;
        }

        public void InitializeModel()
        {
            // Priority is raised before Start, so the plotter thread runs above normal from its
            // first instruction.
            workerThread = new MyWorkerThread("PlotterWorkerThread");
            workerThread.Priority = ThreadPriority.AboveNormal;
            workerThread.Start();
            // The event is static, so each call to InitializeModel adds another handler; calling
            // it twice on one instance would add every notification to the list twice.
            NotificationEventGotten += OnNotificationEvent;
            // The 200 table-enable flags are added before CollectionChanged is subscribed, so the
            // initial fill triggers no handler calls.
            foreach (var item in Enumerable.Repeat(true, 200))
            {
                dynamicTableDataEnable.Add(item);
            }
            dynamicTableDataEnable.CollectionChanged += OnDynamicTableCollectionChangedEvent;
            // Subscribed while dynamicChannelData is still empty, so only later changes reach the
            // handler.
            dynamicChannelData.CollectionChanged += OnDynamicChannelDataCollectionChangedEvent;
            // The 40 channel-enable flags start true and are filled before their handler is
            // attached.
            foreach (var item in Enumerable.Repeat(true, 40))
            {
                dynamicChannelDataEnable.Add(item);
            }
            dynamicChannelDataEnable.CollectionChanged += OnDynamicChannelDataEnableCollectionChangedEvent;
            // The 40 channel-visibility flags start false, so channels are enabled but hidden
            // until something sets them visible.
            foreach (var item in Enumerable.Repeat(false, 40))
            {
                dynamicChannelDataVisible.Add(item);
            }
            dynamicChannelDataVisible.CollectionChanged += OnDynamicChannelDataVisibleCollectionChangedEvent;
            registerCalibrationCommands();
            // Assigns the property to itself so that its setter runs once with the current value.
            NotificationsVisible = NotificationsVisible;
        }

        /// <summary>
        /// Copies the persisted values from Settings.Default straight into the backing fields,
        /// which bypasses the property setters, so no change notifications or setter side effects
        /// fire here.
        /// </summary>
        private void InitializeUserSettingProperties()
        {
            board_config = Settings.Default.Board_config;
            user_stream_config = Settings.Default.Stream_config;
            selectedConfigKeyName = Settings.Default.Selected_Configuration;
            _selectedConnection = Settings.Default.Selected_Connection;
            autoStreaming = Settings.Default.Automatic_streaming;
            verifyWriteInRegisterEditor = Settings.Default.VerifyWriteInRegisterEditor;
            oDRWindowIsVisible = Settings.Default.ODRWindowIsVisible;
            autoConnect = Settings.Default.Auto_connect;
            autoDownload = Settings.Default.Automatic_configuration_download;
            logQuaternionData = Settings.Default.Log_quaternion_data;
            logSensorData = Settings.Default.Log_sensor_data;
            selectedBLEDeviceMAC = Settings.Default.Selected_BLE_MAC;
            notificationsVisible = Settings.Default.NotificationViewVisible;
            referenceLineVisible = Settings.Default.ReferenceLineVisible;
            outputRegisterWrites = Settings.Default.NotificationViewVisible;
            digitalOutputEnabled = Settings.Default.Digital_output_enabled;
            wakeUpInterruptIsVisible = Settings.Default.WakeUpInterruptIsVisible;
            showAllBoardConfigs = Settings.Default.ShowAllBoardConfigs;
        }
        #endregion

        #region User settings and view state backing fields

        string board_config;
        string user_stream_config;
        bool autoStreaming;
        string selectedConfigKeyName;
        string _selectedConnection;
        bool verifyWriteInRegisterEditor;
        bool oDRWindowIsVisible;
        bool autoConnect;
        bool autoDownload;
        bool logQuaternionData;
        bool logSensorData;
        string selectedBLEDeviceMAC;
        bool notificationsVisible;
        bool referenceLineVisible;
        bool outputRegisterWrites;
        bool digitalOutputEnabled;
        bool wakeUpInterruptIsVisible;
        bool showAllBoardConfigs;
        int _percentage;
        bool _gpioViewIsVisible;
        bool _isStatusVisible;
        bool _isPWMControlVisible;
        bool _isMacroButtonRadioVisible;
        bool _isADCVisible;
        string selectedConfigKeyPath;
        int _dTableDataDataGridBorderTickness;
        List<CalibratedDataClass> calibratedDataClassList;
        DataWriteToFileClass dataWriteToFileClass;

        #endregion

        #region Configuration key and directory handling

        /// <summary>
        /// Returns an empty string when no key is selected or its name is blank. Otherwise it
        /// records the full name and path through the properties, then strips a trailing "-reader".
        /// For example, "alpha-reader" becomes "alpha", while "alpha-reader.json" is returned
        /// unchanged because it does not end in "-reader".
        /// </summary>
        public string GetDownloadKeyName()
        {
            string keyName = string.Empty;
            if (SelectedConfigKey != null && !string.IsNullOrWhiteSpace(SelectedConfigKey.Name))
            {
                keyName = SelectedConfigKey.Name;
                // Set before the suffix is stripped, so SelectedConfigKeyName keeps the complete
                // file name.
                SelectedConfigKeyName = keyName;
                SelectedConfigKeyPath = SelectedConfigKey.FullName;
                if (keyName.EndsWith(suffix))
                {
                    keyName = keyName.Substring(0, keyName.Length - suffix.Length);
                }
            }
            return keyName;
        }

        /// <summary>
        /// Sends one synchronous ping with the default timeout, so the calling thread blocks until
        /// a reply arrives or the timeout expires. Any status other than Success, a null reply, or
        /// a PingException (for example, an unresolvable host) gives OFFLINE. Exceptions of other
        /// types propagate to the caller.
        /// </summary>
        public INTERNET_CONNECTION_STATE GetInternetConnectionState()
        {
            try
            {
                using (var ping = new Ping())
                {
                    string host = "www.google.com";
                    PingReply reply = ping.Send(host);
                    if (reply != null && reply.Status == IPStatus.Success)
                    {
                        return INTERNET_CONNECTION_STATE.ONLINE;
                    }
                }
            }
            catch (PingException)
            {
            }
            return INTERNET_CONNECTION_STATE.OFFLINE;
        }

        private void SetUpDirectory()
        {
            // A missing folder is created; an existing one is emptied but kept. Failures in either
            // branch are logged and not rethrown, so construction continues.
            if (!Directory.Exists(backupDirectory))
            {
                try
                {
                    Directory.CreateDirectory(backupDirectory);
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("SetUpDirectory: Cannot create backup directory ", ex, LogMsgType.ERROR);
                }
            }
            else
            {
                try
                {
                    // Files are deleted first and subdirectories after, each subdirectory
                    // recursively. An exception partway through stops both loops and leaves the
                    // remaining entries in place.
                    var backupInfo = new DirectoryInfo(backupDirectory);
                    foreach (var file in backupInfo.GetFiles())
                    {
                        file.Delete();
                    }
                    foreach (var subDirectory in backupInfo.GetDirectories())
                    {
                        subDirectory.Delete(true);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("SetUpDirectory: Cannot clear the backup directory ", ex, LogMsgType.ERROR);
                }
            }
        }

        /// <summary>
        /// Performs one file operation on a configuration key and reports success as a bool. An
        /// unknown operation name is checked before the try block, so it throws to the caller
        /// instead of being logged. File errors are logged, shown in a message box and turned into
        /// false.
        /// </summary>
        private bool FileOperationForConfigurationKey(string operation, string sourcePath, string destinationPath = "")
        {
            bool succeeded = true;
            if (!new[] { "copy", "move", "delete" }.Contains(operation))
            {
                throw new Exception(string.Format("Invalid operation ({0}) given for FileOperationForConfigurationKey", operation));
            }
            try
            {
                switch (operation)
                {
                    case "copy":
                        // The two-argument File.Copy and File.Move throw if the destination
                        // already exists, and the default empty destinationPath is rejected; both
                        // cases end in the catch block and return false.
                        File.Copy(sourcePath, destinationPath);
                        break;
                    case "move":
                        File.Move(sourcePath, destinationPath);
                        break;
                    case "delete":
                        // File.Delete does not throw for a file that does not exist, so deleting
                        // an absent key still reports success.
                        File.Delete(sourcePath);
                        break;
                }
            }
            catch (Exception ex)
            {
                succeeded = false;
                LogHelper.Instance.PrintToAppErrorLog(string.Format("FileOperationForConfigurationKey: Error in {0} operation", operation), ex, LogMsgType.ERROR);
                ShowSystemMessageBox(string.Format("Error occurred when trying to {0} configuration file(s)\nPlease check details from the errorlog.txt", operation),
                    "BRANORIA EVK product family selection", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            return succeeded;
        }

        /// <summary>
        /// True only if the keys folder exists and holds a "*-reader.json" file whose name equals
        /// SelectedConfigKeyName exactly, using an ordinal, case-sensitive comparison. A missing
        /// folder gives false.
        /// </summary>
        private bool isDefaultSelectedConfigKeyNameIsValid()
        {
            if (Directory.Exists(confKeysDirectory))
            {
                var keysInfo = new DirectoryInfo(confKeysDirectory);
                return keysInfo.GetFiles("*" + confKeyPostFix).Any(file => file.Name == SelectedConfigKeyName);
            }
            return false;
        }

        #endregion

        bool _loadingOngoing;
        bool _loadingCalibration;

        string _displayedImagePath;

        bool _isStreaming;
        bool wakeUpInterruptIsEnabled;

        /// <summary>
        /// Board and firmware details start empty and stay empty until the device reports them.
        /// </summary>
        string gitVersion = "";
        string buildDate = "";
        string protocolVersion = "";
        string boardId = "";
        string firmwarePatch = "";
        string firmwareRelInfo = "";
        string deviceMatchBoardId = "";
        string firmwareVersion = "";
        string deviceUIDVersion = "";
        string firmwareBuildTime = "";
        bool firmwareIsDevelopmentBuild = false;
        bool cypressBoardInUse = false;
        string firmwareProgrammerPath = @"FirmwareProgrammer\BRANORIA firmware programmer.exe";
        bool programmingFirmware = false;

        bool updateConfigsChecked = false;
        bool checkingConfigAndRegUpdate = false;
        bool productfamilyChangeUpdateTaskExecuting = false;
        /// <summary>
        /// Compatibility stays Unclear until a check sets it.
        /// </summary>
        Configurations_Compatible configurations_compatible = Configurations_Compatible.Unclear;

        /// <summary>
        /// Folder of the executing assembly, used as the base for the configuration folders.
        /// </summary>
        string projectDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        readonly string configFolderName = "Configuration";
        readonly string configBoardFolderName = "board_config";
        readonly string configStreamFolderName = "stream_config";
        readonly string configRegistersFolderName = "Registers";
        /// <summary>
        /// Names of the files that hold the content hashes for the configuration and register
        /// folders.
        /// </summary>
        readonly string CONTENT_HASH_CONFIG = "CONTENT_HASH_CONFIG.txt";
        readonly string CONTENT_HASH_REGISTERS = "CONTENT_HASH_REGISTERS.txt";
        /// <summary>
        /// The same postfix as confKeyPostFix without ".json"; GetDownloadKeyName strips it from
        /// key names.
        /// </summary>
        readonly string suffix = "-reader";
        public string downloadKeyFileName = "";
        string confContentFile = "";
        string confContentHash = "";
        string confContentHashFileName = "";
        string regContentHash = "";
        string regContentHashFileName = "";
        bool reconfigureProductFamilyOngoing = false;
        bool reconfigureProductFamilyDialogShown = false;
        /// <summary>
        /// Configuration keys are looked up in the "ConfigurationKeys" folder next to the executing
        /// assembly.
        /// </summary>
        readonly string confKeysDirectory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ConfigurationKeys");
        readonly string stream_structure_type = "stream configuration";
        readonly string macro_structure_type = "rokix serialization";
        /// <summary>
        /// File pattern suffix used by isDefaultSelectedConfigKeyNameIsValid to find key files.
        /// </summary>
        readonly string confKeyPostFix = "-reader.json";

        ObservableCollection<ConnectionType> connectionList;

        ObservableCollection<ConfigKey> config_key_list = null;

        ObservableCollection<string> sensorStreamConfigFileList = new ObservableCollection<string>();
        ObservableCollection<string> deviceList = new ObservableCollection<string>();
        /// <summary>
        /// Fixed texts shown to the user when a path is too long, when no connection exists, or
        /// when the board is not confirmed.
        /// </summary>
        readonly string ErrorMessagePathTooLong = "The specified path, file name, or both are too long. Please move your folder to a shorter directory path.";
        readonly string ErrorMessageNoConnection = "No connection available. Please connect a device to run this command";
        readonly string ErrorMessageNotInEVKReady = "Please confirm the board in order to run this command";
        List<string> BlockedFileList = new List<string>();
        bool pathFlagBoard = false;
        bool pathStreamConfigFlag = false;
        ObservableCollection<BoardConfigData> boardConfigList = new ObservableCollection<BoardConfigData>();
        ObservableCollection<BoardConfigData> filterboardConfigList = new ObservableCollection<BoardConfigData>();
        ObservableCollection<string> streamConfigFileList = new ObservableCollection<string>();
        /// <summary>
        /// Public lookups from a configuration name to its file path, one for board configurations
        /// and one for stream configurations.
        /// </summary>
        public Dictionary<string, string> boardConfigFilePaths = new Dictionary<string, string>();
        public Dictionary<string, string> streamConfigFilePaths = new Dictionary<string, string>();
        List<int> Devices_vids = new List<int>();
        List<int> Devices_pids = new List<int>();
        /// <summary>
        /// The Registers tab is the one selected by default.
        /// </summary>
        private SelectedTab selectedTab = SelectedTab.Registers;

        #region Event Raiser and Event handler

        /// <summary>
        /// Static, so handlers are shared by every instance and SendNotificationEvent passes null
        /// as the sender. Handlers run synchronously on the raising thread; OnNotificationEvent
        /// hands its work to the UI dispatcher.
        /// </summary>
        public static event NotificationEventHandler NotificationEventGotten;

        public void SendNotificationEvent(Notification e)
        {
            // The null-conditional call means raising with no subscribers does nothing.
            NotificationEventGotten?.Invoke(null, e);
        }



        private void OnNotificationEvent(object sender, Notification e)
        {
            // InvokeAsync queues the update on the main window's UI thread, because the collection
            // and the list view are bound to the UI; this method returns before the notification
            // is added.
            myMainWindow.Dispatcher.InvokeAsync(() =>
            {
                // The list is trimmed before the add, so it can reach one more than the limit.
                // With 500 items, nothing is removed and the add makes 501; on the next call one
                // item is removed and the count returns to 501.
                while (Notifications.Count > maxNotificationListItemCount)
                {
                    Notifications.RemoveAt(0);
                }
                Notifications.Add(e);
                if (NotificationsVisible)
                {
                    // Scrolling is throttled to one scroll per 136 ms of stopwatch time. Because
                    // the last scroll time starts at 0, the first scroll happens only once the
                    // timer has passed 136 ms.
                    long now = timer.ElapsedMilliseconds;
                    if(Math.Abs(now - eventViewRefreshingValue) >= eventViewRefreshRate)
                    {
                        eventViewRefreshingValue = now;
                        myMainWindow.NotificationsList.ScrollIntoView(e);
                    }
                }

                // Estimates the column width as 7 units per character, and the columns only ever
                // widen. For example, a Type of "Warning" (7 characters) gives 49, which stays
                // below the default of 100 and changes nothing. Type and Value are read without a
                // null check; only Description is checked.
                int typeWidth = e.Type.Length * 7;
                if (NotificationColumn2minWidth < typeWidth)
                {
                    NotificationColumn2minWidth = typeWidth;
                }

                if (e.Description != null)
                {
                    int descriptionWidth = e.Description.Length * 7;
                    if (NotificationColumn3minWidth < descriptionWidth)
                    {
                        NotificationColumn3minWidth = descriptionWidth;
                    }
                }

                int valueWidth = e.Value.Length * 7;
                if (NotificationColumn4minWidth < valueWidth)
                {
                    NotificationColumn4minWidth = valueWidth;
                }
            });
        }
        #endregion



        #region Local Members to Check connectivity states

        /// <summary>
        /// The connection defaults to USB and sensor fusion starts disabled.
        /// </summary>
        private SensorFusionType sensorFusionType = SensorFusionType.NO__FUSION;
        private ConnectionType connection = ConnectionType.USB;
        public bool SolnotoIoTconnected = false;
        private bool offline = false;
        private string sensorStreamConfig = "";
        private string selectedSensorStream = "";
        private bool performingRegisterDump = false;
        private bool register_tab_visible = false;
        /// <summary>
        /// Lookups by name for GPIO control and status pins, PWM outputs and ADC nodes.
        /// </summary>
        private Dictionary<string, GPIO> control = new Dictionary<string, GPIO>();
        private Dictionary<string, GPIO> status = new Dictionary<string, GPIO>();
        private Dictionary<string, PWM> pwmcontrol = new Dictionary<string, PWM>();
        private Dictionary<string, ADCNode> adcNodeDict = new Dictionary<string, ADCNode>();
        /// <summary>
        /// The pin configuration of each ADC node: [0] holds its pins and [1] their drives.
        /// </summary>
        public Dictionary<ADCNode, byte[][]> Gpio_Conf => adcNodeDict.Values.ToDictionary(node => node, node => node.Gpio_Conf);

        private BoardConfigData selectedBoardConfig = null;

        /// <summary>
        /// Gets and sets wheter in device is connected
        /// </summary>
        private bool isConnected = false;

        bool solnotoIotPoweredOn = false;

        /// <summary>
        /// Gets and sets indicator for connection is currently changing when true (connecting or disconnecting)
        /// </summary>
        private bool connectionChanging = false;

        /// <summary>
        /// Gets and sets tells board scanning is ongoing when it is true
        /// </summary>
        private bool boardCheckOngoing = false;

        /// <summary>
        /// Gets and sets indicator for streaming is currently changing when true 
        /// </summary>
        private bool streamingChanging = false;


        /// <summary>
        /// Gets and sets indicator for streaming setting is currently changing when true 
        /// </summary>
        private bool streamChanging = false;


        /// <summary>
        /// Gets and sets indicator for streaming thread waiting for setting changes
        /// </summary>
        private bool waitingForStreamingChange = false;


        /// <summary>
        /// Gets and sets set when sensor data is read from file
        /// </summary>
        private string offlineDataFile = "";


        /// <summary>
        /// Gets and sets odr changing indicator
        /// </summary>
        private bool odrNotChanging = false;

        
        /// <summary>
        /// Gets and sets current odr of the device
        /// </summary>
        private int odr = 0;


        /// <summary>
        /// Gets and sets flag not to show warning for ODR more than once, user etc acknowledged warning
        /// </summary>
        private bool odrWindowAcknowledged = false;

        /// <summary>
        /// Calibratedsstatus bit value 
        /// </summary>
        private int calibStatus = 0;

        /// <summary>
        /// Whether data is being logged; it starts false.
        /// </summary>
        bool logging = false;
        /// <summary>
        /// Gets and sets indicator when inclinometer is manually calibrating
        /// </summary>
        private bool calibrating = false;
        /// <summary>
        /// Gets and sets indicator when inclinometer is currently calibrated and calibration done message should be displayed
        /// </summary>
        private bool calibratingDone = false;
        /// <summary>
        /// Text shows calibration state for user
        /// </summary>
        private string _calibratedText = "Inclinometer calibrated";
        /// <summary>
        /// Gets and sets acceleration data from imu when is manually calibrating
        /// </summary>
        private List<double[]> calibratingDataAxis = null;
        /// <summary>
        /// Capabilities of the current stream; all start false until a stream configuration sets
        /// them.
        /// </summary>
        bool streamSupportsInclinometer = false;
        bool streamSupportsBarometer = false;
        bool streamConfigExists = false;

        /// <summary>
        /// Subtrackted value from available sample count to sample Inclinometer datarate
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Counter times the last sample added to inclinometer buffer sample
        /// </summary>
        private int counter = 0;
        public double counts_to_g = 16328.0;
        /// <summary>
        /// Maximum accelaration from x axis in g unit
        /// </summary>
        public double measured_2gX = 0.0;
        /// <summary>
        /// Maximum accelaration from y axis in g unit
        /// </summary>
        public double measured_2gY = 0.0;
        /// <summary>
        /// calculated inclimeter gain value for x axis
        /// </summary>
        public double gainX = 0.0;
        /// <summary>
        /// calculated inclimeter offset value for x axis
        /// </summary>
        public double offsetX = 0.0;
        /// <summary>
        /// calculated inclimeter gain value for y axis
        /// </summary>
        public double gainY = 0.0;
        /// <summary>
        /// calculated inclimeter offset value for y axis
        /// </summary>
        public double offsetY = 0.0;
        /// <summary>
        /// previously calculate average axis
        /// used for auto calibration of inclinoemtr
        /// </summary>
        public double previousAverageX = 0.0;


        /// <summary>
        /// Gets and sets stream checkbox content
        /// and enables streaming from file
        /// </summary>
        bool streaming = false;
        /// <summary>
        /// Gets and sets indicator when operation for updating ui is performing after reconfiguring stream
        /// </summary>
        private bool streamModificationsDone = false;
        /// <summary>
        /// Stores name of the file being logged in
        /// </summary>
        private string logFileName = "";
        private string logFileNameInfo = "";


        /// <summary>
        /// Each pop-up window has a pair of flags: one for whether it is visible now and one for
        /// whether it has already been shown.
        /// </summary>
        bool calibrationWindowVisible = false;
        bool calibrationWindowShown = false;
        /// <summary>
        /// Gets and sets visibility indicator of stream not available window
        /// </summary>
        bool streamingWindowVisible = false;
        /// <summary>
        /// Gets and sets visibility indicator of stream not available window
        /// </summary>
        bool streamingWindowShown = false;
        /// <summary>
        /// Gets and sets visibility indicator of reset window
        /// </summary>
        bool resetWindowVisible = false;
        bool resetWindowShown = false;
        bool resetWindowEnabled = false;
        /// <summary>
        /// Gets and sets visibility indicator of protocol version mismatch window
        /// </summary>
        bool versionWindowVisible = false;
        bool protocolVersionMismatch = false;
        bool versionWindowShown = false;
        /// <summary>
        /// Unlike the reset window, the version window starts enabled.
        /// </summary>
        bool versionWindowEnabled = true;
        /// <summary>
        /// Gets and sets visibility indicator of no data window
        /// </summary>
        bool noDataWindowVisible = false;
        bool noDataWindowShown = false;
        /// <summary>
        /// Gets and sets indicator when data page is open
        /// </summary>
        bool rawDataInUse = true;
        /// <summary>
        /// True only when exiting the application. Ensures that all event handlers have stopped executing.
        /// </summary>
        private bool appClosing = false;
        /// <summary>
        /// Stays false until the last step of the constructor sets it.
        /// </summary>
        private bool startup = false;
        private string appVersion = "";
        AppVersionData appVersionInfo = null;

        #endregion

        private bool isrdmodedisabledandProtocolVersionMismatch = false;

        /// <summary>
        /// Holds the present internet state
        /// </summary>
        private INTERNET_CONNECTION_STATE internetConnectionState = INTERNET_CONNECTION_STATE.ONLINE;

        /// <summary>
        /// Background tasks stay null until they are started, so callers must check for null before
        /// awaiting them.
        /// </summary>
        Task confsReadTask = null;
        Task regsReadTask = null;
        Task downloadConfsCheckTask = null;
        Task calibratingTask = null;
        public Task confsCheckTask = null;

        public Task StreamingTask = null;

        #region Sensor Configure Methods


        /// <summary>
        /// The three flags start in the disconnected state, matching evk_state.
        /// </summary>
        bool evk_state_disconnected = true;
        bool evk_state_connected = false;
        bool evk_state_ready = false;

        #endregion

        #region Functions related with MVVM binding (manipulating view attribute using backend properties)


        /// <summary>
        /// Both cancellation sources are created with the instance and start uncancelled.
        /// </summary>
        private CancellationTokenSource tokenCancel = new CancellationTokenSource();
        private CancellationTokenSource tokenCancel2 = new CancellationTokenSource();


        bool gpioMeasurementStarted = false;
        bool macroExecutionStarted = false;
        bool macroExecutionOngoing = false;
        bool macroRerunStarted = false;

        #endregion End of MVVM functions

        #region local backpropertites for bindings

        private ObservableCollection<BLEDevice> pairedBluetoothDevices = new ObservableCollection<BLEDevice>();

        bool pLinApiConnectionInUse = false;
        bool pCANBasicConnectionInUse = false;
        bool pLinApiDllNotFound = false;
        bool pCANBasicDllNotFound = false;
        EVK_state evk_state = EVK_state.Disconnected;
        private ObservableCollection<DynamicTableDataItem> dynamicTableData = new ObservableCollection<DynamicTableDataItem>();
        private ObservableCollection<DynamicTableDataItem> dynamicTableDataadc = new ObservableCollection<DynamicTableDataItem>();
        private ObservableCollection<DynamicTableDataItem> dynamicTableDataControl = new ObservableCollection<DynamicTableDataItem>();
        private ObservableCollection<DynamicTableDataItem> dynamicTableDataOutput = new ObservableCollection<DynamicTableDataItem>();
        private ObservableCollection<DynamicTableDataItem> dynamicTablePwmControl = new ObservableCollection<DynamicTableDataItem>();
        private ObservableCollection<DynamicTableDataItem> dynamicTableMacroControl = new ObservableCollection<DynamicTableDataItem>();
        private ObservableCollection<MacroData> dynamicMacroControl = new ObservableCollection<MacroData>();
        private ObservableCollection<CalibratedDataClass> _calibratedDataClass = new ObservableCollection<CalibratedDataClass>();
        private ObservableCollection<LiveRowData> _liveRowDatas = new ObservableCollection<LiveRowData>();
        private ObservableCollection<bool> dynamicTableDataEnable = new ObservableCollection<bool>();
        private ObservableCollection<string> dynamicChannelData = new ObservableCollection<string>();
        private ObservableCollection<bool> dynamicChannelDataEnable = new ObservableCollection<bool>();
        private ObservableCollection<bool> dynamicChannelDataVisible = new ObservableCollection<bool>();
        private Dictionary<string, bool> toogleButtonContent = new Dictionary<string, bool>();
        private Dictionary<string, string[]> dataModelMenuDict = new Dictionary<string, string[]>();
        public Dictionary<string, string[]> buttonModelMenuDict = new Dictionary<string, string[]>();
        private Dictionary<string, string[]> radioButtonDic = new Dictionary<string, string[]>();
        PlotterAxisType plotterXAxisType = PlotterAxisType.Linear;
        PlotterAxisType plotterYAxisType = PlotterAxisType.Linear;
        /// <summary>
        /// Number of samples the plotter shows by default.
        /// </summary>
        int sampleRange = 200;
        double plotterYAxisLastActualLinearMinimum = 0;
        double plotterYAxisLastActualLinearMaximum = 0;
        bool rollMode = false;
        string dataFmt = "";
        string dataHdr = "";
        List<string> dataaxisList = new List<string>();
        int dataODR = 0;
        string dataType = "";
        List<string> dataFmts = new List<string>();
        List<string> dataHdrs = new List<string>();
        List<int> dataODRs = new List<int>();
        List<string> dataTypes = new List<string>();
        int currentFFTODR = 0;
        int currentFFTbufferSize = 0;
        bool autoScaling = true;
        bool averaging = false;
        /// <summary>
        /// Assigned and started by InitializeModel; null before that call.
        /// </summary>
        public MyWorkerThread workerThread = null;
        /// <summary>
        /// Keys of the menu headers in the main window, from help through view.
        /// </summary>
        List<string> currentHeaderItem = new List<string>() { "_help", "_file", "_data", "_connection", "_registers", "_settings", "_stream", "_board", "_view" };
        List<Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable> MacroTabListHeader = new List<Xceed.Wpf.AvalonDock.Layout.LayoutAnchorable>();
        #endregion local backpropertites for bindings

        #region ChartData
        public bool refreshPlot = true;
        private bool pausePlotter = false;
        private bool fftPlotterInUse = false;
        private bool showGrid = false;
        double plotterIndex = 0;
        long subChannelViewRefreshingValue = 0;
        long inclinometerViewRefreshingValue = 0;
        /// <summary>
        /// Readonly; the constructor starts it, and notification throttling measures against its
        /// elapsed milliseconds.
        /// </summary>
        public readonly Stopwatch timer;
        long wakeUpPopUpRefreshingValue = 0;
        #endregion  ChartData

        #region Notification
        private ObservableCollection<Notification> notifications = new ObservableCollection<Notification>();
        /// <summary>
        /// Limit used by OnNotificationEvent when trimming the oldest notifications.
        /// </summary>
        const int maxNotificationListItemCount = 500;
        public const int notificationColumn2minWidthDefault = 100;
        public const int notificationColumn3minWidthDefault = 150;
        public const int notificationColumn4minWidthDefault = 150;
        /// <summary>
        /// Column minimum widths start at these defaults and only grow as wider notifications
        /// arrive.
        /// </summary>
        public int notificationColumn2minWidth = notificationColumn2minWidthDefault;
        public int notificationColumn3minWidth = notificationColumn3minWidthDefault;
        public int notificationColumn4minWidth = notificationColumn4minWidthDefault;
        /// <summary>
        /// Minimum number of milliseconds between two scrolls of the notification list.
        /// </summary>
        const int eventViewRefreshRate = 136;
        long eventViewRefreshingValue = 0;
        #endregion Notification

        /// <summary>
        /// Gets and sets wheter text "success!" is currently shown in calibraion page
        /// </summary>
        private bool _successTextOngoing = false;
        /// <summary>
        /// Grets and sets whether inclinometer is ready to calibrate again (to new position)
        /// </summary>
        private bool _showNextCalibrationIsEnabled = false;
        /// <summary>
        /// List of images for calibration page
        /// </summary>
        private List<string> imageList = new List<string>() { "second_position.PNG", "third_position.PNG", "fourth_position.PNG", "first_position.PNG" };

        private string calibrationFile = "";

        /// <summary>
        /// Starts true, so a download counts as in progress until something clears it.
        /// </summary>
        private bool _downloadInProgress = true;


        private double referencelinevalue = 0;

        private bool showAllBoardConfigsIsEnable = true;

        /// <summary>
        /// Field initializers run before the constructor body, so these two values are read from
        /// Settings.Default before InitializeAppSettings is called.
        /// </summary>
        private bool socketOutputEnabled = Settings.Default.Socket_output;
        private bool rdModeEnabled = Settings.Default.RD_mode;

        /// <summary>
        /// Located at C:\Users\%USERPROFILE%\AppData\Local\Temp\SELRILIN\Backups
        /// These files will be cleared  when the app starts again
        /// </summary>
        private readonly string backupDirectory = Path.Combine(Path.GetTempPath(), "SELRILIN", "Backups");

        /// <summary>
        /// Registers folder located next to the executing assembly.
        /// </summary>
        private readonly string RegisterFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Registers");
    }
}
