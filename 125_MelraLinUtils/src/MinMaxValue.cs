/*
 * Holds a fixed pair of bounds; nothing checks that Min ≤ Max.
 */
namespace MelraLin.Utils
{
    public class MinMaxValue<T>
    {
        public MinMaxValue(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; }

        public T Max { get; }
    }
}
