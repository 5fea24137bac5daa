/*
 * Supplies launch-monitor data as one capture source of a take, in three stages. GatherDataAsync
 * waits for a stroke whose impact time falls inside the capture interval, SerializeDataAsync only
 * wraps that result, and SaveDataAsync writes trajectory files and fills the take's HardwareData.
 * Stroke state comes from a shared LaunchMonitorDataManager. Its previous stroke is reused while
 * it is still inside the interval. Otherwise the code polls until a confirmed track is in progress
 * and then waits for that stroke's StrokeComplete event. The stages must run in this order,
 * because each one casts the concrete type made by the stage before it.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Hardware.LaunchMonitor;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using TelnoRen.Model.Interfaces.Persistence.DB;

namespace TelnoRen.Model.Capture
{
	internal sealed class TakeCaptureSourceLaunchMonitor : TakeCaptureSourceBase
	{
		readonly ICaptureSettings _captureSettings;
		readonly ITakeDataFilesService _takeDataFilesService;
		readonly ILaunchMonitorDevice _device;
		readonly TimeInterval _captureTimeInterval;
		readonly LaunchMonitorDataManager _launchMonitorDataManager;
		private bool _isDisposed;

		public TakeCaptureSourceLaunchMonitor(ILaunchMonitorDevice device,
			TimeInterval captureTimeInterval,
			ICaptureSettings captureSettings,
			ITakeDataFilesService takeDataFilesService,
			LaunchMonitorDataManager launchMonitorDataManager)
		{
			_device = device ?? throw new ArgumentNullException(nameof(device));
			_captureTimeInterval = captureTimeInterval;
			_captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
			_takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
			_launchMonitorDataManager = launchMonitorDataManager ?? throw new ArgumentNullException(nameof(launchMonitorDataManager));
		}

		/// <summary>
		/// Repeated calls return at once, and no resource is released.
		/// </summary>
		public override void Dispose()
		{
			if (_isDisposed)
				return;

			try
			{
				// Do not dispose anything here!
				// This is cleaned up by TakeProgress class.
			}
			finally
			{
				_isDisposed = true;
			}
		}

		/// <summary>
		/// GatherDataAsync ignores both of its progress arguments.
		/// </summary>
		public override bool SupportsProgress => false;
		public override string Name => "Launch Monitor";
		/// <summary>
		/// Falls back to an empty string when the device type has no string value.
		/// </summary>
		public override string? DetailedName => _device.Identifier.Type.GetStringValue() ?? "";
		public override string Identifier => Name + " " + _device.Identifier;



		/// <summary>
		/// Returns a data wrapper even when no stroke arrives within LaunchMonitorTimeout2. In that
		/// case the timeout is logged and the wrapped data is null, so the take continues without
		/// launch-monitor results. Cancellation and a TakeCaptureException from the
		/// stroke-completion wait still propagate to the caller.
		/// </summary>
		public override async Task<ITakeCaptureData?> GatherDataAsync(
			IProgress<TimeSpan>? gatherProgressDuration,
			IProgress<double>? gatherProgress, CancellationToken cancellationToken)
		{

			
			using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

			// this will wait until data is captured or until timeout
			LaunchMonitorCapturedData? data = null!;
			try
			{
				// The polling loop gets the linked token and WithTimeout gets its source.
				// Disposing the linked source when the method ends leaves the caller's token
				// untouched.
				data = await CaptureInternalAsync(cts.Token).WithTimeout(_captureSettings.LaunchMonitorTimeout2, cts);
			}
			catch (TimeoutException)
			{
				Log.Model.Warn(
					$"No stroke in progress detected, skipping.");
			}

			// data is null after a timeout; the ! does no run-time check.
			return new TakeCaptureDataLaunchMonitor(data!);


		}

		/// <summary>
		/// Does nothing but wrap the data. capturedData must be the TakeCaptureDataLaunchMonitor
		/// made by GatherDataAsync, or the cast throws InvalidCastException.
		/// </summary>
		public override Task<ITakeSerializedData> SerializeDataAsync(
			 ITakeCaptureData capturedData,
			IProgress<double>? progress,
			DateTime captureStart,
			CancellationToken ct)
		{
			TakeSerializedDataLaunchMonitor az = new((TakeCaptureDataLaunchMonitor)capturedData);
			return Task.FromResult((ITakeSerializedData)az);
		}

		/// <summary>
		/// Runs synchronously and returns a completed task. Progress reports 0.25 after the ball
		/// trajectory, 0.5 after the club trajectory and 1 at the end. A take with null data
		/// reports only 1.
		/// </summary>
		public override Task SaveDataAsync(
				ITakeSerializedData
				capturedData,
			Func<TypedLock<HardwareData>> 
				dataHolderWriteScope,
			IStudentInfo student,
			IStudentOrGroupSession session,
			DateTime captureDate,
			IProgress<double>? progress, 
			CancellationToken ct)
		{
			ArgumentNullException.ThrowIfNull(capturedData);
			ArgumentNullException.ThrowIfNull(dataHolderWriteScope);
			ArgumentNullException.ThrowIfNull(student);
			ArgumentNullException.ThrowIfNull(session);

			using TakeCaptureDataLaunchMonitor? data = ((TakeSerializedDataLaunchMonitor)capturedData)
				.Data;
			// The using declaration above disposes the capture data when this method returns,
			// whether or not anything was saved. Only a non-null stroke record is stored.
			if (data?.Data != null)
			{
				// A trajectory file is written only when its points are present; otherwise the
				// stored path stays null.
				string? ballTracjectoryFilePath = null;
				if (data.Data.StrokeData.BallTrajectoryPoints != null)
					ballTracjectoryFilePath = 
						_takeDataFilesService.SaveBallTrajectoryToFile(
							student, 
							session.Date, 
							captureDate,
							data.Data.StrokeData.BallTrajectoryPoints,
							null);

				if (progress != null)
					progress.Report(0.25);


				string? clubTrajectoryFilePath = null;
				if (data.Data.StrokeData.ClubTrajectoryPoints != null)
					clubTrajectoryFilePath = 
						_takeDataFilesService.SaveClubTrajectoryToFile(
							student,
							session.Date,
							captureDate,
							data.Data.StrokeData.ClubTrajectoryPoints,
							null);

				if (progress != null)
					progress.Report(0.5);

				// The write lock is held only while the new LaunchMonitorData is assigned, after
				// both file writes, so file I/O happens outside the lock. The record links back to
				// its owning HardwareData and replaces any earlier LaunchMonitor value.
				using (TypedLock<HardwareData> hardwareData = dataHolderWriteScope())
				{
					HardwareData hd = hardwareData.Resource;
                    hd.LaunchMonitor = new LaunchMonitorData
					{
						BallTrajectoryFilePath = ballTracjectoryFilePath,
						ClubTrajectoryFilePath = clubTrajectoryFilePath,
                        DeviceType = data.Data.DeviceType,
                        ImpactTime = data.Data.ImpactTime,
                        StrokeConditions = data.Data.StrokeConditions.ToEntity(),
                        StrokeData = data.Data.StrokeData.ToEntity(),
						HardwareData = hd

                    };

				}

			}

			if (progress != null)
				progress.Report(1);

			return Task.CompletedTask;
		}

		/// <summary>
		/// Null data counts as outside the interval.
		/// </summary>
		bool IsDataInCaptureInterval(LaunchMonitorCapturedData? prevStroke)
		{
			bool isPrevStrokeStillValid = prevStroke != null && IsTimeInCaptureInterval(prevStroke.ImpactTime);
			return isPrevStrokeStillValid;
		}

		/// <summary>
		/// Polls every 500 ms until one of two cases holds. If the previous stroke's ImpactTime is
		/// inside the interval, that stroke is returned at once without waiting. If not, and a
		/// track is confirmed with an in-progress impact time inside the interval, the method waits
		/// for that stroke to complete. Otherwise it sleeps and checks again, so an outer timeout
		/// of 10 s allows about 20 checks. It can return null when the completed stroke falls
		/// outside the interval.
		/// </summary>
		async Task<LaunchMonitorCapturedData?> CaptureInternalAsync(CancellationToken ct)
		{
			Log.Model.Debug($"");

			while (true)
			{
				ct.ThrowIfCancellationRequested();

				// check if we should use latest data already registered
				bool isPrevStrokeStillValid = IsDataInCaptureInterval(_launchMonitorDataManager.PreviousData);
				if (isPrevStrokeStillValid)
				{
					return _launchMonitorDataManager.PreviousData!;
				}

				// Else we have to wait for tracking
				// (and make sure tracking is started in an other event)
				bool isStrokeInProgressInsideInterval = IsTimeInCaptureInterval(
					_launchMonitorDataManager.TimeOfImpactForDataInProgress);

				if (_launchMonitorDataManager.IsTrackConfirmed && isStrokeInProgressInsideInterval)
				{
					// Stroke is in progress and Capture Interval is running. 
					// Wait until it completes or times out and return the data
					LaunchMonitorCapturedData? data = default;
					try
					{
						data = await WaitForStrokeCompleteAsync(ct);

					}
					catch (TimeoutException tex)
					{
						// Wrapping the timeout keeps GatherDataAsync from treating it as its own
						// "no stroke" timeout, so the take fails instead of skipping the
						// launch-monitor data.
						throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.FailedToGatherData, tex);
					}

					return data;
				}

				// Cancellation during the delay throws and ends the loop.
				await Task.Delay(500.ms(), ct);
			}

		}

		private bool IsTimeInCaptureInterval(TimeSpan time)
		{
			return _captureTimeInterval.Spans(time);
		}

		/// <summary>
		/// Wait and return when track has been confirmed and stroke completed.
		/// Returns null if the completed stroke is outside the capture interval.
		/// </summary>   
		/// <returns></returns>
		async Task<LaunchMonitorCapturedData> WaitForStrokeCompleteAsync(CancellationToken ct)
		{
			Log.Model
				.Debug($"Track was confirmed, waiting for tracking to end");

			// Begin to listen on the events
			Task<LaunchMonitorCapturedData?> task = GetStrokeResultAsync(ct);

			// The event subscription is made before this switch, so a StrokeComplete raised in the
			// meantime is not missed. GSPro websocket devices get an extra 3 s limit and then fall
			// through to the shared wait. Any type not listed throws ArgumentOutOfRangeException.
			switch (_device.Identifier.Type)
			{
				case LaunchMonitorTypeEnum.WebsocketGspro:
					task = task.WithTimeout(TimeSpanExtensions.s(3));
					goto case LaunchMonitorTypeEnum.SimulatorSimulator;
				case LaunchMonitorTypeEnum.SimulatorSimulator:
				case LaunchMonitorTypeEnum.DeviceBodetCst:
				case LaunchMonitorTypeEnum.DeviceRapsodoMlm:
				case LaunchMonitorTypeEnum.DeviceEdluMlm:
				case LaunchMonitorTypeEnum.DeviceMockMlm:
				case LaunchMonitorTypeEnum.DeviceWeirMat:
				case LaunchMonitorTypeEnum.DeviceRapsodo2:

					Log.Model.Debug($"Waiting for stroke...");
					var data = await task;
					Log.Model.Debug($"Received stroke");

					// The received stroke's own DeviceType is checked again. A type outside the
					// list throws NotSupportedException, while a listed type outside the interval
					// falls through to the null return.
					switch (data.DeviceType)
					{
						case LaunchMonitorTypeEnum.SimulatorSimulator:
						case LaunchMonitorTypeEnum.DeviceBodetCst:
						case LaunchMonitorTypeEnum.DeviceRapsodoMlm:
						case LaunchMonitorTypeEnum.DeviceEdluMlm:
						case LaunchMonitorTypeEnum.DeviceMockMlm:
						case LaunchMonitorTypeEnum.DeviceWeirMat:
						case LaunchMonitorTypeEnum.DeviceRapsodo2:
						case LaunchMonitorTypeEnum.WebsocketGspro:
							// check if this is one of the launch monitors we accept
							if (IsDataInCaptureInterval(data))
							{
								Log.Model.Debug(
									$"LaunchMonitorData was within interval: {_captureTimeInterval}");
								return data;
							}

							Log.Model.Warn($"LaunchMonitorData was outside interval!");
							break;
						default:
							throw new NotSupportedException(
								$"Launch monitor type {data.DeviceType} is not supported by TakeCaptureLaunchMonitor!");
					}

					break;

				default:
					throw new ArgumentOutOfRangeException();
			}


			// Reached only for a stroke outside the interval, and it returns null despite the
			// non-nullable return type.
			return default!;
		}

		/// <summary>
		/// FromEvent attaches the handler when ToTask subscribes, and FirstAsync detaches it after
		/// the first stroke, so only one event is taken. Cancelling the token cancels the task and
		/// also detaches the handler.
		/// </summary>
		private Task<LaunchMonitorCapturedData?> GetStrokeResultAsync(CancellationToken cancellationToken)
		{
			var reportObserver = Observable.FromEvent<LaunchMonitorCapturedData>(v =>
			{
				Log.Model.Debug($"Listen for StrokeComplete event.");
				this._launchMonitorDataManager.StrokeComplete += v;
			}, v =>
			{
				Log.Model.Debug($"Stop listening for StrokeComplete event.");
				this._launchMonitorDataManager.StrokeComplete -= v;
			});

			return reportObserver.FirstAsync().ToTask(cancellationToken);
		}
	}
}
