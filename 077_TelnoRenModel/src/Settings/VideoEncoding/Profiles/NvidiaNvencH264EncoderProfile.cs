namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

using MelraLin.Video.FFmpeg.Encoder.Profiles;
using TelnoRen.Model.Interfaces;

/// <summary>
/// NVIDIA NVENC H.264. GPU-accelerated H.264.
/// </summary>
public sealed record NvidiaNvencH264EncoderProfile()
    : VideoEncoderProfile(
        EncoderOptionsSelection: 1,
        Name: "NVIDIA NVENC H264",
        VideoEncoderType: VideoEncoderTypeEnum.GPU,
        Options: FFEncoderProfile_H264_nvenc.Balanced,
        AudioQualityValue: 0,
        Enabled: true,
        HasDivergedFromBaseProfile: false);
