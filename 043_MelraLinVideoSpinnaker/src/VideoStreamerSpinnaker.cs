/*
 * Streams video from one Spinnaker camera on top of a typed streamer base that holds the open and
 * acquisition scopes. The constructor resolves the camera from the connectivity service. It then
 * builds a configurator fed by an observable that yields the open scope whenever the streamer is
 * not Closed. Buffer pools are zero-copy unless that is disabled or the shared retention budget is
 * exhausted. A pixel format can be set only while the camera is open and idle; it is remembered
 * and re-applied each time CreateOpenScope runs. Format listing, statistics and the selection all
 * lock SyncRoot.
 */
using System.Collections.Concurrent;
using MelraLin.Collect.Core.Video;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Video.Core;
using MelraLin.Video.Core.Extensions;
using MelraLin.Video.FFmpeg;
using MotionCatalyst.Logging;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.Video.Common.Buffering;
using MelraLin.Video.Spinnaker.Settings;
using MelraLin.MotionCatalyst.DomainModel.Video;
using VideoErrorEnum = MelraLin.Video.Core.VideoErrorEnum;

namespace MelraLin.Video.Spinnaker;

public sealed class VideoStreamerSpinnaker : VideoStreamerTypedBase<VideoSourceSpinnaker, SpinnakerOpenScope, SpinnakerAcquisitionScope>, IPixelFormatSelector
{
	private readonly IManagedCamera _camera;
	private readonly VideoSourceConfiguratorSpinnaker _configurator;
	private readonly string _cameraId;
	private readonly ISchedulers _schedulers;
	private readonly Func<bool> _isCameraListed;
	private bool _isDisposed;
	/// Stored pixel format selection that persists across camera close/open cycles
	/// Null means auto-detect (use first available format from GetAvailablePixelFormats)
	private ImagePixelFormatEnum? _desiredPixelFormat;

	public VideoStreamerSpinnaker(
		VideoSourceIdentifier id,
		HardwareSystemVideoSpinnaker hwSystem,
		IPrecisionClockFactory clockFactory,
		IPrecisionTimerFactory timerFactory,
		ISchedulers schedulers)
		: base(id, hwSystem.Initializer, clockFactory, timerFactory, true)
	{
		_schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
		_cameraId = id.Identifier;

		var connectivity = (HardwareSystemConnectivityServiceVideoSpinnaker)hwSystem.ConnectivityService;
		_camera = connectivity.GetCamera(id);
		// Evaluated on every call, so callers see whether the camera is listed at that moment, not
		// at construction.
		_isCameraListed = () => connectivity.Devices.Items.Contains(id);

		// CRITICAL: Create configurator immediately for GenICamDeviceSettings initialization
		// Don't capture OpenScope in Func closure - it returns null at construction.
		// Use observable of OpenScope instead so configurator gets fresh scope when camera opens.
		_configurator = new VideoSourceConfiguratorSpinnaker(_camera, id,
			CurrentState.Select(v => v != StreamerState.Closed ? OpenScope : null).CastToNonBlocking<SpinnakerOpenScope>());
	}

	public override Ref<IVideoBufferPool> CreateVideoBufferPool(TimeSpan videoBufferLength)
	{
		var allocator = new NativeImageAllocator();
		// A missing video source counts as a request for zero-copy.
		if (UseZeroCopy(VideoSource?.SettingsSpinnaker.UseZeroCopyBuffering ?? true))
		{
			Log.Video.Info("Spinnaker: using zero-copy buffer pool");
			// Ref.Own hands ownership of the new pool to the caller.
			return Ref.Own<IVideoBufferPool>(new SpinnakerZeroCopyBufferPool(allocator, VideoSourceIdentifier.ToString(), _schedulers));
		}
		Log.Video.Info("Spinnaker: using copy buffer pool");
		return Ref.Own<IVideoBufferPool>(new VideoBufferPoolCopyingConstSize(allocator, allocator, VideoSourceIdentifier.ToString(), _schedulers));
	}

    internal static bool UseZeroCopy(bool requested)
    {
        if (!requested)
        {
            return false;
        }
        // Runs before the retention check below, so anything it releases is no longer counted
        // there.
        SpinnakerCameraQuarantine.ReleaseBuffersOfLateWorkersThatLeft();
        if (SpinnakerZeroCopyBufferPool.ZeroCopyExhaustedByRetention)
        {
            Log.Video.Warn("Falling back to copy buffering because retained zero-copy buffers are over budget");
            return false;
        }
        return true;
    }

	/// <inheritdoc />
	public IReadOnlyList<ImagePixelFormatEnum> GetAvailablePixelFormats()
	{
		lock (SyncRoot)
		{
			// Without an open scope the camera is never queried.
			if (OpenScope is null)
				return Array.Empty<ImagePixelFormatEnum>();
			try
			{
				// Any exception, not only SpinnakerException, is logged and turned into an empty
				// list.
				return ReadAvailablePixelFormats(_camera);
			}
			catch (Exception ex)
			{
				Log.Video.Error(ex, "Failed to enumerate available pixel formats from Spinnaker camera");
				return Array.Empty<ImagePixelFormatEnum>();
			}
		}
	}

