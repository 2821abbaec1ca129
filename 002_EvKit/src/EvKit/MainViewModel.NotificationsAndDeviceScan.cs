/*
 * Keeps the plot, the notification log and the board-configuration list in step with user choices
 * and with the serial devices currently attached. Collection-changed handlers for the per-channel
 * and per-table enable flags recompute each plotter line's visibility and redraw the plot. Several
 * setters store their value in the application settings, save them and raise PropertyChanged. A
 * draggable horizontal annotation on PlotModel holds the reference value and writes its rounded
 * position back into ReferenceLineValue. Device scans read the VID and PID from each COM port's
 * device ID into Devices_vids and Devices_pids, then queue RefreshBoardConfigList and
 * FilterVidPidDevices on the window's dispatcher at background priority.
 */
using Connection;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using EvKit.Properties;
using EvKit.SensorInfrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Globalization;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Notifications.Wpf;
using Newtonsoft.Json;
using MathNet.Numerics;
using System.Security.Cryptography;
using EvKit.SensorInfrastructure.Logger;
using Polly;
using System.Linq.Expressions;
using System.Windows.Media;
using System.Security.Claims;
using System.Windows.Forms;
using System.Dynamic;
using System.Security.Policy;
using Microsoft.Win32;
using System.Diagnostics.Contracts;
using System.Numerics;
using LiveCharts.Wpf;
using System.Windows.Automation;
using LiveCharts;
using System.Windows.Media.Animation;
using PropertyTools.DataAnnotations;
using Popup = System.Windows.Controls.Primitives.Popup;
using static System.Collections.Specialized.BitVector32;
using System.IO.Pipes;
using System.Runtime.InteropServices.WindowsRuntime;

