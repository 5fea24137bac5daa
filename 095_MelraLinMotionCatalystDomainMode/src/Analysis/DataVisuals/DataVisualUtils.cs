/*
 * Translates a CameraAngleEnum into fixed 3D camera settings and coordinate mappings for rendering
 * data visuals. Each method is its own switch over the same angles, and each one gives unlisted
 * angles the same values as FaceOnRight. This lets a caller combine position, look direction, up
 * vector, rotation and axis layout for one angle and get a consistent camera. Position and look
 * direction are exact negatives in every case, so the camera sits one unit from the origin and
 * aims at it.
 */
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Types;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;

/// <summary>
/// Groups three unit vectors that give the world axis running across the screen, up the screen and
/// into the screen for one camera angle, as built by GetCameraAxesInfo.
/// </summary>
public struct CameraAxesInfo3D
{
    public Vector3 HorizontalPlane;
    public Vector3 VerticalPlane;
    public Vector3 DepthPlane;

    public CameraAxesInfo3D(Vector3 horizontalPlane, Vector3 verticalPlane, Vector3 depthPlane)
    {
        HorizontalPlane = horizontalPlane;
        VerticalPlane = verticalPlane;
        DepthPlane = depthPlane;
    }
}

public static class DataVisualUtils
{
    public const double ViewPortWidth = 2;

    /// <summary>
    /// Pairs the up vector from GetCameraUpDirection with a fixed angle for each camera.
    /// DownTheLine and TopDown both use 90 and FaceOnLeft uses 180, while FaceOnRight and unknown
    /// angles use 0.
    /// </summary>
    public static (Vector3 CameraUpDirection, double VideoAngle) GetCameraFacingRotation(CameraAngleEnum cameraAngle)
    {
        var up = GetCameraUpDirection(cameraAngle);

        var angle = cameraAngle switch
        {
            CameraAngleEnum.DownTheLine => 90,
            CameraAngleEnum.FaceOnRight => 0,
            CameraAngleEnum.FaceOnLeft => 180,
            CameraAngleEnum.TopDown => 90,
            _ => 0
        };

        return (up, angle);
    }

    public static Vector3 GetCameraUpDirection(CameraAngleEnum cameraAngle)
    {
        // Only TopDown differs. Its look direction runs along negative y, so y cannot also serve
        // as up, and the z axis is used instead.
        return cameraAngle switch
        {
            CameraAngleEnum.DownTheLine => new Vector3(0, 1, 0),
            CameraAngleEnum.FaceOnRight => new Vector3(0, 1, 0),
            CameraAngleEnum.FaceOnLeft => new Vector3(0, 1, 0),
            CameraAngleEnum.TopDown => new Vector3(0, 0, 1),
            _ => new Vector3(0, 1, 0),
        };
    }

    public static Vector3 GetCameraPosition(CameraAngleEnum cameraAngle)
    {
        return cameraAngle switch
        {
            CameraAngleEnum.DownTheLine => new Vector3(-1, 0, 0),
            CameraAngleEnum.FaceOnRight => new Vector3(0, 0, 1),
            CameraAngleEnum.FaceOnLeft => new Vector3(0, 0, -1),
            CameraAngleEnum.TopDown => new Vector3(0, 1, 0),
            _ => new Vector3(0, 0, 1),
        };
    }

    public static Vector3 GetCameraLookDirection(CameraAngleEnum cameraAngle)
    {
        return cameraAngle switch
        {
            CameraAngleEnum.DownTheLine => new Vector3(1, 0, 0),
            CameraAngleEnum.FaceOnRight => new Vector3(0, 0, -1),
            CameraAngleEnum.FaceOnLeft => new Vector3(0, 0, 1),
            CameraAngleEnum.TopDown => new Vector3(0, -1, 0),
            _ => new Vector3(0, 0, -1),
        };
    }

    /// <summary>
    /// Remaps a point given in the visual's x, y and optional z into world axes, with z defaulting
    /// to 0 for flat points. For example, (x=1, y=2, z=3) becomes (3, 2, 1) for DownTheLine and
    /// (-1, 3, 2) for TopDown.
    /// </summary>
    public static Vector3 AdjustForCameraAngle(CameraAngleEnum angle, double x, double y, double z = 0)
    {
        return angle switch
        {
            // Down the line
            CameraAngleEnum.DownTheLine => new Vector3(z, y, x),

            // Facing right
            CameraAngleEnum.FaceOnRight => new Vector3(x, y, z),

            // Facing left, so flip the x value
            CameraAngleEnum.FaceOnLeft => new Vector3(-x, y, z),

            // Top down
            CameraAngleEnum.TopDown => new Vector3(-x, z, y),

            // If none of the angles match, return the Vector as is
            _ => new Vector3(x, y, z),
        };
    }

    /// <summary>
    /// For each angle the depth axis lies along that camera's look direction. FaceOnLeft shares
    /// FaceOnRight's axes, and its x mirroring happens only in AdjustForCameraAngle.
    /// </summary>
    public static CameraAxesInfo3D GetCameraAxesInfo(CameraAngleEnum cameraAngle)
    {
        return cameraAngle switch
        {
            CameraAngleEnum.DownTheLine => new CameraAxesInfo3D(
                horizontalPlane: new Vector3(0, 0, 1),
                verticalPlane: new Vector3(0, 1, 0),
                depthPlane: new Vector3(1, 0, 0)),
            CameraAngleEnum.FaceOnRight => new CameraAxesInfo3D(
                horizontalPlane: new Vector3(1, 0, 0),
                verticalPlane: new Vector3(0, 1, 0),
                depthPlane: new Vector3(0, 0, 1)),
            CameraAngleEnum.FaceOnLeft => new CameraAxesInfo3D(
                horizontalPlane: new Vector3(1, 0, 0),
                verticalPlane: new Vector3(0, 1, 0),
                depthPlane: new Vector3(0, 0, 1)),
            CameraAngleEnum.TopDown => new CameraAxesInfo3D(
                horizontalPlane: new Vector3(1, 0, 0),
                verticalPlane: new Vector3(0, 0, 1),
                depthPlane: new Vector3(0, 1, 0)),
            _ => new CameraAxesInfo3D(
                horizontalPlane: new Vector3(1, 0, 0),
                verticalPlane: new Vector3(0, 1, 0),
                depthPlane: new Vector3(0, 0, 1)),
        };
    }
}
