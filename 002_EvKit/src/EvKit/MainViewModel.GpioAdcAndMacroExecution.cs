/*
 * Keeps the bound GPIO, PWM, ADC and channel tables of the main view model in step with the board:
 * it writes toggle-button and PWM changes out through Protocol and polls ADC and GPIO inputs back
 * once per second on a worker thread. Polling is started and stopped with
 * startGPIOandADCmeasurement, which shares the tokenCancel source and the gpioMeasurementStarted
 * flag with the loop. Macros run on a worker thread under tokenCancel2, with a fresh source for
 * each run. The last macro's menu item or button name is kept so that a rerun of the same macro
 * can be detected, and a rerun keeps its menu check mark. Choosing a BLE device saves its MAC to
 * the settings and may reset the connection.
 */
using Connection;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using GalaSoft.MvvmLight.CommandWpf;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using static Connection.Protocol;
using Application = System.Windows.Forms.Application;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Like the other table properties here, it raises a change only when a different
        /// collection instance is assigned; adding or removing rows relies on the
        /// ObservableCollection's own notifications.
        /// </summary>
        public ObservableCollection<DynamicTableDataItem> DTableDataControl
        {
            get { return dynamicTableDataControl; }
            set
            {
                if (dynamicTableDataControl != value)
                {
                    dynamicTableDataControl = value;
                    RaisePropertyChanged("DTableDataControl");
                }
            }
        }


        public ObservableCollection<DynamicTableDataItem> DTableDataOuput
        {
            get { return dynamicTableDataOutput; }
            set
            {
                if (dynamicTableDataOutput != value)
                {
                    dynamicTableDataOutput = value;
                    RaisePropertyChanged("DTableDataOuput");
                }
            }
        }

        public ObservableCollection<DynamicTableDataItem> DTablePWMControl
        {
            get { return dynamicTablePwmControl; }
            set
            {
                if (dynamicTablePwmControl != value)
                {
                    dynamicTablePwmControl = value;
                    RaisePropertyChanged("DTablePWMControl");
                }
            }
        }        

        public ObservableCollection<bool> DTableEnable
        {
            get { return dynamicTableDataEnable; }
            set
            {
                if (dynamicTableDataEnable != value)
                {
                    dynamicTableDataEnable = value;
                    RaisePropertyChanged("DTableEnable");
                }
            }
        }

        public ObservableCollection<string> DChannelList
        {
            get { return dynamicChannelData; }
            set
            {
                if (dynamicChannelData != value)
                {
                    dynamicChannelData = value;
                    RaisePropertyChanged("DChannelList");
                }
            }
        }

        public ObservableCollection<bool> DChannelListEnable
        {
            get { return dynamicChannelDataEnable; }
            set
            {
                if (dynamicChannelDataEnable != value)
                {
                    dynamicChannelDataEnable = value;
                    RaisePropertyChanged("DChannelListEnable");
                }
            }
        }

        public ObservableCollection<bool> DChannelListVisible
        {
            get { return dynamicChannelDataVisible; }
            set
            {
                if (dynamicChannelDataVisible != value)
                {
                    dynamicChannelDataVisible = value;
                    RaisePropertyChanged("DChannelListVisible");
                }
            }
        }

        /// <summary>
        /// The pins are written only when a new dictionary instance is assigned, because the setter
        /// compares references; editing the current dictionary in place and assigning it again
        /// writes nothing. Raising DTableDataControl as well makes the control table rebind after
        /// the pins have been written.
        /// </summary>
        public Dictionary<string, bool> ToogleButtonContent
        {
            get { return toogleButtonContent; }
            set
            {

                if (toogleButtonContent != value)
                {
                    toogleButtonContent = value;
                    writeGPIOPin(toogleButtonContent);
                    RaisePropertyChanged("ToogleButtonContent");
                    RaisePropertyChanged("DTableDataControl");
                }
            }
        }


        /// <summary>
        /// Does nothing unless EVKReady. Each entry's bool becomes 1 or 0 and is sent to gpio1 of
        /// the first control entry whose name equals the key; that value is also stored in PullUp.
        /// For example, {"LED1": true} with a control entry named LED1 on gpio1 5 sends
        /// writeGPIOPins(5, 1). Keys that match no name are skipped without a message.
        /// </summary>
        private void writeGPIOPin(Dictionary<string, bool> pinBase)
        {
            if (!EVKReady)
            {
            }
            else
            {
                foreach (KeyValuePair<string, bool> item in pinBase)
                {
                    int val = item.Value == true ? 1 : 0;

                    foreach (KeyValuePair<string, GPIO> screen in control)
                    {
                        if (item.Key == screen.Value.name)
                        {
                            Protocol.writeGPIOPins(screen.Value.gpio1, val);
                            screen.Value.PullUp = val;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This is async void, so callers cannot await it; readGPIOandADCtask catches and logs its
        /// own exceptions. The flag is set first so that a running loop sees false at its next
        /// condition check when measurement is stopped.
        /// </summary>
        public async void startGPIOandADCmeasurement(bool enabled)
        {
            this.gpioMeasurementStarted = enabled;

            if (this.tokenCancel == null)
            {
                this.tokenCancel = new CancellationTokenSource();
            }

            // Stopping cancels the current source; the loop also ends on its own once
            // gpioMeasurementStarted is false.
            if (enabled == false)
            {
                if (this.tokenCancel != null)
                {
                    this.tokenCancel.Cancel();
                }
            }
            else
            {
                // Each start gets a new source, so a token cancelled by an earlier stop cannot end
                // the new loop at once.
                this.tokenCancel = new CancellationTokenSource();
                await readGPIOandADCtask(this.tokenCancel);
            }
        }

        /// <summary>
        /// A call with start false does nothing here. The source is disposed and cleared in
        /// finally, so the next macro always starts with an uncancelled token, and errors are
        /// logged instead of escaping this async void method.
        /// </summary>
        public async void startMacroExecution(bool start, Object macroContent = null, MenuItem macroMenuItem = null, string macroButtonName = "")
        {
            if (start == true)
            {
                if (this.tokenCancel2 == null)
                {
                    this.tokenCancel2 = new CancellationTokenSource();
                }

                try
                {
                    await executeMacroOperations(macroContent, tokenCancel2, macroMenuItem, macroButtonName);
                }
                catch (Exception e)
                {
                    LogHelper.Instance.PrintToAppErrorLog("Exception occurred while executing macro.", e, LogMsgType.ERROR);
                }
                finally
                {
                    tokenCancel2?.Dispose();
                    tokenCancel2 = null;
                }
            }
        }


        /// <summary>
        /// Updates only the displayed value of the first PWM row whose name matches; nothing is
        /// sent to the board.
        /// </summary>
        public void displayPWMValues(string pwmName, double value)
        {
            foreach (DynamicTableDataItem item in DTablePWMControl)
            {
                if (pwmName == item.pwmName)
                {
                    item.PWMValue = value;
                     break;
                }
            }
        }

        /// <summary>
        /// Sends the new duty cycle to the board using the matching row's pin, frequency and
        /// polarity; an unknown name sends nothing.
        /// </summary>
        public void readPWMValues(string pwmName, double value)
        {
            foreach (DynamicTableDataItem item in DTablePWMControl)
            {
                if (pwmName == item.pwmName)
                {
                    setPWM(item.pwmGPIO1, value, item.pwm_freq, item.polarity, item.pwmName);
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing unless EVKReady; otherwise it sends a PWM configuration request with enable
        /// set to true.
        /// </summary>
        public void setPWM(int pin, double dutyCycle, int frequency, string polarity, string name)
        {
            if (!EVKReady)
            {
            }
            else
            {
                global::Connection.Protocol.PWMConfigRequest(true, pin, polarity, frequency, dutyCycle, name);
            }
        }


        /// <summary>
        /// The loop runs on the thread pool while the token is not cancelled, the board is
        /// connected and measurement is enabled. While the board is not EVKReady it only waits a
        /// second and checks again.
        /// </summary>
        private async Task readGPIOandADCtask(CancellationTokenSource tokenCancel)
        {
            var token = tokenCancel.Token;
            int gpioLines = 3;
            List<ADCNode> adcNodes = new List<ADCNode>();

            if (ConnectionInterface.ADCNodeList != null)
            {
                // Takes a snapshot of the ADC node list, so later changes to the shared list do
                // not affect this loop.
                adcNodes = ConnectionInterface.ADCNodeList.ToList<ADCNode>();
            }

            try
            {
                await Task.Run(async () =>
                {
                    while (!token.IsCancellationRequested && IsConnected && this.gpioMeasurementStarted)
                    {
                        if (!EVKReady)
                        {
                            await Task.Delay(1000, token);
                        }
                        else
                        {
                            // i pairs the nth adcNodeDict entry with the nth DTableDataADC row, so
                            // the table needs at least as many rows as the dictionary has entries.
                            int i = 0;

                            double val = 0;
                            if (adcNodes != null)
                            {
                                // Update ADC table values
                                foreach (var item in adcNodeDict)
                                {
                                    val = global::Connection.Protocol.gpio_config_for_adc(item.Value);
                                    double res = val * item.Value.Adc_Gain;
                                    // The raw reading is scaled by the node's gain; whole results
                                    // print without decimals and others with two. For example, 512
                                    // × 0.5 = 256 shows "256", and 3 × 0.333 = 0.999 shows "1.00".
                                    this.DTableDataADC[i].ValueProperty = string.Format((res % 1 == 0) ? "{0:0}" : "{0:0.00}", res);
                                    i++;
                                }
                            }

                            // Update GPIO table values
                            foreach (DynamicTableDataItem entrys in this.DTableDataOuput)
                            {
                                // The pin number is cast to byte before the read; the returned
                                // line state is written into the row's GPIOPins for display.
                                gpioLines = global::Connection.Protocol.ReadGPIOLines((byte)entrys.GPIO1, 0, false);
                                entrys.GPIOPins = gpioLines;
                            }

                            // If the token is cancelled during the wait, Task.Delay throws
                            // TaskCanceledException, which the empty catch below swallows, and the
                            // loop ends quietly.
                            await Task.Delay(1000, token);

                            // This covers a cancellation that arrives just as the delay completes;
                            // it cancels whatever source the field holds now and leaves the loop.
                            if (token.IsCancellationRequested == true)
                            {
                                if (this.tokenCancel != null)
                                {
                                    this.tokenCancel.Cancel();
                                }

                                break;
                            }
                        }
                    }
                }, token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("readGPIOTask: Exception occurred ", e, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// macroExecutionStarted is set before any check so the status shown during the run
        /// reflects it. If neither a menu item nor a button name is given, the tracked macro
        /// identity stays unchanged.
        /// </summary>
        private async Task executeMacroOperations(dynamic value, CancellationTokenSource tokenCancel2, MenuItem macroMenuItem = null, string macroButtonName = "")
        {
            var token = tokenCancel2.Token;
            try
            {
                macroExecutionStarted = true;
                if (macroMenuItem != null)
                {
                    // The menu item is a WPF control, so it is checked through the window's
                    // Dispatcher on the UI thread.
                    myMainWindow.Dispatcher.Invoke(() =>
                    {
                        if (macroMenuItem != null)
                            macroMenuItem.IsChecked = true;
                    });
                    // Running the menu item that is already tracked counts as a rerun; the finally
                    // block then leaves its check mark in place.
                    if (currentlyExecutedMacroMenuItem == macroMenuItem)
                    {
                        macroRerunStarted = true;
                    }
                    else
                    {
                        macroRerunStarted = false;
                    }
                    currentlyExecutedMacroMenuItem = macroMenuItem;
                    currentlyExecutedMacroName = macroMenuItem.Header.ToString();
                }
                else if (macroButtonName != "")
                {
                    // Buttons are compared by name only, so two buttons with the same name count
                    // as a rerun of one another.
                    if (currentlyExecutedMacroName == macroButtonName)
                    {
                        macroRerunStarted = true;
                    }
                    else
                    {
                        macroRerunStarted = false;
                    }
                    currentlyExecutedMacroName = macroButtonName;
                }

                // ConnectionStatus is refreshed here and again in finally, so bindings read it
                // both when the macro begins and after it ends.
                RefreshProperty("ConnectionStatus");

                await Task.Run(() =>
                {
                    if (IsConnected && EVKReady)
                    {
                        // The macro's protocol_version is checked before any command runs. An
                        // array value is printed without indentation so that the message stays on
                        // a single line, and the early return leaves macroExecutionStarted false.
                        if (!Protocol.IsProtocolVersionSupported(value.protocol_version))
                        {
                            string protocol_version = value.protocol_version.ToString();
                            if (((JToken)value.protocol_version).Type == JTokenType.Array)
                            {
                                protocol_version = value.protocol_version.ToString(Newtonsoft.Json.Formatting.None);
                            }
                            string message_not_supported = String.Format("Not supported firmware version in macro: {0}", protocol_version);
                            
                            ShowSystemMessageBox(message_not_supported, "Notification", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);

                            LogHelper.Instance.PrintToAppErrorLog(message_not_supported, LogMsgType.ERROR);
                            macroExecutionStarted = false;
                            return;
                        }

                        // The macro's commands run synchronously on this worker thread, so the UI
                        // stays responsive while they execute.
                        this.executeDataModelCommand(value);                        
                    }
                    else
                    {
                        // Being disconnected and being connected but not EVKReady show different
                        // messages and icons; either way nothing is executed.
                        if (!IsConnected)
                        {
                            ShowSystemMessageBox(this.ErrorMessageNoConnection, "Notification", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        }
                        else
                        {
                            ShowSystemMessageBox(this.ErrorMessageNotInEVKReady, "Notification", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
                        }

                        macroExecutionStarted = false;
                    }

                    // When the run was cancelled or the connection dropped, the field's source is
                    // cancelled as well.
                    if (token.IsCancellationRequested || !IsConnected)
                    {
                        if (this.tokenCancel2 != null)
                        {
                            this.tokenCancel2.Cancel();
                        }
                    }

                }, token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("executeMacroOperations: Exception occurred ", e, LogMsgType.ERROR);
            }
            finally
            {
                // The check mark is cleared only when this run was not a rerun. When the
                // notifications panel is visible and has entries, the list is scrolled to its last
                // entry.
                if (macroMenuItem != null && !macroRerunStarted)
                {
                    myMainWindow.Dispatcher.Invoke(() =>
                    {
                        if (macroMenuItem != null)
                            macroMenuItem.IsChecked = false;

                        if (NotificationsVisible && Notifications.Count > 0)
                            myMainWindow.NotificationsList.ScrollIntoView(Notifications.LastOrDefault());
                    });
                }
                // The tracked macro is forgotten only once no macro is running, so a following run
                // of the same one can still be seen as a rerun.
                if (macroExecutionStarted == false && this.MacroExecutionOngoing == false)
                {
                    currentlyExecutedMacroMenuItem = null;
                    currentlyExecutedMacroName = "";
                }

                RefreshProperty("ConnectionStatus");
            }
        }



        public ObservableCollection<BLEDevice> PairedBluetoothDevices
        {
            get { return pairedBluetoothDevices; }
        }

        /// <summary>
        /// A null value is ignored. The first non-null selection is always accepted; later ones
        /// only when the MAC differs. The MAC is saved to the settings at once. The connection is
        /// reset unless this is the first selection made while disconnected, so restoring the saved
        /// device at startup does not reset anything; after a reset the BLE submenu closes and the
        /// window takes focus.
        /// </summary>
        public BLEDevice SelectedBLEDevice
        {
            get { return selectedBLEDevice; }
            set
            {
                bool firstEntry = false;
                if (selectedBLEDevice == null && value != null)
                {
                    firstEntry = true;
                }
                if (value != null && (firstEntry || selectedBLEDevice.MAC != value.MAC))
                {
                    selectedBLEDevice = value;
                    Settings.Default.Selected_BLE_MAC = value.MAC;
                    Settings.Default.Save();                   
                    if (!firstEntry || ConnectionInterface.IsConnected())
                    {
                        ConnectionInterface.ResetConnection();
                        ((MenuItem)myMainWindow.BLEDevicesListView.Parent).IsSubmenuOpen = false;
                        myMainWindow.Focus();
                    }
                    RaisePropertyChanged("SelectedBLEDevice");
                }
            }
        }

        /// <summary>
        /// Unlike SelectedBLEDevice, every assignment saves the settings and raises a change, even
        /// when the value is the same.
        /// </summary>
        public string SelectedBLEDeviceMAC
        {
            get { return selectedBLEDeviceMAC; }
            set
            {
                selectedBLEDeviceMAC = value;
                Settings.Default.Selected_BLE_MAC = value;
                Settings.Default.Save();           
                RaisePropertyChanged("SelectedBLEDeviceMAC");
            }
        }
    }
}
