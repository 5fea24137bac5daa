using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Core;

/// <summary>
/// Wording and exception for a camera caught mid-reset.
/// </summary>
public static class CameraReset
{
    /// <summary>
    /// Catalog key for the message, so a non-English catalog can carry its
    /// own phrasing instead of falling back to the English constant below.
    /// </summary>
    public const string ResetMessageKey = "Capture.StartBufferingFailed.CameraReset";

    /// <summary>
    /// The whole mid-reset message.
    /// </summary>
    public const string ResetMessage =
        "The camera is restarting. It disappears for several seconds while " +
        "this happens. Wait for it to come back, then start capture again. " +
        "If it does not come back, check its cable or network connection.";

    /// <summary>
    /// Builds the exception for a start attempt that caught the camera
    /// mid-reset; uses <see cref="ResetMessage"/> unless a message is given.
    /// </summary>
    public static VideoException ResetStartFailure(System.Exception cause, string? message = null) =>
        new(VideoErrorEnum.CameraResetting,
            message ?? CameraReset.ResetMessage,
            cause);
}
