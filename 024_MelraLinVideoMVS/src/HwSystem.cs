using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MelraLin.Win32.SystemEnvironment;
using MotionCatalyst.Settings.Program;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.MVS;

/// <summary>
/// Represents the MVS system.
/// </summary>
public sealed class HwSystem : HardwareSystemVideoBase
{
    private readonly Connectivity _connectivity;
    private readonly Initializer _initializer;
    private readonly VideoSystemStreamerFactory _streamerFactory;

    private bool _isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="HwSystem"/> class.
    /// </summary>
    public HwSystem(
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        ISchedulers schedulers,
        IWindowsDeviceModel windowsDeviceModel,
        GeneralSettings generalSettings)
        : base(new[] { VideoSourceTypeEnum.MVS })
    {
        // The SDK is loaded and version-checked before the connectivity service is built, since
        // that service receives this initializer and the streamers call into the native library.
        _initializer = new Initializer();
        _initializer.Initialize();
        _connectivity = new Connectivity(_initializer, windowsDeviceModel, schedulers);

        // The setting is passed on as an observable, so each streamer sees later changes to quick
        // buffering without the factory being rebuilt.
        var isUsingQuickBufferingObs = generalSettings.GetReactiveProperty(static v => v.UseCaptureQuickBuffering);
        _streamerFactory = new VideoSystemStreamerFactory(id =>
        {
            // Device info is looked up when a streamer is requested, not when the system is built,
            // so cameras detected after construction still resolve.
            var dev = _connectivity.GetDevInfo(id);
            return new Streamer(
                id,
                dev,
                clockFactory,
                timerFactory,
                _initializer,
                _connectivity,
                schedulers,
                isUsingQuickBufferingObs);
        }, _connectivity);
    }

    /// <summary>
    /// Gets the connectivity service for the MVS system.
    /// </summary>
    public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService => _connectivity;

    /// <summary>
    /// Gets the initializer for the MVS system.
    /// </summary>
    public override IHardwareSystemInitializer Initializer => _initializer;

    /// <summary>
    /// Gets the streamer factory for the MVS system.
    /// </summary>
    public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _streamerFactory;

    /// <summary>
    /// Releases resources held by the MVS hardware system.
    /// </summary>
    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // Connectivity is disposed before the initializer so it is gone before the native DLL
        // directory is released; the finally block marks disposal even if either call throws, so a
        // second call never retries.
        try
        {
            _connectivity.Dispose();
            _initializer.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
