/*
 * Assembles the PointGrey video hardware system. It creates an initializer, a connectivity service
 * built on that initializer, and a streamer factory. The factory builds one VideoStreamerPointGrey
 * per source identifier, passing this system plus the clock, timer and scheduler factories. The
 * parts are exposed through the base class overrides. Dispose disposes only the connectivity
 * service.
 */
using System;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.PointGrey;

public sealed class HardwareSystemVideoPointGrey : HardwareSystemVideoBase
{
    readonly HardwareSystemConnectivityServiceVideoPointGrey _connectivityService;
    readonly HardwareSystemInitializerVideoPointGrey _initializer;
    readonly VideoSystemStreamerFactory _streamerFactory;

    bool _isDisposed;

    public HardwareSystemVideoPointGrey(
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        ISchedulers schedulers)
        : base(types: VideoSourceTypeEnum.PointGrey)
    {
        ArgumentNullException.ThrowIfNull(schedulers);

        _initializer = new HardwareSystemInitializerVideoPointGrey();
        _connectivityService = new HardwareSystemConnectivityServiceVideoPointGrey(_initializer);

        // The lambda captures the factories; a streamer is built only when the factory is asked
        // for an identifier.
        _streamerFactory = new VideoSystemStreamerFactory(
            func: id =>
                new VideoStreamerPointGrey(
                    id,
                    this,
                    clockFactory,
                    timerFactory,
                    schedulers),
            connectivityService: _connectivityService);
    }

    public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer => _initializer;

    public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _streamerFactory;

    public override void Dispose()
    {
        // Repeated calls do nothing. The flag is set in finally, so a throwing connectivity
        // dispose is not retried later.
        if (_isDisposed)
            return;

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
