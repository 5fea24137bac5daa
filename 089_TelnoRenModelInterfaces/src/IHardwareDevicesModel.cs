/*
 * Generic disposable model exposing a read-only observable list of devices of type T.
 */
using System;
using DynamicData;

namespace TelnoRen.Model.Interfaces;

public interface IHardwareDevicesModel<T> : IDisposable
{
    IObservableList<T> Devices { get; }
}
