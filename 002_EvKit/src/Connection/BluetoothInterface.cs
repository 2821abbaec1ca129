using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Windows.Storage.Streams;
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using System.Text.RegularExpressions;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;

namespace Connection {
    public class BluetoothInterface : ConnectionBase {
        private static string defaultRxServiceUUID = "6e400001-b5a3-f393-e0a9-e50e24dcca9e";
        private static string defaultRxCharUUID = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        private static string defaultTxCharUUID = "6e400003-b5a3-f393-e0a9-e50e24dcca9e";
        // Service UUID:
        private Guid RX_SERVICE_UUID;
        // Characteristic UUID:
        private Guid RX_CHAR_UUID;
        private Guid TX_CHAR_UUID;

        private static object singleResponseLock = new object ();

        /// <summary>
        /// Static and shared by all instances. Close does not empty it, so packets left from a
        /// previous connection remain queued.
        /// </summary>
        private static EvKit.MyDataQueue<byte[]> bluetoothDataQueue = new EvKit.MyDataQueue<byte[]>();
        private GattDeviceService service = null;
        private GattCharacteristic RX_characteristic = null;
        private GattCharacteristic TX_characteristic = null;

        private static Thread dataHandleThread = null;
        private static volatile bool stopDataHandle = false;

        // Handles Bluetooth data streamed from RN4870. This is not done like for the other comms but in its separate thread
        // to minimize message read delays that can occur with the asynchronous callbacks used with notifyValueChanged
        // (there were regular delays of 4-7ms between consecutive messages read through the event handler)
        private void handleBluetoothData ()
        {
            while (!stopDataHandle)
            {
                try
                {
                    // Polls every 1 ms instead of waiting on a signal. The catch below keeps the
                    // loop alive, so it ends only when Close sets stopDataHandle.
                    while (bluetoothDataQueue.Count == 0 && !stopDataHandle)
                    {
                        Thread.Sleep (1);
                    }
                    if (bluetoothDataQueue.Count != 0)
                    {
                        checkAndProcessMessageDataForBLE (bluetoothDataQueue.Dequeue ());
                    }
                }
                catch (Exception)
                {
                    // Ignore, because this could be an "index out-of-bounds" or some other trivial error
                }
            }
        }

        private void checkAndProcessMessageDataForBLE (byte[] data)
        {
            // Packets are dropped while closing or while not open. They are not requeued.
            if (disconnecting || !IsOpen ())
            {
                return;
            }

            // Check that we have a correct size message
            if (getDataLengths ().Contains (data.Count ()))
            {
                processMessage (data, 0);

                // Each processed packet sets responding again, which brings IsOpen back after a
                // read timeout.
                DataContext.IsConnected = true;
                responding = true;
            }
        }

