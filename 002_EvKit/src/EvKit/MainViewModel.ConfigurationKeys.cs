/*
 * Turns JSON configuration key files into ConfigKey objects, decides which key is active and
 * exposes that choice to data binding. HandleConfigurationKeys either loads the remembered key
 * directly through GetDataFromConfigurationKeyFile, or scans confKeysDirectory. From the scan it
 * auto-selects a single file, or it fills ConfigKeyList and opens ConfigurationSelectionWindow. A
 * changed choice queues ChangeProductFamilyTask on the window dispatcher. SelectedConfigKey,
 * ConfigKeyList and the reconfigure flags are view-model state shared with the dialog, which
 * receives this instance. DownloadCloudVersion separately compares the running GUI version with
 * the cloud maximum and then locates the wake-up image.
 */
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Notifications.Wpf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        // Get configuration key data from file
        private ConfigKey GetDataFromConfigurationKeyFile(string confKeyFilePath)
        {
            // The method always returns this object, even when reading fails, so callers get a
            // non-null key; if an exception occurs, fields not yet assigned keep these defaults.
            ConfigKey configKey = new ConfigKey() { Doc = "doc is missing!", File = ""};

            try
            {
                if(!File.Exists(confKeyFilePath))
                {
                    LogHelper.Instance.PrintToAppErrorLog("GetDataFromConfigurationKeyFile: confKeyFilePath does not exist " 
                        + confKeyFilePath, LogMsgType.ERROR);
                    // Get list of .json files from the configuration keys files directory
                    DirectoryInfo confKeysDir = new DirectoryInfo(confKeysDirectory);
                    // When the requested path is missing, the first .json file in
                    // confKeysDirectory is used instead; if the directory is absent or empty, the
                    // missing path is kept.
                    if (confKeysDir.Exists)
                    {
                        FileInfo[] JSONFiles = confKeysDir.GetFiles("*.json");
                        foreach (FileInfo currentFile in JSONFiles)
                        {
                            confKeyFilePath = currentFile.FullName;
                            // Only the first match matters, so the loop stops after one
                            // assignment.
                            break;
                        }
                    }
                }
                // A null result for the "doc" property leaves the placeholder text in Doc.
                var confGuiDoc = ReadJSON(confKeyFilePath, "doc");
                if (confGuiDoc != null)
                {
                    configKey.Doc = confGuiDoc;
                }

                // Append version string to the doc
                string confMainWindowDoc = myMainWindow.originalAppTitle != "" ? myMainWindow.originalAppTitle : myMainWindow.Title;
                confMainWindowDoc += myMainWindow.GetAppVersionString();
                // A separating space is added only when Doc lacks a leading one, so with prefix
                // "T1" and Doc "Sensor" the result is "T1 Sensor", and with Doc " Sensor" it is
                // also "T1 Sensor".
                configKey.DocWithTitle = confMainWindowDoc + (configKey.Doc.StartsWith(" ")? configKey.Doc : " " + configKey.Doc);
                // These are taken from confKeyFilePath after any fallback, so they describe the
                // file actually read; for example "C:\k\a.json" gives File "a.json" and Name "a".
                configKey.File = Path.GetFileName(confKeyFilePath);
                configKey.FullName = Path.GetFullPath(confKeyFilePath);
                configKey.Name = Path.GetFileNameWithoutExtension(confKeyFilePath);
                configKey.LoadingOngoing = true;
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("GetDataFromConfigurationKeyFile: Error in getting data from the configuration key file: ",
                    ex, LogMsgType.ERROR);
            }
            
            return configKey;
        }

        /// <summary>
        /// Properties are read once, and read again after a reset so they reflect the default
        /// values rather than the discarded ones.
        /// </summary>
        private void InitializeAppSettings()
        {
            InitializeUserSettingProperties();

            // In case the processed application settings version is not the same as current, reset the settings
            if (Settings.Default.UseDefaultAppConfigSettings == true)
            {
                Settings.Default.Reset();
                InitializeUserSettingProperties();
            }
        }

        /// <summary>
        /// The first branch is taken only when a name is set, reconfigure is false and
        /// isDefaultSelectedConfigKeyNameIsValid() returns false. Because of the single &amp;, that
        /// check runs whenever the name is non-empty.
        /// </summary>
        private void HandleConfigurationKeys(bool reconfigure = false)
        {
            // JSON configuration keys handling does not support serial port application configurations
            if (SelectedConfigKeyName != "" && reconfigure == false & !isDefaultSelectedConfigKeyNameIsValid())
            {
                if (SelectedConfigKeyPath == null)
                {
                    string fileName = Settings.Default.Selected_Configuration + ".json";
                    // For a saved Selected_Configuration "X", this builds
                    // projectDirectory\ConfigurationKeys\X.json.
                    SelectedConfigKeyPath = Path.Combine(projectDirectory, "ConfigurationKeys", fileName);
                }
                SelectedConfigKey = GetDataFromConfigurationKeyFile(SelectedConfigKeyPath);

                // Path and name are copied back so they follow any fallback file that
                // GetDataFromConfigurationKeyFile chose.
                SelectedConfigKeyPath = SelectedConfigKey.FullName;
                SelectedConfigKeyName = SelectedConfigKey.Name;
            }
            else
            {
                try
                {
                    // The flag stays set for the whole scan; the finally block clears it on every
                    // exit, including the early return and exceptions.
                    reconfigureProductFamilyOngoing = true;
                    if (Directory.Exists(confKeysDirectory))
                    {
                        DirectoryInfo confKeysDir = new DirectoryInfo(confKeysDirectory);
                        FileInfo[] JSONFiles = confKeysDir.GetFiles("*" + confKeyPostFix );

                        // With exactly one file and no forced reconfigure, it is selected without
                        // a dialog. Name here is the FileInfo name including the extension. With
                        // zero files and no reconfigure, nothing is selected.
                        if (JSONFiles.Length == 1 && reconfigure == false)
                        {
                            // Automatically select the only available configuration
                            SelectedConfigKeyName = JSONFiles[0].Name;
                            SelectedConfigKeyPath = JSONFiles[0].FullName;
                        }
                        else if (JSONFiles.Length > 1 | reconfigure)
                        {
                            // Ask user to select the configuration, if multiple configurations available

                            // Initialize the list if not already done
                            if (ConfigKeyList == null)
                            {
                                // The first time the list is built, it starts with the current
                                // selection so that the selection appears in the dialog.
                                ConfigKeyList = new ObservableCollection<ConfigKey>();
                                if(SelectedConfigKey != null)
                                {
                                    ConfigKeyList.Add(SelectedConfigKey);
                                }
                            }
                            else
                            {
                                // Remove unavailable configuration keys from the configuration list
                                foreach (ConfigKey configKey in ConfigKeyList.ToList<ConfigKey>())
                                {
                                    if ( SelectedConfigKey == null || configKey.File != SelectedConfigKey.File)
                                    {
                                        ConfigKeyList.Remove(configKey);
                                    }
                                }
                            }
                            
                            // Add available configuration keys to the list
                            foreach (FileInfo currentFile in JSONFiles)
                            {
                                // Every file is re-read, but the selected key's file is skipped to
                                // avoid a duplicate: with a.json selected and files a and b, the
                                // list becomes the kept a plus a fresh b.
                                ConfigKey tempKey = GetDataFromConfigurationKeyFile(currentFile.FullName);
                                if ( SelectedConfigKey == null || tempKey.File != SelectedConfigKey.File)
                                {
                                    ConfigKeyList.Add(tempKey);
                                }
                            }

                            if(ConfigKeyList.Count == 0)
                            {
                                ShowSystemMessageBox("No product family configurations available", "BRANORIA EVK product family selection", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                // This return skips the ConfigKeysAvailable notification at the
                                // end of the method, but the finally block still runs.
                                return;
                            }

                            // Check the product family configuratin key cloud version if we are online
                            InternetConnectionState = GetInternetConnectionState();
                            isConfigUpToDateCancellationtoken = new CancellationTokenSource();
                            var cancellationtoken = isConfigUpToDateCancellationtoken.Token;
                            // The up-to-date check runs in the background while the modal dialog
                            // is open and is not awaited; its token is cancelled as soon as the
                            // dialog closes.
                            var task = Task.Run(() => executeIsConfigUpToDateTask(cancellationtoken));

                            // Show the configuration selection window
                            reconfigureProductFamilyDialogShown = true;
                            ConfigurationSelectionWindow popWin = new ConfigurationSelectionWindow(this, reconfigure);
                            // ShowDialog blocks here until the window closes; the selection made
                            // in it is read from SelectedConfigKey afterwards.
                            popWin.ShowDialog();
                            isConfigUpToDateCancellationtoken.Cancel();
                            reconfigureProductFamilyDialogShown = false;
                            // During shutdown, the selection is not applied.
                            if (AppClosing)
                            {
                                return;
                            }
                            SelectedConfigKeyPath = SelectedConfigKey.FullName;
                            SelectedConfigKeyName = SelectedConfigKey.Name;

                            // Keys are compared by Name. The change is queued at Background
                            // priority, so ChangeProductFamilyTask starts only after this method
                            // has returned and the flag has been cleared.
                            if (PreviousConfigKey == null || SelectedConfigKey.Name != PreviousConfigKey.Name)
                            {
                                // Selected config key has changed => reconfigure is needed
                                reconfigureProductFamilyOngoing = false;
                                myMainWindow.Dispatcher.InvokeAsync(async () =>
                                {
                                    await ChangeProductFamilyTask();
                                }, DispatcherPriority.Background);
                            }
                        }
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog("HandleConfigurationKeys: ConfigurationKeys directory does not exist", LogMsgType.ERROR);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("HandleConfigurationKeys: Error in handling configuration keys: ",
                        ex, LogMsgType.ERROR);
                }
                finally
                {
                    reconfigureProductFamilyOngoing = false;
                }
            }

            // Raised so that bindings re-query the directory, whose contents may differ from the
            // last check.
            RaisePropertyChanged("ConfigKeysAvailable");
        }

        /// <summary>
        /// Reverts to the previous key and recomputes downloadKeyFileName for it; with no previous
        /// key this does nothing.
        /// </summary>
        private void RestorePreviousConfigKey()
        {
            if (PreviousConfigKey != null)
            {
                SelectedConfigKey = PreviousConfigKey;
                downloadKeyFileName = GetDownloadKeyName();
            }
        }

        /// <summary>
        /// Both notifications are raised because bindings on ConfigKeysAvailable are refreshed
        /// together with the list.
        /// </summary>
        public ObservableCollection<ConfigKey> ConfigKeyList
        {
            get { return this.config_key_list; }
            set
            {
                config_key_list = value;
                RaisePropertyChanged("ConfigKeyList");
                RaisePropertyChanged("ConfigKeysAvailable");
            }
        }

        public ConfigKey SelectedConfigKey
        {
            get { return this.selected_config_key; }
            set
            {
                // Only replacing an existing key with a non-null one is logged; the first
                // assignment and clearing to null are not logged.
                if (selected_config_key != null && value != null)
                {
                    LogHelper.Instance.PrintToSystemLog(String.Format("Configuration: {0} \"{1}\"", value.File, value.Doc), false);
                }

                selected_config_key = value;
                RaisePropertyChanged("SelectedConfigKey");
                // ConfigKeySelected has no setter, so its change is signalled here.
                RaisePropertyChanged("ConfigKeySelected");
            }
        }

        public bool ConfigKeySelected
        {
            get
            {
                return SelectedConfigKey != null ? true : false;
            }
        }

        /// <summary>
        /// Scans the directory on every read. The result is true only for more than one file, which
        /// matches the automatic selection of a single file in HandleConfigurationKeys; errors are
        /// logged and yield false.
        /// </summary>
        public bool ConfigKeysAvailable
        {
            get
            {
                bool retVal = false;
                try
                {
                    if (Directory.Exists(confKeysDirectory))
                    {
                        DirectoryInfo confKeysDir = new DirectoryInfo(confKeysDirectory);
                        FileInfo[] JSONFiles = confKeysDir.GetFiles("*" + confKeyPostFix);
                        if (JSONFiles.Length > 1)
                        {
                            retVal = true;
                        }
                    }
                }
                catch(Exception ex)
                {
                    LogHelper.Instance.PrintToAppErrorLog("ConfigKeysAvailable: Cannot check the key availability: ",
                        ex, LogMsgType.ERROR);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; exceptions are handled inside rather
        /// than propagated.
        /// </summary>
        public async void DownloadCloudVersion()
        {
            try
            {
                await CheckGUICloudVersion(true);

                if (CloudVersionInfo != null)
                {
                    AppVersionData evkMaxVersion = GetAppVersionDataFromVersionString(CloudVersionInfo.evk_max);
                    AboutBoxURL = CloudVersionInfo.url;
                    CloudVersionEVK_MAX = CloudVersionInfo.evk_max;

                    // The update prompt or log appears only when CompareGUIVersions returns true
                    // for the running version against evk_max.
                    if (CompareGUIVersions(AppVersionInfo, evkMaxVersion))
                    {
                        if (AboutBoxURL != null && AboutBoxURL != "")
                        {
                            // If user ask the page to be opened open it
                            if (ShowSystemMessageBox("There is a new BRANORIA EVK GUI software ready to be installed. Click Yes if you want to open the BRANORIA EVK software website"
                                , "Software update", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                            {
                                // UseShellExecute lets the URL open in the system's default
                                // handler instead of being run as an executable.
                                Process.Start(new ProcessStartInfo(AboutBoxURL) { UseShellExecute = true });
                            }
                        }
                        else
                        {
                            LogHelper.Instance.PrintToSystemLog("There is a new BRANORIA EVK GUI software ready to be installed");
                        }
                    }
                }
                else
                {
                    // A missing CloudVersionInfo is logged as an error only when the connection
                    // state is ONLINE; offline, it is expected and stays silent.
                    if(InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE)
                    {
                        LogHelper.Instance.PrintToAppErrorLog("DownloadCloudVersion Error in retreiving BRANORIA EVK GUI version ", LogMsgType.ERROR);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Error in DownloadCloudVersion ", ex, LogMsgType.ERROR);
                // Returning here means a failed version check also skips the wake-up image lookup
                // below.
                return;
            }

            // Get Wake up image
            try
            {
                var hdDirectoryInWhichToSearch = new DirectoryInfo(Path.Combine(projectDirectory, "Resources"));

                // Assumption: only one file in the Resource / GUI Dependent Data / Wake up Image folder starting with name "wakeup"
                // If this contracte is not fulfilled the last file will be selected
                var filesInDir = hdDirectoryInWhichToSearch.GetFiles("wakeup*");
                // If no file matches "wakeup*", WakeUpImageName keeps its previous value.
                foreach (var foundFile in filesInDir)
                {
                    WakeUpImageName = foundFile.FullName;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Error in retreiving WakeUp Image ", ex, LogMsgType.ERROR);
            }
        }
    }
}
