/*
 * Runs one capture take. The constructor checks its inputs, builds the save model from the
 * pre-trigger offset, wraps the sources in a replay player, and derives combined progress streams
 * from the sources that report progress. GatherAsync runs all sources' gathering at the same time
 * under a cancellation they share, publishes each stage to the capture state model, and on success
 * passes the sources, save model and player to a new TakeSerializeModel. Cancel acts only while a
 * gather is running, and Dispose releases the owned resources once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

using DynamicData;

using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;

using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;

using ReactiveUI;

using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Time;

namespace TelnoRen.Model.Capture
{
	public sealed class TakeGatherModel : ITakeGatherModel, IDisposable
	{
		private readonly ICaptureSettings _captureSettings;
		private readonly DateTime _captureStart;
		private readonly HardwareSettings _hardwareSettings;
		private readonly DeviceLayoutSettings _deviceLayoutSettings;
		private readonly bool _isCurrentGolferLeftHanded;
		private readonly Handedness? _handednessOverride;
		private CancellationTokenSource? _cancellationTokenSource;
		private DateTime _startGatherDate;
		private readonly TimeInterval _captureTimeInterval;
		private readonly InstantReplaySettings _instantReplaySettings;
		private readonly TakeCapturePlayer _takeCapturePlayer;
		private readonly ISchedulers _schedulers;
		private readonly IWorkModel _workModel;
		public ITakeCaptureStateModel CaptureStateModel { get; }
		public bool IsDisposed { get; private set; }

		private readonly DisposableGroup _subscriptions = new();

		public TakeGatherModel(TimeInterval captureTimeInterval,
							   TimeSpan systemTriggerTime,
							   InstantReplaySettings replaySettings,
							   ITakeSaveModelFactory takeSaveModelFactory,
							   IReadOnlyList<TakeCaptureSourceEntry> dataSources,
							   IWorkModel workModel,
							   IApplicationPaths applicationPaths,
							   HardwareSettings hardwareSettings,
							   DeviceLayoutSettings deviceLayoutSettings,
							   ICaptureSettings captureSettings,
							   bool isCurrentGolferLeftHanded,
							   Handedness? handednessOverride,
							   ITakeCaptureStateModel takeCaptureStateModel,
							   ISchedulers schedulers,
							   IPrecisionClockFactory clockFactory,
							   IPrecisionTimerFactory timerFactory)
		{
			ArgumentNullException.ThrowIfNull(takeSaveModelFactory);
			ArgumentNullException.ThrowIfNull(applicationPaths);
			ArgumentNullException.ThrowIfNull(takeCaptureStateModel);
			ArgumentNullException.ThrowIfNull(schedulers);

			// Only negative durations are rejected; a zero-length interval passes.
			if (captureTimeInterval.Duration.TotalMilliseconds < 0)
			{
				throw new ArgumentException("interval must have a non-negative duration");
			}

			DataSources = dataSources ?? throw new ArgumentNullException(nameof(dataSources));
			_captureTimeInterval = captureTimeInterval;
			_instantReplaySettings = replaySettings ?? throw new ArgumentNullException(nameof(replaySettings));

			// This is the part of the captured interval that lies before the trigger. For example,
			// a trigger at 10 s with an interval starting at 7 s gives 3 s of pre-trigger data for
			// the save model.
			var preTrigger = systemTriggerTime - captureTimeInterval.Start;

			_hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
			_deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
			_workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
			_captureSettings = captureSettings;
			_isCurrentGolferLeftHanded = isCurrentGolferLeftHanded;
			_handednessOverride = handednessOverride;
			CaptureStateModel = takeCaptureStateModel;
			_schedulers = schedulers;

			SaveModel = takeSaveModelFactory.Create(preTrigger);

			_captureStart = DateTime.Now;
			Log.Video.Debug($"New capture started for interval: {captureTimeInterval} with sources:\n" + string.Join("\n", dataSources));
			_takeCapturePlayer = new TakeCapturePlayer(DataSources, clockFactory, timerFactory, _instantReplaySettings.UpdateRate, _instantReplaySettings.Rate, _instantReplaySettings.Loop);

			// Keeps a live, filtered mirror of the sources that support progress in
			// entriesWithProgress. The subscription stays in _subscriptions until Dispose.
			_subscriptions.Add(DataSources.AsObservableChangeSet()
				.Filter(v => v.Source.SupportsProgress)
				.Bind(out var entriesWithProgress)
				.SubCatchLog());

			// Rx CombineLatest emits only once every source stream has produced a value, then
			// averages the latest values. For example, sources at 0.4 and 0.8 give 0.6.
			GatherProgress = entriesWithProgress
				.Where(v => v.Source.SupportsProgress)
				.Select(v => v.WhenAnyValue(x => x.GatherProgress))
				.CombineLatest(v => v.Average());

			// Takes the smallest remaining buffer duration across the sources, so the source
			// closest to running out sets the value.
			GatherProgressDurationRemaining = entriesWithProgress
				.Where(v => v.Source.SupportsProgress)
				.Select(v => v.WhenAnyValue(x => x.GatherBufferDurationRemaining))
				.CombineLatest(v => v.Min());

			SerializeProgress = entriesWithProgress
				.Where(v => v.Source.SupportsProgress)
				.Select(v => v.WhenAnyValue(x => x.SerializeProgress))
				.CombineLatest(v => v.Average());
		}
		public IReadOnlyList<ITakeCaptureSourceEntry> DataSources { get; }
		public IObservable<double> GatherProgress { get; }
		public IObservable<TimeSpan> GatherProgressDurationRemaining { get; }
		public IObservable<double> SerializeProgress { get; }
		public ITakeCapturePlayer ReplayPlayer => _takeCapturePlayer;
		public ITakeSaveModel SaveModel { get; }

		/// <summary>
		/// The finally block marks the instance disposed even if one release throws. In that case
		/// the releases after it are skipped, and a later call returns early.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			try
			{
				_subscriptions.Dispose();
				_takeCapturePlayer.Dispose();
				_cancellationTokenSource?.Dispose();
				foreach (var source in DataSources)
				{
					source.Dispose();
				}

				SaveModel.Dispose();
			}
			finally
			{
				IsDisposed = true;
			}
		}

		/// <summary>
		/// _cancellationTokenSource is set only inside GatherAsync, so outside a gather this does
		/// nothing.
		/// </summary>
		public void Cancel()
		{
			if (_cancellationTokenSource == null)
			{
				return;
			}
			_cancellationTokenSource.CancelSafe();
		}

		public async Task<ITakeSerializeModel> GatherAsync()
		{
			// The field also acts as the in-progress marker, so a second call made during a gather
			// throws.
			var cancelSource = _cancellationTokenSource;

			if (cancelSource != null)
			{
				throw new InvalidOperationException("Already capturing");
			}

			_startGatherDate = DateTime.Now;
			// The source is disposed when the method exits, and the finally block clears the field
			// that points to it.
			using var externalCts = new AutoCancelCancellationTokenSource();
			_cancellationTokenSource = externalCts;
			try
			{
				// The blocking task is registered for the whole gather and disposed on every exit
				// path, whether the gather succeeds or fails.
				using var blockingTask = _workModel.RegisterBlockingTask("Capture in progress", "Please wait for capture to complete.", null,
					StateChangeOperationEnum.CaptureCreate, MessageBoxButton.OK, TelnoRenDialogsEnum.Error
				);
				CaptureStateModel.OnNext(TakeCaptureModelStateEnum.Gather);
				// Unless the settings say to start paused, replay playback runs while the data is
				// still being gathered.
				if (!_instantReplaySettings.StartPaused)
				{
					_takeCapturePlayer.PlaybackService.Player.Start();
				}

				await GatherAllInternalAsync(DataSources, externalCts.Token);

				var gatherDuration = DateTime.Now - _startGatherDate;
				Log.Model.Info($"Gather duration: {gatherDuration.TotalSeconds.ToString("#0.0 seconds")}");

				// GatherAllInternalAsync has already published Serialize, so this state is sent
				// twice on success.
				CaptureStateModel.OnNext(TakeCaptureModelStateEnum.Serialize);

				return new TakeSerializeModel(
					DataSources,
					_captureStart,
					_captureSettings,
					_hardwareSettings,
					_deviceLayoutSettings,
					_isCurrentGolferLeftHanded,
					_handednessOverride,
					SaveModel,
					_takeCapturePlayer,
					CaptureStateModel,
					_schedulers
				);
			}
			catch (TakeCaptureException ex) when (ex.Reason <= TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout)
			{
				// The filter depends on the enum order: reasons at or below TriggerCallbackTimeout
				// count as data-source errors, and any other reason goes to the general handler.
				// Every handler cancels the run, publishes a distinct state and rethrows.
				Log.Model.Warn("Failed to gather data");
				// Canceling stops any sources still gathering through the linked token.
				externalCts.CancelSafe();
				CaptureStateModel.OnNext(TakeCaptureModelStateEnum.GatherCanceledDatasourceError);
				throw;
			}
			catch (OperationCanceledException)
			{
				Log.Model.Warn("Canceled.");
				externalCts.CancelSafe();
				CaptureStateModel.OnNext(TakeCaptureModelStateEnum.GatherCanceled);
				throw;
			}
			catch (TimeoutException)
			{
				// A timeout is not caught per entry, so it arrives here through Task.WhenAll.
				// Canceling here is what stops the other sources.
				Log.Model.Warn("Timed out.");
				await externalCts.CancelAsync();
				CaptureStateModel.OnNext(TakeCaptureModelStateEnum.GatherTimeOut);
				throw;
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Error.");
				await externalCts.CancelAsync();
				CaptureStateModel.OnNext(TakeCaptureModelStateEnum.GatherError);
				throw;
			}
			finally
			{
				// Clearing the field lets a later GatherAsync start and makes Cancel a no-op
				// again.
				_cancellationTokenSource = null;
			}
		}

		private async Task GatherAllInternalAsync(IReadOnlyList<ITakeCaptureSourceEntry> dataSources, CancellationToken cancelSource)
		{
			// The linked source lets a failing entry cancel its siblings without touching the
			// caller's source. A Cancel() on the caller's source still reaches every entry.
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancelSource);
			Log.Model.Info($"Start gathering data for interval {_captureTimeInterval}");
			// WhenAll waits for every entry to finish, including those that fault or are canceled,
			// before the awaited exception surfaces.
			await Task.WhenAll(dataSources.Select(entry => GatherAsync(entry, cts)));

			CaptureStateModel.OnNext(TakeCaptureModelStateEnum.Serialize);
		}

		/// <summary>
		/// Only data-source errors and cancellations trigger cancellation of the shared linked
		/// source here. Other exceptions pass through untouched and are handled by the caller's
		/// catch blocks.
		/// </summary>
		private async Task GatherAsync(ITakeCaptureSourceEntry entry, CancellationTokenSource cancellationTokenSource)
		{
			try
			{
				await entry.GatherDataAsync(cancellationTokenSource.Token);
			}
			catch (TakeCaptureException ex) when (ex.Reason <= TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout)
			{
				Log.Model.Warn("Failed to gather data");
				cancellationTokenSource.CancelSafe();
				throw;
			}
			catch (OperationCanceledException)
			{
				Log.Model.Warn("Canceled.");
				cancellationTokenSource.CancelSafe();
				throw;
			}
		}
	}
}
