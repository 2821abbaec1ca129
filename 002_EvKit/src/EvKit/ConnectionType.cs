/*
 * Lists the connection kinds, each tagged with a Description display string. The TypeConverter
 * attribute routes conversions through EnumDescriptionTypeConverter.
 */
using System.ComponentModel;
using EvKit.SensorInfrastructure.Converters;

namespace EvKit
{
	[TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ConnectionType
    {
        [Description("USB")]
        USB,
        [Description("Windows BLE")]
        WIN__BLE,
        [Description("Android BLE")]
        ANDROID__BLE,
        [Description("Socket")]
        SOCKET,
    }
}
