/*
 * Shared base for video hardware systems: derived classes supply the initializer, connectivity
 * service and streamer factory. This class exposes availability from the initializer's Initialized
 * flag and runs a post-initialization hook only when Initialize reports success.
 */
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using ReactiveUI;
using System;

namespace MelraLin.Collect.Core.Video
{
    public abstract class HardwareSystemVideoBase : IHardwareSystemVideo
    {
        public abstract IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> ConnectivityService { get; }

        public abstract IHardwareSystemInitializer Initializer { get; }

        protected HardwareSystemVideoBase(params VideoSourceTypeEnum[] types)
        {
            Types = types;
        }

        /// <summary>
        /// WhenAnyValue emits the current Initialized value on subscription and then later changes,
        /// as long as the initializer raises property notifications.
        /// </summary>
        public IObservable<bool> IsAvailable => Initializer.WhenAnyValue(x => x.Initialized);

        public abstract IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory { get; }

        public void StartInitialization()
        {
            if (Initializer.Initialize())
            {
                OnPostInitialization();
            }
        }

        protected virtual void OnPostInitialization()
        {

        }

        public abstract void Dispose();

        public VideoSourceTypeEnum[] Types { get; }
    }
}
