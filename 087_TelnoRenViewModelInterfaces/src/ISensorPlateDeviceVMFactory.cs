/*
 * Factory contract that builds one sensor plate device view model from its description and
 * hardware devices.
 */
using TelnoRen.Model.Interfaces;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISensorPlateDeviceVMFactory
    {
        ISensorPlateDeviceVM CreateSensorPlateDeviceVM(SensorPlateDeviceWithHardwareDevices descAndDevices);
    }
}
