/*
 * Sequence helpers: null-aware equality, splitting into lists at elements that match a predicate,
 * pairing items with their position, stepping to the next enum value, and a comparer that matches
 * sequences element by element.
 */
using System.Collections;

namespace TelnoRen.Utilities;

public static class EnumerableExtensions
{
    /// <summary>
    /// A SequenceEqual version that will null check before calling.
    /// </summary>
    public static bool NullRespectingSequenceEqual<T>(
        this IEnumerable<T>? first,
        IEnumerable<T>? second)
    {
        if (first == null && second == null)
            return true;
        
        if (first == null || second == null)
            return false;

        return first.SequenceEqual(second);
    }

     /// <summary>
     /// Each matching element closes the current list: [1,0,2,0,3] split after 0 gives [1,0],
     /// [2,0], [3]; the empty list opened by a trailing match is dropped by the Where.
     /// </summary>
     public static IEnumerable<List<T>> SplitAfter<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source
           .Aggregate(
              Enumerable.Repeat(new List<T>(), 1),
              (list, value) => {
                 list.Last().Add(value);
                 return predicate(value) ? list.Concat(Enumerable.Repeat(new List<T>(), 1)) : list;
              })
           .Where(list => list.Count > 0);
        }

        /// <summary>
        /// A matching element opens a new list: [1,0,2,0,3] gives [1], [0,2], [0,3]; a match at the
        /// start leaves an empty first list, which is dropped.
        /// </summary>
        public static IEnumerable<List<T>> SplitBefore<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source
           .Aggregate(
              Enumerable.Repeat(new List<T>(), 1),
              (list, value) => {
                 if (predicate(value)) {
                    list = list.Concat(Enumerable.Repeat(new List<T>(), 1));
                 }
                 list.Last().Add(value);
                 return list;
              })
           .Where(list => list.Count > 0);
        }

        /// <summary>
        /// Matches act only as separators and are discarded: [1,0,2,0,3] gives [1], [2], [3];
        /// adjacent matches leave no empty lists.
        /// </summary>
        public static IEnumerable<List<T>> SplitDiscard<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return source
           .Aggregate(
              Enumerable.Repeat(new List<T>(), 1),
              (list, value) => { 
                 if (predicate(value)) { list = list.Concat(Enumerable.Repeat(new List<T>(), 1)); } 
                 else                  { list.Last().Add(value); }
                 return list;
              })
           .Where(list => list.Count > 0);
        }
    
    public static IEnumerable<(T Item, int Index)> WithIndex<T>(this IEnumerable<T> self) => self.Select((item, index) => (item, index));

    /// <summary>
    /// Returns the value after src in Enum.GetValues order, wrapping from the last value back to
    /// the first.
    /// </summary>
    public static T Next< T >( this T src ) where T : Enum
    {
        if (!typeof(T).IsEnum) throw new ArgumentException($"Argument {typeof(T).FullName} is not an Enum");

        var arr = (T[])Enum.GetValues(src.GetType());
        var j = Array.IndexOf(arr, src) + 1;
        return (arr.Length == j) ? arr[0] : arr[j];            
    }
}

/// <summary>
/// Equals is false whenever either side is null, even both; GetHashCode folds element hashes in
/// order, with nulls as 0, so [1,2] hashes to (17*23+1)*23+2 = 9018.
/// </summary>
public sealed class EnumerableSequenceEqualsComparer<Y, T> : IEqualityComparer<Y>
    where Y : IEnumerable<T>
{
    public bool Equals(Y x, Y y)
    {
        if (y != null && x != null && x.SequenceEqual(y))
            return true;

        return false;
    }

    public int GetHashCode(Y obj)
    {
        var caster = (IEnumerable)obj;
        if (caster == null)
            return obj.GetHashCode();

        return caster.Cast<object>().Select(e => e?.GetHashCode() ?? 0).Aggregate(17, (a, b) => a * 23 + b);
    }
}
