namespace MelraLin.Video.Playback;

/// <summary>
/// Configuration for <see cref="VideoFrameBuffer"/> limits and behavior.
/// </summary>
public sealed record VideoFrameBufferConfig
{
    /// <summary>
    /// How far ahead of current playhead to decode.
    /// Defaults to 750ms.
    /// </summary>
    public TimeSpan Lookahead { get; init; } = TimeSpan.FromMilliseconds(750);
    
    /// <summary>
    /// How far behind current playhead to keep decoded.
    /// Defaults to 750ms.
    /// </summary>
    public TimeSpan Lookbehind { get; init; } = TimeSpan.FromMilliseconds(750);
    
    /// <summary>
    /// Maximum memory to use for buffered frames.
    /// Defaults to 200 MB.
    /// </summary>
    public long MaxMemoryBytes { get; init; } = 200 * 1024 * 1024;
    
    /// <summary>
    /// Low water mark - trigger background fill when buffer drops below this.
    /// Defaults to 250ms.
    /// </summary>
    public TimeSpan RefillThreshold { get; init; } = TimeSpan.FromMilliseconds(250);
    
    /// <summary>
    /// High water mark - stop producing when buffer exceeds this.
    /// Defaults to 1000ms.
    /// </summary>
    public TimeSpan PauseThreshold { get; init; } = TimeSpan.FromMilliseconds(1000);
}
