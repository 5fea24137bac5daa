using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.ScreenCapture;

/// <summary>
/// The newer screen-capture pipeline: the monitor's image is read at a fixed frame rate and encoded with
/// FFmpeg (<see cref="VideoFramesEncoderFactory"/>) into an MP4 file; the GPU adapter for a hardware encoder
/// follows the recording-adapter setting read at each start.
/// </summary>
public sealed class ScreenCapFactoryNew : IScreenCaptureServiceFactory
{
    private readonly IPrecisionClockFactory _precisionClockFactory;
    private readonly int _framesPerSecond;
    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;
    private readonly FFEncoderOptions _videoEncoderOptions;
    private readonly FFEncoderOptions? _audioEncoderOptions;
    private readonly Func<string> _getRecordingAdapterVendor;
    private readonly Func<ScreenCaptureBackendEnum> _getBackend;

    public ScreenCapFactoryNew(
        IPrecisionClockFactory precisionClockFactory,
        int framesPerSecond,
        DebugSettings debugSettings, // no debug switch of this pipeline exists
        VideoFramesEncoderFactory videoFramesEncoderFactory,
        FFEncoderOptions? videoEncoderOptions,
        FFEncoderOptions? audioEncoderOptions,
        Func<string> getRecordingAdapterVendor,
        Func<ScreenCaptureBackendEnum> getBackend)
    {
        _precisionClockFactory = precisionClockFactory;
        _framesPerSecond = framesPerSecond > 0 ? framesPerSecond : throw new ArgumentOutOfRangeException(nameof(framesPerSecond), framesPerSecond, "The screen capture frame rate must be positive");
        _videoFramesEncoderFactory = videoFramesEncoderFactory ?? throw new ArgumentNullException(nameof(videoFramesEncoderFactory));
        _videoEncoderOptions = videoEncoderOptions ?? FFEncoderProfile_ScreenCapture.CreateMpeg4();
        _audioEncoderOptions = audioEncoderOptions;
        _getRecordingAdapterVendor = getRecordingAdapterVendor ?? (() => null);
        _getBackend = getBackend ?? (() => ScreenCaptureBackendEnum.Auto);
    }

    public string FileExtension => ".mp4";

    public string VideoCodecName => _videoEncoderOptions.VideoAvCodecName;

    public IScreenCaptureService Create() =>
        new ScreenCaptureRecordingNew(_precisionClockFactory.CreateClock(true), _videoFramesEncoderFactory, _videoEncoderOptions,
            _audioEncoderOptions, _framesPerSecond, _getRecordingAdapterVendor(), _getBackend());
}
