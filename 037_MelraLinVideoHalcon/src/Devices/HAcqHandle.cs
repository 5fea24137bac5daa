/*
 * Wraps a HALCON frame grabber handle so it closes through CloseFramegrabber at most once, whether
 * on Dispose or in the finalizer, and converts implicitly to HTuple for operator calls.
 */
using System;
using HalconDotNet;

namespace MelraLin.Video.Halcon.Devices;

public sealed class HAcqHandle(HTuple acqHandle) : IDisposable
{
    private bool _isDisposed = false;

    public HTuple AcqHandle { get; private set; } = acqHandle;

    public static implicit operator HTuple(HAcqHandle t) => t.AcqHandle;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool isDisposing)
    {
        try
        {
            if (_isDisposed)
                return;
        
            if (AcqHandle != null)
                HOperatorSet.CloseFramegrabber(AcqHandle);

            AcqHandle = null;
        }
        finally
        {
            // This is set in finally, so a CloseFramegrabber that throws still marks the handle
            // disposed and no later call retries the close.
            _isDisposed = true;
        }
    }

    ~HAcqHandle() => Dispose(false);
}
