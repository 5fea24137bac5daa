/*
 * Checks whether domain-model and WPF 3D points can be used for drawing. A position is valid when
 * every coordinate is finite and below 1e6 in magnitude. A vector also needs its endpoints more
 * than 1e-6 apart, tested as a squared length above 1e-12. The two overload pairs apply the same
 * rules to the two point types.
 */
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.ForceVectors;

public static class GeometryUtils
{
    /// <summary>
    /// The bound is strict, so a coordinate of exactly 1e6 fails.
    /// </summary>
    private const double MaxValidValue = 1e6;
    private const double MinValidLengthSquared = 1e-12;

    public static bool IsValidPosition(Point3D point)
    {
        return IsFinite(point.X) && IsFinite(point.Y) && IsFinite(point.Z) &&
               Math.Abs(point.X) < MaxValidValue && Math.Abs(point.Y) < MaxValidValue &&
               Math.Abs(point.Z) < MaxValidValue;
    }
    
    public static bool IsValidPosition(System.Windows.Media.Media3D.Point3D point)
    {
        return IsFinite(point.X) && IsFinite(point.Y) && IsFinite(point.Z) &&
               Math.Abs(point.X) < MaxValidValue && Math.Abs(point.Y) < MaxValidValue &&
               Math.Abs(point.Z) < MaxValidValue;
    }

    public static bool IsValidVector(Point3D startPoint, Point3D endPoint)
    {
        if (!IsValidPosition(startPoint) || !IsValidPosition(endPoint))
            return false;

        var direction = endPoint - startPoint;

        // Comparing squared length avoids a square root. Endpoints 1e-7 apart give 1e-14 and are
        // rejected; endpoints 1e-5 apart give 1e-10 and are accepted.
        var lengthSquared = direction.X * direction.X + direction.Y * direction.Y + direction.Z * direction.Z;
        return lengthSquared > MinValidLengthSquared;
    }
    
    public static bool IsValidVector(System.Windows.Media.Media3D.Point3D startPoint, System.Windows.Media.Media3D.Point3D endPoint)
    {
        if (!IsValidPosition(startPoint) || !IsValidPosition(endPoint))
            return false;

        var direction = endPoint - startPoint;

        var lengthSquared = direction.X * direction.X + direction.Y * direction.Y + direction.Z * direction.Z;
        return lengthSquared > MinValidLengthSquared;
    }

    private static bool IsFinite(double value)
    {
        // Rejects NaN and both infinities.
        return !double.IsNaN(value) && !double.IsInfinity(value);
    }
}
