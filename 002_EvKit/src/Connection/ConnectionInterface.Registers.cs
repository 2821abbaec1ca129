using System;
using System.Collections.Generic;
using System.Linq;
using EvKit;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using Newtonsoft.Json.Linq;
using static EvKit.SensorInfrastructure.Values.Enums;

namespace Connection
{
    /// <summary>
    /// Board and stream configuration, and register access to the parts of the board config.
    /// </summary>
    public static partial class ConnectionInterface
    {
        // The register parts of the board config by name: each target's parts, with the target's
        // fields and sensor_defaults as their defaults. Built on first use after a board change.
        private static Dictionary<string, BaseBus1Node> parts;

        public static IEnumerable<ADCNode> ADCNodeList => DataContext?.Gpio_Conf.Keys;

        #region Board and stream configuration

        /// <summary>
        /// Board bring-up: the protocol version handshake and the firmware data (the device's board
        /// id matched against the board config's); BoardCheckOngoing is set meanwhile.
        /// </summary>
        public static void configureBoard(bool force)
        {
            if (!IsConnected())
            {
                return;
            }
            DataContext.BoardCheckOngoing = true;
            try
            {
                lock (connAccessLock)
                {
                    if (DataContext.PLinApiConnectionInUse)
                    {
                        EVK_LIN_API.VersionRequest();
                    }
                    else
                    {
                        Protocol.GetProtocolVersion();
                    }
                    foreach (FirmwareVersionDataType item in Enum.GetValues(typeof(FirmwareVersionDataType)))
                    {
                        Protocol.GetFirmwareVersionData(item);
                    }
                    string boardId = Convert.ToString(DataContext.ReadBoardConfigJSON("configuration.board_id"));
                    DataContext.DeviceMatchBoardId = boardId == DataContext.BoardId ? boardId : "";
                    boardConfigured = Protocol.major_v != 0;
                }
            }
            finally
            {
                DataContext.BoardCheckOngoing = false;
            }
            // The control panel's GPIO and ADC values are polled from here on; a macro that
            // changes the board (force) restarts the polling itself when it ends.
            if (!force)
            {
                DataContext.startGPIOandADCmeasurement(false);
                DataContext.startGPIOandADCmeasurement(true);
            }
        }

        /// <summary>
        /// Reads the stream config: start_req is one stream {msg, fmt, hdr, odr, type} or a list of
        /// them, where msg is a whole request frame (length byte first) or a list of frames (the
        /// macro frames of protocol majors 2 and 3). fromUI rebuilds the plotter.
        /// </summary>
        public static void configureStream(bool fromUI, string name)
        {
            JToken start = DataContext.ReadStreamConfigJSON("start_req") as JToken;
            List<JToken> streams = start is JArray list ? list.ToList() : start == null ? new List<JToken>() : new List<JToken> { start };
            streamStartMsgs = streams.SelectMany(s => s["msg"] is JArray msg && msg.FirstOrDefault() is JArray ? (IEnumerable<JToken>)msg : new[] { s["msg"] })
                .Where(frame => frame != null).Select(frame => frame.Values<byte>().ToList()).ToList();
            streamStartMsg = streamStartMsgs.FirstOrDefault() ?? new List<byte>();
            List<string> fmts = streams.Select(s => (string)s["fmt"] ?? "").ToList();
            List<string> hdrs = streams.Select(s => (string)s["hdr"] ?? "").ToList();
            List<int> odrs = streams.Select(s => (int?)s["odr"] ?? 0).ToList();
            List<string> types = streams.Select(s => (string)s["type"] ?? "").ToList();
            // A packet is its length byte, its stream id and the payload that the format letters
            // after the two-character prefix describe, as ConvertFuncs decodes them.
            streamDataLengths = fmts.Select(f => 2 + f.Skip(2).Sum(c => "hHg".Contains(c) ? 2 : c == 'f' ? 4 : 1)).ToList();
            bool several = streams.Count > 1;
            DataContext.DataFmt = fmts.FirstOrDefault() ?? "";
            DataContext.DataHdr = several ? "" : hdrs.FirstOrDefault() ?? "";
            DataContext.DataODR = odrs.FirstOrDefault();
            DataContext.DataType = types.FirstOrDefault() ?? "";
            DataContext.DataFmts = several ? fmts : new List<string>();
            DataContext.DataHdrs = several ? hdrs : new List<string>();
            DataContext.DataODRs = several ? odrs : new List<int>();
            DataContext.DataTypes = several ? types : new List<string>();
            if (fromUI)
            {
                myMainWindow.Dispatcher.Invoke(DataContext.SetupPlotter);
            }
            streamConfigured = true;
        }

        public static bool enableStream(bool enable)
        {
            lock (connAccessLock)
            {
                if (enable && !boardConfigured)
                {
                    configureBoard(false);
                }
                return enable ? Protocol.EnableStream() : Protocol.DisableStream();
            }
        }

