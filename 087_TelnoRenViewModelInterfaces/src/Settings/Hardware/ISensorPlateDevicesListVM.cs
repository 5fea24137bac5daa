/*
 * Exposes sensor plate device view models as a DynamicData observable list, and supports disposal.
 */
using DynamicData;
using System;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface ISensorPlateDevicesListVM : IDisposable
    {
        IObservableList<ISensorPlateDeviceVM> SensorPlateDevicesList { get; }
    }
}
