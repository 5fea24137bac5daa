namespace MelraLin.Video.Filtering.Kernels;

public static class BinomialCofficient
{
    /// <summary>
    /// Calculates the binomial coefficient C(n, k).
    /// </summary>
    /// <param name="n">Total number of elements.</param>
    /// <param name="k">Number of elements to choose.</param>
    /// <returns>The binomial coefficient.</returns>
    public static long Calculate(long n, long k)
    {
        // k above n gives 0; a negative k is not checked and loops zero times, returning 1.
        if (k > n)
        {
            return 0;
        }
        if (n == k)
        {
            return 1;
        }
        // Uses symmetry C(n, k) = C(n, n-k) so the loop runs at most n/2 times.
        if (k > n - k)
        {
            k = n - k;
        }
        long result = 1;
        for (long i = 1; i <= k; i++)
        {
            // Multiplying before dividing keeps each step exact: after step i the result is C(n,
            // i) for the original n, so the division has no remainder. The product can overflow
            // long for large n.
            result *= n--;
            result /= i;
        }
        return result;
    }

    /// <summary>
    /// Generates a row of binomial coefficients for the specified n.
    /// Example: n=4 gives [C(4,0), C(4,1), C(4,2), C(4,3), C(4,4)] = [1, 4, 6, 4, 1]
    /// </summary>
    /// <param name="n">The n value for which to generate coefficients.</param>
    /// <returns>An array of binomial coefficients.</returns>
    public static long[] CalculateRow(int n)
    {
        // The row has n + 1 entries, from k = 0 to k = n.
        int rowLength = n + 1;
        long[] result = new long[rowLength];
        for (int k = 0; k < rowLength; k++)
        {
            result[k] = Calculate(n, k);
        }
        return result;
    }
}
