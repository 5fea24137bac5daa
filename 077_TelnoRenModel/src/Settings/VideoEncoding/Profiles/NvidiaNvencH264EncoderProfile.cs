namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

using MelraLin.Video.FFmpeg.Encoder.Profiles;
using TelnoRen.Model.Interfaces;

/// <summary>
/// NVIDIA NVENC H.264. GPU-accelerated H.264.
/// </summary>
public sealed record NvidiaNvencH264EncoderProfile()
    : VideoEncoderProfile(
        1,
        "NVIDIA NVENC H264",
        VideoEncoderTypeEnum.GPU,
        FFEncoderProfile_H264_nvenc.Balanced,
        0,
        isEnabled: true);
