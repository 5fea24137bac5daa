using System;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;

namespace MelraLin.Video.PointGrey;

internal sealed partial class AcquisitionCallback
{
    /// <summary>
    /// Marks the acquisition disposed first, so late image callbacks are ignored, then stops the
    /// capture. Only an explicit Dispose releases the shared clock.
    /// </summary>
    void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        if (!_pContext.IsInvalid && !_pContext.IsClosed)
            StopCapture(null);

        if (disposing)
            _clock.Dispose();
    }
}
