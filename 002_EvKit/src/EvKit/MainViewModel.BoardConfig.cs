using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Connection;
using EvKit.Properties;
using EvKit.ViewModel;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models.Device;
using Newtonsoft.Json;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Win32;
using EvKit.SensorInfrastructure.Interfaces;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Timers;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
         /// <summary>
         /// The board config that is currently loaded.
         /// </summary>
         /// <value>Name of the board config file.</value>
         public string BoardConfig {
        
            get {
                return board_config;
            }

            set {
                try {
                    // Changing board configs (especially from no config to a config) can change Streaming status.
                    // Need to disable the steaming before change, since some parts of UI depend on Steaming status.
                    if (Streaming) {
                        Streaming = false;
                        // Blocks until the stream has actually stopped, so the config swap never
                        // happens while data is still streaming.
                        WaitForStreamingChange();
                    }

                    //Make sure we have all the board configs
                    if (boardConfigFilePaths.Count == 0) {
                        // The list is only loaded here when empty, and only once.
                        CheckBoardConfigList(false);
                    }

                    if (boardConfigFilePaths.ContainsKey(value)) {
                        BoardConfigJSON = JsonConvert.DeserializeObject(System.IO.File.ReadAllText(boardConfigFilePaths[value]));
                    } else {
                        BoardConfigJSON = null;
                    }

                    //Update the device list.
                    ConnectionInterface.ClearBoardConfigurationData();
                    // Emptied here and refilled by parseDeviceList later in this setter. An
                    // unknown name leaves it empty.
                    BoardConfigDeviceList = new List<string>();
                    ConnectionInterface.boardConfigured = false;

                    //Now update the settings.
                    if (Settings.Default.Board_config != value) {
                        Settings.Default.Board_config = value.ToString();
                        Settings.Default.Save();
                    }
                }
                catch (Exception e) {
                    LogHelper.Instance.PrintToAppErrorLog("BoardConfig: ", e, LogMsgType.ERROR);
                }

                // Runs even when the try block above failed. A name missing from
                // boardConfigFilePaths leaves StreamConfDir and connection list visibility as they
                // were.
                if (boardConfigFilePaths.ContainsKey(value)) {
                    ToogleConnectionListVisibility(boardConfigFilePaths[value]);
                    StreamConfDir = GetStreamConfDir(value);
                }

                //Check if board is Solnoto_IoT_node. If yes, flag it.
                if (value.StartsWith("rokix_board_solnoto_iot_sensor_node"))
                {
                    SolnotoIoTconnected = true;
                }
                else
                {
                    SolnotoIoTconnected = false;
                }

                //When we are connected to a microcontroller, the connection interface needs a restart.
                PLinApiConnectionInUse = false;
                PCANBasicConnectionInUse = false;
                if (IsConnected) {
                    ConnectionInterface.ChangeConnection(true);
                }

                // Compared before board_config is overwritten, so only a real change gets logged.
                if (board_config != value) {
                    LogHelper.Instance.PrintToSystemLog(string.Format("Board config: {0} ", value));
                }

                board_config = value;
                RaisePropertyChanged("BoardConfig");

                //Update the sensor stream config and sensor tabs.
                RefreshSensorStreamConfigFileList();

                // Same as "no stream config or no stream menu items". Example: a stream config is
                // loaded but StreamMenuItems is empty, so it is still dropped and the plotter is
                // reset.
                if (StreamConfigJSON == null || (StreamConfigJSON != null && StreamMenuItems.Count == 0)) {
                    StreamConfigJSON = null;
                    SetupPlotter();
                    SensorStreamConfig = "";
                    StreamingWindowVisible = false;
                }

                if (StreamConfigJSON != null) {
                    if (GetSensorStreamConfigFileList().Contains(this.SensorStreamConfig)) {
                        // Assigning the property to itself re-runs its setter, so the already
                        // chosen stream config is reloaded for the new board.
                        this.SensorStreamConfig = this.SensorStreamConfig;
                    }
                    else if (this.SelectDefaultSensorStreamConfig() == false && streamConfigFileList.Count > 0) {
                        this.SensorStreamConfig = streamConfigFileList[0];
                    } 
                }

                //Update the menus
                RefreshSensorStreamMenu();

                if (sensorViewModel.SelectedSensorRegister != null)
                {
                    sensorViewModel.SetRegisterTabName(sensorViewModel.SelectedSensorRegister.Name);
                }
                //Hide the parent menu
                ((MenuItem)myMainWindow.BoardConfigListView.Parent).IsSubmenuOpen = false;
                myMainWindow.Focus();
                // Set even if loading the board description failed.
                BoardConfigSet = true;

                // Set GPIO/PWM/ADC Lines
                SetGPIOPWMADCLines();

                // Read RoKiX Data Model
                ReadDraleNexDataModel();

                //update device list to the one from the imported board configs.
                parseDeviceList();

                //enable inclusion of devices from the board_config file for device scans independent
                // of register tab visibility
                sensorViewModel.initializeRefreshDeviceMenuItem(BoardConfigDeviceList);

                //update the register tab visibility
                if (myMainWindow.Dispatcher.CheckAccess())/*on right thread?*/
                {
                        ToggleRegisterTabVisibility();
                }
                else
                {
                    // Invoke is synchronous, so the register tabs are updated before
                    // ClearRegisterAccesses below runs.
                    myMainWindow.Dispatcher.Invoke(
                        () =>
                        {
                           ToggleRegisterTabVisibility();
                        }
                    );
                }

                RegisterAccess.ClearRegisterAccesses();
            }
        }

        private void ToggleRegisterTabVisibility() {
            try {
                if (sensorViewModel.SetDeviceItems.Any()) {
                    myMainWindow.RegisterTab.IsVisible = true;

                    //unselect plotterTab and select register tab, only if stream_config.json file doesn't exist
                    if (!StreamConfigExists)
                    {
                        myMainWindow.RegisterTab.IsSelected = true;
                    }
                    RegisterTabVisible = true; //"device-scan" menu item will always be visible
                }
                else {
                    myMainWindow.RegisterTab.IsVisible = false;
                    //select plotterTab if it is visible
                    if (myMainWindow.PlotterTab.IsVisible)
                    {
                        myMainWindow.PlotterTab.IsSelected = true;
                    }

                    RegisterTabVisible = false; //"device-scan" menu item's visibility depends on unlock registers
                }
            }catch (Exception e) {
                // On any failure the register tab is left visible.
                LogHelper.Instance.PrintToAppErrorLog("MainViewModel::toogleRegisterTabVisibility() Exception ", e, LogMsgType.ERROR);
                myMainWindow.RegisterTab.IsVisible = true;
            }
        }

        public bool RegisterTabVisible {
            get
            {
                return register_tab_visible;
            }
            set
            {
                register_tab_visible = value;
                RaisePropertyChanged("RegisterTabVisible");
            }
        }
    }
}
