/*
 * Wraps a Direct3D 12 fence behind IDmlBarrierFence and lets callers block, with a timeout, until
 * the fence reaches the latest reserved value. ReserveNextValue raises PendingValue by one.
 * WaitForCompletion returns at once if CompletedValue has already reached it. Otherwise it
 * registers an auto-reset event for that value and waits on it. After a first timeout, later waits
 * return false without blocking unless the fence has caught up by then.
 */
using SharpDX.Direct3D12;

namespace MelraLin.Video.ML.Preprocessing;

internal sealed class D3D12BarrierFence : IDmlBarrierFence
{
    private Fence fence;

    public D3D12BarrierFence(Fence fence)
    {
        this.fence = fence;
    }

    public long CompletedValue => fence.CompletedValue;

    public void SetEventOnCompletion(long value, IntPtr eventHandle)
    {
        fence.SetEventOnCompletion(value, eventHandle);
    }
}

internal sealed class DmlBarrierCompletion : IDisposable
{
    private IDmlBarrierFence fence;
    private readonly EventWaitHandle _completionEvent;

    public DmlBarrierCompletion(IDmlBarrierFence fence)
    {
        this.fence = fence;
        _completionEvent = new EventWaitHandle(initialState: false, EventResetMode.AutoReset);
    }

    public long PendingValue { get; private set; }
    public bool HasTimedOut { get; private set; }

    public long ReserveNextValue()
    {
        var value = PendingValue + 1;
        PendingValue = value;
        return value;
    }

    public bool WaitForCompletion(TimeSpan timeout)
    {
        // Both sides are compared as unsigned, so a negative fence value counts as larger than any
        // non-negative pending value.
        if ((ulong)fence.CompletedValue >= (ulong)PendingValue)
            return true;

        if (HasTimedOut)
            return false;

        fence.SetEventOnCompletion(PendingValue, _completionEvent.SafeWaitHandle.DangerousGetHandle());

        if (_completionEvent.WaitOne(timeout))
            return true;

        HasTimedOut = true;
        return false;
    }

    public void Dispose()
    {
        _completionEvent.Dispose();
    }
}
