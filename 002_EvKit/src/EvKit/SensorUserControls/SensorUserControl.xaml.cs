/*
 * Handles keyboard focus and binding updates for the sensor view. Loading runs Init on the
 * SensorViewModel from SimpleIoc when its tab is selected. Each text edit is pushed straight to
 * its binding source. Enter, Up and Down move focus between list rows, their register items and
 * the text boxes inside them. DependencyObjectExtensions supplies the depth-first visual-tree
 * search that finds the first ListBoxItem inside a row.
 */
using EvKit.Properties;
using EvKit.SensorInfrastructure.Helpers;
using EvKit.SensorInfrastructure.Logger;
using EvKit.SensorInfrastructure.Values;
using EvKit.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using PropertyTools.DataAnnotations;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvKit.SensorInfrastructure.EventModels;
using EvKit.SensorInfrastructure.Interfaces;

namespace EvKit.SensorUserControls
{
    /// <summary>
    ///     Interaction logic for SensorUserControl.xaml
    /// </summary>
    public partial class SensorUserControl
    {

        private SensorViewModel myModel;
        #region Constructor

        public SensorUserControl()
        {
            InitializeComponent();
            // DataContext is read after InitializeComponent, so a DataContext set in the XAML is
            // already in place; if none is set yet, the cast yields null.
            myModel = (SensorViewModel)DataContext;
        }

        #endregion

        #region Methods

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Init runs on every Loaded event while the tab is selected, and WPF can raise Loaded
            // more than once for the same control.
            if (SimpleIoc.Default.GetInstance<SensorViewModel>().IsTabSelected)
                SimpleIoc.Default.GetInstance<SensorViewModel>().Init();
        }

