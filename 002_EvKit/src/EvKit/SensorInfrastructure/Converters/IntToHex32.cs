/*
 * A WPF converter between a byte array and "0x"-prefixed hex text. Convert joins the bytes into
 * hex digits in array order. ConvertBack parses the text as a 32-bit hex number and returns four
 * bytes in reversed machine order, so on a little-endian host "0x10" round-trips to "0x00000010".
 */
using System;
using System.Windows.Data;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;

namespace EvKit.SensorInfrastructure.Converters
{
    public class IntToHex32 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return string.Empty;

                // Bytes print in array order, so {0x00,0x00,0x00,0x10} reads "0x00000010". An
                // empty array gives "0x00000000".
                var hexValue = BitConverter.ToString((byte[])value);

                var formatedHexValue = string.Format("0x{0}",
                                                        !string.IsNullOrWhiteSpace(hexValue) ?
                                                          hexValue.Replace("-", "") : "00000000");
                return formatedHexValue;

            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("IntToHex32::Convert", ex, LogMsgType.ERROR);
            }
            // Reached only after a logged exception, such as a value that is not a byte[].
            return "0x000000";
        }
                
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The prefix check is case-sensitive, so "0X10" and plain "16" are both refused. A
                // null value throws here and takes the catch.
                if (!value.ToString().StartsWith("0x"))
                {
                    System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10");
                    return System.Windows.DependencyProperty.UnsetValue;
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return System.Windows.DependencyProperty.UnsetValue;
            }
            var valueStr = value.ToString();
            int res = 0;
            try
            {
                // Parses the digits after "0x". More than eight significant hex digits overflow
                // and show the format message.
                res = System.Convert.ToInt32(valueStr, 16);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return System.Windows.DependencyProperty.UnsetValue;
            }


            // GetBytes uses machine byte order. On a little-endian host, 16 becomes {10,00,00,00}
            // and the reverse turns it into {00,00,00,10}. The result is always four bytes.
            byte[] data = BitConverter.GetBytes(res);
            Array.Reverse(data);
            return data;
        }
    }
}
