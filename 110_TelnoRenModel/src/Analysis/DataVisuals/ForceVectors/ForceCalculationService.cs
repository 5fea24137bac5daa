using MelraLin.MotionCatalyst.DomainModel.Collect.ForcePlate;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.DataViews;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;

namespace TelnoRen.Model.Analysis.DataVisuals.ForceVectors;

/// <summary>
/// Service responsible for calculating 3D force vector positions and magnitudes from force sample data.
/// This service handles coordinate transformations, scaling, and 3D vector calculations from raw force samples.
/// </summary>
internal sealed class ForceCalculationService
{
    /// <summary>
    /// Scale from force to display length: 1000 N draws an arrow 1 unit long, so a 700 N vertical
    /// load gives a 0.7-unit arrow.
    /// </summary>
    private const int NewtonsPerMeter = 1000;
    /// <summary>
    /// A vertical force below this magnitude (but not effectively zero) is treated as noise and
    /// yields no arrow.
    /// </summary>
    private const int MinimumVerticalForceNewton = 10;

    /// <summary>
    /// Calculates complete force vector data from combined force sample.
    /// </summary>
    /// <param name="force">Combined force sample in Newtons</param>
    /// <param name="cop">Center of pressure data</param>
    /// <param name="showDecomposition">Whether to include axis-decomposed component vectors</param>
    /// <param name="forceVectorsEnabled">Whether force vectors are enabled in preferences</param>
    /// <returns>Complete force vector data including magnitude, main vector positions, per-foot positions, and decomposition</returns>
    public ForceVectorData CalculateComplete(ForceSample force, CopSample cop, bool showDecomposition, bool forceVectorsEnabled = true)
    {
        // No per-foot samples are given, so the result holds only the main vector, decomposition
        // and shares, with per-foot positions left null.
        return CalculateComplete(force, null, null, cop, showDecomposition, forceVectorsEnabled);
    }

    /// <summary>
    /// Calculates complete force vector data from dual-foot force samples.
    /// </summary>
    /// <param name="dualForce">Synchronized dual force sample in Newtons</param>
    /// <param name="cop">Center of pressure data</param>
    /// <param name="isLeftHanded">Whether the player is left-handed</param>
    /// <param name="showDecomposition">Whether to include axis-decomposed component vectors</param>
    /// <param name="forceVectorsEnabled">Whether force vectors are enabled in preferences</param>
    /// <returns>Complete force vector data including magnitude, main vector positions, per-foot positions, and decomposition</returns>
    public ForceVectorData CalculateComplete(SynchronizedDualForceSample dualForce, CopSample cop, bool isLeftHanded, bool showDecomposition, bool forceVectorsEnabled = true)
    {
        // For left-handed players the plates are swapped, so the foot reaching
        // CalculatePerFootVectors as "front" (drawn at the left foot centre) is the player's lead
        // foot.
        var front = isLeftHanded ? dualForce.Back : dualForce.Front;
        var back = isLeftHanded ? dualForce.Front : dualForce.Back;
        return CalculateComplete(null, front, back, cop, showDecomposition, forceVectorsEnabled);
    }

    /// <summary>
    /// Calculates complete force vector data from N pressure sensor array data.
    /// </summary>
    /// <param name="nForce">N synchronized force sample representing pressure sensor array in Newtons</param>
    /// <param name="cop">Center of pressure data</param>
    /// <param name="showDecomposition">Whether to include axis-decomposed component vectors</param>
    /// <param name="forceVectorsEnabled">Whether force vectors are enabled in preferences</param>
    /// <returns>Complete force vector data including magnitude, main vector positions, per-foot positions, and decomposition</returns>
    public ForceVectorData CalculateCompleteN(SynchronizedNForceSample nForce, CopSample cop, bool showDecomposition, bool forceVectorsEnabled = true)
    {
        // Combine all N sensors into a single combined force representation
        var combined = new ForceSample(
            UnitsNet.Force.FromNewtons(nForce.Sum(s => s.Fx.Newtons)),
            UnitsNet.Force.FromNewtons(nForce.Sum(s => s.Fy.Newtons)),
            UnitsNet.Force.FromNewtons(nForce.Sum(s => s.Fz.Newtons)),
            UnitsNet.Torque.Zero,
            UnitsNet.Torque.Zero,
            UnitsNet.Torque.Zero,
            nForce.Time);

        // Summed sensor torques are not carried over; the combined sample has zero torque, and no
        // per-foot arrows are drawn because no foot samples are passed.
        return CalculateComplete(combined, null, null, cop, showDecomposition, forceVectorsEnabled);
    }

