using MelraLin.Video.DirectShow.Graph;
using MelraLin.Win32.CustomDispatcher;

namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// The older screen-capture pipeline: the DirectShow screen-capture graph of TelnoRen.Video (166
/// VideoScreenCaptureService over 168 DSGraphScreenCapture: MediaLooks screen-capture filter, Windows Media
/// encoder with the ScreenCapture.prx profile) writes a WMV file, audio from the DirectShow audio input of the
/// same name as the chosen audio device.
/// </summary>
public sealed class ScreenCapFactoryDirectShow : IScreenCaptureServiceFactory
{
    private readonly IDSGraphSettings _graphSettings;
    private readonly int _framesPerSecond;

    /// <param name="messagePump">Not used: the graph runs on the dispatcher thread of 166's service, which pumps its window messages.</param>
    public ScreenCapFactoryDirectShow(IDSGraphSettings graphSettings, WindowMessagePumpDispatcher messagePump, int framesPerSecond)
    {
        _graphSettings = graphSettings ?? throw new ArgumentNullException(nameof(graphSettings));
        _framesPerSecond = framesPerSecond > 0 ? framesPerSecond : throw new ArgumentOutOfRangeException(nameof(framesPerSecond), framesPerSecond, "The screen capture frame rate must be positive");
    }

    public string FileExtension => ".wmv";

    /// <summary>FFmpeg's name of the Windows Media Video 9 stream the ScreenCapture.prx profile writes.</summary>
    public string VideoCodecName => "wmv3";

    public IScreenCaptureService Create() => new ScreenCaptureRecordingDirectShow(_graphSettings, _framesPerSecond);
}
