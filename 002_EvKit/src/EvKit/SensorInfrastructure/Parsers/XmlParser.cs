/*
 * Loads a register-map XML file and turns it into SensorDetails groups of SensorParameter
 * registers, each with FieldData bit fields and their ItemData enum items. ReadXmlFile first
 * resolves the file: it uses the given path, or else the first XML file in a downloaded
 * Configuration folder. It then chooses the group element name from the document's version and
 * walks group, register, field and item, using the private create and resolve helpers to convert
 * attribute strings. Results leave only through events: XmlDetailsHandled once per finished group,
 * then XmlHandled once with success or an error type. Handlers run synchronously inside
 * ReadXmlFile.
 */
using EvKit.SensorInfrastructure.EventModels;
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models;
using static EvKit.SensorInfrastructure.Values.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace EvKit.SensorInfrastructure.Parsers
{
    /// <summary>
    /// XmlParser class
    /// </summary>
    public class XmlParser : IXmlParser
    {
        /// <summary>
        /// Read XML protocol file method.
		/// </summary>
		/// <param name="path">File path.</param>
		/// <param name="value">Dictionary value(key and value).</param>
        public void ReadXmlFile(string path, Dictionary<int, object> value = null, string downloadKeyFileName = "")
        {
            // Every failure outside the per-register try ends here. FileNotFoundException is
            // reported as NOT_FOUND and any other exception as GENERAL; each is logged and raised
            // through XmlHandled, and groups already sent through XmlDetailsHandled are not
            // withdrawn.
            try
            {
                var doc = new System.Xml.XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the
                // document references.
                doc.XmlResolver = null;

                // check we read from local folder (exists register file)
                if (File.Exists(path))
                {
                    doc.Load(path);
                }
                else
                {
                    // check we're reading from the downloaded configuration
                    string registersFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), 
                                                                "Configuration", 
                                                                downloadKeyFileName, 
                                                                "Registers");

                    // The fallback folder is assembly
                    // folder/Configuration/downloadKeyFileName/Registers. With the default empty
                    // key it becomes assembly folder/Configuration/Registers, because Path.Combine
                    // skips empty segments.
                    if (Directory.Exists(registersFolder))
                    {
                        DirectoryInfo d = new DirectoryInfo(registersFolder);
                        // GetFiles makes no promise about order, so which file counts as the first
                        // one depends on the file system.
                        FileInfo[] info = d.GetFiles("*.xml");
                        string xmlFileName = "";

                        foreach (var fo in info)
                        {
                            // Only the first file in the register folder is used.
                            xmlFileName = fo.Name;
                            break;
                        }

                        // If the folder holds no XML file, xmlFileName stays empty and path
                        // becomes the folder itself; Load then throws, and the error goes out
                        // through XmlHandled.
                        path = Path.Combine(registersFolder, xmlFileName);
                        doc.Load(path);
                    }
                    else
                    {
                        // Neither the file nor the register folder exists: reported as NOT_FOUND.
                        throw new FileNotFoundException("XmlParser::ReadXmlFile > Register folder does not exist", path);
                    }
                }

                // structure_version takes precedence over version when present. Parsing uses the
                // invariant culture, so "3.2" reads as 3.2 on any locale; a missing or unparsable
                // value leaves version at 0.
                double version = 0;
                string registerVersion = doc.DocumentElement.GetAttribute("version");
                string structureVersion = doc.DocumentElement.GetAttribute("structure_version"); // new xml register protocol version

                if (!string.IsNullOrEmpty(structureVersion))
                {
                    double.TryParse(structureVersion, NumberStyles.Number, CultureInfo.InvariantCulture, out version);
                }
                else
                {
                    double.TryParse(registerVersion, NumberStyles.Number, CultureInfo.InvariantCulture, out version);
                }

                System.Xml.XmlNodeList registersNodeList;

                // Worked cases: 3.2 reads groups from registers elements; 3.1 (not greater), 0 or
                // a file with no version reads sensor elements. Both forms are then read with the
                // same attribute names.
                if (version > 3.1)
                {
                    registersNodeList = doc.GetElementsByTagName("registers");
                }
                else
                {
                    registersNodeList = doc.GetElementsByTagName("sensor");
                }

                // Each group element yields one SensorDetails. Its style, address_size and order
                // apply to every register inside it as styleMain, addrSize and addrOrder, and its
                // style also sets the Style of every field.
                foreach (System.Xml.XmlNode node in registersNodeList)
                {
                    if (node != null)
                    {
                        string name = parseNodeAttribute(node, "name", "");
                        string sad = parseNodeAttribute(node, "sad", "");
                        string style = parseNodeAttribute(node, "style", "");
                        string addrSize = parseNodeAttribute(node, "address_size", "");
                        string order = parseNodeAttribute(node, "order", "");
                        SensorDetails sData = createSensorDetails(name, sad, style, addrSize, order);
                        // Only direct register children of the group are selected; register
                        // elements nested deeper are not read.
                        System.Xml.XmlNodeList registerNodeList = node.SelectNodes("register");

                        foreach (System.Xml.XmlNode rNode in registerNodeList)
                        {
                            // This try covers a single register. A bad register is logged as ERROR
                            // and skipped, while the rest of the group and the group's
                            // XmlDetailsHandled event still go ahead.
                            try
                            {
                                string rName = parseNodeAttribute(rNode, "name", "");
                                string rAddr = parseNodeAttribute(rNode, "address", "");
                                string rType = parseNodeAttribute(rNode, "type", "");
                                // Missing attributes take defaults: style becomes hex and mode
                                // becomes R, and all others become empty. An attribute that is
                                // present but empty is returned as empty, not defaulted.
                                string rStyle = parseNodeAttribute(rNode, "style", "hex");
                                string rMode = parseNodeAttribute(rNode, "mode", "R");
                                string rPor = parseNodeAttribute(rNode, "por", "");
                                string rSize = parseNodeAttribute(rNode, "size", "");
                                string rOrder = parseNodeAttribute(rNode, "order", "");
                                string rDoc = parseNodeAttribute(rNode, "doc", "");
                                string rInfo = parseNodeAttribute(rNode, "info", "");
                                string rBitPos = parseNodeAttribute(rNode, "bit_pos", "");
                                string rValueType = parseNodeAttribute(rNode, "value_type", "");

                                // When a value map is given, each register's por is replaced by
                                // the map entry for its address. The address is parsed as a
                                // decimal int, so "0x1A" fails to parse and looks up key 0. A
                                // register with no entry keeps its por attribute.
                                if (value != null)
                                {
                                    object val = 0;
                                    int key = 0;
                                    int.TryParse(rAddr, out key);
                                    if (value.TryGetValue(key, out val))
                                        rPor = val.ToString();
                                }

                                // The bypass test runs after the por override and is
                                // case-sensitive, so info="Bypass" is not skipped; a bypassed
                                // register never reaches SensorDetails.
                                if (!string.IsNullOrWhiteSpace(rInfo) && rInfo.Equals("bypass"))
                                {
                                    continue;
                                }

                                // A blank doc becomes "Description missing." before the register
                                // is built. The group style is passed alongside the register's own
                                // style and feeds the por conversions.
                                SensorParameter item = createSensorItemBase(rName, rAddr, rStyle, rMode, rPor, rSize,
                                                                            rOrder, rBitPos, (string.IsNullOrWhiteSpace(rDoc) ? "Description missing." : rDoc), 
                                                                            rType, rValueType, style, addrSize, order);

                                // Fields are read only from a fields child of the register. Every
                                // field that survives the checks below makes the whole register a
                                // FIELD register.
                                if (rNode.HasChildNodes)
                                {
                                    System.Xml.XmlNode fieldsNode = rNode.SelectSingleNode("fields");
                                    if (fieldsNode != null)
                                    {
                                        System.Xml.XmlNodeList fieldNodeList = fieldsNode.SelectNodes("field");

                                        if (fieldNodeList != null && fieldNodeList.Count > 0)
                                        {
                                            foreach (System.Xml.XmlNode fNode in fieldNodeList)
                                            {
                                                // Field elements with no attributes are ignored and
                                                // nothing is logged.
                                                if (fNode.Attributes.Count > 0)
                                                {
                                                    var fName = parseNodeAttribute(fNode, "name", "");
                                                    var fBitStartPos = parseNodeAttribute(fNode, "start_pos", "");
                                                    var fSize = parseNodeAttribute(fNode, "size", "");
                                                    var mask = parseNodeAttribute(fNode, "mask", "");
                                                    var fDoc = parseNodeAttribute(fNode, "doc", "");
                                                    var fInfo = parseNodeAttribute(fNode, "info", "");
                                                    var fBitPos = parseNodeAttribute(fNode, "bit_pos", "");

                                                    // Check field size, in case of 0 skip the field (to not have the field in GUI).
                                                    if (ConversionHelper.ConvertToIntSize(fSize, fBitPos) <= 0 || !string.IsNullOrWhiteSpace(fInfo) && fInfo.Equals("bypass"))
                                                    {
                                                        // The skip test reads as size ≤ 0 OR info exactly
                                                        // "bypass"; such fields are logged at INFO with
                                                        // their raw XML instead of being added.
                                                        LogHelper.Instance.PrintToAppErrorLog(
                                                            string.Format("XmlParser::ReadXmlFile > SKIP FIELD! Name: {0} Field: {1}", !string.IsNullOrWhiteSpace(fName) ? fName : "<no name>", fNode.OuterXml.ToString()),
                                                            LogMsgType.INFO);

                                                        continue;
                                                    }

                                                    // The style switches only when at least one field
                                                    // passes the checks above, so a register whose
                                                    // fields are all skipped keeps its own style, for
                                                    // example hex.
                                                    if (item.SensorStyleType != RegisterValueType.FIELD)
                                                        item.SensorStyleType = RegisterValueType.FIELD;

                                                    // The field takes ModeRW from its register and Style
                                                    // from the group style, not the register style.
                                                    // bit_pos goes into the size, mask and
                                                    // start-position conversions.
                                                    FieldData f = createFieldData(fName, fBitStartPos, fSize, mask, (string.IsNullOrWhiteSpace(fDoc) ? "Description missing." : fDoc), 
                                                                                    item.ModeRW, fBitPos, resolveSensorStyle(style));
                                                    var enumsNode = fNode.SelectSingleNode("enums");

                                                    // Items come from an enums child of the field. Each
                                                    // item with attributes becomes an ItemData, added in
                                                    // document order, with index converted by
                                                    // ConvertToInt and value kept as the raw string.
                                                    if (enumsNode != null && f != null)
                                                    {
                                                        var itemList = enumsNode.SelectNodes("item");

                                                        if (itemList != null && itemList.Count > 0)
                                                        {
                                                            foreach (System.Xml.XmlNode eI in itemList)
                                                            {
                                                                if (eI.Attributes.Count > 0)
                                                                {
                                                                    var e = parseNodeAttribute(eI, "index", "");
                                                                    var v = parseNodeAttribute(eI, "value", "");
                                                                    var n = parseNodeAttribute(eI, "name", "");
                                                                    var d = parseNodeAttribute(eI, "doc", "");
                                                                    ItemData item2 = createItemData(n, e, v, string.IsNullOrWhiteSpace(d) ? "Description missing." : d);
                                                                    f.ItemData.Add(item2);
                                                                }
                                                            }
                                                        }
                                                    }

                                                    if (f != null)
                                                    {
                                                        // Only fields for which SolveControlType returns
                                                        // true are kept. A rejected field has its item list
                                                        // cleared and is dropped without a log entry.
                                                        if (f.SolveControlType())
                                                            item.FieldValues.Add(f);
                                                        else
                                                        {
                                                            f.ItemData.Clear();
                                                            f = null;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // These two calls run after all fields are attached and
                                // SensorStyleType is final; the register is then added to the
                                // group in document order.
                                item.SetFieldInfo();
                                item.SetChangedHandlers();
                                sData.Registers.Add(item);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Instance.PrintToAppErrorLog("XmlParser::ReadXmlFile > Cannot read field details", ex, LogMsgType.ERROR);
                            }
                        }

                        // Raised once per group, even if some or all of its registers were skipped
                        // or failed.
                        OnXmlDetailsHandled(new XmlSensorDetailsArgs { Data = sData });
                    }
                }

                // Success is reported even when the file has no group elements or some registers
                // failed one by one.
                OnXmlHandled(new XmlReaderEventArgs { IsSuccessful = true, Description = "XmlParsed" });
            }
            catch (FileNotFoundException fex)
            {
                LogHelper.Instance.PrintToAppErrorLog("XmlParser::ReadXmlFile > FileNotFoundException", fex, LogMsgType.ERROR);
                OnXmlHandled(new XmlReaderEventArgs { IsSuccessful = false, Error = fex.Message, ErrorType = XmlReaderErrorType.NOT_FOUND });
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("XmlParser::ReadXmlFile", ex, LogMsgType.ERROR);
                OnXmlHandled(new XmlReaderEventArgs { IsSuccessful = false, Error = ex.Message, ErrorType = XmlReaderErrorType.GENERAL });
            }
        }

        /// <summary>
        /// Create sensor detail method
        /// </summary>
        /// <param name="name">SensorDetails name</param>
        /// <param name="sad">SensorDetails sad</param>
        /// <param name="style">SensorDetails style</param>
        /// <param name="addressSize">SensorDetail address size</param>
        /// <param name="addressOrder">SensorDetail address order</param>
        /// <returns>SensorDetails value</returns>
        private SensorDetails createSensorDetails(string name, string sad, string style, string addressSize, string addressOrder)
        {
            // Blank or whitespace-only attributes become empty strings.
            SensorDetails sensorDetails = new SensorDetails
            {
                Name = !string.IsNullOrWhiteSpace(name) ? name : string.Empty,
                Sad = !string.IsNullOrWhiteSpace(sad) ? sad : string.Empty,
                Style = !string.IsNullOrWhiteSpace(style) ? style : string.Empty,
                AddressSize = !string.IsNullOrWhiteSpace(addressSize) ? addressSize : string.Empty,
                AddressOrder = !string.IsNullOrWhiteSpace(addressOrder) ? addressOrder : string.Empty,
                Registers = null
            };

            return sensorDetails;
        }

        /// <summary>
        /// Create sensor item base method
        /// </summary>
        /// <param name="name">SensorParameter</param>
        /// <param name="address">SensorParameter</param>
        /// <param name="style">SensorParameter</param>
        /// <param name="mode">SensorParameter</param>
        /// <param name="por">SensorParameter</param>
        /// <param name="size">SensorParameter</param>
        /// <param name="order">SensorParameter</param>
        /// <param name="bitPos">SensorParameter</param>
        /// <param name="doc">SensorParameter</param>
        /// <param name="type">SensorParameter</param>
        /// <param name="valueType">SensorParameter</param>
        /// <param name="styleMain">SensorParameter</param>
        /// <param name="addrSize">SensorParameter</param>
        /// <param name="addrOrder">SensorParameter</param>
        /// <returns>SensorParameter value</returns>
        private SensorParameter createSensorItemBase(string name, string address, string style, string mode, string por,
                                                        string size, string order, string bitPos, string doc, string type, string valueType,
                                                        string styleMain, string addrSize, string addrOrder)
        {
            // PowerOnResetValue, ReadValue and CurrentValue start out equal, each converted from
            // por with the register size and the group style; the 16-bit and 32-bit members get
            // their own conversions of the same por. Address width and byte order come from the
            // group, and value width and byte order from the register.
            SensorParameter sensorParameter = new SensorParameter
            {
                Name = !string.IsNullOrWhiteSpace(name) ? name : string.Empty,
                RegisterAddress = ConversionHelper.StringToUintAddress(address),
                SensorStyleType = resolveSensorStyle(style),
                ModeRW = resolveSensorMode(mode),
                PowerOnResetValue = ConversionHelper.StringToByte(por, size, styleMain),
                ReadValue16 = ConversionHelper.StringToExceptionByte(por, styleMain, size),
                ReadValue = ConversionHelper.StringToByte(por, size, styleMain),
                CurrentValue = ConversionHelper.StringToByte(por, size, styleMain),
                Bit16Value = ConversionHelper.StringToExceptionByte(por, styleMain, size),
                ReadValue32 = ConversionHelper.StringToExceptionByte32(por, styleMain, false),
                Bit32 = ConversionHelper.StringToExceptionByte32(por, styleMain, true),
                Doc = !string.IsNullOrWhiteSpace(doc) ? doc : string.Empty,
                Type = !string.IsNullOrWhiteSpace(type) ? type : string.Empty,
                SensorValueSize = ConversionHelper.resolveRegisterBitSize(size),
                Endian = ConversionHelper.resolveEndian(order),
                BitPos = !string.IsNullOrWhiteSpace(bitPos) ? bitPos : string.Empty,
                IsActive = true,
                ValueType = !string.IsNullOrWhiteSpace(valueType) ? valueType : string.Empty,
                MainStyle = resolveMainSensorSyle(styleMain),
                RegisterAddressEndian = ConversionHelper.resolveEndian(addrOrder),
                RegisterAddressSize = ConversionHelper.resolveRegisterAddressSize(addrSize),
                RegisterAddressBitSize = ConversionHelper.resolveRegisterBitSize(addrSize)
            };

            return sensorParameter;
        }

        /// <summary>
        /// Create Field_Data method.
        /// </summary>
        /// <param name="name">FieldData</param>
        /// <param name="bitStartPos">FieldData</param>
        /// <param name="size">FieldData</param>
        /// <param name="mask">FieldData</param>
        /// <param name="doc">FieldData</param>
        /// <param name="mode">FieldData</param>
        /// <param name="bitPos">FieldData</param>
        /// <param name="style">FieldData</param>
        /// <returns>FieldData value</returns>
        private FieldData createFieldData(string name, string bitStartPos, string size, string mask, string doc, bool mode, string bitPos, RegisterValueType style)
        {
            // Name is kept as given, while Doc is built from both name and doc by
            // StringToDocPopUpMenu. uMask is the mask converted without bit_pos, while Mask uses
            // it.
            FieldData data = new FieldData
            {
                Name = !string.IsNullOrWhiteSpace(name) ? name : string.Empty,
                Size = ConversionHelper.ConvertToIntSize(size, bitPos),
                Mask = ConversionHelper.ConvertToIntMask(mask, bitPos),
                uMask = ConversionHelper.ConvertTouInt(mask),
                BitStartPosition = ConversionHelper.ConvertToIntBitStartPos(bitStartPos, bitPos),
                Doc = ConversionHelper.StringToDocPopUpMenu(name, doc),
                ModeRW = mode,
                Style = style,
                IsChanged = false,
                FBitPos = !string.IsNullOrWhiteSpace(bitPos) ? bitPos : string.Empty
            };

            return data;
        }

        /// <summary>
        /// Create Item_Data method.
        /// </summary>
        /// <param name="name">ItemData</param>
        /// <param name="index">ItemData</param>
        /// <param name="value">ItemData</param>
        /// <param name="doc">ItemData</param>
        /// <returns>ItemData value</returns>
        private ItemData createItemData(string name, string index, string value, string doc)
        {
            // Only Index is converted to a number; Value stays as text.
            ItemData data = new ItemData
            {
                Name = !string.IsNullOrWhiteSpace(name) ? name : string.Empty,
                Index = ConversionHelper.ConvertToInt(index),
                Value = !string.IsNullOrWhiteSpace(value) ? value : string.Empty,
                Doc = !string.IsNullOrWhiteSpace(doc) ? doc : string.Empty
            };

            return data;
        }

        /// <summary>
        /// Read node attribute method
        /// </summary>
        /// <param name="node">XmlNode</param>
        /// <param name="attributeName">XmlAttribute name</param>
        /// <param name="defaultValue">parseNodeAttribute default value</param>
        /// <returns>parseNodeAttribute value</returns>
        private string parseNodeAttribute(System.Xml.XmlNode node, string attributeName, string defaultValue = "")
        {
            // A null node or a blank attribute name returns empty, ignoring defaultValue.
            if (node == null || string.IsNullOrWhiteSpace(attributeName))
                return string.Empty;

            // The attribute is looked up by exact name. A whitespace-only default also becomes
            // empty.
            return node.Attributes[attributeName] != null ? node.Attributes[attributeName].Value :
                    !string.IsNullOrWhiteSpace(defaultValue) ? defaultValue : string.Empty;
        }

        /// <summary>
        /// Resolve sensor style method.
        /// </summary>
        /// <param name="style">Item style</param>
        /// <returns>SensorStyles value</returns>
        private RegisterValueType resolveSensorStyle(string style)
        {
            if (!string.IsNullOrWhiteSpace(style))
            {
                // Matching is exact and case-sensitive: "HEX" or " hex" gives UNKNOWN, which both
                // template selectors show with DummyTemplate.
                if (style.Equals("hex"))
                    return RegisterValueType.HEX;
                else if (style.Equals("bin"))
                    return RegisterValueType.BIN;
                else if (style.Equals("uint"))
                    return RegisterValueType.UINT;
                else if (style.Equals("field"))
                    return RegisterValueType.FIELD;
                else if (style.Equals("int"))
                    return RegisterValueType.INT;
                else if (style.Equals("float"))
                    return RegisterValueType.FLOAT;
            }

            return RegisterValueType.UNKNOWN;
        }

        /// <summary>
        /// Resolve sensor style method.
        /// </summary>
        /// <param name="style">Item style</param>
        /// <returns>SensorStyles value</returns>
        private RegisterValueStyle resolveMainSensorSyle(string style)
        {
            // Only the int and float group styles are told apart; hex, bin and any other value
            // give UNKNOWN.
            if (!string.IsNullOrWhiteSpace(style))
            {
                if (style.Equals("int"))
                    return RegisterValueStyle.INT;
                else if (style.Equals("float"))
                    return RegisterValueStyle.FLOAT;
            }

            return RegisterValueStyle.UNKNOWN;
        }

        /// <summary>
        /// Resolve sensor mode method
        /// </summary>
        /// <param name="mode">H/W mode</param>
        /// <returns>mode value</returns>
        private bool resolveSensorMode(string mode)
        {
            // Only the exact string "R/W" gives true; the register default "R", as well as "W",
            // "RW" and blank, give false.
            return !string.IsNullOrWhiteSpace(mode) && mode.Equals("R/W") ? true : false;
        }

        #region Events

        /// <summary>
        /// XmlHandled event & onXmlHandled method
        /// </summary>
        public event EventHandler<XmlReaderEventArgs> XmlHandled;

        protected void OnXmlHandled(XmlReaderEventArgs args)
        {
            // Handlers run synchronously, so subscribers must be attached before ReadXmlFile is
            // called to receive any result.
            if (XmlHandled != null)
            {
                XmlHandled(this, args);
            }
        }

        /// <summary>
        /// XmlDetailsHandled event & onXmlDetailsHandled method
        /// </summary>
        public event EventHandler<XmlSensorDetailsArgs> XmlDetailsHandled;

        protected void OnXmlDetailsHandled(XmlSensorDetailsArgs args)
        {
            // Same pattern for the per-group event; with no subscriber, each parsed SensorDetails
            // is not handed to anyone.
            if (XmlDetailsHandled != null)
            {
                XmlDetailsHandled(this, args);
            }
        }

        #endregion Events
    }
}
