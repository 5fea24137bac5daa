namespace MelraLin.Video.IDS;

using System;
using System.Threading;
using Interop;
using Error;
using static MelraLin.Video.IDS.Interop.uEye;
using global::MotionCatalyst.Logging;

public sealed partial class UEyeCameraAcquisitionScope
{
  /// <summary>
  /// Stops the frame events and the live video, hands the image memory back from the driver, then
  /// releases the preallocated frames, the pool lock, the clock and the pool reference. Only an
  /// explicit Dispose does this; each failing step is logged and the rest still runs.
  /// </summary>
  private void Dispose(bool disposing)
  {
    using Lock.Scope _ = _syncRoot.EnterScope();
    if (_isDisposed)
    {
      return;
    }

    _isDisposed = true;

    if (!disposing)
    {
      return;
    }

    Try(() => _events.Dispose(), "Unsubscribing the frame events failed");
    Try(() => _uEyeMessages.Dispose(), "Unsubscribing the camera messages failed");

    if (!_cameraOpenScope.Handle.IsInvalid)
    {
      Try(() =>
      {
        int nRet = _api.is_StopLiveVideo(_cameraOpenScope.Handle, IS.WAIT);
        UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_StopLiveVideo), nRet);
        nRet = _api.is_ClearSequence(_cameraOpenScope.Handle);
        UEyeError.ThrowExceptionForError(_api, _cameraOpenScope.Handle, nameof(_api.is_ClearSequence), nRet);
      }, "Stopping the live video failed");

      lock (_enqueuedBuffers)
      {
        foreach (EnqueuedBuffer enqueuedBuffer in _enqueuedBuffers)
        {
          DequeueBuffer(enqueuedBuffer);
        }

        _enqueuedBuffers.Clear();
      }
    }

    if (_allocatedFrames is not null)
    {
      for (int i = 0; i < _allocatedFrames.Length; i++)
      {
        try
        {
          _allocatedFrames[i].Dispose();
        }
        catch (Exception e)
        {
          Log.Video.Warn(e, "Releasing a frame failed");
        }
      }
    }

    Try(() => _sinkLock?.Dispose(), "Releasing the buffer pool lock failed");
    Try(() => _clockSync?.Dispose(), "Disposing the clock sync failed");
    Try(() => (Clock as IDisposable)?.Dispose(), "Disposing the clock failed");
    Try(() => _videoBufferPoolRef.Dispose(), "Releasing the buffer pool failed");
  }

  private static void Try(Action action, string message)
  {
    try
    {
      action();
    }
    catch (Exception e)
    {
      Log.Video.Warn(e, message);
    }
  }
}
