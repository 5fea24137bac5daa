/*
 * Forwards each call unchanged to the wrapped QuicConnection, so QuicClientConnection talks only
 * to IQuicConnectionTransport and its internal constructor can accept another implementation of
 * that interface.
 */
using System.Net;
using System.Net.Quic;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// Adapts a <see cref="QuicConnection"/> to <see cref="IQuicConnectionTransport"/>.
/// </summary>
internal sealed class QuicConnectionTransport : IQuicConnectionTransport
{
    private readonly QuicConnection _connection;

    public QuicConnectionTransport(QuicConnection connection)
    {
        _connection = connection;
    }

    public IPEndPoint RemoteEndPoint => _connection.RemoteEndPoint;

    public ValueTask<QuicStream> AcceptInboundStreamAsync(CancellationToken cancellationToken) =>
        _connection.AcceptInboundStreamAsync(cancellationToken);

    public ValueTask<QuicStream> OpenOutboundStreamAsync(QuicStreamType type) =>
        _connection.OpenOutboundStreamAsync(type);

    public ValueTask CloseAsync(long errorCode) => _connection.CloseAsync(errorCode);

    /// <summary>
    /// Disposes the wrapped QuicConnection itself; QuicClientConnection calls this only after
    /// cancelling its lifetime token and disposing its stream handlers.
    /// </summary>
    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}
