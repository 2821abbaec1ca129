/*
 * A WPF value converter between an int property and decimal text. It checks edits against a limit
 * of 2^n − 1, where n is read from a TextBox passed as the ConverterParameter. Convert shows the
 * int in decimal. ConvertBack accepts plain decimal text, or text starting with "0x" parsed as
 * hexadecimal. For bad or out-of-range input it shows a message box and returns
 * DependencyProperty.UnsetValue. Decimal input comes back as a string, while hex input comes back
 * as an int.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Interfaces;
using System.Windows;

namespace EvKit.SensorInfrastructure.Converters
{
    public class HexToDec16FloatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only string targets are served; any other target, or a null value, leaves the
            // binding unset.
            if (value == null || targetType != typeof(string))
                return DependencyProperty.UnsetValue;

            try
            {
                // Unboxing needs the boxed value to be exactly an int. A boxed byte or long throws
                // here and ends up in the catch.
                return ((int)value).ToString("D");
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }
                
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter TextBox holds the field's bit width, not the value being edited.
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

            // If the width text does not parse, num stays 0 and the limit becomes 2^0 − 1 = 0, so
            // only 0 passes. A width of "16" gives 2^16 − 1 = 65535.
            double.TryParse(text, out num);

            num = Math.Pow(2, num) - 1;
            try
            {                
                // Text without the prefix (in any letter case) is treated as decimal. Text
                // starting with "0x" or "0X" falls through to the hex parse below.
                if (!value.ToString().ToLowerInvariant().StartsWith("0x"))
                {
                    // int.Parse rejects fractions and non-digits with a FormatException, handled
                    // by the general catch. Values beyond int's range raise an OverflowException,
                    // handled by the catch that shows the range message.
                    double number = int.Parse(value.ToString());
                    if (number < 0 || number > num)
                    {
                        System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤  " + num.ToString());
                        return DependencyProperty.UnsetValue;
                    }
                    // This branch returns the number as a string, not as a number.
                    return number.ToString();
                }
            }
            catch (OverflowException)
            {
                System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤ " + num.ToString());
                return DependencyProperty.UnsetValue;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return DependencyProperty.UnsetValue;
            }

            var valueStr = value.ToString();
            int res = 0;
            try
            {
                // Convert.ToInt32 with base 16 accepts the leading "0x". So "0x1F4" gives 500,
                // which passes for width 16, while "0x10000" gives 65536 and is rejected below.
                res = System.Convert.ToInt32(valueStr, 16);
            }
            catch(OverflowException)
            {
                System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤ " + num.ToString());
                return DependencyProperty.UnsetValue;
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Value should be in hexadecimal value in the following format for example 0x10 or integer value");
                return DependencyProperty.UnsetValue;
            }
            // On the hex path only the upper bound is checked.
            if (res > num)
            {
                System.Windows.Forms.MessageBox.Show("Value should be 0 ≤ x ≤ " + num.ToString());
                return DependencyProperty.UnsetValue;
            }
            return res;
        }
    }
}
