/*
 * Runs three kinds of macro step: GPIO read, assert or write on pins looked up in the status map;
 * GPIO output on pins looked up in the control map; and sending a raw byte message, then checking
 * its reply. Each GPIO handler resolves a group name to a GPIO entry and uses its gpio1 pin,
 * logging an error when the name is absent. The message handler holds the connection lock for the
 * whole write-then-read exchange.
 */
using Connection;
using EvKit.Properties;
using EvKit.SensorInfrastructure;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using LiveCharts.Defaults;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Notifications.Wpf;
using OxyPlot;
using OxyPlot.Series;
using PWMTabViews;
using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Policy;
using System.Windows;
using System.Windows.Threading;
using Application = System.Windows.Application;
namespace EvKit {
    public partial class MainViewModel : INotifyPropertyChanged, IDisposable {
        private void handleMacroGPIOCommand(dynamic item) {
            string selPin = item.value;
            string mode = item.mode;
            string groupname = item.name;
            string comment = item.comment;
            // The value "lo" maps to 0x00 and any other value to 0x01.
            var pinstate = (item.value == "lo" ? 0x00 : 0x01);
            GPIO autopoll;
            if (!status.TryGetValue(groupname, out autopoll)) {
                LogHelper.Instance.PrintToAppErrorLog($"Macro command failed on {item.cmd}. GPIO {groupname} is not found in the board config", LogMsgType.ERROR);
                return;
            }
            var readpin = global::Connection.Protocol.ReadGPIOLines((byte)autopoll.gpio1, 0, false);
            // A raw read of 0x01 means low and 0x02 means high; anything else is reported as
            // "N/A".
            var currstate = (readpin == 0x01) ? "lo" : (readpin == 0x02) ? "hi" : "N/A";
            switch (mode) {
                // A passing assert falls through to the read case, so it reports the pin state
                // exactly as a plain read does.
                case "a": if (selPin == currstate) goto case "r";
                    sendNotification("gpio", "Assert GPIO read failed. Expected " + selPin + " pin state " + currstate, comment);
                    break;
                case "r": sendNotification("gpio", "GPIO pin " + groupname + " state " + currstate, comment);
                    break;
                case "w": global::Connection.Protocol.writeGPIOPins(autopoll.gpio1, pinstate);
                    sendNotification("gpio", (string)item.value, (string)item.comment);
                    break;
                default:
                    LogHelper.Instance.PrintToAppErrorLog($"Macro command failed on {item.cmd}. Mode is not supported: {mode}", LogMsgType.ERROR);
                    break;
            }
        }
        private void handleMacroMessageCommand(dynamic item) {
            // The lock keeps other senders from interleaving their writes and reads with this
            // request and its reply.
            lock (ConnectionInterface.connAccessLock) {
                JArray jmsg = item.value;
                byte[] msg = jmsg.Select(x => (byte)x).ToArray();
                // When checkMessageType returns true, the message is not sent and no reply is
                // read.
                if (checkMessageType(msg)) {
                    return;
                }
                if (PLinApiConnectionInUse) {
                    //Handle LIN API before sending message
                    if (EvKit.Properties.Settings.Default.UseEVKLinAPI) {
                        // The first two bytes are passed to the LIN preparation step only when the
                        // message is longer than two bytes.
                        if (msg.Length > 2) { 
                            EVK_LIN_API.PrepareForLinAction(msg[0], msg[1]);
                        }
                    }
                }
                ConnectionInterface.write(msg, msg.Length);
                // The bytes are shown in hex, so {1, 171} becomes "0x01 0xab".
                sendNotification("msg", String.Join(" ", msg.Select(b => "0x" + b.ToString("x2")).ToArray()), $"Length: {msg.Length}");
                var msgid = msg[1];
                byte[] resp = new byte[1024];
                // The first byte read gives the reply length, and that count includes the length
                // byte itself, so qty - 1 bytes follow.
                int qty = ConnectionInterface.readByte();
                if (qty > 0) {
                    ConnectionInterface.read(ref resp, qty - 1);
                }
                // A status check needs at least a status byte and a message id, so shorter replies
                // are skipped.
                if (qty - 1 >= 2) {
                    byte status = resp[0];
                    // The returned id is checked against the sent id msg[1] by checkResponse.
                    byte rmsg = resp[1];
                    checkResponse(msgid, rmsg, status);
                }
            }
        }
        private void handleMacroGpioOutCommand(dynamic item) {
            var setpin = (item.value == "lo" ? 0x00 : 0x01);
            var groupname = (string)item.name;
            GPIO gpiogroup = null;
            control.TryGetValue(groupname, out gpiogroup);
            if (gpiogroup != null) {
                global::Connection.Protocol.writeGPIOPins(gpiogroup.gpio1, setpin);
                sendNotification("gpio_out", (string)item.value, (string)item.comment);
            }
            else {
                LogHelper.Instance.PrintToAppErrorLog($"Macro command failed on {item.cmd} GPIO {groupname} is not found in the board config", LogMsgType.ERROR);
            }
        }
    }
}
