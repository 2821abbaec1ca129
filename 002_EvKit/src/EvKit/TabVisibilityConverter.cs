/*
 * Converts a bound value to true only when it is a BoardConfigData and the board's device list
 * contains BD61234, and it sets up that device's register XML on every such conversion.
 */
using Connection;
using EvKit.ViewModel;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvKit
{
    class TabVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;
            else if (value is BoardConfigData)
            {
                if (ConnectionInterface.GetDeviceNameListFromBoardConfig().Contains("BD61234"))
                {
                    // SetupRegisterAccess re-reads the file but keeps an existing model for a
                    // known device name.
                    EvKit.RegisterAccess.SetupRegisterAccess("BD61234.xml");
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Always returns null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

    }
}
