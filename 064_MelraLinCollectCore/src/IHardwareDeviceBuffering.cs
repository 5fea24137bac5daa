/*
 * Adds buffering to a device: Start takes a buffer and returns a disposable, and IsBuffering
 * reports its state.
 */
using System;

namespace MelraLin.Collect.Core {
    public interface IHardwareDeviceBuffering<TIdentifier, out TAddress, in TBuffer> : IHardwareDevice<TIdentifier, TAddress> {
        bool    IsBuffering         { get; }
        IDisposable Start(TBuffer   buffer);
    }
}
