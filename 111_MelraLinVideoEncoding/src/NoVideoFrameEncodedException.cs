namespace MelraLin.Video.Encoding;

/// <summary>
/// Thrown when an encode received input frames but none of them came out of the filter chain,
/// so the resulting file has no video.
/// </summary>
public sealed class NoVideoFrameEncodedException(string message) : InvalidOperationException(message);
