/*
 * Ties the Halcon video pieces into one hardware system: an initializer, a connectivity service
 * that finds devices, and a streamer factory that builds one VideoStreamerHalcon per source
 * identifier. The streamers get this instance so they can reach the connectivity service's frame
 * grabbers and identifier parsing. Each streamer receives a setting serializer bound to its video
 * source.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using MelraLin.Video.Halcon.Extensions;
using MelraLin.Video.Halcon.Settings;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Halcon;

/// <summary>
///     Utility class for Halcon Hardware Imaging
/// </summary>
public sealed class HardwareSystemVideoHalcon : HardwareSystemVideoBase
{
    private readonly HardwareSystemConnectivityServiceVideoHalcon _connectivityService;
    private readonly HardwareSystemInitializerVideoHalcon _initializer;
    private readonly VideoSystemStreamerFactory _streamerFactory;
    private bool _isDisposed;

    public HardwareSystemVideoHalcon(
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        bool enableDebugLogging,
        ISchedulers schedulers)
        : base([VideoSourceTypeEnum.Halcon])
    {
        // Checked here because schedulers is used only later, inside the streamer factory lambda.
        ArgumentNullException.ThrowIfNull(schedulers);
        _initializer = new HardwareSystemInitializerVideoHalcon();
        _connectivityService = new HardwareSystemConnectivityServiceVideoHalcon();
        // Each streamer created by the factory shares the clock and timer factories, the
        // schedulers, and this hardware system instance.
        _streamerFactory = new VideoSystemStreamerFactory(id => new VideoStreamerHalcon(
                id,
                this,
                clockFactory,
                timerFactory,
                schedulers,
                vs =>
                        new HalconSettingSerializerVideoSource(vs)
            ),
            _connectivityService
        );
        // The flag is set through the type name, so it is static and applies to every Halcon
        // acquisition handle in the process, not just this system.
        HAcqHandleExtensions.DebugLogging = enableDebugLogging;
    }

    public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress
    > ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer => _initializer;

    public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory =>
        _streamerFactory;

    public override void Dispose()
    {
        // Only the connectivity service is disposed. The flag is set in finally so that a throwing
        // disposal is not repeated.
        if (_isDisposed) return;
        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
