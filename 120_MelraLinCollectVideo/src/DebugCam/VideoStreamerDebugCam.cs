/*
 * Streams frames from a simulated camera on top of the typed streamer base. The open, start, stop
 * and close handlers each log and then defer to the base, unless their emulated-failure flag is
 * enabled. CreateOpenScope wraps the source in an OpenScope. CreateAcquisitionScope builds an
 * AcqScope sized from the source settings, with fallback defaults. Buffers come from a copying
 * pool backed by a native image allocator. Statistics report a randomized frame rate near the
 * configured one.
 */
using TelnoRen.Utilities.Ref;
using DynamicData;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils.Math;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Extensions;
using TelnoRen.Utilities.Time;
using System;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using MelraLin.Video.Common.Buffering;
using CS = MelraLin.Collect.Core.Video;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'StopwatchTimer' is unsupported on: 'android', 'ios', 'maccatalyst', 'tvos', 'watchos'

namespace MelraLin.Collect.Video.DebugCam;

public sealed class VideoStreamerDebugCam : VideoStreamerTypedBase<CS.VideoSourceDebugCam, OpenScope, AcqScope>
{
	/// <summary>
	/// When a flag is set, the matching handler throws InvalidOperationException on its first call
	/// only, tracked by the _alreadyCrashedAt fields. All four are false here, so the handlers go
	/// straight to the base.
	/// </summary>
	private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_START = false;
	private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_STOP = false;
	private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_CLOSE = false;
	private readonly bool EMULATE_ONE_TIME_CAMERA_FAILURE_AT_OPEN = false;

	private readonly DebugCamConfigurator _configurator;
	private readonly Random _rand = new Random();
	/// <summary>
	/// Records that the one-time failure has fired, so later calls on this instance proceed
	/// normally.
	/// </summary>
	private bool _alreadyCrashedAtStart = false;
	private bool _alreadyCrashedAtStop = false;
	private bool _alreadyCrashedAtClose = false;
	private bool _alreadyCrashedAtOpen = false;
	private readonly ISchedulers _schedulers;

	public VideoStreamerDebugCam(VideoSourceIdentifier videoSourceIdentifier, IPrecisionClockFactory clockFactory, IPrecisionTimerFactory timerFactory, IHardwareSystemInitializer initializer, ISchedulers schedulers)
		: base(videoSourceIdentifier, initializer, clockFactory, timerFactory, true)
	{
		ArgumentNullException.ThrowIfNull(timerFactory, nameof(timerFactory));
		ArgumentNullException.ThrowIfNull(clockFactory, nameof(clockFactory));

		// Kept for the buffer pool that CreateVideoBufferPool builds later.
		_schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));

		_configurator = new DebugCamConfigurator();
	}

	public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
	{
		Log.Video.Debug();
		// One allocator instance fills both allocator arguments of the pool.
		var imageAllocator = new FFNativeImageAllocator(null);
		var bufferPool = new VideoBufferPoolCopyingDurationSize(imageAllocator, imageAllocator, VideoSourceIdentifier.ToString(), _schedulers);
		// Own wraps the new pool in the returned Ref handed to the caller.
		return Ref<IVideoBufferPool>.Own(bufferPool);
	}

	protected override AcqScope CreateAcquisitionScope(OpenScope openScope, TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef, VideoSourceDebugCam videoSource)
	{
		// fps holds the frame width here: a non-positive width falls back to 640, so Width 0 gives
		// 640 and Width 1280 stays 1280.
		var fps = videoSource.Settings.Width <= 0 ? 640: videoSource.Settings.Width;
		// Only a negative frame rate falls back to 10; a frame rate of zero is passed through
		// unchanged.
		var max_fps = videoSource.Settings.FrameRate < 0 ? 10 : videoSource.Settings.FrameRate;
		// A non-positive height falls back to 480, giving a default frame size of 640x480.
		var height = videoSource.Settings.Height <= 0 ? 480 : videoSource.Settings.Height;
		var acqScope = new AcqScope(videoSource, max_fps, new Size(fps, height), bufferDuration, ClockFactory, TimerFactory, videoBufferPoolRef, true);
		return acqScope;
	}
	protected override OpenScope CreateOpenScope(VideoSourceDebugCam videoSource)
	{
		var openScope = new OpenScope(videoSource: videoSource);
		return openScope;
	}

	public override IVideoSourceConfigurator GetConfig() => _configurator;

	public override VideoStreamerStatistics? GetStatistics()
	{
		// Picks a random rate within about 5% of the configured one. For 30, the call is Next(28,
		// 33), which returns 28 to 32 because the upper bound is exclusive. A rate of 0 gives
		// Next(0, 1), which returns 0.
		var fps = VideoSource.Settings.FrameRate;
		return new VideoStreamerStatistics()
		{
			FrameRate =_rand.Next((int)(fps * 0.95), (int)Math.Ceiling(fps * 1.05)+1),
			MaxFrameRate=fps
		};
	}

	protected override Task HandleCloseAsync()
	{
		Log.Video.Debug();
		if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_CLOSE && !_alreadyCrashedAtClose)
		{
			_alreadyCrashedAtClose = true;
			throw new InvalidOperationException("Emulated camera failure while closing");
		}
		return base.HandleCloseAsync();
	}

	protected override Task HandleOpenAsync(VideoSource videoSource)
	{
		Log.Video.Debug();
		if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_OPEN && !_alreadyCrashedAtOpen)
		{
			_alreadyCrashedAtOpen = true;
			throw new InvalidOperationException("Emulated camera failure while opening");
		}

		return base.HandleOpenAsync(videoSource);
	}

	protected override Task HandleStartAsync(TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef)
	{
		Log.Video.Debug();

		if(EMULATE_ONE_TIME_CAMERA_FAILURE_AT_START && !_alreadyCrashedAtStart)
		{
			_alreadyCrashedAtStart = true;
			throw new InvalidOperationException("Emulated camera failure while starting");
		}

		return base.HandleStartAsync(bufferDuration, videoBufferPoolRef);
	}
	protected override Task HandleStopAsync()
	{
		Log.Video.Debug();
		if (EMULATE_ONE_TIME_CAMERA_FAILURE_AT_STOP && !_alreadyCrashedAtStop)
		{
			_alreadyCrashedAtStop = true;
			throw new InvalidOperationException("Emulated camera failure while stopping");
		}
		return base.HandleStopAsync();
	}
}
