/*
 * Holds three read-only values of one type, Min, Max and Inc, which the constructor sets once and
 * which never change.
 */
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Threading.Tasks;

namespace MelraLin.Utils
{
    public class MinMaxIncValue<T>
    {
        public MinMaxIncValue(T min, T max, T inc)
        {
            Min = min;
            Max = max;
            Inc = inc;
        }

        public T Min { get; }

        public T Max { get; }
        public T Inc { get; }
    }
}
