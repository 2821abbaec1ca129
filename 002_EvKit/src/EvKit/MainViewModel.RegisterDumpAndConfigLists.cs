/*
 * Dumps the selected sensor's register values to a text file, checks stream and board
 * configuration JSON files for supported versions and file locks, and builds the stream menu and
 * board lists the UI binds to. Stream config names are split on '[' into a nested menu tree, and a
 * default stream is chosen from the user's saved choice, then a name prefix, then the first
 * supported file. Board files are rescanned from disk on each check, which also rebuilds
 * boardConfigFilePaths. Refresh methods replace a collection first and then run the matching Check
 * method to repair the current selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Connection;
using EvKit.SensorInfrastructure.Logger;
using EvKit.ViewModel;
using MathNet.Numerics.LinearAlgebra;
using Notifications.Wpf;
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Models;
using EvKit.SensorInfrastructure.Models.Device;
using static EvKit.SensorInfrastructure.Values.Enums;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using static EvKit.SensorInfrastructure.Interfaces.LogMsgType;
using static System.Math;
using static System.String;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock;
using System.Xml;
using System.IO.Ports;
using System.CodeDom;
using System.Xml.Linq;
using System.ComponentModel;

using NCalc;
using System.CodeDom.Compiler;
using System.Windows.Threading;
using Array = System.Array;
using MathNet.Numerics.Distributions;
using GalaSoft.MvvmLight.Ioc;
using System.Xml.Serialization;


using MathNet.Numerics;
using System.Windows.Controls;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Appends one header line per matching XML element and one line per register. The register
        /// rows always come from sensorViewModel.SelectedSensorRegister, not from the element being
        /// visited. Failures are logged and end the dump without a success message.
        /// </summary>
        private void PerformRegisterDump(string registerXmlPath)
        {
            // A register XML that is missing, or no loaded device items, means there is nothing to
            // dump, so only a notification is shown.
            if (!File.Exists(registerXmlPath) || !sensorViewModel.SetDeviceItems.Any())
            {
                ShowSystemMessageBox(
                    "Register XML needs to be loaded first before dumping the registers!",
                    "Notification",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand,
                    MessageBoxResult.OK);
            }
            else
            {
                try
                {
                    var path = "";
                    // Cancelling the save dialog or getting an empty path returns from inside the
                    // try, so the finally block still clears the flag and the wait cursor.
                    if (!SaveLogFile("Please give a register dump file name", ".txt", out path) || path == "")
                        return;
                    ShowWaitCursor(true);
                    // The flag stays set for the whole dump and is cleared in finally, even when
                    // an exception is thrown.
                    PerformingRegisterDump = true;

                    // Files with a structure version up to 3.1 name the register elements
                    // "sensor", and newer ones use "registers".
                    string register_element_name = "sensor";
                    // Append mode, so dumping to an existing file adds to its end instead of
                    // replacing it.
                    using (StreamWriter w = new StreamWriter(path, true))
                    {
                        double structure_version = 0.0;
                        using (XmlReader reader = XmlReader.Create(registerXmlPath))
                        {
                            reader.MoveToContent();
                            XElement XMLRoot = XElement.Load(reader, LoadOptions.SetBaseUri);
                            // Older files carry the version in "version" and newer ones in
                            // "structure_version". If neither attribute exists, reading .Value
                            // throws, and the catch below logs it.
                            if (XMLRoot.Attribute("version") != null)
                            {
                                //oldversion
                                var structure_version_string = XMLRoot.Attribute("version").Value;
                                // The invariant culture makes "3.2" parse with a dot on any
                                // locale. A failed parse leaves 0.0, which keeps the "sensor"
                                // element name.
                                double.TryParse(
                                    structure_version_string,
                                    NumberStyles.Number,
                                    CultureInfo.InvariantCulture,
                                    out structure_version);
                            }
                            else
                            {
                                var structure_version_string =
                                    XMLRoot.Attribute("structure_version").Value;
                                double.TryParse(
                                    structure_version_string,
                                    NumberStyles.Number,
                                    CultureInfo.InvariantCulture,
                                    out structure_version);
                            }

                            // Worked case: "3.2" gives 3.2 > 3.1, so "registers" is used, while
                            // "3.1" stays with "sensor".
                            if (structure_version > 3.1)
                            {
                                register_element_name = "registers";
                            }

                            // DescendantsAndSelf also visits the root itself when the root carries
                            // the register element name.
                            foreach (XElement element in
                                XMLRoot.DescendantsAndSelf(register_element_name))
                            {
                                // An element without a name attribute throws here and aborts the
                                // whole dump through the catch.
                                var sensor_name = element.Attribute("name").Value;

                                // Elements whose name has no device identifier are skipped, so
                                // only known devices get a section.
                                if (ConnectionInterface.GetDeviceIdentifier(sensor_name) ==
                                    ConnectionInterface.DeviceNotFound)
                                    continue;

                                w.WriteLine(LogHelper.FormatLogMessage(
                                        $"Register dump for {sensor_name}", false));

                                foreach (var item in sensorViewModel.SelectedSensorRegister.Registers)
                                {
                                    var name = item.Name;
                                    var addr = item.RegisterAddress.ToString();
                                    // addr is the decimal text of the address. An address above
                                    // 255 makes Convert.ToByte throw OverflowException, which ends
                                    // the dump, while the writer still flushes the lines already
                                    // written.
                                    byte address = Convert.ToByte(addr);

                                    // 8-bit registers, and any size not matched below, dump the
                                    // single EditedValue byte. Wider registers use their
                                    // multi-byte arrays.
                                    byte[] data = new byte[1];
                                    data[0] = item.EditedValue;

                                    if (item.SensorValueSize == BitSize.BIT_16)
                                    {
                                        data = item.Bit16Value;
                                    }
                                    else if (item.SensorValueSize == BitSize.BIT_24)
                                    {
                                        data = item.Bit24;
                                    }
                                    else if (item.SensorValueSize == BitSize.BIT_32)
                                    {
                                        data = item.Bit32;
                                    }

                                    int[] ints = data.Select(x => (int)x).ToArray();

                                    // Each row is the hex address, the decimal address padded to
                                    // 10, the name padded to 30, then the value as hex, decimal
                                    // and binary. Example: address 16 starts the row with "0x10
                                    // 16" followed by eight spaces.
                                    w.WriteLine(LogHelper.FormatLogMessage(
                                        $"0x{Convert.ToByte(addr):X2} {addr.PadRight(10)} {name.PadRight(30)} 0x{ConversionHelper.PrintByteArrayToHexString(data).PadRight(10)} {ConversionHelper.PrintByteArrayToStringInt(data).PadRight(10)} 0b{ConversionHelper.PrintByteArrayToString(data).PadRight(20)}",
                                        true));
                                }
                            }
                        }
                    }

                    // Reached only when every element and register was written without an
                    // exception.
                    changeSuccessState("Register dump is successful", false);
                }
                catch (Exception ex)
                {
                    // Any exception, including a missing attribute or a bad address, is logged
                    // here instead of being rethrown to the caller.
                    LogHelper.Instance.PrintToAppErrorLog(
                        "ConnectionInterface::PerformRegisterDump",
                        ex,
                        ERROR);
                }
                finally
                {
                    PerformingRegisterDump = false;
                    ShowWaitCursor(false);
                }
            }
        }

        /// <summary>
        /// Returns true only when the JSON has a structure_version that appears in
        /// Versions.supported_stream_structure_versions. A missing key yields null and therefore
        /// false.
        /// </summary>
        public bool IsStreamConfigStructureVersionSupported(string streamConfigFilePath)
        {
            var supported = false;
            var structure_version = ReadJSON(streamConfigFilePath, "structure_version");
            if (structure_version != null)
            {
                var supported_versions = Versions.supported_stream_structure_versions;
                supported =
                    supported_versions.Contains((double)structure_version);
            }

            return supported;
        }

        /// <summary>
        /// The whole decision, including a missing protocol_version, is left to
        /// Protocol.IsProtocolVersionSupported.
        /// </summary>
        public bool IsProtocolVersionSupportedInJson(string jsonFilePath)
        {
            var protocol_version = ReadJSON(jsonFilePath, "protocol_version");
            return global::Connection.Protocol.IsProtocolVersionSupported(protocol_version);
        }

        /// <summary>
        /// Only sharing or lock violations count as locked. Other IO errors, such as a missing
        /// file, return false. BlockedFileList makes the lock notification and log entry appear
        /// once per lock, and a later successful open removes the entry so a new lock is reported
        /// again.
        /// </summary>
        public bool IsFileLocked(string filePath)
        {
            try
            {
                // File.Open with only a mode asks for read/write access with no sharing, so a file
                // held open by another process fails here. A file that denies write access is
                // not treated as locked.
                using (File.Open(filePath, FileMode.Open)) { }
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (IOException ex)
            {
                // The low 16 bits of the HRESULT hold the Win32 error code. For example,
                // 0x80070020 masked with 0xFFFF gives 0x20 = 32, a sharing violation, and 33 is a
                // lock violation.
                var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                bool isLocked = errorCode == 32 || errorCode == 33;
                var fileName = Path.GetFileName(filePath);
                // Both operands are plain bools, so the non-short-circuit & gives the same result
                // as &&.
                if (!BlockedFileList.Contains(filePath) & isLocked)
                {
                    BlockedFileList.Add(filePath);
                    changeSuccessState($"{fileName} is locked by another process.", true);
                    LogHelper.Instance.PrintToAppErrorLog($"IsFileLocked:: {fileName} is locked by another process.", LogMsgType.ERROR);
                }
                return isLocked;
            }

            // A successful open means any earlier lock has cleared, so the path is dropped from
            // the blocked list.
            if (BlockedFileList.Contains(filePath))
            {
                BlockedFileList.Remove(filePath);
            }
            return false;
        }

        /// <summary>
        /// Unlike IsFileLocked, this keeps no bookkeeping and treats every IOException as open, so
        /// a missing file also returns true. UnauthorizedAccessException is not caught and reaches
        /// the caller.
        /// </summary>
        public static bool IsFileOpened(string filePath)
        {
            FileStream fs = null;
            try
            {
                fs = File.Open(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                return true;
            }
            finally
            {
                // The stream is closed only when the open succeeded, which releases the exclusive
                // handle straight away.
                fs?.Close();
            }

            return false;
        }
        
        /// <summary>
        /// The collection is replaced, not updated in place, and then the current selection is
        /// checked against the fresh file list.
        /// </summary>
        public void RefreshSensorStreamConfigFileList()
        {
            SensorStreamConfigFileList = new ObservableCollection<string>(GetSensorStreamConfigFileList());
            CheckSensorStreamConfigFileList();
        }

        /// <summary>
        /// Builds a menu tree by splitting each config name on '['. A name without '[' becomes a
        /// selectable top-level item. For "A[B" the top item "A" is reused or created and gets a
        /// leaf whose Header is the JSON "name", or the full config name, and whose Stream is the
        /// full config name.
        /// </summary>
        public void RefreshSensorStreamMenu()
        {
            if(StreamMenuItems == null)
            {
                StreamMenuItems = new ObservableCollection<StreamMenuItemViewModel>();
            }
            StreamMenuItems.Clear();

            ObservableCollection<StreamMenuItemViewModel> subMenuItems = null;
            foreach (var streamConfigFile in sensorStreamConfigFileList)
            {
                // Example: "KX132[Fast[Raw" splits into three segments. The first is the top
                // level, the middle segments become intermediate nodes with an empty Stream, and
                // the last becomes the leaf.
                var subStreamMenus = streamConfigFile.Split(new char[] { '[' });
                var i = 0;
                foreach(var subMenu in subStreamMenus)
                {
                    var stream = "";
                    var header = "";
                    var structureVersionSupported = false;
                    var protocolVersionSupported = false;

                    // Version checks and the header lookup run only for the last segment.
                    // Intermediate segments keep an empty stream and both flags false.
                    if (i==subStreamMenus.Length-1)
                    {
                        stream = streamConfigFile;
                        header = streamConfigFile;
                        // A name without a known file path still gets a leaf, marked unsupported.
                        if (streamConfigFilePaths.ContainsKey(stream))
                        {
                            var json_name = ReadJSON(streamConfigFilePaths[stream], "name");
                            if (json_name != null)
                            {
                                    header = json_name;
                            }
                            structureVersionSupported = IsStreamConfigStructureVersionSupported(streamConfigFilePaths[stream]);
                            protocolVersionSupported = IsProtocolVersionSupportedInJson(streamConfigFilePaths[stream]);

                        }
                        else
                        {
                            structureVersionSupported = false;
                            protocolVersionSupported = false;
                        }
                    }
                    var subMenuFound = false;
                    var foundStream = false;
                    StreamMenuItemViewModel item = null;
                    // At the top level, an existing item with the same header is reused, so
                    // several config files sharing a prefix end up under one node.
                    if (i == 0)
                    {
                        foreach (var menuItem in StreamMenuItems)
                        {
                            if (menuItem.Header == subMenu) //Found
                            {
                                item = menuItem;
                                subMenuItems = item.SubMenuItems;
                                subMenuFound = true;
                                break;
                            }
                        }
                    }
                    else if(subMenuItems != null)
                    {
                        // The descent lags one step. Each level searches the current children for
                        // the previous segment's node and moves into its SubMenuItems, creating
                        // them if needed. A child whose header equals the current segment means
                        // that intermediate node already exists, so no duplicate is added.
                        foreach (var menuItem in subMenuItems)
                        {
                            if (menuItem.Header == subStreamMenus[i - 1]) //Found
                            {
                                if (menuItem.SubMenuItems==null)
                                {
                                    menuItem.SubMenuItems = new ObservableCollection<StreamMenuItemViewModel>();
                                }
                                subMenuItems = menuItem.SubMenuItems;
                                subMenuFound = true;
                                break;
                            }
                            if(menuItem.Header == subMenu)
                            {
                                foundStream = true;
                                break;
                            }
                        }
                    }

                    // New top-level nodes start as supported folders. Only when the name has no
                    // '[' does the node itself carry the stream and its real support state.
                    if (item == null && i == 0)
                    {
                        item = new StreamMenuItemViewModel(this)
                        {
                            Header = subMenu,
                            Stream = "",
                            Supported = true
                        };
                        if (subStreamMenus.Length == 1)
                        {
                            item.Stream = stream;
                            item.Supported = structureVersionSupported && protocolVersionSupported;
                        }
                        item.SubMenuItems = new ObservableCollection<StreamMenuItemViewModel>();
                        subMenuItems = item.SubMenuItems;
                    }

                    if (i != 0 && subMenuItems != null && !foundStream)
                    {
                            if (i == subStreamMenus.Length - 1)
                            {
                                // If the current stream turns out to be unsupported, the selection
                                // is cleared and the bound SelectedSensorStream is refreshed, so
                                // an unsupported config is never shown as selected.
                                var selected = stream == SensorStreamConfig;
                                if (selected && (!structureVersionSupported || !protocolVersionSupported))
                                {
                                    SensorStreamConfig = "";
                                    RefreshProperty("SelectedSensorStream");
                                    selected = false;
                                }
                                subMenuItems.Add(new StreamMenuItemViewModel(this) { Header = header, Stream = stream, Selected = selected, Supported = structureVersionSupported && protocolVersionSupported });
                            }
                            else
                            {
                                subMenuItems.Add(new StreamMenuItemViewModel(this) { Header = subMenu, Stream = "", Selected = false, Supported=true });
                            }
                    }
                    // Only a newly created top-level item is added. Reused items are already in
                    // StreamMenuItems.
                    if (!subMenuFound)
                    {
                        if (i == 0)
                        {
                            StreamMenuItems.Add(item);
                        }
                    }
                    i++;
                }
            }
            // Notifies the whole property after the rebuild, in addition to the collection events
            // raised by Clear and Add.
            RaisePropertyChanged("StreamMenuItems");
        }

        /// <summary>
        /// Does nothing in offline mode. When the current stream is not in a freshly read file
        /// list, the default rules are tried first, and otherwise the first file that passes both
        /// version checks becomes current. The change is made through a synchronous dispatcher call
        /// on the main window.
        /// </summary>
        public void CheckSensorStreamConfigFileList()
        {
            if (Offline) return;
            var streamConfigFiles = GetSensorStreamConfigFileList();
            // Recomputed from disk on every call, not taken from the bound collection.
            StreamConfigExists = streamConfigFiles.Count != 0;
            if (streamConfigFiles.Count > 0 && !streamConfigFiles.Contains(SensorStreamConfig))
            {
                if(!SelectDefaultSensorStreamConfig())
                {
                    foreach (var streamConfigFile in streamConfigFiles)
                    {
                        if (streamConfigFilePaths.ContainsKey(streamConfigFile))
                        {
                            var filePath = streamConfigFilePaths[streamConfigFile];
                            var structureVersionSupported = IsStreamConfigStructureVersionSupported(filePath);
                            var protocolVersionSupported = IsProtocolVersionSupportedInJson(filePath);
                            if (structureVersionSupported && protocolVersionSupported)
                            {
                                myMainWindow.Dispatcher.Invoke(() =>
                                {
                                    SensorStreamConfig = streamConfigFile;
                                    RefreshSensorStreamMenu();
                                });
                                break;
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Walks streamConfigFileList, skipping unknown paths and unsupported files. A file equal
        /// to UserStreamConfig wins and stops the search. Otherwise the first file starting with
        /// "KX132" is remembered, while the loop keeps going so a later user match can still
        /// override it. Returns false, leaving SensorStreamConfig untouched, when nothing
        /// qualifies.
        /// </summary>
        private bool SelectDefaultSensorStreamConfig()
        {
            var target_stream = "";
            var userConfigFound = false;
            var targetStreams = new string[] { "KX132" };
            foreach (var streamConfigFile in streamConfigFileList)
            {
                if (!streamConfigFilePaths.ContainsKey(streamConfigFile)) continue;
                var filePath = streamConfigFilePaths[streamConfigFile];
                var structureVersionSupported = IsStreamConfigStructureVersionSupported(filePath);
                var protocolVersionSupported = IsProtocolVersionSupportedInJson(filePath);
                if (!structureVersionSupported || !protocolVersionSupported)
                    continue;

                // Example: with ["KX132-a", "Custom"] and UserStreamConfig "Custom", target_stream
                // first becomes "KX132-a" and is then replaced by "Custom" here.
                if (UserStreamConfig != null && UserStreamConfig==streamConfigFile)
                {
                    SensorStreamConfig = streamConfigFile;
                    target_stream = streamConfigFile;
                    userConfigFound = true;
                    break;
                }

                if (target_stream == "")
                {
                    foreach (var targetStream in targetStreams)
                    {
                        if (streamConfigFile.StartsWith(targetStream))
                        {
                            target_stream = streamConfigFile;
                            break;
                        }
                    }
                }
            }

            if (target_stream != "")
            {
                if(!userConfigFound)
                {
                    SensorStreamConfig = target_stream;
                }
                // The menu is rebuilt on the UI thread so Selected flags match the new
                // SensorStreamConfig.
                myMainWindow.Dispatcher.Invoke(() =>
                {
                    RefreshSensorStreamMenu();
                });

            }
            return target_stream != "";
        }

        /// <summary>
        /// Scans the board folder under the executable's directory and returns one entry per usable
        /// file. boardConfigFilePaths is cleared first and refilled as files are accepted. Files
        /// that are locked, or that support neither USB nor Bluetooth, are skipped, except the rpi3
        /// socket board. Files with an unknown structure version are still listed with Supported
        /// false.
        /// </summary>
        List<BoardConfigData> GetBoardConfigList()
        {
            var dir = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                configFolderName, downloadKeyFileName, configBoardFolderName);
            var boardConfigList = new List<BoardConfigData>();
            this.boardConfigFilePaths.Clear();
            if (Directory.Exists(dir))
            {
                var boardFiles = Directory.GetFiles(dir);
                foreach (var boardFile in boardFiles)
                {
                    var fileName = Path.GetFileNameWithoutExtension(boardFile);
                    var fullFileName = Path.GetFullPath(boardFile);
                    var jsonName = "";
                    if (IsFileLocked(fullFileName)) continue;
                    var jsonNameValue = ReadJSON(Path.GetFullPath(boardFile), "configuration.name");
                    var structureVersion = ReadJSON(Path.GetFullPath(boardFile), "structure_version");

                    // One over-long path makes the whole scan return an empty list, leaving
                    // boardConfigFilePaths partly filled. pathFlagBoard limits the warning box to
                    // once, since nothing here resets it.
                    if (fullFileName.Length > MaxPathLength)
                    {
                        if(!pathFlagBoard)
                        {
                            MessageBox.Show(ErrorMessagePathTooLong);
                            pathFlagBoard = true;
                        }
                        return new List<BoardConfigData>();
                    }
                    if (jsonNameValue != null)
                    {
                            jsonName = (string)jsonNameValue;
                    }
                    if (!DeviceSupportsUSB(boardFile) && !DeviceSupportsBluetooth(boardFile))
                    {
                        if (fileName != "rokix_board_rpi3_socket")
                            continue;
                    }
                    boardConfigList.Add(new BoardConfigData { FileName = fileName, JsonName = jsonName, FullFileName = fullFileName, Supported = structureVersion != null && Versions.supported_board_structure_versions.Contains((double)structureVersion) });
                    // Keyed by file name without extension, so two files differing only in
                    // extension both appear in the list but only the later path is kept in the
                    // map.
                    this.boardConfigFilePaths[fileName] = Path.GetFullPath(boardFile);
                }
            }

            return boardConfigList;
        }

        /// <summary>
        /// The change notification fires only when a different collection instance is assigned.
        /// </summary>
        public ObservableCollection<BoardConfigData> BoardConfigList
        {
            get
            {
                return boardConfigList;
            }
            set
            {
                if (boardConfigList != value)
                {
                    boardConfigList = value;
                    RaisePropertyChanged("BoardConfigList");
                }
            }
        }

        public ObservableCollection<BoardConfigData> FilterBoardConfigList
        {
            get
            {
                return filterboardConfigList;
            }
            set
            {
                if (filterboardConfigList != value)
                {
                    filterboardConfigList = value;
                    RaisePropertyChanged("FilterBoardConfigList");
                }
            }
        }

        /// <summary>
        /// The selection is cleared first so CheckBoardConfigList searches again. Clear empties the
        /// old collection, which bound views see, before the new one is assigned. The system log
        /// entry is written only while the list is still empty.
        /// </summary>
        public void RefreshBoardConfigList()
        {
            SelectedBoardConfig = null;
            if (BoardConfigList.Count == 0)
            {
                LogHelper.Instance.PrintToSystemLog($"Board config: {board_config} ");
            }
            BoardConfigList.Clear();
            BoardConfigList = new ObservableCollection<BoardConfigData>(GetBoardConfigList());
            CheckBoardConfigList();
        }

        /// <summary>
        /// Works on the filtered list. If BoardConfig is not in the full BoardConfigList, the first
        /// filtered board is taken whether supported or not. The list view index is the item's
        /// position in the filtered list.
        /// </summary>
        public void CheckFilterBoardConfigList()
        {
            SelectedBoardConfig = null;
            var boardConfigList = FilterBoardConfigList.ToList();
            if (!BoardExists(BoardConfig) && boardConfigList.Count > 0)
            {
                BoardConfig = boardConfigList[0].FileName;
            }
            if (SelectedBoardConfig == null)
            {
                foreach (var item in boardConfigList) 
                {
                    if (item.FileName == BoardConfig)
                    {
                        SelectedBoardConfig = item;
                        if(myMainWindow.BoardConfigListView.Items.Count > 0)
                        {
                            myMainWindow.BoardConfigListView.SelectedIndex = boardConfigList.IndexOf(item);
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Rescans the folder instead of using BoardConfigList. A missing current board is replaced
        /// by the first supported one, and stays unchanged if none is supported. The selected item
        /// is a fresh instance from this scan, and its index matches BoardConfigList only while the
        /// folder is unchanged.
        /// </summary>
        public void CheckBoardConfigList(bool force = false)
        {
            var boardConfigList = GetBoardConfigList();
            if (!BoardExists(BoardConfig) && boardConfigList.Count > 0)
            {
                foreach(var configItem in boardConfigList)
                {
                    if(configItem.Supported == true)
                    {
                        BoardConfig = configItem.FileName;
                        break;
                    }
                }
            }
            // force re-selects from the fresh scan even when a selection already exists.
            if (SelectedBoardConfig == null || force)
            {
                foreach (var item in boardConfigList)
                {
                    if (item.FileName == BoardConfig)
                    {
                        SelectedBoardConfig = item;
                        if (myMainWindow.BoardConfigListView.Items.Count > 0)
                        {
                            myMainWindow.BoardConfigListView.SelectedIndex = boardConfigList.IndexOf(item);
                        }
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// Linear match on FileName against the bound list, with no disk access.
        /// </summary>
        private bool BoardExists(string board_name)
        {
            var result = false;
            foreach (var item in BoardConfigList)
            {
                if (item.FileName == board_name)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first device item whose FileName equals the name exactly, or (false, null)
        /// when none does.
        /// </summary>
        private (bool, DeviceItem) RegisterExists(string registerName)
        {
            var result = false;
            DeviceItem deviceItem = null;
            foreach (var setDeviceItem in sensorViewModel.SetDeviceItems)
            {
                if (setDeviceItem.FileName.Equals(registerName))
                {
                    result = true;
                    deviceItem = setDeviceItem;
                    break;
                }
            }

            return (result, deviceItem);
        }

        private bool checkMaskValueLength(int maskLength, int valueLength)
        {
            var result = (maskLength == valueLength);
            return result;
        }

        /// <summary>
        /// Assigning a board also sets BoardConfig to its file name, unless BoardConfig is already
        /// set and already equal, which avoids rewriting it. Assigning null clears the selection
        /// but keeps BoardConfig.
        /// </summary>
        public BoardConfigData SelectedBoardConfig
        {
            get { return selectedBoardConfig; }
            set
            {
                if (selectedBoardConfig != value)
                {
                    selectedBoardConfig = value;
                    if (selectedBoardConfig != null)
                    {
                        if (!BoardConfigSet || BoardConfig != selectedBoardConfig.FileName)
                        {
                            BoardConfig = selectedBoardConfig.FileName;
                        }
                    }
                    RaisePropertyChanged("SelectedBoardConfig");
                }
            }
        }
    }
}
