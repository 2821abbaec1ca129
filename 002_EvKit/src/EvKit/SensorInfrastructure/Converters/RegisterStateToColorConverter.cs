/*
 * Picks a color name for a register's RegisterValueState. With ConverterParameter "edit", only
 * edited values stand out in red and everything else is black. Otherwise each state has its own
 * color, and states without a case get pink. Any exception is logged and black is returned.
 */
using EvKit.SensorInfrastructure.Logger;
using static EvKit.SensorInfrastructure.Values.Enums;
using EvKit.SensorInfrastructure.Interfaces;
using System;
using System.Windows.Data;

namespace EvKit.SensorInfrastructure.Converters
{
    public class RegisterStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                    return "";

                RegisterValueState state = (RegisterValueState)value;

                // A parameter that is not a string throws InvalidCastException here and ends in
                // the catch, giving "Black". A null parameter selects the full palette below.
                string param = (string)parameter;

                // The null check runs first, so Equals is never called on null. The comparison is
                // exact and case-sensitive, so "Edit" gets the full palette.
                if (!String.IsNullOrWhiteSpace(param) && param.Equals("edit"))
                {
                    // CHANGED and UNCHANGED have no case here but fall to default, which is also
                    // black.
                    switch (state)
                    {
                        case RegisterValueState.ERROR:
                            return "Black";
                        case RegisterValueState.POR_VALUE:
                            return "Black";
                        case RegisterValueState.READ:
                            return "Black";
                        case RegisterValueState.EDIT:
                            return "Red";
                        case RegisterValueState.WRITE:
                            return "Black";
                        case RegisterValueState.FAIL:
                            return "Black";
                        default:
                            return "Black";
                    }
                }
                else
                {
                    // EDIT and CHANGED share purple, and READ and UNCHANGED share green, so those
                    // pairs look the same.
                    switch (state)
                    {
                        case RegisterValueState.ERROR:
                            return "Red";
                        case RegisterValueState.POR_VALUE:
                            return "Blue";
                        case RegisterValueState.READ:
                            return "Green";
                        case RegisterValueState.EDIT:
                            return "Purple";
                        case RegisterValueState.WRITE:
                            return "DarkGreen";
                        case RegisterValueState.CHANGED:
                            return "Purple";
                        case RegisterValueState.UNCHANGED:
                            return "Green";
                        case RegisterValueState.FAIL:
                            return "DarkOrange";
                        default:
                            // Pink marks any state that has no case.
                            return "Pink";
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.PrintToAppErrorLog("RegisterStateToColorConverter::Convert", ex, LogMsgType.ERROR);
            }
            // Reached only from the catch.
            return "Black";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always returns an empty string.
            return "";
        }
    }
}