	/// Reads the camera's renderable pixel formats, callable without an open camera scope
	/// Returns only the Bayer formats when the camera advertises any, otherwise the grayscale ones
	internal static IReadOnlyList<ImagePixelFormatEnum> ReadAvailablePixelFormats(IManagedCamera camera)
	{
		try
		{
			return EnumerateAvailablePixelFormats(camera);
		}
		catch (SpinnakerNET.SpinnakerException e)
		{
			Log.Video.Warn(e, "Failed to enumerate available pixel formats from Spinnaker camera");
			return Array.Empty<ImagePixelFormatEnum>();
		}
	}

	/// <summary>
	/// Symbols that fail to parse or map throw ArgumentException and are skipped, so
	/// unknown formats never abort the listing.
	/// </summary>
	private static IReadOnlyList<ImagePixelFormatEnum> EnumerateAvailablePixelFormats(IManagedCamera camera)
	{
		// A null camera also lands here and yields an empty list.
		if (camera?.PixelFormat is null)
		{
			Log.Video.Warn("Cannot enumerate pixel formats: PixelFormat property not available");
			return Array.Empty<ImagePixelFormatEnum>();
		}
		var formats = new List<ImagePixelFormatEnum>();
		var seen = new HashSet<ImagePixelFormatEnum>();
		var hasBayer = false;
		foreach (var enumEntry in camera.PixelFormat.Entries)
		{
			if (enumEntry.IsAvailable)
			{
				try
				{
					// Enum.Parse throws ArgumentException for a symbol missing from
					// PixelFormatEnums; the catch below skips that entry.
					var format = SpinnakerNativeImage.GetPixelFormat(Enum.Parse<PixelFormatEnums>(enumEntry.Symbolic));
					// When two symbols map to the same format, only the first is kept.
					if (!seen.Add(format))
					{
						continue;
					}
					if (!CanFormatRender(format))
					{
						continue;
					}
					if (format.IsBayerFormat())
					{
						hasBayer = true;
					}
					formats.Add(format);
				}
				catch (ArgumentException)
				{
				}
			}
		}
		// Second pass keeps camera order. If any Bayer format survived, only Bayer formats remain;
		// otherwise only gray ones do. For example, [gray A, Bayer B] gives [B], and [gray A, gray
		// C] gives [A, C].
		var prioritized = new List<ImagePixelFormatEnum>();
		foreach (var format in formats)
		{
			if (hasBayer)
			{
				if (format.IsBayerFormat())
				{
					prioritized.Add(format);
				}
				continue;
			}
			if (format.IsGrayFormat())
			{
				prioritized.Add(format);
			}
		}
		return prioritized.AsReadOnly();
	}

	/// Whether the worker can render this format
	private static bool CanFormatRender(ImagePixelFormatEnum format)
	{
		// Only gray and Bayer families qualify. Within them, gray 10-bit packed, gray 12-bit
		// unpacked, Bayer 12-bit unpacked and Bayer 10-bit packed are rejected.
		if (!format.IsGrayFormat() && !format.IsBayerFormat())
		{
			return false;
		}
		if (format.IsGray10BitPackedFormat())
		{
			return false;
		}
		if (format.IsGray12BitUnpackedFormat() || format.IsBayer12BitUnpackedFormat())
		{
			return false;
		}
		if (format.IsBayer10BitPackedFormat())
		{
			return false;
		}
        return true;
    }

