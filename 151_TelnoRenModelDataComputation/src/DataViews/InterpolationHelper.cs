/*
 * Evaluates MathNet interpolations to get first and second derivatives at given times, either for
 * one axis or for three axes combined into vectors. The list overloads loop over the times and
 * call the single-time overload, which calls the Differentiate extension once per axis. That
 * extension evaluates the slope and the curvature with two separate calls.
 */
using System.Collections.Generic;
using MathNet.Numerics.Interpolation;
using TelnoRen.Common;

namespace TelnoRen.Model.DataComputation.DataViews
{
    public static class InterpolationHelper
    {
        public static void Differentiate3D(IInterpolation dim1, IInterpolation dim2, IInterpolation dim3, double t, out Vector3 first, out Vector3 second)
        {
            double f1, s1, f2, s2, f3, s3;

            // All three axes are evaluated at the same t, so each axis's interpolation must cover
            // that time.
            dim1.Differentiate(t, out f1, out s1);
            dim2.Differentiate(t, out f2, out s2);
            dim3.Differentiate(t, out f3, out s3);

            // Components follow the argument order dim1, dim2, dim3, with slopes in one vector and
            // curvatures in the other.
            first = new Vector3(f1, f2, f3);
            second = new Vector3(s1, s2, s3);
        }

        public static void Differentiate3D(IInterpolation dim1, IInterpolation dim2, IInterpolation dim3, IEnumerable<double> t, out IList<Vector3> first, out IList<Vector3> second)
        {
            // Output has one entry per input time, in input order and keeping duplicates; an empty
            // sequence yields two empty lists.
            first = new List<Vector3>();
            second = new List<Vector3>();

            foreach (var time in t)
            {
                Vector3 f;
                Vector3 s;

                Differentiate3D(dim1, dim2, dim3, time, out f, out s);

                first.Add(f);
                second.Add(s);
            }
        }

        /// <summary>
        /// First and second derivative at t, the pair the old interpolation interface returned
        /// from one call.
        /// </summary>
        internal static void Differentiate(this IInterpolation method, double t, out double first, out double second)
        {
            first = method.Differentiate(t);
            second = method.Differentiate2(t);
        }

        public static void Differentiate1D(IInterpolation dim1, IEnumerable<double> time, out IList<double> first, out IList<double> second)
        {
            first = new List<double>();
            second = new List<double>();

            foreach (var t in time)
            {
                double dim1Differential;
                double dim1Differential2;

                dim1.Differentiate(t, out dim1Differential, out dim1Differential2);

                first.Add(dim1Differential);
                second.Add(dim1Differential2);
            }
        }
    }
}
