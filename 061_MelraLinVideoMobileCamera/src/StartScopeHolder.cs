using MelraLin.Collect.Core.Video;

namespace MelraLin.Video.MobileCamera;

/// <summary>
/// Keeps the start scope currently handed out by a video device. It does not own the scope: Clear and Dispose
/// only forget it (the device disposes its acquisition scope itself).
/// </summary>
internal sealed class StartScopeHolder : IDisposable
{
    private readonly Lock _lock = new();
    private IVideoDeviceStartScope? _scope;
    private bool _isDisposed;

    /// <summary>The scope set last, or null.</summary>
    public IVideoDeviceStartScope? Current
    {
        get
        {
            lock (_lock)
                return _scope;
        }
    }

    public void Set(IVideoDeviceStartScope scope)
    {
        ArgumentNullException.ThrowIfNull(scope);
        lock (_lock)
        {
            ObjectDisposedException.ThrowIf(_isDisposed, this);
            _scope = scope;
        }
    }

    public void Clear()
    {
        lock (_lock)
            _scope = null;
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _isDisposed = true;
            _scope = null;
        }
    }
}
