using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using Ml = MelraLin.Video.ML.MotionCapture;

namespace TelnoRen.Model.Capture;

/// <summary>
/// Owns the session's motion capture service reference. Replacing the service releases the
/// previous one, while takes in progress share the current service instead of owning one each.
/// </summary>
internal sealed class MotionCaptureServiceSlot : IDisposable
{
    /// <summary>
    /// Replace, TryShare and Dispose all take this lock, so a share cannot hand out a reference
    /// that a concurrent replace or dispose is releasing.
    /// </summary>
    readonly object _gate = new();
    Ref<Ml.IMotionCaptureService>? _current;
    bool _isDisposed;

    public void Replace(Ml.IMotionCaptureService service)
    {
        ArgumentNullException.ThrowIfNull(service);
        Ref<Ml.IMotionCaptureService> previous;
        lock (_gate)
        {
            if (_isDisposed)
            {
                // Nothing waiting on the service anymore; drop the late one.
                previous = Ref.Own(service);
            }
            else
            {
                previous = _current ?? default(Ref<Ml.IMotionCaptureService>);
                _current = Ref.Own(service);
            }
        }
        // Released outside the lock so the service's own teardown never runs while holding the
        // gate.
        previous.Dispose();
    }

    public Ref<Ml.IMotionCaptureService>? TryShare()
    {
        lock (_gate)
        {
            // Each caller gets its own shared reference and must dispose it; null once disposed or
            // before any service was set.
            return _isDisposed || _current == null ? default : _current.Value.Share();
        }
    }

    public void Dispose()
    {
        Ref<Ml.IMotionCaptureService> current;
        lock (_gate)
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            current = _current ?? default(Ref<Ml.IMotionCaptureService>);
            _current = default;
        }
        // Outside the lock, as in Replace; a second Dispose returns early and never releases
        // twice.
        current.Dispose();
    }
}
