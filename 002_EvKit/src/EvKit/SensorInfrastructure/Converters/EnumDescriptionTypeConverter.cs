using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace EvKit.SensorInfrastructure.Converters
{
  /// <summary>
  /// Shows an enum member as the text of its Description attribute, or as its name when it has
  /// none.
  /// </summary>
  public class EnumDescriptionTypeConverter : EnumConverter
  {
    public EnumDescriptionTypeConverter(Type type) : base(type)
    {
    }

    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string) && value != null)
      {
        FieldInfo fi = value.GetType().GetField(value.ToString());
        if (fi != null)
        {
          var attribute = fi.GetCustomAttribute<DescriptionAttribute>(false);
          return attribute != null && !string.IsNullOrEmpty(attribute.Description) ? attribute.Description : value.ToString();
        }
        return string.Empty;
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
