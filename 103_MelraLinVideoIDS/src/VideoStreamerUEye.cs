/*
 * Runs an IDS uEye camera through the typed streamer base by supplying its open and acquisition
 * scopes, a pre-allocated native buffer pool and live statistics. Every read or change of
 * OpenScope and AcquisitionScope happens under SyncRoot. Each open builds a fresh scope, so a
 * pixel format chosen while the camera is open but idle is stored in _desiredPixelFormat and
 * pushed onto every new open scope. Configuration, statistics and pixel-format queries all read
 * the current open scope and give null, zero or an empty list when the camera is closed.
 */
using MelraLin.Collect.Core;
using MelraLin.DomainModel.Video;
using MelraLin.Collect.Core.Video;
using MelraLin.Video.IDS.Interop;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using System;
using System.Collections.Generic;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.IDS;

public sealed class VideoStreamerUEye : VideoStreamerTypedBase<VideoSourceUEye, UEyeCameraOpenScope, UEyeCameraAcquisitionScope>, IPixelFormatSelector
{
    private readonly IuEye _api;
    private readonly HardwareSystemConnectivityServiceVideoUEye _connectivityService;
    private readonly ISchedulers _schedulers;
    /// <summary>
    /// Null until a format is set through DesiredPixelFormat; closing the camera does not clear it.
    /// </summary>
    private ImagePixelFormatEnum? _desiredPixelFormat;

    public VideoStreamerUEye(
        VideoSourceIdentifier videoSourceIdentifier,
        IuEye api,
        IPrecisionClockFactory clockFactory,
        IPrecisionTimerFactory timerFactory,
        IHardwareSystemInitializer initializer,
        IHardwareSystemConnectivityService<VideoSourceTypeEnum, VideoSourceIdentifier, VideoSourceAddress> connectivityService,
        ISchedulers schedulers
    )
        : base(videoSourceIdentifier, initializer, clockFactory, timerFactory, false)
    {
        ArgumentNullException.ThrowIfNull(clockFactory);
        ArgumentNullException.ThrowIfNull(initializer);
        _api = api;
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        // The cast throws InvalidCastException for any other service implementation; the concrete
        // type is handed to each UEyeCameraOpenScope.
        _connectivityService = (HardwareSystemConnectivityServiceVideoUEye)connectivityService;
    }

    /// <summary>
    /// Gives 0.0 unless both scopes exist, and also when the camera query throws, so GetStatistics
    /// does not fail on it. Taking SyncRoot again from GetStatistics is fine because Monitor locks
    /// are reentrant.
    /// </summary>
    private double CurrentFrameRate
    {
        get
        {
            lock (SyncRoot)
            {
                if (AcquisitionScope == null || OpenScope == null)
                {
                    return 0.0;
                }

                try
                {
                    return OpenScope.GetCurrentFrameRate();
                }
                catch (Exception e)
                {
                    Log.Video.Error(e, "failed");
                }

                return 0.0;
            }
        }
    }

    public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
    {
        // Each call builds a new pre-allocated pool named after the source identifier and hands it
        // out through Ref.Own.
        return Ref.Own<IVideoBufferPool>(new VideoBufferPoolPreAllocated(
            new NativeImageAllocator(),
            VideoSourceIdentifier.ToString(),
            _schedulers));
    }

    public override IVideoSourceConfigurator GetConfig()
    {
        lock (SyncRoot)
        {
            // Returns the open scope itself as the configurator, which is null while the camera is
            // closed despite the null-forgiving operator.
            return OpenScope!;
        }
    }

    public override VideoStreamerStatistics? GetStatistics()
    {
        lock (SyncRoot)
        {
            return new VideoStreamerStatistics()
            {
                FrameRate = CurrentFrameRate,
                MaxFrameRate = OpenScope?.GetCurrentSettingsMaxFps() ?? 0.0,
            };
        }
    }

    public IReadOnlyList<ImagePixelFormatEnum> GetAvailablePixelFormats()
    {
        lock (SyncRoot)
        {
            // Closed cameras report an empty list rather than null.
            return OpenScope?.GetAvailablePixelFormats() ?? Array.Empty<ImagePixelFormatEnum>();
        }
    }

    /// <summary>
    /// The setter works only while open and idle. A null value returns early without clearing the
    /// stored choice, so the getter keeps reporting the last format that was set.
    /// </summary>
    public ImagePixelFormatEnum? DesiredPixelFormat
    {
        get
        {
            lock (SyncRoot)
            {
                // the stored desired value survives closes; a fresh open reports its
                // native format
                return _desiredPixelFormat ?? OpenScope?.GetCurrentPixelFormat();
            }
        }
        set
        {
            lock (SyncRoot)
            {
                if (OpenScope == null)
                {
                    throw new InvalidOperationException("Cannot set pixel format when camera is not open. Camera must be in Open state (opened but not started).");
                }

                if (AcquisitionScope != null)
                {
                    throw new InvalidOperationException("Cannot set pixel format while acquisition is running. Camera must be in Open state (opened but not started).");
                }

                if (!value.HasValue)
                {
                    return;
                }

                // The stored choice is written only after SetPixelFormat returns, so a format the
                // camera rejects is not remembered.
                OpenScope.SetPixelFormat(value.Value);
                // remember across opens
                _desiredPixelFormat = value.Value;
            }
        }
    }

    protected override UEyeCameraAcquisitionScope CreateAcquisitionScope(
        UEyeCameraOpenScope openScope,
        TimeSpan bufferDuration,
        Ref<IVideoBufferPool> videoBufferPoolRef,
        VideoSourceUEye videoSource)
    {
        return new UEyeCameraAcquisitionScope(
            openScope,
            videoBufferPoolRef,
            ClockFactory,
            _api,
            bufferDuration);
    }

    protected override UEyeCameraOpenScope CreateOpenScope(VideoSourceUEye videoSource)
    {
        UEyeCameraOpenScope scope = new UEyeCameraOpenScope(videoSource, _api, _connectivityService);

        // Re-apply a user-selected pixel format on the fresh instance — the
        // instance is rebuilt on each open, so a pre-set format would otherwise
        // revert between sessions. Best-effort: on failure keep the camera's
        // default rather than failing the open.
        if (_desiredPixelFormat.HasValue)
        {
            try
            {
                // On failure the stored value is kept, so every later open retries it and
                // DesiredPixelFormat still reports it while the camera runs its default.
                scope.SetPixelFormat(_desiredPixelFormat.Value);
                Log.Video.Info($"Re-applied stored pixel format selection: {_desiredPixelFormat.Value}");
            }
            catch (Exception e)
            {
                Log.Video.Warn(e, $"Failed to re-apply stored pixel format {_desiredPixelFormat.Value}, using camera default");
            }
        }

        return scope;
    }
}
