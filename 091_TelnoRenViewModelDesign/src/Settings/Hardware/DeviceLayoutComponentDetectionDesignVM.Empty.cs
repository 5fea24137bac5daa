using TelnoRen.ViewModel.Interfaces.Settings.Hardware;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

/// <summary>
/// Empty because the interface requires no members here.
/// </summary>
public sealed partial class DeviceLayoutComponentDetectionDesignVM : IDeviceLayoutComponentDetectionVM
{
}
