/*
 * A WPF converter that shows a byte array as one "0x"-prefixed hex string and hands edited text
 * back unchanged.
 */
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using System;
using System.Windows.Data;

namespace EvKit.SensorInfrastructure.Converters
{
    public class IntToHex24 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return string.Empty;

                // BitConverter.ToString joins bytes as "01-A2-3F", and removing the dashes gives
                // "0x01A23F". An empty array gives "", which is shown as "0x000000".
                var hexValue = BitConverter.ToString((byte[])value);

                var formatedHexValue = string.Format("0x{0}", 
                                                        !string.IsNullOrWhiteSpace(hexValue) ? 
                                                          hexValue.Replace("-", "") :  "000000" );

                return formatedHexValue;
            }
            catch (Exception ex)
            {
                // A value that is not a byte[] fails the cast, is logged, and the method then
                // returns "0x0000".
                LogHelper.Instance.PrintToAppErrorLog("HexToBinaryConverter::Convert", ex, LogMsgType.ERROR);
            }
            return "0x0000";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // No parsing happens here; the source receives the text as a string.
            return (string)value;
        }
    }
}
