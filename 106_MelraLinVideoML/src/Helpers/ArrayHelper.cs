/*
 * Repeats an array n times back to back. For example, [a, b] with n = 3 gives [a, b, a, b, a, b].
 */
using MelraLin.Utils.Extensions;

namespace MelraLin.Video.ML.Helpers;

public static class ArrayHelper
{
    public static T[] ExpandArray<T>(T[] origArray, int n)
    {
        var origLength = origArray.Length;
        var newArray = new T[n * origLength];
        ExpandArray(origArray, newArray, n);
        return newArray;
    }

    public static void ExpandArray<T>(T[] origArray, T[] outputArray, int n)
    {
        var origLength = origArray.Length;

        var requiredLength = n * origLength;

        // The output length must equal n times the input length exactly. With n = 0 the output
        // must be empty, and no copy is made.
        if (outputArray.Length != requiredLength)
        {
            throw new ArgumentException("Output array has incorrect length", nameof(outputArray))
                .AddData(n).AddData(outputArray.Length);
        }

        for (var i = 0; i < n; i++)
        {
            Array.Copy(origArray, 0, outputArray, i * origLength, origLength);
        }
    }
}
