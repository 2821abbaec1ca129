using LiveCharts.Defaults;

namespace PWMTabViews
{
	/// <summary>
	/// A chart point of the motor view that carries the name and description shown for it.
	/// </summary>
	public class PWMPoint : ObservablePoint
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
