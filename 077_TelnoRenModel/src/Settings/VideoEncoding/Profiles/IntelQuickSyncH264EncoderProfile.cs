/*
 * Declares the Intel QuickSync H.264 GPU profile: id 2, Balanced h264_qsv options, Priority 1. The
 * manager builds it through this parameterless constructor.
 */
using MelraLin.Video.FFmpeg.Encoder.Profiles;

using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

/// <summary>
/// Intel Quick Sync H264 encoder profile.
/// </summary>
public sealed record IntelQuickSyncH264EncoderProfile :
    VideoEncoderProfile

{

    public IntelQuickSyncH264EncoderProfile()
        : base(
            2,
            "Intel QuickSync H264",
            VideoEncoderTypeEnum.GPU,
            MelraLin.Video.FFmpeg.Encoder.Profiles.FFEncoderProfile_H264_qsv.Balanced,
            1)
    {
    }
}
