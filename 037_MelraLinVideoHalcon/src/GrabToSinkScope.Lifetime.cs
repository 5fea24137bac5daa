using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Standards;
using MotionCatalyst.Logging;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.Halcon;

public sealed partial class GrabToSinkScope
{
    /// <summary>
    /// Takes ownership of the pool reference. The pixel format is chosen and locked on the device
    /// first, the clocks are synchronized, and frames grabbed on the grab thread are handed to the
    /// pool on an event loop of their own, so a slow pool never stalls the grabbing. A failure tears
    /// down what was set up and is rethrown.
    /// </summary>
    public GrabToSinkScope(
        HOpenScopeBase openScope,
        IPrecisionClockFactory clockFactory,
        Ref<IVideoBufferPool> videoBufferPool,
        VideoSource videoSource)
    {
        ArgumentNullException.ThrowIfNull(openScope);
        ArgumentNullException.ThrowIfNull(clockFactory);
        _videoBufferPool = videoBufferPool;
        _videoSource = videoSource ?? throw new ArgumentNullException(nameof(videoSource));

        try
        {
            _pixelFormat = SFNCHelper.SetupAndLockPixelFormat(openScope.Settings);
            _clock = clockFactory.CreateClock(highPrecision: true);
            _clockSync = new GrabToSinkClockSync(_clock);

            _frames = new Subject<GrabScope.Image>();
            _scheduler = new EventLoopScheduler(start => new Thread(start) { Name = "Halcon frames to sink", IsBackground = true });
            _framesSubscription = _frames.ObserveOn(_scheduler).SubCatchLog(HandleImage);

            // The grab thread starts last, when everything the frames go through exists.
            _grabScope = new DependentCompositeDisposable<GrabScope>(new GrabScope(openScope, _frames.OnNext));
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Stops grabbing first, then the frame hand-over, then releases the clock sync, the pixel
    /// format lock and the pool reference. Each step is skipped when the constructor failed before
    /// it was set up.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        _isDisposed = true;

        try
        {
            _grabScope?.Dispose();
        }
        catch (Exception e)
        {
            Log.Video.Error(e, "Stopping the Halcon grab failed");
        }

        _framesSubscription?.Dispose();
        _frames?.Dispose();
        _scheduler?.Dispose();
        _clockSync?.Dispose();
        (_clock as IDisposable)?.Dispose();
        _pixelFormat?.Dispose();
        _videoBufferPool.Dispose();
    }
}
