using System;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Source of connected Apple USB device state.
/// </summary>
internal interface IAppleDeviceSource
{
    /// <summary>
    /// True when at least one USB-capable Apple device is present.
    /// </summary>
    bool IsAppleDeviceConnected();

    /// <summary>
    /// Begins watching for device arrival and removal and invokes the callbacks.
    /// Returns the watch handle; Dispose stops watching.
    /// </summary>
    IDisposable Watch(Action onArrived, Action onRemoved);
}
