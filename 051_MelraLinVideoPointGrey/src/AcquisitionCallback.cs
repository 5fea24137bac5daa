/*
 * Delivers camera frames through the native capture callback. Start prepares the timestamp
 * strategy, registers HandleImageEvent with fc2StartCaptureCallback, and returns the clock time
 * right after capture starts. On each image event the clock is read, the strategy may reject the
 * frame, and accepted frames go to the scope's handler with that time. Exceptions are caught in
 * the callback, so none reach the native caller.
 */
using System;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Core;
using MelraLin.Video.PointGrey.Error;
using MelraLin.Video.PointGrey.Interop;
using static MelraLin.Video.PointGrey.Interop.FlyCapture2_C;
using Log = MotionCatalyst.Logging.Log;
using PixelFormat = MelraLin.Video.PointGrey.Interop.fc2PixelFormat;
using TelnoRen.Utilities.Time;
using MelraLin.Utils;
using MelraLin.Utils.Types;
using TelnoRen.Utilities;
using MelraLin.Utils.Types.Extensions;
using System.Runtime.CompilerServices;
using TelnoRen.Utilities.Ref;


namespace MelraLin.Video.PointGrey;

internal sealed partial class AcquisitionCallback : IAcquisition
{
    readonly Ref<IPrecisionClock> _clock;
    /// <summary>
    /// Kept in a field so the delegate handed to native code stays reachable for as long as capture
    /// can call it.
    /// </summary>
    readonly fc2ImageEventCallback _imageEventCallback;
    readonly PointGreyContextHandle _pContext;
    readonly Common.ITimeStampingStrategy<fc2TimeStamp> _timestampStrategy;
    readonly PointGreyAcquisitionScope.ReceivedFrameDelegate _handleNewFrame;

    /// <summary>
    /// Checked first in HandleImageEvent, so events that arrive after disposal return at once.
    /// </summary>
    bool _isDisposed = false;
    
    public unsafe AcquisitionCallback(PointGreyContextHandle pContext, Common.ITimeStampingStrategy<fc2TimeStamp> timestampStrategy, Ref<IPrecisionClock> clock,
       PointGreyAcquisitionScope.ReceivedFrameDelegate handleNewFrame)
    {
        _pContext = pContext ?? throw new ArgumentNullException(nameof(pContext));
        _timestampStrategy = timestampStrategy ?? throw new ArgumentNullException(nameof(timestampStrategy));
        _clock = clock;
        _handleNewFrame = handleNewFrame ?? throw new ArgumentNullException(nameof(handleNewFrame));

        // Bound once here, so Start always registers this same delegate instance.
        _imageEventCallback = HandleImageEvent;
    }

    ~AcquisitionCallback() => Dispose(false);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public fc2Config SetConfig(fc2Config config)
    {
        // Callback mode changes only this field; the scope then applies the config with
        // fc2SetConfiguration before Start.
        config.numImageNotifications = 1;
        return config;
    }

    public unsafe TimeSpan Start()
    {
        // Runs before capture starts, so the strategy is ready before the first callback can fire.
        _timestampStrategy.BeforeStartCapture();
        PointGreyError.ThrowExceptionForError(fc2StartCaptureCallback(_pContext, _imageEventCallback, pCallbackData: null));

        // The scope keeps this as its start time and skips drop counting for the first 500 ms
        // after it.
        return _clock.Value.GetTimeSpan();
    }

    /// <summary>
    /// strongly recommended practice is to copy the image taken during the callback
    /// <para>
    /// http://softwareservices.ptgrey.com/Spinnaker/latest/class_spinnaker_1_1_i_array_interface.html#details
    /// </para>
    /// unless the HPC maxes out, then GF will figure out how to copy efficiently.
    /// </summary>
    unsafe void HandleImageEvent(fc2Image* image, void* pcallbackdata)
    {
        
        if (_isDisposed)
            return;

        try
        {
            // The clock is read before anything else, so the time is as close as possible to the
            // event's arrival.
            var clockTime = _clock.Value.GetTimeSpan();

            if (!_timestampStrategy.ImageEvent())
                return;


            _handleNewFrame.Invoke(image, clockTime);
        }
        catch (ReferenceCounterDisposedException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception e)
        {
            // Disposal exceptions end the callback silently; anything else is logged and
            // swallowed.
            Log.Video.Error(e);
        }
    }

    void StopCapture(object state)
    {
        try
        {
            // A failing stop is logged as a warning and not rethrown.
            PointGreyError.ThrowExceptionForError(fc2StopCapture(_pContext));
        }
        catch (Exception e)
        {
            Log.Video.Warn(e, "fc2StopCapture failed");
        }
    }
}
