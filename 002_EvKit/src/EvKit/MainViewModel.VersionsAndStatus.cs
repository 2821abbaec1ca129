/*
 * Exposes version, connection-state and popup flags to data-bound views, and drives popups, status
 * bar items, notifications and file dialogs through the main window's dispatcher. Most setters
 * store a field and raise PropertyChanged. The popup setters pair a requested "visible" field with
 * a private "shown" field so that each popup is opened or closed only once per change. EVKState
 * turns one state value into three EVK flags and, on Ready, configures the board and may start
 * streaming. The product-family change and automatic update paths check for new configurations and
 * registers, check compatibility, download, and then refresh the board and register lists on the
 * UI thread, with shared flags and task fields keeping runs from overlapping.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using OxyPlot;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.Reflection;
using Notifications.Wpf;

using EvKit.ViewModel;
using Connection;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        // Reset popup
        public bool ResetWindowVisible
        {
            get
            {
                return resetWindowVisible;
            }
            set
            {
                // Returning on an unchanged value avoids repeated show or close calls and
                // redundant change notifications.
                if (resetWindowVisible == value)
                {
                    return;
                }

                resetWindowVisible = value;

                // The popup opens only when ResetWindowEnabled is also true. A visible request
                // while it is disabled falls into the else branch, which closes a popup that is
                // already shown.
                if (value && ResetWindowEnabled)
                {
                    if (!resetWindowShown)
                    {
                        // resetWindowShown is set before the show call, so the popup is opened at
                        // most once until a close clears the flag. Dispatcher.Invoke blocks the
                        // calling thread until the UI thread has run the delegate, so this setter
                        // can be called from a background thread.
                        resetWindowShown = true;
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                                {
                                    myMainWindow.ShowResetPopup();
                                }));
                    }
                }
                else
                {
                    if (resetWindowShown)
                    {
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                                {
                                    myMainWindow.CloseResetPopup();
                                }));

                        // The flag is cleared only after the close call has returned on the UI
                        // thread, so a later visible request can reopen the popup.
                        resetWindowShown = false;
                    }
                }

                RaisePropertyChanged("ResetWindowVisible");
            }
        }

        public bool ResetWindowEnabled
        {
            get
            {
                return resetWindowEnabled;
            }
            set
            {
                resetWindowEnabled = value;
                RaisePropertyChanged("ResetWindowEnabled");
            }
        }

        // Connection/Version popup
        public bool VersionWindowVisible
        {
            get
            {
                return versionWindowVisible;
            }
            set
            {
                // There is no equality check here, so setting the same value again still raises
                // PropertyChanged. versionWindowShown still keeps the popup from being opened
                // twice or closed when it is not open.
                versionWindowVisible = value;

                // The gating is the same as for the reset popup. A true value while
                // VersionWindowEnabled is false takes the close branch.
                if (value && VersionWindowEnabled)
                {
                    if (!versionWindowShown)
                    {
                        versionWindowShown = true;
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                                {
                                    myMainWindow.ShowVersionPopup();
                                }));
                    }
                }
                else
                {
                    if (versionWindowShown)
                    {
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                                {
                                    myMainWindow.CloseVersionPopup();
                                }));

                        versionWindowShown = false;
                    }
                }

                RaisePropertyChanged("VersionWindowVisible");
            }
        }

        public bool ProtocolVersionMismatch
        {
            get
            {
                return protocolVersionMismatch;
            }
            set
            {
                protocolVersionMismatch = value;
                RaisePropertyChanged("ProtocolVersionMismatch");
            }
        }

        public string ProtocolVersion
        {
            get
            {
                return protocolVersion;
            }
            set
            {
                protocolVersion = value;
                RaisePropertyChanged("ProtocolVersion");
            }
        }

        public string BoardId
        {
            get
            {
                return boardId;
            }
            set
            {
                boardId = value;
                this.RaisePropertyChanged("BoardId");
                // The board flag is recomputed from a string comparison with "10" each time
                // BoardId is set. Any other id, including null, stores false.
                this.CY8CKIT059BoardInUse = boardId == "10";
            }
        }

        public bool CY8CKIT059BoardInUse
        {
            get
            {
                // The stored flag is combined with the live connection type and disconnect state.
                // The getter reads false whenever the connection is not USB or EVKDisconnected is
                // true, even if the stored flag is true. This is why EVKState raises a change for
                // this property as well.
                return (this.Connection == ConnectionType.USB) && !EVKDisconnected && cypressBoardInUse;
            }

            set
            {
                cypressBoardInUse = value;
                this.RaisePropertyChanged("CY8CKIT059BoardInUse");
            }
        }


        public bool FirmwareProgrammerFound
        {
            // This is evaluated against the file system on every read, and no change notification
            // is raised for it. Bindings see a new value only when they re-read it for another
            // reason.
            get => File.Exists(firmwareProgrammerPath);
        }

        public bool ProgrammingFirmware
        {
            get
            {
                return programmingFirmware;
            }
            set
            {
                programmingFirmware = value;
                RaisePropertyChanged("ProgrammingFirmware");
                // ConnectionStatus is notified as well, so bindings on it re-read it when
                // programming starts or stops.
                RaisePropertyChanged("ConnectionStatus");
            }
        }

        public string FirmwarePatch
        {
            get
            {
                return firmwarePatch;
            }
            set
            {
                firmwarePatch = value;
                RaisePropertyChanged("FirmwarePatch");
            }
        }

        public string FirmwareRelInfo
        {
            get
            {
                return firmwareRelInfo;
            }
            set
            {
                firmwareRelInfo = value;
                RaisePropertyChanged("FirmwareRelInfo");
            }
        }

        public string DeviceMatchBoardId
        {
            get
            {
                return deviceMatchBoardId;
            }
            set
            {
                deviceMatchBoardId = value;
                RaisePropertyChanged("DeviceMatchBoardId");
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return firmwareVersion;
            }
            set
            {
                firmwareVersion = value;
                RaisePropertyChanged("FirmwareVersion");
            }
        }

        public string DeviceUIDVersion
        {
            get
            {
                return deviceUIDVersion;
            }
            set
            {
                deviceUIDVersion = value;
                RaisePropertyChanged("DeviceUIDVersion");
            }
        }
        public string FirmwareBuildTime
        {
            get
            {
                return firmwareBuildTime;
            }
            set
            {
                firmwareBuildTime = value;
                RaisePropertyChanged("FirmwareBuildTime");
            }
        }

        public bool FirmwareIsDevelopmentBuild
        {
            get
            {
                return firmwareIsDevelopmentBuild;
            }
            set
            {
                firmwareIsDevelopmentBuild = value;
                RaisePropertyChanged("FirmwareIsDevelopmentBuild");
            }
        }

        public bool VersionWindowEnabled
        {
            get
            {
                return versionWindowEnabled;
            }
            set
            {
                versionWindowEnabled = value;
                RaisePropertyChanged("VersionWindowEnabled");
            }
        }

        // NoDataAvailableWindow
        public bool NoDataWindowVisible
        {
            get
            {
                return noDataWindowVisible;
            }
            set
            {
                // Unchanged values return early, as in the reset popup. Unlike the other two
                // popups there is no enabled flag, so any true value opens it.
                if (noDataWindowVisible == value)
                {
                    return;
                }

                noDataWindowVisible = value;

                if (value)
                {
                    if (!noDataWindowShown)
                    {
                        // The shown flag is set before the blocking Invoke, so the popup is opened
                        // only once per false-to-true change.
                        noDataWindowShown = true;
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                        {
                            myMainWindow.ShowNoDataPopup();
                        }));
                    }
                }
                else
                {
                    if (noDataWindowShown)
                    {
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                        {
                            myMainWindow.CloseNoDataPopup();
                        }));

                        noDataWindowShown = false;
                    }
                }

                RaisePropertyChanged("NoDataWindowVisible");
            }
        }

        public bool RawDataInUse
        {
            get
            {
                return rawDataInUse;
            }
            set
            {
                rawDataInUse = value;
                // Plot titles are updated before any redraw. When not streaming,
                // InvalidatePlot(false) asks OxyPlot to redraw without re-reading series data.
                // While streaming, no explicit invalidate is issued here.
                this.updatePlotterTitles(false);
                if (!Streaming)
                {
                    this.PlotModel.InvalidatePlot(false);
                }
                RaisePropertyChanged("RawDataInUse");
            }
        }

        public PlotterAxisType PlotterXAxisType
        {
            get
            {
                return plotterXAxisType;
            }
            set
            {
                plotterXAxisType = value;

                // Only the chosen bottom axis is added, and only if it is absent; the other one is
                // removed if present. Repeated sets of Linear or Logarithmic therefore leave
                // exactly one of the two axes in the collection. Any other value leaves the axes
                // as they are.
                if (plotterXAxisType == PlotterAxisType.Linear)
                {
                    if (!PlotModel.Axes.Contains(plotterAxisBottomLinear))
                    {
                        PlotModel.Axes.Add(plotterAxisBottomLinear);
                    }

                    if (PlotModel.Axes.Contains(plotterAxisBottomLogarithmic))
                    {
                        PlotModel.Axes.Remove(plotterAxisBottomLogarithmic);
                    }
                }
                else if (plotterXAxisType == PlotterAxisType.Logarithmic)
                {
                    if (!PlotModel.Axes.Contains(plotterAxisBottomLogarithmic))
                    {
                        PlotModel.Axes.Add(plotterAxisBottomLogarithmic);
                    }

                    if (PlotModel.Axes.Contains(plotterAxisBottomLinear))
                    {
                        PlotModel.Axes.Remove(plotterAxisBottomLinear);
                    }
                }

                RaisePropertyChanged("PlotterXAxisType");
                // FFT axis configuration runs after the swap, so it acts on the bottom axis now in
                // the model.
                if (FFTPlotterInUse)
                {
                    ConfigureBottomAxisForFFT();
                }


                //The line below resets user zoom from the plot
                plotterAxisBottom.Reset();
                // PlotModel is notified so that bound plot views pick up the changed axis
                // collection. RefreshPlot(true) then redraws.
                RaisePropertyChanged("PlotModel");
                RefreshPlot(true);
            }
        }

        public PlotterAxisType PlotterYAxisType
        {
            get
            {
                return plotterYAxisType;
            }
            set
            {
                plotterYAxisType = value;

                // Fixed FFT Y limits are applied only when autoscaling is off. ResetAllAxes
                // afterwards clears user zoom and pan on every axis of the model.
                if(FFTPlotterInUse && !AutoScaling)
                {
                    setYAxisMinAndMaxForFFT();
                }
                
                PlotModel.ResetAllAxes();

                RaisePropertyChanged("PlotterYAxisType");
                RaisePropertyChanged("PlotModel");

                // This runs on every Y-axis type change, whether or not the FFT plotter is in use.
                ConfigureYAxisForFFT();

                RefreshPlot(true);                
            }
        }

        public bool AppClosing
        {
            get
            {
                return appClosing;
            }
            set
            {
                appClosing = value;
                RaisePropertyChanged("AppClosing");
            }
        }

        public string AppVersion
        {
            get
            {
                return appVersion;
            }
            set
            {
                appVersion = value;
                RaisePropertyChanged("AppVersion");
            }
        }

        /// <summary>
        /// returns an AppVersion object based on current executing assembly
        /// </summary>
        public AppVersionData AppVersionInfo
        {
            get
            {
                // The value is built once from the executing assembly's version and cached. Only
                // Major, Minor and Build are copied, so the Revision part is dropped. Later reads
                // return the same object.
                if (appVersionInfo == null)
                {
                    Version version = Assembly.GetExecutingAssembly().GetName().Version;
                    appVersionInfo = new AppVersionData()
                    {
                        Major = version.Major,
                        Minor = version.Minor,
                        Build = version.Build
                    };                    
                }
                return appVersionInfo;
            }
        }

        public AppVersionData GetAppVersionDataFromVersionString(string versionString)
        {
            AppVersionData appVersionData = new AppVersionData();
            // For null or empty input, the result is a default-constructed AppVersionData with no
            // parsing.
            if (versionString == null || versionString == "")
            {
                return appVersionData;
            }
            
            int counter = 0;
            foreach (string version_part in versionString.Split('.'))
            {
                if (counter == 0)
                {
                    appVersionData.Major = Convert.ToInt32(version_part);
                }
                else if (counter == 1)
                {
                    appVersionData.Minor = Convert.ToInt32(version_part);
                }
                else if (counter == 2)
                {
                    appVersionData.Build = Convert.ToInt32(version_part);
                }
                counter++;
            }

            return appVersionData;
        }

        public string GetAppVersionDataString(AppVersionData appVersionData)
        {
            // Formats the three parts with dots; for example, Major 2, Minor 5, Build 13 gives
            // "2.5.13". This round-trips with the parser above for three-part strings.
            return string.Format("{0}.{1}.{2}", appVersionData.Major, appVersionData.Minor, appVersionData.Build);
        }

        /// <summary>
        /// Compares GUI major and minor versions of the version string
        /// versionString format is  "0.0.0"
        /// returns true if appVersionMinor is same or lower than appVersionMajor
        /// </summary>
        public bool CompareGUIVersions(AppVersionData appVersionMinor, AppVersionData appVersionMajor, bool sameVersionAccepted = true)
        {
            // If either Major is zero, as with a default or unparsed version, no comparison is
            // done and the result equals sameVersionAccepted.
            if (appVersionMinor.Major == 0 || appVersionMajor.Major == 0)
            {
                if (sameVersionAccepted == false)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
           
            //use Connection.Protocol.CompareGuiVersion method to do all the work concerning build part version
            bool isCompatible = global::Connection.Protocol.CompareGUIVersions(appVersionMinor.Major, appVersionMinor.Minor, appVersionMinor.Build, appVersionMajor.Major, appVersionMajor.Minor, appVersionMajor.Build);
            // When an identical version is acceptable, the protocol comparison is returned as is.
            if (sameVersionAccepted == true)
            {
                return isCompatible;
            }
            else
            {
                // Otherwise the versions must also differ in at least one of Major, Minor or
                // Build. For example, 1.2.3 against 1.2.3 gives false even if isCompatible is
                // true, while 1.2.3 against 1.2.4 returns isCompatible.
                return isCompatible && 
                    ((appVersionMinor.Major != appVersionMajor.Major || appVersionMinor.Minor != appVersionMajor.Minor) ||
                    (appVersionMinor.Build != appVersionMajor.Build)); 
            }
        }

        public string BuildDate
        {
            get
            {
                return buildDate;
            }
            set
            {
                buildDate = value;
                RaisePropertyChanged("BuildDate");
            }
        }

        public string GitVersion
        {
            get
            {
                return gitVersion;
            }
            set
            {
                gitVersion = value;
                RaisePropertyChanged("GitVersion");
            }
        }




        public SelectedTab SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                selectedTab = value;
                RaisePropertyChanged("SelectedTab");
            }
        }
        
        
        public INTERNET_CONNECTION_STATE InternetConnectionState
        {
            get
            {
                return internetConnectionState;
            }
            set
            {
                // The notification and system log entry happen only on a transition into OFFLINE
                // from another state. Repeated OFFLINE sets stay silent, but the field is stored
                // and PropertyChanged raised on every set.
                if (value != internetConnectionState)
                {
                    if (value == INTERNET_CONNECTION_STATE.OFFLINE)
                    {
                        this.changeSuccessState("Please ensure that you are connected to the internet to access the latest configurations.", true);
                        SensorInfrastructure.Logger.LogHelper.Instance.PrintToSystemLog("Internet or GCP service is not available", false);
                    }
                }
                internetConnectionState = value;
                RaisePropertyChanged("InternetConnectionState");
            }
        }

        public bool PerformingRegisterDump
        {
            get
            {
                return performingRegisterDump;
            }
            set
            {
                performingRegisterDump = value;
                RaisePropertyChanged("PerformingRegisterDump");
            }
        }

        public EVK_state EVKState
        {
            get => evk_state;
            set
            {
                evk_state = value;

                // Disconnected and Connected each set all three flags. Ready sets only EVKReady
                // and leaves EVKConnected and EVKDisconnected as they were. Any other state value
                // changes no flag.
                if (evk_state == EVK_state.Disconnected)
                {
                    EVKDisconnected = true;
                    EVKConnected = false;
                    EVKReady = false;
                }
                else if (evk_state == EVK_state.Connected)
                {
                    EVKConnected = true;
                    EVKDisconnected = false;
                    EVKReady = false;
                }
                else if (evk_state == EVK_state.Ready)
                {
                    EVKReady = true;
                    
                    // Makes sure that board is configured before performing automatic streaming
                    // If board was already configured, we skip this part and just proceed to normal startup
                    
                    if (!ConnectionInterface.boardConfigured)
                    {
                        // The board is configured only if ConnectionInterface reports it is not
                        // yet configured. This happens before any automatic streaming is started
                        // below.
                        ConnectionInterface.configureBoard(false);
                    }
                    // Automatic streaming needs both the AutoStreaming flag and the user setting.
                    // EnableStreamingWhenConnected runs on the thread pool, and the task is not
                    // awaited, so the setter returns at once.
                    if (AutoStreaming && Properties.Settings.Default.EnableAutoStreamingAfterConfirmBoard)
                    {
                        Task confTextReadingTask = Task.Run(() => EnableStreamingWhenConnected());
                    }
                    

                }

                // Notifications are raised after all flags are set, including
                // CY8CKIT059BoardInUse, whose getter reads EVKDisconnected. StreamingWindowVisible
                // and ConnectionStatus are notified here as well.
                RaisePropertyChanged("EVKDisconnected");
                RaisePropertyChanged("EVKConnected");
                RaisePropertyChanged("EVKReady");
                RaisePropertyChanged("EVKState");
                RaisePropertyChanged("StreamingWindowVisible");

                RaisePropertyChanged("ConnectionStatus");
                RaisePropertyChanged("CY8CKIT059BoardInUse");
            }
        }

        #region EVK Status / connection

        public bool EVKDisconnected
        {
            get => evk_state_disconnected;
            set
            {
                // Each EVK flag setter writes its new value to console output before storing it.
                Console.Out.WriteLine("EVKDisconnected: " + value.ToString());
                evk_state_disconnected = value;
                RaisePropertyChanged("EVKDisconnected");

            }
        }
        public bool EVKConnected
        {
            get => evk_state_connected;
            set
            {
                Console.Out.WriteLine("EVKConnected: " + value.ToString());
                evk_state_connected = value;
                RaisePropertyChanged("EVKConnected");
            }
        }

        public bool IsRDModeDisabledAndProtocolVersionMismatch
        {
            get => isrdmodedisabledandProtocolVersionMismatch;
            set
            {
                isrdmodedisabledandProtocolVersionMismatch = value;
                RaisePropertyChanged("IsRDModeDisabledAndProtocolVersionMismatch");
            }
        }

        /// <summary>
        /// EVKReady -bool is actually bool about EVK_state Ready
        /// Separate bool of each EVK_state is straightforward and now quick to implement, 
        /// and the only way that I came up with to yield auto controlling to xaml elements in the latest implementation.
        /// </summary>
        public bool EVKReady
        {
            get => evk_state_ready; 
            set
            {
                Console.Out.WriteLine("EVKReady: " + value.ToString()); ;
                evk_state_ready = value;
                RaisePropertyChanged("EVKReady");
            }
        }

        public Configurations_Compatible ConfigurationsCompatible
        {
            get => configurations_compatible;
            
            set
            {
                configurations_compatible = value;
                RaisePropertyChanged("ConfigurationsCompatible");
            }
        }

        #endregion
        /// <summary>
        /// Status bar items are looked up by name on the main window and cast to StatusBarItem. The
        /// default Collapsed works as a toggle: Visible becomes Collapsed, and anything else
        /// (Collapsed or Hidden) becomes Visible. Visible or Hidden is applied directly. For
        /// example, calling with ODR and no visibility flips the three ODR items. An item enum with
        /// no case here yields an empty list and does nothing.
        /// </summary>
        public void ToggleStatusBarVisibility(StatusBarItems statusBarItem, Visibility visibility = Visibility.Collapsed)
        {
            List<string> visibilityNames = new List<string>();

            if (statusBarItem == StatusBarItems.ODR)
            {
                visibilityNames.Add("ODR_caption");
                visibilityNames.Add("ODR_value");
                visibilityNames.Add("ODR_delimiter");
            }
            else if (statusBarItem == StatusBarItems.CALIBRATION)
            {
                visibilityNames.Add("Calibration_caption");
                visibilityNames.Add("Calibration_value");
            }

            if (visibilityNames.Count > 0)
            {

                foreach (string statusBarName in visibilityNames)
                {
                    // On the UI thread the item is changed directly. From another thread, each
                    // item is changed with its own blocking Invoke.
                    if (myMainWindow.Dispatcher.CheckAccess())
                    {
                        // Each name must exist in the window as a StatusBarItem. If FindName
                        // returns null, the Visibility access throws.
                        StatusBarItem visibilityItem = (StatusBarItem)myMainWindow.FindName(statusBarName);
                        if (visibility == Visibility.Collapsed)
                        {
                            if (visibilityItem.Visibility == Visibility.Visible)
                            {
                                visibilityItem.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                visibilityItem.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            visibilityItem.Visibility = visibility;
                        }

                    }
                    else
                    {
                        myMainWindow.Dispatcher.Invoke((Action)(() =>
                        {
                            StatusBarItem visibilityItem = (StatusBarItem)myMainWindow.FindName(statusBarName);
                            if (visibility == Visibility.Collapsed)
                            {
                                if (visibilityItem.Visibility == Visibility.Visible)
                                {
                                    visibilityItem.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    visibilityItem.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                visibilityItem.Visibility = visibility;
                            }
                        }));
                    }

                }
            }
        }

        /// <summary>
        /// Imports a data file and loads its details for simulation.
        /// </summary>
        /// <returns></returns>
        private bool GetOfflineDataFile()
        {
            // Shows an open dialog for .txt files starting in the user's Documents folder. On OK
            // it opens the file to check that it can be read, stores the path in OfflineDataFile
            // and returns true. Cancel returns false. A failure to open shows a message box and
            // also returns false.
            bool result = false;
            Stream myStream = null;
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.Title = "Please select an offline data file";
            // %userprofile% is expanded from the environment, and Documents is appended to form
            // the start folder.
            dlg.InitialDirectory = System.IO.Path.Combine(Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents"); ;
            dlg.Filter = "txt files (*.txt)|*.txt";
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    // Opening the file only checks that it can be read. Its path, not its content,
                    // is what gets stored.
                    if ((myStream = dlg.OpenFile()) != null)
                    {
                        OfflineDataFile = dlg.FileName;
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Prompts for a log file name and enables file logging.
        /// </summary>
        /// <returns></returns>
        public bool GetLogFile(string title = "Please give a log file name", string logFileExtension = "")
        {
            var dlg = new SaveFileDialog();

            dlg.Title = title;
            dlg.CheckFileExists = false;

            // The previous LogFileName prefills the dialog only when its directory still exists.
            // Otherwise the dialog starts in log_files under the executable directory, which is
            // created if missing. A bare file name gives an empty directory, and null gives null;
            // Directory.Exists is false for both, so these fall back as well.
            if (LogFileName != "" && Directory.Exists(Path.GetDirectoryName(LogFileName)))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(LogFileName);
                dlg.FileName = Path.GetFileName(LogFileName);
            }
            else
            {
                string logDirectory = Path.Combine(SensorInfrastructure.Logger.LogHelper.GetExecutableDirectory(), "log_files");
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                dlg.InitialDirectory = logDirectory;
            }         

            // An empty extension falls back to the user setting. A missing leading dot is added,
            // so "log" becomes ".log" and the filter reads ".log files (*.log)|*.log".
            if (logFileExtension == "")
            {
                logFileExtension = Properties.Settings.Default.Log_file_extension;
            }

            if (!logFileExtension.StartsWith("."))
            {
                logFileExtension = "." + logFileExtension;
            }

            dlg.Filter = string.Format("{0} files (*{1})|*{2}", logFileExtension, logFileExtension, logFileExtension);
            dlg.RestoreDirectory = true;


            if (dlg.ShowDialog() == true)
            {
                // Only the chosen name is stored in LogFileName; no file is created here.
                LogFileName = dlg.FileName;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Prompt for a saving log file name. Returns true if file name succefully got.
        /// </summary>
        public bool SaveLogFile(string title, string logFileExtension, out string FileName, bool overwritePrompt = true)
        {
            // Unlike GetLogFile, this always starts in the log_files directory and ignores
            // LogFileName. It returns the name through the out parameter instead of storing it.
            var dlg = new SaveFileDialog();

            dlg.Title = title;
            dlg.CheckFileExists = false;
            dlg.OverwritePrompt = overwritePrompt;
            // FileName is set to empty first so the out parameter has a value when the user
            // cancels.
            FileName = "";

            string logDirectory = System.IO.Path.Combine(SensorInfrastructure.Logger.LogHelper.GetExecutableDirectory(), "log_files");
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }
            dlg.InitialDirectory = logDirectory;

            if (logFileExtension == "")
            {
                logFileExtension = Properties.Settings.Default.Log_file_extension;
            }

            if (!logFileExtension.StartsWith("."))
            {
                logFileExtension = "." + logFileExtension;
            }

            dlg.Filter = string.Format("{0} files (*{1})|*{2}", logFileExtension, logFileExtension, logFileExtension);
            dlg.RestoreDirectory = true;

            if (dlg.ShowDialog() == true)
            {
                FileName = dlg.FileName;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This is a plain auto-property with no change notification. It is written by
        /// changeLoadingState.
        /// </summary>
        public bool ConfigurationDownloadInProgress { get; set; }




        private void changeLoadingState(bool state = false)
        {
            // This makes sure that stream/configuration loading
            // is enabled/disabled correctly
            // No change made to display anything
            if (LoadingOngoing == state && DownloadInProgress == !state)
            {
                return;
            }
            LoadingOngoing = state;
            DownloadInProgress = !state;
            ConfigurationDownloadInProgress = !state;

            ShowWaitCursor(state);
        }

        public void changeSuccessState(string message, bool error = false)
        {
            // The lock serializes notification creation across threads. Each call creates a
            // NotificationManager on the main window's dispatcher and shows a three-second toast,
            // of the Error type when error is true and the Success type otherwise.
            lock (notificationLock)
            {
                var notificationManager = new NotificationManager(myMainWindow.Dispatcher);


                TimeSpan timeSpan = TimeSpan.FromSeconds(3);

                NotificationType notificationType = error ? NotificationType.Error : NotificationType.Success;

                notificationManager.Show(new NotificationContent
                {
                    Title = "Update status",
                    Message = message,
                    Type = notificationType
                }, expirationTime: timeSpan);
            }

        }

        public MessageBoxResult ShowSystemMessageBox(string message, string title = "", MessageBoxButton buttons = MessageBoxButton.YesNo, 
            MessageBoxImage icon = MessageBoxImage.Question, MessageBoxResult defaultResult = MessageBoxResult.Yes)
        {
            // The dialog is shown on the UI thread, owned by the main window, and Invoke blocks
            // until it closes. result therefore holds the user's choice on return. defaultResult
            // also sets the button that is preselected in the box.
            MessageBoxResult result = defaultResult;
            
            myMainWindow.Dispatcher.Invoke((Action)(() =>
            {
                result = MessageBox.Show(myMainWindow, message, title,
                    buttons, icon, defaultResult);
            }));
         
            return result;
        }

        private void ResetConfigurationDownloadFlags()
        {
            // Clears the guards that make CheckAndDownloadConfiguratonTask return early, and drops
            // references to earlier tasks, so the next call runs a fresh check.
            updateConfigsChecked = false;
            checkingConfigAndRegUpdate = false;
            confsReadTask = null;
            regsReadTask = null;
            downloadConfsCheckTask = null;
        }

        private async Task ChangeProductFamilyTask() 
        {
            // The semaphore is awaited before a change runs, so overlapping requests queue behind
            // it. It is released in finally, so an exception does not leave later callers waiting.
            await productFamilyChangeSemaphoreSlim.WaitAsync();
            try
            {
                await TriggerProductFamilyChangeTask();
            }
            finally
            {
                productFamilyChangeSemaphoreSlim.Release();
            }
        }

        private async Task TriggerProductFamilyChangeTask()
        {   
            // Loading is turned on first. Each early exit below turns it off again and restores
            // the previous configuration key.
            changeLoadingState(true);
            bool newRegistersAvailable = false;
            bool newConfigsAvailable = false;
            bool errorStatus = false;
            // The result decides whether the offline path may go on with configurations already on
            // disk.
            bool isOffLineAndDirectoryExists = isConfigDirectoryExist("");

            // While this is true, CheckAndDownloadConfiguratonTask returns without doing anything,
            // so the automatic update does not run during a family change.
            productfamilyChangeUpdateTaskExecuting = true;

            if (this.InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE)
            {
                // The remote check runs only when online. The tuple gives new configurations, new
                // registers and an error flag, in that order.
                Tuple<bool, bool, bool> isUpdatedNeeded = await CheckIfThereIsUpdateFromGCPTask();
                newConfigsAvailable = isUpdatedNeeded.Item1;
                newRegistersAvailable = isUpdatedNeeded.Item2;
                errorStatus = isUpdatedNeeded.Item3;
            }
            else  // connection is offline. Use only existing configs from disk
            {
                // Offline with no configuration directory: an error toast is shown, the previous
                // key is restored and the method stops.
                if (!isOffLineAndDirectoryExists)
                {
                    changeSuccessState("Unable to modify the product family. Please check your internet connection or ensure that the configuration exists.", true);
                    productfamilyChangeUpdateTaskExecuting = false;
                    this.RestorePreviousConfigKey();
                    changeLoadingState(false);
                    return;
                }
            }

            if(errorStatus) 
            {
                changeSuccessState("Unable to modify the product family. Error in getting new Configuration", true);
                productfamilyChangeUpdateTaskExecuting = false;
                this.RestorePreviousConfigKey();
                changeLoadingState(false);
                return;
            }
            
            // With nothing new to download and an existing directory, the lists are refreshed from
            // disk and success is reported. Online with no updates but no directory falls to the
            // else branch instead.
            if (!newConfigsAvailable && !newRegistersAvailable && isOffLineAndDirectoryExists)
            {
                RefreshBoardAndRegisterAfterUpdateOrProductFamilyChange();
                productfamilyChangeUpdateTaskExecuting = false;
                changeSuccessState("Change product family succeeded", false);
            }
            else
            {
                // Downloads go ahead only when compatibility is Yes. Any other answer restores the
                // previous key and stops.
                this.ConfigurationsCompatible = await CheckIfConfigurationIsCompatibleTask();
            
                if(ConfigurationsCompatible != Configurations_Compatible.Yes){
                    this.RestorePreviousConfigKey();
                    changeLoadingState(false);
                    productfamilyChangeUpdateTaskExecuting = false;
                    return;
                }
                // there is confs to download
                if (newConfigsAvailable && ((confsReadTask == null) || (confsReadTask != null && confsReadTask.Status != TaskStatus.Running)))
                {
                    // A configuration download starts only if new configurations exist and no
                    // earlier download task is still running. The task is kept in confsReadTask so
                    // that later checks can see its status.
                    confsReadTask = DownloadConfiguration(confContentFile, confContentHash, confContentHashFileName, downloadKeyFileName);

                    try
                    {
                        // The download is awaited, so registers follow only after configurations
                        // finish. Cancellation or an error is logged and the method returns, with
                        // finally turning loading off.
                        await confsReadTask;
                    }
                    catch (OperationCanceledException e)
                    {
                        SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("ChangeProductFamilyTask: Task was canceled", e, SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        return;
                    }
                    catch (Exception e)
                    {
                        SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog("ChangeProductFamilyTask: Error in DownloadConfiguration ", e, SensorInfrastructure.Interfaces.LogMsgType.ERROR);
                        return;
                    }
                    finally
                    {
                        changeLoadingState(false);
                        
                    }

                }
                // there is registers to download
               if (newRegistersAvailable && ((regsReadTask == null) || (regsReadTask != null && regsReadTask.Status != TaskStatus.Running)))
               {
                    // The register download reuses the configuration content file and key file
                    // name, with register-specific hash values, and is guarded by the same
                    // not-running check.
                    regsReadTask = DownloadRegisters(confContentFile, regContentHash, regContentHashFileName, downloadKeyFileName);
                    await regsReadTask;
               }
            
                // The refresh runs after both downloads, so board and register lists reflect the
                // new files.
                RefreshBoardAndRegisterAfterUpdateOrProductFamilyChange();
            }
            changeLoadingState(false);
            productfamilyChangeUpdateTaskExecuting = false;  
        }
       
        /// <summary>
        /// The automatic check returns early in messaging or test mode, or when automatic download
        /// is off and no reconfiguration is running. It also returns early while the reconfigure
        /// dialog is shown, while another check runs, once a check has completed, and during a
        /// family change. Otherwise it asks the user before downloading and marks the check
        /// complete at the end.
        /// </summary>
        private async Task CheckAndDownloadConfiguratonTask()
        {
            bool newConfigsAvailable = false, newRegistersAvailable = false;

            Tuple<bool, bool, bool> isUpdatedNeeded = new Tuple<bool, bool, bool>(false,false,false);

            if (((App)System.Windows.Application.Current).MessagingMode || ((App)System.Windows.Application.Current).TestMode)
                return;

            if (Properties.Settings.Default.Automatic_configuration_download == false && reconfigureProductFamilyOngoing == false)
            {
                return;
            }

            if (reconfigureProductFamilyDialogShown == true)
            {
                return;
            }

            // Use this flag to (ignore) wait for the ongoing check/update to be finished when executing both from the starting timer and tab change event
            if (checkingConfigAndRegUpdate)
            {
                return;
            }

            if (updateConfigsChecked)
            {
                return;
            }
            //Dont't run update from timer if productfamily change state is run. Should be identical state 
            // with reconfigureProductFamilyOngoing!
            if (productfamilyChangeUpdateTaskExecuting)
            {
                return;
            }

            // This is set before the first await, so a second caller arriving during the check,
            // such as from the timer or a tab change, returns at the guard above.
            checkingConfigAndRegUpdate = true;
            
            // The connection state is refreshed on each run. Its setter shows a toast on a
            // transition to offline.
            this.InternetConnectionState = GetInternetConnectionState();

            isUpdatedNeeded = await CheckIfThereIsUpdateFromGCPTask();
            newConfigsAvailable = isUpdatedNeeded.Item1;
            newRegistersAvailable = isUpdatedNeeded.Item2;

            // there is configurations and/or registers available in GCP
            if (newConfigsAvailable || newRegistersAvailable)
            {
                // Downloads happen only after the user confirms, and the prompt names
                // backupDirectory. On No, only the sensor view model's loading state is cleared.
                if (ShowSystemMessageBox(string.Format("New configurations are available for your BRANORIA EVK. Do you wish to update?\nOld configurations will be backed up to\n\"{0}\" - directory\n\nClick Yes to update.\nClick No if you wish to continue using old configurations", backupDirectory)
                        , "Configuration update", MessageBoxButton.YesNo, 
                        MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    // reset value in all cases before checking (newConfigsAvailable==false && newRegistersAvailable==true && ConfigurationsCompatible == Configurations_Compatible.Yes) case
                    ConfigurationsCompatible = Configurations_Compatible.Unclear;
                    this.ConfigurationsCompatible = await CheckIfConfigurationIsCompatibleTask();

                    // If compatibility is not Yes, the check is marked complete without
                    // downloading, and zip extraction still runs.
                    if (ConfigurationsCompatible != Configurations_Compatible.Yes)
                    {
                        setDownloadingConfigsFlagOff();
                        return;
                    }
                    // there is confs to download
                    if ((newConfigsAvailable && (confsReadTask == null)) || (confsReadTask != null && confsReadTask.Status != TaskStatus.Running))
                    {
                        // The download task is stored in confsReadTask, so a later check can read
                        // its status.
                        confsReadTask = DownloadConfiguration(confContentFile, confContentHash,  confContentHashFileName, downloadKeyFileName);

                        try
                        {
                            await confsReadTask;
                        }
                        catch (OperationCanceledException e)
                        {
                            // HandleException logs the message, marks the check complete, turns
                            // loading off and runs zip extraction. A failed run therefore is not
                            // retried until the flags are reset.
                            this.HandleException(string.Format("CheckIfConfigurationDownloadIsNeeded: Task was canceled {0}", e));
                            return;
                        }
                        catch (Exception e)
                        {
                            this.HandleException(string.Format("CheckIfConfigurationDownloadIsNeeded: Error in DownloadConfiguration {0}", e));
                            return;
                        }
                    }
                    // there is registers to download
                    if ((newRegistersAvailable && (regsReadTask == null)) || regsReadTask != null && regsReadTask.Status != TaskStatus.Running)
                    {
                        // Registers are downloaded only after the configuration download has been
                        // awaited.
                        regsReadTask = DownloadRegisters(confContentFile, regContentHash,regContentHashFileName, downloadKeyFileName);
                        await regsReadTask;
                    }

                    // The board and register lists are refreshed and loading is turned off before
                    // the check is marked complete below.
                    RefreshBoardAndRegisterAfterUpdateOrProductFamilyChange();
                    changeLoadingState(false);
                }
                else
                {
                    if (sensorViewModel != null) sensorViewModel.changeLoadingState(false);
                }

            }
            // This is reached when nothing was new, after the user declined, or after a successful
            // update. It marks the check complete so later timer or tab-change calls return early.
            setDownloadingConfigsFlagOff();
        }

        private void setDownloadingConfigsFlagOff()
        {

            // Within this file, only ResetConfigurationDownloadFlags sets updateConfigsChecked
            // back to false.
            checkingConfigAndRegUpdate = false;
            updateConfigsChecked = true;
            if (sensorViewModel != null) sensorViewModel.changeLoadingState(false);

            // Zip extraction runs at the end of every completed or failed check, whether or not
            // anything was downloaded.
            checkAndExtractZipConfiguration();
        }

        private void HandleException(string message)
        {
            SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog(message, SensorInfrastructure.Interfaces.LogMsgType.ERROR);
            checkingConfigAndRegUpdate = false;
            updateConfigsChecked = true;
            this.changeLoadingState(false);

            checkAndExtractZipConfiguration();
        }

        private void RefreshBoardAndRegisterAfterUpdateOrProductFamilyChange()
        {
            
            // The whole refresh runs on the UI thread at Background priority, below input and
            // rendering work. Invoke waits until it has run.
            myMainWindow.Dispatcher.Invoke((Action)(() =>
            {
                RefreshBoardConfigList();
                // These self-assignments re-run the setters of BoardConfig and SensorStreamConfig
                // after the board configuration list has been refreshed.
                BoardConfig = BoardConfig;
                SensorStreamConfig = SensorStreamConfig;
                myMainWindow.GetVersion();
                // The device menu is rebuilt from BoardConfigDeviceList, and register tab
                // visibility is re-evaluated last.
                sensorViewModel.initializeRefreshDeviceMenuItem(BoardConfigDeviceList, true);
                ToggleRegisterTabVisibility();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
