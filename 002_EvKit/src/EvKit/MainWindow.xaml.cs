/*
 * Builds the main window's view model, logs version details, gives the connection, sensor fusion
 * and logger controls the same view model, and in non-CLI mode starts three thread-pool timers:
 * auto-connect every 2 s, popup-flag evaluation every 0.5 s and configuration checks every 5 s.
 * Orientation readings from sensor fusion, or from DebugData when useDebugData is set, are rotated
 * into the scene frame and multiplied by an offset captured by StoreQuaternion. Depending on the
 * selected tab they then drive the 3D cube or the air mouse handler. Popup windows live in static
 * fields and are closed, re-created and re-centered over the plotter whenever the window moves or
 * resizes. Closing stops the timers before disconnecting the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Reflection;
using System.IO;
using System.IO.Ports;
using System.Windows.Media;
using EvKit.SensorInfrastructure.Logger;
using GalaSoft.MvvmLight.Ioc;
using EvKit.ViewModel;
using EvKit.SensorInfrastructure.Interfaces;
using System.ComponentModel;
using System.Windows.Media.Media3D;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Diagnostics;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Data;
using System.Threading;
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows.Markup;
using System.Windows.Navigation;
using Newtonsoft.Json;

namespace EvKit
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// View model object has to be taken from Binding Context because XAML properties are bound to it
        /// </summary>
        public MainViewModel myModel;
        /// <summary>
        /// Set in the constructor from Application.Current; its options.CLI flag decides whether
        /// sensor fusion, the cube and the timers are set up at all.
        /// </summary>
        private App myApp;
        /// <summary>
        /// Y axis with a zero angle gives the identity rotation, used as the cube's starting pose
        /// and as the right operand when the reset offset is computed.
        /// </summary>
        private static Quaternion origQuaternion = new Quaternion
            (new Vector3D(0.0f, 1.0f, 0.0f), 0.0f);
        /// <summary>
        /// Holds the inverse of the orientation that was current when StoreQuaternion ran.
        /// </summary>
        public Quaternion storedQuaternion;
        /// <summary>
        /// Mapped reading from before the offset is applied; written on the event thread in
        /// OnQuaternionEvent and read by StoreQuaternion.
        /// </summary>
        private Quaternion lastQuaternion;

        /// <summary>
        /// Picks the event source in the constructor: false subscribes to SensorFusion and creates
        /// airMouseHandler, true subscribes to DebugData and starts it.
        /// </summary>
        private bool useDebugData = false;

        /// <summary>
        /// Left-multiplied onto every mapped reading; it stays identity until StoreQuaternion
        /// replaces it.
        /// </summary>
        Quaternion offsetQuaternion = new Quaternion(new Vector3D(0.0f, 1.0f, 0.0f), 0.0f);
        /// <summary>
        /// Compared by rotation angle with each new Cube-tab reading to decide whether the cube is
        /// redrawn.
        /// </summary>
        Quaternion prevQuaternion = new Quaternion(new Vector3D(0.0f, 1.0f, 0.0f), 0.0f);

        /// <summary>
        /// Maps a double-tap axis and sign to the x:Name of a cube face material; directions
        /// missing from this table are ignored by DoubleTapCube.
        /// </summary>
        private static Dictionary<string, string> dtDict = new Dictionary<string, string>()
        {
            { "x-", "Bottom" },
            { "x+", "TopSide" },
            { "y-", "LeftSide" },
            { "y+", "Right" },
            { "z-", "Back" },
            { "z+", "Front" }
        };

        /// <summary>
        /// Raised while COMPortComboBox_Loaded sets the selection, so the SelectionChanged handler
        /// neither saves the setting nor reconnects for a programmatic change.
        /// </summary>
        private bool settingCOMPortIndex = false;

        /// <summary>
        /// Its callbacks run on thread-pool threads and can overlap when one AutoConnectUSB call
        /// takes longer than the 2 s period.
        /// </summary>
        private Timer autoConnectTimer = null;
        /// <summary>
        /// Taken with Monitor.TryEnter, so a tick that arrives while an earlier auto-connect is
        /// still running is dropped rather than queued.
        /// </summary>
        private object autoConnectOngoingLock = new object();

        private Timer popupTimer = null;

        private Timer configCheckTimer = null;

        private AirMouse.AirMouseHandler airMouseHandler = null;

        /// <summary>
        /// Set for the whole DropCube animation so another call during it returns at once.
        /// </summary>
        private bool droppingCube = false;
        /// <summary>
        /// File name of the last hovered board configuration, so its JSON is not re-read on every
        /// mouse enter over the same item.
        /// </summary>
        private string lastFocusedBoardConfig = "";

        /// <summary>
        /// Captured once from the XAML title so repeated GetVersion calls rebuild the title instead
        /// of appending the version again.
        /// </summary>
        public string originalAppTitle = "";

        /// <summary>
        /// Folder of the executing assembly; the user guide and README paths are resolved against
        /// it.
        /// </summary>
        private string projectDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>

        public MainWindow()
        {

            // Subscribed before InitializeComponent so unhandled exceptions raised while the XAML
            // loads are logged too.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            InitializeComponent();

            // Both logs are emptied at each start so they hold only this session's output.
            LogHelper.Instance.ClearAppErrorLog();
            LogHelper.Instance.ClearSystemLog();
            LogHelper.Instance.PrintToSystemLog("BRANORIA EVK GUI version " + GetAppVersionString() + " started", false);

            // The same instance is stored in myModel and later handed to the child controls.
            DataContext = new MainViewModel();

            myModel = (MainViewModel)DataContext;

            // When the view model already asks to close, everything below, including timers and
            // event subscriptions, is skipped.
            if (myModel.AppClosing) {
                return;
            }

            // GetVersion reads myModel.SelectedConfigKeyPath, so it runs only after the model is
            // initialized and the plot is set up.
            myModel.InitializeModel();

            myModel.SetupPlotModel();
            GetVersion();

            LogHelper.Instance.PrintToSystemLog("BRANORIA EVK GUI version info:", false);
            LogHelper.Instance.PrintToSystemLog("Version: " + myModel.AppVersion, true);
            LogHelper.Instance.PrintToSystemLog("Git commit: " + myModel.GitVersion, true);
            LogHelper.Instance.PrintToSystemLog("Build date: " + myModel.BuildDate, true);
            LogHelper.Instance.PrintToSystemLog("Configuration: " + myModel.SelectedConfigKey.File + " \"" + myModel.SelectedConfigKey.Doc + "\"", true);
            // These relative paths resolve against the process working directory, not
            // projectDirectory; each file is logged only when it exists.
            string hashPathConfig = "Configuration/CONTENT_HASH_CONFIG.txt";
            string hashPathRegisters = "Registers/CONTENT_HASH_REGISTERS.txt";
            if (File.Exists(hashPathConfig)) LogHelper.Instance.PrintToSystemLog("Configurations updated: " + String.Format("{0:yyy-MM-dd}", File.GetLastWriteTime(hashPathConfig)) + " (" + File.ReadAllText(hashPathConfig) + ")", true);
            if (File.Exists(hashPathRegisters)) LogHelper.Instance.PrintToSystemLog("Registers updated: " + String.Format("{0:yyy-MM-dd}", File.GetLastWriteTime(hashPathRegisters)) + " (" + File.ReadAllText(hashPathRegisters) + ")", true);

            // The child controls bind to the main view model, so connection, fusion and logger
            // state is shared with this window.
            Connection.ConnectionInterface.DataContext = myModel;
            SensorFusion.SensorFusion.DataContext = myModel;
            Logger.DataLogger.DataContext = myModel;

            myApp = (App)Application.Current;

            // Sets column widths and empties the notification list before any timer can post
            // notifications.
            ResetNotificationsListView();

            // In CLI mode there is no cube, no orientation subscription and no timers, so popups
            // and auto-connect never run.
            if (!myApp.options.CLI)
            {
                SensorFusion.SensorFusion.Initialize();

                // "rotate" is the cube's QuaternionRotation3D in XAML; OnQuaternionEvent looks it
                // up the same way for each redraw.
                QuaternionRotation3D rot = (QuaternionRotation3D)this.FindName("rotate");
                rot.Quaternion = origQuaternion;

                //Creating a timer in an object-oriented style
                autoConnectTimer = new Timer(OnAutoConnectTimerElapsed);
                // First tick after 1 s, then every 2 s.
                autoConnectTimer.Change(1000, 2000);

                //Creating a timer in an object-oriented style
                popupTimer = new Timer(OnPopupTimerElapsed);
                // Re-evaluates the popup visibility flags every 500 ms.
                popupTimer.Change(1000, 500);

                //Creating a timer in an object-oriented style
                configCheckTimer = new Timer(OnConfigCheckTimerElapsed);
                // Board, cloud and stream configuration checks every 5 s.
                configCheckTimer.Change(1000, 5 * 1000);


                if (!useDebugData)
                {
                    SensorFusion.SensorFusion.QuaternionChanged += OnQuaternionEvent;
                    // The handler receives this window and gets the offset-corrected orientation
                    // while the AirMouse tab is selected.
                    airMouseHandler = new AirMouse.AirMouseHandler(this);
                    
                }
                else
                {
                    DebugData.QuaternionChanged += OnQuaternionEvent;
                    DebugData.Start();
                }
            }

            if (App.ApplicationDebugEnabled)
            {
                App.WriteToAppDebugLog("BRANORIA EVK GUI running");
            }

            // Tab switches in the document pane arrive as PropertyChanged events and are routed to
            // DockManager_SelectedContentIndex.
            mainLayoutDocumentPane.PropertyChanged += MainLayoutDocumentPane_PropertyChanged;

            return;
        }


        /// <summary>
        /// Warns when another process has the same process name but a different id; any failure
        /// while listing processes is logged instead of thrown.
        /// </summary>
        private void CheckIfGUIProcessRunning()
        {
            try
            {

                Process currentProcess = Process.GetCurrentProcess();

                if (Process.GetProcesses().Any(p => p.ProcessName == currentProcess.ProcessName && p.Id != currentProcess.Id))
                {
                    myModel.ShowSystemMessageBox("Another BRANORIA EVK GUI process is running and may reserve the device connection.", "BRANORIA EVK GUI process found", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("MainWindow.xaml.cs::CheckIfGUIProcessRunning: " + e, LogMsgType.ERROR);
            }

        }

        /// <summary>
        /// Formats the assembly version without its revision and drops a zero build number: 2.5.0
        /// gives "2.5" and 2.5.3 gives "2.5.3".
        /// </summary>
        public string GetAppVersionString()
        {
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            string major = assemblyName.Version.Major.ToString();
            string minor = assemblyName.Version.Minor.ToString();
            string build = assemblyName.Version.Build.ToString();

            if (build != "0")
            {
                return (major + "." + minor + "." + build);
            }
            else
            {
                return (major + "." + minor);
            }

        }


        /// <summary>
        /// Fills the view model's version fields from the embedded version.txt resource and
        /// rebuilds the window title as original title plus version plus the selected
        /// configuration's doc text.
        /// </summary>
        public void GetVersion()
        {
            string text = string.Empty;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("EvKit.version.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                text = reader.ReadToEnd();
            }

            myModel.AppVersion = GetAppVersionString();
            if (text.Length > 0)
            {
                // The resource's first line is taken as the commit id and the second as the build
                // date.
                myModel.GitVersion = text.Split('\n')[0];
                myModel.BuildDate = text.Split('\n')[1];
            }
            else
            {
                myModel.GitVersion = "Git version is not available.";
                myModel.BuildDate = "Build date is not available.";
            }

            if (originalAppTitle == "")
            {
                originalAppTitle = MyMainWindow.Title;
            }

            // Resetting to the captured title first keeps repeated calls from stacking suffixes.
            MyMainWindow.Title = originalAppTitle;
            MyMainWindow.Title += myModel.AppVersion;

            try
            {
                if (File.Exists(myModel.SelectedConfigKeyPath))
                {
                    string configStr = File.ReadAllText(myModel.SelectedConfigKeyPath);
                    if (!string.IsNullOrWhiteSpace(configStr))
                    {
                        // The configuration is parsed dynamically, so only its "doc" member is
                        // read here.
                        dynamic config = JsonConvert.DeserializeObject(configStr);
                        // An empty doc string produces the " Confidential" suffix instead of the
                        // doc text.
                        if (config.doc != "")
                        {
                            MyMainWindow.Title += " " + config.doc;
                        }
                        else
                        {
                            MyMainWindow.Title += " Confidential";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Read or parse errors are logged; the title then keeps the version suffix without
                // a doc part.
                LogHelper.Instance.PrintToAppErrorLog("MainWindow.xaml.cs::GetVersion: " + e, LogMsgType.ERROR);
            }
        }



        /// <summary>
        /// Runs on the thread that raises the event; readings are dropped unless the Cube or
        /// AirMouse tab is selected.
        /// </summary>
        private void OnQuaternionEvent(object sender, SensorFusion.QuaternionEvent e)
        {
            

            if (myModel.SelectedTab != SelectedTab.Cube && myModel.SelectedTab != SelectedTab.AirMouse) return;

            Quaternion endQuaternion = new Quaternion(e.X, e.Y, e.Z, e.W);
            Vector3D axis = new Vector3D(1.0f, 0.0f, 0.0f);
            // Left-multiplying by -90° about X and then 90° about Y rotates every reading from the
            // sensor frame into the scene frame before the offset is applied.
            Quaternion fromQuaternion = new Quaternion(axis, -90.0f);

            endQuaternion = fromQuaternion * endQuaternion; // Make X the forward direction

            axis = new Vector3D(0.0f, 1.0f, 0.0f);
            fromQuaternion = new Quaternion(axis, 90.0f);

            endQuaternion = fromQuaternion * endQuaternion; // Make Y the right

            // Stored before the offset so StoreQuaternion derives the offset from the mapped
            // reading, not from an already offset one.
            lastQuaternion = endQuaternion;

            endQuaternion = offsetQuaternion * endQuaternion;

            bool differenceOverEpsilon = false;
            // Only the rotation angles are compared, not the axes: 30.000° followed by 30.005°
            // differs by 0.005 and skips the redraw.
            if (Math.Abs(prevQuaternion.Angle - endQuaternion.Angle) >= 0.01)
            {
                // We want to update the cube if change is over epsilon
                differenceOverEpsilon = true;
            }
            
            if (myModel.SelectedTab == SelectedTab.Cube)
            {
                if (differenceOverEpsilon)
                {
                    // Invoke blocks this event thread until the UI thread applies the rotation at
                    // ContextIdle priority.
                    Dispatcher.Invoke(() =>
                    {
                        QuaternionRotation3D rot = (QuaternionRotation3D)this.FindName("rotate");

                        rot.Quaternion = endQuaternion;
                    }, DispatcherPriority.ContextIdle);
                }

                // Overwritten on every Cube-tab reading, redrawn or not, so the threshold compares
                // consecutive readings rather than the last drawn one.
                prevQuaternion = endQuaternion;
            }
            else if (myModel.SelectedTab == SelectedTab.AirMouse)
            {
                // The air mouse receives every offset-corrected reading, with no angle threshold.
                airMouseHandler.QuaternionEvent(endQuaternion);
            }


        }


        /// <summary>
        /// The offset becomes the inverse of the last reading, so offset times that reading is the
        /// identity and the current pose shows as the cube's starting pose.
        /// </summary>
        public void StoreQuaternion()
        {
            storedQuaternion = lastQuaternion;
            // Quaternion is a struct, so inverting storedQuaternion leaves lastQuaternion
            // unchanged.
            storedQuaternion.Invert();
            offsetQuaternion = storedQuaternion * origQuaternion;
        }

        /// <summary>
        /// Example: "z+" turns the "Front" face material red, and RestoreColor sets it back to
        /// white after 500 ms; other tabs and unknown directions do nothing.
        /// </summary>
        public void DoubleTapCube(string dtDirection)
        {
            if (myModel.SelectedTab == SelectedTab.Cube && dtDict.Keys.Contains(dtDirection))
            {
                DiffuseMaterial dMaterial = (DiffuseMaterial)this.FindName(dtDict[dtDirection]);
                dMaterial.AmbientColor = Colors.Red;
                RestoreColor(dMaterial);
            }
        }

        private async void RestoreColor(DiffuseMaterial material)
        {
            await PutTaskDelay(500);

            material.AmbientColor = Colors.White;
        }

        /// <summary>
        /// Animates a drop by changing the camera field of view: 92 down to 85 in 8 steps, 85 up to
        /// 179 in 95 steps, about 15 ms apart, then a 100 ms pause and back to 92.
        /// </summary>
        public async void DropCube()
        {
            if (myModel.SelectedTab == SelectedTab.Cube && !droppingCube) {
                // Set before the first await and cleared in finally, so a second call during the
                // animation returns without effect even if a step throws.
                droppingCube = true;
                try
                {
                    PerspectiveCamera camera = (PerspectiveCamera)this.FindName("CubeCamera");

                    int originalDist = 92;

                    int nearestDist = 85;
                    int furthestDist = 180;

                    for (float dis = originalDist; dis >= nearestDist; dis -= 1)
                    {
                        // Each UI update is awaited before the loop variable changes, so the
                        // captured dis holds the value meant for that step.
                        await Dispatcher.InvokeAsync(new Action(() =>
                        {
                            camera.FieldOfView = dis;
                        }), DispatcherPriority.ContextIdle);

                        await PutTaskDelay(15);
                    }

                    for (float dis = nearestDist; dis < furthestDist; dis += 1)
                    {
                        await Dispatcher.InvokeAsync(new Action(() =>
                        {
                            camera.FieldOfView = dis;
                        }), DispatcherPriority.ContextIdle);

                        await PutTaskDelay(15);
                    }

                    await PutTaskDelay(100);

                    await Dispatcher.InvokeAsync(new Action(() =>
                    {
                        camera.FieldOfView = originalDist;
                    }), DispatcherPriority.ContextIdle);

                }
                finally
                {
                    droppingCube = false;
                }

            }
        }

        private async Task PutTaskDelay(int delay)
        {
            await Task.Delay(delay);
        }

        /// <summary>
        /// Lists serial port names with duplicates removed and picks the initial selection from the
        /// saved settings.
        /// </summary>
        private void COMPortComboBox_Loaded(object sender, EventArgs eventArgs)
        {
            List<string> profiles = SerialPort.GetPortNames().Distinct().ToList();
            ComboBox comboBox = sender as ComboBox;
            comboBox.ItemsSource = profiles;

            string selectedCOMPort = Properties.Settings.Default.COM_port;

            // With auto-connect on, the auto port is preferred; if it is not listed, the fallback
            // below selects index 0.
            if (Properties.Settings.Default.Auto_connect)
            {
                selectedCOMPort = Properties.Settings.Default.Auto_COM_port;
            }
            else if (!profiles.Contains(selectedCOMPort) && Properties.Settings.Default.Auto_COM_port != "COM0" && profiles.Contains(Properties.Settings.Default.Auto_COM_port))
            {
                selectedCOMPort = Properties.Settings.Default.Auto_COM_port;
                Properties.Settings.Default.COM_port = selectedCOMPort;
                Properties.Settings.Default.Save();
            }

            try
            {
                settingCOMPortIndex = true;
                if (profiles.Contains(selectedCOMPort))
                {
                    comboBox.SelectedIndex = profiles.ToList().IndexOf(selectedCOMPort);
                }
                else
                {
                    comboBox.SelectedIndex = 0;

                    // When a single port exists and the saved one is missing, that port is saved
                    // as the new default.
                    if (profiles.Count() == 1 && profiles[0] != "")
                    {
                        Properties.Settings.Default.COM_port = profiles[0];
                        Properties.Settings.Default.Save();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("COMPortComboBox_Loaded: ", e, LogMsgType.ERROR);
            }
            finally
            {
                settingCOMPortIndex = false;
            }
        }


        /// <summary>
        /// Only user-made selections reach this branch; they save the port and call
        /// ChangeConnection(false). A null selection, such as after the list empties, is ignored.
        /// </summary>
        private void COMPortComboBox_SelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            ComboBox comboBox = sender as ComboBox;
            string comboBoxItem = comboBox.SelectedItem as string;

            if (!settingCOMPortIndex && !string.IsNullOrEmpty(comboBoxItem))
            {
                Properties.Settings.Default.COM_port = comboBoxItem;
                Properties.Settings.Default.Save();
                Connection.ConnectionInterface.ChangeConnection(false);
                
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 2 s; the non-blocking lock lets only one
        /// AutoConnectUSB call run at a time.
        /// </summary>
        private void OnAutoConnectTimerElapsed(object state)
        {

            if (!Monitor.TryEnter(autoConnectOngoingLock))
            {
                return;
            }

            try
            {
                Connection.ConnectionInterface.AutoConnectUSB();

            }
            catch (TypeInitializationException)
            {
                LogHelper.Instance.PrintToAppErrorLog("MainWindow::ConnectionInterface not initialized, auto connect fails", LogMsgType.ERROR);
            }
            finally
            {
                Monitor.Exit(autoConnectOngoingLock);
            }
        }

        /// <summary>
        /// Sets view model flags only, on a thread-pool thread; the Show and Close methods create
        /// and close the windows.
        /// </summary>
        private void OnPopupTimerElapsed(object state)
        {

            //Show streaming popup?
            if ((myModel.SelectedTab == SelectedTab.Cube || myModel.SelectedTab == SelectedTab.Plotter || myModel.SelectedTab == SelectedTab.AirMouse) &&
                !myModel.Offline &&
                myModel.IsConnected &&
                myModel.EVKReady &&
                !myModel.Streaming &&
                !myModel.BoardCheckOngoing)
            {
                myModel.StreamingWindowVisible = true;
            }
            else
            {
                myModel.StreamingWindowVisible = false;
            }

            //Show reset popup
            if ((myModel.SelectedTab == SelectedTab.Cube || myModel.SelectedTab == SelectedTab.AirMouse) &&
                myModel.StreamSupportsFusion &&
                !myModel.Offline &&
                myModel.IsConnected &&
                myModel.Streaming &&
                myModel.ResetWindowEnabled &&
                !myModel.StreamingWindowVisible)
            {
                myModel.ResetWindowVisible = true;
            }
            else
            {
                myModel.ResetWindowVisible = false;
            }

            // This timer only hides the version popup when the window is disabled; it never shows
            // it.
            if (!myModel.VersionWindowEnabled)
            {
                if (myModel.VersionWindowVisible)
                {
                    myModel.VersionWindowVisible = false;
                }
            }

        }

        /// <summary>
        /// Runs the checks on the UI thread at Background priority; the stream configuration scan
        /// goes to the thread pool unless the previous scan's task status is Running.
        /// </summary>
        private void OnConfigCheckTimerElapsed(object state)
        {
            Dispatcher.InvokeAsync(() =>
            {
                myModel.CheckBoardConfigList(false);
                myModel.RunCloudDownloadTasks();

                //At the start run stream conf checking on background
                if (myModel.confsCheckTask == null || (myModel.confsCheckTask != null && myModel.confsCheckTask.Status != TaskStatus.Running))
                {
                    myModel.confsCheckTask = Task.Run(() => myModel.CheckSensorStreamConfigFileList());
                }
            },
            DispatcherPriority.Background);

        }


        /// <summary>
        /// Static, so one popup of each kind exists at a time; null means that popup is not shown.
        /// Each Close method ignores two exception types from Close and sets its field back to
        /// null.
        /// </summary>
        public static Window calibrationWindow = null;
        public static Window streamingWindow = null;
        public static Window resetWindow = null;
        public static Window versionWindow = null;
        public static Window noDataWindow = null;


        public void ShowCalibrationPopup()
        {

            if (calibrationWindow == null && myModel.CalibrationWindowVisible)
            {
                calibrationWindow = new PopupWindow(this, "Please calibrate the magnetometer!", "");
                calibrationWindow.Show();
            }
        }

        public void CloseCalibrationPopup()
        {
            if (calibrationWindow != null)
            {
                try
                {
                    calibrationWindow.Close();
                }
                catch (InvalidOperationException)
                {

                }
                catch (TaskCanceledException)
                {

                }
                finally
                {
                    calibrationWindow = null;
                }
            }

        }

        public void ShowStreamingPopup()
        {
            // Besides the flag, the Plotter document must be selected and the stream must not
            // start automatically.
            if (streamingWindow == null && myModel.StreamConfigJSON != null && myModel.StreamingWindowVisible && !myModel.AutoStreaming && mainLayoutDocumentPane.SelectedContent != null && mainLayoutDocumentPane.SelectedContent.Title == "Plotter")
            {
                streamingWindow = new PopupWindow(this, "Please enable streaming to activate " + myModel.SelectedTab + " movement!", "");
                CenterWindow2Plotter(streamingWindow);
                streamingWindow.Show();
            }

        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender != null)
            {
                var slider = sender as Slider;
                // Rounded to two decimals before reaching the view model: 0.4567 becomes 0.46; the
                // slider's Tag names which value it controls.
                var value = Math.Round(e.NewValue, 2);
                myModel.displayPWMValues((string)slider.Tag, value);
            }
        }

        private void Slider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                var slider = sender as Slider;
                var value = Math.Round(slider.Value, 2);
                myModel.readPWMValues((string)slider.Tag, value);
            }
        }

        public void CloseStreamingPopup()
        {
            if (streamingWindow != null)
            {
                try
                {
                    streamingWindow.Close();
                }
                catch (InvalidOperationException)
                {

                }
                catch (TaskCanceledException)
                {

                }
                finally
                {
                    streamingWindow = null;
                }
            }

        }

        public void ShowResetPopup()
        {
            if (resetWindow == null && myModel.ResetWindowVisible)
            {
                resetWindow = new PopupWindow(this, "Please reset the orientation with space button!", "");
                resetWindow.Show();
            }
        }

        public void CloseResetPopup()
        {
            if (resetWindow != null)
            {
                try
                {
                    resetWindow.Close();
                }
                catch (InvalidOperationException)
                {
                }
                catch (TaskCanceledException)
                {

                }
                finally
                {
                    resetWindow = null;
                }
            }

        }

        /// <summary>
        /// On a protocol mismatch no popup appears: the flag is cleared and the error is logged
        /// with the board's supported protocol versions. Otherwise a topmost update prompt is
        /// shown.
        /// </summary>
        public void ShowVersionPopup()
        {
            if (versionWindow == null && myModel.VersionWindowVisible)
            {
                string message = "";
                // Firmware text is built as protocol version, patch and release info, as
                // "protocol.patch-relinfo".
                string firmware = myModel.ProtocolVersion + "." + myModel.FirmwarePatch + "-" + myModel.FirmwareRelInfo;
                if (myModel.ProtocolVersionMismatch)
                {
                    myModel.VersionWindowVisible = false;
                    LogHelper.Instance.PrintToAppErrorLog(string.Format("EVK Mismatch - state detected:\n\"{0}\" does not support the protocol version " +
                                                                        "({1}) of the firmware.\nSupported protocol versions in board config: {2}",
                                                                        myModel.BoardConfig,
                                                                        firmware,
                                                                        myModel.ReadBoardConfigJSON("protocol_version")), LogMsgType.ERROR);
                }
                else
                {
                    message = string.Format("Your {0} device has old firmware version: {1}. Please update!", myModel.BoardConfig, firmware);
                    versionWindow = new PopupWindow(this, message, "Press Esc to acknowledge");
                    versionWindow.Topmost = true;
                    versionWindow.Show();
                }                
            }
        }

        public void CloseVersionPopup()
        {
            if (versionWindow != null)
            {
                try
                {
                    versionWindow.Close();
                }
                catch (InvalidOperationException)
                {
                }
                catch (TaskCanceledException)
                {
                }
                finally
                {
                    versionWindow = null;
                }
            }

        }

        public void ShowNoDataPopup()
        {
            // Suppressed when the data type is "event".
            if (noDataWindow == null && myModel.NoDataWindowVisible && myModel.DataType != "event")
            {
                noDataWindow = new PopupWindow(this, "No data received! Please check your board configuration and device functionality.", "");
                CenterWindow2Plotter(noDataWindow);
                noDataWindow.Show();
            }
        }

        public void CloseNoDataPopup()
        {
            if (noDataWindow != null)
            {
                try
                {
                    noDataWindow.Close();
                }
                catch (InvalidOperationException)
                {

                }
                catch (TaskCanceledException)
                {

                }
                finally
                {
                    noDataWindow = null;
                }
            }
        }

        /// <summary>
        /// Each popup is closed and re-created rather than moved; its Show method re-creates it
        /// only if its flag is still set, and plotter popups are re-centered last.
        /// </summary>
        private void CloseAndShowPopups()
        {
            CloseCalibrationPopup();
            ShowCalibrationPopup();

            CloseStreamingPopup();
            ShowStreamingPopup();

            CloseResetPopup();
            ShowResetPopup();

            CloseVersionPopup();
            ShowVersionPopup();

            CloseNoDataPopup();
            ShowNoDataPopup();

            this.CenterPlotterPopupWindows();
        }

        /// <summary>
        /// Re-centers the two view-model popups and the no-data and streaming popups over the
        /// plotter's current position.
        /// </summary>
        private void CenterPlotterPopupWindows()
        {
            if (MainViewModel.popUpWindow != null)
            {
                CenterWindow2Plotter(MainViewModel.popUpWindow);
            }

            if (MainViewModel.ODRPopUpWindow != null)
            {
                CenterWindow2Plotter(MainViewModel.ODRPopUpWindow);
            }

            if (noDataWindow != null)
            {
                CenterWindow2Plotter(noDataWindow);
            }

            if (streamingWindow != null)
            {
                CenterWindow2Plotter(streamingWindow);
            }
        }


        /// <summary>
        /// Called when is Window is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyMainWindow_Closing(object sender, EventArgs e)
        {
            // AppClosing is set first, before the timers stop and the device disconnects.
            myModel.AppClosing = true;
            if (autoConnectTimer != null)
            {
                // Change(-1, -1) stops further ticks before each timer is disposed.
                autoConnectTimer.Change(-1, -1);
                autoConnectTimer.Dispose();
            }
            if (popupTimer != null)
            {
                popupTimer.Change(-1, -1);
                popupTimer.Dispose();
            }
            if (configCheckTimer != null)
            {
                configCheckTimer.Change(-1, -1);
                configCheckTimer.Dispose();
            }

            // Logging is turned off through the property before the connection is dropped.
            if (myModel.Logging)
            {
                myModel.Logging = false;
            }

            Connection.ConnectionInterface.Disconnect(true);

            AdbHandler.AdbHandlerInterface.Stop();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string exceptionString = e.ExceptionObject.ToString();
            LogHelper.Instance.PrintToAppErrorLog("MainWindow::Unhandled exception: " + exceptionString, LogMsgType.ERROR);
            // A message box is shown only when the process keeps running; a terminating exception
            // is just logged.
            if (!e.IsTerminating)
            {
                System.Windows.MessageBox.Show(exceptionString);
            }
        }

        /// <summary>
        /// Called when main window is moved
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyMainWindow_LocationChanged(object sender, EventArgs e)
        {
            this.CloseAndShowPopups();
        }

        /// <summary>
        /// Called when main window is resized
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyMainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CloseAndShowPopups();
        }

        /// <summary>
        /// Paired with Window_Initialized: the window starts topmost so it appears in front, then
        /// drops topmost after its first render and takes focus.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Topmost = false;
            window.Activate();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            window.Topmost = true;
        }

        /// <summary>
        /// A right-click on a checked item only sets Logging to true; it never clears it.
        /// </summary>
        private void DataLoggingMenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            if (mi.IsChecked)
            {
                myModel.Logging = true;
            }
        }

        private void OfflineMenuItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;

            if (mi.IsChecked)
            {
                myModel.Offline = true;
            }
        }

        private void MainLayoutDocumentPane_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedContentIndex") DockManager_SelectedContentIndex();
        }

        /// <summary>
        /// Set when the floating plotter is maximized; while set and not maximized,
        /// CenterWindow2Plotter uses the position saved before maximizing.
        /// </summary>
        private bool plotterTabWasMaximized = false;
        /// <summary>
        /// Two markers for property changes after un-maximizing; both must be set before
        /// plotterTabWasMaximized is cleared.
        /// </summary>
        private bool[] plotterTabBackToMinimized = new bool[2];

        private void PlotterTab_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsMaximized")
            {
                if (this.PlotterTab.IsMaximized)
                {
                    this.plotterTabWasMaximized = true;
                }
            }

            // Trace after un-maximize: a FloatingWidth change sets [1], any other property except
            // IsMaximized sets [0]; once both are set the flag and markers reset.
            if (this.plotterTabWasMaximized && !this.PlotterTab.IsMaximized)
            {
                if (e.PropertyName != "IsMaximized")
                {
                    if (e.PropertyName != "FloatingWidth")
                    {
                        this.plotterTabBackToMinimized[0] = true;
                    }
                    else if (e.PropertyName != "FloatingHeight")
                    {
                        this.plotterTabBackToMinimized[1] = true;
                    }

                    if (this.plotterTabBackToMinimized.All(x => x))
                    {
                        this.plotterTabWasMaximized = false;
                        this.plotterTabBackToMinimized = new bool[2]; 
                    }
                }
            }

            // Any change to floating position, size, maximized state or parent re-centers the
            // plotter popups.
            if (e.PropertyName == "FloatingLeft" || e.PropertyName == "FloatingTop" || e.PropertyName == "FloatingWidth" || e.PropertyName == "FloatingHeight" || e.PropertyName == "IsMaximized" ||  e.PropertyName == "Parent")
            {
                this.CenterPlotterPopupWindows();
            }
        }
        /// <summary>
        /// Keeps SelectedTab in the view model in step with the selected document title and hides
        /// the streaming prompt on each switch; the popup timer recomputes it within 500 ms.
        /// </summary>
        private void DockManager_SelectedContentIndex()
        {
            if (myModel == null)
            {
                return;
            }
            SensorViewModel sensorvm = SimpleIoc.Default.GetInstance<SensorViewModel>();
            // The register view model is told whether its own tab is the selected one.
            sensorvm.IsTabSelected = this.RegisterTab.IsSelected;


            if (mainLayoutDocumentPane.SelectedContent != null)
            {
                string header = mainLayoutDocumentPane.SelectedContent.Title;


                if (header == SelectedTab.Plotter.ToString()) //Plotter
                {
                    myModel.SelectedTab = SelectedTab.Plotter;
                    myModel.StreamingWindowVisible = false;

                    // Focus is queued twice, the second call from inside the first, so it is set
                    // again after the work queued behind the first request.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MyPlot.Focus();
                        this.Dispatcher.BeginInvoke(new Action(() => MyPlot.Focus()));
                    }));


                }
                else if (header == SelectedTab.Cube.ToString()) //Cube
                {

                    myModel.SelectedTab = SelectedTab.Cube;
                    myModel.StreamingWindowVisible = false;
                }
                else if (header == SelectedTab.AirMouse.ToString())
                {

                    myModel.SelectedTab = SelectedTab.AirMouse;
                    LayoutAnchorable AirMouseTab = (LayoutAnchorable)this.FindName("AirMouseTab");
                    AirMouseTab.IsActive = true; // This is to prevent cursor going behind the Notification tab etc.
                    myModel.StreamingWindowVisible = false;
                }
            }

            if (mainLayoutDocumentPane.SelectedContent != null)
            {
                string header = mainLayoutDocumentPane.SelectedContent.Title;


                // Leaving the Plotter closes its streaming popup synchronously on the UI thread.
                if (header != SelectedTab.Plotter.ToString())
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        this.CloseStreamingPopup();

                    }));

                }

            }
        }

        /// <summary>
        /// Hidden keeps the balls' layout space; on the AirMouse tab the tab is re-activated after
        /// the toggle.
        /// </summary>
        private void CheckBoxShowBalls_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CheckBoxShowBalls.IsChecked == true)
            {
                BallBlue.Visibility = System.Windows.Visibility.Visible;
                BallRed.Visibility = System.Windows.Visibility.Visible;
                BallGreen.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                BallBlue.Visibility = System.Windows.Visibility.Hidden;
                BallRed.Visibility = System.Windows.Visibility.Hidden;
                BallGreen.Visibility = System.Windows.Visibility.Hidden;
            }

            if(myModel!=null && myModel.SelectedTab == SelectedTab.AirMouse) {
                LayoutAnchorable AirMouseTab = (LayoutAnchorable)this.FindName("AirMouseTab");
                AirMouseTab.IsActive = true; // This is to prevent cursor going behind the Notification tab etc.
            }

        }

        private void CheckBoxShowCursor_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CheckBoxShowCursor.IsChecked == true)
            {
                ImageCursor.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ImageCursor.Visibility = System.Windows.Visibility.Hidden;
            }

            if (myModel != null && myModel.SelectedTab == SelectedTab.AirMouse)
            {
                LayoutAnchorable AirMouseTab = (LayoutAnchorable)this.FindName("AirMouseTab");
                AirMouseTab.IsActive = true; // This is to prevent cursor going behind the Notification tab etc.
            }

        }

        private void AboutDeviceItem_Click(object sender, RoutedEventArgs e)
        {
            AboutDeviceBox aboutDeviceBox = new AboutDeviceBox();
            aboutDeviceBox.TopMost = true;
            aboutDeviceBox.Show();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutBox aboutBox = new AboutBox();
            aboutBox.TopMost = true;            
            aboutBox.Show();            
        }

        /// <summary>
        /// The user guide setting is a folder path relative to the assembly folder, opened through
        /// the shell only when it exists.
        /// </summary>
        private void userGuideItem_Click(object sender, RoutedEventArgs e)
        {
            string targetPath = Path.Combine(projectDirectory, Properties.Settings.Default.UserGuideDirectory);
            if (Directory.Exists(targetPath))
                Process.Start(new ProcessStartInfo(targetPath) { UseShellExecute = true });
        }

        private void releaseNoteItem_Click(object sender, RoutedEventArgs e)
        {
            string targetPath = Path.Combine(projectDirectory, "README.md");
            if (File.Exists(targetPath))
                Process.Start(new ProcessStartInfo(targetPath) { UseShellExecute = true });
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Application.Current.Shutdown();
        }
        
        /// <summary>
        /// When nothing is selected, selects the row whose FileName matches the selected
        /// configuration; the position in BoardConfigList is used as the list view index.
        /// </summary>
        private void BoardConfig_menuOpened(object sender, RoutedEventArgs e)
        {
            if (BoardConfigListView.SelectedIndex == -1 && BoardConfigListView.Items.Count > 0 && myModel.SelectedBoardConfig != null)
            {
                int index = 0;
                foreach (BoardConfigData configData in myModel.BoardConfigList)
                {
                    if (configData.FileName == myModel.SelectedBoardConfig.FileName)
                    {
                        BoardConfigListView.SelectedIndex = index;
                        break;
                    }
                    index++;
                }
            }
        }

        private void Connection_menuOpened(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When the saved MAC is set and nothing is selected, the matching device is selected; any
        /// existing selection counts as found without checking its MAC.
        /// </summary>
        private void BLE_devices_menuOpened(object sender, RoutedEventArgs e)
        {
            // This sets correct BLE device selected in listbox if user has selected one before

            bool foundCorrectDevice = false;

            if (Properties.Settings.Default.Selected_BLE_MAC != "")
            {
                if (BLEDevicesListView.SelectedItem == null)
                {

                    foreach (var item in BLEDevicesListView.Items)
                    {
                        BLEDevice tmpDev = (BLEDevice)item;
                        if (tmpDev.MAC == Properties.Settings.Default.Selected_BLE_MAC)
                        {
                            BLEDevicesListView.SelectedItem = item;
                            foundCorrectDevice = true;
                            break;
                        }
                    }

                }
                else
                {
                    foundCorrectDevice = true;
                }
            }

            // Selected device wasn't found, clear the selection
            if (!foundCorrectDevice)
            {
                Properties.Settings.Default.Selected_BLE_MAC = "";
                Properties.Settings.Default.Save();
            }


        }

        /// <summary>
        /// Minimum widths in the view model and current widths are set to the same values before
        /// the notifications are cleared.
        /// </summary>
        private void ResetNotificationsListView()
        {
            myModel.NotificationColumn2minWidth = 100;
            NotificationsColumn2.Width = 100;
            myModel.NotificationColumn3minWidth = 150;
            NotificationsColumn3.Width = 150;
            myModel.NotificationColumn4minWidth = 150;
            NotificationsColumn4.Width = 150;
            myModel.Notifications.Clear();
        }

        private void NotificationsClearButton_Click(object sender, RoutedEventArgs e)
        {
            ResetNotificationsListView();
        }

        private void PlotterClearButton_Click(object sender, RoutedEventArgs e)
        {
            myModel.ClearPlot();
        }

        private void GridViewColumnHeader_SizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            // Clamps a column to 50: dragging it to 30 sets it back to 50.
            if (sizeChangedEventArgs.NewSize.Width <= 50)
            {
                ((GridViewColumnHeader)sender).Column.Width = 50;
            }
            sizeChangedEventArgs.Handled = true;
        }

        private void OnStreamMenuItemMouseEnter(object sender, MouseEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            StreamMenuItemViewModel si = (StreamMenuItemViewModel)mi.DataContext;
            string stream = si.Stream;

            if (si.HasSubItems)
            {
                mi.IsSubmenuOpen = true;
            }

            // Streams backed by a .json or .JSON file take their description from the file's "doc"
            // member; others use fixed text for known names or clear it.
            if (myModel.streamConfigFilePaths.Keys.Contains(stream) && (myModel.streamConfigFilePaths[stream].EndsWith(".json") || myModel.streamConfigFilePaths[stream].EndsWith(".JSON")))
            {
                    dynamic parsed_config = myModel.ReadJSON(myModel.streamConfigFilePaths[stream], "doc");
                    
                    if (parsed_config != null)
                    {
                        myModel.StreamDocFromJSON = parsed_config;
                    }
                    else
                    {
                        myModel.StreamDocFromJSON = "";
                    }
            }
            else
            {
                switch (stream)
                {
                    case "KXG03_KX122_DT_FF":
                        myModel.StreamDocFromJSON = "Read KXG03 gyroscope and accelerometer at 100 Hz ODR" + "\n" + "Get double tap and free fall interrupts from KX122";
                        break;

                    case "KXG03_KX126_DT_FF":
                        myModel.StreamDocFromJSON = "Read KXG03 gyroscope and accelerometer at 100 Hz ODR" + "\n" + "Get double tap and free fall interrupts from KX126";
                        break;

                    case "KXG08_KX122_DT_FF":
                        myModel.StreamDocFromJSON = "Read KXG08 gyroscope and accelerometer at 100 Hz ODR" + "\n" + "Get double tap and free fall interrupts from KX122";
                        break;

                    default:

                        //stream names gone through that should have else implementations but dont, just reset
                        myModel.StreamDocFromJSON = ""; //reset the bar, so there will be no inaccurate/updated information on the streams
                        break;
                }

            }



        }

        /// <summary>
        /// The sender may be a ComboBoxItem or a ListViewItem; for other types backingFile stays
        /// empty.
        /// </summary>
        private void OnBoardConfigListViewItemMouseEnter(object sender, MouseEventArgs e)
        {
            //listviewitem depends on which one sender is
            string backingFile = "";
            //Configuration file

            if (sender.GetType() == typeof(System.Windows.Controls.ComboBoxItem))
            {
                backingFile = ((BoardConfigData)((System.Windows.Controls.ComboBoxItem)sender).Content).FileName;
            }
            else if (sender.GetType() == typeof(System.Windows.Controls.ListViewItem)) //existing implementation assumes list view item
            {
                backingFile = ((BoardConfigData)((System.Windows.Controls.ListViewItem)sender).Content).FileName;
            }

            if (myModel.boardConfigFilePaths.Keys.Contains(backingFile) && (myModel.boardConfigFilePaths[backingFile].EndsWith(".json") || myModel.boardConfigFilePaths[backingFile].EndsWith(".JSON")))
            {
                // The configuration's doc text is read only when the hovered file differs from the
                // previous one.
                if (lastFocusedBoardConfig != backingFile)
                {
                        dynamic confDoc = myModel.ReadJSON(myModel.boardConfigFilePaths[backingFile], "configuration.doc");

                        if (confDoc != null)
                        {
                            myModel.BoardDocFromJSON = confDoc;
                        }
                        else
                        {
                            myModel.BoardDocFromJSON = "";
                        }

                    lastFocusedBoardConfig = backingFile;
                    
                }
                
            }
            else
            {
                myModel.StreamDocFromJSON = "";
            }

        }

        private void DynamicTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marking it handled stops the selection event from bubbling to enclosing selectors.
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
        }

        /// <summary>
        /// After loading, refreshes the board configuration list, fetches the cloud version and
        /// warns about a second running instance.
        /// </summary>
        private void MyMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            myModel.RefreshBoardConfigList();
            myModel.DownloadCloudVersion();
            CheckIfGUIProcessRunning();
        }

        private void EVKStateButton_Click(object sender, RoutedEventArgs e)
        {
            // A click moves Connected to Ready; other states are left unchanged.
            if (myModel.EVKState == EVK_state.Connected)
            {
                myModel.EVKState = EVK_state.Ready;
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scv = (ScrollViewer)sender;
            // Scrolls by the raw wheel delta: one notch away from the user gives +120 and moves
            // the offset up by 120.
            scv.ScrollToVerticalOffset(scv.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private double[] GetPlotterTabFloatingPosition()
        {
            // Center of the floating plotter: left 100 with width 400 gives x = 300.
            double posX = this.PlotterTab.FloatingLeft + (this.PlotterTab.FloatingWidth / 2.0);
            double posY = (this.PlotterTab.FloatingTop + this.PlotterTab.FloatingHeight / 2.0);

            return new double[] { posX, posY };
        }

        /// <summary>
        /// Last center computed while the plotter floated unmaximized; used while
        /// plotterTabWasMaximized is set.
        /// </summary>
        private double[] prevPlotterTabFloatingPos = new double[] { 0.0, 0.0 };

        /// <summary>
        /// Targets the maximized floating plotter's center, the saved pre-maximize center, the
        /// current floating center, or the main window's center when the plotter is docked.
        /// </summary>
        public void CenterWindow2Plotter(Window windowObject)
        {

            double[] coordinates = new double[2];

            if (this.PlotterTab.IsFloating)
            {

                if (this.PlotterTab.IsMaximized)
                {
                    coordinates = this.GetPlotterTabFloatingPosition();
                }
                else
                {
                    if (this.plotterTabWasMaximized)
                    {
                        coordinates[0] = this.prevPlotterTabFloatingPos[0];
                        coordinates[1] = this.prevPlotterTabFloatingPos[1];
                    }
                    else
                    {
                        coordinates = this.GetPlotterTabFloatingPosition();
                        this.prevPlotterTabFloatingPos = coordinates;
                    }
                    
                }
            }

            else
            {
                coordinates[0] = (this.Left + this.Width / 2.0);
                coordinates[1] = (this.Top + this.Height / 2.0);
            }

            // The popup's own size centers it on the point: x 600 with width 400 gives Left 400.
            windowObject.Left = coordinates[0] - (windowObject.Width / 2);
            windowObject.Top = coordinates[1] - (windowObject.Height / 2);
        }
    }
}
