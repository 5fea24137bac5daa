namespace MelraLin.Collect.Core.Audio {
    /// <summary>
    /// A hardware system of audio devices: connectivity, initialization and streamers.
    /// </summary>
    public interface IHardwareSystemAudio : IHardwareSystemStreamer<AudioDeviceTypeEnum, AudioDeviceIdentifier, AudioDeviceAddress, IAudioDeviceStreamer> {
    }
}
