namespace MelraLin.Video.Core;

/// <summary>
/// Output container formats.
/// </summary>
public enum VideoFileContainerFormat
{
    Avi,
    Mp4,
    Mkv,
    Y4M,
    Nut,
    // Names the FFmpeg encoder (054) uses.
    Matroska = Mkv,
    Y4m = Y4M,
}
