/*
 * Chooses the template for a SensorParameter from its SensorStyleType. The scalar value types
 * UNKNOWN, BIN, HEX, INT, UINT and FLOAT share "TextBoxTemplate", FIELD registers get
 * "FieldTemplate", and anything else gets "DummyTemplate". The item must be a SensorParameter and
 * the container a ContentPresenter, or a null dereference throws.
 */
using EvKit.SensorInfrastructure.Models;
using System.Windows;
using System.Windows.Controls;

namespace EvKit.SensorInfrastructure.Helpers
{
    public class SensorControlTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var sensorItem = item as SensorParameter;
            ContentPresenter presenter = container as ContentPresenter;
            switch (sensorItem.SensorStyleType)
            {
                case Values.Enums.RegisterValueType.UNKNOWN:
                case Values.Enums.RegisterValueType.BIN:
                case Values.Enums.RegisterValueType.HEX:
                case Values.Enums.RegisterValueType.INT:
                case Values.Enums.RegisterValueType.UINT:
                case Values.Enums.RegisterValueType.FLOAT:
                    return presenter.FindResource("TextBoxTemplate") as DataTemplate; 
                case Values.Enums.RegisterValueType.FIELD:
                    return presenter.FindResource("FieldTemplate") as DataTemplate;
                default:
                    return presenter.FindResource("DummyTemplate") as DataTemplate;
            }

        }
    }
}
