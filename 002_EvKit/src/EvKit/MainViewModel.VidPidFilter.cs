/*
 * Narrows the board configuration JSON files in the downloaded config folder to boards whose USB
 * hardware IDs match values in Devices_vids and Devices_pids, then publishes them as the board
 * list. FilterVidPidDevices reads each file's name, bus2 connections and structure version through
 * ReadJSON, keeps boards that list USB or Bluetooth support plus one named exception, and stores
 * each match in boardConfigFilePaths and FilterBoardConfigList. Devices_vids and Devices_pids must
 * be filled before the call, and BoardConfigList is replaced only when something matches.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CommandLine;
using CommandLine.Text;
using Polly;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using Notifications.Wpf;
using NCalc;
using System.Windows;
using OxyPlot;
using System.Windows.Forms;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using System.Net.Http;
using OxyPlot.Axes;
using OxyPlot.Series;
using Windows.UI.Notifications;
using GalaSoft.MvvmLight.Ioc;
using System.Linq.Expressions;
namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private void FilterVidPidDevices()
        {
            string boardConfigDirectoryPath = Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, "board_config");
            // Cleared up front, even when the folder is missing, so the map ends up holding only
            // files matched in this pass.
            boardConfigFilePaths.Clear();
            // Holds names already added, so a board with several matching hw_id entries, or two
            // files with the same JSON name, is listed once and the first file read wins. Files
            // without configuration.name all share the empty name and so collapse to one entry.
            List<string> boardNameList = new List<string>();
            List<BoardConfigData> loadFilterBoardList = new List<BoardConfigData>();
            if (Directory.Exists(boardConfigDirectoryPath))
            {
                foreach (string jsonFilePath in Directory.GetFiles(boardConfigDirectoryPath))
                {
                    string fileName = Path.GetFileNameWithoutExtension(jsonFilePath);
                    string fullFileName = Path.GetFullPath(jsonFilePath);
                    string boardName = "";
                    var board_name = ReadJSON(Path.GetFullPath(jsonFilePath), "configuration.name");
                    var communication_connections = ReadJSON(Path.GetFullPath(jsonFilePath), "configuration.bus2.connections");
                    var board_id = ReadJSON(Path.GetFullPath(jsonFilePath), "configuration.board_id");
                    var version = ReadJSON(Path.GetFullPath(jsonFilePath), "structure_version");
                    if (board_name != null)
                    {
                        boardName = board_name;
                    }
                    // A board is dropped only when it supports neither USB nor Bluetooth, and the
                    // file named rokix_board_rpi3_socket is kept even then.
                    if (!DeviceSupportsUSB(jsonFilePath) && !DeviceSupportsBluetooth(jsonFilePath))
                    {
                        if(fileName != "rokix_board_rpi3_socket")
                            continue;
                    }
                    if (communication_connections != null)
                    {
                        foreach (var connection in communication_connections)
                        {
                            if (connection.connection != null && (connection.connection == "USB" || connection.connection == "USB_SERIAL"))
                            {
                                // Hardware ID lists are read only for structure_version 2.1 or
                                // above, so older files never produce a match.
                                if ((version >= 2.1) && (connection.hw_id != null))
                                {
                                    foreach (var hw_id in connection.hw_id)
                                    {
                                        // Vendor and product IDs are looked up in separate
                                        // collections. For example, with Devices_vids {0x1234} and
                                        // Devices_pids {0x0001}, an entry with vid 0x1234 and pid
                                        // 0x0001 matches.
                                        if (Devices_pids.Contains(Convert.ToInt32(hw_id.pid)) && Devices_vids.Contains(Convert.ToInt32(hw_id.vid)))
                                        {
                                            if (!boardNameList.Contains(boardName))
                                            {
                                                // Boards with a structure version outside the
                                                // supported list are still shown, flagged with
                                                // Supported false.
                                                loadFilterBoardList.Add(new BoardConfigData
                                                {
                                                    FileName = fileName,
                                                    JsonName = boardName,
                                                    FullFileName = fullFileName,
                                                    Supported = Versions.supported_board_structure_versions.Contains((double)version)
                                                });
                                                boardConfigFilePaths[fileName] = Path.GetFullPath(jsonFilePath);
                                            }
                                            boardNameList.Add(boardName);
                                        }
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                    }
                }
                // An empty result still replaces FilterBoardConfigList, but BoardConfigList keeps
                // its previous contents and CheckFilterBoardConfigList is skipped.
                FilterBoardConfigList = new ObservableCollection<BoardConfigData>(loadFilterBoardList);
                if (FilterBoardConfigList.Count > 0)
                {
                    BoardConfigList = FilterBoardConfigList;
                    CheckFilterBoardConfigList();
                }
            }
        }
    }
}
