/*
 * Checks whether the configuration and register-definition archives held in the cloud differ from
 * the copies stored locally, and whether this app's version fits the range the cloud advertises.
 * Each update check reads a config key file and parses it as JSON. It passes that JSON with "hash"
 * to CallSendHttpRequestAsync and compares the two hashes in the response with hash files stored
 * in a per-key folder under projectDirectory. executeIsConfigUpToDateTask runs the per-key check
 * for every entry of ConfigKeyList and writes each key's flags on the main window's dispatcher
 * thread. The methods share fields such as downloadKeyFileName, confContentFile, confContentHash
 * and regContentHash, so a call can see values left by an earlier one.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
using EvKit.SensorInfrastructure;
using System.Configuration;
using System.Threading;
using System.IO.Compression;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Returns (configs changed, registers changed, error). Every failure path returns
        /// errorResponse, which is (false, false, true), so callers must check Item3 before
        /// trusting the first two items.
        /// </summary>
        private async Task<Tuple<bool, bool, bool>> CheckIfThereIsUpdateFromGCPTask()
        {
            string confContentDownloadHash = string.Empty;
            string regContentDownloadHash = string.Empty;

            Tuple<bool, bool, bool> errorResponse = new Tuple<bool, bool, bool>(false, false, true);

            checkingConfigAndRegUpdate = true;

            // If the selected key file is missing, downloadKeyFileName and confContentFile keep
            // whatever values an earlier call left in them, and the check runs against those.
            if (File.Exists(SelectedConfigKeyPath))
            {
                downloadKeyFileName = SelectedConfigKeyName;
                confContentFile = File.ReadAllText(SelectedConfigKeyPath);
            }

            // Hash files sit in a folder named without the extension and the suffix, so both are
            // stripped before the paths are built.
            if (downloadKeyFileName.EndsWith(confKeyPostFix))
            {
                downloadKeyFileName = Path.GetFileNameWithoutExtension(downloadKeyFileName);
            }
            if (downloadKeyFileName.EndsWith(suffix))
            {
                // Exactly suffix.Length characters are cut from the end. For example, a
                // 10-character name with a 2-character suffix keeps its first 8 characters.
                downloadKeyFileName = downloadKeyFileName.Substring(0, downloadKeyFileName.Length - suffix.Length);
            }

            // This overload builds the folder from the literal "Configuration", while
            // isConfigUpToDate uses configFolderName. Both must name the same folder for the two
            // checks to read the same hash files.
            confContentHashFileName = Path.Combine(projectDirectory, "Configuration", downloadKeyFileName, CONTENT_HASH_CONFIG);
            regContentHashFileName = Path.Combine(projectDirectory, "Configuration", downloadKeyFileName, CONTENT_HASH_REGISTERS);

            try
            {
                StringBuilder sb = new StringBuilder(confContentFile);

                // Deserializing without a target type yields a Newtonsoft JToken (a JObject for an
                // object). It is sent as-is as the request body for the "hash" query.
                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(sb.ToString());
                Task<HttpResponseMessage> requestTask = CallSendHttpRequestAsync(json, "hash");

                using (HttpResponseMessage response = await requestTask)
                {
                    // A null response is treated like a failed request rather than dereferenced.
                    if (response == null)
                    {
                        return errorResponse;
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();

                        StringBuilder sbresponse = new StringBuilder(responseContent);

                        dynamic responseJobject = Newtonsoft.Json.JsonConvert.DeserializeObject(sbresponse.ToString());

                        // If the property is absent, GetValue returns null and the cast gives a
                        // null string. A null never equals the empty or stored local hash, so a
                        // missing entry reports an update.
                        confContentHash = (string)responseJobject.GetValue("board_and_stream_cfg.zip");

                        if (File.Exists(confContentHashFileName))
                        {
                            confContentDownloadHash = File.ReadAllText(confContentHashFileName);
                        }

                        // The same response text is parsed a second time, which yields identical
                        // content. The register hash is read from it exactly as the config hash
                        // was.
                        sbresponse = new StringBuilder(responseContent);

                        responseJobject = Newtonsoft.Json.JsonConvert.DeserializeObject(sbresponse.ToString());

                        regContentHash = (string)responseJobject.GetValue("register_definitions.zip");

                        if (File.Exists(regContentHashFileName))
                        {
                            regContentDownloadHash = File.ReadAllText(regContentHashFileName);
                        }

                        // A missing local hash file leaves the stored hash empty. For example, a
                        // remote hash "abc" against "" gives true, so a first run always reports
                        // both archives as new.
                        bool newConfigsAvailable = !string.Equals(confContentHash, confContentDownloadHash);
                        bool newRegistersAvailable = !string.Equals(regContentHash, regContentDownloadHash);

                        return new Tuple<bool, bool, bool>(newConfigsAvailable, newRegistersAvailable, false);
                    }
                    else
                    {
                        // The error is logged only while the connection state is ONLINE, which
                        // keeps offline failures out of the log. The error tuple is returned
                        // either way.
                        if (InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE)
                        {
                            LogHelper.Instance.PrintToAppErrorLog("isUpdateNeededFromProductFamilyChange :: Failed getting a response "
                                                                 , LogMsgType.ERROR);
                        }       
                        return errorResponse; 
                    }
                }
            }
            catch (Exception e)
            {
                // Parse errors, file read errors and request exceptions all end here and are
                // reported as an error, never as "no update".
                LogHelper.Instance.PrintToAppErrorLog("isUpdateNeededFromProductFamilyChange: Error in reading content hash of registers or config ", e
                                                                , LogMsgType.ERROR);
                return errorResponse;
            }
        }

        /// <summary>
        /// Path-driven variant for the per-key list. It returns (any update, error), with (false,
        /// true) on failure. It reads the key file itself and leaves downloadKeyFileName alone, but
        /// it still overwrites the shared confContentHash and regContentHash fields.
        /// </summary>
        private async Task<Tuple<bool, bool>> CheckIfThereIsUpdateFromGCPTask(string confContentHashFileName, string regContentHashFileName, string confKeyFilePath)
        {
            string confContentDownloadHash    = string.Empty;
            string regContentDownloadHash     = string.Empty;

            Tuple<bool, bool> errorResponse = new Tuple<bool, bool>(false, true);


            try
            {
                string confContentFile = File.ReadAllText(confKeyFilePath);

                StringBuilder sb = new StringBuilder(confContentFile);

                dynamic json = Newtonsoft.Json.JsonConvert.DeserializeObject(sb.ToString());
                // The request task is created before the offline check. When offline, the method
                // returns without awaiting it, and its result is dropped.
                Task<HttpResponseMessage> requestTask = CallSendHttpRequestAsync(json, "hash");

                if (InternetConnectionState == INTERNET_CONNECTION_STATE.OFFLINE)
                    return errorResponse;

                using (HttpResponseMessage response = await requestTask)
                {
                    if (response == null)
                    {
                        return errorResponse; 
                    }

                    if (response.IsSuccessStatusCode)
                    {
                        string responseContent = await response.Content.ReadAsStringAsync();

                        StringBuilder sbresponse = new StringBuilder(responseContent);

                        dynamic responseJobject = Newtonsoft.Json.JsonConvert.DeserializeObject(sbresponse.ToString());

                        confContentHash = (string)responseJobject.GetValue("board_and_stream_cfg.zip");

                        if(File.Exists(confContentHashFileName))
                        {
                            confContentDownloadHash = File.ReadAllText(confContentHashFileName);
                        }
                        
                        sbresponse = new StringBuilder(responseContent);

                        responseJobject = Newtonsoft.Json.JsonConvert.DeserializeObject(sbresponse.ToString());

                        regContentHash = (string)responseJobject.GetValue("register_definitions.zip");

                        if (File.Exists(regContentHashFileName))
                        {
                            regContentDownloadHash = File.ReadAllText(regContentHashFileName);
                        }

                        bool newConfigsAvailable = !string.Equals(confContentHash, confContentDownloadHash);
                        bool newRegistersAvailable = !string.Equals(regContentHash, regContentDownloadHash);  
                        // Config and register changes are merged, so a change in either archive
                        // marks the key as having an update. For example, (false, true) gives
                        // true.
                        bool newUpdateAvailable = newConfigsAvailable || newRegistersAvailable;

                        return new Tuple<bool, bool>(newUpdateAvailable, false);
                    }
                    else
                    {
                        return errorResponse;
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions are logged only while ONLINE. Execution then falls through to the
                // shared error return below.
                if(InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE)
                {
                    LogHelper.Instance.PrintToAppErrorLog("isUpdateNeededFromProductFamilyChange :: Failed getting a response "
                                                                 , e, LogMsgType.ERROR);
                }                 
            }

            return errorResponse;
        }

        /// <summary>
        /// Reports whether the board subfolder exists for a key under configFolderName. With no
        /// name, it takes the key from GetDownloadKeyName and stores it in the shared
        /// downloadKeyFileName as a side effect.
        /// </summary>
        private bool isConfigDirectoryExist(string productKeyName = "")
        {

            string folderExist;

            if (!string.IsNullOrEmpty(productKeyName))
            {
                //This allows comparing strings to file names like R2060_A.config and R2060_A
                if (productKeyName.EndsWith(suffix))
                {
                    productKeyName = productKeyName.Substring(0, productKeyName.Length - suffix.Length);
                }

                folderExist = Path.Combine(projectDirectory, configFolderName, productKeyName, configBoardFolderName);
                return Directory.Exists(folderExist);
            }
            else
            {
                //inspect stream config name
                downloadKeyFileName = GetDownloadKeyName();
                folderExist = Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, configBoardFolderName);
                return Directory.Exists(folderExist);
            }
        }

        /// <summary>
        /// Keys are processed one at a time in list order. Cancellation is checked only before each
        /// key, so a check already started runs to completion before the loop stops.
        /// </summary>
        private async Task executeIsConfigUpToDateTask(CancellationToken cancellationToken)
        {
            // Loop through the configs.
            foreach (var configKey in ConfigKeyList)
            {
                // Check if thread is required to die.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }
                     
                Task<Tuple<bool, bool>> isConfigUpToDateAsyncTask = isConfigUpToDate(Path.GetFileNameWithoutExtension(configKey.FullName), Path.GetFullPath(configKey.FullName));

                // Reading Result blocks this thread until the per-key check finishes, so the
                // network calls for different keys never overlap.
                Tuple<bool, bool> isConfigUpToDateAsyncTaskCheckResult = isConfigUpToDateAsyncTask.Result;

                myMainWindow.Dispatcher.Invoke(() =>
                {                                      
                    // Dispatcher.Invoke runs this block on the window's thread and waits for it.
                    // Each key's flags are therefore set before the next key's check starts.
                    configKey.LoadingOngoing = false;

                    //Set the notifier true if there is new config or register hash changes
                    if (InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE)
                    {
                        // When offline, the update and error flags keep their previous values
                        // instead of being cleared.
                        configKey.IsNewUpdateAvailable = isConfigUpToDateAsyncTaskCheckResult.Item1;
                        configKey.ErrorStatusConfigCheck = isConfigUpToDateAsyncTaskCheckResult.Item2;
                    } 

                    //This is the case where config folder exists locally
                    //Show the locally stored configs
                    configKey.IsConfigExistLocally = isConfigDirectoryExist(Path.GetFileNameWithoutExtension(configKey.Name));

                    //This is the case when we are online but there is no config folder locally
                    //In this case exclude configs we are not able to download    
                    //
                    //The case when we are offline and there isn't config in the local storage nothing is shown to the client
                    configKey.IsConfigKeyAvailableOffline = (InternetConnectionState == INTERNET_CONNECTION_STATE.OFFLINE && configKey.IsConfigExistLocally || InternetConnectionState == INTERNET_CONNECTION_STATE.ONLINE);
                    // With the assignment above: offline with a local board folder gives true,
                    // offline without one gives false, and online gives true whatever is stored
                    // locally.
                    configKey.IsInternetConnectionOffline = InternetConnectionState == INTERNET_CONNECTION_STATE.OFFLINE;                                       
                });
            }
        }

        /// <summary>
        /// Strips the suffix so the hash paths match the stored folder name. It then blocks on the
        /// inner task's Result, so the task it returns is already complete.
        /// </summary>
        private async Task<Tuple<bool, bool>> isConfigUpToDate(string downloadKeyName, string confKeyFilePath)
        {
            if (downloadKeyName.EndsWith(suffix))
            {
                downloadKeyName = downloadKeyName.Substring(0, downloadKeyName.Length - suffix.Length);
            }

            //---------------------------------Checking if update is needed -----------------------
            string contentHashConfig = Path.Combine(projectDirectory, configFolderName, downloadKeyName, CONTENT_HASH_CONFIG);
            string contentHashRegister = Path.Combine(projectDirectory, configFolderName, downloadKeyName, CONTENT_HASH_REGISTERS);

            Task<Tuple<bool, bool>> GCPCheckUpdateTask = CheckIfThereIsUpdateFromGCPTask(contentHashConfig, contentHashRegister, confKeyFilePath);
            return GCPCheckUpdateTask.Result;
        }

        /// <summary>
        /// Refreshes CloudVersionInfo through CheckGUICloudVersion before comparing versions. On
        /// any incompatibility it shows a message and calls RestorePreviousConfigKey before
        /// returning No, so callers need not undo the key selection themselves.
        /// </summary>
        private async Task<Configurations_Compatible> CheckIfConfigurationIsCompatibleTask()
        {
            string errorMessage = "Configuration version is not supported by this BRANORIA EVK version. Please update the BRANORIA EVK in order to use these configurations.";

            await CheckGUICloudVersion(false);

            AppVersionData evkMaxVersion = new AppVersionData();
            AppVersionData evkMinVersion = new AppVersionData();

            if (CloudVersionInfo != null)
            {
                evkMaxVersion = GetAppVersionDataFromVersionString(CloudVersionInfo.evk_max);
                evkMinVersion = GetAppVersionDataFromVersionString(CloudVersionInfo.evk_min);
            }
            else
            {
                // Without cloud version data, compatibility cannot be decided. The configurations
                // are therefore refused with the general error message.
                LogHelper.Instance.PrintToAppErrorLog("DownloadConfiguration: Error in retreiving BRANORIA EVK GUI version ", LogMsgType.ERROR);

                ShowSystemMessageBox(errorMessage, "Configuration update", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);

                RestorePreviousConfigKey();

                return Configurations_Compatible.No;
            }

            // The app version must pass CompareGUIVersions against evk_min as the first argument
            // and against evk_max as the second. Failing either one rejects the configurations.
            if (!CompareGUIVersions(evkMinVersion, AppVersionInfo, true) || !CompareGUIVersions(AppVersionInfo, evkMaxVersion, true))
            {
                string versionLimit = string.Format("BRANORIA EVK GUI version must be between ({0}) and ({1}) in order to use these configurations", GetAppVersionDataString(evkMinVersion), GetAppVersionDataString(evkMaxVersion));

                // When only one bound is present, the message names just that bound. If both are
                // null, the first branch wins and the maximum-only text is used.
                if (CloudVersionInfo.evk_min == null)
                {
                    versionLimit = string.Format("BRANORIA EVK GUI version maximum value must be ({0}) in order to use these configurations", GetAppVersionDataString(evkMaxVersion));
                }
                else if (CloudVersionInfo.evk_max == null)
                {
                    versionLimit = string.Format("BRANORIA EVK GUI version minimum value must be ({0}) in order to use these configurations", GetAppVersionDataString(evkMinVersion));
                }

                string messageBoxText = string.Format("{0}\n{1}", errorMessage, versionLimit);

                // The Yes/No prompt is offered only when the cloud supplies a non-empty URL.
                // Otherwise a plain warning is shown.
                if (CloudVersionInfo.url != null && CloudVersionInfo.url != "")
                {
                    if (ShowSystemMessageBox(string.Format("{0}\nCompatible BRANORIA EVK version is available. Click Yes if you want to open the BRANORIA EVK software website", messageBoxText), "Software update needed in order to use these configurations", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        // UseShellExecute lets the shell open the URL with its registered handler
                        // instead of treating it as an executable path.
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(this.CloudVersionInfo.url) { UseShellExecute = true });
                    }
                }
                else
                {
                    ShowSystemMessageBox(messageBoxText, "Configuration update", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

                LogHelper.Instance.PrintToAppErrorLog(errorMessage, LogMsgType.ERROR);

                // The previous key selection is restored on both rejection paths, so the rejected
                // configuration does not stay selected.
                RestorePreviousConfigKey();

                return Configurations_Compatible.No;
            }

            return Configurations_Compatible.Yes;
        }
    }
}
