/*
 * Contract for a disposable DynamicData observable list of sensor plate device view models.
 */
using DynamicData;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ISensorPlateDevicesListVM : IDisposable
    {
        IObservableList<ISensorPlateDeviceVM> SensorPlateDevicesList { get; }
    }
}
