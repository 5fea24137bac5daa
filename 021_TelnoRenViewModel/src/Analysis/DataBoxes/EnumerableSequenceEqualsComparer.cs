/*
 * Compares enumerables by their elements in order, and hashes them by folding the element hashes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.ViewModel.Analysis.DataBoxes
{
    public class EnumerableSequenceEqualsComparer<Y, T> : IEqualityComparer<Y> where Y : IEnumerable<T>
    {
        public bool Equals(Y x, Y y)
        {
            // Any null argument, even both null, makes the result false.
            if (y != null && x != null && x.SequenceEqual(y))
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(Y obj)
        {
            var enumerable = (IEnumerable) obj;

            // Null elements hash as 0; elements with hashes 1 then 2 give 23*(23*17+1)+2 = 9018.
            return enumerable == null
                ? obj.GetHashCode()
                : enumerable
                    .Cast<object>()
                    .Select(e => e?.GetHashCode() ?? 0)
                    .Aggregate(17, (a, b) => 23*a + b);
        }
    }
}
