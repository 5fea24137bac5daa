using DynamicData;
using System;

namespace MelraLin.Collect.Core
{
    /// <summary>
    /// Provides basic abilities to query available hardware, and to/from receive data from. 
    /// </summary>
    /// <typeparam name="TIdentifier">An object that uniquely identifies a particular instance of hardware.</typeparam>    
    public interface IDeviceConnectivity<TIdentifier, out TStreamer> : IDisposable, IStreamerFactory<TIdentifier, TStreamer>
    {
        /// <summary>
        /// An observable list, so consumers see devices being added and removed; its identifiers
        /// are what CreateStreamer takes.
        /// </summary>
        IObservableList<TIdentifier> AvailableDevices { get; }
    }
}
