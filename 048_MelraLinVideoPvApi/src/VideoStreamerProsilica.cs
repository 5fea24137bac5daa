/*
 * Streamer for Prosilica GigE cameras that plugs camera open scopes and acquisition scopes into
 * the typed base class. The open scope also serves as the configurator and as the source of
 * statistics, and acquisition scopes take frames into a zero-copy buffer pool. An acquisition
 * error closes the streamer. A frame-size change reported by the open scope rebuilds the
 * acquisition scope in place, under SyncRoot, while streaming.
 */
using MelraLin.Collect.Core.Video;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;

namespace MelraLin.Video.PvApi;

public sealed class VideoStreamerProsilica : VideoStreamerTypedBase<VideoSourceProsilicaGigE, ProsilicaGigECameraOpenScope, ProsilicaGigEAcquisitionScope>
{
	private readonly ISchedulers _schedulers;

	public VideoStreamerProsilica(
		VideoSourceIdentifier        videoSourceIdentifier,
		HardwareSystemVideoProsilica hardwareSystem,
		IPrecisionClockFactory       clockFactory,
		IPrecisionTimerFactory       timerFactory,
		ISchedulers schedulers)
		: base(videoSourceIdentifier, hardwareSystem.Initializer, clockFactory, timerFactory, true)
	{
		ArgumentNullException.ThrowIfNull(hardwareSystem);
		ArgumentNullException.ThrowIfNull(clockFactory);

		_schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
	}

	/// <summary>
	/// Read each time an acquisition scope is created, including scopes rebuilt after a frame-size
	/// change, so a new value affects only scopes created afterwards.
	/// </summary>
	public bool UseSystemClockTimestamping { get; set; }

	public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
	{
		// Ref.Own hands ownership of the new pool to the caller, and the pool is named after the
		// source identifier.
		return Ref.Own<IVideoBufferPool>(new VideoBufferPoolZeroCopy(new FFNativeImageAllocator(), VideoSourceIdentifier.ToString()!, _schedulers));
	}

	public override IVideoSourceConfigurator GetConfig()
	{
		return OpenScope!;
	}

	public override VideoStreamerStatistics? GetStatistics()
	{
		lock (SyncRoot)
		{
			var openScope = OpenScope;
			// Returns null while no camera is open.
			if (openScope == null) return null;
			return new VideoStreamerStatistics
			{
				FrameRate = openScope.GetCurrentFrameRate(),
				MaxFrameRate = openScope.GetCurrentSettingsMaxFps(),
			};
		}
	}

	protected override ProsilicaGigEAcquisitionScope CreateAcquisitionScope(
		ProsilicaGigECameraOpenScope                        openScope,
		TimeSpan                                            bufferDuration,
		Ref<IVideoBufferPool>                               videoBufferPoolRef,
		VideoSourceProsilicaGigE videoSource)
	{
		// The error callback ignores the exception and closes the whole streamer.
		return new ProsilicaGigEAcquisitionScope(openScope, videoSource, videoBufferPoolRef, ClockFactory, bufferDuration, UseSystemClockTimestamping, async x => await HandleAcquisitionErrorAsync(x));
	}

	protected override ProsilicaGigECameraOpenScope CreateOpenScope(VideoSourceProsilicaGigE videoSource)
	{
		// The streamer's HandleCameraFrameSizeChanged becomes the open scope's resize hook.
		return new ProsilicaGigECameraOpenScope(videoSource, videoSource.SettingsProsilicaGigE, HandleCameraFrameSizeChanged);
	}

	private Task HandleAcquisitionErrorAsync(Exception _)
	{
		return CloseAsync();
	}

	private void HandleCameraFrameSizeChanged()
	{
		lock (SyncRoot)
		{
			// A rebuild happens only while both scopes exist and the state is Started.
			if (AcquisitionScope == null || OpenScope == null)
			{
				return;
			}

			if (CurrentState.Latest() != StreamerState.Started)
			{
				return;
			}

			// Close current acquisition scope and open a new one
			var currentBufferDuration = AcquisitionScope.BufferingTime;

			// Share takes an extra reference so the pool outlives the disposal of the old scope.
			// The new scope gets its own share, and the finally block releases the local one,
			// which leaves the new scope holding the pool.
			Ref<IVideoBufferPool> currentVideoBufferPool = AcquisitionScope._videoBufferPool.Share();

			try
			{
				AcquisitionScope?.Dispose();

				AcquisitionScope = 
					new ProsilicaGigEAcquisitionScope(OpenScope, VideoSource, currentVideoBufferPool.Share(), ClockFactory, currentBufferDuration, UseSystemClockTimestamping, async x => await HandleAcquisitionErrorAsync(x));
			}
			finally
			{
				currentVideoBufferPool.Dispose();
			}
		}
	}
}
