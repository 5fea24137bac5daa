using MelraLin.MotionCatalyst.DomainModel.Collect;

namespace MelraLin.Collect.Core.Audio {
    /// <summary>
    /// The audio devices of every audio hardware system, and the streamer for one of them.
    /// </summary>
    public interface IAudioDeviceConnectivityModel : IDeviceConnectivity<AudioDeviceIdentifier>, IStreamerFactory<AudioDeviceIdentifier, IAudioDeviceStreamer> {
    }
}
