/*
 * Decides whether a camera angle may be used: any angle passes except top-down, unset and unknown,
 * which sit in a fixed exclusion set.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

using Video;

public static class AllowedCameraAngles
{
    private static readonly HashSet<CameraAngleEnum> DisallowedAngles =
    [
        CameraAngleEnum.TopDown,
        CameraAngleEnum.NotSet,
        CameraAngleEnum.Unknown
    ];

    public static bool Allowed(CameraAngleEnum angle)
    {
        return DisallowedAngles.Contains(angle) == false;
    }
}
