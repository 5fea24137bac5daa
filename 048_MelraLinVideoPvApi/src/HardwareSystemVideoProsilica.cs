/*
 * Assembles the Prosilica GigE video hardware system from three parts built in order: one
 * initializer, a connectivity service built on it, and a streamer factory built on that service.
 * The factory's delegate creates a VideoStreamerProsilica for each requested source id. It passes
 * this system, the clock, timer and scheduler factories, and the chosen timestamping mode.
 * Disposal releases only the connectivity service.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using TelnoRen.Utilities.Time;
using MelraLin.Utils.Rx;

namespace MelraLin.Video.PvApi
{
    public sealed class HardwareSystemVideoProsilica : HardwareSystemVideoBase
    {
        readonly HardwareSystemConnectivityServiceVideoProsilica _connectivityService;
        readonly HardwareSystemInitializerVideoProsilica _initializer;
        readonly VideoSystemStreamerFactory _streamerFactory;

        bool _isDisposed;

        public HardwareSystemVideoProsilica(
            bool useSystemClockTimestamping,
            IPrecisionClockFactory clockFactory,
            IPrecisionTimerFactory timerFactory,
            ISchedulers schedulers
        )
            : base(
                new[]
                {
                    VideoSourceTypeEnum.PROSILICA_GIGE,
                }
            )
        {
            _initializer = new HardwareSystemInitializerVideoProsilica();
            _connectivityService = new HardwareSystemConnectivityServiceVideoProsilica(
                _initializer
            );
            // The delegate captures the constructor arguments, so every streamer it makes shares
            // the same factories and timestamping setting.
            _streamerFactory = new VideoSystemStreamerFactory(
                id =>
                    new VideoStreamerProsilica(id, this, clockFactory, timerFactory, schedulers)
                    {
                        UseSystemClockTimestamping = useSystemClockTimestamping,
                    },
                _connectivityService
            );
        }

        public override IHardwareSystemConnectivityService<
            VideoSourceTypeEnum,
            VideoSourceIdentifier,
            VideoSourceAddress
        > ConnectivityService => _connectivityService;

        public override IHardwareSystemInitializer Initializer => _initializer;

        public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<
            VideoSourceIdentifier,
            IVideoSourceStreamer
        > StreamerFactory => _streamerFactory;

        public override void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            // The flag is set in finally, so a disposal that throws is not attempted again on a
            // later call.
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
}
