/*
 * Disposable watcher that exposes the available device identifiers as a DynamicData observable
 * list.
 */
using DynamicData;
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Collect
{
    public interface IDeviceConnectivity<TIdentifier> : IDisposable
    {
        IObservableList<TIdentifier> AvailableDevices { get; }
    }
}
