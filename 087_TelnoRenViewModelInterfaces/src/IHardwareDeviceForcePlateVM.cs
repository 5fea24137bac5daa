/*
 * Specializes a hardware device for force plates. It redeclares DataDevice as IForcePlateDevice,
 * which hides the base IDataDeviceModel property for callers of this interface, and adds a
 * transformation view model and sensor info text.
 */
using MelraLin.Collect.Core.ForcePlate;
using System;

namespace TelnoRen.ViewModel.Interfaces
{

    public interface IHardwareDeviceForcePlateVM : IHardwareDeviceVM, IDisposable
    {
        IHardwareDeviceTransformationForcePlateVM TransformationVM { get; }

        IForcePlateDevice DataDevice { get; }

        string ForcePlateSensorInfo { get; }
    }
}
