using MelraLin.MotionCatalyst.DomainModel.Types;

namespace TelnoRen.Model.Interfaces.Analysis;

/// <summary>
/// Represents the result of a 3D moment arm calculation using perpendicular projection method.
/// Contains all geometric information needed for visualization and analysis.
/// </summary>
public sealed record MomentArm3DCalculationResult(
    Point3D CenterOfMassPosition,                  // CM position in global coordinates
    Point3D CenterOfPressurePosition,              // CP position in global coordinates
    Point3D LineOfActionStart,                     // Start of CM→CP line in global coordinates
    Point3D LineOfActionEnd,                       // End of CM→CP line (CP position)
    Point3D PerpendicularProjectionPoint,          // Closest point on force line from moment axis
    UnitsNet.Length SignedMomentArmDistance,               // Signed distance (positive=CCW, negative=CW)
    Vector3D ForceDirection,                       // Normalized force direction vector
    bool IsPositiveTorqueSide,                     // True if force creates positive (CCW) moment
    bool RequiresExtension,                        // True if line of action needs to be extended
    Point3D OriginalForceVectorEnd);                // End of original force vector
