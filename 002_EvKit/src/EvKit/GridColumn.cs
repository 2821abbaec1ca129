/*
 * Supplies an attached MinWidth for GridViewColumn, with a default of 75. When the value is set on
 * a column, the column's width is clamped at once. A PropertyChanged handler then clamps it again
 * whenever ActualWidth changes, for example when the user drags the header narrower.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EvKit
{
public static class GridColumn
{
    /// <summary>
    /// The callback runs only when the effective value changes, so setting exactly 75 never
    /// installs the clamp. Any object other than a GridViewColumn is ignored.
    /// </summary>
    public static readonly DependencyProperty MinWidthProperty =
        DependencyProperty.RegisterAttached("MinWidth", typeof(Double), typeof(GridColumn), new PropertyMetadata(75D,
            (s, e) =>
            {
                GridViewColumn gridColumn = s as GridViewColumn;
                if (gridColumn != null)
                {
                    SetMinWidth(gridColumn);
                    ((INotifyPropertyChanged)gridColumn).PropertyChanged += (cs, ce) =>
                    {
                        if (ce.PropertyName == "ActualWidth")
                        {
                            SetMinWidth(gridColumn);
                        }
                    };
                }
            }));

    private static void SetMinWidth(GridViewColumn column)
    {
        Double min = (Double)column.GetValue(MinWidthProperty);
        // Example: with min 75, a column dragged to 40 is set back to 75, while a 120 column is
        // left alone.
        if (column.Width < min)
            column.Width = min;
    }
    public static Double GetMinWidth(DependencyObject obj)
    {
        return (Double)obj.GetValue(MinWidthProperty);
    }
    public static void SetMinWidth(DependencyObject obj, Double value)
    {
        obj.SetValue(MinWidthProperty, value);
    }
}
}
