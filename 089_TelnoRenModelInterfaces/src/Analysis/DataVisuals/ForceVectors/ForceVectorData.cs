using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.ForceVectors;

/// <summary>
/// Immutable data container for force vector display.
/// Contains spatial positions for rendering and amplitude metadata for descriptions.
/// This separates drawing concerns from data concerns - the UI interprets this data.
/// </summary>
/// <param name="MainStartPos">3D distorted position for main force arrow start (at point of force application)</param>
/// <param name="MainEndPos">3D distorted position for main force arrow end (full magnitude)</param>
/// <param name="FrontStartPos">Optional 3D distorted position for front component arrow start (in Z, anterior)</param>
/// <param name="FrontEndPos">Optional 3D distorted position for front component arrow end</param>
/// <param name="BackStartPos">Optional 3D distorted position for back component arrow start (in -Z, posterior)</param>
/// <param name="BackEndPos">Optional 3D distorted position for back component arrow end</param>
/// <param name="ComponentX">Anterior/Posterior force component (AP - green)</param>
/// <param name="ComponentY">Medial/Lateral force component (ML - red)</param>
/// <param name="ComponentZ">Vertical force component (Up - blue)</param>
/// <param name="PercentageX">Percentage of total force that X component represents (0-100)</param>
/// <param name="PercentageY">Percentage of total force that Y component represents (0-100)</param>
/// <param name="PercentageZ">Percentage of total force that Z component represents (0-100)</param>
/// <param name="ShowDecomposition">Whether to show component arrows and percentages</param>
/// <param name="IsValid">Whether the data is valid (false during transitions/loading)</param>
public sealed record ForceVectorData(
    Point3D MainStartPos,
    Point3D MainEndPos,
    Point3D? FrontStartPos,
    Point3D? FrontEndPos,
    Point3D? BackStartPos,
    Point3D? BackEndPos,
    Vector3D ComponentX,
    Vector3D ComponentY,
    Vector3D ComponentZ,
    double PercentageX,
    double PercentageY,
    double PercentageZ,
    bool ShowDecomposition,
    bool IsValid)
{
    /// <summary>
    /// Checks if the percentages are approximately valid (sum to 100%).
    /// </summary>
    public bool ArePercentagesValid() =>
        Math.Abs((PercentageX + PercentageY + PercentageZ) - 100.0) < 0.01; // Allow tiny floating point error

    /// <summary>
    /// Returns an invalid instance for transition states.
    /// </summary>
    public static ForceVectorData Invalid => new(
        default, default,  // Main arrow positions
        null, null,           // Front decomposition arrow
        null, null,           // Back decomposition arrow
        default, default, default,  // Component vectors
        0, 0, 0,              // Percentages
        false, false);        // ShowDecomposition, IsValid
}
