namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

using MelraLin.Video.FFmpeg.Encoder.Profiles;
using TelnoRen.Model.Interfaces;

/// <summary>
/// NVIDIA NVENC H.265. GPU-accelerated HEVC.
/// </summary>
public sealed record NvidiaNvencH265EncoderProfile()
    : VideoEncoderProfile(
        3,
        "NVIDIA NVENC H265",
        VideoEncoderTypeEnum.GPU,
        FFEncoderProfileH265Nvenc.Balanced,
        2,
        isEnabled: true);
