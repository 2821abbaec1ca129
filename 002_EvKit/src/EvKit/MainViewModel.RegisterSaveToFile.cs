/*
 * Saves the selected sensor's register values to a JSON file the user picks, using a
 * "register_full" template from the config Registers folder as the base. storeRegisterToFile first
 * checks that a register set is loaded and that its file exists in that folder, then finds the
 * template, parses it and sets its doc text to the sensor name. It then builds one entry per
 * register with its address and byte values, swaps these into the template's obj_content, and
 * writes the result. Failures are shown through changeSuccessState and written to the app error
 * log.
 */
using CommandLine;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models;
using EvKit.SensorInfrastructure.Models.Device;
using EvKit.SensorInfrastructure.Values;
using static EvKit.SensorInfrastructure.Values.Enums;
using EvKit.ViewModel;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Polly;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace EvKit
{
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
      private void storeRegisterToFile()
        {
            string selectedsensorfilepath = Path.Combine(projectDirectory, configFolderName, downloadKeyFileName, @"Registers");
            DirectoryInfo di = new DirectoryInfo(selectedsensorfilepath);
            FileInfo[] files = di.GetFiles("*.json");

            string fileName = string.Empty;
            dynamic json = null;
            // Nothing can be saved without a selected register set that has device items, so the
            // method stops here with a message box.
            if(sensorViewModel.SelectedSensorRegister == null ||
                !sensorViewModel.SetDeviceItems.Any())
            {
                ShowSystemMessageBox("Register XML needs to be loaded first before saving registers to file!",
                                                                   "Notification",
                                                                    MessageBoxButton.OK,
                                                                    MessageBoxImage.Stop,
                                                                    MessageBoxResult.OK);
                return;
            }
            string registerfilepath = Path.Combine(selectedsensorfilepath, sensorViewModel.FileName);

            // The loaded register file must also sit in the Registers folder under the view
            // model's FileName.
            if(!File.Exists(registerfilepath))
            {
                ShowSystemMessageBox("Register XML needs to be loaded first before dumping the registers!",
                                                                   "Notification",
                                                                    MessageBoxButton.OK,
                                                                    MessageBoxImage.Stop,
                                                                    MessageBoxResult.OK);
                return;
            }
            var sensor_name = sensorViewModel.SelectedSensorRegister.Name;
            var template_name = sensorViewModel.FileName;
            foreach (FileInfo file in files)
            {
                // The first file in the returned array whose name contains "register_full" is used
                // as the template.
                if(file.Name.Contains("register_full"))
                {
                    fileName = file.FullName;
                    break;
                }
               
            }
            
            if (String.IsNullOrEmpty(fileName))
            {
                changeSuccessState("Register file template is not found in the Register Folder", true);
                LogHelper.Instance.PrintToAppErrorLog("storeRegisterToFile ::template_register_full.json file is missing from Register folder", LogMsgType.ERROR);
                return;
              
            }
            try
            {
                // The template is parsed as dynamic so doc and obj_content can be set without a
                // typed model; a parse error or a missing member ends the method here.
                json = JsonConvert.DeserializeObject(File.ReadAllText(fileName));
                json.doc = string.Format("{0} full register values", sensor_name);
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("Parsing JSON Error: Exception occurred ", ex, LogMsgType.ERROR);
               changeSuccessState("Error while parsing the Register template file", true);
                
                return;
            }


            try
            {
                string filename = "";
                // A cancelled dialog or an empty name returns before the wait cursor is shown.
                bool res = SaveLogFile("Please give file name", ".json", out filename, true);
                if ((res != true) || (filename == ""))
                {
                    return;
                }
                ShowWaitCursor(true);
                //-- replacement for register_full template file register values 
                List<obj_content> data = new List<obj_content>();
                foreach (var sregister in sensorViewModel.SelectedSensorRegister.Registers)
                {
                    string name = sregister.Name;
                    var address = sregister.RegisterAddress.ToString();
                    // Convert.ToByte limits addresses to 0–255; a larger one throws and ends in
                    // the catch below as a failed save.
                    byte int_val = Convert.ToByte(address);
                    // One byte from EditedValue is the default; 16, 24 and 32-bit registers
                    // replace it with their multi-byte arrays.
                    byte[] int_value = { sregister.EditedValue };
                    if (sregister.SensorValueSize == BitSize.BIT_16)
                    {
                        int_value = sregister.Bit16Value;
                    }
                    else  if (sregister.SensorValueSize == BitSize.BIT_24)
                    {
                        int_value = sregister.Bit24;
                    }
                    else if (sregister.SensorValueSize == BitSize.BIT_32)
                    {
                        int_value = sregister.Bit32;
                    }

                    // Bytes are widened to int because Newtonsoft writes a byte[] as a base64
                    // string; for example {0x12, 0x34} becomes [18, 52].
                    int[] reg_value = int_value.Select(x => (int)x).ToArray();
                    obj_content objval = new obj_content
                    {
                        part = sensor_name,
                        address = Convert.ToInt32(address),
                        cmd = "reg",
                        value = reg_value,
                        name = name
                    };

                    data.Add(objval);
                   
                }


                // Null fields are left out of each entry.
                var output = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                /* Clean up previous JSON registervalue */
                json.obj_content.Clear();
                // The parsed list becomes the single child of the new JArray, so a[0] is the whole
                // register list, not its first entry.
                JArray a = new JArray(JsonConvert.DeserializeObject(output));
                json.obj_content = a[0];

                // Passing false overwrites any existing file at the chosen path.
                using (StreamWriter file = new StreamWriter(filename, false))
                {
                    // Writing the dynamic JSON object emits its text form, the full template with
                    // the new obj_content.
                    file.WriteLine(json);
                }
                ShowWaitCursor(false);
                changeSuccessState("Save Register to File succesfull", false);
            }
            catch (Exception ex)
            {
                // The cursor is reset here too, so a failure never leaves the wait cursor showing.
                ShowWaitCursor(false);
                LogHelper.Instance.PrintToAppErrorLog("LoadRegisterToFile: Exception occurred ", ex, LogMsgType.ERROR);
               changeSuccessState("Save register To file failed ", true);
                return;
            }
            ShowWaitCursor(false);
        }
    }
}
