using MelraLin.MotionCatalyst.DomainModel.Video;

namespace MelraLin.Video.Core;

/// <summary>
/// Thrown when the camera can't be opened because another program or
/// computer already owns it, so the UI can show a specific, actionable
/// message ("Another program or computer is using the camera").
/// </summary>
public sealed class CameraControlledElsewhereException : VideoException
{
    /// <summary>
    /// The camera name is placed inside quotes as given; the error code lets callers branch without
    /// parsing the text.
    /// </summary>
    public CameraControlledElsewhereException(string cameraName)
        : base(VideoErrorEnum.CameraControlledElsewhere,
               $"Another program or computer is using \"{cameraName}\". " +
               $"Close the camera in the other program or on the other computer, " +
               $"then try again.")
    { }
}
