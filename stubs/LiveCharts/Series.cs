// Stand-in for the LiveCharts library, which is not served here: the WPF series of LiveCharts.Wpf
// that EvKit's motor (PWM) view model builds. It is a plain stand-in for a chart renderer: a
// series holds its values and its look, and a chart places it over its whole area, but nothing is
// drawn.
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register(nameof(Values), typeof(IList), typeof(Series));

        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(Series));

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(Series));

        /// <summary>The values shown, e.g. a ChartValues of ObservablePoint.</summary>
        public IList Values
        {
            get => (IList)GetValue(ValuesProperty);
            set => SetValue(ValuesProperty, value);
        }

        public Brush Fill
        {
            get => (Brush)GetValue(FillProperty);
            set => SetValue(FillProperty, value);
        }

        public Brush Stroke
        {
            get => (Brush)GetValue(StrokeProperty);
            set => SetValue(StrokeProperty, value);
        }

        /// <summary>The shape drawn at each value.</summary>
        public Geometry PointGeometry { get; set; }

        /// <summary>How the values are read, e.g. a CartesianMapper.</summary>
        public object Configuration { get; set; }
    }

    /// <summary>Values joined by a line.</summary>
    public class LineSeries : Series
    {
        /// <summary>0 gives straight segments, 1 the smoothest curve.</summary>
        public double LineSmoothness { get; set; }
    }

    /// <summary>Values shown as separate points.</summary>
    public class ScatterSeries : Series
    {
    }

    /// <summary>Point shapes in a unit square.</summary>
    public static class DefaultGeometries
    {
        public static Geometry Circle { get; } = Shape("M 0,0.5 A 0.5,0.5 0 1 1 1,0.5 A 0.5,0.5 0 1 1 0,0.5 Z");

        public static Geometry Square { get; } = Shape("M 0,0 H 1 V 1 H 0 Z");

        public static Geometry Triangle { get; } = Shape("M 0.5,0 L 1,1 H 0 Z");

        public static Geometry Diamond { get; } = Shape("M 0.5,0 L 1,0.5 L 0.5,1 L 0,0.5 Z");

        private static Geometry Shape(string data)
        {
            Geometry geometry = Geometry.Parse(data);
            geometry.Freeze();
            return geometry;
        }
    }
}
