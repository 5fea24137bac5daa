/*
 * Adds a settable force plate identifier to the shared transformation model and leaves it at its
 * default value.
 */
using MelraLin.Collect.Core.ForcePlate;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design.Hardware;

public class HardwareDeviceTransformationForcePlateDesignVM : HardwareDeviceTransformationDesignVM, IHardwareDeviceTransformationForcePlateVM
{
    public ForcePlateIdentifier DeviceId { get; set; }
}
