// Stand-in for the LiveCharts library, which is not served here: the X/Y chart control of
// LiveCharts.Wpf. It is a plain stand-in for a chart renderer: it holds its Series, places each
// one over its whole area (so that positions can be taken relative to a series) and converts
// positions to chart values, but draws nothing.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LiveCharts.Defaults;

namespace LiveCharts.Wpf
{
    public class CartesianChart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart),
                new PropertyMetadata(null, (d, e) => ((CartesianChart)d).OnSeriesChanged((SeriesCollection)e.OldValue, (SeriesCollection)e.NewValue)));

        private readonly Grid area = new Grid();

        public CartesianChart()
        {
            // A transparent background lets the whole chart take mouse input.
            Background = Brushes.Transparent;
            Content = area;
            Series = new SeriesCollection();
        }

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>
        /// Converts a position in the chart (pixels from its top left corner) to chart values.
        /// The chart has one X and one Y axis, each spanning the values its series hold, with Y
        /// growing upwards; axisX and axisY name those axes (0).
        /// </summary>
        public Point ConvertToChartValues(Point screenPoint, int axisX = 0, int axisY = 0)
        {
            List<ObservablePoint> points = (Series ?? new SeriesCollection())
                .SelectMany(s => s.Values?.OfType<ObservablePoint>() ?? Enumerable.Empty<ObservablePoint>()).ToList();
            if (points.Count == 0 || ActualWidth <= 0 || ActualHeight <= 0) return screenPoint;
            double minX = points.Min(p => p.X), maxX = points.Max(p => p.X);
            double minY = points.Min(p => p.Y), maxY = points.Max(p => p.Y);
            return new Point(minX + screenPoint.X / ActualWidth * (maxX - minX),
                maxY - screenPoint.Y / ActualHeight * (maxY - minY));
        }

        private void OnSeriesChanged(SeriesCollection oldSeries, SeriesCollection newSeries)
        {
            if (oldSeries != null) oldSeries.CollectionChanged -= Series_CollectionChanged;
            if (newSeries != null) newSeries.CollectionChanged += Series_CollectionChanged;
            PlaceSeries();
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => PlaceSeries();

        private void PlaceSeries()
        {
            area.Children.Clear();
            foreach (Series series in Series ?? new SeriesCollection())
            {
                (VisualTreeHelper.GetParent(series) as Panel)?.Children.Remove(series);
                area.Children.Add(series);
            }
        }
    }
}
