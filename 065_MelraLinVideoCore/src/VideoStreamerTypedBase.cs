/*
 * Gives typed camera streamers two nested disposable scopes. An open scope is built when a source
 * is opened, and an acquisition scope is built on start from that open scope, the buffer duration,
 * the sink pool and the source. Derived classes supply only the two factory methods, and the
 * handlers create, replace and dispose the scopes under SyncRoot, so open must come before start.
 */
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Time;
using MelraLin.Utils.Utils;

namespace MelraLin.Video.Core;

public abstract class VideoStreamerTypedBase<TVideoSource, TOpenScope, TAcquisitionScope> : VideoStreamerBase
    where TVideoSource : VideoSource
    where TOpenScope : class, IDisposable
    where TAcquisitionScope : class, ICameraAcquisitionScope, IDisposable
{
    protected TAcquisitionScope? AcquisitionScope;
    protected TOpenScope? OpenScope;
    private bool _isDisposed;
    protected readonly object SyncRoot = new ();
    protected TVideoSource? VideoSource;

    protected VideoStreamerTypedBase(VideoSourceIdentifier videoSourceIdentifier,
        IHardwareSystemInitializer initializer,
        IHardwareSystemConnectivityService<DomainModel.Video.VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> connectivityService,
        IPrecisionClockFactory clockFactory,
        bool closeCameraOnDisconnect) :
        base(videoSourceIdentifier,
            initializer,
            connectivityService,
            clockFactory,
            closeCameraOnDisconnect)
    {
    }

    /// <summary>
    /// Null whenever no acquisition scope exists, such as before start or after stop.
    /// </summary>
    public override IPrecisionClock? Clock => AcquisitionScope?.Clock;


    public override void Dispose ()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            // The acquisition scope is disposed before the open scope it was built from.
            lock (SyncRoot)
            {
                AcquisitionScope?.Dispose();
                AcquisitionScope = default;

                OpenScope?.Dispose();
                OpenScope = default;
            }
        }
        finally
        {
            // Runs in finally so the base class is disposed even if a scope's Dispose throws.
            base.Dispose();
            _isDisposed = true;
        }
    }


    protected override Task HandleCloseAsync ()
    {
        lock (SyncRoot)
        {
            OpenScope?.Dispose();
            OpenScope = default;
        }

        return Task.CompletedTask;
    }

    protected override Task HandleOpenAsync (VideoSource videoSource)
    {
        lock (SyncRoot)
        {
            // The cast throws InvalidCastException when the source is not a TVideoSource, before
            // any scope is touched.
            VideoSource = (TVideoSource)videoSource;
            // Scopes from an earlier open are disposed, acquisition first, so reopening replaces
            // them rather than keeping them.
            AcquisitionScope?.Dispose();
            AcquisitionScope = default;
            OpenScope?.Dispose();
            OpenScope = default;
            OpenScope = CreateOpenScope((TVideoSource)videoSource);
        }

        return Task.CompletedTask;
    }


    protected override Task HandleStartAsync (TimeSpan bufferDuration,
        IRef<IVideoSinkPool> videoSinkRef)
    {
        lock (SyncRoot)
        {
            AcquisitionScope?.Dispose();
            // Relies on HandleOpenAsync having set OpenScope and VideoSource. The null-forgiving
            // operators add no check, so a start without an open passes null to
            // CreateAcquisitionScope.
            AcquisitionScope = CreateAcquisitionScope(OpenScope!, bufferDuration, videoSinkRef, VideoSource!);
        }

        return Task.CompletedTask;
    }


    protected override Task HandleStopAsync ()
    {
        lock (SyncRoot)
        {
            AcquisitionScope?.Dispose();
            AcquisitionScope = default;
        }

        return Task.CompletedTask;
    }


    protected abstract TAcquisitionScope CreateAcquisitionScope (TOpenScope openScope,
        TimeSpan bufferDuration,
        IRef<IVideoSinkPool> videoSinkRef,
        TVideoSource videoSource);

    protected abstract TOpenScope CreateOpenScope (TVideoSource videoSource);
}
