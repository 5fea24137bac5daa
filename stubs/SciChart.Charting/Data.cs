// Stand-in for SciChart: data-side types (ranges, value lists, resampled point series) the chart code computes with.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Charting.Numerics.CoordinateCalculators;

namespace SciChart.Data.Model
{
    /// <summary>A range of values on an axis.</summary>
    public interface IRange
    {
        /// <summary>True when both bounds are real numbers and Min is not above Max.</summary>
        bool IsDefined { get; }

        /// <summary>Lower bound (boxed in the range's own value type).</summary>
        IComparable Min { get; set; }

        /// <summary>Upper bound (boxed in the range's own value type).</summary>
        IComparable Max { get; set; }
    }

    public class DoubleRange : IRange
    {
        public DoubleRange()
            : this(double.NaN, double.NaN)
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        public bool IsDefined => !double.IsNaN(Min) && !double.IsNaN(Max) && !double.IsInfinity(Min) && !double.IsInfinity(Max) && Min <= Max;

        IComparable IRange.Min { get => Min; set => Min = Convert.ToDouble(value); }

        IComparable IRange.Max { get => Max; set => Max = Convert.ToDouble(value); }
    }

    /// <summary>An inclusive range of point indexes.</summary>
    public class IndexRange
    {
        public IndexRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }

        public int Max { get; set; }
    }

    /// <summary>A read-only view of a list of values.</summary>
    public class Values<T> : IEnumerable<T>
    {
        private readonly IList<T> _items;

        public Values(IList<T> items)
        {
            _items = items ?? throw new ArgumentNullException(nameof(items));
        }

        public int Count => _items.Count;

        public T this[int index] => _items[index];

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The points of a data series as prepared for one draw.</summary>
    public interface IPointSeries
    {
        int Capacity { get; set; }

        int Count { get; set; }

        Values<int> Indexes { get; }

        Type OriginalXType { get; set; }

        Type OriginalYType { get; set; }

        DoubleRange XRange { get; set; }

        Values<double> XValues { get; }

        Values<double> YValues { get; }

        void ApplyYCalc(ICoordinateCalculator<double> yCalc);

        void Clear(bool releaseMemory = false);

        void Concat(IPointSeries other, bool fifoMode, double minX);

        DoubleRange GetXRange();

        DoubleRange GetYRange();
    }
}
