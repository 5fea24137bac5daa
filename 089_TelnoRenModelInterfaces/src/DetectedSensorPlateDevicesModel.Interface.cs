/*
 * Exposes the detected sensor plate devices as non-blocking observables, and a filtered collection
 * of SensorPlateDeviceWithHardwareDevices entries.
 */
using MelraLin.Collect.Core;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces {
    public interface IDetectedSensorPlateDevicesModel: IDisposable {
        INonBlockingObservable<IReadOnlyCollection<IDataDeviceModel>> SensorPlateDevices { get; }
        INonBlockingObservable<IReadOnlyCollection<SensorPlateDeviceWithHardwareDevices>> FilteredSensorPlateDevices { get; }
    }
}
