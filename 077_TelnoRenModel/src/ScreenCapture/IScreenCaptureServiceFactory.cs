namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// One screen-capture pipeline: makes its recordings and tells what they are written as.
/// </summary>
public interface IScreenCaptureServiceFactory
{
    /// <summary>Extension (with the dot) of the files the recordings are written to.</summary>
    string FileExtension { get; }

    /// <summary>FFmpeg name of the video codec the recordings are encoded with.</summary>
    string VideoCodecName { get; }

    IScreenCaptureService Create();
}