    /// <summary>
    /// Calculates complete force vector data from force samples.
    /// </summary>
    /// <param name="combined">Combined force sample in Newtons</param>
    /// <param name="front">Optional front foot force sample in Newtons</param>
    /// <param name="back">Optional back foot force sample in Newtons</param>
    /// <param name="cop">Center of pressure data</param>
    /// <param name="showDecomposition">Whether to include axis-decomposed component vectors</param>
    /// <param name="forceVectorsEnabled">Whether force vectors are enabled in preferences</param>
    /// <returns>Complete force vector data including magnitude, main vector positions, per-foot positions, and decomposition</returns>
    public ForceVectorData CalculateComplete(ForceSample combined, ForceSample? front, ForceSample? back, CopSample cop, bool showDecomposition, bool forceVectorsEnabled = true)
    {
        try
        {
            if (!forceVectorsEnabled)
            {
                // Disabled vectors short-circuit before any calculation, so preference changes
                // cost nothing.
                return ForceVectorData.Invalid;
            }

            // Calculate combined force if not provided
            if (combined == null)
            {
                // Only a complete pair can be summed; with one foot missing there is no combined
                // force and the result is Invalid. Torques are zeroed because only the force
                // components feed the arrows, and the front foot's timestamp stands for the pair.
                combined = (front != null && back != null)
                    ? new ForceSample(front.Fx + back.Fx, front.Fy + back.Fy, front.Fz + back.Fz, UnitsNet.Torque.Zero, UnitsNet.Torque.Zero, UnitsNet.Torque.Zero, front.Time)
                    : null;
            }

            if (combined == null)
            {
                return ForceVectorData.Invalid;
            }

            // Check if vertical force is too small
            if (Math.Abs(combined.Fz.Newtons) < MinimumVerticalForceNewton && Math.Abs(combined.Fz.Newtons) > 0.001)
            {
                // Forces between 0.001 N and 10 N are rejected, but a vertical force of
                // effectively zero passes through and still produces a vector drawn from the
                // centre of pressure.
                return ForceVectorData.Invalid;
            }

            // Calculate main combined force vector positions
            var (startPos, endPos) = CalculateMainVectorPositions(combined, (cop?.Cop).GetValueOrDefault());

            // Calculate decomposition on-demand if requested
            var decomposition = showDecomposition 
                ? CalculateDecomposition(combined)
                : CreateEmptyDecomposition();

            // Calculate percentages from combined
            var (xMagnitude, yMagnitude, zMagnitude) = CalculatePercentages(combined);

            // Calculate per-foot vectors directly from per-foot forces
            PerFootVectorData leftData = null;
            PerFootVectorData rightData = null;
            
            // Per-foot arrows need both foot samples; with either missing both per-foot positions
            // stay null.
            if (front != null && back != null)
            {
                (leftData, rightData) = CalculatePerFootVectors(front, back, cop);
            }

            // Create per-foot data objects if data exists
            return new ForceVectorData(
                startPos,
                endPos,
                leftData?.StartPos,
                leftData?.EndPos,
                rightData?.StartPos,
                rightData?.EndPos,
                decomposition.ComponentX,
                decomposition.ComponentY,
                decomposition.ComponentZ,
                xMagnitude,
                yMagnitude,
                zMagnitude,
                showDecomposition,
                IsValid: true);
        }
        catch (Exception ex)
        {
            // Any failure during calculation is logged and mapped to Invalid, so one bad sample
            // does not break the display loop.
            MotionCatalyst.Logging.Log.Analysis.Error(ex, $"Failed to calculate force vector data");
            return ForceVectorData.Invalid;
        }
    }

    /// <summary>
    /// Calculates per-foot force vectors directly from per-foot force readings.
    /// This provides true vector data for each foot based on that foot's forces and center.
    /// </summary>
    private static (PerFootVectorData left, PerFootVectorData right) CalculatePerFootVectors(
        ForceSample frontForce, 
        ForceSample backForce, 
        CopSample cop)
    {
        // Front is always user's left foot, back is always user's right foot
        var leftData = frontForce != null 
            ? CalculateSingleFootVector(frontForce, cop?.Stance?.LeftFootCenter ?? default)
            : null;
            
        // A missing stance leaves the foot centre at its default, so the arrow starts at the
        // origin instead of failing.
        var rightData = backForce != null 
            ? CalculateSingleFootVector(backForce, cop?.Stance?.RightFootCenter ?? default)
            : null;

        return (leftData, rightData);
    }

    /// <summary>
    /// Calculates a force vector for a single foot based on that foot's force readings and center position.
    /// </summary>
    private static PerFootVectorData? CalculateSingleFootVector(ForceSample force, Length2d footCenter)
    {
        // Check if vertical force is too small
        if (Math.Abs(force.Fz.Newtons) < MinimumVerticalForceNewton && Math.Abs(force.Fz.Newtons) > 0.001)
        {
            // Same gate as the combined vector: a foot with a small but non-zero vertical load
            // gets no arrow, while an exactly zero load still draws one.
            return null;
        }

        // Convert force sample to force vector
        var forceVector = ToForceVector(force);

        // Calculate foot center as the start position using the provided longitudinal center
        var startPos = new Point3D(footCenter.X.Value, 0, footCenter.Y.Value);
        // The arrow's length comes only from this foot's force; its base sits on the foot centre
        // at height 0.
        var endPos = startPos + forceVector;

        return new PerFootVectorData
        {
            StartPos = startPos,
            EndPos = endPos
        };
    }

