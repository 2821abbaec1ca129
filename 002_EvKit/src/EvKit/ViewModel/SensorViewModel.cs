/*
 * Backs a WPF register editor. It finds the register XML files for the selected configuration and
 * parses one through an injected parser into SensorItems. It then reads, writes, verifies and
 * polls device registers over Connection.ConnectionInterface. Loading is a state machine on
 * _parserState: INIT clears old data and parses on a worker; the parser's XmlHandled moves it to
 * READ_SET; the set handler fills SetItems and moves it to READY, which selects the first sensor
 * and titles the tab. Picking a set marks registers active and allows polling, which a
 * DispatcherTimer drives and can stop by itself once values change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

using EvKit.SensorInfrastructure.EventModels;
using static EvKit.SensorInfrastructure.Values.Enums;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Models;
using EvKit.SensorInfrastructure.Models.Set;
using EvKit.SensorInfrastructure.Models.Device;
using EvKit.SensorInfrastructure.Logger;

using Microsoft.Practices.Prism.Commands;

using Microsoft.Win32;
using GalaSoft.MvvmLight;
using System.Windows.Threading;
using EvKit.SensorInfrastructure.NoteHandler;
using Xceed.Wpf.AvalonDock.Layout;
using EvKit.SensorInfrastructure.Helpers;

namespace EvKit.ViewModel
{
    /// <summary>
    /// Holds one register editor's state: the register files offered for the board, the parsed
    /// sensor and its registers, the register sets and the polling state. Loading always goes
    /// through setParserState. Bulk operations share the Cancel, ShowCancel and OperationOngoing
    /// flags that informUI sets.
    /// </summary>
    public class SensorViewModel : ViewBase
    {
        /// <summary>
        /// Raised after each successful register write with the upper-cased device name, the
        /// register name and the written bytes. The bytes are sized by the register's value width
        /// and are an empty array for FLOAT_32 and any other unlisted width.
        /// </summary>
        public delegate void RegisterWriteEventHandler(string deviceName, string registerName, byte[] value);
        public event RegisterWriteEventHandler OnRegisterWrite;

        #region Properties
        
        /// <summary>
        /// Button captions: handlePolling swaps them as polling starts and stops, and
        /// setDefaultValues begins with the Start caption.
        /// </summary>
        private const string _pollingStartText = "Start";
        private const string _pollingStopText = "Stop";

        /// <summary>
        /// The parser and the set handler report back only through the events subscribed in the
        /// constructor and removed in Cleanup.
        /// </summary>
        private readonly IXmlParser _parser;
        private readonly IFileHandler _fileHandler;
        private readonly ISetHandler _setHandler;

        private bool _isTabSelected;

        private ObservableCollection<SensorDetails> _sensorItems;
        private SensorDetails _selectedSensorRegister;

        /// <summary>
        /// Shared busy and cancel flags. informUI sets all three together. ReadAll, WriteAll and
        /// the polling tick check Cancel between registers, and it stays true after an operation
        /// ends until the next one starts.
        /// </summary>
        private bool _operationOngoing;
        private bool _cancel;
        private bool _showCancel;

        private SensorViewType _viewType;

        private ObservableCollection<SetItem> _setItems;
        private SetItem _selectedSet;
        private bool _showSetSelection;
        /// <summary>
        /// Current step of the load sequence: INIT, BUSY, READ_SET, READY or an error state. It is
        /// written from both the UI thread and the parse worker, and LoadreadXml polls it while
        /// waiting for READY.
        /// </summary>
        private XmlParserState _parserState;

        // Specific to a register file, what is the path to its file
        public string XmlFilePath { get; private set; } = ""; 
        /// <summary>
        /// Configuration folder name from GetDownloadKeyName. InitializeDeviceListItems refreshes
        /// it, and so does searchForFileInRegisterPath when RegisterFolder is still empty;
        /// readSensorSetFiles uses whatever value it holds at that moment.
        /// </summary>
        private string downloadKeyFileName = "";
        /// <summary>
        /// Folder of the running assembly; stream_config folders are looked up under it.
        /// </summary>
        readonly string projectDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        private bool _showPollingSelection;

        private bool _pollingEnabled;
        private int _pollingInterval;

        private string _pollingBtnText;
        private bool _isPollingRunning;
        private bool _isReadAllRunning;

        private ObservableCollection<DeviceItem> _setDeviceItems;

        //This list stores all the DeviceItems in the Register folder in case of a refresh
        private List<DeviceItem> _deviceItemList;
        /// <summary>
        /// The file chosen in the device box; the SelectedDevice setter starts loading from it.
        /// </summary>
        private DeviceItem _selectedDevice;
        private string _deviceNameFileName;

        // For refreshing Register List
        private bool _isRegisterFileVersionNotSupported = false;

        // For Auto stop polling feature
        private bool _isAutoStopEnabled = true;
        /// <summary>
        /// createPollingTimer creates this timer once per polling run. Each tick stops it and
        /// starts it again only at its end, so one tick's reads never overlap the next.
        /// handlePolling sets it to null when polling is switched off.
        /// </summary>
        private DispatcherTimer _timer;

        private FileSystemWatcher watcher = new FileSystemWatcher();
        /// <summary>
        /// Register file folder, built as &lt;assembly folder&gt;\Configuration\&lt;download
        /// key&gt;\Registers; for example C:\App\Configuration\KeyA\Registers for key KeyA. An
        /// empty string means the folder has not been worked out yet.
        /// </summary>
        private string RegisterFolder = "";
        // Used to store all the register addresses that have been activated
        private List<uint> changedCountList = new List<uint>();
        /// <summary>
        /// Loop flag of the auto-stop do/while in pollingTimer_Tick. It is set when the first
        /// change of a pass is seen, and cleared at the start of each pass and by cancelPolling.
        /// </summary>
        private bool restart = true;

        // Reference to MainModel
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Resolved on first use by the MainModel getter rather than in the constructor.
        /// </summary>
        private MainViewModel _mainModel;

        #endregion Properties

        #region Constructor
        /// <summary>
        /// The cast of the application's main window throws if that window is not a MainWindow.
        /// Event handlers are attached before anything can start parsing. handleSettings restores
        /// the saved view mode, and registerCommands builds every command, so the instance is ready
        /// as a binding source when this returns.
        /// </summary>
        public SensorViewModel(IXmlParser parser, IFileHandler fileHandler, ISetHandler setHandler)
        {
            _parser = parser;
            _parser.XmlHandled += _parser_XmlHandled;
            _parser.XmlDetailsHandled += _parser_XmlDetailsHandled;

            _fileHandler = fileHandler;
            _setHandler = setHandler;
            _setHandler.SensorSetDetailsHandled += _setHandler_SensorSetDetailsHandled;
            _setHandler.SensorSetHandled += _setHandler_SensorSetHandled;

            _mainWindow = (MainWindow)Application.Current.MainWindow;
            _mainModel = null;

            handleSettings();
            registerCommands();
        }

        // Used for any errors coming from the _setHandler (Reading Register Machined sets)
        private void _setHandler_SensorSetHandled(object sender, SetHandlerEventArgs e)
        {
            if (e != null && !e.IsSuccessful)
            {
                // This may be a dev/testing issue only where during the building process, the '.exe' refers to a non existent /bin folder.
                LogHelper.Instance.PrintToAppErrorLog($"SensorViewModel::_setHandler_SensorSetHandled ErrorType: {e.ErrorType} Error: {e.Error}", LogMsgType.ERROR);
            }

            // READY follows whether or not the set files were read, so a set failure still shows
            // the parsed registers, just without sets.
            setParserState(XmlParserState.READY, true);
        }

        // For storing the details of each register machined set
        private void _setHandler_SensorSetDetailsHandled(object sender, SetHandlerDetailsArgs e)
        {
            // Sets arrive one at a time. The first set to arrive also puts "Show all" at the head
            // of SetItems, and repeated names are dropped; for example, arrivals A, A, B give Show
            // all, A, B.
            if (e != null && e.Data != null)
            {
                if (!SetItems.Any())
                {
                    // If SetItems is empty the 'Show All' must first be added
                    // as the default selected set...to show all the registers from the beginning
                    SetItems.Add(new SetItem { Name = "Show all" });
                }

                // Only add a register machined set if it deosnt exist already
                if (!SetItems.Any(item => item.Name == e.Data.Name))
                {
                    SetItems.Add(e.Data);
                }
            }
            else
                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::_setHandler_SensorSetDetailsHandled > Data is NULL!", LogMsgType.DEBUG);
        }

        // For adding the sensor details (Register List under a given Register Xml file)
        private void _parser_XmlDetailsHandled(object sender, XmlSensorDetailsArgs e)
        {
            // A null event argument is only logged and adds nothing.
            if (e != null)
            {
                // Each parsed sensor is appended. READY later uses only the first one. The parser
                // runs on a worker, and the bound list changes only on the UI thread.
                Application.Current.Dispatcher.Invoke(() => SensorItems.Add(e.Data));
            }
            else
            {
                LogHelper.LogError("SensorViewModel", "_parser_XmlDetailsHandled", "XML ERROR While adding sensor details data");
            }
        }

        // For any errors coming from the _xmlParser (Reading given Register Xml file)
        private void _parser_XmlHandled(object sender, XmlReaderEventArgs e)
        {
            // Success records READ_SET without handling it. The handleParserState call that
            // readXml makes after ReadXmlFile returns acts on whatever state is current then. On
            // failure, NOT_FOUND becomes FILE_NOT_FOUND, which offers a browse; any other error
            // becomes ERROR.
            if (e != null && e.IsSuccessful)
            {
                // Successfully read XML file...so lets proceed to read the Reister Machined sets
                setParserState(XmlParserState.READ_SET);
            }
            else
            {
                LogHelper.LogError("SensorViewModel", "_xmlParser_XmlHandled", "XML ERROR While parsing data");
                setParserState(e.ErrorType == XmlReaderErrorType.NOT_FOUND ? XmlParserState.FILE_NOT_FOUND : XmlParserState.ERROR);
            }
        }

        #endregion Constructor

        #region MainWindow methods

        /// <summary>
        /// On MainWindow load, should load the Register List from the Evk Config
        /// currently loaded and apply the last used register list and
        /// do initialization based on last known state of the app before shutdown
        /// otherwise display an empty list please set evk to select register list.
        /// </summary>
        public void Init()
        {
            // Starts a load only while no sensor is loaded; once a file has been parsed, further
            // calls do nothing.
            if (!SensorItems.Any())
            {
                setParserState(XmlParserState.INIT, true);
            }
        }

        /// <summary>
        /// Blocks the caller until the load reaches READY or about 5 seconds pass. LoadreadXml
        /// contains no await, so it runs entirely on this thread, including its 100 ms sleep loop.
        /// Its task is therefore already complete when Wait is called.
        /// </summary>
        public void SetAndLoadXML(string xmlFilePath)
        {
            Task task = LoadreadXml(null, xmlFilePath, true);
            task.Wait();
        }

        #endregion MainWindow methods

        #region Public properties
        public bool IsTabSelected
        {
            get
            {
                return _isTabSelected;
            }
            set
            {
                _isTabSelected = value;
                RaisePropertyChanged("IsTabSelected");
            }
        }

        /// <summary>
        /// Computed from two lists, so it never raises its own change; refreshView and the
        /// SelectedSensorRegister setter raise it. It is true only when a sensor was parsed and at
        /// least one device is offered for the board.
        /// </summary>
        public bool IsSensorItems
        {
            get
            {
                bool isItems = SensorItems.Any() && SetDeviceItems.Any();
                return isItems;
            }
        }

        #region For version checking of Register XML file (And Not Registers is Required to Error out)

        public bool IsRegisterFileVersionNotSupported
        {
            get
            {
                return _isRegisterFileVersionNotSupported;
            }
            set
            {
                _isRegisterFileVersionNotSupported = value;
                RaisePropertyChanged("IsRegisterFileVersionNotSupported");
            }
        }

        #endregion For version checking of Register XML file (And Not Registers is Required to Error out)

        /// <summary>
        /// The getter creates an empty collection on demand without raising a change. Readers never
        /// see null, even after clearSensorData sets the field to null; the next read returns a
        /// new, empty collection.
        /// </summary>
        public ObservableCollection<SensorDetails> SensorItems
        {
            get
            {
                return _sensorItems ?? (_sensorItems = new ObservableCollection<SensorDetails>());
            }
            set
            {
                _sensorItems = value;
                RaisePropertyChanged("SensorItems");
            }
        }

        /// <summary>
        /// Besides its own change, this raises IsSensorItems and IsRegisterFileVersionNotSupported,
        /// whose views depend on which sensor is selected.
        /// </summary>
        public SensorDetails SelectedSensorRegister
        {
            get
            {
                return _selectedSensorRegister;
            }
            set
            {
                _selectedSensorRegister = value;
                RaisePropertyChanged("IsSensorItems");
                RaisePropertyChanged("SelectedSensorRegister");

                // For version checking of Register XML file
                RaisePropertyChanged("IsRegisterFileVersionNotSupported");
            }
        }

        public bool IsSensorItemsAvailable
        {
            get
            {
                return SensorItems.Any();
            }
        }

        public int SensorItemsCount
        {
            get
            {
                return SensorItems.Any() ? SensorItems.Count : 0;
            }
        }
        
        public bool OperationOngoing
        {
            get
            {
                return _operationOngoing;
            }
            set
            {
                _operationOngoing = value;
                RaisePropertyChanged("OperationOngoing");
            }
        }

        public bool ShowCancel
        {
            get
            {
                return _showCancel;
            }
            set
            {
                _showCancel = value;
                RaisePropertyChanged("ShowCancel");
            }
        }

        public bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                _cancel = value;
                RaisePropertyChanged("Cancel");
            }
        }

        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
                RaisePropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Each change is copied into the Register_editor_view_mode setting as an int. It is
        /// persisted whenever the settings are saved, as in the READ_SET step.
        /// </summary>
        public SensorViewType ViewType
        {
            get
            {
                return _viewType;
            }
            set
            {
                _viewType = value;
                if (Properties.Settings.Default.Register_editor_view_mode != (int)value)
                {
                    Properties.Settings.Default.Register_editor_view_mode = (int)value;
                }
                RaisePropertyChanged("ViewType");
            }
        }

        /// <summary>
        /// Created empty on first read, like SensorItems; assigning the same instance raises
        /// nothing.
        /// </summary>
        public ObservableCollection<SetItem> SetItems
        {
            get
            {
                if (_setItems == null)
                {
                    _setItems = new ObservableCollection<SetItem>();
                }

                return _setItems;
            }
            set
            {
                if (_setItems != value)
                {
                    _setItems = value;
                    RaisePropertyChanged("SetItems");
                }
            }
        }

        /// <summary>
        /// Active registers are recomputed only when the set actually changes, but the change
        /// notification is raised on every assignment.
        /// </summary>
        public SetItem SelectedSet
        {
            get
            {
                return _selectedSet;
            }
            set
            {
                if (_selectedSet != value)
                {
                    _selectedSet = value;

                    setActiveRegisters();
                }

                RaisePropertyChanged("SelectedSet");
            }
        }

        /// <summary>
        /// Registers of the selected sensor that belong to the selected set, in register-list
        /// order. setActiveRegisters refills it, and it stays empty for "Show all", so
        /// ChangePollingState will not start polling then. The polling tick reads only these
        /// registers.
        /// </summary>
        public List<SensorParameter> SelectedRegisterSetDetails { get; set; }

        /// <summary>
        /// Every register file found in RegisterFolder, whether or not the board uses it. It is
        /// null until InitializeDeviceListItems first runs, and initializeRefreshDeviceMenuItem
        /// treats null as the cue to scan.
        /// </summary>
        public List<DeviceItem> DeviceItemsList

        {
            get
            {
                return _deviceItemList;
            }
            set
            {
                _deviceItemList = value;
                RaisePropertyChanged("DeviceItemsList");
            }
        }

        /// <summary>
        /// Property that stores the list of register items that are parsed from the downloadKey folder in execution path
        /// </summary>
        public ObservableCollection<DeviceItem> SetDeviceItems
        {
            get
            {
                if (_setDeviceItems == null)
                {
                    _setDeviceItems = new ObservableCollection<DeviceItem>();
                }
                return _setDeviceItems;
            }
            set
            {
                if (_setDeviceItems != value)
                {
                    _setDeviceItems = value;
                    RaisePropertyChanged("SetDeviceItems");
                }
            }
        }

        /// <summary>
        /// Selecting a different, non-null device loads it. A supported file version sets
        /// XmlFilePath to the device's full path and runs INIT. An unsupported version only raises
        /// the version error and keeps what was loaded. Assigning the current device again, or
        /// null, loads nothing.
        /// </summary>
        public DeviceItem SelectedDevice
        {
            get
            {
                return _selectedDevice;
            }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    if (_selectedDevice != null)
                    {
                        // For UI TextBox display purposes
                        DeviceNameFileName = _selectedDevice.FileName;

                        // For version checking of Register XML file
                        if (_selectedDevice.RegisterFileVersionIsSupported)
                        {
                            XmlFilePath = _selectedDevice.FullPathName;
                            // For version checking of Register XML file
                            IsRegisterFileVersionNotSupported = false;
                            setParserState(XmlParserState.INIT, true);
                        }
                        else
                        {
                            setParserState(XmlParserState.REGISTER_VERSION_MISMATCH, true);
                        }
                    }
                }

                RaisePropertyChanged("SelectedDevice");
            }
        }
        
        public string DeviceNameFileName
        {
            get
            {
                return _deviceNameFileName;
            }
            set
            {
                _deviceNameFileName = value;
                RaisePropertyChanged("DeviceNameFileName");
            }
        }

        /// <summary>
        /// Turning this on selects the first set, which the set handler always makes "Show all", so
        /// every register starts active. Turning it off clears the set.
        /// </summary>
        public bool ShowSetSelection
        {
            get
            {
                return _showSetSelection;
            }
            set
            {
                _showSetSelection = value;

                if (_showSetSelection)
                {
                    SelectedSet = SetItems.Any() ? SetItems.First() : null;
                }
                else
                {
                    SelectedSet = null;
                }

                RaisePropertyChanged("ShowSetSelection");
                RaisePropertyChanged("SelectedSet");
            }
        }

        public void ComboBox_SelectionChanged()
        {
        }

        /// <summary>
        /// Any assignment, even of the same value, switches polling off first if it is running.
        /// INIT and choosing "Show all" rely on this to stop polling.
        /// </summary>
        public bool ShowPollingSelection
        {
            get
            {
                return _showPollingSelection;
            }
            set
            {
                _showPollingSelection = value;

                if (PollingEnabled) PollingEnabled = false;

                RaisePropertyChanged("ShowPollingSelection");
            }
        }

        /// <summary>
        /// Every assignment runs handlePolling, which starts or stops the timer to match the new
        /// value before the change is raised.
        /// </summary>
        public bool PollingEnabled
        {
            get
            {
                return _pollingEnabled;
            }
            set
            {
                _pollingEnabled = value;

                handlePolling();

                RaisePropertyChanged("PollingEnabled");
            }
        }

        /// <summary>
        /// Polling interval in milliseconds used by the polling timer
        /// </summary>
        public int PollingInterval
        {
            // The interval is read only when the polling timer is created, so a new value takes
            // effect the next time polling is switched on. For example, 250 gives a tick every
            // quarter second.
            get
            {
                return _pollingInterval;
            }
            set
            {
                _pollingInterval = value;

                RaisePropertyChanged("PollingInterval");
            }
        }


        public string PollingBtnText
        {
            get
            {
                return _pollingBtnText;
            }
            set
            {
                _pollingBtnText = value;
                RaisePropertyChanged("PollingBtnText");
            }
        }

        public bool IsPollingRunning
        {
            get
            {
                return _isPollingRunning;
            }
            set
            {
                _isPollingRunning = value;

                RaisePropertyChanged("IsPollingRunning");
            }
        }

        // Auto Stop Feature
        public bool IsAutoStopEnabled
        {
            get
            {
                return _isAutoStopEnabled;
            }
            set
            {
                _isAutoStopEnabled = value;

                RaisePropertyChanged("IsAutoStopEnabled");
            }
        }

        public bool IsReadAllRunning
        {
            get
            {
                return _isReadAllRunning;
            }
            set
            {
                _isReadAllRunning = value;

                RaisePropertyChanged("IsReadAllRunning");
            }
        }

        private bool _streamchanging = false;
        /// <summary>
        /// The setter ignores the value assigned and copies MainModel.StreamChanging instead.
        /// </summary>
        public bool streamchanging
        {
            get
            {
                return _streamchanging;
            }
            set
            {
                _streamchanging = MainModel.StreamChanging;
                RaisePropertyChanged("streamchanging");
            }
        }

        private bool _notFound = true;
        /// <summary>
        /// True when SetRegisterTabName found the selected device on the connected board, false
        /// when it reported NOT FOUND. Each assignment reapplies the per-register read and write
        /// flags.
        /// </summary>
        public bool NotFound
        {
            get
            {
                return _notFound;
            }
            set
            {
                _notFound = value;

                // If our Register Device is Found in the connected EVK than we should update the Write Button from Register Editor within the Register Tab...
                SetReadWriteButton();

                RaisePropertyChanged("NotFound");
            }
        }

        /// <summary>
        /// A write button needs all three conditions: device found, board connected and a ModeRW
        /// register. For example, a read-only register on a connected, found device gets
        /// IsConnected true and EnableWriteButton false. Nothing happens while no sensor is
        /// selected.
        /// </summary>
        private void SetReadWriteButton()
        {
            if (SelectedSensorRegister != null)
            {
                foreach (var parameter in SelectedSensorRegister.Registers)
                {
                    parameter.IsConnected = NotFound && IsConnected;
                    parameter.EnableWriteButton = NotFound && parameter.ModeRW && IsConnected;
                }
            }
        }

        private bool _isConnected = false;
        /// <summary>
        /// The flags are reapplied only when the connection state actually changes.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                if (value != _isConnected)
                {
                    _isConnected = value;
                    SetReadWriteButton();

                    RaisePropertyChanged("IsConnected");
                }
            }

        }

        /// <summary>
        /// Property that handles the reference to the MainModel Page
        /// </summary>
        public MainViewModel MainModel
        {
            // DataContext is read through the window's dispatcher, so this getter can be called
            // from worker threads. A non-null result is kept; while DataContext is still null,
            // each call tries again.
            get
            {
                if (_mainModel == null)
                {
                    _mainWindow.Dispatcher.Invoke(() => { _mainModel = (MainViewModel)_mainWindow.DataContext; });
                }
                return _mainModel;
            }
        }

        #endregion Public properties

        #region Commands

        /// <summary>
        /// registerCommands creates all commands during construction.
        /// </summary>
        public DelegateCommand BrowseXmlFile { get; set; }
        public DelegateCommand ParseXmlFile { get; set; }

        public DelegateCommand<SensorParameter> ReadCurrentValue { get; set; }
        public DelegateCommand<SensorParameter> WriteNewValue { get; set; }

        public DelegateCommand<string> ShowInfoDialog { get; set; }

        public DelegateCommand ReadAll { get; set; }
        public DelegateCommand WriteAll { get; set; }
        // To save all the content of the "Value" Column when radio button "Values" are selected
        public DelegateCommand SaveRegisterFile { get; set; }

        public DelegateCommand CancelOperation { get; set; }

        public DelegateCommand Load { get; set; }
        public DelegateCommand LoadStreamChange { get; set; }

        public DelegateCommand ChangePollingState { get; set; }

        // Calling this method in the constructor seemed to load offline .exe @bin and cause crashes
        public void InitializeDeviceListItems()
        {
            // Rebuilds DeviceItemsList from scratch by scanning the register folder of the
            // selected configuration; a missing folder leaves the list empty. Each file is read
            // only far enough to get its device name and version. Locked files are skipped. Files
            // that lack a version attribute, fail to parse or lack a name attribute are also
            // skipped, each with an error message.
            downloadKeyFileName = GetDownloadKeyName();

            // Recomputed on every scan, so a change of configuration is picked up here.
            RegisterFolder = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Configuration", downloadKeyFileName, "Registers");
            DeviceItemsList = new List<DeviceItem>();
            if (!Directory.Exists(RegisterFolder))
            {
                // the directory does not exist, so there are no files
                return;
            }

            DirectoryInfo d = new DirectoryInfo(RegisterFolder);
            FileInfo[] Files = d.GetFiles("*.xml");

            foreach (FileInfo file in Files)
            {
                // For storing the <device> name from the xml file
                string deviceName = ""; // Example : see <device name="LIS3DE"...

                bool registerFileVersionIsSupported = true;

                string modeToFind = "sensor";
                try
                {
                    // Locked files are skipped silently and get no entry.
                    if (MainModel.IsFileLocked(file.FullName))
                    {
                        // File is being used by another process
                        continue;
                    }

                    using (XmlReader reader = System.Xml.XmlReader.Create(file.FullName))
                    {
                        reader.MoveToContent();

                        //Reading the <str version="">  or <str structure_version=""> for Checking Register File Version

                        string fileVersion = reader.GetAttribute("version");
                        // Two header layouts are accepted: a root with "version", whose device
                        // element is <sensor>, or a root with "structure_version", whose device
                        // element is <registers>.
                        if (string.IsNullOrWhiteSpace(fileVersion))
                        {
                            fileVersion = reader.GetAttribute("structure_version");
                            modeToFind = "registers";
                        }
                        double xmlVersion = 0;

                        if (fileVersion != null)
                        {
                            // Parsing uses the invariant culture, so "1.5" reads as 1.5 on any
                            // system. Text that fails to parse leaves 0, which is checked against
                            // the supported list like any other value.
                            double.TryParse(fileVersion, NumberStyles.Any, CultureInfo.InvariantCulture, out xmlVersion);
                            // The reader sits on the root element, so project is the root, and
                            // DescendantsAndSelf also matches a root that is itself the device
                            // element. If no element matches, the file is still listed, with an
                            // empty name and marked supported.
                            XElement project = XElement.Load(reader, LoadOptions.SetBaseUri);

                            // A matching element without a name attribute throws here; the catch
                            // below then reports the file and skips it.
                            foreach (XElement item in project.DescendantsAndSelf(modeToFind))
                            {
                                // device name
                                deviceName = item.Attribute("name").Value;

                                // if its not in our supported version, mark this so
                                registerFileVersionIsSupported = Versions.supported_register_xml_versions.Contains(xmlVersion);

                                if (!registerFileVersionIsSupported)
                                {
                                    LogHelper.Instance.PrintToAppErrorLog($"SensorViewModel::initializeRefreshDeviceMenuItem >  Register file {file.Name} with version {fileVersion} is not supported in the GUI ", EvKit.SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                                    displayMessage($"Register file {file.Name} with version {fileVersion} is not supported in the GUI ", true);
                                }
                                // Only the first matching element supplies the name and the
                                // version check.
                                break;
                            }
                        }
                        else
                        {
                            // A root with neither version attribute is reported and left out of
                            // the list.
                            LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::initializeRefreshDeviceMenuItem >  Register file Format " + file.Name + " is not supported in the GUI ", LogMsgType.ERROR);
                            displayMessage("Register file Format " + file.Name + " is not supported in the GUI ", true);
                            continue;
                        }
                    }
                }

                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::initializeRefreshDeviceMenuItem >  Register file Format " + file.Name + " is not supported in the GUI ", ex, LogMsgType.ERROR);
                    displayMessage("Register file Format " + file.Name + " is not supported in the GUI ", true);
                    continue;
                }

                // Reached only for files read without error. Unsupported versions are kept, so the
                // device box can offer them and show the version error when one is chosen.
                DeviceItemsList.Add(new DeviceItem
                {
                    // Example: "LIS3DE"
                    // Incase of <device name="LIS3DE"> but this should be identical to <file name="LIS3DE.xml">...So we can remove this
                    Name = deviceName,

                    // Example: "LIS3DE.xml"
                    FileName = file.Name,

                    // Example: "C:\ProgramFiles\RoKiX.FSX\Configuration\EvkLin\Registers\LIS3DE.xml"
                    FullPathName = file.FullName,

                    RegisterFileVersionIsSupported = registerFileVersionIsSupported
                });
            }
        }

        /// <summary>
        /// Messages go to the main view model's status line; they are dropped when there is no main
        /// view model.
        /// </summary>
        private void displayMessage(string message, bool error)
        {
            if (MainModel != null)
                MainModel.changeSuccessState(message, error);
        }

        /// <summary>
        /// A public method that initializes our full list of register items on startup
        /// and repopulates the ComboBox only with items mentioned in the spec code [message from the board]});
        /// Also used in RefreshListHelper in order to peroform refresh of the ComboBBox dynamically.
        /// </summary>
        /// <param name = "deviceList" > A list version of the spec code received from the board</param>
        public void initializeRefreshDeviceMenuItem(List<string> deviceList, bool RegisterUpdate = false)
        {
            // Filters DeviceItemsList down to files whose device name appears in deviceList, using
            // an exact, case-sensitive match, then selects one. SelectedDevice is cleared first,
            // so choosing the same device as before counts as a change and reloads it through the
            // setter. The previously used register file wins by file name; otherwise the first
            // offered file is chosen, or none.
            SetDeviceItems.Clear();
            SelectedDevice = null;

            // Rebuild the device list if there is none yet or an update was requested
            if (DeviceItemsList == null | RegisterUpdate)
            {
                // RegisterUpdate forces a rescan of the folder, picking up files that were added
                // or removed.
                InitializeDeviceListItems();
            }

            // SetDeviceItems should have the list of devices whose downloadKey is in the DeviceItemsList
            foreach (DeviceItem d in DeviceItemsList)
            {
                // if deviceList contains our DeviceItemList['name']
                if (deviceList.Contains(d.Name))
                {
                    SetDeviceItems.Add(d);
                }
            }

            // Only file names are compared, so a stored path from another folder still matches;
            // for example, a saved C:\Old\ABC.xml selects the offered ABC.xml.
            bool found = SetDeviceItems.Any(x => x.FileName.Equals(Path.GetFileName(Properties.Settings.Default.PreviousRegister)));
            if (found)
            {
                SelectedDevice = SetDeviceItems.FirstOrDefault(device => device.FileName.Equals(Path.GetFileName(Properties.Settings.Default.PreviousRegister)));
            }
            else
            {
                SelectedDevice = SetDeviceItems.Any() ? SetDeviceItems.First() : null;
            }

            refreshView();
        }

        private void registerCommands()
        {
            // Shows the register's documentation text; blank text does nothing.
            ShowInfoDialog = new DelegateCommand<string>((doc) =>
            {
                if (!string.IsNullOrWhiteSpace(doc))
                {
                    NoteHandler.ShowInformationNote(doc, "Register info");
                }
            });

            // A blank browse result ends in ParseXmlFile's error note instead of a load.
            BrowseXmlFile = new DelegateCommand(() =>
            {
                XmlFilePath = _fileHandler.BrowseFile();
                ParseXmlFile.Execute();
            });

            ParseXmlFile = new DelegateCommand(() =>
            {
                // Loads through INIT, as Load does: old items are cleared and READY selects the
                // file's registers and sets.
                if (!string.IsNullOrWhiteSpace(XmlFilePath))
                    setParserState(XmlParserState.INIT, true);
                else
                    NoteHandler.ShowErrorNote("Please select XML file first!", "File error");
            });

            // OperationOngoing brackets a single read. Device errors end up in the register's
            // state rather than as exceptions.
            ReadCurrentValue = new DelegateCommand<SensorParameter>(async (item) =>
            {
                if (item != null)
                {
                    OperationOngoing = true;

                    await readRegister(item.Id, RegisterValueState.READ);

                    OperationOngoing = false;
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::ReadCurrentValue > item is empty!", LogMsgType.ERROR);
                }
            });

            // writeRegister sets and clears OperationOngoing itself for a single write. The verify
            // read then compares what the device returns with what was written. It uses
            // EditedValue as the expected byte for 8-bit registers, and the stored Bit16Value,
            // Bit24 or Bit32 for wider ones. A mismatch leaves the register in FAIL.
            WriteNewValue = new DelegateCommand<SensorParameter>(async (item) =>
            {
                if (item != null)
                {
                    bool success = await writeRegister(item);

                    // Writeall vs Write new value the "value verification" should be done for single write not writeall
                    if (success && MainModel.VerifyWriteInRegisterEditor)
                    {
                        await readRegister(item.Id, RegisterValueState.WRITE, item.EditedValue);
                    }

                    OperationOngoing = false;
                }
                else
                {
                    LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::WriteNewValue > item is empty!", LogMsgType.ERROR);
                }
            });

            // Reads every active register of the selected sensor in list order. informUI(true)
            // clears Cancel so CancelOperation can stop the loop between registers, and the first
            // register left in ERROR ends it. Streaming is paused first when the connection asks
            // for that, and resumed afterwards.
            ReadAll = new DelegateCommand(async () =>
            {
                if (!IsConnected)
                {
                    MessageBox.Show("Operation cannot be performed when status is disconnected", "Warning");
                    return;
                }

                if (!NotFound)
                {
                    MessageBox.Show("Operation cannot be performed. The board configuration does not contain the device selected in the register editor", "Warning");
                    return;
                }

                informUI(true);
                IsReadAllRunning = true;

                // Records whether this command paused streaming. Streaming is turned back on only
                // in that case, and only if nothing else has restarted it meanwhile.
                bool streamHasBeenEnabled = Connection.ConnectionInterface.disableStreamDuringRegisterReadWrite && MainModel.Streaming;
                if (streamHasBeenEnabled)
                {
                    MainModel.Streaming = false;
                }
                // Waits in 100 ms steps, with no time limit, until the main model reports that the
                // streaming switch has finished.
                while (MainModel.StreamingChanging)
                {
                    await Task.Delay(100);
                }

                foreach (var reg in SelectedSensorRegister.Registers)
                {
                    if (!Cancel && reg.IsActive)
                    {
                        await readRegister(reg.Id, RegisterValueState.READ);

                        // readRegister sets ERROR for missing data, no connection or an exception;
                        // plain reads never produce FAIL.
                        if (reg.RegisterValueState == RegisterValueState.ERROR)
                        {
                            break;
                        }
                    }
                }

                if (streamHasBeenEnabled && !MainModel.Streaming)
                {
                    MainModel.Streaming = true;
                }

                IsReadAllRunning = false;
                informUI(false);
            });

            // Writes every active read-write register and, when write verification is on, reads
            // each back. Writes pass calledFromWriteAll, so OperationOngoing is set once here
            // rather than per register. Only ERROR ends the loop; a FAIL from verification stays
            // on the register and the loop goes on.
            WriteAll = new DelegateCommand(async () =>
            {
                if (!IsConnected)
                {
                    MessageBox.Show("Operation cannot be performed when status is disconnected", "Warning");
                    return;
                }

                if (!NotFound)
                {
                    MessageBox.Show("Operation cannot be performed. The board configuration does not contain the device selected in the register editor", "Warning");
                    return;
                }

                IsReadAllRunning = true;
                informUI(true);

                bool streamHasBeenEnabled = Connection.ConnectionInterface.disableStreamDuringRegisterReadWrite && MainModel.Streaming;
                if (streamHasBeenEnabled)
                {
                    MainModel.Streaming = false;
                }
                while (MainModel.StreamingChanging)
                {
                    await Task.Delay(100);
                }

                OperationOngoing = true;

                foreach (var reg in SelectedSensorRegister.Registers)
                {
                    if (!Cancel && reg.IsActive && reg.ModeRW) await writeRegister(reg, true);

                    if (MainModel.VerifyWriteInRegisterEditor && reg.ModeRW)
                    {
                        await readRegister(reg.Id, RegisterValueState.WRITE, reg.EditedValue);
                    }

                    if (reg.RegisterValueState == RegisterValueState.ERROR)
                    {
                        break;
                    }
                }

                if (streamHasBeenEnabled && !MainModel.Streaming)
                {
                    MainModel.Streaming = true;
                }

                IsReadAllRunning = false;
                OperationOngoing = false;
                informUI(false);
            });

            LoadStreamChange = new DelegateCommand(() =>
            {
                // Builds the register file name from the current stream configuration, with "["
                // turned into "_"; for example, ABC[1 gives ABC_1.xml in RegisterFolder. Nothing
                // happens if that file does not exist.
                string streamFileName = MainModel.SensorStreamConfig.Replace("[", "_") + ".xml";
                String xmlpath_final = Path.Combine(RegisterFolder, streamFileName);

                if (File.Exists(xmlpath_final))
                {
                    XmlFilePath = xmlpath_final;

                    if (!string.IsNullOrWhiteSpace(XmlFilePath))
                    {
                        setParserState(XmlParserState.INIT, true);
                    }
                    else
                    {
                        NoteHandler.ShowErrorNote("Please select xml file first!", "File error");
                    }
                }
            });



            // The default file name is the loaded register file's name plus "_edit".
            // SaveAllRegisterToFile is started without being awaited; it reports its own errors
            // and resets the busy flags when done.
            SaveRegisterFile = new DelegateCommand(async () =>
            {
                if (!(SelectedSensorRegister != null && SelectedSensorRegister.Registers != null &&
                SelectedSensorRegister.Registers.Count > 0))
                {
                    System.Windows.MessageBox.Show("Please load register XML file first.", "RoKiX");
                    return;
                }

                var _saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                _saveFileDialog.Filter = "XML file|*.xml";
                _saveFileDialog.Title = "Save an XML file";
                _saveFileDialog.FileName = FileName + "_edit";

                if (_saveFileDialog.FileName != "" && _saveFileDialog.ShowDialog() == true)
                {
                    SaveAllRegisterToFile(Path.GetDirectoryName(_saveFileDialog.FileName), _saveFileDialog.FileName);
                }
            });

            // Only sets the flag. Loops notice it before their next register, so a read or write
            // already under way still completes.
            CancelOperation = new DelegateCommand(() =>
            {
                Cancel = true;
            });

            // A browsed file that matches an offered device is loaded through the SelectedDevice
            // setter. If it matches none, SelectedDevice becomes null, and INIT loads XmlFilePath
            // directly with the device name box blanked. Browsing the device that is already
            // selected changes nothing, so no reload happens.
            Load = new DelegateCommand(() =>
            {
                XmlFilePath = _fileHandler.BrowseFile();

                if (!string.IsNullOrWhiteSpace(XmlFilePath))
                {
                    SelectedDevice = SetDeviceItems.FirstOrDefault(device => device.FileName.Equals(Path.GetFileName(XmlFilePath)));

                    LogHelper.Instance.PrintToSystemLog($"Register XML load: {XmlFilePath}", false);
                }

                if (SelectedDevice == null)
                {
                    DeviceNameFileName = "";
                    setParserState(XmlParserState.INIT, true);
                }
            });

            ChangePollingState = new DelegateCommand(() =>
            {
                // Polling starts only with a set whose registers are in the loaded file, never
                // with "Show all" or no set.
                if (PollingEnabled || SelectedRegisterSetDetails?.Count > 0)
                    PollingEnabled = !PollingEnabled;
            });
        }

        #endregion Commands

        /// <summary>
        /// Handlers are detached first, so events the parser or set handler raise afterwards no
        /// longer reach this instance. Data is then cleared without waiting for finalizers.
        /// </summary>
        public override void Cleanup()
        {
            _parser.XmlHandled -= _parser_XmlHandled;
            _parser.XmlDetailsHandled -= _parser_XmlDetailsHandled;
            _setHandler.SensorSetDetailsHandled -= _setHandler_SensorSetDetailsHandled;
            _setHandler.SensorSetHandled -= _setHandler_SensorSetHandled;

            clearSensorData(true);
            base.Cleanup();
        }

        /// <summary>
        /// Runs on a worker but switches streaming off through the window's dispatcher, with
        /// OperationOngoing set around it; failures are logged.
        /// </summary>
        private async Task disableDataStream()
        {
            try
            {
                await Task.Run(() =>
                {
                    OperationOngoing = true;

                    _mainWindow.Dispatcher.Invoke(() =>
                    {
                        MainModel.Streaming = false;
                    });

                    OperationOngoing = false;
                });

            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::disableDataStream", ex, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Logs the faulted task's AggregateException and nothing more.
        /// </summary>
        private void OnMyAsyncMethodFailed(Task task)
        {
            var exception = task.Exception;
            LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::OnMyAsyncMethodFailed", exception, LogMsgType.ERROR);
        }

        #region State handling

        /// <summary>
        /// Without autoHandle this only records the state; whoever calls handleParserState next
        /// acts on it. values reach readXml only when INIT is handled here.
        /// </summary>
        private void setParserState(XmlParserState newState, bool autoHandle = false, Dictionary<int, object> values = null)
        {
            _parserState = newState;

            if (autoHandle)
                handleParserState(values);
        }

        // Primarily used to start the Register Writing Process
        private async void handleParserState(Dictionary<int, object> values = null)
        {
            // Runs on whatever thread called it: the UI thread for user actions, the parse worker
            // for states set while parsing. Being async void, it returns to the caller at its
            // first await, which only the INIT case reaches.
            switch (_parserState)
            {
                case XmlParserState.INIT:
                    // Switching the polling box off also stops any polling still running on the
                    // old register list.
                    ShowPollingSelection = false;

                    changeLoadingState(true);

                    // Default path, device and polling values are set once per instance.
                    // setDefaultValues sets InitializationReady at its very start, so a nested
                    // INIT started from inside it skips this step.
                    if (!InitializationReady)
                        setDefaultValues();

                    // Old items are cleared before parsing, so the parser's XmlDetailsHandled
                    // events append to an empty list. A retry after FILE_NOT_FOUND or ERROR runs
                    // on the parse worker, so the bound lists are cleared on the UI thread.
                    if (SensorItems.Any())
                    {
                        Application.Current.Dispatcher.Invoke(() => clearSensorData());
                        refreshView();
                    }

                    // BUSY is recorded but not handled here. readXml handles whatever state is
                    // current once parsing returns; BUSY is still current only if XmlHandled set
                    // nothing else.
                    setParserState(XmlParserState.BUSY);

                    await readXml(values);
                    break;

                // Reached when parsing returned with the state still BUSY; it only ends the
                // loading indicator.
                case XmlParserState.BUSY:
                    changeLoadingState(false);
                    break;

                // The path is saved as soon as the file has parsed, before any set is read, so it
                // becomes the previous register file even if reading sets then fails. The set
                // handler's SensorSetHandled event moves on to READY; a sensor without registers
                // goes straight there.
                case XmlParserState.READ_SET:
                    // Save the XMLFilePath here
                    Properties.Settings.Default.PreviousRegister = XmlFilePath;
                    Properties.Settings.Default.Save();

                    if (SensorItems.Any() && SensorItems.First().Registers.Any())
                        readSensorSetFiles(SensorItems.First().Name, XmlFilePath);
                    else
                        setParserState(XmlParserState.READY, true);
                    break;

                // Selects the first parsed sensor, which every register operation then works on; a
                // sensor without registers leaves the editor in IDLE. Showing the set box selects
                // "Show all" when sets were read, which marks every register active. FileName
                // keeps only the file name, e.g. ABC.xml from C:\R\ABC.xml, and
                // SaveAllRegisterToFile uses it.
                case XmlParserState.READY:
                    // Read file complete
                    changeLoadingState(false);
                    if (SensorItems.Any() && SensorItems.First().Registers.Any())
                    {
                        SelectedSensorRegister = SensorItems.First();
                        if (SelectedSensorRegister != null)
                        {
                            string deviceName = SelectedSensorRegister.Name;

                            // Titling the tab also sets NotFound, which enables or disables
                            // register writes.
                            SetRegisterTabName(deviceName);


                            // RegisterAccess receives this instance under the device name.
                            RegisterAccess.SetRegisterModel(deviceName, this);
                        }
                    }
                    else
                    {
                        setParserState(XmlParserState.IDLE);
                    }

                    ShowSetSelection = SetItems.Any();

                    // Save currently used register file name
                    FileName = !string.IsNullOrWhiteSpace(Path.GetFileName(XmlFilePath)) ? Path.GetFileName(XmlFilePath) : string.Empty;

                    break;

                // Asks before browsing. A new path restarts the whole load from INIT; declining
                // leaves the editor in IDLE with the old data already cleared.
                case XmlParserState.FILE_NOT_FOUND:
                    changeLoadingState(false);
                    if (NoteHandler.ShowQuestionNote("File not found. Browse file?", "Register editor"))
                    {
                        XmlFilePath = _fileHandler.BrowseFile();
                        setParserState(XmlParserState.INIT, true);
                    }
                    else
                    {
                        setParserState(XmlParserState.IDLE);
                    }

                    break;

                // The user is offered another file only when the register folder exists but is
                // empty. In every other case a parse error quietly ends in IDLE, with the error
                // already logged by _parser_XmlHandled.
                case XmlParserState.ERROR:
                    changeLoadingState(false);
                    if (Directory.Exists(RegisterFolder) && !Directory.EnumerateFileSystemEntries(RegisterFolder).Any())
                    {
                        if (NoteHandler.ShowQuestionNote("Error occured while reading register data. Select new file?", "Register editor"))
                        {
                            XmlFilePath = _fileHandler.BrowseFile();
                            setParserState(XmlParserState.INIT, true);
                        }
                        else
                        {
                            setParserState(XmlParserState.IDLE);
                        }
                    }
                    else
                    {
                        setParserState(XmlParserState.IDLE);
                    }

                    break;

                // The previously loaded registers stay as they were; the flag makes the view show
                // the unsupported-version message.
                case XmlParserState.REGISTER_VERSION_MISMATCH:
                    changeLoadingState(false);
                    IsRegisterFileVersionNotSupported = true;

                    break;
            }
        }

        /// <summary>
        /// Setting all necessary variables to finish the reading of a Register xml file
        /// </summary>
        /// <returns></returns>
        private async Task readXml(Dictionary<int, object> values = null)
        {
            try
            {
                // Runs on a worker thread. handleParserState is called after ReadXmlFile returns,
                // so states set by the parser callbacks are handled on this worker thread. READY
                // work that touches the window, such as SetRegisterTabName, therefore goes through
                // the dispatcher. In CLI mode the UI thread does not run its dispatcher, so the
                // register editor loads nothing.
                if (((App)Application.Current).options.CLI) return;
                // ReadXmlFile and the following state handling both run inside this worker. Any
                // exception from either is logged below, and the state stays where it was left.
                // The download key is worked out afresh for each parse.
                await Task.Run(() =>
                {
                    // When the Register EDitor is inited, this call gets the new XmlFilePath (from default location/or selected)
                    _parser.ReadXmlFile(XmlFilePath, values, GetDownloadKeyName());

                    handleParserState();
                });
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog($"SensorViewModel::readXml", ex, LogMsgType.ERROR);
            }
        }

        #endregion State handling

        #region Register handling

        /// <summary>
        /// Synchronous read for callers outside the editor. It waits at most 5 seconds, then
        /// returns the register's stored value whether or not the read finished. After a timeout or
        /// failure, the previous value comes back.
        /// </summary>
        public byte[] ReadRegister(SensorParameter register)
        {
            Task task = Task.Run(() => readRegister(register.Id, RegisterValueState.READ));
            task.Wait(5000);

            return register.ReadRegisterValue();
        }

        /// <summary>
        /// Reads one register of the selected sensor by Id and stores the result in it. With WRITE,
        /// it also checks the value against what was just written and changes the state to FAIL on
        /// a mismatch. An Id that is not in the list does nothing. No connection, no data or an
        /// exception ends in ERROR.
        /// </summary>
        private async Task readRegister(Guid guid, RegisterValueState newState, byte WriteValue = 0)
        {
            SensorParameter register = SelectedSensorRegister.Registers.Where(r => r.Id == guid).FirstOrDefault();
            byte[] data = null;

            try
            {
                if (register != null)
                {
                    await Task.Run(() =>
                    {
                        if (Connection.ConnectionInterface.IsConnected())
                        {

                            // The address is split into bytes by size, bit width and address
                            // endianness. A one-byte address uses the byte-address calls; longer
                            // ones use the endian-aware overload.
                            byte[] buf = ConversionHelper.convertUintRegisterAddressToByteArray(register.RegisterAddress, register.RegisterAddressSize, register.RegisterAddressBitSize, register.RegisterAddressEndian);
                            // Value width in bytes; see GetReadLength.
                            int address_read_length = GetReadLength(register.SensorValueSize);
                            if (buf.Length == 1)
                            {
                                byte register_address = buf[0];
                                // The LIN_API client replaces the normal connection only when that
                                // connection is in use and the setting allows it.
                                if (MainModel.PLinApiConnectionInUse && Properties.Settings.Default.UseEVKLinAPI)
                                    data = LIN_API.LIN_API_client.ReadRegister(SelectedSensorRegister.Name.ToUpper(), register_address, address_read_length);
                                else if (register.getSpecialBitposBool())
                                {
                                    // Registers with a special bit position read a block at an
                                    // offset from their own address. The sum is cast to byte, so
                                    // only its low 8 bits are sent; for example, 0x20 plus an
                                    // offset of 1 reads from 0x21.
                                    int calcaddress = register_address + register.getAddressToRead();
                                    int howmanyread = register.gethowManyRegisterToRead();

                                    data = Connection.ConnectionInterface.readRegister(SelectedSensorRegister.Name.ToUpper(), (byte)(calcaddress), howmanyread);
                                }
                                else
                                    data = Connection.ConnectionInterface.readRegister(SelectedSensorRegister.Name.ToUpper(), register_address, address_read_length);
                            }
                            else
                                data = Connection.ConnectionInterface.readRegister(SelectedSensorRegister.Name.ToUpper(), buf, register.RegisterAddressEndian, register.Endian, address_read_length);

                            // Null or empty data counts as an error and leaves the stored value
                            // untouched.
                            if (data != null && data.Any())
                            {
                                if (newState == RegisterValueState.WRITE)
                                {
                                    if (register.getSpecialBitposBool())
                                    {
                                        // For special bit-position registers, the expected bytes
                                        // come from ReadValue16 (2 bytes) or Bit24 (3 bytes),
                                        // reversed and passed through getSpecialByte. Only the
                                        // byte at the bit position is compared. Any other length
                                        // leaves the expected bytes at zero.
                                        int bitposition = System.Math.Abs(register.getAddressToRead());
                                        byte[] reversed = new byte[data.Length];
                                        if (data.Length == 2)
                                        {
                                            Array.Copy(register.ReadValue16, reversed, data.Length);
                                        }
                                        else if (data.Length == 3)
                                        {
                                            Array.Copy(register.Bit24, reversed, data.Length);
                                        }

                                        Array.Reverse(reversed);

                                        byte[] writinbuffer = register.getSpecialByte(reversed);

                                        if (data[bitposition] != writinbuffer[bitposition])
                                        {
                                            newState = RegisterValueState.FAIL;
                                        }
                                    }
                                    else
                                    {
                                        // The device bytes are copied and, for big-endian
                                        // registers, reversed before comparison, so Bit16Value is
                                        // left as stored. For example, a big-endian read of 12 34
                                        // is compared as 34 12. Any length other than two counts
                                        // as a failure.
                                        if (register.SensorValueSize == BitSize.BIT_16)
                                        {
                                            if (data.Length == 2)
                                            {
                                                byte[] reculcbuffer = new byte[data.Length];
                                                Array.Copy(data, reculcbuffer, data.Length);
                                                if (register.Endian == Endian.BIG_ENDIAN)
                                                    Array.Reverse(reculcbuffer);

                                                if (!ConversionHelper.byteArrayCompare(reculcbuffer, register.Bit16Value))
                                                {
                                                    newState = RegisterValueState.FAIL;
                                                }
                                            }
                                            else
                                            {
                                                newState = RegisterValueState.FAIL;
                                                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::readRegister > Invalid data length for 16 Bit registers !", LogMsgType.ERROR);
                                            }
                                        }
                                        else if (register.SensorValueSize == BitSize.BIT_24)
                                        {
                                            // 24-bit values are compared exactly as read, with no
                                            // endian adjustment.
                                            if (!ConversionHelper.byteArrayCompare(data, register.Bit24))
                                            {
                                                newState = RegisterValueState.FAIL;
                                            }
                                        }
                                        else if (register.SensorValueSize == BitSize.BIT_32)
                                        {
                                            // For 32 bits, the expected copy is reversed instead
                                            // of the data, which again leaves Bit32 unchanged.
                                            byte[] bufferForComparison = new byte[4];
                                            Array.Copy(register.Bit32, bufferForComparison, 4);
                                            if (register.Endian == Endian.BIG_ENDIAN)
                                                Array.Reverse(bufferForComparison);

                                            // The comparison of the read data with the written data , performed here...
                                            if (!ConversionHelper.byteArrayCompare(data, bufferForComparison))
                                            {
                                                newState = RegisterValueState.FAIL;
                                            }
                                        }
                                        else
                                        {
                                            // 8-bit registers, and any other width, compare only
                                            // the first byte with WriteValue, which is 0 when the
                                            // caller gives none.
                                            if (data[0] != WriteValue)
                                            {
                                                newState = RegisterValueState.FAIL;
                                            }
                                        }
                                    }
                                }

                                // The value read is stored even on FAIL, so the editor shows what
                                // the device actually holds; the state is set after the value.
                                register.SetRegisterValue(data);
                                register.SetRegisterState(newState);
                            }
                            else
                            {
                                register.SetRegisterState(RegisterValueState.ERROR);
                                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::readRegister > NO REGISTER DATA!", LogMsgType.INFO);
                            }
                        }
                        else
                        {
                            register.SetRegisterState(RegisterValueState.ERROR);
                            LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::readRegister > NOT CONNECTED", LogMsgType.INFO);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (register != null) register.SetRegisterState(RegisterValueState.ERROR);
                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::readRegister", ex, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Bytes per register value: BIT_16 is 2, BIT_24 is 3, BIT_32 and FLOAT_32 are 4, and every
        /// other width, BIT_8 included, is 1.
        /// </summary>
        private int GetReadLength(BitSize bitSize)
        {
            int read = 1;
            switch (bitSize)
            {
                case BitSize.BIT_16:
                    read = 2;
                    break;
                case BitSize.BIT_24:
                    read = 3;
                    break;
                case BitSize.BIT_32:
                case BitSize.FLOAT_32:
                    read = 4;
                    break;
                default:
                    read = 1;
                    break;
            }
            return read;
        }

        /// <summary>
        /// Write from the register editor write button by passing the particular SensorParameter selected
        /// </summary>
        /// <param name="register"></param>
        public void WriteRegister(SensorParameter register)
        {
            // Synchronous write that waits at most 5 seconds. The success flag is not passed back,
            // so callers learn the outcome only from the register's state.
            Task<bool> task = Task.Run(() => writeRegister(register));
            task.Wait(5000);
        }

        /// <summary>
        /// Writes the value of the given register to the connected device
        /// </summary>
        /// <param name="register">The register to write</param>
        /// <param name="calledFromWriteAll">When Iterating over teh Register List for the purpose of 'Write All', informUI() is also invoked after this loop
        /// hence avoiding the spammy messages for each Register activation via message board and system log</param>
        /// <returns></returns>
        private async Task<bool> writeRegister(SensorParameter register, bool calledFromWriteAll = false)
        {
            // Returns whether the connection reported success. The register is marked WRITE at the
            // start and stays so on success; a failure or an exception marks it ERROR. Success
            // also raises OnRegisterWrite. Each address length and value width takes its own
            // buffer and call, chosen below.
            bool success = false;
            try
            {
#region STREAM_MODIFICATIONS_FLAG_SETUP
                // The flag is raised before the write is tried, so it is set even if the write
                // then fails. SetRegisterTabName adds " - MODIFYING STREAM" to the tab title while
                // it is set.
                if (MainModel.Streaming)
                {
                    // set flag for the case that we are streaming and we write any register so that
                    // a data conversion model change can be performed without checking each register write individually
                    MainModel.StreamModificationsDone = true;
                }
#endregion STREAM_MODIFICATIONS_FLAG_SETUP
                await Task.Run(() =>
                {
                    if (register != null)
                    {
                        if (!calledFromWriteAll)
                        {
                            OperationOngoing = true;
                        }

                        register.SetRegisterState(RegisterValueState.WRITE);

                        byte[] buf = ConversionHelper.convertUintRegisterAddressToByteArray(register.RegisterAddress, register.RegisterAddressSize, register.RegisterAddressBitSize, register.RegisterAddressEndian);
                        if (buf.Length == 1)
                        {
                            byte register_address = buf[0];
                            if (MainModel.PLinApiConnectionInUse && Properties.Settings.Default.UseEVKLinAPI)
                            {
                                byte[] buffer = register.ReadRegisterValue();
                                success = LIN_API.LIN_API_client.WriteRegister(SelectedSensorRegister.Name.ToUpper(), register_address, buffer);
                            }
                            else if (register.SensorValueSize == BitSize.BIT_24 || register.SensorValueSize == BitSize.BIT_16)
                            {
                                // For 16- and 24-bit values, a 3-byte buffer goes through
                                // ConversionHelper.Swap16. A 16-bit write instead sends
                                // Bit16Value, reversed for big-endian registers.
                                byte[] buffer = register.ReadRegisterValue();
                                if (buffer.Length == 3)
                                    ConversionHelper.Swap16(ref buffer);
                                if (register.SensorValueSize == BitSize.BIT_16)
                                {
                                    buffer = register.Bit16Value;
                                    if (register.Endian == Endian.BIG_ENDIAN)
                                        Array.Reverse(buffer);
                                }
                                success = Connection.ConnectionInterface.writeRegister(SelectedSensorRegister.Name.ToUpper(), register_address, buffer, false);
                            }
                            else if (register.getSpecialBitposBool())
                            {
                                // Special bit pos need to read register and modifie only the necessary bits
                                uint calcaddress = register.RegisterAddress + (uint)register.getAddressToRead();
                                // Special bit-position registers write a block at the offset
                                // address, built by getSpecialByte from the value of the matching
                                // width. Lengths other than 2, 3 or 4 write nothing and count as
                                // failure.
                                int lenght = register.gethowManyRegisterToRead();
                                byte[] writebuffer = null;
                                if (lenght == 2)
                                    writebuffer = register.getSpecialByte(register.Bit16Value);
                                else if (lenght == 3)
                                    writebuffer = register.getSpecialByte(register.Bit24);
                                else if (lenght == 4)
                                    writebuffer = register.getSpecialByte(register.Bit32);

                                if (writebuffer != null)
                                    success = Connection.ConnectionInterface.writeRegister(SelectedSensorRegister.Name.ToUpper(), (byte)calcaddress, writebuffer, false);
                                else
                                    success = false;

                            }
                            else
                            {
                                // 32-bit values pass the big-endian flag to the connection. 8-bit
                                // and remaining widths write only the first byte of the stored
                                // value, or 0 if it is empty.
                                if (register.SensorValueSize == BitSize.BIT_32)
                                {
                                    byte[] buffer = register.ReadRegisterValue();
                                    success = Connection.ConnectionInterface.writeRegister(SelectedSensorRegister.Name.ToUpper(), register_address, buffer, register.Endian == Endian.BIG_ENDIAN);
                                }
                                else
                                    success = Connection.ConnectionInterface.writeRegister(SelectedSensorRegister.Name.ToUpper(), register_address, register.ReadRegisterValue().FirstOrDefault());
                            }
                        }
                        else
                        {
                            // Multi-byte addresses send the whole value, with both address and
                            // value endianness.
                            byte[] buffer = register.ReadRegisterValue();
                            success = Connection.ConnectionInterface.writeRegister(SelectedSensorRegister.Name.ToUpper(), buf, buffer, register.RegisterAddressEndian, register.Endian);
                        }

                        if (!success)
                        {
                            register.SetRegisterState(RegisterValueState.ERROR);
                            LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::writeRegister > Error occured while writing data!", LogMsgType.DEBUG);
                        }

                        else
                        {
                            // Done here for a specific feature wherein the "MainViewModel::RegisterDeviceWrite()" needs to be called
                            // auto-magically along with the passing of proper args but only if the vendor
                            // record is subscribed to the proper incoming write registers within the process registration
                            try
                            {

                                // The reported bytes come from the register's stored value fields,
                                // not from the buffer that was sent.
                                byte[] arr = new byte[0];
                                if (register.SensorValueSize == BitSize.BIT_8)
                                    arr = new byte[] { register.ReadValue };
                                else if (register.SensorValueSize == BitSize.BIT_16)
                                    arr = register.Bit16Value;
                                else if (register.SensorValueSize == BitSize.BIT_24)
                                    arr = register.Bit24;
                                else if (register.SensorValueSize == BitSize.BIT_32)
                                    arr = register.Bit32;

                                // A throwing subscriber is only logged here, so the write still
                                // returns true and the outer handler does not mark the register
                                // ERROR.
                                OnRegisterWrite?.Invoke(SelectedSensorRegister.Name.ToUpper(), register.Name, arr);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Instance.PrintToAppErrorLog($"SensorViewModel::writeRegister > Error occured while calling OnRegisterWrite delegate function: {ex.ToString()}", LogMsgType.DEBUG);
                            }
                        }

                        if (!calledFromWriteAll)
                        {
                            OperationOngoing = false;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                register.SetRegisterState(RegisterValueState.ERROR);
                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::writeRegister", ex, LogMsgType.ERROR);
            }

            return success;
        }

        /// <summary>
        /// Function to convert Register List to External xml for "Save Register File" Button
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="fileNameFormat"></param>
        /// <returns></returns>
        public async Task SaveAllRegisterToFile(string folderPath, string fileNameFormat)
        {
            // Exports the loaded registers by copying the original register file and writing each
            // register's current value into a "por" attribute. The i-th register is paired with
            // the i-th <register> element that has an address, so both must be in the same order.
            // If the file has fewer such elements, a message appears and the loop stops before
            // saving. If the original file is not found, nothing is written and no message
            // appears.
            bool locked = false;

            informUI(true);
            IsReadAllRunning = true;

            try
            {
                await Task.Run(() =>
                {
                    if (!(SelectedSensorRegister != null && SelectedSensorRegister.Registers != null &&
                            SelectedSensorRegister.Registers.Count > 0))
                    {
                        MessageBox.Show("Please load register XML file first.", "RoKiX");
                        return;
                    }

                    XmlDocument doc = new XmlDocument();

                    // The original file is looked up as Registers\<FileName>, relative to the
                    // process working directory.
                    string xmlpath_final = "Registers\\" + FileName;

                    if (File.Exists(xmlpath_final))
                    {
                        doc.Load(xmlpath_final);

                        XmlNodeList nodes = doc.SelectNodes("//register");

                        XDocument xml = XDocument.Load(xmlpath_final);

                        // only register elements that have an address
                        IEnumerable<XElement> items = xml.Descendants("register").Where(n => n.Attributes("address").FirstOrDefault() != null);

                        int index = 0;
                        locked = true;
                        // Path.Combine returns the second part unchanged when it is already a full
                        // path, as the dialog's file name is, so folderPath has no effect then. An
                        // existing file is deleted before writing.
                        string fullFilePath = Path.Combine(folderPath, string.Format(fileNameFormat));
                        if (File.Exists(fullFilePath))
                            File.Delete(fullFilePath);

                        using (StreamWriter writetext = File.CreateText(fullFilePath))
                        {
                            foreach (SensorParameter reg in SelectedSensorRegister.Registers)
                            {
                                var por = "";

                                // 16-bit values are written as the number BitConverter makes from
                                // Bit16Value in machine byte order; for example, 34 12 gives 4660
                                // on a little-endian machine. Other widths use CurrentValue.
                                if (reg.SensorValueSize == BitSize.BIT_16)
                                    por = System.BitConverter.ToUInt16(reg.Bit16Value, 0).ToString();
                                else if (reg.SensorValueSize == BitSize.BIT_8)
                                    por = reg.CurrentValue.ToString();
                                else
                                    por = reg.CurrentValue.ToString();

                                try
                                {
                                    items.ElementAt(index).SetAttributeValue("por", por);
                                }
                                catch (Exception e)
                                {
                                    LogHelper.Instance.PrintToAppErrorLog("SaveAllRegisterToFile:", e, LogMsgType.ERROR);
                                    MessageBox.Show("Error while Writing to File xml", "RoKiX");
                                    return;
                                }

                                index++;
                            }
                            xml.Save(writetext);
                            writetext.Close();
                        }
                    }
                    if (locked)
                    {
                        locked = false;
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SaveAllRegisterToFile: ", ex, LogMsgType.ERROR);
            }

            if (locked)
            {
                locked = false;
            }

            informUI(false);
            IsReadAllRunning = false;
        }

        #endregion Register handling

        #region Handlers for Streaming Change Event

        /// <summary>
        /// A Public Task<void> method that intercepts the stream change and loads approprite 
        /// register file from the registers folder. March/2023. (This routine parses the XML file immediately)
        /// </summary>
        /// <param name="por"></param>
        /// <param name="xmlFileName"></param>
        /// <returns></returns>
        public async Task LoadreadXml(Dictionary<int, object> por, string xmlFileName, bool waitUntilReady=false)
        {
            // Starts a load of the given file, with optional values passed on to the parser, and
            // can wait for READY. The method has no await, so it runs synchronously on the
            // caller's thread, and the wait blocks for at most 50 sleeps of 100 ms. Any state
            // other than READY, such as IDLE after an error, keeps it waiting the full 5 seconds.
            try
            {
                // An empty name skips loading but still refreshes the view; a whitespace-only name
                // passes this check and ends in the error note.
                if (xmlFileName != "")
                {
                    XmlFilePath = xmlFileName;
                    if (!string.IsNullOrWhiteSpace(XmlFilePath))
                    {
                        setParserState(XmlParserState.INIT, true, por);
                    }
                    else
                    {
                        NoteHandler.ShowErrorNote("Please select xml file first!", "File error");
                    }
                }

                refreshView();

                if(waitUntilReady)
                {
                    for(int i=0; i<50; i++)
                    {
                        if(_parserState==XmlParserState.READY)
                        { 
                            break; 
                        }

                        System.Threading.Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog($"LoadreadXml::readXml key ", ex, LogMsgType.ERROR);
            }
        }

        #endregion Handlers for Streaming Change Event


        #region Utility methods fherefor

        /// <summary>
        /// Raises the computed properties whose changes the view cannot detect by itself.
        /// </summary>
        private void refreshView()
        {
            RaisePropertyChanged("IsSensorItems");

            // For version checking of Register XML file
            RaisePropertyChanged("IsRegisterFileVersionNotSupported");
        }

        /// <summary>
        /// Chooses the starting file when none is set: the previous register file if it still
        /// exists, otherwise the first XML of the register folder as Registers\&lt;name&gt;. It
        /// then selects a device and resets the polling values. InitializationReady is set first,
        /// because selecting a device here can start a nested INIT.
        /// </summary>
        private void setDefaultValues()
        {
            InitializationReady = true;
            string previousRegisterDir = "";

            if (XmlFilePath == "")
            {
                if (Properties.Settings.Default.PreviousRegister == "")
                {
                    // If the folder holds no XML file, the name is empty and the path is just
                    // Registers.
                    string srcPath = Path.Combine("Registers", searchForFileInRegisterPath());

                    XmlFilePath = srcPath;
                    previousRegisterDir = XmlFilePath;
                }
                else
                {
                    // Simple file existence check...
                    if (File.Exists(Properties.Settings.Default.PreviousRegister))
                    {
                        XmlFilePath = Properties.Settings.Default.PreviousRegister;
                        previousRegisterDir = XmlFilePath;
                    }
                    else
                    {
                        string srcPath = Path.Combine("Registers", searchForFileInRegisterPath());

                        XmlFilePath = srcPath;
                    }
                }
            }
            else
            {
                previousRegisterDir = Properties.Settings.Default.PreviousRegister;
            }

            // Only the bare file name is checked, relative to the working directory. If it exists
            // there, the matching offered device is selected; otherwise the first offered device
            // is. Either assignment starts that device's load through the SelectedDevice setter.
            if (File.Exists(Path.GetFileName(previousRegisterDir)))
            {
                SelectedDevice = SetDeviceItems.FirstOrDefault(device => device.FileName.Equals(Path.GetFileName(previousRegisterDir)));

            }
            else if (_setDeviceItems != null)
            {
                SelectedDevice = SetDeviceItems.FirstOrDefault();
            }

            // Polling restarts from the saved default interval in the stopped state.
            PollingInterval = Properties.Settings.Default.DefaultPollingInterval;

            PollingBtnText = _pollingStartText;
            IsPollingRunning = false;

            IsReadAllRunning = false;
        }

        /// <summary>
        /// Private function implemented when user does not select any
        /// device from the combo box menu but wants to run the app.
        /// Then we set the first file we find in the dir path
        /// </summary>
        /// <returns></returns>
        private string searchForFileInRegisterPath()
        {
            // Returns the first XML file name in the register folder, in the order the file system
            // lists them, or an empty string if the folder is missing or empty. RegisterFolder is
            // worked out first if it is still unset.
            if (RegisterFolder.Equals(""))
            {
                downloadKeyFileName = GetDownloadKeyName();

                RegisterFolder = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Configuration", downloadKeyFileName, "Registers");
            }

            DirectoryInfo d = new DirectoryInfo(RegisterFolder);
            string ret = "";
            if (d.Exists)
            {
                FileInfo[] Files = d.GetFiles("*.xml");
                foreach (FileInfo file in Files)
                {
                    ret = file.Name;
                    break;
                }
            }
            return ret;
        }


        public void changeLoadingState(bool state = false)
        {
            LoadingOngoing = state;
        }

        /// <summary>
        /// Empties and drops every loaded list so the next load starts from nothing. The selected
        /// sensor's registers, the sensor list and the set list are cleared and their fields set to
        /// null; their getters later replace them with new collections. Clearing SelectedSet also
        /// empties SelectedRegisterSetDetails. A full garbage collection follows, which does not
        /// wait for finalizers when the app is closing.
        /// </summary>
        private void clearSensorData(bool appClosing = false)
        {
            if (SelectedSensorRegister != null)
            {
                SelectedSensorRegister.Registers.Clear();
                SelectedSensorRegister = null;
            }
            if (SensorItems.Any())
                SensorItems.Clear();
            SensorItems = null;

            if (SetItems.Any())
                SetItems.Clear();
            SelectedSet = null;
            SetItems = null;
            if (SelectedRegisterSetDetails != null)
            {
                SelectedRegisterSetDetails.Clear();
            }

            // Call the garbage collector to collect all disposed objects
            GC.Collect();

            // if you are on a task/BG thread and want control over when the finalizer thread finishes,
            // call GC.WaitForPendingFinalizers() after GC.Collect()
            if (!appClosing) 
                GC.WaitForPendingFinalizers();

        }

        #region FileWatcher Handlers for the Register Path Changed Event
        /// <summary>
        /// Event raising is paused while a change is handled and always turned back on in finally,
        /// even if handling throws.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                // Stop watching for more changes while we deal with this one.
                watcher.EnableRaisingEvents = false;

                if (SensorItems.Any() && SensorItems.First().Registers.Any())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (SensorItems.Any())
                        {
                        }
                    });
                }
            }
            finally
            {
                watcher.EnableRaisingEvents = true;
            }
        }

        // Define a Create event handler. Unused...
        private static void OnCreated(object source, FileSystemEventArgs e)
        {
        }

        // Define a Delete event handler. Unused...
        private static void OnDeleted(object source, FileSystemEventArgs e)
        {
        }

        // Define a Rename event handler. Unused...
        private static void OnRenamed(object source, RenamedEventArgs e)
        {
        }
        #endregion FileWatcher Handlers for the Register Path Changed Event

        /// <summary>
        /// Starting sets Cancel false and OperationOngoing true; finishing sets Cancel true and
        /// OperationOngoing false. Polling passes showCancel false so the cancel button is left as
        /// it is. Because Cancel stays true after finishing, every bulk operation must start
        /// through informUI(true) for its loop to run.
        /// </summary>
        private void informUI(bool start, bool showCancel = true)
        {
            Cancel = !start;
            if (showCancel) ShowCancel = start;
            OperationOngoing = start;
        }

        // Loads settings from previous session of app
        private void handleSettings()
        {
            // The saved int is cast to SensorViewType; the ViewType setter writes it back only if
            // it differs.
            ViewType = (SensorViewType)Properties.Settings.Default.Register_editor_view_mode;
        }

        /// <summary>
        /// Configuration name without folder or extension, minus a trailing "-reader". For example,
        /// C:\cfg\KeyA-reader.xml gives KeyA, and KeyA.xml also gives KeyA. With no selected
        /// configuration the result is an empty string.
        /// </summary>
        public string GetDownloadKeyName()
        {
            string downloadKey = string.Empty;

            string Keyword = "-reader";

            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.Selected_Configuration))
            {
                downloadKey = Path.GetFileNameWithoutExtension(Properties.Settings.Default.Selected_Configuration);
                if (downloadKey.EndsWith(Keyword))
                {
                    downloadKey = downloadKey.Substring(0, downloadKey.Length - Keyword.Length);
                }
            }

            return downloadKey;
        }

        /// <summary>
        /// Sets are read only when &lt;assembly folder&gt;\Configuration\&lt;download
        /// key&gt;\stream_config exists. The set handler then reports each set, and completion,
        /// through its events.
        /// </summary>
        private void readSensorSetFiles(string sensorName, string _xmlFilePath)
        {
            string path = Path.Combine(projectDirectory, "Configuration", downloadKeyFileName, "stream_config");

            if (Directory.Exists(path))
            {
                _setHandler.ReadSensorSetFile(sensorName, path, _xmlFilePath);
            }
        }

        /// <summary>
        /// Marks which registers of the selected sensor are active for the selected set, and
        /// collects them. "Show all" activates every register, hides polling and leaves the list
        /// empty. Any other set activates a register when the set holds one at the same address;
        /// e.g. set addresses 0x20 and 0x22 over registers 0x20, 0x21, 0x22 give a list of 0x20 and
        /// 0x22, with 0x21 inactive. With no set or no sensor, the list is just emptied.
        /// </summary>
        private void setActiveRegisters()
        {
            if (SelectedRegisterSetDetails != null && SelectedRegisterSetDetails.Count > 0)
            {
                SelectedRegisterSetDetails.Clear();
            }

            if (SelectedRegisterSetDetails == null)
            {
                SelectedRegisterSetDetails = new List<SensorParameter>();
            }

            if (SelectedSensorRegister != null && _selectedSet != null)
            {
                bool showAll = _selectedSet != null && _selectedSet.Name.Equals("Show all") ? true : false;

                // When all registers are shown, the [ShowPollingSelection is False] and setting up the gui
                // to items to event handling appropriately.
                ShowPollingSelection = !showAll;

                if (showAll)
                {
                    foreach (SensorParameter reg in SelectedSensorRegister.Registers)
                    {
                        reg.IsActive = true;
                    }
                }
                else
                {
                    foreach (SensorParameter reg in SelectedSensorRegister.Registers)
                    {
                        SensorParameter regItem = reg;

                        regItem.IsActive = _selectedSet.Registers.Where(s => s.RegisterAddress.Equals(reg.RegisterAddress)).FirstOrDefault() != null;

                        if (reg.IsActive)
                        {
                            SelectedRegisterSetDetails.Add(reg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Titles the register tab from the device name and sets NotFound from whether the
        /// connection knows that device. It runs on the UI thread through the dispatcher, so the
        /// parse worker can call it. For example, ABC unknown to the board gives "ABC - NOT FOUND"
        /// and disables writes; a known ABC with stream changes flagged gives "ABC - MODIFYING
        /// STREAM".
        /// </summary>
        public void SetRegisterTabName(string name)
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        LayoutAnchorable anchorable = (LayoutAnchorable)_mainWindow.FindName("RegisterTab");

                        string name_ = Connection.ConnectionInterface.GetDeviceNameIdentifier(name.ToUpper().Trim());

                        string new_name = "";
                        if (name_ != null)
                        {
                            new_name = $"{name}";

                            if (MainModel.StreamModificationsDone)
                            {
                                new_name += " - MODIFYING STREAM";
                            }

                            NotFound = true;
                        }
                        else
                        {
                            new_name = $"{name} - NOT FOUND";

                            NotFound = false;
                        }

                        anchorable.Title = new_name;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::SetRegisterTabName", ex, LogMsgType.ERROR);
                    }
                });
            }
        }

        #endregion Utility methods for the above

        #region Polling
        /// <summary>
        /// Starting clears Cancel without touching the cancel button and pauses streaming if the
        /// connection asks for that. It checks that the set's final register address exists in the
        /// sensor, only logging if it does not, and starts the timer. Stopping sets Cancel and
        /// stops and drops the timer, so the next start builds a fresh one with the current
        /// interval.
        /// </summary>
        private void handlePolling()
        {
            informUI(PollingEnabled, false);

            if (PollingEnabled)
            {
                bool streamHasBeenEnabled = Connection.ConnectionInterface.disableStreamDuringRegisterReadWrite && MainModel.Streaming;
                if (streamHasBeenEnabled)
                {
                    MainModel.Streaming = false;
                }

                PollingBtnText = _pollingStopText;

                // set last register
                int Lastcount = _selectedSet.Registers.Count;
                uint fAdd = _selectedSet.Registers.ElementAtOrDefault(Lastcount - 1).FinalRegisterAddress;

                // Only if the last register has a final address, we can search for it
                if (fAdd != 0xFFFFFFFF)
                {
                    SensorParameter registerItem = SelectedSensorRegister.Registers.Where(r => r.RegisterAddress == fAdd).FirstOrDefault();

                    if (registerItem == null)
                    {
                        LogHelper.Instance.PrintToAppErrorLog($"SensorViewModel::handlePolling: The last address ({fAdd}) of the register set ({_selectedSet.Name}) doesnt exist", LogMsgType.ERROR);
                    }
                }

                // Create Single Polling Task Timer
                createPollingTimer();
            }
            else
            {
                PollingBtnText = _pollingStartText;

                if (_timer != null && _timer.IsEnabled)
                    _timer.Stop();

                _timer = null;
                IsPollingRunning = false;
            }
        }
        #endregion Polling


        #region Auto Stop Polling feature

        /// <summary>
        /// Creates the timer only when none exists, with its interval in milliseconds from
        /// _pollingInterval; for example, 500 gives a tick every half second. A negative interval
        /// makes DispatcherTimer throw, which is logged and leaves the timer stopped.
        /// </summary>
        private void createPollingTimer()
        {
            try
            {
                if (_timer == null)
                {
                    _timer = new DispatcherTimer();

                    _timer.Interval = new TimeSpan(0, 0, 0, 0, _pollingInterval);
                    _timer.Tick += pollingTimer_Tick;
                }

                _timer.Start();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::createPollingTimer", ex, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Runs on the UI thread for each tick. The timer is stopped while the tick works and
        /// started again at the end only if polling is still on, because cancelPolling sets _timer
        /// to null through handlePolling.
        /// </summary>
        private async void pollingTimer_Tick(object sender, EventArgs e)
        {
            IsPollingRunning = true;
            changedCountList.Clear();
            // The end of a pass is the set's final register address when the last set register has
            // one, otherwise the address of the last active register. 0xFFFFFFFF means the set
            // names no final register.
            uint lastRegisterInt = _selectedSet.Registers.LastOrDefault().FinalRegisterAddress;
            uint finalRegister = SelectedRegisterSetDetails.LastOrDefault().RegisterAddress;
            uint lastRegister = 0;
            bool isLastRegisterExist = lastRegisterInt == 0xFFFFFFFF ? false : true;
            if (isLastRegisterExist)
            {
                lastRegister = lastRegisterInt;
            }
            _timer.Stop();

            #region Auto Stop Feature
            // This is for AUto Stop ...
            if (IsAutoStopEnabled)
            {
                // Autostopfeature should Reset the Register State (Unchanged,Unread and Changed)
                foreach (var reg in SelectedRegisterSetDetails)
                {
                    reg.SetRegisterState(RegisterValueState.UNCHANGED);
                }

                // Auto-stop runs passes over the set's registers. A first change ends the pass at
                // once and starts a new one, in which that register is skipped; once any change is
                // recorded, reaching the end register stops polling. Example without a final
                // register, set A, B, C: pass 1 reads A unchanged and B changed, then restarts;
                // pass 2 reads A, skips B, reads C and stops polling there.
                do
                {
                    await Task.Run(async () =>
                    {
                        restart = false;
                        foreach (var reg in SelectedRegisterSetDetails)
                        {
                            if (!Cancel)
                            {
                                SensorParameter register = SelectedSensorRegister.Registers.Where(r => r.Id == reg.Id).FirstOrDefault();
                                try
                                {
                                    if (register != null)
                                    {
                                        // The register that changed first is not read again, neither is the last register before anything changed
                                        bool registerMustBeRead = true;
                                        // Example with final register D in set A, B, C, D: in a
                                        // pass where nothing has changed, D is not read. That pass
                                        // ends without stopping, and the next tick starts over.
                                        if (!isLastRegisterExist)
                                        {
                                            if (changedCountList.Count == 1 && changedCountList.First() == reg.RegisterAddress)
                                            {
                                                registerMustBeRead = false;
                                            }
                                        }
                                        else
                                        {
                                            if (reg.RegisterAddress != lastRegister || reg.RegisterAddress == lastRegister && changedCountList.Count > 0)
                                            {
                                                if (changedCountList.Count == 1 && changedCountList.First() == reg.RegisterAddress)
                                                {
                                                    registerMustBeRead = false;
                                                }
                                            }
                                            else
                                            {
                                                registerMustBeRead = false;
                                            }
                                        }

                                        if (registerMustBeRead)
                                        {
                                            // doNotClearChanged keeps a register in CHANGED for
                                            // the rest of the tick, even if a later read matches.
                                            await pollReadRegister(reg.Id, true);

                                            if (register.RegisterValueState == RegisterValueState.CHANGED)
                                            {
                                                changedCountList.Add(reg.RegisterAddress);
                                                if (changedCountList.Count == 1)
                                                {
                                                    restart = true;
                                                    break;
                                                }
                                            }

                                            else if (register.RegisterValueState == RegisterValueState.ERROR)
                                            {
                                                register.SetRegisterState(RegisterValueState.ERROR);
                                                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::createPollingTimer > NO REGISTER DATA!", LogMsgType.INFO);
                                                cancelPolling();
                                                break;
                                            }
                                        }

                                        // Polling stops once the end register is passed after a
                                        // change, whether or not the end register itself was read.
                                        uint endOfTheRegisters = !isLastRegisterExist ? finalRegister : lastRegister;
                                        if (changedCountList.Count > 0 && reg.RegisterAddress.Equals(endOfTheRegisters))
                                        {
                                            cancelPolling();
                                            break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (register != null) register.SetRegisterState(RegisterValueState.ERROR);
                                    LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::createPollingTimer", ex, LogMsgType.ERROR);
                                }
                            }
                        }
                    });

                    IsPollingRunning = false;

                } while (restart);
            }
            // Auto Stop Polling is OFF
            else
            {
                // Without auto-stop, each tick reads every active set register once; the first
                // ERROR, or a disconnect, switches polling off.
                foreach (var reg in SelectedRegisterSetDetails)
                {
                    if (!Cancel && reg.IsActive) await pollReadRegister(reg.Id);
                    if (reg.RegisterValueState == RegisterValueState.ERROR)
                    {
                        cancelPolling();
                        break;
                    }
                }

                IsPollingRunning = false;
            }
            #endregion Auto Stop Feature
            //Device is disconnected
            if (!IsConnected)
            {
                cancelPolling();
            }

            if (_timer != null) _timer.Start();
        }

        /// <summary>
        /// Turning PollingEnabled off stops and drops the timer via handlePolling. Cancel makes the
        /// registers left in the current pass skip their read, and restart false ends the auto-stop
        /// loop after this pass.
        /// </summary>
        private void cancelPolling()
        {
            PollingEnabled = false;
            Cancel = true;
            changedCountList.Clear();
            restart = false;
        }

        /// <summary>
        /// Reads one register for polling and marks it CHANGED or UNCHANGED. The change test runs
        /// before the new value is stored, so it compares against the previous reading. With
        /// doNotClearChanged, a register already CHANGED keeps that state when its value holds
        /// steady. No data marks ERROR, which both polling modes turn into a stop.
        /// </summary>
        private async Task pollReadRegister(Guid guid, bool doNotClearChanged = false)
        {
            SensorParameter register = SelectedSensorRegister.Registers.Where(r => r.Id == guid).FirstOrDefault();
            try
            {
                if (register != null)
                {
                    await Task.Run(() =>
                    {
                        int valueByteCount = 0;
                        // Value width in bytes; widths not listed give 0.
                        if (register.SensorValueSize.Equals(BitSize.BIT_8)) valueByteCount = 1;
                        if (register.SensorValueSize.Equals(BitSize.BIT_16)) valueByteCount = 2;
                        if (register.SensorValueSize.Equals(BitSize.BIT_24)) valueByteCount = 3;
                        if (register.SensorValueSize.Equals(BitSize.BIT_32)) valueByteCount = 4;
                        if (register.SensorValueSize.Equals(BitSize.FLOAT_32)) valueByteCount = 4;

                        byte[] data = new byte[1];
                        byte[] buf = ConversionHelper.convertUintRegisterAddressToByteArray(register.RegisterAddress, valueByteCount, register.RegisterAddressBitSize, register.RegisterAddressEndian);
                        if (buf.Length == 1)
                        {
                            data = Connection.ConnectionInterface.readRegister(SelectedSensorRegister.Name.ToUpper(), buf[0], valueByteCount);
                        }
                        else
                            data = Connection.ConnectionInterface.readRegister(SelectedSensorRegister.Name.ToUpper(), buf, register.RegisterAddressEndian, register.Endian, valueByteCount);
                        if (data != null && data.Any())
                        {
                            if (register.CheckIfValueChanged(data))
                            {
                                register.SetRegisterState(RegisterValueState.CHANGED);
                            }
                            else
                            {
                                if (!doNotClearChanged || !(register.RegisterValueState == RegisterValueState.CHANGED))
                                {
                                    register.SetRegisterState(RegisterValueState.UNCHANGED);
                                }
                            }
                            register.SetRegisterValue(data);
                        }
                        else
                        {
                            register.SetRegisterState(RegisterValueState.ERROR);
                            LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::pollReadRegister > NO REGISTER DATA!", LogMsgType.INFO);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (register != null) register.SetRegisterState(RegisterValueState.ERROR);
                LogHelper.Instance.PrintToAppErrorLog("SensorViewModel::pollReadRegister", ex, LogMsgType.ERROR);
            }
        }

        #endregion Auto Stop Polling feature
    }
}
