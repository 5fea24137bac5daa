using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Utils.Math {
    /// <summary>
    /// Peirce's criterion: removes the observations whose deviation from the mean is too unlikely
    /// for the sample size (after Ross, 2003). Fewer than three values are returned as they are.
    /// </summary>
    public static class PeircesCriterionExtensions {
        public static IEnumerable<double> PeircesCriterion(this IEnumerable<double> values) {
            if (values == null) throw new ArgumentNullException(nameof(values));

            var data = values.ToList();
            int count = data.Count;
            if (count < 3) {
                return data;
            }

            double mean = data.Average();
            double std = System.Math.Sqrt(data.Sum(v => (v - mean) * (v - mean)) / (count - 1));
            if (std == 0) {
                return data;
            }

            // Start by doubting one observation; while the criterion rejects at least as many as
            // doubted, doubt one more and test again.
            int rejected = 0;
            double maxDeviation = double.PositiveInfinity;
            for (int doubtful = 1; doubtful < count; ++doubtful) {
                double x2 = RatioSquared(count, doubtful);
                double limit = System.Math.Sqrt(x2) * std;
                int reject = data.Count(v => System.Math.Abs(v - mean) > limit);
                if (reject < doubtful) {
                    break;
                }
                rejected = reject;
                maxDeviation = limit;
            }

            return rejected == 0 ? data : data.Where(v => System.Math.Abs(v - mean) <= maxDeviation).ToList();
        }

        /// <summary>
        /// The squared ratio of the largest allowed deviation to the standard deviation, for count
        /// observations of which doubtful are in doubt and one unknown (the mean).
        /// </summary>
        private static double RatioSquared(int count, int doubtful) {
            const int unknowns = 1;
            double n = count;
            double q = System.Math.Pow(doubtful, doubtful / n) * System.Math.Pow(n - doubtful, (n - doubtful) / n) / n;
            double rNew = 1.0;
            double rOld = 0.0;
            double x2 = 0.0;
            int iterations = 0;
            while (System.Math.Abs(rNew - rOld) > n * 2.0e-16 && iterations++ < 1000) {
                double lDiv = System.Math.Pow(rNew, doubtful);
                if (lDiv == 0) lDiv = 1.0e-6;
                double lambda = System.Math.Pow(System.Math.Pow(q, n) / lDiv, 1.0 / (n - doubtful));
                x2 = 1.0 + ((n - unknowns - doubtful) / doubtful * (1.0 - (lambda * lambda)));
                if (x2 < 0) {
                    x2 = 0.0;
                    rOld = rNew;
                } else {
                    rOld = rNew;
                    rNew = System.Math.Exp((x2 - 1) / 2.0) * MathNet.Numerics.SpecialFunctions.Erfc(System.Math.Sqrt(x2) / System.Math.Sqrt(2.0));
                }
            }
            return x2;
        }
    }
}
