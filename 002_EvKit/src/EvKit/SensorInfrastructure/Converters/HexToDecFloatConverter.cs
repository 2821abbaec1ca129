/*
 * A WPF converter that shows a byte-sized value as decimal text and checks edits against 2^n − 1,
 * with n taken from a TextBox given as the ConverterParameter. It differs from HexToDecConverter
 * only in Convert's output format. ConvertBack takes decimal text or "0x"-prefixed hex, and for
 * bad input shows a message box and returns DependencyProperty.UnsetValue.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;
using System.Windows;

namespace EvKit.SensorInfrastructure.Converters
{
    public class HexToDecFloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || targetType != typeof(string))
                return DependencyProperty.UnsetValue;

            byte byteValue = 0;
            try
            {
                // If the value's text is not an integer from 0 to 255, the target is left unset
                // with no message.
                if (!byte.TryParse(value.ToString(), out byteValue))
                    return DependencyProperty.UnsetValue;

                // "D" gives plain decimal, so 10 shows as "10" with no padding.
                return byteValue.ToString("D");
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

            // For example, a width of "5" gives a limit of 2^5 − 1 = 31. If the width text does
            // not parse, the limit is 0.
            double.TryParse(text, out num);

            num = Math.Pow(2, num) - 1;
            try
            {                
                if (!value.ToString().ToLowerInvariant().StartsWith("0x"))
                {
                    // The decimal branch checks both bounds and hands the number back as a string.
                    int number = int.Parse(value.ToString());
                    if (number < 0 || number > num)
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
                // The hex branch accepts the "0x" prefix. Values above 0xFF overflow the byte and
                // are reported with the format message.
                res = System.Convert.ToByte(valueStr, 16);
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return DependencyProperty.UnsetValue;
            }
            // With a width of 5, "0x20" (32) exceeds 31 and is refused.
            if (res > num)
            {
                System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤ " + num.ToString());
                return DependencyProperty.UnsetValue;
            }
            // Returns a byte, while the decimal branch returns a string.
            return res;
        }
    }
}
