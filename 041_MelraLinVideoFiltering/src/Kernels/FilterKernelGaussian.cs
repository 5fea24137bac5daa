namespace MelraLin.Video.Filtering.Kernels;

public static class FilterKernelGaussian
{
    /// <summary>
    /// Binomial weights of row N, normalised to sum 1 over the full mirrored kernel. expandBy
    /// widens the row by two per step, and reduceBy drops that many outer coefficients from each
    /// end. Example: taps=5 gives N=4, weights {6,4,1}/16 and offsets {0,1,2}.
    /// </summary>
    public static FilterKernel1D Gaussian(int taps, int expandBy = 0, int reduceBy = 0)
    {
        int N = taps - 1 + expandBy * 2;
        int numWeights = N + 1;
        int half = taps / 2;

        // An even count has no single centre coefficient.
        if ((numWeights & 1) == 0)
        {
            throw new ArgumentException("duped coefficients at center");
        }

        // Calculate sum of removed coefficients symmetrically
        long removedSum = 0;
        for (int k = 0; k < reduceBy; k++)
        {
            // Doubled because each dropped coefficient appears once on each side.
            removedSum += BinomialCofficient.Calculate(N, k) * 2;
        }

        // Calculate remaining weight sum
        double totalSum = Math.Pow(2, N) - removedSum;

        double[] weights = new double[half + 1];

        // Half-weights nominally come out sorted ascending.
        // The "sorted descending" is for writing things out in a logical order
        for (int k = 0; k < weights.Length; k++)
        {
            // Shifting k by reduceBy skips the dropped outer coefficients. The result is stored in
            // reverse so index 0 holds the centre, the largest value.
            weights[weights.Length - 1 - k] = BinomialCofficient.Calculate(N, k+reduceBy) / totalSum;
        }

        // Calculate offsets: sequential 0,1,2,3...
        double[] offsets = new double[half + 1];
        for (int k = 0; k < offsets.Length; k++)
        {
            offsets[k] = k;
        }

        return new FilterKernel1D(offsets, weights);
    }

    /// <summary>
    /// Merges neighbouring taps into one sample between them, relying on hardware linear filtering
    /// to halve the fetches. Example: w={6,4,1}/16 at {0,1,2} becomes w={6/16, 5/16} at {0, 1.2}.
    /// </summary>
    public static FilterKernel1D GaussianLinear(int taps, int expandBy = 0, int reduceBy = 0)
    {
        // Generate standard kernel
        FilterKernel1D kernel = Gaussian(taps, expandBy, reduceBy);
        double[] w = kernel.Weights;
        double[] o = kernel.Offsets;

        // Prepare Linear Output
        int numGroups = 1 + ((w.Length - 1) + 1) / 2;
        double[] linearW = new double[numGroups];
        double[] linearO = new double[numGroups];

        // Center Tap (Index 0)
        linearW[0] = w[0];
        linearO[0] = 0.0;

        // Pairs (Index 1 onwards)
        for (int i = 1; i < w.Length; i += 2)
        {
            int dstIdx = 1 + (i - 1) / 2;

            if (i + 1 < w.Length)
            {
                // Fuse adjacent weights
                double wSum = w[i] + w[i + 1];
                linearW[dstIdx] = wSum;

                double syOffset = (o[i] * w[i]) + (o[i + 1] * w[i + 1]);
                // Offset is the weight-averaged position of the pair
                linearO[dstIdx] = syOffset / wSum;
            }
            else
            {
                // An odd leftover tap is passed through unmerged.
                linearW[dstIdx] = w[i];
                linearO[dstIdx] = o[i];
            }
        }

        return new FilterKernel1D(linearO, linearW);
    }
}
