/*
 * Maps an InterpolationMethod value to the matching MathNet.Numerics interpolation, built from the
 * given points and values. Any value not listed throws ArgumentOutOfRangeException instead of
 * falling back to a default method.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.Interpolation;
using TelnoRen.Model.Interfaces.Analysis;

namespace TelnoRen.Model.Analysis.Utils;

public static class AnalysisTools
{
    public static IInterpolation Interpolate(InterpolationMethod interpolation, IEnumerable<double> points, IEnumerable<double> values)
    {
        return interpolation switch
        {
            InterpolationMethod.Linear => MathNet.Numerics.Interpolate.Linear(points, values),
            InterpolationMethod.Akima => CubicSpline.InterpolateAkima(points, values),
            InterpolationMethod.Step => MathNet.Numerics.Interpolate.Step(points, values),
            InterpolationMethod.CubicSplineRobust => MathNet.Numerics.Interpolate.CubicSplineRobust(points, values),
            _ => throw new ArgumentOutOfRangeException(nameof(interpolation), interpolation, null),
        };
    }
}
