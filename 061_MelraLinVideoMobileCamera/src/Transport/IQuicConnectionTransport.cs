/*
 * Wraps a platform-specific QUIC connection so callers can accept peer-opened streams, open their
 * own, and close or dispose it.
 */
using System.Net;
using System.Net.Quic;
using System.Threading.Tasks;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Internal abstraction for platform-specific QUIC connections.
/// </summary>
internal interface IQuicConnectionTransport
{
    IPEndPoint RemoteEndPoint { get; }

    ValueTask<QuicStream> AcceptInboundStreamAsync(System.Threading.CancellationToken cancellationToken);

    ValueTask<QuicStream> OpenOutboundStreamAsync(QuicStreamType type);

    /// <summary>
    /// The error code is the application-level code sent to the peer when the connection closes.
    /// </summary>
    ValueTask CloseAsync(long errorCode);

    ValueTask DisposeAsync();
}
