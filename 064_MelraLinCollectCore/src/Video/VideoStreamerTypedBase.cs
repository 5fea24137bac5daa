/*
 * A generic camera streamer that splits device state into two disposable scopes. The open scope
 * lives from open to close, and the acquisition scope lives from start to stop and is built from
 * the open scope. Subclasses supply both scopes through the two factory methods. Every handler
 * swaps the scope fields under SyncRoot. Start fails unless open has run first. Once disposal
 * begins, open and start throw ObjectDisposedException.
 */
using System;
using System.Threading.Tasks;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Collect.Core.Video;

public abstract class VideoStreamerTypedBase<TVideoSource, TOpenScope, TAcquisitionScope> : VideoStreamerBase
    where TVideoSource : VideoSource
    where TOpenScope : class, IDisposable
    where TAcquisitionScope : class, ICameraAcquisitionScope, IDisposable
{
    /// <summary>
    /// Guards VideoSource and both scope fields against concurrent open, start, stop, close and
    /// dispose.
    /// </summary>
    protected readonly object SyncRoot = new object();

    protected TAcquisitionScope AcquisitionScope;
    protected TOpenScope OpenScope;

    private bool _isDisposed;
    private bool _isDisposing;
    protected TVideoSource VideoSource;

    protected VideoStreamerTypedBase(VideoSourceIdentifier videoSourceIdentifier, IHardwareSystemInitializer initializer,
        IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, bool closeCameraOnDisconnect) : base(
        videoSourceIdentifier, initializer, clockFactory, timerFactory, closeCameraOnDisconnect)
    {
    }

    /// <summary>
    /// Null whenever acquisition is not running, because the clock comes from the acquisition
    /// scope.
    /// </summary>
    public override IPrecisionClock Clock => AcquisitionScope?.Clock;

    public override void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        // The acquisition scope is disposed before the open scope it was created from. The finally
        // block runs base.Dispose and marks the object disposed even if a scope's Dispose throws.
        try
        {
            lock (SyncRoot)
            {
                // Set inside the lock so that open or start calls waiting on SyncRoot see it and
                // throw instead of creating new scopes.
                _isDisposing = true;

                AcquisitionScope?.Dispose();
                AcquisitionScope = null;

                OpenScope?.Dispose();
                OpenScope = null;
            }
        }
        finally
        {
            base.Dispose();
            _isDisposed = true;
        }
    }

    protected override Task HandleCloseAsync()
    {
        lock (SyncRoot)
        {
            // Only the open scope is released here; AcquisitionScope is not touched.
            OpenScope?.Dispose();
            OpenScope = null;
        }

        return Task.CompletedTask;
    }

    protected override Task HandleOpenAsync(VideoSource videoSource)
    {
        lock (SyncRoot)
        {
            ObjectDisposedException.ThrowIf(_isDisposing, this);

            VideoSource = (TVideoSource)videoSource;

            // Reopening tears down any running acquisition and the previous open scope before the
            // new scope is created.
            AcquisitionScope?.Dispose();
            AcquisitionScope = null;
            OpenScope?.Dispose();
            OpenScope = null;
            OpenScope = CreateOpenScope((TVideoSource)videoSource);
            // The pixel format is read only when the scope is a camera open scope, and the result
            // is assigned even when it has no value.
            if (OpenScope is ICameraOpenScope cameraOpenScope)
            {
                ActivePixelFormat = cameraOpenScope.GetCurrentPixelFormat();
            }
        }

        return Task.CompletedTask;
    }

    protected override Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef)
    {
        lock (SyncRoot)
        {
            TOpenScope openScope;
            // If disposal has begun or the camera is not open, this method disposes the buffer
            // pool reference before rethrowing. Once the reference reaches CreateAcquisitionScope,
            // this method no longer disposes it.
            try
            {
                ObjectDisposedException.ThrowIf(_isDisposing, this);

                AcquisitionScope?.Dispose();
                AcquisitionScope = null;

                openScope = OpenScope ??
                            throw new InvalidOperationException(
                                $"Cannot start {VideoSourceIdentifier}: the camera is not open");
            }
            catch
            {
                videoBufferPoolRef.Dispose();
                throw;
            }

            AcquisitionScope = CreateAcquisitionScope(openScope, bufferDuration, videoBufferPoolRef, VideoSource);
            if (OpenScope is ICameraOpenScope cameraOpenScope)
            {
                var currentPixelFormat = cameraOpenScope.GetCurrentPixelFormat();
                // Unlike open, this keeps the previous ActivePixelFormat when the camera reports
                // none.
                if (currentPixelFormat.HasValue)
                {
                    ActivePixelFormat = currentPixelFormat;
                }
            }
        }

        return Task.CompletedTask;
    }

    protected override Task HandleStopAsync()
    {
        lock (SyncRoot)
        {
            // The open scope is kept, so start can be called again without reopening the camera.
            AcquisitionScope?.Dispose();
            AcquisitionScope = null;
        }

        return Task.CompletedTask;
    }

    protected abstract TAcquisitionScope CreateAcquisitionScope(TOpenScope openScope, TimeSpan bufferDuration,
        Ref<IVideoBufferPool> videoBufferPoolRef, TVideoSource videoSource);

    protected abstract TOpenScope CreateOpenScope(TVideoSource videoSource);
}