    /// <summary>
    /// Internal class to hold per-foot vector data during calculation.
    /// </summary>
    private sealed class PerFootVectorData
    {
        public Point3D StartPos { get; init; }
        public Point3D EndPos { get; init; }
    }

    /// <summary>
    /// Calculates 3D position vectors from force and COP data for the main combined vector.
    /// </summary>
    private static (Point3D startPos, Point3D endPos) CalculateMainVectorPositions(ForceSample force, Length2d cop)
    {
        // Convert force sample to force vector with correct sign conventions
        var forceVector = ToForceVector(force);

        // Plate X and Y become the display X and Z; the arrow starts on the floor plane at height
        // 0 and rises by the vertical force.
        var copPos = new Point3D(cop.X.Meters, 0, cop.Y.Meters);
        var endPos = copPos + forceVector;

        return (copPos, endPos);
    }

    /// <summary>
    /// Calculates axis-decomposed component vectors (X, Y, Z) from a force sample.
    /// </summary>
    private static DecompositionResult CalculateDecomposition(ForceSample force)
    {
        // Each component keeps its sign and the same per-1000 N scale as the main arrow, so the
        // three parts add up to it.
        var forceVector = ToForceVector(force);
        
        return new DecompositionResult
        {
            ComponentX = new Vector3D(forceVector.X, 0, 0),
            ComponentY = new Vector3D(0, forceVector.Y, 0),
            ComponentZ = new Vector3D(0, 0, forceVector.Z)
        };
    }

    /// <summary>
    /// Calculates percentage contribution of each axis to total magnitude.
    /// </summary>
    private static (double xMagnitude, double yMagnitude, double zMagnitude) CalculatePercentages(ForceSample force)
    {
        // The total is the sum of absolute components, not the Euclidean length, so each share is
        // a fraction of |Fx| + |Fy| + |Fz|. For Fx = 30, Fy = -10, Fz = 60 the shares are 30%, 10%
        // and 60%.
        var totalMagnitude = Math.Abs(force.Fx.Newtons) + Math.Abs(force.Fy.Newtons) + Math.Abs(force.Fz.Newtons);
        // A zero or near-zero total would divide by zero below, so all three shares are reported
        // as 0 instead.
        if (totalMagnitude < 0.001)
        {
            return (0.0, 0.0, 0.0);
        }

        // Calculate percentages based on magnitude (use absolute values for each component)
        var xMagnitude = (Math.Abs(force.Fx.Newtons) / totalMagnitude) * 100;
        var zMagnitude = (Math.Abs(force.Fz.Newtons) / totalMagnitude) * 100;
        var yMagnitude = (Math.Abs(force.Fy.Newtons) / totalMagnitude) * 100;
        
        // Ensure percentages sum to 100 (due to floating point rounding)
        var sum = xMagnitude + zMagnitude + yMagnitude;
        // Rescales only when the shares drift more than 0.01 from 100. For example, shares summing
        // to 99.98 are multiplied by 100 / 99.98 so they total 100 again.
        if (Math.Abs(sum - 100.0) > 0.01)
        {
            var factor = 100.0 / sum;
            xMagnitude *= factor;
            zMagnitude *= factor;
            yMagnitude *= factor;
        }
        
        // Vertical force maps to the display Y axis
        return (xMagnitude, zMagnitude, yMagnitude);
    }

    /// <summary>
    /// Converts a force sample to a force vector with correct sign conventions.
    /// </summary>
    private static Vector3D ToForceVector(ForceSample force) =>
        new(
            -force.Fx.Newtons / NewtonsPerMeter,
            force.Fz.Newtons / NewtonsPerMeter,
            -force.Fy.Newtons / NewtonsPerMeter);

    /// <summary>
    /// Result of axis decomposition calculation.
    /// </summary>
    private sealed class DecompositionResult
    {
        public Vector3D ComponentX { get; init; }
        public Vector3D ComponentY { get; init; }
        public Vector3D ComponentZ { get; init; }
    }

    /// <summary>
    /// Creates an empty decomposition result with zero vectors.
    /// </summary>
    private static DecompositionResult CreateEmptyDecomposition()
    {
        // Zero vectors keep the ForceVectorData fields populated when decomposition is off.
        return new DecompositionResult
        {
            ComponentX = default,
            ComponentY = default,
            ComponentZ = default
        };
    }
}
