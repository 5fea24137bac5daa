namespace TelnoRen.ViewModel.Interfaces.Hardware;

/// <summary>
/// Status of one force plate (state, sampling rate, samples received, last error), shown where a
/// hardware device status is; it adds no members to <see cref="IHardwareDeviceStatusVM"/>.
/// </summary>
public interface IForcePlateStatusVM : IHardwareDeviceStatusVM
{
}
