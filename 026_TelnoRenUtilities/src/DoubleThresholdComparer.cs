/*
 * Treats doubles as equal when they differ by strictly less than the threshold; with 0.5, 1.0
 * matches 1.4 but not 1.5. Hashing throws, so grouping is ruled out.
 */
namespace TelnoRen.Utilities;

public sealed class DoubleThresholdComparer : IEqualityComparer<double>
{
    private readonly double _threshold;

    public DoubleThresholdComparer(double threshold)
    {
        _threshold = threshold;
    }

    public bool Equals(double x, double y)
    {
        return System.Math.Abs(x - y) < _threshold;
    }

    public int GetHashCode(double f)
    {
        throw new NotImplementedException(
            "Unable to generate a hash code for thresholds, do not use this for grouping");
    }
}
