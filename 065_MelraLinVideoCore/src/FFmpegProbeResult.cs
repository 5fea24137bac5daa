namespace MelraLin.Video.Core;

/// <summary>
/// Holder for what an ffprobe run reports. Its only user imports it statically and reads no
/// member yet; the probe job itself returns a VideoInfo.
/// </summary>
public static class FFmpegProbeResult
{
}
