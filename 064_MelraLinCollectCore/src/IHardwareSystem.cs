/*
 * Groups one hardware family: its device types, an initializer, and a service that lists device
 * identifiers and resolves their addresses.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel;

namespace MelraLin.Collect.Core {
    public interface IHardwareSystem<out TType, TIdentifier, TAddress> : IDisposable, ISystemComponent where TAddress : struct {
        TType[] Types { get; }

        IHardwareSystemInitializer                              Initializer         { get; }
        IHardwareSystemConnectivityService<TType,TIdentifier,TAddress> ConnectivityService { get; }
    }
}
