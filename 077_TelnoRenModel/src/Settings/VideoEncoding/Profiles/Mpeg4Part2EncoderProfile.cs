namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

/// <summary>
/// MPEG-4 Part 2 encoding profile.
/// </summary>
public sealed record Mpeg4Part2EncoderProfile()
    : VideoEncoderProfile(
        0,
        "MPEG-4 Part 2",
        TelnoRen.Model.Interfaces.VideoEncoderTypeEnum.CPU,
        MelraLin.Video.FFmpeg.Encoder.Profiles.FFEncoderProfile_Mpeg4.Balanced,
        3,
        isEnabled: true)
{
}
