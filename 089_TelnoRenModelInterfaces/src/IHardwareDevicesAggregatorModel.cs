/*
 * Disposable model exposing one observable list of IDataDeviceModel devices.
 */
using System;
using DynamicData;
using MelraLin.Collect.Core;

namespace TelnoRen.Model.Interfaces;

public interface IHardwareDevicesAggregatorModel : IDisposable
{
    IObservableList<IDataDeviceModel> Devices { get; }
}
