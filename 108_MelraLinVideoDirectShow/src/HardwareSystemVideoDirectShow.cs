/*
 * Assembles the DirectShow video hardware system for monochrome and color sources. The constructor
 * checks its dependencies and builds a connectivity service over an enumerator of video input
 * device filters. It also builds a streamer factory that receives that service and creates one
 * VideoStreamerDirectShow per source identifier, sharing the graph settings, clock and timer
 * factories, schedulers and message pump. Dispose releases the connectivity service at most once.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Rx;
using TelnoRen.Utilities.Time;
using MelraLin.Video.DirectShow.Graph;
using MelraLin.Video.DirectShow.Misc;
using MelraLin.Win32.CustomDispatcher;
using MelraLin.Win32.SystemEnvironment;
using System;
using DirectShowLib;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Video.DirectShow
{
    public sealed class HardwareSystemVideoDirectShow : HardwareSystemVideoBase
    {
        private readonly HardwareSystemInitializerVideoDirectShow _initializer = new HardwareSystemInitializerVideoDirectShow(true);
        private readonly HardwareSystemConnectivityServiceVideoDirectShow _connectivityService;
        private bool _isDisposed;
        private readonly VideoSystemStreamerFactory _streamerFactory;

        public HardwareSystemVideoDirectShow(
            IWindowsDeviceModel windowsDeviceModel,
            IDSGraphSettings dsGraphSettings,
            IPrecisionClockFactory clockFactory,
            IPrecisionTimerFactory timerFactory,
            ISchedulers schedulers,
            WindowMessagePumpDispatcher messagePump)
            : base(VideoSourceTypeEnum.Monochrome, VideoSourceTypeEnum.Color)
        {
            ArgumentNullException.ThrowIfNull(windowsDeviceModel);
            ArgumentNullException.ThrowIfNull(dsGraphSettings);
            ArgumentNullException.ThrowIfNull(clockFactory);
            ArgumentNullException.ThrowIfNull(schedulers);
            _connectivityService = new HardwareSystemConnectivityServiceVideoDirectShow(windowsDeviceModel, dsGraphSettings, messagePump, new DSFilterEnumerator(FilterCategory.VideoInputDevice));
            // The lambda captures the constructor arguments, so each streamer it creates gets the
            // same shared services and this system as its owner.
            _streamerFactory = new VideoSystemStreamerFactory((id) => new VideoStreamerDirectShow(
                id,
                this,
                clockFactory,
                timerFactory, 
                dsGraphSettings,
                schedulers,
                messagePump), _connectivityService);
        }


        public override IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService => _connectivityService;
        public override IHardwareSystemInitializer Initializer => _initializer;
        public override MelraLin.Collect.Core.IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory => _streamerFactory;

        public override void Dispose()
        {
            // A repeated Dispose call returns here without touching the connectivity service
            // again.
            if(_isDisposed)
                return;
            try
            {
                _connectivityService.Dispose();
            }
            finally
            {
                // Set in finally so that a throwing connectivity Dispose still marks the system
                // disposed, and a later call returns at once instead of trying again.
                _isDisposed = true;
            }
        }
    }
}
