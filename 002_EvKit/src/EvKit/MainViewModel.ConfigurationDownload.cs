/*
 * Downloads board, stream and register-definition archives through CallSendHttpRequestAsync,
 * replaces the matching folders under projectDirectory with their extracted contents, and stores
 * the given content hash once the new files are in place. Both download methods do nothing in
 * messaging or test mode, stop early if a file in the target folder is reported as in use, and
 * clear the loading state in their finally blocks. On failure they show a message and, while a
 * product family change is running (productfamilyChangeUpdateTaskExecuting), call
 * RestorePreviousConfigKey. RunCloudDownloadTasks starts the background check-and-download task,
 * with no more than one running at a time through downloadConfsCheckTask.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Security.Cryptography;
using System.Management;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using System.Threading;
using System.IO.Compression;
using System.Windows.Controls;
using Notifications.Wpf;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable

        {

        #region WebRequest
        /// <summary>
        /// Download configuration from the Web API
        /// </summary>
        /// <param name="confContentFile"></param>
        /// <param name="confContentHash"></param>
        /// <param name="confContentHashFileName"></param>
        /// <param name="downloadKeyFileName"></param>
        /// <returns></returns>
        private async Task DownloadConfiguration(string confContentFile, string confContentHash, string confContentHashFileName, string downloadKeyFileName)
        {

            // This return sits before the try block, so the finally block's
            // changeLoadingState(false) is not reached on this path.
            if (((App)App.Current).MessagingMode || ((App)App.Current).TestMode)
            {
                return;
            }

            // The archive has a fixed name in the project root, and each download overwrites it
            // (FileMode.Create).
            string zipPath = Path.Combine(projectDirectory, "board_and_stream_cfg.zip");

            // The layout is projectDirectory/configFolderName/downloadKeyFileName, with the board
            // and stream folders beneath it; the archive is extracted into this key folder.
            string targetKeyDirectory = Path.Combine(projectDirectory, configFolderName, downloadKeyFileName);
            string boardtargetConfigFolder = Path.Combine(targetKeyDirectory, configBoardFolderName);
            string streamtargetConfigFolder = Path.Combine(targetKeyDirectory, configStreamFolderName);

            try
            {
                // The key folder must exist because ExtractToDirectory writes into it.
                if (!Directory.Exists(targetKeyDirectory))
                {
                    Directory.CreateDirectory(targetKeyDirectory);
                }

                // check if the json file is used or not
                string[] configFolders = new[] { boardtargetConfigFolder, streamtargetConfigFolder };

                // Every file in both folders is checked before anything is deleted. A locked file
                // reports an error and returns, leaving the existing configs untouched. Folders
                // that do not exist yet are skipped.
                foreach (string folder in configFolders)
                {
                    if (Directory.Exists(folder))
                    {
                        foreach (string file in Directory.GetFiles(folder))
                        {
                            if (IsFileLocked(file))
                            {
                                string errormessage = file + " is opened by another process. Please close the file and try to update the configuration again";
                                changeSuccessState(errormessage,true);
                                LogHelper.Instance.PrintToAppErrorLog("DownloadConfig:: " + file + " is opened by another process.", LogMsgType.ERROR);
                                return;
                            }
                        }
                    }
                }

                // The content string is parsed into a dynamic JSON object, which
                // CallSendHttpRequestAsync uses together with the "board" selector to build the
                // request.
                StringBuilder sb = new StringBuilder(confContentFile);
                dynamic json = JsonConvert.DeserializeObject(sb.ToString());

                Task<HttpResponseMessage> requestTask = CallSendHttpRequestAsync(json, "board");

                using (HttpResponseMessage response = await requestTask)
                {
                    // A null response or a non-success status throws here. The general catch below
                    // then logs it, shows a message, restores the key if needed and rethrows.
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        // Download the file if the request was successful
                        using (FileStream fileStream = new FileStream(Path.Combine(projectDirectory, "board_and_stream_cfg.zip"), FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // The whole body is written to the zip before the old folders are
                            // removed, so a failed transfer leaves the current configs in place.
                            await response.Content.CopyToAsync(fileStream);
                        }
                    }
                    else
                    {
                        throw new Exception("DownloadConfiguration :: HTTP request failed reponse");
                    }
                }

                //Remove existing configs.
                if (Directory.Exists(boardtargetConfigFolder))
                {
                    // The old folders are deleted recursively because ExtractToDirectory(string,
                    // string) throws if a file it writes already exists.
                    Directory.Delete(boardtargetConfigFolder, true);

                }

                //Remove existing configs.
                if (Directory.Exists(streamtargetConfigFolder))
                {
                    Directory.Delete(streamtargetConfigFolder, true);

                }
                // Extract the downloaded configs
                System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, targetKeyDirectory);

                // The board folder is expected to exist after extraction; if the archive lacks it,
                // GetFiles throws DirectoryNotFoundException and the general catch handles it.
                DirectoryInfo directoryInfoBoardConfig = new DirectoryInfo(boardtargetConfigFolder);
                FileInfo[] fileInDirectoryBoard = directoryInfoBoardConfig.GetFiles("*.json");

                DirectoryInfo directoryInfoStreamConfig = new DirectoryInfo(streamtargetConfigFolder);
                FileInfo[] fileInDirectoryStream = null;

                if (directoryInfoStreamConfig.Exists)
                {
                    // Stream files are searched in subdirectories too, while board files are read
                    // only from the top level of their folder.
                    fileInDirectoryStream = directoryInfoStreamConfig.GetFiles("*.json", SearchOption.AllDirectories);
                }

                List<double> BoardConfigsStructureList = new List<double>();
                List<double> StreamConfigsStructureList = new List<double>();
                List<double> MacroStructureList = new List<double>();

                double structure_version = 0;

                // Board files without a "structure_version" key return null from ReadJSON and are
                // skipped; the other values are cast to double.
                foreach (FileInfo file in fileInDirectoryBoard)
                {
                    dynamic structureInJSON = ReadJSON(file.FullName, "structure_version");

                    if (structureInJSON != null)
                    {
                        structure_version = (double)structureInJSON;
                        BoardConfigsStructureList.Add(structure_version);
                    }
                }

                if(fileInDirectoryStream != null)
                {
                    foreach (FileInfo file in fileInDirectoryStream)
                    {
                        dynamic structureInJSON = ReadJSON(file.FullName, "structure_version");
                        // "structure_type" decides the list: stream files go to one list and macro
                        // files to another, and files of any other type are left out of both.
                        dynamic structureTypeInJSON = ReadJSON(file.FullName, "structure_type");

                        if (structureInJSON != null)
                        {
                            structure_version =(double) structureInJSON;
                            if (structureTypeInJSON == stream_structure_type)
                            {
                                StreamConfigsStructureList.Add(structure_version);
                            }
                            else if (structureTypeInJSON == macro_structure_type)
                            {
                                MacroStructureList.Add(structure_version);
                            }
                        }
                    }
                }

                //In case .. there would be multiple board and stream config files downloaded at once. 
                double maxStreamConfigVersion = 0;
                // A maximum of zero means that no file of that kind had a version, and the support
                // check below skips zero. Example: board versions 1.0 and 2.0 give 2.0, so only
                // 2.0 is looked up in supported_board_structure_versions.
                double maxBoardConfigStructureVersion = 0;
                double maxMacroVersion = 0;


                //LINQ
                if (StreamConfigsStructureList.Count > 0)
                {
                    maxStreamConfigVersion = StreamConfigsStructureList.Max();
                }

                if (BoardConfigsStructureList.Count > 0)
                {
                    maxBoardConfigStructureVersion = BoardConfigsStructureList.Max();
                }

                if (MacroStructureList.Count > 0)
                {
                    maxMacroVersion = MacroStructureList.Max();
                }
                //Check if the configuration structure version is supported by this BRANORIA EVK version
                if ((maxBoardConfigStructureVersion != 0 && !Versions.supported_board_structure_versions.Contains(maxBoardConfigStructureVersion))
                    || (maxStreamConfigVersion != 0 && !Versions.supported_stream_structure_versions.Contains(maxStreamConfigVersion))
                    || (maxMacroVersion != 0 && !Versions.supported_macro_structure_versions.Contains(maxMacroVersion)))
                {
                    // This is only a warning. The extracted configs stay installed, and the hash
                    // is still written below.
                    ShowSystemMessageBox("Some of the downloaded configurations are not supported by this BRANORIA EVK version.\n" +
                        "Please update the BRANORIA EVK in order to use these configurations.", "Configuration update", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                }

                // The hash file is written only after extraction and the version scan have
                // succeeded, so any earlier failure keeps the previous hash.
                File.WriteAllText(confContentHashFileName, confContentHash);

                if (File.Exists(zipPath))
                {
                    // The zip is removed only on success; after a failure it stays until the next
                    // download overwrites it.
                    File.Delete(zipPath);
                }


                LogHelper.Instance.PrintToSystemLog($"Configuration updated at {DateTime.Now:yyyy-MM-dd HH:mm:ss}", false);
                Offline = false;
                changeSuccessState("Configuration update successful", false);
            }
            catch (PathTooLongException pex)
            {
                // The message is shown, the key is restored during a product family change, and
                // the exception is rethrown so the caller's awaited task faults.
                MessageBox.Show(ErrorMessagePathTooLong);
                if (productfamilyChangeUpdateTaskExecuting)
                {
                    RestorePreviousConfigKey();
                    productfamilyChangeUpdateTaskExecuting = false;
                }
                throw pex;
            }
            catch (Exception err)
            {
                // This catch handles every other failure, including the HTTP failure thrown above
                // and errors while deleting, extracting or reading. It also rethrows.
                LogHelper.Instance.PrintToAppErrorLog("DownloadConfiguration:: Failed on downloadconfiguration", err, LogMsgType.ERROR);

                ShowSystemMessageBox("Configuration update failed!", "Configuration update", System.Windows.MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                if (productfamilyChangeUpdateTaskExecuting)
                {
                    RestorePreviousConfigKey();
                    productfamilyChangeUpdateTaskExecuting = false;
                }
                throw err;
            }
            finally
            {
                // This runs for every path inside try, including the early return on a locked
                // file.
                changeLoadingState(false);
            }
        }

        /// <summary>
        /// Download register definitions from the Web API
        /// </summary>
        /// <param name="confContentFile"></param>
        /// <param name="regContentHash"></param>
        /// <param name="regContentHashFileName"></param>
        /// <param name="downloadKeyFileName"></param>
        /// <returns></returns>
        private async Task DownloadRegisters(string confContentFile, string regContentHash, string regContentHashFileName, string downloadKeyFileName)
        {
            // As in DownloadConfiguration, this return happens before try, so the finally block
            // does not run.
            if (((App)App.Current).MessagingMode || ((App)App.Current).TestMode)
            {
                return;
            }

            string zipPath = Path.Combine(projectDirectory, "register_definitions.zip");

            // This path uses the literal "Configuration" folder name, not configFolderName, with a
            // "Registers" subfolder under the key folder.
            string targetConfigFolder = Path.Combine(projectDirectory, "Configuration", downloadKeyFileName);
            string targetRegFolder = Path.Combine(targetConfigFolder, "Registers");

            try
            {
                if (Directory.Exists(targetRegFolder))
                {
                    //check if the json file is used or not
                    foreach (string file in Directory.GetFiles(targetRegFolder))
                    {
                        // Register files are checked with IsFileOpened; the configuration download
                        // uses IsFileLocked.
                        if (IsFileOpened(file))
                        {
                            string errormessage = file + " is opened by another process. Please close the file and try to update the registers again";
                            changeSuccessState(errormessage,true);
                            LogHelper.Instance.PrintToAppErrorLog("DownloadConfig:: " + file + " is opened by another process.", LogMsgType.ERROR);
                            return;
                        }
                    }
                }

                // The folder is created here so that it exists even when the request fails,
                // because deletion happens only after a successful download.
                if (!Directory.Exists(targetRegFolder))
                {
                    Directory.CreateDirectory(targetRegFolder);
                }

                StringBuilder sb = new StringBuilder(confContentFile);
                dynamic json = JsonConvert.DeserializeObject(sb.ToString());

                Task<HttpResponseMessage> requestTask = CallSendHttpRequestAsync(json, "register");
                using (HttpResponseMessage response = await requestTask)
                {
                    if (response != null && response.IsSuccessStatusCode)
                    {
                        // Download the file if the request was successful
                        using (FileStream fileStream = new FileStream(Path.Combine(projectDirectory, "register_definitions.zip"), FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            await response.Content.CopyToAsync(fileStream);
                        }

                        //remove existing registers
                        if (Directory.Exists(targetRegFolder))
                        {
                            // Old registers are deleted only after the archive has been fully
                            // written, so a failed request keeps them.
                            Directory.Delete(targetRegFolder, true);
                        }

                        // If the zip is still locked, this logs and sleeps 100 ms once on the
                        // calling thread, then extracts anyway.
                        if (IsFileLocked(zipPath))
                        {
                            LogHelper.Instance.PrintToAppErrorLog("DownloadRegisters:: File is Locked ", LogMsgType.ERROR);
                            Thread.Sleep(100);
                        }

                        // Extract the downloaded configs
                        System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, targetRegFolder);

                        // The hash is written only after extraction, so a failed extraction keeps
                        // the previous hash.
                        File.WriteAllText(regContentHashFileName, regContentHash);

                        if (File.Exists(zipPath))
                        {
                            File.Delete(zipPath);
                        }

                        LogHelper.Instance.PrintToSystemLog($"Registers updated at {DateTime.Now:yyyy-MM-dd HH:mm:ss}", false);
                        changeSuccessState("Register update successful", false);
                    }
                    else
                    {
                        LogHelper.Instance.PrintToAppErrorLog("DownloadRegisters:: failed retreiving response ", LogMsgType.ERROR);
                        // This exception is caught by the general catch below; it does not reach
                        // the caller.
                        throw new Exception("DownloadRegisters :: HTTP request failed reponse");
                    }
                }
            }
            catch (PathTooLongException)
            {
                // None of this method's catches rethrow, so the caller's awaited task completes
                // normally even when the register update failed.
                MessageBox.Show(ErrorMessagePathTooLong);

                if (productfamilyChangeUpdateTaskExecuting)
                {
                    RestorePreviousConfigKey();
                    productfamilyChangeUpdateTaskExecuting = false;
                }
            }
            catch (TaskCanceledException ex)
            {
                // A canceled request task lands here and gets its own log text; the user sees the
                // same message as in the general case.
                ShowSystemMessageBox("Register update failed!", "Register update", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                LogHelper.Instance.PrintToAppErrorLog("DownloadRegisters: Exception occurred Task is canceled", ex, LogMsgType.ERROR);
                if (productfamilyChangeUpdateTaskExecuting)
                {
                    RestorePreviousConfigKey();
                    productfamilyChangeUpdateTaskExecuting = false;
                }
            }
            catch (Exception ex)
            {
                ShowSystemMessageBox("Register update failed!.", "Register update", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
                LogHelper.Instance.PrintToAppErrorLog("DownloadRegisters: Exception occurred ", ex, LogMsgType.ERROR);

                // This path restores the previous key but leaves
                // productfamilyChangeUpdateTaskExecuting as it was, unlike the two catches above.
                if (productfamilyChangeUpdateTaskExecuting)
                {
                    RestorePreviousConfigKey();
                }
            }
            finally
            {
                // This clears the loading state for every path inside try, including the early
                // return on an opened file.
                changeLoadingState(false);
            }
        }

        /// <summary>
        /// Starts CheckAndDownloadConfiguratonTask on the thread pool and keeps the task in
        /// downloadConfsCheckTask. Calls made while that task is still running are ignored.
        /// </summary>
        public void RunCloudDownloadTasks()
        {
            // A new task starts only if none has been started yet or the previous one has
            // completed, whether it succeeded, faulted or was canceled.
            if (downloadConfsCheckTask == null || (downloadConfsCheckTask != null && downloadConfsCheckTask.IsCompleted))
            {
                downloadConfsCheckTask = Task.Run(() => CheckAndDownloadConfiguratonTask());
            }
        }
        #endregion
    }
}
