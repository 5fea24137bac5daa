namespace MelraLin.Video.ML.Preprocessing;

public sealed partial class PreprocessorZeroCopyGpu
{
    private bool _isDisposed;

    /// <summary>
    /// Releases the barrier resources (waiting for in-flight barriers first, see ReleaseBarrierResources), the DML
    /// allocation, the effect chains, the tensor output, the async dispatcher and this preprocessor's device share.
    /// A second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        _isDisposed = true;
        using (_barrierLock.EnterScope())
        {
            ReleaseBarrierResources();
        }

        FreeDmlAllocation();
        foreach (var effectChain in _effectChains)
        {
            effectChain?.Dispose();
        }

        _asyncDispatcher?.Dispose();
        _tensorOutput.Dispose();
        _deviceWithPools.Dispose();
    }
}
