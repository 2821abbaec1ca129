// Stand-in for the LiveCharts library, which is not served here: the observable X/Y point of
// LiveCharts.Defaults that EvKit's motor (PWM) view model plots.
using System.ComponentModel;

namespace LiveCharts.Defaults
{
    public class ObservablePoint : INotifyPropertyChanged
    {
        private double x;
        private double y;

        public ObservablePoint()
        {
        }

        public ObservablePoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public double X
        {
            get => x;
            set { x = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X))); }
        }

        public double Y
        {
            get => y;
            set { y = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y))); }
        }
    }
}