        private void TX_data_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            try
            {
                DataReader reader = DataReader.FromBuffer (args.CharacteristicValue);
                byte[] data = new byte[reader.UnconsumedBufferLength];
                reader.ReadBytes (data);

                if (data != null && data.Length != 0) {
                    // While a single reply is awaited, notifications that fail checkDataValidity
                    // are discarded rather than queued. Clearing the flag after a capture sends
                    // later notifications back to the queue.
                    if(singleResponseWanted)
                    {
                        // We are expecting a single packet response, so do not handle or queue any other packets
                        if (checkDataValidity (data)) {
                            // We have a new single response ready
                            lock (singleResponseLock)
                            {
                                singleResponse = data;
                            }
                            singleResponseWanted = false;
                        }
                    }
                    else
                    {
                        // Every packet in one notification is taken to have the length given by
                        // the first byte. For example, a 60-byte buffer starting with 20 is queued
                        // as three packets at offsets 0, 20 and 40. A first byte of 0, or one
                        // larger than the buffer, drops the whole notification.
                        byte nextPacketSize = data [0];
                        if (nextPacketSize == data.Length) // we have received a single packet
                        {
                            bluetoothDataQueue.Enqueue(data);
                        }
                        else if (nextPacketSize > 0 && nextPacketSize < data.Length) // we have received multiple packets
                        {
                            for (int i = 0; i < data.Length; i += nextPacketSize) {
                                byte[] singlePacket = new byte[nextPacketSize];
                                Array.Copy (data, i, singlePacket, 0, nextPacketSize);
                                bluetoothDataQueue.Enqueue(singlePacket);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::TX_data_ValueChanged", err, LogMsgType.ERROR);
            }
        }

        private bool singleResponseWanted = false;
        private byte[] singleResponse = null;
        private bool responding = true;

        private bool disconnecting = false;

        private async void writeToIOTDevice (byte[] message)
        {
            try
            {
                if (RX_characteristic != null)
                {
                    // WriteWithoutResponse gets no GATT acknowledgement. A reply arrives only
                    // through the TX notification handler.
                    await RX_characteristic.WriteValueAsync(message.AsBuffer(), GattWriteOption.WriteWithoutResponse);
                }
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::writeToIOTDevice", err, LogMsgType.ERROR);
            }
        }

        public BluetoothInterface () { }

        private async Task<GattCommunicationStatus> enableNotifyEvents ()
        {
            return await TX_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync (GattClientCharacteristicConfigurationDescriptorValue.Notify);
        }

        private async Task<bool> findBLEDevice (bool onlyListPaired = false)
        {
            // Now look for devices containing the given service GUID
            var devices = await DeviceInformation.FindAllAsync (GattDeviceService.GetDeviceSelectorFromUuid (RX_SERVICE_UUID));
            if (devices.Count > 0)
            {
                foreach (DeviceInformation device in devices)
                {
                    String macAddress = "";
                    try
                    {
                        /* 
                        DeviceInformatio.Id contains a text value which can be different for each system.
                        The string array is separated by #, we are interested in the third chunk.
                        */
                        String[] nameTag = device.Id.Split ('{')[1].Split ('_')[1].Split ('#');
                        String TempMACAddress = nameTag[0];
                        // Format it as in SensDSP
                        String Pattern = "(.{2})(.{2})(.{2})(.{2})(.{2})(.{2})";
                        String Replacement = "$1:$2:$3:$4:$5:$6";
                        // Inserts colons every two characters of the upper-cased text. For
                        // example, "001122aabbcc" becomes "00:11:22:AA:BB:CC".
                        macAddress = Regex.Replace (TempMACAddress.ToUpper(), Pattern, Replacement);
                    }
                    catch (Exception)
                    {
                        // Expect this to fail for IOT devices, but they don't need MAC's anyway
                        LogHelper.Instance.PrintToAppMessageLog("BluetoothInterface::findBLEDevice :: Couldn't resolve MAC, device probably doesn't use it" );
                    }
                    // With no stored MAC and a board that does not support BLE, the whole search
                    // ends as false at the first device, even in a later pass.
                    if (!onlyListPaired && EvKit.Properties.Settings.Default.Selected_BLE_MAC == "" && !DataContext.DeviceSupportsBluetooth (""))
                    {
                        Console.Error.WriteLine ("Connection does not support BLE");
                        return false;
                    }
                    else if (!onlyListPaired && EvKit.Properties.Settings.Default.Selected_BLE_MAC != "" && macAddress != "")
                    {
                        if(macAddress == EvKit.Properties.Settings.Default.Selected_BLE_MAC)
                        {
                            Console.Out.WriteLine (string.Format("IOT device found with matching MAC address: {0}",macAddress));
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // In listing mode every matching device is added to the UI list and no service
                    // is ever opened.
                    if(onlyListPaired)
                    {
                        // Transfer the data to WPF thread for UI
                        try
                        {
                            // Pump the delegate operation to the UI thread and wait for a while
                            Action gatherGUIData = delegate ()
                            {
                                DataContext.PairedBluetoothDevices.Add (new EvKit.BLEDevice {
                                    Name = device.Name,
                                    MAC = macAddress
                                });
                            };
                            // TimeSpan(10000) is 10000 ticks, which is 1 ms. The Add can therefore
                            // still be pending on the UI thread when this wait returns.
                            ConnectionInterface.myMainWindow.Dispatcher.BeginInvoke (gatherGUIData, System.Windows.Threading.DispatcherPriority.Background).Wait (new TimeSpan (10000));
                        }
                        catch (Exception)
                        {
                            // Ignore
                        }
                        continue;
                    }

                    service = await GattDeviceService.FromIdAsync (device.Id);
                    if (service == null)
                    {
                        Console.Out.WriteLine ("IOT device can't be used");
                        continue;
                    }

                    // Indexing [0] throws when the service lacks this characteristic. That ends
                    // the whole search instead of moving on to the next device.
                    TX_characteristic = service.GetCharacteristics (TX_CHAR_UUID)[0];

                    // Setup Bluetooth notification for receiving data from the Bluetooth device
                    // from MSDN: https://msdn.microsoft.com/en-us/library/windows/apps/windows.devices.bluetooth.genericattributeprofile.gattcharacteristic.valuechanged.aspx
                    // "Windows 8.1 uses a proprietary form of retry to communicate with legacy Bluetooth devices.
                    // This retry loop is set to exit in the 30 second range and can be as little as 10 seconds
                    // When this retry loop exits, GattCommunicationStatus.Unreachable is returned.
                    // As a result of this retry policy, Windows will be set to the "Unreachable" state and the ValueChanged will not succeed
                    // attempts occur. When in this state, ValueChanged will not succeed for most client-initiated communications with the
                    // device. The only exception is ReadValueAsync, which is successful in reconnecting to the server and reestablishing proper
                    // Gatt server behavior.
                    // New software should call ReadValueAsync to update the characteristic's value using ValueChanged with the
                    // BluetoothCacheMode.Uncached flag.

                    if (TX_characteristic != null) {
                        // The handler is attached before notifications are enabled, so the first
                        // notification after enabling is not missed.
                        TX_characteristic.ValueChanged += TX_data_ValueChanged;
                    }

                    bool timeout = false;
                    // Two attempts to enable notifications. On failure, notifications are reset to
                    // None, and a full extra second is slept if the attempt took under 1 s.
                    for (int waitTime = 0; waitTime < 2; waitTime++) {
                        Stopwatch StopWatch = Stopwatch.StartNew ();
                        Task<GattCommunicationStatus> t1 = Task<GattCommunicationStatus>.Run (()=>enableNotifyEvents ());
                        t1.Wait (5000);

                        // Result blocks until the task finishes even after the 5 s wait has
                        // passed. It rethrows any fault wrapped in an AggregateException.
                        var status = t1.Result;

                        StopWatch.Stop ();
                        var elapsed_time = StopWatch.ElapsedMilliseconds;

                        if (status != GattCommunicationStatus.Success) {
                            timeout = true;
                            Console.Out.WriteLine ("IOT device unreachable");
                            Task t2 = Task.Run (() => TX_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync (GattClientCharacteristicConfigurationDescriptorValue.None));
                            t2.Wait (4000);
                            // Ensure minimum wait of 1s between retries:
                            if (elapsed_time < 1000) {
                                Thread.Sleep (1000);
                            }
                            t2 = null;
                        } else {
                            timeout = false;
                            break;
                        }
                    }

                    // Both attempts failed, so the next device is tried.
                    if (timeout) {
                        continue;
                    }

                    // RX is set last. IsOpen requires service, RX and TX together, so the
                    // connection does not count as open before this point.
                    RX_characteristic = service.GetCharacteristics (RX_CHAR_UUID)[0];

                    // Execution arrives here also when we have found a BLE IOT device
                    return true;
                }

                if(!onlyListPaired)
                {
                    Console.Error.WriteLine ("No matching IOT device found");
                    return false;
                }

                // Listing mode reports true whenever at least one device was enumerated.
                return true;
            }
            else /* devices.Count == 0 */
            {
                Console.Error.WriteLine ("No IOT devices found");
                return false;
            }
        }

        void OnAsyncMethodFailed (Task task)
        {
            var exception = task.Exception;
            LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::OnAsyncMethodFailed", exception, LogMsgType.ERROR);
        }

        /// <summary>
        /// async void returns to the caller before the write completes. Write errors are only
        /// logged, never passed to the caller.
        /// </summary>
        public async void Write (byte[] data)
        {
            try
            {
                // The flag is set before the write starts, so a reply that arrives before the
                // write completes is still caught as the single response.
                singleResponseWanted = true;
                await Task.Run (()=> writeToIOTDevice (data)).ConfigureAwait (false);
            }
            catch (Exception err)
            {
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::Write", err, LogMsgType.ERROR);
            }
        }

        /// <summary>
        /// Polls up to 20 times at 100 ms, about 2 s in all. Byte 0 of the reply is skipped, and at
        /// most reply length minus 1 bytes are copied. For example, asking for 10 bytes from a
        /// 7-byte reply copies 6. The reply is cleared afterwards, so each reply can be read only
        /// once.
        /// </summary>
        public void Read (byte[] response, int length)
        {
            for (int sleepCount = 0; sleepCount < 20; sleepCount++)
            {
                int copyForResponse = length;
                if (singleResponse != null && copyForResponse > (singleResponse.Count () - 1)) {
                    copyForResponse = singleResponse.Count () - 1;
                }
                if (singleResponse != null && (singleResponse.Count () - 1) >= copyForResponse)
                {
                    lock (singleResponseLock)
                    {
                        Array.Copy (singleResponse, 1, response, 0, copyForResponse);
                        singleResponse = null;
                    }
                    responding = true;
                    return;
                }
                if (sleepCount == 19)
                {
                    // Clearing responding makes IsOpen() report false until a queued packet or a
                    // later reply sets it again. IsOpen(true) ignores this.
                    responding = false;
                    throw new TimeoutException ("No response from Windows BLE.");
                }
                Thread.Sleep (100);
            }
        }

        // Note: This method does not look at the message queue, but only for a single new message.
        // This was chosen since the responses get a bit corrupted otherwise even with queue cleansing (because
        // the messages are quite large still, around 500 bytes with Bluetooth protocol overheads)
        public int ReadByte ()
        {
            int readsRemaining = 0;
            for (int sleepCount = 0; sleepCount < 20; sleepCount++)
            {
                if (singleResponse != null && singleResponse.Count () > 0)
                {
                    lock (singleResponseLock)
                    {
                        readsRemaining = (int)singleResponse[0];
                    }
                    responding = true;
                    break;
                }
                if (sleepCount == 19)
                {
                    responding = false;
                    throw new TimeoutException ("No response from Windows BLE.");
                }
                Thread.Sleep (100);
            }
            return readsRemaining;
        }

        public void Open ()
        {
            // Windows 10 BLE serial comms
            // References:
            //    http://stackoverflow.com/questions/39288344/bluetooth-le-and-uwp
            //    https://social.msdn.microsoft.com/Forums/en-US/b1e98aa5-ab5e-46b1-9fbc-fcee43623003/windows-bluetooth-le-adapter-as-serial-port?forum=wdk
            // Also used as basis for started the Thread for checking incoming data asynchronously

            GetUUIDsForBLE ();
            // GetUUIDsForBLE must run first, since the device selector is built from
            // RX_SERVICE_UUID. It runs outside the try, so a malformed UUID in the board config
            // propagates to the caller of Open.
            GetPairedDevices ();
            try
            {
                // Two connection attempts. Disconnect resets state between them.
                for(int i = 0; i < 2; i++)
                {
                    bool foundSuitableDevice = false;
                    // Wait for task to complete
                    Task<bool> t = Task.Run (() => findBLEDevice (false));
                    t.ContinueWith (OnAsyncMethodFailed, TaskContinuationOptions.OnlyOnFaulted);
                    t.Wait(5000);
                    // Blocks until the search finishes even past 5 s. A faulted search rethrows
                    // here and ends both attempts through the catch below.
                    foundSuitableDevice = t.Result;
                    if (foundSuitableDevice)
                    {
                        ConnectionInterface.useProtocolForData = false;
                        DataContext.IsConnected = true;
                        responding = true;
                        // Background thread, so it does not keep the process alive on exit.
                        stopDataHandle = false;
                        dataHandleThread = new Thread (handleBluetoothData)
                        {
                            Priority = ThreadPriority.AboveNormal,
                            IsBackground = true,
                            Name = "Bluetooth handler"
                        };
                        dataHandleThread.Start ();
                        break;
                    }
                    else
                    {
                        Disconnect ();
                    }
                }

            }
            catch (Exception ex)
            {
                Console.Error.WriteLine ("Error when trying to find Bluetooth device {0}", ex);
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::Open", ex, LogMsgType.ERROR);
            }
        }

        public void Close ()
        {
            try
            {
                if (dataHandleThread != null)
                {
                    // Stopped first, so no queued packet is processed while the connection is
                    // being torn down.
                    stopDataHandle = true;
                    dataHandleThread = null;
                }
            }
            catch (Exception exc)
            {
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::Close:Data handle thread abort:", exc, LogMsgType.ERROR );
            }

            try
            {
                // Set before the reset message so incoming packets are dropped from here on. The
                // message is sent before the characteristics are nulled, while writing is still
                // possible.
                disconnecting = true;
                ConnectionInterface.sendResetMessage ();
                Disconnect ();
                RX_characteristic = null;
                TX_characteristic = null;
                if (service != null)
                {
                    Task t = Task.Run (() => service.Dispose ());
                    t.ContinueWith (OnAsyncMethodFailed, TaskContinuationOptions.OnlyOnFaulted);
                    t.Wait (5000);
                }
                service = null;
                responding = false;
            }
            catch (NullReferenceException) { }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::Close", ex, LogMsgType.ERROR);
            }
            finally
            {
                // Runs whether or not teardown succeeded, so the connection is always reported
                // closed and later packets are no longer blocked by disconnecting.
                DataContext.IsConnected = false;
                disconnecting = false;
            }
        }

        public void Disconnect ()
        {
            // Stops the board's notifications and detaches the handler, so the next attempt or
            // the rest of Close starts from a quiet link.
            if (TX_characteristic != null)
            {
                TX_characteristic.ValueChanged -= TX_data_ValueChanged;
                Task t = Task.Run (() => TX_characteristic.WriteClientCharacteristicConfigurationDescriptorAsync (GattClientCharacteristicConfigurationDescriptorValue.None));
                t.Wait (4000);
            }
        }

        public bool IsOpen (bool checkForWrite = false)
        {
            bool isConnected = false;
            // checkForWrite lets a caller treat the link as usable for writing after a read
            // timeout has cleared responding.
            if (service != null && RX_characteristic != null && TX_characteristic != null && (responding || checkForWrite))
            {
                isConnected = true;
            }
            return isConnected;
        }

        public void GetPairedDevices ()
        {
            // Search paired devices for BLE devices
            DataContext.PairedBluetoothDevices.Clear ();
            try
            {
                bool foundDevice = false;
                // Wait for task to complete
                Task<bool> t = Task.Run (() => findBLEDevice(onlyListPaired: true));
                t.ContinueWith (OnAsyncMethodFailed, TaskContinuationOptions.OnlyOnFaulted);
                t.Wait (5000);
                foundDevice = t.Result;

                if (!foundDevice)
                {
                    DataContext.PairedBluetoothDevices.Clear ();
                    return;
                }
                DataContext.RefreshProperty ("PairedBluetoothDevices");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine ("Error when trying to find paired Bluetooth devices {0}", ex);
                LogHelper.Instance.PrintToAppErrorLog("BluetoothInterface::GetPairedDevices", ex, LogMsgType.ERROR);
            }
        }

        private void GetUUIDsForBLE ()
        {
            // Defaults are restored on every call, so a config without BLE entries does not keep
            // UUIDs from an earlier board.
            RX_SERVICE_UUID = new Guid (defaultRxServiceUUID);
            RX_CHAR_UUID = new Guid (defaultRxCharUUID);
            TX_CHAR_UUID = new Guid (defaultTxCharUUID);

            var JSONObject = DataContext.ReadBoardConfigJSON ("configuration.bus2.connections");

            if(JSONObject != null)
            {
                dynamic cons = JSONObject;
                // Only the first "BLE" entry and its first hw_id entry are used. Each UUID found
                // there overrides its default on its own.
                foreach (var con in cons)
                {
                    if (con.connection != null && con.connection == "BLE")
                    {
                        if (con.hw_id != null)
                        {
                            foreach (var uuid in con.hw_id)
                            {
                                if (uuid.UARTserviceUUID != null)
                                {
                                    RX_SERVICE_UUID = Guid.Parse (uuid.UARTserviceUUID.ToString ());
                                }
                                if (uuid.RxCharUUID != null)
                                {
                                    RX_CHAR_UUID = Guid.Parse (uuid.RxCharUUID.ToString ());
                                }
                                if (uuid.TxCharUUID != null)
                                {
                                    TX_CHAR_UUID = Guid.Parse (uuid.TxCharUUID.ToString ());
                                }
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }
    }
}
