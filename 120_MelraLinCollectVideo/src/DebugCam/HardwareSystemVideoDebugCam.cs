/*
 * Assembles the debug-camera hardware system from three parts. The first is an initializer that
 * owns the simulated client. The second is a connectivity service built on that same client. The
 * third is a streamer factory that creates one debug-cam streamer per source identifier, passing
 * each the shared initializer and the clock factory, timer factory and schedulers captured at
 * construction. Disposal goes only through the connectivity service, which in turn disposes the
 * client.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Math;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Time;
using System;
using System.Reactive.Disposables;
using Sentry;

namespace MelraLin.Collect.Video.DebugCam;
public sealed class HardwareSystemVideoDebugCam : HardwareSystemVideoBase
{
    private readonly HardwareSystemConnectivityServiceVideoDebugCam _connectivityService;
    private readonly HardwareSystemInitializerVideoDebugCam _initializer;
    private bool _isDisposed;
    private readonly VideoSystemStreamerFactory _streamerFactory;

    public HardwareSystemVideoDebugCam(int numCameras, IPrecisionClockFactory clockFactory,IPrecisionTimerFactory timerFactory, ISchedulers schedulers)
        : base(VideoSourceTypeEnum.DebugCam)
    {
        // Only schedulers is checked here; the clock and timer factories are checked when the
        // factory lambda constructs a streamer.
        ArgumentNullException.ThrowIfNull(schedulers, nameof(schedulers));

        _initializer = new HardwareSystemInitializerVideoDebugCam(numCameras: numCameras);

        // Must follow the initializer, because this service reads and shares the initializer's
        // client.
        _connectivityService = new HardwareSystemConnectivityServiceVideoDebugCam(client: _initializer.Client);

        _streamerFactory = new VideoSystemStreamerFactory(
                        id => new VideoStreamerDebugCam(
                            id,
                            clockFactory,
                            timerFactory,
                            _initializer,
                            schedulers),
                        _connectivityService
                    );
    }


    public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService => _connectivityService;

    public override IHardwareSystemInitializer Initializer => _initializer;

    public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _streamerFactory;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }
        try
        {
            _connectivityService.Dispose();
        }
        finally
        {
            // Marked disposed in finally so that a repeated call does nothing even after a
            // failure.
            _isDisposed = true;
        }
    }
}
