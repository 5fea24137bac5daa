/*
 * Tries to create a streamer for a device identifier; in and out variance widens which factories
 * substitute.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IHardwareSystemStreamerFactory<in TDeviceIdentifier, out TDeviceStreamer>
    {
        TDeviceStreamer TryCreateStreamer(TDeviceIdentifier identifier);
    }
}
