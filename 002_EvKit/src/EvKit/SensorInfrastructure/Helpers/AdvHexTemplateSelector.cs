/*
 * Picks the hex-display DataTemplate for a SensorParameter. It follows the same decision as the
 * binary selector: SensorStyleType separates plain numeric styles, bit-field registers and
 * everything else, and SensorValueSize picks the width variant. Every key is resolved with
 * FindResource from the ContentPresenter, so each one must exist in a reachable resource
 * dictionary.
 */
using EvKit.SensorInfrastructure.Models;
using static EvKit.SensorInfrastructure.Values.Enums;
using System.Windows;
using System.Windows.Controls;

namespace EvKit.SensorInfrastructure.Helpers
{
    /// <summary>
    /// AdvHexTemplateSelector class
    /// </summary>
    public class AdvHexTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Select template method
        /// </summary>
        /// <param name="item">DataTemplate</param>
        /// <param name="container">DataTemplate</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            SensorParameter tmp = item as SensorParameter;
            ContentPresenter presenter = container as ContentPresenter;

            // The style comes from the parser's resolveSensorStyle, and it is switched to FIELD
            // once any field of the register is kept.
            switch (tmp.SensorStyleType)
            {
                case RegisterValueType.HEX:
                case RegisterValueType.BIN:
                case RegisterValueType.UINT:
                case RegisterValueType.INT:
                case RegisterValueType.FLOAT:
                    // For non-field styles only BIT_8 gets TextBoxHexValueTemplate; 16, 24 and 32
                    // bits all use the 16-bit hex edit template.
                    return tmp.SensorValueSize == BitSize.BIT_8 ? presenter.FindResource("TextBoxHexValueTemplate") as DataTemplate :
                                                                    presenter.FindResource("TextBoxHex16bitEditTemplate") as DataTemplate;
                case RegisterValueType.FIELD:
                    // Field registers are checked as 24, then 16, then 32 bits. The 16-bit case
                    // shares its template with the plain styles, and any other width, such as 8
                    // bits, gets TextBoxHexEditTemplate.
                    return tmp.SensorValueSize == BitSize.BIT_24 ? presenter.FindResource("TextBoxHex24bitEditTemplate") as DataTemplate :
                            tmp.SensorValueSize == BitSize.BIT_16 ? presenter.FindResource("TextBoxHex16bitEditTemplate") as DataTemplate :
                            tmp.SensorValueSize == BitSize.BIT_32 ? presenter.FindResource("TextBoxHex32bitEditTemplate") as DataTemplate :
                                                                    presenter.FindResource("TextBoxHexEditTemplate") as DataTemplate;
                default:
                    // Styles outside the listed cases, such as UNKNOWN, get DummyTemplate.
                    return presenter.FindResource("DummyTemplate") as DataTemplate;
            }
        }
    }
}
