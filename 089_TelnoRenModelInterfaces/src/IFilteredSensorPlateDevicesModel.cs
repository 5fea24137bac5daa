/*
 * A disposable model that publishes device collections through non-blocking observables: the full
 * device list and a filtered set grouped under descriptions.
 */
using System;
using System.Collections.Generic;
using MelraLin.Collect.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Rx;

namespace TelnoRen.Model.Interfaces
{
    public interface IFilteredSensorPlateDevicesModel : IDisposable
    {
        /// <summary>
        /// Unfiltered devices.
        /// </summary>
        INonBlockingObservable<IReadOnlyCollection<IDataDeviceModel>> Devices { get; }
        /// <summary>
        /// Each entry pairs a description with its devices.
        /// </summary>
        INonBlockingObservable<IReadOnlyCollection<DeviceDescriptionAndDevices>> FilteredDevices { get; }
    }
}
