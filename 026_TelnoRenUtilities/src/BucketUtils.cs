/*
 * Groups values into fixed-width buckets centred on multiples of the bucket size. The index comes
 * from rounding value / bucketSize, and the range helper maps an index back to its centre and
 * edges.
 */
namespace TelnoRen.Utilities;

public static class BucketUtils
{
    public static Dictionary<int, List<TElement>> GroupIntoBucketsBy<TElement>(
        this IEnumerable<TElement> collection,
        Func<TElement, long> func,
        long bucketSize)
    {
        Dictionary<int, List<TElement>> result = [];
        foreach (TElement element in collection)
        {
            GetCenteredBucketIndex(func(element), bucketSize, out int bucketIndex);

            if (!result.TryGetValue(bucketIndex, out List<TElement>? list))
            {
                list = [];
                result[bucketIndex] = list;
            }

            list.Add(element);
        }

        return result;
    }

    public static void GetCenteredBucketIndex(
        long value,
        long bucketSize,
        out int bucketIndex)
    {
        // Midpoints round away from zero: with size 100, 149 gives 1, 150 gives 2 and -150 gives
        // -2.
        bucketIndex = (int)System.Math.Round((double)value / bucketSize, MidpointRounding.AwayFromZero);
    }

    public static void GetCenteredBucketRange(
        int bucketIndex,
        long bucketSize,
        out long startValue,
        out long midValue,
        out long endValue)
    {
        midValue = bucketIndex * bucketSize;

        double half = bucketSize / 2.0;

        // Convert.ToInt64 rounds halves to even: size 5 and index 1 give mid 5, start 2 (from 2.5)
        // and end 8 (from 7.5).
        startValue = Convert.ToInt64(midValue - half);
        endValue = Convert.ToInt64(midValue + half);
    }
}
