using System;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Represents a connected client with a control stream and event-driven accepting of additional streams.
/// </summary>
public interface IClientConnection : IDisposable
{
    /// <summary>
    /// Identifies this connection; the value format is defined by the implementation.
    /// </summary>
    string ConnectionId { get; }

    /// <summary>
    /// Provides a framed transport for the control stream.
    /// </summary>
    IStreamHandler ControlStream { get; }

    /// <summary>
    /// Fired when an additional data stream (e.g. video, files) is accepted.
    /// </summary>
    event EventHandler<IStreamHandler>? StreamOpened;

    /// <summary>
    /// Fired when the transport client disconnects.
    /// </summary>
    event EventHandler Disconnected;
}
