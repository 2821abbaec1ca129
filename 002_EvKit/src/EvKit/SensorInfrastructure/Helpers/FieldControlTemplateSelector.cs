/*
 * Picks the WPF data template for a FieldData item from its FieldControlType by looking up a keyed
 * resource through the ContentPresenter that hosts the item. The keys must be reachable from that
 * presenter's resource lookup, or FindResource throws. Types without a case are logged at INFO
 * level and get "DummyTemplate".
 */
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Models;
using System.Windows;
using System.Windows.Controls;

namespace EvKit.SensorInfrastructure.Helpers
{
    public class FieldControlTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The item must be a FieldData and the container a ContentPresenter. Otherwise the
            // `as` casts yield null, and the switch or the FindResource call throws
            // NullReferenceException.
            FieldData field = item as FieldData;
            ContentPresenter presenter = container as ContentPresenter;
            switch (field.FieldControlType)
            {
                case Values.Enums.SensorControlType.RADIO_BUTTON:
                    return presenter.FindResource("RBTemplate") as DataTemplate;
                case Values.Enums.SensorControlType.CHECKBOX:
                    return presenter.FindResource("CBTemplate") as DataTemplate;
                case Values.Enums.SensorControlType.DROPDOWN_LIST:
                    return presenter.FindResource("DDTemplate") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX:
                    return presenter.FindResource("TBTemplate") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX16:
                    return presenter.FindResource("TBTemplateBig") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX5:
                    return presenter.FindResource("TBTemplate5") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX3:
                    return presenter.FindResource("TBTemplate3") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOXSPECIAL:
                    return presenter.FindResource("TBTemplatespecial") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX7:
                    return presenter.FindResource("TBTemplate7") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX32F:
                    return presenter.FindResource("TBTemplateFloat") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX16FLOAT:
                    return presenter.FindResource("TBTemplateBigFloatTemplate") as DataTemplate;
                case Values.Enums.SensorControlType.TEXTBOX8FLOAT:
                    return presenter.FindResource("TBTemplateFloatTemplate") as DataTemplate;
                case Values.Enums.SensorControlType.EMPTY:
                    return presenter.FindResource("EmptyTemplate") as DataTemplate;
                default:
                    // An unhandled type still gets a template, so the item renders as a
                    // placeholder instead of failing. The log line names the type so that the
                    // missing case can be added above.
                    LogHelper.Instance.PrintToAppErrorLog("FieldControlTemplateSelector::SelectTemplate NOT SUPPORTED TYPE > FieldControlType: " + field.FieldControlType.ToString(), Interfaces.LogMsgType.INFO);
                    return presenter.FindResource("DummyTemplate") as DataTemplate;
            }
        }
    }
}
