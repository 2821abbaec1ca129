/*
 * Turns a RegisterValueState into the short status label shown for a register. ConvertBack always
 * returns an empty string.
 */
using static EvKit.SensorInfrastructure.Values.Enums;
using System;
using System.Windows.Data;

namespace EvKit.SensorInfrastructure.Converters
{
    public class RegisterStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value shows as blank text rather than "Unknown".
            if (value == null)
                return "";

            // A boxed value of an unrelated type, such as a string, throws here and is not caught.
            RegisterValueState state = (RegisterValueState)value;

            switch(state)
            {
                case RegisterValueState.ERROR:
                    return "Error";
                case RegisterValueState.POR_VALUE:
                    return "POR";
                case RegisterValueState.READ:
                    return "Read";
                case RegisterValueState.EDIT:
                    return "Edited";
                // WRITE is labelled "Stored", and FAIL further down is labelled "Verify fail".
                case RegisterValueState.WRITE:
                    return "Stored";
                case RegisterValueState.CHANGED:
                    return "Changed";
                case RegisterValueState.UNCHANGED:
                    return "Unchanged";
                case RegisterValueState.FAIL:
                    return "Verify fail";
                default:
                    break;
            }

            // Any state without a case above passes through default and displays "Unknown".
            return "Unknown";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
