/*
 * Defines how device sources publish the devices they can see as a live observable list while also
 * creating streamers, and how hardware devices report their identifier.
 */
namespace MelraLin.MotionCatalyst.DomainModel.Collect;

using DynamicData;
using System;

public interface IDeviceConnectivity<TIdentifier, out TStreamer> : IDisposable, IStreamerFactory<TIdentifier, TStreamer>
{
  /// <summary>
  /// Gets the available devices.
  /// </summary>
  IObservableList<TIdentifier> AvailableDevices { get; }
}

public interface IHardwareDeviceIdentifier<out TIdentifier>
{
  TIdentifier Identifier { get; }
}
