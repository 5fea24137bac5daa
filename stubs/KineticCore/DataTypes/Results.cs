// Stand-in for KineticCore: the result records the algorithms return. Result is boxed (int or float);
// Component is the per-sample series, Index/Start/End are sample indexes into it.
namespace KineticCore.DataTypes
{
    public class BaseResults
    {
        public BaseResults(object result)
        {
            Result = result;
        }

        public object Result { get; }
    }

    /// <summary>A float result read straight as a number (phase values of the swing model).</summary>
    public class ValueResults : BaseResults
    {
        public ValueResults(float result, float[] component, int index)
            : base(result)
        {
            Component = component;
            Index = index;
        }

        public new float Result => (float)base.Result;
        public float[] Component { get; }
        public int Index { get; }
    }

    public class RangeResults : BaseResults
    {
        public RangeResults(object result, float[] component, int start, int end)
            : base(result)
        {
            Component = component;
            Start = start;
            End = end;
        }

        public float[] Component { get; }
        public int Start { get; }
        public int End { get; }
    }

    public class RatioResults : BaseResults
    {
        public RatioResults(object result, BaseResults numerator, BaseResults denominator)
            : base(result)
        {
            Numerator = numerator;
            Denominator = denominator;
        }

        public BaseResults Numerator { get; }
        public BaseResults Denominator { get; }
    }
}
