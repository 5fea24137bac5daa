/*
 * Factory that tries to build a streamer for a given device identifier.
 */
namespace MelraLin.Collect.Core
{
    public interface IHardwareSystemStreamerFactory<in TDeviceIdentifier, out TDeviceStreamer>
    {
        TDeviceStreamer TryCreateStreamer(TDeviceIdentifier identifier);
    }
}