        private void updateTextChanged(object sender, TextChangedEventArgs e)
        {
            // Calling UpdateSource on each keystroke writes the text to the bound property at
            // once, instead of waiting for the binding's own update trigger.
            var bindingExpression = (sender as TextBox).GetBindingExpression(TextBox.TextProperty);
            bindingExpression.UpdateSource();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {

                    // Only the box named pollingIntervalTB is checked. Empty text, whitespace or
                    // exactly "0" becomes Settings.Default.DefaultPollingInterval, while "00" does
                    // not match and is kept.
                    if (((TextBox)sender).Name.Equals("pollingIntervalTB"))
                    {
                        //set default Polling Interval if it is empty or zero
                        if (String.IsNullOrWhiteSpace(((TextBox)sender).Text.Trim()) || ((TextBox)sender).Text.Trim().Equals("0"))
                            ((TextBox)sender).Text = Settings.Default.DefaultPollingInterval.ToString();
                    }

                    // The search starts at the logical parent and then climbs visual parents,
                    // focusing the nearest focusable ancestor so the text box loses keyboard
                    // focus.
                    DependencyObject e2 = ((FrameworkElement)sender).Parent;

                    //moves the focus 
                    for (DependencyObject depObj = e2; depObj != null; depObj = VisualTreeHelper.GetParent(depObj))
                    {
                        UIElement element = depObj as UIElement;
                        if (element != null && element.Focusable)
                        {
                            element.Focus();
                            break;
                        }
                    }
                }

          }
            catch (Exception err)
            {
                // Any exception in the handler, such as a sender that is not a TextBox, is logged
                // here and not rethrown.
                LogHelper.Instance.PrintToAppErrorLog("SensorUserControl::TextBox_KeyDown", err, LogMsgType.ERROR);
            }
            
        }

        private void Adv_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The climb starts at TemplatedParent, the control whose template holds this box;
                // if the box is not inside a template, that is null and focus does not move.
                for (DependencyObject depObj = ((TextBox)sender).TemplatedParent; depObj != null; depObj = VisualTreeHelper.GetParent(depObj))
                {   
                    UIElement element = depObj as UIElement;
                    if (element != null && element.Focusable)
                    {
                        element.Focus();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the selection change as handled so it does not bubble further
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DynamicTable_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            e.Handled = true;
        }

        private void ListBoxItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //Set focus on to the first TextBox when the Listview is focused and Enter is pressed.
            if (e.Key == Key.Return || e.Key == Key.Up || e.Key == Key.Down)
            {
                // The handler stays attached to row items, so a sender that is not a ListViewItem
                // makes this cast throw.
                var listboxItem = (ListViewItem)sender;
                // The element examined is the one focused within this control's focus scope, which
                // may differ from the sender.
                var _focusedElement = FocusManager.GetFocusedElement(FocusManager.GetFocusScope(this));

                //if Enter key pressed
                if (e.Key == Key.Return)
                {
                    if (_focusedElement != null)
                    {
                        // The exact type match keeps a ListViewItem, which derives from
                        // ListBoxItem, out of this branch; it is handled by the next one.
                        if (_focusedElement.GetType() == typeof(ListBoxItem))
                        {
                            if (VisualTreeHelper.GetChildrenCount((ListBoxItem)_focusedElement) > 0)
                            {
                                // The loop descends first children while each node has exactly one
                                // child; for example, Border then Grid with three children stops
                                // at the Grid and scans those three.
                                for (DependencyObject depObj = VisualTreeHelper.GetChild((ListBoxItem)_focusedElement, 0); depObj != null;)
                                {
                                    int childDepObj = VisualTreeHelper.GetChildrenCount(depObj);
                                    if (childDepObj > 1)
                                    {
                                        for (int i = 0; i < childDepObj; i++)
                                        {
                                            DependencyObject iDepObj = VisualTreeHelper.GetChild(depObj, i);
                                            UIElement element = iDepObj as UIElement;
                                            // Only exact TextBox instances qualify; boxes of
                                            // derived types are skipped.
                                            if (element != null && element.Focusable && element.GetType() == typeof(TextBox))
                                            {
                                                var tb = (TextBox)element;
                                                if (tb.IsEnabled && tb.Visibility == Visibility.Visible)
                                                {
                                                    tb.Focus();
                                                    break;
                                                }
                                            }
                                        }
                                        // The outer walk ends after the first level with several
                                        // children, whether or not a text box took focus.
                                        break;
                                    }
                                    else
                                    {
                                        if (VisualTreeHelper.GetChildrenCount(depObj) > 0)
                                        {
                                            depObj = VisualTreeHelper.GetChild(depObj, 0);
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            // Enter counts as handled in this case even when no text box was
                            // focused.
                            e.Handled = true;
                        }
                        else if (_focusedElement.GetType() == typeof(ListViewItem))
                        {
                            if (VisualTreeHelper.GetChildrenCount((ListViewItem)_focusedElement) > 0)
                            {
                                DependencyObject genericDepObj = VisualTreeHelper.GetChild((ListViewItem)_focusedElement, 0);
                                if (genericDepObj != null)
                                {
                                    // Enter on a row moves focus to its first ListBoxItem, so a
                                    // second Enter then reaches the text box through the branch
                                    // above.
                                    DependencyObject regListBox = genericDepObj.FirstOrDefaultChild<ListBoxItem>();
                                    if (regListBox != null)
                                    {
                                        UIElement listBox = regListBox as UIElement;
                                        if (listBox != null && listBox.Focusable && listBox.GetType() == typeof(ListBoxItem))
                                        {
                                            listBox.Focus();
                                        }
                                    }
                                }
                            }
                            e.Handled = true;
                        }
                        else
                        {
                            // Enter from any other focused element is left unhandled for the
                            // normal key routing.
                            e.Handled = false;
                        }
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    //Set focus to the same item when Up or Down is pressed.
                    if (_focusedElement != null)
                    {
                        // Up or Down returns focus to the sender row unless a text box or a row
                        // already has it; Handled is not set, so the list still processes the key.
                        if (_focusedElement.GetType() != typeof(TextBox) && _focusedElement.GetType() != typeof(ListViewItem))
                        {
                            listboxItem.Focus();
                        }
                    }
                }
            }
            else
            {
                e.Handled = false;
            }
        }
        #endregion
    }


    /// <summary>
    /// Helpers for searching a WPF visual tree by element type.
    /// </summary>
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Gets the first descendant of type <typeparamref name="T"/> of the specified <paramref name="parent"/>.
        /// Returns <see langword="null"/> if none is found.
        /// </summary>
        public static T FirstOrDefaultChild<T>(this DependencyObject parent) where T : DependencyObject
        {

            // A null result means no descendant of type T exists; the parent itself is never
            // tested.
            if (FirstOrDefaultVisualChildWhere(parent, out T foundChild))
                return foundChild;

            return null;
        }

        private static bool FirstOrDefaultVisualChildWhere<T>(DependencyObject parent, out T foundChild)
            where T : DependencyObject
        {
            // Children are checked in order, and each child's whole subtree is searched before the
            // next sibling, so the first match in depth-first order wins.
            var count = VisualTreeHelper.GetChildrenCount(parent);

            for (var index = 0; index < count; index++)
            {
                var child = VisualTreeHelper.GetChild(parent, index);

                if (child is T childAsTypeT)
                {
                    foundChild = childAsTypeT;
                    return true;
                }

                // The recursive call sets foundChild on success; when a subtree has no match it
                // leaves it null and the loop goes on to the next sibling.
                if (FirstOrDefaultVisualChildWhere(child, out foundChild))
                {
                    return true;
                }
            }

            // Both a parent without children and a search without a match return false with a null
            // out value.
            foundChild = null;
            return false;
        }
    }
}
