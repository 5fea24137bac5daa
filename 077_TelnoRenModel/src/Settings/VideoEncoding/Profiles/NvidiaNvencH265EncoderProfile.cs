namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

using MelraLin.Video.FFmpeg.Encoder.Profiles;
using TelnoRen.Model.Interfaces;

/// <summary>
/// NVIDIA NVENC H.265. GPU-accelerated HEVC.
/// </summary>
public sealed record NvidiaNvencH265EncoderProfile()
    : VideoEncoderProfile(
        EncoderOptionsSelection: 3,
        Name: "NVIDIA NVENC H265",
        VideoEncoderType: VideoEncoderTypeEnum.GPU,
        Options: FFEncoderProfileH265Nvenc.Balanced,
        AudioQualityValue: 2,
        Enabled: true,
        HasDivergedFromBaseProfile: true);
