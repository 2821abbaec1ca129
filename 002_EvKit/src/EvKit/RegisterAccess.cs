/*
 * Keeps a table of SensorViewModel register models keyed by device name and performs bit-field
 * writes through them. SetupRegisterAccess loads a register XML from the Registers folder beside
 * the assembly, reads the device name from it and adds a model for that name if none exists.
 * SetRegisterModel and ClearRegisterAccesses change the same table under a lock.
 * WriteMaskedRegister looks up the device's model, takes the register's cached value, merges the
 * new bits into it and hands the result to the model's WriteRegister.
 */
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Models;
using static EvKit.SensorInfrastructure.Values.Enums;
using EvKit.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;


namespace EvKit
{

    public static class RegisterAccess
    {

        static object accessLock = new object();
        /// <summary>
        /// Keyed by the name attribute read from each register XML, with one model per device name.
        /// </summary>
        static Dictionary<string, SensorViewModel> registerModelDict = new Dictionary<string, SensorViewModel>();


        public static void ClearRegisterAccesses()
        {
            lock (accessLock)
            {
                registerModelDict.Clear();
            }
        }

        public static void SetRegisterModel(string deviceName, SensorViewModel registerModel)
        {
            lock (accessLock)
            {
                // Adds or replaces, so a duplicate device name overwrites the earlier model
                // instead of throwing.
                if (registerModelDict.ContainsKey(deviceName))
                {
                    registerModelDict[deviceName] = registerModel;
                }
                else
                {
                    registerModelDict.Add(deviceName, registerModel);
                }
            }
        }

