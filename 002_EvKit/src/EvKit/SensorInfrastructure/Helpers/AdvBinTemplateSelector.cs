/*
 * Picks the DataTemplate WPF uses to show a SensorParameter. SensorStyleType chooses between plain
 * value templates, bit-field edit templates and a placeholder, and SensorValueSize chooses the
 * width variant. Templates are looked up by key with FindResource on the container, so every key
 * named here must be reachable from the ContentPresenter's resource scope.
 */
using EvKit.SensorInfrastructure.Models;
using static EvKit.SensorInfrastructure.Values.Enums;
using System.Windows;
using System.Windows.Controls;

namespace EvKit.SensorInfrastructure.Helpers
{
    /// <summary>
    /// AdvBinTemplateSelector class
    /// </summary>
    public class AdvBinTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Select template method
        /// </summary>
        /// <param name="item">DataTemplate</param>
        /// <param name="container">DataTemplate</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item is expected to be a SensorParameter and the container a ContentPresenter;
            // both casts use as, so any other type gives null.
            SensorParameter tmp = item as SensorParameter;
            ContentPresenter presenter = container as ContentPresenter;

            switch (tmp.SensorStyleType)
            {
                case RegisterValueType.HEX:
                case RegisterValueType.BIN:
                case RegisterValueType.UINT:
                case RegisterValueType.INT:
                case RegisterValueType.FLOAT:
                    // Plain numeric styles only separate 8-bit from everything else: BIT_8 gets
                    // TextBoxValueTemplate, and all other sizes share TextBoxValue16Template.
                    return tmp.SensorValueSize == BitSize.BIT_8 ? presenter.FindResource("TextBoxValueTemplate") as DataTemplate :
                                                                    presenter.FindResource("TextBoxValue16Template") as DataTemplate;
                case RegisterValueType.FIELD:
                    // Bit-field registers are matched by width in the order 24, 16, 32. BIT_16
                    // reuses the plain 16-bit value template, and any other size, such as BIT_8,
                    // falls through to TextBoxEditTemplate.
                    return tmp.SensorValueSize == BitSize.BIT_24 ? presenter.FindResource("TextBoxEditTemplate24") as DataTemplate :
                            tmp.SensorValueSize == BitSize.BIT_16 ? presenter.FindResource("TextBoxValue16Template") as DataTemplate :
                            tmp.SensorValueSize == BitSize.BIT_32 ? presenter.FindResource("TextBoxEditTemplate32") as DataTemplate :
                                                                    presenter.FindResource("TextBoxEditTemplate") as DataTemplate;
                // Any other style, such as UNKNOWN, gets DummyTemplate.
                default:
                    return presenter.FindResource("DummyTemplate") as DataTemplate;
            }
        }
    }
}
