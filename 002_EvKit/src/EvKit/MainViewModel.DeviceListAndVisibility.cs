/*
 * Reads the board configuration's bus1 targets and, for each target whose name is in the supported
 * list, adds every key of its parts object to BoardConfigDeviceList. The rest exposes bindable
 * visibility and border-thickness properties; each setter stores its backing field and raises a
 * change notification. An exception while walking the targets is logged and ends the loop, leaving
 * keys already added in place.
 */
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EvKit
{

    public partial class MainViewModel : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        private void parseDeviceList()
        {
            // This read sits before the try block, so an exception thrown by it reaches the caller
            // instead of being logged here.
            dynamic parsedJson = global::Connection.ConnectionInterface.DataContext.ReadBoardConfigJSON("configuration.bus1.targets");
            try
            {
                if (!(parsedJson == null))
                {
                    for (int i = 0; i < parsedJson.Count; i++)
                    {
                        var devices = parsedJson[i];
                        if (!(devices == null))
                        {
                            // Targets whose name is not in the supported list contribute nothing.
                            if (supportedDeviceNameList.Contains(devices.name.ToString()))
                            {
                                var varientInfo = devices.parts;
                                if (!(varientInfo == null))
                                {
                                    // Parts is parsed again from its text so its properties can be
                                    // enumerated; only the keys are kept, so parts {"A":…,"B":…}
                                    // adds "A" and "B".
                                    JObject variantList = JObject.Parse(varientInfo.ToString());
                                    foreach (KeyValuePair<string, JToken> item in variantList)
                                    {
                                        BoardConfigDeviceList.Add(item.Key);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // After logging, the method returns with whatever entries were added before the
                // failure.
                LogHelper.Instance.PrintToAppErrorLog("Exception in parseDeviceList " + ex, LogMsgType.ERROR);
            }
        }
        public int DTableDataDataGridBorderTickness
        {
            get
            { return _dTableDataDataGridBorderTickness; }
            set
            {
                _dTableDataDataGridBorderTickness = value;
                // The name passed must match the property's name for bindings to refresh.
                RaisePropertyChanged("DTableDataDataGridBorderTickness");
            }
        }

        //Adding GPIO view toggle property
        public bool GPIOViewIsVisible
        {
            get { return _gpioViewIsVisible; }
            set
            {
                _gpioViewIsVisible = value;
                RaisePropertyChanged("GPIOViewIsVisible");
            }
        }
        public bool IsStatusVisisble
        {
            get { return _isStatusVisible; }
            set
            {
                _isStatusVisible = value;
                // The notification uses the property's own spelling, so bindings must use
                // "IsStatusVisisble" as written.
                RaisePropertyChanged("IsStatusVisisble");

            }
        }


        public bool IsPWMControlVisible
        {
            get { return _isPWMControlVisible; }
            set
            {
                _isPWMControlVisible = value;
                RaisePropertyChanged("IsPWMControlVisible");

            }
        }

        public bool isMacroButtonRadioVisible
        {
            get { return _isMacroButtonRadioVisible; }
            set
            {
                _isMacroButtonRadioVisible = value;
                RaisePropertyChanged("isMacroButtonRadioVisible");

            }
        }
        public bool IsADCVisible
        {
            get { return _isADCVisible; }
            set
            {
                _isADCVisible = value;
                RaisePropertyChanged("IsADCVisible");

            }
        }


    }



}
