/*
 * Loads a saved JSON register configuration into the register editor for the selected sensor. The
 * handler checks that a register definition is loaded, asks for a file, and checks the file's
 * structure type and version. It then walks the command list in file order: reg entries become
 * values keyed by address, ui entries pause, and gpio_out entries write pins through the control
 * map. The collected values go to the sensor view model in one call at the end, and the wait
 * cursor is cleared on each exit after it is shown.
 */
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using Xceed.Wpf.AvalonDock;
using PWMTabViews;
using Connection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Notifications.Wpf;
using NCalc;
using Microsoft.Win32;
using DataFormats = System.Windows.DataFormats;
using Path = System.IO.Path;
using System.Xml.Serialization;
using EvKit.SensorInfrastructure.Models.Device;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models;
using LiveCharts;
using LiveCharts.Wpf;
using Xceed.Wpf.AvalonDock.Layout;
using CommandLine;
using System.Management;
using EvKit.SensorInfrastructure.Interfaces;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Declared async void, so the caller cannot observe failures; the try block below logs
        /// them and reports them in the success state instead.
        /// </summary>
        private async void loadRegisterFromFile()
        {
            // Decoding below reads the selected register's Name and Style, so both a selected
            // register and at least one device item are required before any file is opened.
            if (sensorViewModel.SelectedSensorRegister == null || !sensorViewModel.SetDeviceItems.Any())
            {
                ShowSystemMessageBox("Register XML needs to be loaded first before loading registers from file!", "Notification", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "load register from File";
            openFileDialog.Filter = "Json file|*.json";
            openFileDialog.InitialDirectory = Path.Combine(projectDirectory, "log_files");

           
            if (openFileDialog.ShowDialog() == true)
            {
                // Open document
                string selectedFileName = openFileDialog.FileName;

                try
                {
                    ShowWaitCursor(true);
                    // The JSON is read as dynamic, so a missing or mistyped member fails only at
                    // runtime and ends in the catch block.
                    dynamic jsonModel = JsonConvert.DeserializeObject(File.ReadAllText(selectedFileName));

                    //verify structure type and version of the register file
                    if (jsonModel.structure_type != macro_structure_type || !Versions.supported_macro_structure_versions.Contains((double)(jsonModel.structure_version)))
                    {
                        ShowSystemMessageBox("The loaded register file version is not supported in this BRANORIA EVK GUI", "Notification", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                        ShowWaitCursor(false);
                        return;
                    }

                    List<dynamic> values = new List<dynamic>();
                    Dictionary<int, dynamic> readAddressValues = new Dictionary<int, dynamic>();
                    // Shared across iterations: a value array of length 0, 3 or more than 4 leaves
                    // the previous entry's value in place, or 0 for the first entry.
                    dynamic readvalue = 0;
                    string deviceName = "";

                    foreach (dynamic item in (IEnumerable)jsonModel.obj_content)
                    {
                        dynamic currentcmd = item;

                        if (currentcmd.cmd == "reg")
                        {
                            int address = (int)item.address;
                            deviceName = (string)item.part;
                                                        
                            // Every reg entry's part must match the selected register name; the
                            // first mismatch aborts the load with no register values applied.
                            if (sensorViewModel.SelectedSensorRegister.Name != deviceName)
                            {
                                ShowSystemMessageBox("The loaded register file part name is not compatible with the device name selected in the register editor. Please make sure you load the correct register configuration.", "Notification", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                                ShowWaitCursor(false);
                                return;
                            }


                            if (item.value.Count == 1)
                            {
                                readvalue = item.value[0];                                
                            }
                            else if (item.value.Count == 2)  //uint16 value
                            {
                                JArray vals = item.value;
                                byte[] bytes = vals.Select(x => (byte)x).ToArray();
                                // BitConverter uses machine byte order, so on a little-endian
                                // machine [0x34, 0x12] yields 0x1234.
                                readvalue = BitConverter.ToUInt16(bytes, 0);
                            }
                            else if (item.value.Count == 4) //uint32 or uint24 or float
                            {
                                JArray vals = item.value;
                                byte[] bytes = vals.Select(x => (byte)x).ToArray();

                                if (sensorViewModel.SelectedSensorRegister.Style.Equals("float"))
                                {
                                    // Float bytes are stored most significant first and reversed
                                    // before conversion: [0x3F, 0x80, 0, 0] becomes 1.0f on a
                                    // little-endian machine.
                                    Array.Reverse(bytes);
                                    readvalue = BitConverter.ToSingle(bytes, 0);
                                }
                                else
                                {
                                    // Non-float four-byte values are not reversed, so [0x01, 0, 0,
                                    // 0] yields 1.
                                    readvalue = BitConverter.ToUInt32(bytes, 0);
                                }
                            }

                            
                            // Add only if key does not exists in the list
                            values.Add(readvalue);
                            // The first entry for an address wins; later duplicates are only
                            // logged, although every value is still added to the values list.
                            if (!readAddressValues.ContainsKey(address))
                            {
                                readAddressValues.Add(address, readvalue);
                            }
                            else
                            {
                                LogHelper.Instance.PrintToAppErrorLog("MainViewModel::loadRegisterToFile: Register definition contains duplicate address " , LogMsgType.ERROR);
                            }

                        }
                        else if (item.cmd == "ui")
                        {
                            if (item.delay != null)
                            {

                                //delay in ms
                                int delaytime = (int)item.delay * 1000;
                                // The factor is 1000, so a delay of 2 sleeps 2000 ms; this blocks
                                // the thread that opened the dialog, since no await has run yet.
                                Thread.Sleep(delaytime);
                            }

                        }
                        else if (item.cmd == "gpio_out")
                        {
                            // "lo" gives 0 and any other value gives 1.
                            int pullup = item.value == "lo" ? 0 : 1;
                            string gpioName = (string)item.name;
                            GPIO Gpio = null;
                            // A name missing from control leaves Gpio null, so the next line
                            // throws and the load ends in the catch block.
                            control.TryGetValue(gpioName, out Gpio);
                            Protocol.writeGPIOPins(Gpio.gpio1, pullup);
                            Gpio = null;
                        }
                           
                    }
                   
                   // Pin writes and delays have already taken effect by this point; register
                   // values are applied only here, in one call.
                   await sensorViewModel.LoadreadXml(readAddressValues, Path.Combine(new string[] { projectDirectory, configFolderName, downloadKeyFileName, configRegistersFolderName, sensorViewModel.FileName }),false);

                    ShowWaitCursor(false);
                    // The flag is false on success and true in the failure path below.
                    changeSuccessState("Load register from file successful", false);
                   
                }
                catch (Exception err)
                {
                    // GPIO writes made before the failure are not undone.
                    LogHelper.Instance.PrintToAppErrorLog("MainViewModel::loadRegisterToFile: Unable to read from file " , err, LogMsgType.ERROR);
                    changeSuccessState("Load register from file failed ", true);
                    ShowWaitCursor(false);
                }

            }
        }

    }
}
