using System;
using System.Net.Quic;

namespace MelraLin.Video.MobileCamera.Transport;

/// <summary>
/// A transport read or write that fails because the peer is gone can arrive as
/// a <see cref="QuicException" />, an <see cref="OperationCanceledException" />
/// (a caller canceling an in-flight read), or an
/// <see cref="ObjectDisposedException" /> from a stream abandoned mid-read.
/// Anything rendering or counting connections calls this one test.
/// </summary>
internal static class TransportFaults
{
    internal static bool IsPeerGone(Exception ex) => ex switch
    {
        QuicException { QuicError: QuicError.ConnectionAborted
            or QuicError.StreamAborted
            or QuicError.OperationAborted } => true,
        OperationCanceledException => true,
        ObjectDisposedException d => d.ObjectName == typeof(QuicStreamHandler).FullName ||
                                    d.ObjectName == typeof(QuicStream).FullName,
        _ => false
    };
}
