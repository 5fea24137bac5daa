namespace TelnoRen.Model.Settings.VideoEncoding.Profiles;

/// <summary>
/// MPEG-4 Part 2 encoding profile.
/// </summary>
public sealed record Mpeg4Part2EncoderProfile()
    : VideoEncoderProfile(
        EncoderOptionsSelection: 0,
        Name: "MPEG-4 Part 2",
        VideoEncoderType: TelnoRen.Model.Interfaces.VideoEncoderTypeEnum.CPU,
        Options: MelraLin.Video.FFmpeg.Encoder.Profiles.FFEncoderProfile_Mpeg4.Balanced,
        AudioQualityValue: 3,
        Enabled: true,
        HasDivergedFromBaseProfile: false)
{
}