        public static void SetupRegisterAccess(string registerXML)
        {
            var installationFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var sensorsFolder = Path.Combine(installationFolder, "Registers");
            var xmlFilePath = Path.Combine(sensorsFolder, registerXML);
            var rootElement = "sensor";

            // A missing file is ignored without any error.
            if (File.Exists(xmlFilePath))
            {
                using (var regClassReader = XmlReader.Create(xmlFilePath))
                {
                    regClassReader.MoveToContent();
                    var regClassDoc = XElement.Load(regClassReader, LoadOptions.SetBaseUri);
                    double XMLVersion;
                    // The version comes from the version attribute, or otherwise from
                    // structure_version, and stays 0 if parsing fails. Example: "3.2" is above
                    // 3.1, so the child named registers is read, while "3.1" or older keeps
                    // sensor.
                    if (regClassDoc.Attribute("version") != null)
                    {
                        var XMLVersionString = regClassDoc.Attribute("version").Value;
                        double.TryParse(XMLVersionString, NumberStyles.Number, CultureInfo.InvariantCulture, out XMLVersion);
                    }
                    else
                    {
                        //Check the old structure_version
                        var XMLVersionString = regClassDoc.Attribute("structure_version").Value;
                        double.TryParse(XMLVersionString, NumberStyles.Number, CultureInfo.InvariantCulture, out XMLVersion);
                    }
                    if (XMLVersion > 3.1)
                    {
                        rootElement = "registers";
                    }
                    // Looks for a direct child of the document root with that name; its name
                    // attribute becomes the dictionary key.
                    var rootElem = regClassDoc.Element(rootElement);

                    var deviceName = rootElem.Attribute("name").Value;


                    // A device that is already known keeps its existing model, and the file is not
                    // loaded into a new one.
                    if (!registerModelDict.ContainsKey(deviceName))
                    {
                        SensorViewModel registerModel = SimpleIoc.Default.GetInstance<SensorViewModel>();

                        registerModel.SetAndLoadXML(xmlFilePath);
                        SetRegisterModel(deviceName, registerModel);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false if the device is unknown, has no selected register set or has no register
        /// at the address. Otherwise it returns true only if the register reports WRITE after the
        /// write.
        /// </summary>
        public static bool WriteMaskedRegister(string deviceName, byte address, uint bitPosition, uint bitLength, byte[] value)
        {
            if (registerModelDict.ContainsKey(deviceName))
            {
                bool writeSuccess = true;
                SensorViewModel registerModel = registerModelDict[deviceName];
                if (registerModel.SelectedSensorRegister == null)
                {
                    return false;
                }
                else
                {
                    SensorParameter param = registerModel.SelectedSensorRegister.Registers.Where(r => r.RegisterAddress == address).FirstOrDefault();
                    if (param == null)
                    {
                        return false;
                    }

                    // Picks the cached bytes that match the register width. An unlisted width
                    // leaves val empty, which makes both the current value and the new field 0.
                    byte[] val = new byte[] { };
                    if (param.SensorValueSize == BitSize.BIT_8) val = new byte[] { param.ReadValue };
                    else if (param.SensorValueSize == BitSize.BIT_16) val = param.Bit16Value;
                    else if (param.SensorValueSize == BitSize.BIT_24) val = param.Bit24;
                    else if (param.SensorValueSize == BitSize.BIT_32) val = param.Bit32;

                    // Bitmask for data that will not be changed by this masked write
                    uint mask = (uint)~((ulong)(Math.Pow(2, bitLength) - 1) << (int)bitPosition);

                    // One- and two-byte values are read as 16-bit and three- and four-byte values
                    // as 32-bit, with short arrays zero-padded at the end.
                    uint curValue = 0;
                    if (val.Length == 0)
                        curValue = 0;
                    else if (val.Length == 1 || val.Length == 2)
                        curValue = BitConverter.ToUInt16(PadToLength(val, 2), 0);
                    else if (val.Length == 3 || val.Length == 4)
                        curValue = BitConverter.ToUInt32(PadToLength(val, 4), 0);

                    // The width follows the register's length, not the length of value. Value is
                    // merged unshifted and unmasked, so its bits must already sit at bitPosition.
                    // Example: register 0xA5, bitPosition 4, bitLength 3, value {0x30}: the mask
                    // is 0xFFFFFF8F, 0xA5 & mask = 0x85, and 0x85 | 0x30 = 0xB5.
                    uint bitFieldValue = 0;
                    if (val.Length == 0)
                        bitFieldValue = 0;
                    else if (val.Length == 1 || val.Length == 2)
                        bitFieldValue = BitConverter.ToUInt16(PadToLength(value, 2), 0);
                    else if (val.Length == 3 || val.Length == 4)
                        bitFieldValue = BitConverter.ToUInt32(PadToLength(value, 4), 0);

                    curValue &= mask;
                    bitFieldValue |= curValue;

                    // A register of one to four bytes gets as many back, one without bytes gets
                    // two. BitConverter uses the machine's little-endian order.
                    byte[] byteFieldValue = (val.Length > 2) ? BitConverter.GetBytes(bitFieldValue) : BitConverter.GetBytes((ushort)bitFieldValue);
                    // One- and three-byte registers drop the extra top byte so the array matches
                    // the register size; in the example, {0xB5, 0x00} becomes {0xB5}.
                    if (val.Length == 1 || val.Length == 3)
                        byteFieldValue = byteFieldValue.Take(val.Length).ToArray();
                    // Reversing turns the little-endian bytes into big-endian order for registers
                    // marked that way.
                    if (param.Endian == Endian.BIG_ENDIAN)
                        byteFieldValue = byteFieldValue.Reverse().ToArray();
                    param.SetRegisterValue(byteFieldValue);
                    registerModel.WriteRegister(param);
                    // Success is judged from the state that WriteRegister leaves on the parameter.
                    if (param.RegisterValueState != RegisterValueState.WRITE)
                    {
                        writeSuccess = false;
                    }
                    return writeSuccess;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the same array when it is already long enough, otherwise a zero-filled copy.
        /// Longer arrays are not trimmed, and BitConverter then reads only their first bytes.
        /// </summary>
        private static byte[] PadToLength(byte[] bytes, int length)
        {
            if (bytes.Length >= length)
                return bytes;
            var padded = new byte[length];
            Array.Copy(bytes, padded, bytes.Length);
            return padded;
        }
    }
}