namespace EvKit
{
    /// <summary>
    /// Main ViewModel for the entire UI
    /// </summary>
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {

        #region DynamicDataCollections

        /// <summary>
        /// Only raises the change notification, so bindings to DChannelList read the collection
        /// again.
        /// </summary>
        private void OnDynamicChannelDataCollectionChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DChannelList));
        }
        private void OnDynamicChannelDataEnableCollectionChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DChannelListEnable));
            int index = 0;
            // index counts plotterData entries, so dynamicChannelDataEnable must be in the same
            // order as plotterData, while dynamicTableDataEnable is indexed by line number.
            foreach (var item in plotterData)
            {
                // The explicit cast throws InvalidCastException if the stored value is not a
                // List<int>.
                foreach (int index2 in (List<int>)item["sub_channel_line_indexes"])
                {
                    plotterLines[index2].IsVisible = dynamicChannelDataEnable[index] && dynamicTableDataEnable[index2];
                }
                index++; 
            }

            enableAutoScaling();

            RefreshPlot(false);
        }
        private void OnDynamicChannelDataVisibleCollectionChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {

            RaisePropertyChanged(nameof(DChannelListVisible));
        }

        /// <summary>
        /// Applies the same both-flags rule as the channel handler, but does not call
        /// enableAutoScaling before the redraw.
        /// </summary>
        private void OnDynamicTableCollectionChangedEvent(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(DTableEnable));
            int index = 0;
            foreach (var item in plotterData)
            {
                foreach (int index2 in (List<int>)item["sub_channel_line_indexes"])
                {
                    plotterLines[index2].IsVisible = dynamicTableDataEnable[index2] && dynamicChannelDataEnable[index];
                }
                index++;
            }

            RefreshPlot(false);
        }
        #endregion



        #region Notifications

        /// <summary>
        /// Wraps the three strings in a Notification and passes it to SendNotificationEvent.
        /// </summary>
        private void sendNotification(string Type, string message, string description)
        {
            SendNotificationEvent(new Notification { Type = Type, Value = message, Description = description });
        }

        /// <summary>
        /// The setter swaps in a whole new collection, and raising the change lets bindings attach
        /// to the new instance.
        /// </summary>
        public ObservableCollection<Notification> Notifications
        {
            get
            {
                return notifications;
            }

            set
            {
                notifications = value;
                RaisePropertyChanged(nameof(Notifications));
            }
        }

        /// <summary>
        /// If false, the register writes don't appear in the log
        /// </summary>
        public bool NotificationsVisible
        {

            get { return notificationsVisible; }
            // When shown, the log row gets a fixed height of 100 and the list scrolls to its
            // newest entry. When hidden, the row sizes to its content. Either way the same value
            // drives OutputRegisterWrites and is saved to the settings.
            set
            {
                notificationsVisible = value;
                
                if (value)
                {
                    myMainWindow.NotificationsGridRow.Height = new GridLength(100);
                    myMainWindow.Dispatcher.Invoke(() =>
                    {
                        // Scrolling is done only for a non-empty list, because LastOrDefault on an
                        // empty list returns null.
                        if (Notifications.Count > 0)
                        {
                            myMainWindow.NotificationsList.ScrollIntoView(Notifications.LastOrDefault());

                        }
                    });

                }
                else
                    myMainWindow.NotificationsGridRow.Height = GridLength.Auto;
                OutputRegisterWrites = value;
                RaisePropertyChanged(nameof(NotificationsVisible));
                Settings.Default.NotificationViewVisible = value;
                Settings.Default.Save();
            }
        }

        public int NotificationColumn2minWidth
        {
            get
            {
                return notificationColumn2minWidth;
            }
            set
            {
                notificationColumn2minWidth = value;
                RaisePropertyChanged(nameof(NotificationColumn2minWidth));
            }
        }

        public int NotificationColumn3minWidth
        {
            get
            {
                return notificationColumn3minWidth;
            }
            set
            {
                notificationColumn3minWidth = value;
                RaisePropertyChanged(nameof(NotificationColumn3minWidth));
            }
        }

        public int NotificationColumn4minWidth
        {
            get
            {
                return notificationColumn4minWidth;
            }
            set
            {
                notificationColumn4minWidth = value;
                RaisePropertyChanged(nameof(NotificationColumn4minWidth));
            }
        }
        #endregion

        #region Cloud values
        /// <summary>
        /// These auto-properties raise no PropertyChanged, so bound views do not see values
        /// assigned after binding.
        /// </summary>
        public String CloudVersionText { get; set; }
        public CloudVersionClass CloudVersionInfo { get; set; }
        public String AboutBoxURL { get; set; }
        public String CloudVersionEVK_MAX { get; set; }
        public string WakeUpImageName { get; set; }
        #endregion

        #region References

        /// <summary>
        /// If false, No reference line appear on the plot
        /// </summary>
        public bool ReferenceLineVisible

        {

            get { return referenceLineVisible; }
            // SetReferenceLinePlot works from value, not from the field, so calling it before the
            // field is stored is fine.
            set
            {
                SetReferenceLinePlot(value);
                referenceLineVisible = value;

                Settings.Default.ReferenceLineVisible = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(ReferenceLineVisible));
            }
        }

        /// <summary>
        /// Dragging the reference line writes this property; setting it in code does not move a
        /// line already on the plot, and a new line takes the value only when it is next created.
        /// </summary>
        public double ReferenceLineValue
        {
            get
            {
                return referencelinevalue;
            }
            set
            {
                referencelinevalue = value;
                RaisePropertyChanged(nameof(ReferenceLineValue));
            }
        }

        /// <summary>
        /// false clears every annotation on PlotModel, not only the reference line. true adds a new
        /// blue horizontal line at ReferenceLineValue, labelled with that value in default number
        /// format. Each true call adds one more annotation.
        /// </summary>
        private void SetReferenceLinePlot(bool isSetReferenceLine)
        {

            // A horizontal LineAnnotation is placed by Y alone; X is left at 0.
            double xloactionofLine = 0;
            double yloactionofLine = ReferenceLineValue;
            if (!isSetReferenceLine)
            {
                PlotModel.Annotations.Clear();
            }
            else
            {
                var Line = new LineAnnotation
                {
                    StrokeThickness = 2,
                    Color = OxyColors.Blue,
                    Type = LineAnnotationType.Horizontal,
                    Text = ("" + yloactionofLine),
                    TextColor = OxyColors.White,
                    X = xloactionofLine,
                    Y = yloactionofLine
                };

                // A left press multiplies the stroke by five (2 becomes 10) to show the drag has
                // started. Marking the event handled keeps the plot from panning at the same time;
                // other buttons fall through unhandled.
                Line.MouseDown += (s, evt) =>
                {
                    if (evt.ChangedButton != OxyMouseButton.Left)
                    {
                        return;
                    }
                    Line.StrokeThickness *= 5;
                    PlotModel.InvalidatePlot(false);
                    evt.Handled = true;
                };

                // InverseTransform turns the pointer position into data coordinates. The line
                // follows the exact Y, while ReferenceLineValue is rounded to one decimal, for
                // example 12.347 becomes 12.3.
                Line.MouseMove += (s, evt) =>
                {
                    Line.Y = Line.InverseTransform(evt.Position).Y;

                    ReferenceLineValue = Math.Round(Line.Y, 1);
                    PlotModel.InvalidatePlot(false);
                    evt.Handled = true;
                };

                // Dividing by five undoes the press, bringing 10 back to 2.
                Line.MouseUp += (s, evt) =>
                {
                    Line.StrokeThickness /= 5;
                    PlotModel.InvalidatePlot(false);
                    evt.Handled = true;
                };

                PlotModel.Annotations.Add(Line);
            }
            // false redraws the annotations without updating the series data.
            PlotModel.InvalidatePlot(false);

        }
        #endregion

        #region Protocols and Interrupts
        public bool WakeUpInterruptIsEnabled
        {

            get { return wakeUpInterruptIsEnabled; }
            // Unlike WakeUpInterruptIsVisible, this flag is not saved to the settings.
            set
            {
                wakeUpInterruptIsEnabled = value;
                RaisePropertyChanged(nameof(WakeUpInterruptIsEnabled));
            }
        }

        public bool WakeUpInterruptIsVisible
        {

            get { return wakeUpInterruptIsVisible; }
            set
            {
                wakeUpInterruptIsVisible = value;
                Settings.Default.WakeUpInterruptIsVisible = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(WakeUpInterruptIsVisible));
            }
        }
        #endregion
        #region BoardConfigs
        public bool ShowAllBoardConfigs
        {
            get { return showAllBoardConfigs; }
            // The field is stored first because filterBoardConfigs reads ShowAllBoardConfigs.
            set
            {
                showAllBoardConfigs = value;

                filterBoardConfigs();

                Settings.Default.ShowAllBoardConfigs = value;
                Settings.Default.Save();
                RaisePropertyChanged(nameof(ShowAllBoardConfigs));
            }
        }

        public bool ShowAllBoardConfigsIsEnable
        {
            get { return showAllBoardConfigsIsEnable; }
            set
            {
                showAllBoardConfigsIsEnable = value;

                RaisePropertyChanged(nameof(ShowAllBoardConfigsIsEnable));
            }
        }
        /// <summary>
        /// Acts only on USB connections. With show-all on and no auto-connect, it rebuilds the full
        /// list. Otherwise FindComPortConnected runs first (it is the left operand) and rebuilds
        /// the VID/PID lists even when show-all is on. The list is then rebuilt and filtered only
        /// if a device was found and show-all is off. Work is queued with BeginInvoke, so it runs
        /// after this method returns.
        /// </summary>
        public void filterBoardConfigs(bool isAutoConnect = false )
        {
            if(this.Connection == ConnectionType.USB)
            {
                if(ShowAllBoardConfigs && !isAutoConnect)
                {
                    myMainWindow.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        RefreshBoardConfigList();
                    }), DispatcherPriority.Background);
                }
                else if(FindComPortConnected() && !ShowAllBoardConfigs)
                {
                    myMainWindow.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        RefreshBoardConfigList();
                        FilterVidPidDevices();
                    }), DispatcherPriority.Background);
                }
            }
        }
        public bool SocketOutputEnabled => this.socketOutputEnabled;
        public bool RDModeEnabled => this.rdModeEnabled;
        #endregion

        /// <summary>
        /// Scans into temporary lists. The stored lists are replaced, and the board list refreshed,
        /// only when both the VID count and the PID count differ from the stored ones. Equal counts
        /// with different devices leave everything as it was.
        /// </summary>
        public void FindConnectedDevicesPidVid()
        {
            // Only entries whose PortName is also in this list of present port names are kept.
            String[] ports = SerialPort.GetPortNames();
            List<int> tempVIDs = new List<int>();
            List<int> tempPIDs = new List<int>();

            Connection.SerialComPortInfo[] comPorts1 = ConnectionInterface.SearchForComPorts();
            foreach (var comport in comPorts1)
            {
                string com = comport.PortName;
                string deviceId = comport.DeviceID;

                // The four characters after each marker are read as hex, so a device ID containing
                // VID_1A2B gives VID 6699. Entries with neither marker are skipped. Int32.Parse
                // throws on non-hex text, and Substring throws when fewer than four characters
                // follow a marker.
                int indexVID = deviceId.IndexOf("VID_");
                int indexPID = deviceId.IndexOf("PID_");

                if (indexVID == -1 && indexPID == -1)
                {
                    continue;
                }
                string VID1 = deviceId.Substring(indexVID + 4);
                int VID = System.Int32.Parse(VID1.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                string PID1 = deviceId.Substring(indexPID + 4);
                int PID = System.Int32.Parse(PID1.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);

                // Array Contains uses the default string equality, an exact case-sensitive match.
                if (ports.Contains(com))
                {
                    tempVIDs.Add(VID);
                    tempPIDs.Add(PID);
                }
            }
            if (tempVIDs.Count != Devices_vids.Count && tempPIDs.Count != Devices_pids.Count)
            {
                Devices_pids = tempPIDs;
                Devices_vids = tempVIDs;
                    // Queued at Background priority, so the refresh waits for pending dispatcher
                    // work of higher priority.
                    myMainWindow.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        RefreshBoardConfigList();
                        FilterVidPidDevices();
                    }), DispatcherPriority.Background);
            }
        }
        /// <summary>
        /// Replaces both lists on every call, so they hold only this scan's results. VIDs and PIDs
        /// are added in pairs, so the two counts are always equal. Returns true when at least one
        /// present port gave an ID.
        /// </summary>
        public bool FindComPortConnected()
        {
            Devices_vids = new List<int>();
            Devices_pids = new List<int>();


            String[] ports = SerialPort.GetPortNames();

            Connection.SerialComPortInfo[] comPorts1 = ConnectionInterface.SearchForComPorts();
            foreach (var comport in comPorts1)
            {
                string com = comport.PortName;
                string deviceId = comport.DeviceID;

                int indexVID = deviceId.IndexOf("VID_");
                int indexPID = deviceId.IndexOf("PID_");

                if (indexVID == -1 && indexPID == -1)
                {
                    continue;
                }
                string VID1 = deviceId.Substring(indexVID + 4);
                int VID = System.Int32.Parse(VID1.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                string PID1 = deviceId.Substring(indexPID + 4);
                int PID = System.Int32.Parse(PID1.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);

                if (ports.Contains(com))
                {
                    Devices_vids.Add(VID);
                    Devices_pids.Add(PID);
                }
            }
            return (Devices_pids.Count > 0) && (Devices_vids.Count > 0);
        }

        /// <summary>
        /// The status is checked first: any status other than success is logged, whatever the
        /// message type. Only when the status is a success are the two write-request kinds checked
        /// for their matching response type; other requests are not checked. This method only logs:
        /// it neither throws nor returns a result.
        /// </summary>
        private void checkResponse(byte messageRequest, byte status, byte messageType)
        {
            
            if (status != Protocol.EVKIT_SUCCESS)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Macro message: FATAL: Invalid status: status: {0}", status.ToString()), LogMsgType.ERROR);

            }
            else if (messageRequest == Protocol.EVKIT_MSG_WRITE_REQ && messageType != Protocol.EVKIT_MSG_WRITE_RESP)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Macro message: FATAL: Invalid Write Request: type: {0}, Response: {1}", messageRequest.ToString(), messageType.ToString()), LogMsgType.ERROR);

            }
            else if(messageRequest == Protocol.EVKIT_MSG_WRITE_REQ_2 && messageType != Protocol.EVKIT_MSG_WRITE_RESP_2)
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("Macro message: FATAL: Invalid status: Request: {0}, Response: {1}", messageRequest.ToString(), messageType.ToString()), LogMsgType.ERROR);

            }

        }

        /// <summary>
        /// Only 6-byte frames whose byte 1 is a GPIO config request are examined. Byte 2 is the
        /// GPIO number, and a state byte 5 equal to 2 counts as enabled. Each DTableData row with
        /// that GPIO whose IsPullup differs gets ToggleButtonEnabled set, and the method returns
        /// true. Example: frame byte 2 = 5, byte 5 = 2 and row GPIO1 = 5 with IsPullup false gives
        /// ToggleButtonEnabled true and a result of true.
        /// </summary>
        public bool checkMessageType(byte[] data)
        {
            bool isMessagePullup = false;
            if (data.Length == 6)
            {
                if (data[1] == Protocol.EVKIT_MSG_GPIO_CONFIG_REQ)
                {
                    byte gpio1 = data[2];
                    byte state = data[5];

                    bool buttonIsEnabled = state == 2;

                    foreach (var item in DTableData)
                    {
                        if (item.GPIO1 == gpio1)
                        {
                            if (buttonIsEnabled != item.IsPullup)
                            {
                                item.ToggleButtonEnabled = buttonIsEnabled;
                                isMessagePullup = true;
                            }

                        }
                    }
                }
            }
            return isMessagePullup;
        }

        /// <summary>
        /// Shows a message box and returns if no programmer was found. Otherwise it turns
        /// auto-connect off if it was on, releases the USB link, runs the programmer and waits for
        /// it to exit. The finally block restores AutoConnect and clears ProgrammingFirmware even
        /// if Process.Start throws.
        /// </summary>
        private void StartFirmwareProgrammer()
        {
            // Read once at the start, so the finally block restores the state that held before
            // AutoConnect was turned off.
            bool autoConnect = Settings.Default.Auto_connect;
            if (!FirmwareProgrammerFound)
            {
                ShowSystemMessageBox("Firmware programmer application not found", "Notification", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                return;
            }

            try
            {
                if (autoConnect)
                {
                    AutoConnect = false;
                }
                ConnectionInterface.DisconnectUSB();

                ProgrammingFirmware = true;

                // Each empty Invoke at ContextIdle returns only after all higher-priority
                // dispatcher work, such as rendering, has run. Five rounds with 50 ms sleeps,
                // about 250 ms in total, let the UI show the programming state before the blocking
                // wait.
                for (int i = 0; i < 5; i++)
                {
                    myMainWindow.Dispatcher.Invoke(new Action(() => { }), DispatcherPriority.ContextIdle);
                    Thread.Sleep(50);
                }

                Process process = Process.Start(firmwareProgrammerPath);
                // WaitForExit blocks the calling thread until the programmer process ends.
                process.WaitForExit();
            }
            finally
            {
                if (autoConnect)
                {
                    AutoConnect = true;
                }
                ProgrammingFirmware = false;
            }
        }
    }
}
