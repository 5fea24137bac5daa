using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.Video.Core;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;

/// <summary>
/// Value object containing video frames collected during calibration.
/// Contains one frame per calibration pose, aligned with the DataVisualClip start/end times.
/// </summary>
/// <param name="Identifier">The visual identifier being calibrated</param>
/// <param name="VideoClipId">ID of the VideoClip these frames were collected from</param>
/// <param name="VideoFrames">Video frames corresponding to each calibration pose, in order</param>
public sealed record CalibrationVideoFrames(
    DataVisualViewIdentifier Identifier,
    int? VideoClipId,
    List<Ref<IVideoFrame>> VideoFrames) : IDisposable
{
    /// <summary>
    /// Disposes every frame reference in the list, so the record owns the frames; anyone keeping a
    /// frame after disposal must hold a separate reference.
    /// </summary>
    public void Dispose()
    {
        // An empty list disposes nothing, and calling this twice disposes each frame twice.
        foreach (var frame in VideoFrames)
        {
            frame.Dispose();
        }
    }
}