        /// <summary>
        /// Writes the register lists of the named stream config sections: each entry is
        /// [part, address, value, ...].
        /// </summary>
        public static bool writeRegisters(string[] sections)
        {
            bool success = true;
            foreach (string section in sections)
            {
                foreach (JArray entry in (DataContext.ReadStreamConfigJSON(section) as JArray ?? new JArray()).OfType<JArray>())
                {
                    success &= writeRegister((string)entry[0], (byte)entry[1], entry.Skip(2).Select(v => (byte)v).ToArray(), false);
                }
            }
            return success;
        }

        public static void activateStream() => writeRegisters(new[] { "activate" });
        public static void deactivateStream() => writeRegisters(new[] { "deactivate" });
        public static bool checkMessageType(byte[] msg) => DataContext.checkMessageType(msg);

        #endregion

        #region Register access

        public static byte[] readRegister(string part, byte address, int length) => ReadPart(part, new[] { address }, Endian.LITTLE_ENDIAN, length);

        public static byte[] readRegister(string part, byte[] address, Endian addressEndian, Endian dataEndian, int length) => ReadPart(part, address, addressEndian, length);

        public static bool writeRegister(string part, byte address, byte value) => writeRegister(part, address, new[] { value }, false);

        public static bool writeRegister(string part, byte address, byte[] values, bool bigEndian) =>
            WritePart(part, new[] { address }, values, bigEndian ? Endian.BIG_ENDIAN : Endian.LITTLE_ENDIAN);

        public static bool writeRegister(string part, byte[] address, byte[] values, Endian addressEndian, Endian dataEndian) => WritePart(part, address, values, addressEndian);

