/*
 * Immutable holders for a pair of bounds, and for bounds plus a step, of any type; values are set
 * once in the constructor and only read afterwards.
 */
namespace TelnoRen.Common
{
    public class MinMaxValue<T>
    {
        private readonly T _min;
        private readonly T _max;

        public MinMaxValue(T min, T max)
        {
            _min = min;
            _max = max;
        }


        public T Min
        {
            get { return _min; }
        }

        public T Max
        {
            get { return _max; }
        }
    }

    /// <summary>
    /// Like MinMaxValue but with a step Inc; the constructor stores all three values as given,
    /// without comparing them to each other.
    /// </summary>
    public class MinMaxIncValue<T>
    {
        private readonly T _min;
        private readonly T _max;
        private readonly T _inc;

        public MinMaxIncValue(T min, T max, T inc)
        {
            _min = min;
            _max = max;
            _inc = inc;
        }


        public T Min
        {
            get { return _min; }
        }

        public T Max
        {
            get { return _max; }
        }

        public T Inc
        {
            get { return _inc; }
        }
    }
}
