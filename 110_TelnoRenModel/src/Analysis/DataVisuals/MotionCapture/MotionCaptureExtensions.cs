/*
 * Matches motion capture records to videos by comparing file name stems, ignoring case under the
 * invariant culture. One overload compares a capture's data file path with a video clip's file
 * path. The other compares a capture data's stored video file name with a data visual view's video
 * source identifier. GetIdentifier returns the same stem that the first overload compares.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

public static class MotionCaptureExtensions
{

    /// <summary>
    /// Does the motion capture have the same identifier as the given video clip?
    /// </summary>
    public static bool HasSameIdentifier(this MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture motionCapture,
        VideoClip videoClip)
    {
        // A null capture or a blank data path counts as no match rather than throwing; only the
        // capture side is guarded here.
        if (string.IsNullOrWhiteSpace(motionCapture?.DataFilePathAbsolute))
        {
            return false;
        }

        // Directory and extension are dropped from both paths, so "C:\data\Run01.csv" and
        // "D:\vid\run01.mp4" give "Run01" and "run01", which match.
        var motionCaptureId = Path.GetFileNameWithoutExtension(motionCapture.DataFilePathAbsolute);
        var videoClipId = Path.GetFileNameWithoutExtension(videoClip.VideoFilePathAbsolute);

        return motionCaptureId.Equals(videoClipId, StringComparison.InvariantCultureIgnoreCase);
    }


    /// <summary>
    /// The capture is dereferenced without the null guard used by the overloads, so it must not be
    /// null.
    /// </summary>
    public static string GetIdentifier(this MelraLin.MotionCatalyst.DomainModel.Entities.DataVisuals.MotionCapture motionCapture)
    {
        return Path.GetFileNameWithoutExtension(motionCapture.DataFilePathAbsolute);
    }


    /// <summary>
    /// Does the motion capture data belong to the video source of the given data visual view?
    /// </summary>
    public static bool HasSameIdentifier(this MotionCaptureData motionCapture,
        DataVisualViewIdentifier dataVisualViewIdentifier)
    {
        if (string.IsNullOrWhiteSpace(motionCapture?.VideoFileName))
        {
            return false;
        }

        // The stored video file name is compared as it is, with no extension removed, while the
        // view's identifier is reduced to its stem.
        var motionCaptureId = motionCapture.VideoFileName;
        var videoSourceId = Path.GetFileNameWithoutExtension(dataVisualViewIdentifier.VideoSourceIdentifier);

        return motionCaptureId.Equals(videoSourceId, StringComparison.InvariantCultureIgnoreCase);
    }
}
