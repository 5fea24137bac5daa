/*
 * Records whether a Spinnaker acquisition stop is proven, exposing SdkTeardownConfirmed and
 * EndAcquisitionResult after End. Begin notes the start attempt, and End uses that note to
 * classify the EndAcquisition outcome.
 */
namespace MelraLin.Video.Spinnaker;

using global::MotionCatalyst.Logging;
using SpinnakerNET;
using System;

internal sealed class SpinnakerTransportTeardown
{
    private volatile bool _acquisitionAttempted;

    private volatile bool _sdkTeardownConfirmed;

    private volatile string? _endAcquisitionResult;

    internal bool SdkTeardownConfirmed => _sdkTeardownConfirmed;

    internal string EndAcquisitionResult => _endAcquisitionResult;

    internal void Begin(IManagedCamera camera)
    {
        // Set before the SDK call, so a start that throws still counts as attempted.
        _acquisitionAttempted = true;
        camera.BeginAcquisition();
    }

    internal void End(IManagedCamera camera)
    {
        try
        {
            camera.EndAcquisition();
            _endAcquisitionResult = "none";
            _sdkTeardownConfirmed = true;
        }
        catch (SpinnakerException ex) when (ex.ErrorCode == Error.SPINNAKER_ERR_NOT_INITIALIZED)
        {
            _endAcquisitionResult = ex.ErrorCode.ToString();
            // Without a start attempt nothing was streaming, so not-initialized confirms teardown.
            // After an attempt it leaves the flag false.
            if (!_acquisitionAttempted)
            {
                _sdkTeardownConfirmed = true;
                return;
            }

            Log.Video.Warn(
                ex,
                "EndAcquisition reported the camera was not initialized after a start was attempted; treating the SDK transport as not proven stopped");
        }
        catch (Exception ex)
        {
            // Any other failure leaves teardown unconfirmed and records the SDK error code or the
            // exception type name.
            _endAcquisitionResult = ex is SpinnakerException spinnakerException
                ? spinnakerException.ErrorCode.ToString()
                : ex.GetType().Name;
            Log.Video.Warn(ex, $"Error stopping Spinnaker acquisition");
        }
    }
}
