// Stand-in for MathNet.Filtering: FIR low-pass design (windowed sinc) and the online FIR filter that applies it.
using System;

namespace MathNet.Filtering.FIR
{
    public static class FirCoefficients
    {
        /// <summary>
        /// Low-pass FIR coefficients of order 2*halforder+1 for <paramref name="cutoff"/> Hz at <paramref name="samplingRate"/> Hz:
        /// the ideal sinc response shaped by a Hamming window, scaled so that the gain at 0 Hz is <paramref name="dcGain"/>.
        /// </summary>
        public static double[] LowPass(double samplingRate, double cutoff, double dcGain = 1.0, int halforder = 0)
        {
            if (samplingRate <= 0) throw new ArgumentOutOfRangeException(nameof(samplingRate));
            if (halforder < 0) throw new ArgumentOutOfRangeException(nameof(halforder));
            var nu = 2.0 * cutoff / samplingRate; // cutoff as a fraction of the Nyquist frequency
            var order = 2 * halforder + 1;
            var c = new double[order];
            double sum = 0;
            for (var i = 0; i < order; i++)
            {
                var n = i - halforder;
                var ideal = n == 0 ? nu : Math.Sin(Math.PI * nu * n) / (Math.PI * n);
                var window = order == 1 ? 1.0 : 0.54 - 0.46 * Math.Cos(2 * Math.PI * i / (order - 1));
                c[i] = ideal * window;
                sum += c[i];
            }
            if (sum != 0)
                for (var i = 0; i < order; i++)
                    c[i] *= dcGain / sum;
            return c;
        }
    }
}
