using System;
using System.Collections.Generic;
using System.Windows;
using System.Timers;
using Newtonsoft.Json;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Connection;


namespace EvKit.LIN_API
{
    /// <summary>
    /// Class for operating with the boards that comply with BRANORIA LIN API
    /// </summary>
    public static class LIN_API_client
    {
        /// <summary>
        /// Frame ID value for "Version request" frame
        /// </summary>
        public static byte version_req_frame_id = 0;

        /// <summary>
        /// Frame ID value for "Version response" frame
        /// </summary>
        public static byte version_resp_frame_id = 0;

        /// <summary>
        /// Checksum type for "Version" frames
        /// </summary>
        public static byte version_checksum;

        /// <summary>
        /// Frame ID value for "Set address" frame
        /// </summary>
        public static byte set_address_frame_id = 0;

        /// <summary>
        /// Frame ID value for "Write" frame
        /// </summary>
        public static byte write_frame_id = 0;

        /// <summary>
        /// Frame ID value for "Read" frame
        /// </summary>
        public static byte read_frame_id = 0;

        /// <summary>
        /// Frame ID value for "Macro" frame
        /// </summary>
        public static byte macro_frame_id = 0;

        /// <summary>
        /// Frame ID value for "Macro response" frame
        /// </summary>
        public static byte macro_resp_frame_id = 0;

        /// <summary>
        /// Board JSON
        /// </summary>
        private static dynamic board_config_targets = null;

        /// <summary>
        /// Supported structure version of the board config JSON
        /// </summary>
        private static readonly string supported_structure_version = "2.6";

        /// <summary>
        /// Initializes communication with the board that complies BRANORIA LIN API with specific structure version of the JSON
        /// </summary>
        /// <param name="board_config_json">
        /// Dynamic type with the board configuration JSON specically structured
        /// </param>
        public static void Initialize(dynamic board_config_json)
        {
            dynamic structure_version = null;

            // Board JSON structure version check
            if (board_config_json != null)
            {
                structure_version = Connection.ConnectionInterface.DataContext.ReadJSON(board_config_json, "structure_version");
            }
            // Null is checked first so a missing "structure_version" is rejected the same way as
            // any value other than the supported "2.6".
            if (structure_version == null || structure_version != supported_structure_version)
            {
                throw new System.NotSupportedException("LIN_API_client: Not supported board config json blob received");
            }

            var targets = Connection.ConnectionInterface.DataContext.ReadJSON(board_config_json, "configuration.bus1.targets");
            if (targets != null)
            {
                board_config_targets = targets;
                // Only the first target is used, here and in ReadRegister and WriteRegister, which
                // look up device ids in targets[0].
                var target_json = board_config_targets[0];
                if (target_json != null)
                {
                    var frames = target_json.frames;
                    if (frames != null)
                    {
                        // The frames node is re-parsed through its string form so it can be walked
                        // as named key/value pairs.
                        JObject frames_json = JObject.Parse(frames.ToString());

                        foreach (KeyValuePair<string, JToken> keyValuePair in frames_json)
                        {
                            // Each frame entry is deserialized on its own, and only its frame_id
                            // is kept.
                            FramesNode frame = JsonConvert.DeserializeObject<FramesNode>(keyValuePair.Value.ToString());

                            // Keys not listed below are skipped. A listed key that is absent
                            // leaves its field unchanged, 0 unless an earlier call set it.
                            if (keyValuePair.Key == "version_req")
                            {
                                // Set the Version Request handling on enter
                                version_req_frame_id = frame.frame_id;
                                // The version request frame becomes the active frame id as soon as
                                // it is found, with the enhanced checksum.
                                EVK_LIN_API.FrameId = version_req_frame_id;
                                EVK_LIN_API.ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
                            }
                            else if (keyValuePair.Key == "version_resp")
                            {
                                version_resp_frame_id = frame.frame_id;
                            }
                            else if (keyValuePair.Key == "set_address")
                            {
                                set_address_frame_id = frame.frame_id;
                            }
                            else if (keyValuePair.Key == "write")
                            {
                                write_frame_id = frame.frame_id;
                            }
                            else if (keyValuePair.Key == "read")
                            {
                                read_frame_id = frame.frame_id;
                            }
                            else if (keyValuePair.Key == "macro")
                            {
                                macro_frame_id = frame.frame_id;
                            }
                            else if (keyValuePair.Key == "macro_resp")
                            {
                                macro_resp_frame_id = frame.frame_id;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Read register value on the board having LIN
        /// </summary>
        /// <param name="deviceId">Lin device id</param>
        /// <param name="address">Register address in the format of byte</param>
        /// <param name="length">Read length in bytes</param>
        public static byte[] ReadRegister(string deviceId, byte address, int length = 1)
        {
            // The device is looked up by name under "parts" of the first target, so Initialize
            // must have run before this.
            byte deviceId_byte = Connection.ConnectionInterface.DataContext.ReadJSON(board_config_targets[0], "parts." + deviceId + ".device_id");
            byte dataByte = new byte(); //Byte for response read 

            byte[] response_buffer = new byte[length]; //Response store buffer
            byte[] data_buffer = new byte[1]; //Byte store buffer

            // This copies a zero into response_buffer[0], so length must be at least 1, or CopyTo
            // throws.
            data_buffer.CopyTo(response_buffer, 0);

            // The device and address are prepared first, then the frame id is switched to the read
            // frame before any byte is read.
            EVK_LIN_API.PrepareForLinAction(deviceId_byte, address);
            EVK_LIN_API.FrameId = read_frame_id;
            EVK_LIN_API.ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
            dataByte = (byte)ConnectionInterface.readByte(false);
            // The response fills response_buffer for the requested length.
            ConnectionInterface.read(ref response_buffer, length, false, 0);
            return response_buffer;
        }

        /// <summary>
        /// Write register value on the board having LIN
        /// </summary>
        /// <param name="deviceId">Lin device id</param>
        /// <param name="address">Register address in the format of byte</param>
        /// <param name="value">The data to write to the register</param>
    public static bool WriteRegister(string deviceId, byte address, byte[] value)
        {
            byte deviceId_byte = Connection.ConnectionInterface.DataContext.ReadJSON(board_config_targets[0], "parts." + deviceId + ".device_id");

            // The same order as in ReadRegister applies, but with the write frame id.
            EVK_LIN_API.PrepareForLinAction(deviceId_byte, address);
            EVK_LIN_API.FrameId = write_frame_id;
            EVK_LIN_API.ChecksumType = Peak.Lin.TLINChecksumType.cstEnhanced;
            ConnectionInterface.write(value, value.Length);
            // The default frame id is restored only when the EVK LIN API setting is on.
            if (EvKit.Properties.Settings.Default.UseEVKLinAPI)
            {
                EVK_LIN_API.RestoreDefaultFrameId();
            }
            return true;
        }




    }
}
