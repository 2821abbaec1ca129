using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using EvKit.Properties;
using EvKit.SensorInfrastructure.EventModels;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models.Set;
using EvKit.SensorInfrastructure.Values;
using System.Windows;
using System.Windows.Threading;

namespace EvKit.SensorInfrastructure.Parsers
{
    /// <summary>
    /// Creates The sensor Set data from the set files or errors if none found.
    /// </summary>
    public class SetHandler : ISetHandler
    {
        // Default constructor
        public SetHandler()
        {
        }

        #region Methods
        /// <summary>
        /// Reads the Sensor Setting format
        /// SENSORNAME AFE SETTING: 0x80,0xa1;0x80,0x82,0x83,0x86,0x8d,0x91,0x9a,0x9c,0xa0,0xa1,0xa2,0xa3,0xa4,0xa5,0xa9
        /// SENSORNAME ODR SETTING: 0x10,0x3f,0x40,0x49,0x4a,0x52,0x53,0x54,0x5b,0x6b,0x6c,0x76;0x76
        /// </summary>
        /// <param name="sensorName"></param>
        /// <param name="streamConfDir"></param>
        /// <param name="_xmlFilePath"></param>
        public void ReadSensorSetFile(string sensorName, string streamConfDir, string _xmlFilePath)
        {
            try
            {
                // Only the immediate subfolders of streamConfDir are searched, and the default
                // folder beside the executable is added last. A missing folder ends the scan as
                // NOT_FOUND, and a null or malformed path ends it as INVALID_PATH. Sets raised
                // before a failure are still delivered.
                string[] dirs = System.IO.Directory.GetDirectories(streamConfDir);
                List<string> dirList = new List<string>();
                List<string> setNames = new List<string>();

                foreach (string _dir in dirs)
                {
                    dirList.Add(_dir);
                }
                dirList.Add(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), Settings.Default.DefaultSetFileFolder));

