/*
 * Abstract base for a video hardware system: it records which source types it handles and leaves
 * connectivity, initialization, streamer creation and disposal to subclasses, which callers reach
 * through the IHardwareSystemVideo members.
 */
#region

using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;

#endregion

namespace MelraLin.Video.Core
{
    public abstract class HardwareSystemVideoBase :
        IHardwareSystemVideo
    {
        /// <summary>
        /// The params array is stored as given, so a call with no arguments yields an empty Types
        /// array.
        /// </summary>
        protected HardwareSystemVideoBase(params VideoSourceTypeEnum[] types)
        {
            Types = types;
        }

        public VideoSourceTypeEnum[] Types { get; }

        public abstract
            IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress>
            ConnectivityService { get; }

        public abstract IHardwareSystemInitializer Initializer { get; }

        public abstract IHardwareSystemStreamerFactory<VideoSourceIdentifier, IVideoSourceStreamer> StreamerFactory
        { get; }

        public abstract void Dispose();
    }
}
