/*
 * Holds a serialized video take file together with its source, the timestamp file contents, the
 * frame-zero clock time and whether CCM was applied during capture.
 */
using System.IO;
using MelraLin.Collect.Core.Video;

namespace TelnoRen.Model.Capture;

internal sealed class TakeSerializedDataFileVideo : TakeSerializedDataFile
{
    public VideoSource VideoSource { get; }
    public string TimeStampsFileData { get; }
    /// <summary>
    /// This value is nullable, so a take may have no frame-zero clock time. CcmAppliedDuringCapture
    /// stays null when the caller leaves it out.
    /// </summary>
    public long? Frame0ClockTimeUs { get; }
    public bool? CcmAppliedDuringCapture { get; }

    public TakeSerializedDataFileVideo(FileInfo file, VideoSource videoSource, string timeStampsFileData, long? frame0ClockTimeUs, bool? ccmAppliedDuringCapture = null) : base(file)
    {
        VideoSource = videoSource;
        TimeStampsFileData = timeStampsFileData;
        Frame0ClockTimeUs = frame0ClockTimeUs;
        CcmAppliedDuringCapture = ccmAppliedDuringCapture;
    }
}
