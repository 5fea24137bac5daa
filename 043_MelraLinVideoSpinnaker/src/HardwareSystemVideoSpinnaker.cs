/*
 * Wires the Spinnaker video backend together. It builds one initializer, hands that same instance
 * to the connectivity service, and gives both to a streamer factory. The factory creates a
 * VideoStreamerSpinnaker for each source identifier. The base class reaches these pieces through
 * the three overridden properties, and Dispose tears them down in reverse order of creation.
 */
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Spinnaker
{
    public sealed class HardwareSystemVideoSpinnaker : HardwareSystemVideoBase
    {
        private readonly HardwareSystemConnectivityServiceVideoSpinnaker _connectivityService;
        private readonly HardwareSystemInitializerVideoSpinnaker _initializer;
        private readonly VideoSystemStreamerFactory _streamerFactory;
        private bool _isDisposed;

        public HardwareSystemVideoSpinnaker(IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, ISchedulers schedulers)
            : base([VideoSourceTypeEnum.Spinnaker])
        {
            ArgumentNullException.ThrowIfNull(schedulers);

            _initializer = new HardwareSystemInitializerVideoSpinnaker();
            // The connectivity service receives the same initializer instance that Initializer
            // exposes, rather than a copy of its own.
            _connectivityService = new HardwareSystemConnectivityServiceVideoSpinnaker(_initializer);

            // Each streamer gets this system plus the shared clock factory, timer factory and
            // schedulers, so every streamer created here draws on the same timing sources.
            _streamerFactory = new VideoSystemStreamerFactory(
                func: (id) => new VideoStreamerSpinnaker(id, this, clockFactory, timerFactory, schedulers),
                connectivityService: _connectivityService);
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

            // If the connectivity service throws while disposing, the initializer is not disposed.
            // The finally block still sets the flag, so a second Dispose call returns at once and
            // does not retry.
            try
            {
                _connectivityService.Dispose();
                _initializer.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
