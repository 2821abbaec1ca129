/*
 * A WPF converter that shows a byte-sized value as two uppercase hex digits. It checks edits
 * against 2^n − 1, with n read from a TextBox passed as the ConverterParameter. ConvertBack reads
 * plain text as decimal and "0x"-prefixed text as hex. Bad input is reported in a message box and
 * returns DependencyProperty.UnsetValue.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;
using System.Windows;

namespace EvKit.SensorInfrastructure.Converters
{
    public class HexToDecConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || targetType != typeof(string))
                return DependencyProperty.UnsetValue;

            byte byteValue = 0;
            try
            {
                // The value's text must parse as an integer from 0 to 255. Anything else, such as
                // 300 or −1, leaves the target unset without a message.
                if (!byte.TryParse(value.ToString(), out byteValue))
                    return DependencyProperty.UnsetValue;

                // "x2" pads to two digits, so 10 shows as "0A" and 255 as "FF".
                return byteValue.ToString("x2").ToUpper();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤ 255");
                return DependencyProperty.UnsetValue;
            }
        }
                
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            TextBox dataTextBox = parameter as TextBox;
            string text;

            if (dataTextBox != null)
            {
                text = dataTextBox.Text;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }

            double num;
            
            // A width of "8" gives a limit of 2^8 − 1 = 255. If the width text does not parse, num
            // stays 0 and the limit is 0.
            double.TryParse(text, out num);

            num = Math.Pow(2, num) - 1;
            try
            {                
                // Without the "0x" prefix the text is decimal. This branch checks both bounds and
                // returns the number as a string.
                if(!value.ToString().ToLowerInvariant().StartsWith("0x"))
                {
                    int number = int.Parse(value.ToString());
                    if(number < 0 || number > num)
                    {
                        System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤  " + num.ToString());
                        return DependencyProperty.UnsetValue;
                    }
                    return number.ToString();
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return DependencyProperty.UnsetValue;
            }

            var valueStr = value.ToString();
            byte res = 0;
            try
            {
                // ToByte with base 16 accepts the "0x" prefix. Anything above 0xFF overflows and,
                // through the general catch, shows the format message rather than the range
                // message.
                res = System.Convert.ToByte(valueStr, 16);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return DependencyProperty.UnsetValue;
            }
            // With a width of 4 the limit is 15, so "0x10" (16) is rejected here.
            if (res > num)
            {
                System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤ " + num.ToString());
                return DependencyProperty.UnsetValue;
            }
            // The hex branch returns a byte, unlike the decimal branch, which returns a string.
            return res;
        }
    }
}
