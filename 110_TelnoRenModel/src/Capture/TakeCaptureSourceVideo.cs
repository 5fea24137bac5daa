/*
 * Handles one video source's part of a take. GatherDataAsync pulls the frames for the capture
 * interval out of the device start scope. SerializeDataAsync encodes them to a uniquely named
 * temporary file and builds per-frame timestamp text. SaveDataAsync moves that file to its final
 * take path and adds a VideoClip entity, with calibration and lens correction, to the shared
 * hardware data. Each step accepts only the concrete data type the previous one returns, so they
 * run in that order, and the start scope can be taken only once, by the first gather.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.Calibration;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Video.Core;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.Calibration;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Persistence.DB.Helpers;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Ref;


namespace TelnoRen.Model.Capture
{
	internal sealed class TakeCaptureSourceVideo : TakeCaptureSourceBase
	{
		private readonly DisposableGroup _cds = new DisposableGroup();
		private readonly ISettingsModel _settingsModel;

		private readonly ITakeDataFilesService _takeDataFiles;
		private readonly DateTime _captureStart;
		private readonly CaptureModelSourceVideo _source;
		/// <summary>
		/// Nullable so GatherDataAsync can take it over; once taken, Dispose no longer releases it
		/// and a second gather fails.
		/// </summary>
		private Ref<IVideoDeviceStartScope>? _startScope;
		private readonly TimeInterval _captureTimeInterval;
		private readonly DirectoryInfo _tempDir;
		private readonly IReadOnlyList<IVideoSink> _sinksEncoding;
		private readonly IVideoDeviceModelDevice _videoDevice;
		private bool _isDisposed;
		private readonly IVisualizationCalibrationSerializationService _visualizationCalibrationSerializationService;
		private readonly VideoEncoderService _videoEncoderService;
		/// <summary>
		/// Stays zero until the capture parameters stream emits; it only sizes the gather timeout.
		/// </summary>
		private TimeSpan _captureDuration = TimeSpan.Zero;
		public TakeCaptureSourceVideo(CaptureModelSourceVideo source, Ref<IVideoDeviceStartScope>? startScope, TimeInterval captureTimeInterval, IVideoDeviceModelDevice videoDevice, ISettingsModel settingsModel, ITakeDataFilesService takeDataFiles, DirectoryInfo tempDir, IReadOnlyList<IVideoSink> sinksEncoding, ICurrentCaptureParametersModel currentCaptureParametersModel, IVisualizationCalibrationSerializationService visualizationCalibrationSerializationService, VideoEncoderService videoEncoderService)
		{
			// Comparing against the default value makes an unset interval fail here rather than
			// during gathering.
			if (captureTimeInterval == default(TimeInterval))
			{
				throw new ArgumentException("captureTimeInterval");
			}

			ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
			ArgumentNullException.ThrowIfNull(videoEncoderService);

			_source = source ?? throw new ArgumentNullException(nameof(source));
			_startScope = startScope;
			_captureTimeInterval = captureTimeInterval;
			_videoDevice = videoDevice ?? throw new ArgumentNullException(nameof(videoDevice));
			_captureStart = DateTime.Now;
			_settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
			_takeDataFiles = takeDataFiles ?? throw new ArgumentNullException(nameof(takeDataFiles));
			_tempDir = tempDir ?? throw new ArgumentNullException(nameof(tempDir));
			_sinksEncoding = sinksEncoding;
			_visualizationCalibrationSerializationService = visualizationCalibrationSerializationService ?? throw new ArgumentNullException(nameof(visualizationCalibrationSerializationService));
			_videoEncoderService = videoEncoderService;

			// The subscription goes into _cds so Dispose ends it.
			currentCaptureParametersModel.CurrentCaptureParameters.Subscribe(parameters => _captureDuration = parameters.CaptureDuration).AddTo(_cds);
		}

		/// <summary>
		/// The cast throws InvalidCastException if the device's source is not a
		/// VideoSourceIdentifier.
		/// </summary>
		public override string Identifier => ((VideoSourceIdentifier)_source.VideoDevice.VideoSource).ToStringId();

		public override async Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan>? gatherProgressDuration, IProgress<double>? gatherProgress, CancellationToken cancellationToken)
		{
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			// Taking the scope and clearing the field makes gathering one-shot: a second call
			// finds null and fails with FailedToGatherData, and the finally below disposes the
			// scope instead of Dispose.
			var videoStartScopeRef = _startScope?.Value;
			_startScope = null;

			try
			{
				if (videoStartScopeRef is null)
					throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.FailedToGatherData);

				if (videoStartScopeRef.BufferPool is null)
					throw new InvalidOperationException("StartScope.BufferSink was null");

				// Allows the whole capture plus configured slack, e.g. a 5 s duration and a 10 s
				// VideoCaptureTimeout give a 15 s limit.
				var timeout = _captureDuration + _settingsModel.Capture.VideoCaptureTimeout;
				var result = await videoStartScopeRef.RequestVideoFramesForInterval(_captureTimeInterval, timeout, cts, gatherProgressDuration, gatherProgress);

				// The capture data receives its own reference through Share, and the local
				// reference is disposed whether or not construction succeeds.
				try
				{
					return new TakeCaptureDataVideo(_captureTimeInterval, result.Share(), _sinksEncoding);
				}
				finally
				{
					result.Dispose();
				}
			}
			catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.BufferTooSmall)
			{
				throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.MissingDataAtStart, ex);
			}
			catch (VideoException ex) when (ex.ErrorType == VideoErrorEnum.FailedToGrabSample)
			{
				throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.FailedToGatherData, ex);
			}
			catch(VideoException ex) when (ex.ErrorType == VideoErrorEnum.TriggerCallbackTimeout)
			{
				throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout, ex);
			}
			finally
			{
				videoStartScopeRef?.Dispose();
			}
		}

		public override async Task SaveDataAsync(ITakeSerializedData serializedData, Func<TypedLock<HardwareData>> dataHolderWriteScope, IStudentInfo student, IStudentOrGroupSession session, DateTime captureDate, IProgress<double> progress, CancellationToken ct)
		{
			if (serializedData is not TakeSerializedDataFileVideo data)
				throw new ArgumentException("Data is not of the correct type", nameof(serializedData));

			// The final location is derived from the session date, student, capture date, the temp
			// file's extension and the source.
			var newFilePath = _takeDataFiles.GetVideoDataFilePath(session.Date, student, captureDate, data.File.Extension, data.VideoSource);

			// The directory is created first so the timestamps file can be written beside the
			// video under the name AppendToFileName derives.
			if(_settingsModel.Capture.WriteVideoFrameTimestamps)
			{
				newFilePath.Directory!.Create();
				await File.WriteAllTextAsync(AppendToFileName(newFilePath.FullName, "-timestamps", ".txt"), data.TimeStampsFileData, ct);
			}

			newFilePath.Directory!.Create();
			
			data.File.MoveToWithData(newFilePath);

			VideoClip videoClip;
			// Entity building happens under the write scope because it attaches the shared
			// hardware data; the scope closes before the awaited thumbnail work.
			using (var lck = dataHolderWriteScope())
			{
				videoClip = data.VideoSource.ToEntity(newFilePath.FullName);
				videoClip.HardwareData = lck.Resource;
				videoClip.ForceVectorCalibration = GetCurrentCalibration(data);
				videoClip.LensIntrinsicsCorrection = GetCurrentLensCorrection(data);
			}

			await videoClip.UpdateVideoClipThumbnailAsync(ct);

			// Elapsed time is measured from construction of this object, not from the capture
			// interval.
			Log.Model.Debug($"VideoCaptureComplete at {(DateTime.Now - _captureStart).TotalSeconds:#0.0} seconds.");

			//save the clip to the take in the data holder so that the ui can be updated
			using (var lck = dataHolderWriteScope())
			{
				// A second write scope is taken only to add the finished clip.
				lck.Resource.Video.Add(videoClip);
			}
		}

		private LensIntrinsicsCorrection? GetCurrentLensCorrection(TakeSerializedDataFileVideo data)
		{
			var liSettings = data.VideoSource.SettingsCommon.LensIntrinsicsCorrectFilterSettings;

			// The property pattern also returns null when the settings object itself is null.
			if(liSettings is not { Enabled: true })
				return null;

			var hasCameraMatrix = liSettings.CameraMatrix.Any(value => value != 0);
			var hasDistortionCoefficients = liSettings.DistortionCoefficients.Any(value => value != 0);

			// Empty or all-zero arrays mean no correction is stored; if only one array has a
			// non-zero value, both arrays are still stored.
			if(!hasCameraMatrix && !hasDistortionCoefficients)
				return null;

			// ListIndex keeps each value's position in its array alongside the value.
			var cameraMatrix = liSettings.CameraMatrix.Select((value, i) => new LensIntrinsicsCorrectionCameraMatrix { ListIndex = i, Value = value }).ToList();
			var distortionCoefficients = liSettings.DistortionCoefficients.Select((value, i) => new LensIntrinsicsCorrectionDistortionCoefficients { ListIndex = i, Value = value }).ToList();

			return new LensIntrinsicsCorrection
			{
				CameraMatrix = cameraMatrix,
				DistortionCoefficients = distortionCoefficients
			};
		}

		private ForceVectorCalibration? GetCurrentCalibration(TakeSerializedDataFileVideo data)
		{
			var calibration = _visualizationCalibrationSerializationService.GetCalibrationForCamera(data.VideoSource.Identifier);

			// Returns null both when no calibration exists for the camera and when it is not
			// calibrated.
			if (calibration is not { IsCalibrated: true })
			{
				return null;
			}

			// LastUpdate is stamped with the save time, not the time the calibration was made.
			var fvc = new ForceVectorCalibration
			{
				OriginX = calibration.Origin.X,
				OriginY = calibration.Origin.Y,
				Points = calibration.Points.Select(point => new ForceVectorCalibrationPoint(point)).ToList(),
				LastUpdate = DateTime.Now
			};

			return fvc;
		}

		public override async Task<ITakeSerializedData> SerializeDataAsync(ITakeCaptureData capturedData, IProgress<double> progress, DateTime captureStart, CancellationToken ct)
		{
			if (capturedData is not TakeCaptureDataVideo takeCaptureDataVideo)
				throw new ArgumentException("Data is not of the correct type", nameof(capturedData));

			//encode the video
			using var videoEncodingCts = new CancellationTokenSource();
			using var linked = CancellationTokenSource.CreateLinkedTokenSource(ct, videoEncodingCts.Token);

			IDisposable? progressSubscription = null;

			try
			{
				// Every 0.5 s the first sink's buffered end time is reported as a fraction of the
				// interval's end time in ticks, e.g. 5,000 against 20,000 ticks reports 0.25.
				if (progress is not null)
				{
					progressSubscription = Observable
						.Interval(TimeSpan.FromSeconds(0.5))
						.Select(_ => takeCaptureDataVideo.Frames.Resource.Sinks[0].BufferSubject)
						.StartWithFuncIfNotMatchingDelay(TimeSpan.FromMilliseconds(500), () => takeCaptureDataVideo.Frames.Resource.Sinks[0].BufferSubject)
						.Subscribe(endTime =>
						{
							var progressValue = endTime.Ticks / (double)takeCaptureDataVideo.Frames.Resource.TimeInterval.EndTime.Ticks;
							progress.Report(progressValue);
						});
				}

				// Encoding works on a shared reference released when the method exits, while the
				// capture data keeps its own.
				using var sharedFrames = takeCaptureDataVideo.Frames.Share();
				var videoSource = sharedFrames.Resource.Sinks[0];

				var extension = _takeDataFiles.GetVideoFileExtension(_source.VideoDevice.VideoSource);
				// A GUID name keeps repeated takes from colliding in the temp directory.
				var filename = Path.Combine(_tempDir.FullName, Guid.NewGuid() + extension);
				var encodeResult = await _videoEncoderService.EncodeVideo(videoSource, filename, linked.Token);

				// Any non-success result becomes a VideoEncodeException carrying that result.
				if (encodeResult is not EncodingResult.Success)
				{
					throw new VideoEncodeException(encodeResult);
				}

				// One line per frame holding its media start time in ticks; SaveDataAsync writes
				// this text as the timestamps file when enabled.
				var timeStampsFileData = string.Join(Environment.NewLine, videoSource.VideoSource.Frames!.Select(v => ((IMediaFrame<ImageMediaType>)v.Value).MediaTimeStart.Ticks.ToString()));

				return new TakeSerializedDataFileVideo(new FileInfo(filename), videoSource.VideoSource, timeStampsFileData);
			}
			finally
			{
				// Stops progress polling whether encoding succeeded, failed or was cancelled.
				progressSubscription?.Dispose();
			}
		}

		public override bool SupportsProgress => true;

		public override string Name => "Video (" + _videoDevice.VideoSource.AngleOrName + ")";

		public override string DetailedName => _videoDevice.VideoSource.Name ?? "";

		public override void Dispose()
		{
			if(_isDisposed)
			{
				return;
			}

			// Releases the start scope only if GatherDataAsync never took it; the flag is set in
			// finally so a throwing dispose is not retried.
			try
			{
				_startScope?.Dispose();
				_cds.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Inserts the suffix before the extension, optionally replacing the extension:
		/// dir/clip.mp4 with "-timestamps" and ".txt" gives dir/clip-timestamps.txt.
		/// </summary>
		internal static string AppendToFileName(string filename, string suffix, string? newExtension = null)
		{
			var directory = Path.GetDirectoryName(filename);
			var name = Path.GetFileNameWithoutExtension(filename);
			var extension = newExtension ?? Path.GetExtension(filename);
			return Path.Combine(directory!, name + suffix + extension);
		}
	}
}
