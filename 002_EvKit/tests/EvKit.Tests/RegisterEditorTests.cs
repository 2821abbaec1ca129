/*
 * Feeds register XML and register set files through XmlParser and SetHandler, then checks what
 * their events deliver. The files are written to fresh temp folders or shipped beside the tests.
 * Each parser raises one event per group or set and one closing event with success and error type,
 * and the helpers collect both. The tests pin the decoding rules: which elements count as groups,
 * decimal addresses and reset values, field order with reserved fillers, dropdowns from enum
 * items, value maps keyed by address, and which set files are read.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvKit.SensorInfrastructure.EventModels;
using EvKit.SensorInfrastructure.Models;
using EvKit.SensorInfrastructure.Models.Set;
using EvKit.SensorInfrastructure.Parsers;
using Xunit;
using static EvKit.SensorInfrastructure.Values.Enums;

namespace EvKit.Tests
{
    /// <summary>The register editor's inputs: the register XML and the register set files.</summary>
    public class RegisterEditorTests
    {
        /// <summary>
        /// The handlers are attached before ReadXmlFile and the lists are read right after it
        /// returns, so the events are raised during the call; a value map, when given, replaces
        /// power-on values by register address.
        /// </summary>
        static (List<SensorDetails> groups, XmlReaderEventArgs result) Parse(string path, Dictionary<int, object> values = null)
        {
            var parser = new XmlParser();
            var groups = new List<SensorDetails>();
            XmlReaderEventArgs result = null;
            parser.XmlDetailsHandled += (s, e) => groups.Add(e.Data);
            parser.XmlHandled += (s, e) => result = e;
            parser.ReadXmlFile(path, values);
            return (groups, result);
        }

        static string Write(string content, string name = "regs.xml")
        {
            // A random folder per call keeps the tests apart, and the set tests reuse its
            // directory.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name), content);
            return Path.Combine(dir, name);
        }

        [Fact]
        public void RegisterXmlGivesGroupsRegistersFieldsAndItems()
        {
            string path = Write(@"<device structure_version=""3.2"">
  <registers name=""ACC"" sad=""0x1E"" style=""hex"">
    <register name=""CTRL1"" address=""27"" mode=""R/W"" por=""128"" size=""8"">
      <fields>
        <field name=""PC1"" start_pos=""7"" size=""1"" />
        <field name=""ODR"" start_pos=""0"" size=""3"">
          <enums><item index=""0"" value=""0"" name=""12.5 Hz"" /><item index=""1"" value=""1"" name=""25 Hz"" /></enums>
        </field>
        <field name=""EMPTY"" start_pos=""4"" size=""0"" />
      </fields>
    </register>
    <register name=""WHO_AM_I"" address=""15"" por=""53"" size=""8"" />
    <register name=""HIDDEN"" address=""16"" info=""bypass"" />
  </registers>
  <sensor name=""LEGACY"" />
</device>");
            // With structure_version 3.2 only <registers> elements are groups, so the <sensor>
            // element adds none. Address 27 and por 128 are decimal, 0x1B and 0x80, and the
            // register with info="bypass" is left out.
            var (groups, result) = Parse(path);

            Assert.True(result.IsSuccessful);
            SensorDetails acc = Assert.Single(groups);
            Assert.Equal(("ACC", "0x1E"), (acc.Name, acc.Sad));
            Assert.Equal(new[] { "CTRL1", "WHO_AM_I" }, acc.Registers.Select(r => r.Name));

            SensorParameter ctrl1 = acc.Registers[0];
            Assert.Equal((0x1Bu, (byte)0x80, true), (ctrl1.RegisterAddress, ctrl1.PowerOnResetValue, ctrl1.ModeRW));
            Assert.Equal(RegisterValueType.FIELD, ctrl1.SensorStyleType);
            // The size-0 field is dropped, and a reserved filler covers bits 3 to 6.
            Assert.Equal(new[] { "PC1", null, "ODR" }, ctrl1.FieldValues.Select(f => f.Name));
            Assert.Equal(4, ctrl1.FieldValues[1].Size);
            FieldData odr = ctrl1.FieldValues[2];
            // The enum items make ODR a dropdown list, with their names kept in order.
            Assert.Equal((0, 3, SensorControlType.DROPDOWN_LIST), (odr.BitStartPosition, odr.Size, odr.FieldControlType));
            Assert.Equal(new[] { "12.5 Hz", "25 Hz" }, odr.ItemData.Select(i => i.Name));
            // WHO_AM_I has no mode attribute and is read as not writable.
            Assert.False(acc.Registers[1].ModeRW);
        }

        [Fact]
        public void ShippedRegisterXmlParsesIntoItsRegistersAndFields()
        {
            // Exactly one XML file must be copied to Shipped/Registers in the output folder; the
            // group takes that file's name.
            string path = Assert.Single(Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Shipped", "Registers"), "*.xml"));
            var (groups, result) = Parse(path);

            Assert.True(result.IsSuccessful);
            SensorDetails device = Assert.Single(groups);
            Assert.Equal(Path.GetFileNameWithoutExtension(path), device.Name);
            Assert.Equal(new[] { "XOUT_L", "XOUT_H", "WHO_AM_I", "CTRL1" }, device.Registers.Select(r => r.Name));
            SensorParameter ctrl1 = device.Registers.Last();
            Assert.Equal((27u, true, RegisterValueType.FIELD), (ctrl1.RegisterAddress, ctrl1.ModeRW, ctrl1.SensorStyleType));
            // Null names are the reserved fillers, so only the named fields are compared.
            Assert.Equal(new[] { "PC1", "ODR" }, ctrl1.FieldValues.Select(f => f.Name).Where(n => n != null));
            FieldData odr = ctrl1.FieldValues.Single(f => f.Name == "ODR");
            Assert.Equal(SensorControlType.DROPDOWN_LIST, odr.FieldControlType);
            Assert.Equal(4, odr.ItemData.Count);
        }

        [Fact]
        public void ValueMapWithoutARegistersAddressKeepsItsPowerOnValue()
        {
            string path = Write(@"<device structure_version=""3.2""><registers name=""ACC"">
  <register name=""WHO_AM_I"" address=""15"" por=""53"" size=""8"" /><register name=""CTRL1"" address=""16"" por=""1"" size=""8"" />
</registers></device>");
            // Key 16 matches CTRL1's address and replaces its por 1 with 7; WHO_AM_I at 15 has no
            // entry and keeps 53.
            var (groups, _) = Parse(path, new Dictionary<int, object> { [16] = 7 });
            Assert.Equal(new byte[] { 53, 7 }, Assert.Single(groups).Registers.Select(r => r.PowerOnResetValue));
        }

        [Fact]
        public void VersionChoosesTheGroupElement()
        {
            // Up to 3.1, and with no version, groups are <sensor> elements.
            var (groups, _) = Parse(Write(@"<device version=""1.0""><sensor name=""OLD""><register name=""R"" address=""1"" /></sensor><registers name=""NEW"" /></device>"));
            // Under version 1.0 the <registers> element is ignored.
            Assert.Equal("OLD", Assert.Single(groups).Name);
        }

        [Fact]
        public void MissingOrBrokenFilesAreReportedWithTheirErrorType()
        {
            // The folder name is random, so the file cannot exist.
            var (groups, missing) = Parse(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "none.xml"));
            Assert.Equal((false, XmlReaderErrorType.NOT_FOUND), (missing.IsSuccessful, missing.ErrorType));

            var (_, broken) = Parse(Write("<device structure_version=\"3.2\"><registers>"));
            // An unclosed element fails to parse and is reported as GENERAL; the missing file
            // produced no group.
            Assert.Equal((false, XmlReaderErrorType.GENERAL), (broken.IsSuccessful, broken.ErrorType));
            Assert.Empty(groups);
        }

        [Fact]
        public void SpreadBitPositionsMergeTheFieldIntoTheRegisterImage()
        {
            // The labels skip 12 and 13; the "x" bits keep the register image's bits.
            var field = new FieldData { FBitPos = "15@7:6:5:4:3:2:1:0:15:14:x:x:11:10:9:8", Size = 14 };
            // The field value 0xC002 sets bits 15, 14 and 1, which land on the register bits with
            // the same labels. Bits 13 and 12 are "x", so the image's 0x3000 stays, giving 0xF002
            // low byte first.
            byte[] written = field.handlespecialbitpos(System.BitConverter.GetBytes((ushort)0xC002), new byte[] { 0x00, 0x30 });
            Assert.Equal(new byte[] { 0x02, 0xF0 }, written);
        }

        static (List<SetItem> sets, SetHandlerEventArgs result) ReadSets(string streamConfDir, string sensorName)
        {
            // The default set folder beside the program is always searched last.
            Directory.CreateDirectory(Path.Combine(System.AppContext.BaseDirectory, "RegisterSet"));
            var handler = new SetHandler();
            var sets = new List<SetItem>();
            SetHandlerEventArgs result = null;
            handler.SensorSetDetailsHandled += (s, e) => sets.Add(e.Data);
            handler.SensorSetHandled += (s, e) => result = e;
            handler.ReadSensorSetFile(sensorName, streamConfDir, "");
            return (sets, result);
        }

        [Fact]
        public void SetFilesGiveNamedRegisterLists()
        {
            string dir = Path.GetDirectoryName(Write("KX134 ODR SETTING: 0x10,0x3f;0x76", "kx134_sets.txt"));
            Directory.CreateDirectory(Path.Combine(dir, "odr"));
            File.WriteAllText(Path.Combine(dir, "odr", "kx134_more.txt"), "KX134 AFE SETTING: 0x80,0xA1");
            File.WriteAllText(Path.Combine(dir, "odr", "other.txt"), "OTHER SETTING: 0x01");
            File.WriteAllText(Path.Combine(dir, "odr", "kx134_bad.txt"), "no colon here");

            // Only the AFE set comes back: the top-level file, the file not named after the sensor
            // and the file without a colon add nothing.
            var (sets, result) = ReadSets(dir, "KX134");

            Assert.True(result.IsSuccessful);
            SetItem afe = Assert.Single(sets);
            Assert.Equal("KX134 AFE SETTING", afe.Name);
            // The set name is the text before the colon, and each hex value after it becomes one
            // register address.
            Assert.Equal(new uint[] { 0x80, 0xA1 }, afe.Registers.Select(r => r.RegisterAddress));
        }

        [Fact]
        public void MissingSetFolderIsReported()
        {
            var (sets, result) = ReadSets(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), "KX134");
            Assert.False(result.IsSuccessful);
            Assert.Empty(sets);
        }
    }
}