                foreach (string _dir in dirList)
                {
                    foreach (var file in System.IO.Directory.EnumerateFiles(_dir, "*.txt"))
                    {
                        // The "_odr" test is covered by the plain prefix test. The net rule is any
                        // .txt whose file name starts with sensorName, ignoring case, in any
                        // listed folder.
                        if (!String.IsNullOrWhiteSpace(file) && (!_dir.EndsWith(streamConfDir) && Path.GetFileName(file).ToLower().StartsWith(sensorName.ToLower())
                            || _dir.EndsWith(streamConfDir) && Path.GetFileName(file).ToLower().StartsWith(sensorName.ToLower() + "_odr")
                            || _dir.EndsWith(streamConfDir) && Path.GetFileName(file).ToLower().StartsWith(sensorName.ToLower())))
                        {
                            string allLines = File.ReadAllText(file);
                            if (!String.IsNullOrWhiteSpace(allLines))
                            {
                                // A file that fails to parse gives null and is skipped. The first
                                // set with a given name wins, so a subfolder set beats a
                                // same-named default set.
                                SetItem item = parseData(allLines);
                                if (item != null && !setNames.Contains(item.Name))
                                {
                                    // Details are raised on the UI dispatcher and this waits for
                                    // them, so every details event has arrived before
                                    // SensorSetHandled below fires.
                                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                                    {
                                        OnSensorSetDetailsHandled(new SetHandlerDetailsArgs
                                        {
                                            Data = item
                                        });
                                    }));
                                      // The name is recorded after its event has run, so a
                                      // later duplicate in this scan is skipped.
                                      setNames.Add(item.Name);
                                }
                            }
                        }
                    }
                }
                OnSensorSetHandled(new SetHandlerEventArgs { IsSuccessful = true });
            }
            catch (ArgumentException arg)
            {
                LogHelper.Instance.PrintToAppErrorLog("XmlParser::ReadSensorSetFile > ArgumentException", arg, LogMsgType.ERROR);
                OnSensorSetHandled(new SetHandlerEventArgs { IsSuccessful = false, Error = arg.Message, SetErrorType = Enums.SetErrorType.INVALID_PATH });
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("SetHandler::ReadSensorSetFile > General Exception", e, LogMsgType.ERROR);
                OnSensorSetHandled(new SetHandlerEventArgs { IsSuccessful = false, Error = e.Message, SetErrorType = Enums.SetErrorType.NOT_FOUND });

            }

        }

        /// <summary>
        /// This method accepts set file data input and parses it into SetItem data that can be used by Stream
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private SetItem parseData(string data)
        {

            //Parse sample input data for setting name.
            try
            {
                // "ABC SETTING: 0x10,0x3f;0x76" gives name "ABC SETTING" and registers 0x10, 0x3f
                // and 0x76, each with final address 0x76. The name is taken untrimmed, and text
                // after a second colon or semicolon is ignored. With no colon this throws, and the
                // file yields null.
                string[] nameData = data.Split(':');
                string setName = nameData[0];

                //Split the registers into an array
                string[] registerStringData = nameData[1].Split(';');
                SetItem item = new SetItem { Name = setName};
                string finalAddress = "";

                // Without a semicolon the final address stays empty, and every register's
                // FinalRegisterAddress becomes UInt32.MaxValue.
                if (registerStringData.Length > 1)
                {
                    finalAddress = registerStringData[1];
                }
                // Parse registers from set and create objects for those registers
                List<string> addresses = new List<string>();
                addresses.AddRange((registerStringData[0].Split(',')));

                if (registerStringData.Length > 1) {
                    addresses.Add(finalAddress);
                }

                foreach (string registerData in addresses)
                {
                    item.Registers.Add(new SetRegister
                    {
                        RegisterAddress = convertHexToUint(registerData, setName),
                        FinalRegisterAddress = convertHexToUint(finalAddress, setName)
                    });
                }

                return item;
            }
            catch (Exception e)
            {
                LogHelper.Instance.PrintToAppErrorLog("SetHandler::parseData", e, LogMsgType.ERROR);
            }

            return null;

        }

     
        /// <summary>
        /// Takes a hex string input and converts it to uint
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        private uint convertHexToUint(string hex, string name)
        {
            // Input is trimmed and the first two characters are dropped when "0x" appears in any
            // case, so " 0x3F " gives 63. Blank, unparseable or over-32-bit input gives
            // UInt32.MaxValue, and only failed parses are logged.
            try
            {
                if (!String.IsNullOrWhiteSpace(hex))
                {
                    hex = hex.Trim();
                    return UInt32.Parse(hex.ToLowerInvariant().Contains("0x") ? hex.Remove(0, 2) : hex, NumberStyles.AllowHexSpecifier);
                }
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog($"SetHandler::convertHexToUint Set name : {name} address {hex}", err, LogMsgType.ERROR);
            }
            return UInt32.MaxValue;
        }

        /// <summary>
        /// This neither trims nor matches "0X". Hex is read as two's complement, so "0x80" gives
        /// 128 but "FFFFFFFF" gives -1, the same as KUnknownValue for blank or bad input.
        /// </summary>
        public int convertHexToIntLastRegister(string hex)
        {
            try
            {
                if (!String.IsNullOrWhiteSpace(hex))
                    return Int32.Parse(hex.Contains("0x") ? hex.Remove(0, 2) : hex, NumberStyles.AllowHexSpecifier);
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("SetHandler::convertHexToIntLastRegister", err, LogMsgType.ERROR);
            }

            return Constants.KUnknownValue;
        }
        #endregion


        #region SensorSetHandled Event Handling

        /// <summary>
        /// Represents the method that will handle the SensorSetEvent event.
        /// </summary>
        public event EventHandler<SetHandlerEventArgs> SensorSetHandled;

        /// <summary>
        /// Event triggered to provide details of each parsed sensor set
        /// </summary>
        public event EventHandler<SetHandlerDetailsArgs> SensorSetDetailsHandled;

        /// <summary>
        /// Called by Event source to fire the event
        /// </summary>
        /// <param name="args"></param>
        protected void OnSensorSetHandled(SetHandlerEventArgs args)
        {
            //check to see if any objects are subscribed to this object via the event
            if (SensorSetHandled != null)
            {
                // This is raised synchronously on the calling thread, which may not be the UI
                // thread.
                SensorSetHandled(this, args);
            }
        }

        /// <summary>
        /// Called by Event source to fire the event
        /// </summary>
        /// <param name="args"></param>
        protected void OnSensorSetDetailsHandled(SetHandlerDetailsArgs args)
        {
            //check to see if any objects are subscribed to this object via the event
            if (SensorSetDetailsHandled != null)
            {
                SensorSetDetailsHandled(this, args);
            }
        }
        #endregion

    }
}
