/*
 * Keeps an observable list of device identifiers and returns an address for one, or null.
 */
using System;
using DynamicData;

namespace MelraLin.Collect.Core {
    public interface IHardwareSystemConnectivityService<out TType, TIdentifier, TAddress> : IDisposable where TAddress : struct {
        IObservableList<TIdentifier> Devices { get; }

        TType[] Types { get; }

        TAddress? TryGetAddress(TIdentifier identifier);
    }
}
