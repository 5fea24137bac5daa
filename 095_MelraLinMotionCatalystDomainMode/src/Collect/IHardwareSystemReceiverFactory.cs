/*
 * Tries to create a receiver for a device identifier; in and out variance widens which factories
 * substitute.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IHardwareSystemReceiverFactory<in TDeviceIdentifier, out TDeviceReceiver>
    {
        TDeviceReceiver TryCreateReceiver(TDeviceIdentifier identifier);
    }
}