	/// <inheritdoc />
	public ImagePixelFormatEnum? DesiredPixelFormat
	{
		get
		{
			lock (SyncRoot)
			{
				var selection = _desiredPixelFormat;
				// An explicit selection wins; otherwise the format currently set on the open
				// camera is used, or null when the camera is closed.
				selection ??= OpenScope?.GetCurrentPixelFormat();
				return selection;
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

				// Null passes the state checks but changes nothing, and it does not clear a stored
				// selection.
				if (value == null)
				{
					return;
				}

				try
				{
					// CRITICAL CHECK: First verify PixelFormat property exists and is available
					if (_camera?.PixelFormat == null)
					{
						throw new VideoException(VideoErrorEnum.CouldNotCreateVideoInstance,
							"Cannot set pixel format: PixelFormat property not available")
							.AddData(value, nameof(value));
					}

					// Convert MotionCatalyst pixel format to Spinnaker pixel format
					var desiredSpinnakerFormat = SpinnakerNativeImage.ToSpinnakerPixelFormat(value.Value);
					
					// Find matching enum value
					EnumEntry? foundEntry = null;
					foreach (var enumEntry in _camera.PixelFormat.Entries)
					{
						// Matches by symbol name only; unlike the re-apply in CreateOpenScope,
						// availability is not checked here.
						if (enumEntry.Symbolic == desiredSpinnakerFormat.ToString())
						{
							foundEntry = enumEntry;
							break;
						}
					}

					// The selection is stored only after the camera accepts the write, so a failed
					// set leaves the previous selection in place.
					if (foundEntry == null)
					{
						throw new VideoException(VideoErrorEnum.CouldNotCreateVideoInstance,
							$"Pixel format {value.Value} is not available on this camera")
							.AddData(value, nameof(value));
					}

					// Set the pixel format
					_camera.PixelFormat.Value = foundEntry.Value;
				// Store the desired pixel format so it can be re-applied after camera close/open cycles
				_desiredPixelFormat = value.Value;
				Log.Video.Info($"Successfully set Spinnaker camera pixel format to {value.Value}");
				}
				catch (ArgumentOutOfRangeException ex)
				{
					// Raised when the format has no Spinnaker equivalent, so it is reported as
					// unsupported.
					throw new VideoException(
						VideoErrorEnum.CouldNotCreateVideoInstance,
						$"Pixel format {value.Value} is not supported by Spinnaker cameras",
						ex).AddData(value, nameof(value));
				}
				catch (SpinnakerException ex)
				{
					throw new VideoException(
						VideoErrorEnum.CouldNotCreateVideoInstance,
						$"Failed to set pixel format to {value.Value}: Spinnaker error {ex.ErrorCode}",
						ex).AddData(value, nameof(value));
				}
			}
		}
	}

	public override void Dispose()
	{
		if (_isDisposed) return;

		// The base class is disposed before the camera wrapper is considered.
		base.Dispose();

		// Dispose the camera wrapper, unless the quarantine still reports it out of service,
		// in which case the wrapper is left alive
		try
		{
			// A non-null note means the quarantine still lists this camera id. The early return
			// still marks the streamer disposed through finally, so the wrapper is never disposed
			// later.
			var note = SpinnakerCameraQuarantine.OutOfServiceNote(_cameraId);
			if (note is not null)
			{
				Log.Video.Warn($"Leaving the camera wrapper alive because {note}");
				return;
			}
			_camera.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}

	public override IVideoSourceConfigurator GetConfig() => _configurator;

	public override VideoStreamerStatistics? GetStatistics()
	{
		lock (SyncRoot)
		{
			// Both rates read 0.0 when no scope is open.
			return new VideoStreamerStatistics
			{
				FrameRate = OpenScope?.GetCurrentFrameRate() ?? 0.0,
				MaxFrameRate = OpenScope?.GetMaxFrameRate() ?? 0.0
			};
		}
	}

	protected override SpinnakerAcquisitionScope CreateAcquisitionScope(SpinnakerOpenScope openScope, TimeSpan bufferDuration, Ref<IVideoBufferPool> videoBufferPoolRef, VideoSourceSpinnaker videoSource)
	{
		// The listing delegate is passed through unevaluated, so the acquisition scope checks
		// presence each time it calls it.
		return new SpinnakerAcquisitionScope(_camera, bufferDuration, ClockFactory, videoBufferPoolRef, openScope, videoSource, _isCameraListed);
	}

	protected override SpinnakerOpenScope CreateOpenScope(VideoSourceSpinnaker videoSource)
	{
		// Only the invalid-address Spinnaker error is translated to CouldNotStartCapture; other
		// exceptions propagate unchanged.
		try
		{
			// The scope is created before the stored format is re-applied, so a failed re-apply
			// never prevents opening.
			var openScope = new SpinnakerOpenScope(_camera, videoSource, _configurator);
			// Re-apply stored pixel format selection
			if (_desiredPixelFormat.HasValue)
			{
				try
				{
					var spinnakerFormat = SpinnakerNativeImage.ToSpinnakerPixelFormat(_desiredPixelFormat.Value);
					// Find matching enum value
					foreach (var enumEntry in _camera.PixelFormat.Entries)
					{
						// Unavailable entries are skipped. If nothing matches, nothing is logged
						// and the camera keeps its current format.
						if (enumEntry.Symbolic == spinnakerFormat.ToString() && enumEntry.IsAvailable)
						{
							_camera.PixelFormat.Value = enumEntry.Value;
							Log.Video.Info($"Re-applied stored pixel format selection: {_desiredPixelFormat.Value}");
							break;
						}
					}
				}
				catch (Exception ex)
				{
					// Failures are logged and swallowed, so the open still succeeds with whatever
					// format the camera already has.
					Log.Video.Warn(ex, $"Failed to re-apply stored pixel format {_desiredPixelFormat.Value}, using camera default");
				}
			}
			return openScope;
		}
		catch (SpinnakerException ex) when (ex.ErrorCode == Error.SPINNAKER_ERR_INVALID_ADDRESS)
		{
			throw new VideoException(VideoErrorEnum.CouldNotStartCapture);
		}
	}
}
