/*
 * Gives the shared device status base the force plate's data monitor, its identifier, and its
 * connection state, which is observed on the device view model rather than on the data device.
 */
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.Collect.Core.ForcePlate;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public abstract class DeviceStatusDebugViewForcePlateVM : DeviceStatusDebugViewVM
{
    protected DeviceStatusDebugViewForcePlateVM(IHardwareDeviceForcePlateVM deviceVM)
        : base(
            deviceVM.DataDevice.DataMonitor,
            deviceVM,
            deviceVM.WhenAnyValue(v => v.IsConnected),
            deviceVM.DataDevice.Identifier.Identifier)
    {
    }

}
