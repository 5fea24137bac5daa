using MotionCatalyst.Logging;

namespace MelraLin.Video.Spinnaker;

public sealed partial class SpinnakerAcquisitionScope
{
    /// <summary>
    /// Stops the acquisition worker (which ends the acquisition on its way out), then applies the
    /// shared cleanup policy: buffers the SDK may still write into are kept for the rest of the
    /// process and the camera is quarantined when the teardown is unproven; after a confirmed stop
    /// the zero-copy buffers go back to the SDK. The timestamp strategy, the clock and the pool
    /// reference are released last. Also tears down a partly built scope from the constructor.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        var worker = _acquisitionThread;
        var workerExited = true;
        var sdkTeardownConfirmed = true;
        if (worker is not null)
        {
            try
            {
                worker.Dispose();
            }
            catch (Exception ex)
            {
                Log.Video.Error(ex, "Failed to stop the acquisition thread");
            }

            workerExited = worker.WorkerExited;
            sdkTeardownConfirmed = worker.SdkTeardownConfirmed;
        }

        try
        {
            RetainIfTeardownUnproven(
                workerExited,
                sdkTeardownConfirmed,
                buffersRegisteredWithSdk: _isZeroCopy,
                RetainForProcessLifetime,
                _videoSource.Identifier,
                _camera,
                worker,
                worker?.EndAcquisitionResult,
                IsCameraUnplugged(_isCameraListed),
                _zeroCopyPool);

            if (!MustRetainBuffers(workerExited, sdkTeardownConfirmed))
                _zeroCopyPool?.ReturnBufferOwnershipAfterConfirmedStop();
        }
        catch (Exception ex)
        {
            Log.Video.Error(ex, "Failed to apply the teardown policy; retaining the camera buffers");
            RetainForProcessLifetime();
        }

        _timestampStrategy?.Dispose();
        _clock.Dispose();
        _videoBufferPool.Dispose();
    }
}
