/*
 * Declares the contracts for hardware systems: a system's device types, initializer and
 * connectivity service; a connectivity service exposing a live identifier list; and a streaming
 * system that adds a streamer factory.
 */
using System;
using TelnoRen.Collect.HardwareVersions;

namespace MelraLin.Collect.Core
{
    public interface IHardwareSystemConnectivityService<out TType, TIdentifier> : IDisposable
    {
        DynamicData.IObservableList<TIdentifier> Devices { get; }
        TType[] Types { get; }
    }

    public interface IHardwareSystemStreamer<out TType, TIdentifier, out TStreamer> : IHardwareSystem<TType, TIdentifier>
    {
        MelraLin.MotionCatalyst.DomainModel.Collect.IHardwareSystemStreamerFactory<TIdentifier, TStreamer> StreamerFactory { get; }
    }

    public interface IHardwareSystem<out TType, TIdentifier> : IDisposable
    {
        TType[] Types { get; }
        IHardwareSystemInitializer Initializer { get; }
        IHardwareSystemConnectivityService<TType, TIdentifier> ConnectivityService { get; }
    }
}
