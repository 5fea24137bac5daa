using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Core;

/// <summary>
/// Phrasings for catching a camera mid-reassignment.
/// </summary>
public static class CameraNetworkAddress
{
    /// <summary>
    /// The whole mid-reassignment message.
    /// </summary>
    public const string ReassignmentMessage =
        "The camera is getting a new network address. It disappears for a " +
        "few seconds while this happens. Wait for it to come back, then " +
        "try again.";

    /// <summary>
    /// Builds the exception for an open attempt that caught the camera
    /// mid-reassignment.
    /// </summary>
    public static VideoException ReassignmentOpenFailure(System.Exception cause) =>
        new(VideoErrorEnum.CameraControlledElsewhere, ReassignmentMessage, cause);
}
