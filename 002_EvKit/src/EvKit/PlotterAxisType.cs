/*
 * Plotter axis scaling choice: Linear, which is the default value, or Logarithmic.
 */
namespace EvKit
{
	public enum PlotterAxisType
    {
        Linear,
        Logarithmic,
    }
}
