/*
 * Builds the screen capture service factory, choosing between an FFmpeg-encoder-based factory and
 * a DirectShow-based one according to a lesson setting. For the former, encoder options are picked
 * by scanning the enabled encoder profiles for a hardware video codec name, and the choice is
 * logged. Settings are read each time Create runs, so a changed setting only affects factories
 * created afterwards.
 */
using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Video.Encoding;
using MelraLin.Video.FFmpeg.Encoder.Profiles;
using MelraLin.Video.ScreenCapture;
using MelraLin.Win32.CustomDispatcher;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Hardware;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.LessonCapture;

public sealed class ScreenCaptureServiceFactoryFactory : IScreenCaptureServiceFactoryFactory
{
    /// <summary>
    /// Matched exactly, using default string equality, against a profile's video codec name; the
    /// order here does not matter because the profile order decides.
    /// </summary>
    private static readonly string[] HardwareCodecNames =
    [
        "h264_nvenc",
        "h264_qsv"
    ];

    private readonly IApplicationPaths _applicationPaths;

    private readonly DebugSettings _debugSettings;

    private readonly IEncoderProfileManager _encoderProfileManager;

    private readonly WindowMessagePumpDispatcher _messagePump;

    private readonly IPrecisionClockFactory _precisionClockFactory;

    private readonly ISettingsModel _settingsModel;

    private readonly VideoFramesEncoderFactory _videoFramesEncoderFactory;

    public ScreenCaptureServiceFactoryFactory(IPrecisionClockFactory precisionClockFactory,
        ISettingsModel settingsModel, IApplicationPaths applicationPaths, DebugSettings debugSettings,
        WindowMessagePumpDispatcher messagePump, VideoFramesEncoderFactory videoFramesEncoderFactory,
        IEncoderProfileManager encoderProfileManager)
    {
        _precisionClockFactory = precisionClockFactory;
        _settingsModel = settingsModel;
        _applicationPaths = applicationPaths;
        _debugSettings = debugSettings;
        _messagePump = messagePump;
        _videoFramesEncoderFactory = videoFramesEncoderFactory;
        _encoderProfileManager = encoderProfileManager;
    }

    public IScreenCaptureServiceFactory Create()
    {
        if (_settingsModel.Lesson.ScreenCaptureUseNew)
        {
            var (videoEncoderOptions, audioEncoderOptions) = SelectScreenCaptureEncoder();

            // The FPS value is captured once here, while vendor and backend are passed as
            // delegates, so the new factory sees their current setting values whenever it invokes
            // them.
            return new ScreenCapFactoryNew
            (
                _precisionClockFactory,
                _settingsModel.General.ScreenCaptureFPS,
                _debugSettings,
                _videoFramesEncoderFactory,
                videoEncoderOptions,
                audioEncoderOptions,
                () => _settingsModel.Video.RecordingAdapterVendor,
                () => _settingsModel.Lesson.ScreenCaptureBackend
            );
        }

        // Used whenever the new-capture setting is off; no encoder profile lookup happens on this
        // path.
        return new ScreenCapFactoryDirectShow
        (
            new DSGraphSettings(_settingsModel.Video, _applicationPaths.DirectshowGraphDebugDir),
            _messagePump,
            _settingsModel.General.ScreenCaptureFPS
        );
    }

    private (FFEncoderOptions? VideoEncoderOptions, FFEncoderOptions? AudioEncoderOptions)
        SelectScreenCaptureEncoder()
    {
        // The first match in the order GetEnabledProfiles returns wins, and only its codec name is
        // reused. For example, with a software profile followed by an h264_qsv one, codec becomes
        // h264_qsv.
        var hwProfile =
            _encoderProfileManager.GetEnabledProfiles()
                .FirstOrDefault(p =>
                    p.EncoderOptions is FFEncoderOptions ffOpts &&
                    HardwareCodecNames.Contains(ffOpts.VideoAvCodecName)
                )?.EncoderOptions as FFEncoderOptions;

        // Null when no profile is enabled or none uses a listed codec.
        if (hwProfile is not null)
        {
            var codec = hwProfile.VideoAvCodecName;
            Log.Video.Info($"Screen capture using hardware encoder: {codec}");

            // The video slot is built from the matched codec, and the audio slot gets the
            // CreateMpeg4 options.
            return (
                FFEncoderProfile_ScreenCapture.CreateForCodec(codec),
                FFEncoderProfile_ScreenCapture.CreateMpeg4()
            );
        }

        Log.Video.Info("Screen capture using MPEG-4 software encoder");
        // Without a hardware match, MPEG-4 fills the video slot and the audio slot is null.
        return (FFEncoderProfile_ScreenCapture.CreateMpeg4(), null);
    }
}
