using System;

namespace TelnoRen.Model.Interfaces.Services;

/// <summary>
/// Video properties returned by a probe, set once through init-only properties.
/// </summary>
public sealed class VideoProbeResult
{
    public int Width { get; init; }
    public int Height { get; init; }
    public TimeSpan Duration { get; init; }
    public double FrameRate { get; init; }
    public double Rotation { get; init; }
}
