using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvKit.ViewModel;
using LiveCharts;
using LiveCharts.Wpf;

namespace PWMTabViews
{
    /// <summary>
    /// Interaction logic for PWMTabView.xaml: the motor view, bound to the Locator's PWMViewModel.
    /// </summary>
    public partial class PWMTabView : UserControl
    {
        public PWMTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A click on a chart picks the point to drag: the click position, in chart values relative
        /// to the Y-point series (Series[2]), goes to DataClickCommand, which takes the closest point.
        /// </summary>
        private void Chart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CartesianChart chart = (CartesianChart)sender;
            Point value = chart.ConvertToChartValues(e.GetPosition(chart.Series[2]));
            ((PWMViewModel)DataContext).DataClickCommand.Execute(new ChartPoint { X = value.X, Y = value.Y, ChartView = chart });
            Focus();
        }
    }
}
