/*
 * Starts the WPF application either as a GUI or, when "--cli" appears among the command-line
 * arguments, as a console tool. OnStartup first enables an optional debug log, resets the cached
 * configuration state, and checks that the per-user settings file can be opened, offering to
 * delete it when it is corrupt. It then shows a splash window on its own STA thread and waits
 * until that window exists before going on. In CLI mode it attaches a console, parses Options, and
 * either streams sensor data through DataLogger (messaging or test mode) or processes an input
 * file, ending the process through ExitFromApplication. In GUI mode it shows MainWindow modally
 * and shuts down once it closes.
 */
using CommandLine;
using CommandLine.Text;
using Connection;
using Logger;
using EvKit.Properties;
using SensorFusion;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.ViewModel;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using DataLogger = Logger.DataLogger;

namespace EvKit
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Relative path, so it resolves against the process working directory; creating this file
        /// is what switches the debug log on.
        /// </summary>
        private static string debugLogFile = @"debuglog.txt";
        /// <summary>
        /// Set once by EnableAppDebugLog at startup; WriteToAppDebugLog also re-checks that the
        /// file still exists, so deleting it while running stops further writes.
        /// </summary>
        public static bool ApplicationDebugEnabled = false;

        /// <summary>
        /// Used for command line settings parsing
        /// </summary>
        private Parser cliParser = new Parser();
        /// <summary>
        /// Holds default values until CLI parsing succeeds, when the WithParsed callback replaces
        /// it with the parsed instance; MessagingMode and TestMode read whichever instance is
        /// current.
        /// </summary>
        public Options options = new Options();

        //Splash screen support
        public static ISplashScreen splashScreen;
        /// <summary>
        /// Signalled by the splash thread once splashScreen is assigned and the window is shown;
        /// OnStartup blocks on it so the main window is not created before the splash.
        /// </summary>
        private ManualResetEvent ResetSplashCreated;
        /// <summary>
        /// Marked as a background thread, so it does not keep the process alive if the application
        /// ends during the two-second splash.
        /// </summary>
        private Thread SplashThread;

        /// <summary>
        /// True when either a socket or a named-pipe connection is requested; in CLI mode this
        /// lifts the input-file requirement and keeps the startup thread looping.
        /// </summary>
        public bool MessagingMode => options.SocketMode || options.UseNamedPipe;
        public bool TestMode => options.TestMode;

        /// <summary>
        /// Verifies, that the current executable path has a valid length after build or not.
        /// </summary>
        private void CheckExecutablePathLength()
        {
            // The assembly directory length plus 80 reserved characters must not exceed 245; for
            // example, a 170-character directory gives 250 and triggers the warning.
            int validMaxLength = 245; //Estimated value
            int currDirLength = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).Length;
            int estimatedAdditionalLength = 80; //Estimated value for dest. path

            if ((currDirLength + estimatedAdditionalLength) > validMaxLength)
            {
                MessageBoxResult result = MessageBox.Show(
                    $"Application directory path length exceeds the Windows maximum value!\nPlease move the application content to a location with shorter path.",
                    $"Invalid application directory",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK,
                    MessageBoxOptions.DefaultDesktopOnly);
                if (result == MessageBoxResult.OK)
                {
                    Shutdown();
                }
            }
        }

        /// <summary>
        /// Handles if user closes console window
        /// with console `X` button.
        /// </summary>
        /// <param name="reason">Reason parameter is ignored at the moment</param>
        /// <returns>It is not used at the moment</returns>
        private static bool OnConsoleCloseEvent(int reason)
        {
            // Any console control event, whatever its reason code, ends the process with exit code
            // 1 through the shared cleanup path.
            ExitFromApplication(1);
            return true;
        }

        /// <summary>
        /// Method cleanups resources for console application
        /// and exits the application.
        /// It can be used directly in code, e.g. when no valid data received.
        /// </summary>
        /// <param name="returnCode">Returns return code of application</param>
        private static void ExitFromApplication(int returnCode = 0)
        {
            //Terminate connection if necessary
            if (ConnectionInterface.IsConnected())
            {
                // Disconnects before the console is detached and the process exits, so an open
                // connection is closed rather than dropped by Environment.Exit.
                ConnectionInterface.Disconnect(false);
            }

            Console.Out.WriteLine("BRANORIA EVK CLI stopped");
            // Detaches only after the final message, so that message still reaches the attached
            // console.
            ConsoleWindow.DetachConsoleWindow();

            // Terminates the process with the given code, so code after any call to this method is
            // not reached.
            Environment.Exit(returnCode);
        }

        /// <summary>
        /// Check if application had been started with debug mode or not
        /// </summary>
        private static void EnableAppDebugLog()
        {
            if (File.Exists(debugLogFile))
            {
                ApplicationDebugEnabled = true;
            }
        }

        /// <summary>
        /// Writes debug message into dedicated log file if log file exists
        /// </summary>
        /// <param name="debugMessage"></param>
        public static void WriteToAppDebugLog(string debugMessage)
        {
            if (ApplicationDebugEnabled && File.Exists(debugLogFile))
            {
                try
                {
                    // The writer is opened in append mode and disposed after each message, so
                    // every line is flushed at once and the file is not held open between writes.
                    using (var stream = new StreamWriter(debugLogFile, true))
                    {
                        stream.WriteLine(LogHelper.FormatLogMessage(debugMessage, false));
                    }
                }
                catch (Exception)
                {
                    // A failed write is reported to the error log instead of propagating to the
                    // caller.
                    LogHelper.Instance.PrintToAppErrorLog($"Cannot write to {debugLogFile}", LogMsgType.DEBUG);
                }
            }
        }

        /// <summary>
        /// Runs the whole application lifetime inside the startup event: it returns only after the
        /// GUI window closes, while in CLI mode it ends the process itself. The settings checks sit
        /// in their own try block, so a failure there is logged and startup still goes on to the
        /// splash and main window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {

            try
            {
                // Must come first so that the startup message below is written when the debug file
                // exists.
                EnableAppDebugLog();
                WriteToAppDebugLog("BRANORIA EVK GUI startup");
                //Mandatory
                ResetConfigMechanism();

                //get a reference to the Aero theme resource dictionary
                Uri resourceLocator = new Uri("PresentationFramework.Aero;V3.0.0.0;31bf3856ad364e35;component\\themes/aero.normalcolor.xaml", UriKind.Relative);

                //apper als far down as possable in the Merged collection
                Resources.MergedDictionaries.Add(Application.LoadComponent(resourceLocator) as ResourceDictionary);

                ////check user setting mechanism work or not
                try
                {
                    //because temmpt to access user setting toy trigger expection
                    System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                }
                catch (ConfigurationErrorsException exUserSetting)
                {
                    // Stays empty unless the exception supplies a name; the check before deleting
                    // keeps an empty name from reaching File.Delete.
                    string filename = "";
                    try
                    {
                        filename = exUserSetting.Filename;
                        //delete all of file
                        if (MessageBox.Show(
                            $"BRANORIA EVK has detected that your user settings file ({filename}) has become corrupted. This may be due to a crash or improper exiting of the program. Your user settings must be reseted to default values in order to continue.\n\nClick Yes to reset your user settings.\n\nClick No if you wish to attempt manual repair or to rescue information from the settings file before restarting the application.",
                            "Corrupt user settings",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Hand,
                            MessageBoxResult.Yes,
                            MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
                        {
                            if (filename != "" && File.Exists(filename))
                            {
                                // Removes the corrupt file so the next read does not parse its
                                // content again; nothing is rewritten here.
                                File.Delete(filename);
                            }
                            else
                            {
                                LogHelper.Instance.PrintToAppErrorLog("App::OnStartup: Unable to solve user settings problem, because file was not found or accessible!", LogMsgType.ERROR);
                            }
                        }
                        else
                        //just exit
                        {
                            // Choosing No ends the process at once without the normal WPF shutdown
                            // and leaves the file untouched for manual repair.
                            Process.GetCurrentProcess().Kill();       //kill is more violent
                        }
                    }
                    catch (Exception exHandling)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("App::OnStartup: Unable to solve user settings problem: ", exHandling, LogMsgType.ERROR);
                    }
                }
                catch (Exception otherEx)
                {
                    // Other errors while opening the configuration are logged, and startup
                    // continues.
                    LogHelper.Instance.PrintToAppErrorLog("App::OnStartup: Unable to access user setting: ", otherEx, LogMsgType.ERROR);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the whole settings phase is logged and does not stop the splash
                // and window startup below.
                LogHelper.Instance.PrintToAppErrorLog("App::OnStartup", ex, EvKit.SensorInfrastructure.Interfaces.LogMsgType.INFO);
            }


            try
            {
                //Splash Screen Thread
                ResetSplashCreated = new ManualResetEvent(false);
                SplashThread = new Thread(ShowSplash);
                // WPF windows need a single-threaded apartment, so the splash thread is set to STA
                // before it starts.
                SplashThread.SetApartmentState(ApartmentState.STA);
                SplashThread.IsBackground = true;
                SplashThread.Name = "Splash Screen";
                SplashThread.Start();

                // Blocks until ShowSplash has shown its window and assigned splashScreen.
                ResetSplashCreated.WaitOne();

                base.OnStartup(e);

                // The array still holds the executable path as its first element; the parser below
                // gets the arguments after it.
                string[] arguments = Environment.GetCommandLineArgs();

                //Check executable path length
                CheckExecutablePathLength();

                //Check if CLI mode required or not
                if (arguments.Contains("--cli"))
                {
                    //CLI mode

                    //Handle command line setting parsing here
                    ConsoleWindow.AttachConsoleWindow();
                    ConsoleWindow.SetConsoleCtrlHandler(OnConsoleCloseEvent, true);

                    // Skip(1) drops the executable path. The "is Parsed<Options>" test is false
                    // when parsing fails; the block is then skipped and the process exits with
                    // code 0 through ExitFromApplication below.
                    if (Parser.Default.ParseArguments<Options>(arguments.Skip(1)).WithParsed(parsed => options = parsed) is Parsed<Options>)
                    {
                        // An input file is needed only for plain file processing; messaging mode
                        // never leaves its loop and test mode never reaches ReadFileData.
                        if (!MessagingMode && !TestMode && options.InputFile == null)
                        {
                            Console.Out.WriteLine(@"Input file parameter missing!");
                            Console.Out.Write(options.GetUsage());
                            ExitFromApplication(1);
                        }

                        //Start main window
                        MainWindow mainWindow = new MainWindow();
                        Console.Out.WriteLine("BRANORIA EVK CLI started");


                        if (TestMode)
                        {
                            // Test mode always records sensor data, whatever the command-line flag
                            // says.
                            options.AddSensorData = true;

                            //Set default output file, if user not set it
                            if (options.OutputFile == null)
                            {
                                // Each part falls back to the main window's model when its option
                                // is empty; for example, board A, stream B and connection usb give
                                // A__B__USB__test_data.txt.
                                options.OutputFile = $"{(options.BoardConfig != "" ? options.BoardConfig : mainWindow.myModel.BoardConfig)}__{(options.StreamConfig != "" ? options.StreamConfig : mainWindow.myModel.SensorStreamConfig)}__{options.Connection.ToUpper()}__test_data.txt";
                            }
                        }

                        // Logging starts before the mode loops below, which either poll DataLogger
                        // state or just wait.
                        DataLogger.StartCli(options);
                        //Loop infinite until application closes
                        if (MessagingMode)
                        {
                            // This loop has no exit, so in messaging mode the process ends from
                            // elsewhere, for example through the console close handler.
                            while (true)
                            {
                                Thread.Sleep(1);
                            }
                        }

                        if (TestMode)
                        {
                            var testTimer = Stopwatch.StartNew();

                            while (true)
                            {
                                try
                                {
                                    // A TestSampleCount of 0 means no sample limit; with 100, the
                                    // loop breaks as soon as DataLogger.dataIndex is 100 or more.
                                    if (options.TestSampleCount != 0 && DataLogger.dataIndex >= options.TestSampleCount)
                                    {
                                        DataLogger.testSampleCountReachedInCLImode = true;
                                        Console.Error.WriteLine($"Sample count ({options.TestSampleCount}) reached");
                                        DataLogger.Stop();
                                        mainWindow.Close();
                                        break;
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }

                                // The timeout ends the process with exit code 1 from inside the
                                // loop, so the data-change check below is not reached.
                                if (testTimer.Elapsed.Minutes >= 5)
                                {
                                    Console.Error.WriteLine("Maximum wait time (five minutes) exceeded in test mode");
                                    DataLogger.Stop();
                                    mainWindow.Close();
                                    ExitFromApplication(1);
                                }

                                // The 1 ms sleep keeps the polling loop from spinning at full CPU.
                                Thread.Sleep(1);
                            }

                            //Exit application if the function did not return value
                            if (!DataLogger.sensorDataChanges)
                            {
                                Console.Error.WriteLine("ERROR: The received data did not change, device probably not active!");
                                DataLogger.Stop();
                                mainWindow.Close();
                                ExitFromApplication(1);
                            }
                        }
                        else
                        {
                            //Open provided file
                            Trace.WriteLine(options.InputFile);
                            // Initialize runs before ReadFileData so that the fusion state is set
                            // up before the file is read.
                            SensorFusion.SensorFusion.Initialize();
                            SensorFusion.SensorFusion.ReadFileData(options.InputFile, true);
                        }
                        // Stops logging for both the test path and the file path before the exit
                        // with code 0.
                        DataLogger.Stop();
                    }
                    // Also reached after a parse failure, so invalid arguments still detach the
                    // console and exit with code 0.
                    ExitFromApplication();
                }
                else
                {
                    //GUI mode
                    MainWindow window = new MainWindow();
                    // ShowDialog blocks here until the main window closes, which keeps OnStartup
                    // running for the whole GUI session.
                    window.ShowDialog();
                }

                // Reached only on the GUI path, because the CLI path ends the process in
                // ExitFromApplication first.
                ViewModelLocator.Cleanup();
                Shutdown();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("App::OnStartup", ex, LogMsgType.ERROR);
                // When an application object exists, the error is shown over the main window if
                // one is set and is then rethrown; without one, it is only logged.
                if (Application.Current != null)
                {
                    if (Application.Current.MainWindow is MainWindow appWindow)
                    {
                        MessageBox.Show(appWindow, ex.ToString());
                    }
                    throw;
                }
            }

        }

        /// <summary>
        /// Runs on the splash thread: it shows the window, releases OnStartup, then keeps the
        /// splash up for two seconds before completing and closing it, however far the main startup
        /// has got.
        /// </summary>
        private void ShowSplash()
        {
            var win = new SplashScreenWindow();
            splashScreen = win;
            win.Show();

            //Let the Application creation start
            ResetSplashCreated.Set();

            Thread.Sleep(2000);
            win.LoadComplete();
            win.Close();
        }

        //Resets the cached configuration state of ConfigurationManager,
        //so the user settings are read again.
        private static void ResetConfigMechanism()
        {
            // Uses reflection to set private static fields of ConfigurationManager and
            // ClientConfigPaths back to their initial values, so the next configuration access
            // rebuilds them. This depends on those non-public field names existing; if one is
            // missing, GetField returns null and SetValue throws.
            typeof(ConfigurationManager)
                .GetField("s_initState", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, 0);

            typeof(ConfigurationManager)
                .GetField("s_configSystem", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, null);

            // First throws if no type named System.Configuration.ClientConfigPaths is found in the
            // configuration assembly.
            typeof(ConfigurationManager).Assembly.GetTypes()
                .First(x => x.FullName == "System.Configuration.ClientConfigPaths")
                .GetField("s_current", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, null);
        }

    }
}
