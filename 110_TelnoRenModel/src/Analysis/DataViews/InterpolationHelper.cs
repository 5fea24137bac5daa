/*
 * Evaluates first and second derivatives of MathNet.Numerics interpolations at given times. The 3D
 * forms treat three separate interpolations as the x, y and z components and pack the results into
 * Vector3 values. The list overloads fill their outputs in the order of the input times, one entry
 * per time, and give empty lists when there are no times.
 */
using MelraLin.Utils.Types;
using MathNet.Numerics.Interpolation;
using System.Collections.Generic;

namespace TelnoRen.Model.Analysis.DataViews
{
    public static class InterpolationHelper
    {
        public static void Differentiate3D(IInterpolation x, IInterpolation y, IInterpolation z, double t,
            out Vector3 first, out Vector3 second)
        {
            first = new Vector3(x.Differentiate(t), y.Differentiate(t), z.Differentiate(t));
            second = new Vector3(x.Differentiate2(t), y.Differentiate2(t), z.Differentiate2(t));
        }

        public static void Differentiate3D(IInterpolation x, IInterpolation y, IInterpolation z,
            IEnumerable<double> t, out IList<Vector3> first, out IList<Vector3> second)
        {
            first = new List<Vector3>();
            second = new List<Vector3>();

            foreach (var v in t)
            {
                Differentiate3D(x, y, z, v, out Vector3 f, out Vector3 s);
                first.Add(f);
                second.Add(s);
            }
        }

        public static void Differentiate1D(IInterpolation x, IEnumerable<double> time,
            out IList<double> first, out IList<double> second)
        {
            first = new List<double>();
            second = new List<double>();

            foreach (var v in time)
            {
                first.Add(x.Differentiate(v));
                second.Add(x.Differentiate2(v));
            }
        }
    }
}
