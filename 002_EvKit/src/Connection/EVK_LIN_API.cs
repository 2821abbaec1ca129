/*
 * Wraps a LIN connection behind static methods. Open and Close toggle the shared
 * PLinApiConnectionInUse flag around connecting and disconnecting. Each request method first
 * writes the static frame id, checksum type, device id and address, then hands the bytes to
 * ConnectionInterface. Those statics persist between calls, so whatever the last request set stays
 * in effect until another method changes it. SendMsg and ReceiveMsg skip that setup, pass raw
 * bytes straight through, and turn any exception into a logged false.
 */
using System;

namespace Connection
{
    public static class EVK_LIN_API
    {
        /// <summary>
        /// LIN response_space macro, defined in LIN_API_client
        /// </summary>
        public static readonly Byte DefaultFrameid = 0x14; // data_response_frame_id

        /// <summary>
        /// Starts at DefaultFrameid. VersionRequest, ReadRequest and WriteRequest overwrite it, and
        /// RestoreDefaultFrameId resets it from LIN_API_client.macro_frame_id rather than from
        /// DefaultFrameid.
        /// </summary>
        public static Byte FrameId = DefaultFrameid;

        /// <summary>
        /// default is TLINChecksumType.cstEnhanced
        /// </summary>
        public static Peak.Lin.TLINChecksumType ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
        public static Byte DeviceId = 0x00;
        public static Byte Address = 0x00;

        /// <summary>
        /// This method prepares send/receive.
        /// No calls to PLIN-API outside the "EVK_LIN_API".
        /// </summary>
        public static void PrepareForLinAction(Byte deviceId, Byte address)
        {
            DeviceId = deviceId;
            Address = address;
        }

        public static void RestoreDefaultFrameId()
        {
            FrameId = EvKit.LIN_API.LIN_API_client.macro_frame_id;
        }

        public static bool Open()
        {
            // Now take it if I can...
            ConnectionInterface.DataContext.PLinApiConnectionInUse = true;
            // The in-use flag is raised before connecting and stays raised even if the connection
            // fails; the return value reports only what IsConnected says afterwards.
            ConnectionInterface.ConnectPLinApi();
            return IsConnected();
        }
        public static bool Close()
        {
            // drop it..
            ConnectionInterface.DisconnectPLinApi();
            // Disconnect runs first and the flag is cleared afterwards, which is Open's order in
            // reverse.
            ConnectionInterface.DataContext.PLinApiConnectionInUse = false;
            return !IsConnected();
        }

        public static bool IsConnected()
        {
            return ConnectionInterface.IsConnected();
        }

        public static void VersionRequest()
        {
            FrameId = EvKit.LIN_API.LIN_API_client.version_req_frame_id;
            ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
            // The frame id and checksum statics are set first, so they are already in place when
            // the protocol request runs.
            Protocol.GetProtocolVersion(false,false);
        }

        public static bool ReadRequest(Byte devId, Byte address, Byte length, ref Byte[] response)
        {
            Console.Out.WriteLine(string.Format("LIN_API_client: ReadRegister: device_id: {0}, address data: {1}", devId, address));
            PrepareForLinAction(devId, address);
            FrameId = EvKit.LIN_API.LIN_API_client.read_frame_id;
            ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
            // The first byte read is stored in npackets. The caller's array is then passed by
            // reference, together with length, for the data read.
            int npackets = ConnectionInterface.readByte(false);
            ConnectionInterface.read(ref response, length, false, 0);
            return true;
        }
        public static bool WriteRequest(Byte devId, Byte address, Byte[] value)
        {
            Console.Out.WriteLine(string.Format("LIN_API_client: WriteRegister: device_id: {0}, address data: {1}, data:{2}", devId, address, string.Join(":", value)));
            // This is take away - needed by PLIN-API client
            PrepareForLinAction(devId, address);
            FrameId = EvKit.LIN_API.LIN_API_client.write_frame_id;
            ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
            ConnectionInterface.write(value, value.Length);
            // The default frame id is restored only when the UseEVKLinAPI setting is on; otherwise
            // write_frame_id stays in FrameId for later calls.
            if (EvKit.Properties.Settings.Default.UseEVKLinAPI)
                RestoreDefaultFrameId();
            return false;
        }
        public static bool SendMsg(Byte[] data)
        {
            try
            {
                ConnectionInterface.write(data, data.Length);
                return true;
            }
            catch (Exception e)
            {
                EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog(
                    string.Format("EVK_LIN_API: SendMsg failed: {0}", e.ToString()),
                    EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                return false;
            }
        }
        public static bool ReceiveMsg(Byte length, out Byte[] response)
        {
            // Allocated before the try, so the out array is always assigned, zero-filled, even
            // when the read throws and false is returned.
            response = new byte[length];
            try
            {
                ConnectionInterface.read(ref response, length, false, 0);
                return true;
            }
            catch (Exception e)
            {
                EvKit.SensorInfrastructure.Logger.LogHelper.Instance.PrintToAppErrorLog(
                    string.Format("EVK_LIN_API: ReceiveMsg failed: {0}", e.ToString()),
                    EvKit.SensorInfrastructure.Interfaces.LogMsgType.DEBUG);
                return false;
            }
        }
    }

    /// <summary>
    /// Public structure to handle our I2C RWXacts
    /// </summary>
    public class I2CRWXact
    {
        public byte sadRw { get; set; }
        public byte[] txData { get; set; }
        public int readSize { get; set; }

        public I2CRWXact()
        {
        }
    }
}