        /// <summary>
        /// The index of the part in the board config, or DeviceNotFound.
        /// </summary>
        public static int GetDeviceIdentifier(string sensorName) => Parts.Keys.ToList().FindIndex(name => name.Equals(sensorName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The board config's name of the part, or null when the board has no such part.
        /// </summary>
        public static string GetDeviceNameIdentifier(string name) => Parts.Keys.FirstOrDefault(key => key.Equals(name, StringComparison.OrdinalIgnoreCase));

        public static List<string> GetDeviceNameListFromBoardConfig() => Parts.Keys.Select(name => name.ToUpper()).ToList();

        /// <summary>
        /// The number of parts on the targets whose name holds bus (e.g. "spi").
        /// </summary>
        public static int getPartCount(string bus) => Targets().Where(t => ((string)t["name"] ?? "").ToLower().Contains(bus)).Sum(t => (t["parts"] as JObject)?.Count ?? 0);

        public static byte GetPartIdSPI(string deviceId) => (FindPart(deviceId) as SPINode)?.part_id ?? 0;

        public static void ClearBoardConfigurationData() => parts = null;

        /// <summary>
        /// Copies each property of source into the same-named property of target that still holds
        /// null or its type's default value.
        /// </summary>
        public static void TakePropertyValuesFromBaseClass(object source, object target)
        {
            foreach (var property in source.GetType().GetProperties())
            {
                var to = target.GetType().GetProperty(property.Name, property.PropertyType);
                if (to == null || !to.CanWrite)
                {
                    continue;
                }
                object value = to.GetValue(target);
                if (value == null || value.Equals(to.PropertyType.IsValueType ? Activator.CreateInstance(to.PropertyType) : null))
                {
                    to.SetValue(target, property.GetValue(source));
                }
            }
        }

        private static IEnumerable<JObject> Targets() =>
            (DataContext?.ReadBoardConfigJSON("configuration.bus1.targets") as JArray ?? new JArray()).OfType<JObject>();

        private static Dictionary<string, BaseBus1Node> Parts => parts ??= LoadParts();

        private static Dictionary<string, BaseBus1Node> LoadParts()
        {
            var loaded = new Dictionary<string, BaseBus1Node>(StringComparer.OrdinalIgnoreCase);
            var defaults = DataContext?.ReadBoardConfigJSON("configuration.bus1.sensor_defaults") as JObject;
            foreach (JObject target in Targets())
            {
                string bus = ((string)target["name"] ?? "").ToLower();
                if (bus.Contains("gpio") || bus.Contains("pwm") || bus.Contains("adc"))
                {
                    continue;
                }
                Type type = bus.Contains("spi") ? typeof(SPINode) : bus.Contains("uart") ? typeof(UARTNode) : bus.Contains("lin") ? typeof(LINNode) : typeof(I2CNode);
                foreach (JProperty part in (target["parts"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    var node = new JObject();
                    node.Merge(defaults ?? new JObject());
                    node.Merge(new JObject(target.Properties().Where(p => p.Name != "parts" && p.Name != "frames")));
                    node.Merge(part.Value);
                    loaded[part.Name] = (BaseBus1Node)node.ToObject(type);
                }
            }
            return loaded;
        }

        private static BaseBus1Node FindPart(string name)
        {
            if (name == null || !Parts.TryGetValue(name, out BaseBus1Node node))
            {
                LogHelper.Instance.PrintToAppErrorLog(string.Format("ConnectionInterface: part {0} is not in the board config", name), LogMsgType.ERROR);
                return null;
            }
            return node;
        }

        /// <summary>
        /// The bus protocol number of a part; I2C and LIN parts carry their own.
        /// </summary>
        private static byte BusProtocol(BaseBus1Node n) => n is I2CNode i ? i.Protocol : n is LINNode l ? l.Protocol : n.Protocol;
        private static byte BusAddress(BaseBus1Node n) => n is I2CNode i ? i.SAD : n is SPINode s ? s.CS : (byte)0;
        private static byte PartId(BaseBus1Node n) => n is SPINode s ? s.part_id : n is UARTNode u ? u.part_id : (byte)0;
        private static CRC PartCrc(BaseBus1Node n) => n is I2CNode i ? i.Crc : n is SPINode s ? s.Crc : (n as UARTNode)?.Crc;

        /// <summary>
        /// Reads length bytes from the part's register, through the Protocol helper that frames
        /// the part's bus protocol; empty or null when it fails.
        /// </summary>
        private static byte[] ReadPart(string name, byte[] address, Endian endian, int length)
        {
            BaseBus1Node n = FindPart(name);
            if (n == null)
            {
                return new byte[0];
            }
            byte p = BusProtocol(n), sad = BusAddress(n), t = n.Target, a = address[0];
            CRC crc = PartCrc(n);
            lock (connAccessLock)
            {
                if (DataContext.PLinApiConnectionInUse && n is LINNode lin) return Protocol.PackReadRequestLin(sad, lin.device_id, a, length);
                if (name.ToUpper().Contains("LORSARA")) return Protocol.PackReadRequestLorsara(sad, t, a, length);
                if (n is UARTNode && p != Protocol.BUS_1_PROTOCOL14) return Protocol.PackReadRequestUart(PartId(n), a, t, sad, length, crc);
                switch (p)
                {
                    case 3: case 7: return Protocol.PackReadRequest7_3(sad, t, a, p, new byte[0], length, crc);
                    case 4: return Protocol.PackReadRequest4(sad, t, a, length, crc);
                    case 5: return Protocol.PackReadRequest5(sad, t, address, length);
                    case 6: case 12: return Protocol.PackReadRequest6_12(sad, a, t, p, new byte[0], length, crc);
                    case 9: return Protocol.PackReadRequest9(t, sad, a, length, name);
                    case 10: return Protocol.PackReadRequest10(t, sad, PartId(n), (byte)getPartCount("spi"), address, endian, length, crc);
                    case 11: return Protocol.PackReadRequest11(t, sad, a, length, crc);
                    case 13: return Protocol.PackReadRequest13(sad, a, t, length, crc);
                    case 14: return Protocol.PackReadRequest14(PartId(n), a, t, sad, length, crc);
                    case 15: return Protocol.PackReadRequest15(t, sad, a, length, crc);
                    default: return address.Length == 1 ? Protocol.ReadReg(sad, t, a, length) : Protocol.ReadReg(sad, t, address, length);
                }
            }
        }

        /// <summary>
        /// Writes values to the part's register, as ReadPart reads; true on success.
        /// </summary>
        private static bool WritePart(string name, byte[] address, byte[] values, Endian endian)
        {
            BaseBus1Node n = FindPart(name);
            if (n == null)
            {
                return false;
            }
            byte p = BusProtocol(n), sad = BusAddress(n), t = n.Target, a = address[0];
            CRC crc = PartCrc(n);
            lock (connAccessLock)
            {
                if (DataContext.PLinApiConnectionInUse && n is LINNode lin) return Protocol.PackWriteRequestLin(sad, a, lin.device_id, values);
                if (name.ToUpper().Contains("LORSARA")) return LorsaraProtocol.WriteReg(sad, t, a, values);
                if (n is UARTNode && p != Protocol.BUS_1_PROTOCOL14) return Protocol.PackWriteRequestUart(PartId(n), a, sad, t, values, crc);
                switch (p)
                {
                    case 3: case 7: return Protocol.PackWriteRequest7_3(name, sad, t, a, values, crc);
                    case 4: return Protocol.PackWriteRequest4(sad, a, t, values, crc);
                    case 5: return Protocol.PackWriteRequest5(sad, address, t, values);
                    case 6: case 12: return Protocol.PackWriteRequest6_12(sad, a, t, values, crc);
                    case 9: return Protocol.PackWriteRequest9(t, sad, a, values, name, crc);
                    case 10: return Protocol.PackWriteRequest10(t, sad, PartId(n), address, values, endian, crc);
                    case 11: return Protocol.PackWriteRequest11(t, sad, a, values, crc);
                    case 13: return Protocol.PackWriteRequest13(sad, a, t, values, crc);
                    case 14: return Protocol.PackWriteRequest14(PartId(n), a, sad, t, values, crc);
                    case 15: return Protocol.PackWriteRequest15(a, sad, t, values, crc);
                    default:
                        return address.Length > 1 ? Protocol.PackWriteRequest5(sad, address, t, values)
                            : values.Length == 1 ? Protocol.WriteReg(sad, t, a, values[0]) : Protocol.WriteReg(sad, t, a, values, endian == Endian.BIG_ENDIAN);
                }
            }
        }

        #endregion
    }
}
