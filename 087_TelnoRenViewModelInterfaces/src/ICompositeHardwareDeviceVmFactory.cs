
/*
 * Wraps one hardware device view model into a named, versioned composite device view model.
 */
namespace TelnoRen.ViewModel.Interfaces
{
    public interface ICompositeHardwareDeviceVmFactory
    {
        ICompositeHardwareDeviceVM CreateCompositeDevice(IHardwareDeviceVM forceplateDeviceVM, string compositeDeviceName, int compositeDeviceVersion);
    }
}
