using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvKit.SensorInfrastructure.EventModels;
using EvKit.SensorInfrastructure.Models;
using EvKit.SensorInfrastructure.Parsers;
using Xunit;
using static EvKit.SensorInfrastructure.Values.Enums;

namespace EvKit.Tests
{
    /// <summary>The data set that ships beside the program.</summary>
    public class ShippedDataTests
    {
        [Fact]
        public void ShippedRegisterXmlParsesIntoItsRegistersAndFields()
        {
            string path = Assert.Single(Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Shipped", "Registers"), "*.xml"));
            var parser = new XmlParser();
            var groups = new List<SensorDetails>();
            XmlReaderEventArgs result = null;
            parser.XmlDetailsHandled += (s, e) => groups.Add(e.Data);
            parser.XmlHandled += (s, e) => result = e;

            parser.ReadXmlFile(path);

            Assert.True(result.IsSuccessful);
            SensorDetails device = Assert.Single(groups);
            Assert.Equal(Path.GetFileNameWithoutExtension(path), device.Name);
            Assert.Equal(new[] { "XOUT_L", "XOUT_H", "WHO_AM_I", "CTRL1" }, device.Registers.Select(r => r.Name));
            SensorParameter ctrl1 = device.Registers.Last();
            Assert.Equal((27u, true, RegisterValueType.FIELD), (ctrl1.RegisterAddress, ctrl1.ModeRW, ctrl1.SensorStyleType));
            Assert.Equal(new[] { "PC1", "ODR" }, ctrl1.FieldValues.Select(f => f.Name).Where(n => n != null));
            FieldData odr = ctrl1.FieldValues.Single(f => f.Name == "ODR");
            Assert.Equal(SensorControlType.DROPDOWN_LIST, odr.FieldControlType);
            Assert.Equal(4, odr.ItemData.Count);
        }
    }
}
