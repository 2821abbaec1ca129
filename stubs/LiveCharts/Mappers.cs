// Stand-in for the LiveCharts library, which is not served here: the mapper configuration of
// LiveCharts.Configurations that tells a series how to read X, Y and the fill of its values.
// The stand-in draws nothing, so a mapper only holds its functions.
using System;

namespace LiveCharts.Configurations
{
    public static class Mappers
    {
        /// <summary>A new mapper for values of type T on an X/Y chart.</summary>
        public static CartesianMapper<T> Xy<T>() => new CartesianMapper<T>();
    }

    public class CartesianMapper<T>
    {
        internal Func<T, double> XValue { get; private set; }

        internal Func<T, double> YValue { get; private set; }

        /// <summary>The fill of a value, from the value and its index in the series.</summary>
        internal Func<T, int, object> FillValue { get; private set; }

        public CartesianMapper<T> X(Func<T, double> value)
        {
            XValue = value;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> value)
        {
            YValue = value;
            return this;
        }

        public CartesianMapper<T> Fill(Func<T, int, object> fill)
        {
            FillValue = fill;
            return this;
        }
    }
}
