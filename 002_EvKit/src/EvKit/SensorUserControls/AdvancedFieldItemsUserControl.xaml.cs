/*
 * Handles keyboard and mouse input for the editable value text boxes of one sensor parameter,
 * whose DataContext is the SensorParameter being edited. Enter takes focus off the box and runs
 * the shared SensorViewModel's WriteNewValue command for that parameter. Arrow and page keys step
 * the number in the box, keeping its decimal or 0x-hex form. Mouse wheel turns over the list are
 * passed up to the parent element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using EvKit.SensorInfrastructure.Interfaces;
using EvKit.SensorInfrastructure.Logger;
using EvKit.ViewModel;

namespace EvKit.SensorUserControls
{
    /// <summary>
    /// Interaction logic for AdvancedFieldItemsUserControl.xaml
    /// </summary>
    public partial class AdvancedFieldItemsUserControl : UserControl
    {
        public AdvancedFieldItemsUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks the logical Parent first, then climbs the visual tree, and focuses the first
        /// focusable ancestor so the text box loses keyboard focus; if no ancestor is focusable,
        /// focus stays where it is.
        /// </summary>
        private void SetFocusToTextBoxParent(TextBox tb)
        {
            DependencyObject parent = tb.Parent;
            while (parent != null)
            {
                UIElement ui = parent as UIElement;
                if (ui != null && ui.Focusable)
                {
                    ui.Focus(); break;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SetFocusToTextBoxParent((TextBox)sender);
                // The view model comes from the SimpleIoc container, and the cast below throws
                // unless DataContext is a SensorParameter.
                SensorViewModel svm = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<SensorViewModel>();
                svm.WriteNewValue.Execute((EvKit.SensorInfrastructure.Models.SensorParameter) DataContext);
            }
        }

        /// <summary>
        /// 
        /// Load editable item with key up/down
        /// 
        /// </summary>
        /// ----------------------------------------------------------------------
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Next is the WPF name for Page Down, so the four keys are the arrows and the two
            // page keys.
            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.PageUp || e.Key == Key.Next)
            {
                string txt = ((TextBox)sender).Text;
                bool hex = false;
                int txtVal = 0;
                // Text with a 0x prefix (any case) is read as hex and anything else as decimal;
                // text that fails to parse or overflows returns at once and leaves the box
                // unchanged.
                if (txt.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    txt = txt.Substring(2);
                    hex = true;
                    try
                    {
                        txtVal = int.Parse(txt, System.Globalization.NumberStyles.HexNumber);
                    }
                    catch (System.OverflowException)
                    {
                        return;
                    }
                    catch (System.FormatException)
                    {
                        return;
                    }
                }
                else
                {
                    try
                    {
                        txtVal = Convert.ToInt32(txt);
                    }
                    catch (System.OverflowException)
                    {
                        return;
                    }
                    catch (System.FormatException)
                    {
                        return;
                    }
                }
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    // Arrows step by 1 and page keys by 10, with no range limit; for example
                    // "0x0F" with Page Up gives 15 + 10 = 25.
                    txtVal += (e.Key == Key.Up) ? 1 : -1;
                }
                else if (e.Key == Key.PageUp || e.Key == Key.Next)
                {
                    txtVal += (e.Key == Key.PageUp) ? 10 : -10;
                }
                if (hex)
                {
                    // X2 pads to at least two uppercase digits, so 25 becomes "0x19" and 5 becomes
                    // "0x05".
                    txt = String.Format("0x{0}", txtVal.ToString("X2"));
                }
                else
                {
                    txt = System.Convert.ToString(txtVal);
                }
                ((TextBox)sender).Text = txt;
                // Focus moves to an ancestor and then back, so the box keeps focus for further key
                // presses.
                SetFocusToTextBoxParent((TextBox)sender);
                ((TextBox)sender).Focus();
            }
            else
            {
                e.Handled = false;
            }
        }
        private void advFieldItemsLB_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!e.Handled)
                {
                    // The original event is marked handled and a copy is raised on the parent, so
                    // an enclosing scroll area scrolls instead of this list; a null parent throws
                    // and is logged at INFO level.
                    e.Handled = true;
                    var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    UIElement parent = ((Control)sender).Parent as UIElement;
                    parent.RaiseEvent(eventArg);
                }
            }
            catch (Exception x)
            {
                LogHelper.Instance.PrintToAppErrorLog("AdvancedFieldItemsUserControl::advFieldItemsLB_PreviewMouseWheel", x, LogMsgType.INFO);
            }
        }
    }
}
