// Stand-in for the LiveCharts library, which is not served here: the value and series
// collections and the chart point that EvKit's motor (PWM) view model uses.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LiveCharts.Wpf;

namespace LiveCharts
{
    /// <summary>The values a series shows, in order; changes are observable.</summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
        public ChartValues()
        {
        }

        public ChartValues(IEnumerable<T> values) : base(values)
        {
        }
    }

    /// <summary>The series a chart shows, in order.</summary>
    public class SeriesCollection : ObservableCollection<Series>
    {
    }

    /// <summary>A point of a chart, in chart values.</summary>
    public class ChartPoint
    {
        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>The chart the point belongs to.</summary>
        public CartesianChart ChartView { get; set; }
    }
}
