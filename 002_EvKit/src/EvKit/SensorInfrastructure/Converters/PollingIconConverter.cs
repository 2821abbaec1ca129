/*
 * Maps a bool polling flag to an icon path: true or null gives the recording icon, and false gives
 * the disabled icon.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvKit.SensorInfrastructure.Converters
{
    public class PollingIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return "\\Icons\\rec_50x50.png";

            // A non-bool value throws InvalidCastException here, and nothing in this method
            // catches it.
            return (bool)value ? "\\Icons\\rec_50x50.png": "\\Icons\\disabled_50x50.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always returns false, whatever icon is passed back.
            return false;
        }
    }
}
