/*
 * Forwards every call to a start scope reached through a shared reference, without owning the
 * scope. Disposing releases only that reference, and the scope is unreachable from here
 * afterwards.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.Core;
using MelraLin.Utils.Types;
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Wraps a shared reference to a <see cref="IVideoDeviceStartScope"/> that is owned elsewhere.
/// It only forwards requests, and disposing it releases its own reference and nothing more.
/// </summary>
internal sealed class NonOwningVideoDeviceStartScope : IVideoDeviceStartScope
{
    public NonOwningVideoDeviceStartScope(Ref<IVideoDeviceStartScope> scopeRef)
    {
        _scopeRef = scopeRef;
    }

    /// <summary>
    /// After disposal this yields null instead of throwing, so the pool can be read without
    /// catching.
    /// </summary>
    public IVideoBufferPool? BufferPool => _scopeRef?.Value.BufferPool;

    /// <summary>
    /// Every forwarding method goes through here, so each one throws ObjectDisposedException once
    /// the reference has been cleared.
    /// </summary>
    IVideoDeviceStartScope Scope =>
        _scopeRef?.Value ?? throw new ObjectDisposedException(nameof(NonOwningVideoDeviceStartScope));

    public TimeInterval GetAvailableDataInterval() => Scope.GetAvailableDataInterval();

    public Task<Ref<IVideoFramesForInterval>> RequestVideoFramesForInterval(
        TimeInterval captureInterval,
        TimeSpan timeout,
        CancellationTokenSource cts,
        IProgress<TimeSpan>? gatherProgressDuration = null,
        IProgress<double>? gatherProgress = null) =>
        Scope.RequestVideoFramesForInterval(captureInterval, timeout, cts, gatherProgressDuration, gatherProgress);

    Ref<IVideoDeviceStartScope>? _scopeRef;

    public void Dispose()
    {
        // The field is cleared before the reference is released, so a second Dispose finds null
        // and releases nothing twice.
        var scopeRef = _scopeRef;
        _scopeRef = null;
        scopeRef?.Dispose();
    }
}
