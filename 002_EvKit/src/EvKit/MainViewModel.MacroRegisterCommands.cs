/*
 * Runs macro commands that arrive as dynamic JSON items: register read, write and masked-assert
 * operations, board configuration changes, and device register file changes. Each handler pulls
 * its fields from the item, acts through ConnectionInterface or the sensor view model, and reports
 * through sendNotification or the app error log. Board list and device selection are changed
 * inside the main window's Dispatcher, while the waiting loops block the calling thread with
 * Thread.Sleep.
 */
using Connection;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models.Device;
using EvKit.ViewModel;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Threading;


namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        private void handleMacroRegCommand(dynamic item)
        {
            // The value array gives the bytes to write or compare; for reads only its length is
            // used, as the byte count.
            JArray datasIn = item.value;
            byte[] datas = datasIn.Select(x=>(byte)x).ToArray();

            string part = item.part;
            byte address = (byte)item.address;

            string mode = item.mode;
            JArray maskIn = item.mask; // can be null
            byte[] mask = maskIn?.Select(x => (byte)x).ToArray();

            bool result = false;

            // A mask is optional, but when given it is indexed position by position against the
            // value, so unequal lengths abort before any register access.
            if (null != mask)
            {
                if (mask.Length != datas.Length)
                {
                    LogHelper.Instance.PrintToAppErrorLog($"Macro command {item.cmd} Mask Length {mask.Length} does not match value length {datas.Length}", LogMsgType.ERROR);
                    return;
                }
            }

            switch (mode)
            {
                // With no mode the value is written as is, and any mask is ignored.
                case null:
                    result = ConnectionInterface.writeRegister(part, address, datas, false);
                    break;
                case "r":
                    byte[] readData = ConnectionInterface.readRegister(part, address, datas.Length);
                    string comment = "Register read";
                    string notification = $"Register addres {address} read value {string.Join(":", readData)}";
                    sendNotification(comment, notification, (string)item.comment);
                    break;
                case "w":
                    // Bits cleared in the mask are written as zero rather than kept from the
                    // register. Example: mask 0x0F and value 0x3C write 0x0C.
                    byte[] maskedData = (mask != null) ? mask.Select((m, i) => (byte)(m & datas[i])).ToArray() : datas;
                    result = ConnectionInterface.writeRegister(part, address, maskedData, false);
                    break;

                // The register is read before the null-mask check, so a missing mask still costs
                // one read. Example: register 0xA5 with mask 0xF0 gives 0xA0; a value of 0xA0
                // passes silently, and any other value sends a notification.
                case "a": // masked read assert
                    byte[] regData = ConnectionInterface.readRegister(part, address, datas.Length);
                    if (null == mask)
                    {
                        LogHelper.Instance.PrintToAppErrorLog($"Macro command {item.cmd} Mask is null", LogMsgType.ERROR);
                        return;
                    }
                    byte[] result2read = regData.Select((r, i) => (byte)(r & mask[i])).ToArray();

                    if (!result2read.SequenceEqual(datas))
                    {
                        sendNotification($"Register masked read",
                                $"expected value :{BitConverter.ToString(datas)} result: {BitConverter.ToString(result2read)}",
                                $"Masked read operation failed");
                    }
                    
                    break;

                default:
                    LogHelper.Instance.PrintToAppErrorLog($"Macro command {item.cmd} Mode is not supported {mode}", LogMsgType.ERROR);
                    break;
            }

        }

        private void handleBoardConfigurationChange(string board)
        {
            

            // The board argument may carry a path and extension, and only the bare name is matched
            // against the config list.
            string boardName = Path.GetFileNameWithoutExtension(board);
            bool validBoard = false;
            // ensure the use of UI thread
            myMainWindow.Dispatcher.Invoke(() => {
                RefreshBoardConfigList();
                if (BoardExists(boardName))
                {
                    BoardConfig = boardName;
                    CheckBoardConfigList(true);
                    validBoard = true;
                }
            });

            // when valid board name 
            if (validBoard)
            {
                // Polls up to 20 times at 200 ms, about 4 seconds, for a connection with no board
                // check running. Once ready it waits a further 500 ms. After a timeout,
                // configureBoard still runs.
                for (int i = 0; i < 20; i++)
                {
                    if (ConnectionInterface.IsConnected() && !BoardCheckOngoing)
                    {
                        Thread.Sleep(500);
                        break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
                ConnectionInterface.configureBoard(true);

                // Only a Connected state is promoted, and the notification reports "confirmed"
                // only when the state ends up Ready.
                if (EVKState == EVK_state.Connected)
                {
                    EVKState = EVK_state.Ready;
                }

                sendNotification("board", boardName, EVKState == EVK_state.Ready ? "confirmed" : "changed");
            }
            else
            {
                LogHelper.Instance.PrintToAppErrorLog($"board configuration change is not valid {boardName}", LogMsgType.DEBUG);
            }

        }

        private void handleRegisterChange(dynamic item)
        {

            string register = item.register.file_name;
            var name = Path.GetFileNameWithoutExtension(register);
            bool readAll = item.register.read_all;
            string comment = item.register.comment;
            bool exists;
            DeviceItem selected;
            (exists, selected) = RegisterExists(register);
            if (exists)
            {
                myMainWindow.Dispatcher.Invoke(() => { 
                        sensorViewModel.SelectedDevice = selected;
                });
                

                if (readAll)
                {
                    if(null != sensorViewModel)
                    {
                        // Waits with no timeout, 100 ms per poll, until the device change has
                        // given SelectedSensorRegister a value, so ReadAll does not run against an
                        // empty selection.
                        while (null == sensorViewModel.SelectedSensorRegister)
                        {
                            Thread.Sleep(100);
                        }
                        sensorViewModel.ReadAll.Execute();
                    }
                }
                var s = readAll? "Read All executed" : "";
                sendNotification("register", selected.Name, $"Changed Device register to {name} {s}");
            }
            else
            {
                // An unknown register file only logs an error and sends no notification.
                LogHelper.Instance.PrintToAppErrorLog($"Register file {register} is not found in the directory", LogMsgType.ERROR);
            }

        }
    }

}
