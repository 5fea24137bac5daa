/*
 * Maps an InterpolationMethod value to the matching Math.NET interpolation built from parallel
 * point and value sequences. Both sequences go straight to Math.NET, so its own input rules apply.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.Interpolation;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis
{
    public static class AnalysisTools
    {
        public static IInterpolation Interpolate(InterpolationMethod interpolation,
            IEnumerable<double> points,
            IEnumerable<double> values)
        {
            switch (interpolation)
            {
                case InterpolationMethod.Linear:
                    return MathNet.Numerics.Interpolate.Linear(points, values);

                case InterpolationMethod.Akima:
                    return CubicSpline.InterpolateAkima(points, values);

                case InterpolationMethod.Step:
                    return MathNet.Numerics.Interpolate.Step(points, values);

                case InterpolationMethod.Robust:
                    return MathNet.Numerics.Interpolate.CubicSplineRobust(points, values);
                // Any enum value without a case throws, with the value carried in the exception.
                default:
                    throw new ArgumentOutOfRangeException(nameof(interpolation), interpolation, null);
            }
        }
    }
}
