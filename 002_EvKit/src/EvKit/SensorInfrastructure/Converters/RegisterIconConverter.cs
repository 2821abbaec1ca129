/*
 * Maps a bool to a register icon path: true shows the read-write icon, while false or null shows
 * the read-only icon.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvKit.SensorInfrastructure.Converters
{
    public class RegisterIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "\\Icons\\r_data.png";

            // A non-bool value throws InvalidCastException here, uncaught.
            return (bool)value ? "\\Icons\\rw_data.png": "\\Icons\\r_data.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always returns false.
            return false;
        }
    }
}
