/*
 * Reports whether a board's configuration lists a Bluetooth LE or a USB connection under
 * configuration.bus2.connections. Both checks load that list from a given JSON file when the path
 * is non-empty and exists, and otherwise from ReadBoardConfigJSON. They then scan the entries for
 * a matching connection string and stop at the first match.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace EvKit
{


    public partial class MainViewModel : INotifyPropertyChanged, IDisposable
    {
        public bool DeviceSupportsBluetooth(string boardConfigFilePath = "")
        {
            bool supported = false;

            dynamic connections;

            // A non-empty path to a file that does not exist falls back to the board configuration
            // instead of failing.
            if ((boardConfigFilePath != "") && File.Exists(boardConfigFilePath))
            {
                connections = ReadJSON(Path.GetFullPath(boardConfigFilePath), "configuration.bus2.connections");
            }
            else
            {
                connections = ReadBoardConfigJSON("configuration.bus2.connections");
            }

            // When the lookup yields null, the method returns false.
            if (connections != null)
            {
                foreach (dynamic connection in connections)
                {
                    // Entries with no connection value are skipped rather than compared.
                    if (connection.connection != null)
                    {
                        if (connection.connection == "BLE")
                        {
                            supported = true;
                            break;
                        }
                    }

                }
            }

            return supported;
        }

        public bool DeviceSupportsUSB(string boardConfigFilePath = "")
        {
            bool supported = false;

            dynamic connections;

            if ((boardConfigFilePath != "") && File.Exists(boardConfigFilePath))
            {
                connections = ReadJSON(Path.GetFullPath(boardConfigFilePath), "configuration.bus2.connections");
            }
            else
            {
                connections = ReadBoardConfigJSON("configuration.bus2.connections");
            }

            if (connections != null)
            {
                foreach (dynamic connection in connections)
                {
                    if (connection.connection != null)
                    {
                        // Either string counts, so a single "USB_SERIAL" entry is enough to return
                        // true.
                        if (connection.connection == "USB_SERIAL" || connection.connection == "USB")
                        {
                            supported = true;
                            break;
                        }
                    }

                }
            }

            return supported;
        }
    }
}
