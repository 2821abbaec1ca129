/*
 * Imports zipped configuration packages, posts requests to a configuration server, and lists the
 * sensor stream configurations of the current product. Each top-level zip in the Configuration
 * folder is unpacked into a temp folder. Its root JSON file gives the product name and is moved
 * into the key directory, and the recognised subfolders go into a freshly recreated product folder
 * that also receives the zip. HTTP posts pass through a semaphore and a retry policy with a
 * per-attempt timeout. Stream listing runs under a lock and rebuilds the name-to-path map that
 * goes with the returned names.
 */
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using LiveCharts.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Notifications.Wpf;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        public ObservableCollection<StreamMenuItemViewModel> StreamMenuItems { get; set; }
        /// <summary>
        /// The Sensor Stream Config File List
        /// </summary>
        public ObservableCollection<string> SensorStreamConfigFileList
        {
            get { return sensorStreamConfigFileList; }
            set
            {
                // This is a reference comparison, so assigning the same collection instance or
                // editing it in place neither rebuilds the menu nor raises a notification.
                if (sensorStreamConfigFileList != value)
                {
                    sensorStreamConfigFileList = value;
                    // The menu is rebuilt before PropertyChanged is raised, so handlers run after
                    // the refresh.
                    RefreshSensorStreamMenu();
                    RaisePropertyChanged("SensorStreamConfigFileList");
                }
            }
        }
        private async void checkAndExtractZipConfiguration()
        {
            string targetConfigFolder = Path.Combine(projectDirectory, "Configuration");
            string productName = string.Empty;
            string tempDirectory = Path.Combine(targetConfigFolder, "temp");

            // Only folders with these exact names are moved into the product folder; any other
            // content of the archive is discarded with the temp directory.
            var configContentHashSet = new HashSet<string> { "board_config", "stream_config", "Registers" };
            bool isOperationSuccess = false;

            var hdDirectoryInWhichToSearch = new DirectoryInfo(targetConfigFolder);
            // Only zips directly in the Configuration folder are scanned; a successfully handled
            // zip is moved into its product folder, so a failed one stays here and is tried again
            // on the next call.
            var filesInDir = hdDirectoryInWhichToSearch.GetFiles("*.zip");

            foreach (FileInfo file in filesInDir)
            {
                try
                {
                    // Reset for each archive so the finally block moves only a zip whose steps all
                    // completed.
                    isOperationSuccess = false;
                    // Extract the ZIP file to the specified directory
                    ZipFile.ExtractToDirectory(file.FullName, tempDirectory);
                    DirectoryInfo tempDirInfo = new DirectoryInfo(tempDirectory);

                    // Move the JSON file (root in zip) from the temporary directory to the key directory
                    foreach (var item in tempDirInfo.GetFileSystemInfos())
                    {
                        if (item is FileInfo fileInfo)
                        {

                            // The name is taken from every root file, but the loop stops at the
                            // first JSON, so with a JSON present the product name comes from it;
                            // for example, with suffix S, a file named productS.json gives
                            // product.
                            productName = Path.GetFileNameWithoutExtension(item.FullName);
                            if (item.Extension.Equals(".json", StringComparison.OrdinalIgnoreCase))
                            {
                                if (productName.EndsWith(suffix))
                                {
                                    productName = productName.Substring(0, productName.Length - suffix.Length);
                                }
                                // Delete the directory with the name of the item if it exists
                                if (Directory.Exists(Path.Combine(targetConfigFolder, productName)))
                                {
                                    // The existing product folder is deleted recursively, so the
                                    // new package replaces the old configuration instead of
                                    // merging with it.
                                    System.IO.Directory.Delete(Path.Combine(targetConfigFolder, productName), true);
                                }
                                // Create a folder with the name of the product
                                Directory.CreateDirectory(Path.Combine(targetConfigFolder, productName));

                                // With no key directory the JSON is left in temp and deleted in
                                // the finally block, but the empty product folder already exists,
                                // so the folders below are still moved.
                                if (!Directory.Exists(confKeysDirectory)) break;
                                // Delete the file with the same name in the key directory if it exists
                                if (System.IO.File.Exists(Path.Combine(confKeysDirectory, item.Name)))
                                {
                                    File.Delete(Path.Combine(confKeysDirectory, item.Name));
                                }
                                // Move the file to the common app data directory
                                File.Move(item.FullName, Path.Combine(confKeysDirectory, item.Name));
                                // Only the first root JSON file is handled.
                                break;
                            }

                        }
                    }
                    // Move the folders from the temporary directory to the configuration folder
                    foreach (var item in tempDirInfo.GetFileSystemInfos())
                    {
                        if (item is DirectoryInfo dirInfo)
                        {
                            string folderName = dirInfo.Name;
                            string folderPath = dirInfo.FullName;

                            if (configContentHashSet.Contains(folderName))
                            {
                                //Move the folder to a folder with the name of the product

                                if (Directory.Exists(Path.Combine(targetConfigFolder, productName)))
                                {
                                    // The product folder was just recreated empty, so the target
                                    // path does not exist yet, which Directory.Move requires.
                                    Directory.Move(folderPath, Path.Combine(targetConfigFolder, productName, folderName));
                                }
                            }
                        }
                    }
                    isOperationSuccess = true;
                }
                catch (Exception ex)
                {
                    // Handle the exception (e.g., log it, show a message, etc.)
                    LogHelper.Instance.PrintToAppErrorLog("checkAndExtractZipConfiguration :: " + ex.Message, LogMsgType.ERROR);
                    // The error is logged and not rethrown, so processing continues with the next
                    // zip.
                    isOperationSuccess = false;
                }
                finally
                {
                    // Delete the temporary directory
                    if (Directory.Exists(tempDirectory))
                    {
                        // Removing temp on every pass keeps the next archive's extraction from
                        // meeting leftover files, because ExtractToDirectory without an overwrite
                        // flag throws when a target file exists.
                        Directory.Delete(tempDirectory, true);
                    }
                    // Move the ZIP file to the product folder
                    if (Directory.Exists(Path.Combine(targetConfigFolder, productName)) && isOperationSuccess)
                    {
                        // The zip is archived inside the product folder, which also takes it out
                        // of the next scan.
                        System.IO.Directory.Move(file.FullName, Path.Combine(targetConfigFolder, productName, file.Name));
                        // Board and register data are reloaded only when the extracted product is
                        // the one currently selected.
                        if (downloadKeyFileName == productName)
                        {
                            RefreshBoardAndRegisterAfterUpdateOrProductFamilyChange();
                        }

                        LogHelper.Instance.PrintToSystemLog("Configuraton " + file.Name + " extracted successfully", false);
                    }
                }
            }
        }
        /// <summary>
        /// Builds a body of the form {"key": json, "blob": blob}; the semaphore is released in
        /// finally, so a failed request still frees the slot for the next caller.
        /// </summary>
        private async Task<HttpResponseMessage> CallSendHttpRequestAsync(dynamic json, string blob)
        {
            // Wait until it's safe to proceed
            await httpSemaphoreSlim.WaitAsync();
            var data = new JObject(); data.Add("key", json); data.Add("blob", blob);
            try
            {

                // Send the request and return the response
                return await SendHttpRequestAsync(data);
            }
            finally
            {
                // After the request has been sent, decrement the count by releasing the semaphore
                httpSemaphoreSlim.Release();
            }
        }
        // This method is not safe to call multiple times.
        // You should make sure you always call it under CallSendHttpRequestAsync method
        private async Task<HttpResponseMessage> SendHttpRequestAsync(JObject data)
        {
            HttpResponseMessage response = null;
            // Read in seconds and applied separately to each attempt.
            int TIME_OUT_CANCELLATION = Settings.Default.MaxHTTPTimeout;

            // The token source is created once and reused; cancelling it aborts this request and
            // any later one until it is replaced.
            if (httpCancellationTokenSource == null)
            {
                httpCancellationTokenSource = new CancellationTokenSource();
                httpCancellationToken = httpCancellationTokenSource.Token;
            }
            if (client == null)
            {
                // A single client is created lazily and reused for every request.
                client = new HttpClient();
            }
            // Define your retry policy
            var retryPolicy = Policy
                .Handle<HttpRequestException>()
                .WaitAndRetryAsync(3, retryAttempt =>
                    TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)), // exponential backoff
                    (exception, retryCount) =>
                    {
                        LogHelper.Instance.PrintToAppErrorLog($"Retry attempt #{retryCount}: {exception.Message}", LogMsgType.ERROR);
                    });


            await retryPolicy.ExecuteAsync(async () =>
            {
                // The content is created inside the lambda because each attempt disposes its own
                // instance.
                using var content = new StringContent(data.ToString(), Encoding.UTF8, "application/json");

                // Define a cancellation token for the timeout
                var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(httpCancellationToken);
                // A fresh timeout per attempt; with MaxHTTPTimeout set to 30, each attempt gets 30
                // seconds, not 30 in total.
                var timeoutCancellation = new CancellationTokenSource(TimeSpan.FromSeconds(TIME_OUT_CANCELLATION));

                // The request is cancelled when either the per-attempt timeout or the shared token
                // fires.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellation.Token, timeoutCts.Token);
                try
                {
                    response = await client.PostAsync("https://configuration-releases.example/configurations", content, linkedCts.Token);

                }

                catch (OperationCanceledException ex) when (timeoutCancellation.IsCancellationRequested)
                {
                    // This runs only when the timeout fired; cancellation through the shared token
                    // propagates as OperationCanceledException. The TimeoutException is not
                    // handled by the policy, so it ends the retries.
                    LogHelper.Instance.PrintToAppErrorLog("sendHttpRequest :: HTTP request was canceled " + ex.Message, LogMsgType.ERROR);
                    // Throw a custom exception or handle as needed
                    throw new TimeoutException("HTTP request timed out after 30 seconds.", ex);
                }
            });

            // This is the response of the last attempt; error status codes are returned as they
            // are, because PostAsync does not throw on them and the policy never sees them.
            return response;
        }

        /// <summary>
        /// The lock keeps the cleared and refilled path map consistent with the returned names when
        /// several callers list at once.
        /// </summary>
        private List<string> GetSensorStreamConfigFileList()
        {
            lock (streamConfigFilePathsLock)
            {
                List<string> sensorStreamConfigFileList = new List<string>();
                streamConfigFilePaths.Clear();
                string configPath = Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, StreamConfDir);
                // An empty StreamConfDir would point at the product root, so it yields an empty
                // list instead.
                if (Directory.Exists(configPath) && (StreamConfDir != ""))
                {
                    foreach (var file in Directory.GetFiles(configPath, "*.json"))
                    {
                        try
                        {
                            // This compares the length of the path string; a single over-long path
                            // aborts the whole listing and returns an empty list, and the message
                            // appears only while the flag is still unset.
                            if (file.Length > MaxPathLength) // Path is too long, handle error
                            {
                                if (!pathStreamConfigFlag)
                                {
                                    MessageBox.Show(ErrorMessagePathTooLong);
                                    pathStreamConfigFlag = true;
                                }
                                return new List<string>();
                            }
                            else
                            {
                                // The check is case-sensitive, so an extension such as .Json is
                                // skipped.
                                if ((Path.GetExtension(file) != ".json") && (Path.GetExtension(file) != ".JSON") && (Path.GetExtension(file) != ".xml"))
                                {//extra validation

                                    continue;
                                }
                                // Locked files are skipped for this call and are not retried.
                                if (IsFileLocked(file)) continue;
                                dynamic? deserializedData = Newtonsoft.Json.JsonConvert.DeserializeObject(File.ReadAllText(file));
                                // Only files whose structure_type equals the stream structure type
                                // count; files without it or of another type are ignored.
                                if (deserializedData?.structure_type == null || deserializedData.structure_type != stream_structure_type)
                                {
                                    continue;
                                }
                                var item = Path.GetFileNameWithoutExtension(file);
                                sensorStreamConfigFileList.Add(item);
                                // The key is the file name without extension; the indexer
                                // overwrites the path of any duplicate name.
                                streamConfigFilePaths[item] = Path.GetFullPath(file);
                            }
                        }
                        catch (Exception)
                        {
                            //JSON parsing issue
                            continue;
                        }
                    }
                }
                // The list is empty when the folder is missing or no file qualifies.
                return sensorStreamConfigFileList;
            }
        }
    }
}
