using System.Runtime.InteropServices;

namespace MelraLin.Video.FFMS2;

/// <summary>
/// Keeps an object (typically a delegate handed to native code as a callback) reachable until
/// disposed, so the garbage collector cannot collect it while native code may still call it.
/// </summary>
public sealed class DisposableGCHandle : IDisposable
{
    private GCHandle _handle;

    public DisposableGCHandle(object target, GCHandleType type = GCHandleType.Normal)
    {
        ArgumentNullException.ThrowIfNull(target);
        _handle = GCHandle.Alloc(target, type);
    }

    public object? Target => _handle.IsAllocated ? _handle.Target : null;

    public void Dispose()
    {
        if (_handle.IsAllocated)
        {
            _handle.Free();
        }
    }
}
