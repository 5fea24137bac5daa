/*
 * Runs one take capture: gathers data from all capture sources in parallel, serializes it, saves
 * it as a take, then waits for the instant replay in a way set by the capture mode. The
 * constructor expands each capture source into take sources for the interval and wraps them in
 * entries. The replay player and the gathering steps share those entries, and a progress stream is
 * built from the ones that report progress. CaptureAsync refuses to start while another call is
 * running, and it reports each step through the state subject. CompleteReplay releases the final
 * wait, and Dispose tears down the player, the sources, the subjects and the save model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.Utils.Types;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Model.ProgramSettings.Capture;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;


namespace TelnoRen.Model.Capture
{
	public sealed class TakeCaptureModel : IDisposable
	{
		private readonly ICaptureSettings _captureSettings;
		/// <summary>
		/// Starts false and CompleteReplay pushes true. Because it is a behavior subject, a call
		/// made before the replay wait begins still ends that wait.
		/// </summary>
		private readonly BehaviorSubject<bool> _completeReplay = new BehaviorSubject<bool>(false);
		private readonly DateTime _captureStart;
		private readonly HardwareSettings _hardwareSettings;
		private readonly bool _isCurrentGolferLeftHanded;
		/// <summary>
		/// Non-null only while CaptureAsync runs. It serves as the "already capturing" guard and as
		/// the target of Cancel.
		/// </summary>
		private CancellationTokenSource? _cancellationTokenSource;
		private DateTime _captureDate;
		private readonly InstantReplaySettings _instantReplaySettings;
		private ActionToPerformWithTake? _actionToPerformWithTake;
		private readonly TakeCapturePlayer _takeCapturePlayer;
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		/// <summary>
		/// Starts at NotStarted; new subscribers receive the current state at once.
		/// </summary>
		private readonly BehaviorSubject<TakeCaptureModelStateEnum> _state =
				new BehaviorSubject<TakeCaptureModelStateEnum>(TakeCaptureModelStateEnum.NotStarted);

		public TakeCaptureModel(TimeInterval captureTimeInterval, TimeSpan systemTriggerTime,
				InstantReplaySettings replaySettings, ITakeSaveModelFactory takeSaveModelFactory,
				IReadOnlyList<ICaptureModelSource> captureSources, IWorkSessionModel workModel,
				TelnoRen.Installation.Info.IApplicationPaths applicationPaths, HardwareSettings hardwareSettings,
				ICaptureSettings captureSettings,
				bool isCurrentGolferLeftHanded)
		{
			if (takeSaveModelFactory == null) throw new ArgumentNullException(nameof(takeSaveModelFactory));
			if (captureSources == null) throw new ArgumentNullException(nameof(captureSources));
			if (workModel == null) throw new ArgumentNullException(nameof(workModel));
			if (applicationPaths == null) throw new ArgumentNullException(nameof(applicationPaths));
			// Only negative durations are rejected; a zero-length interval is accepted.
			if (captureTimeInterval.Duration.TotalMilliseconds < 0)
				throw new ArgumentException("interval must have a non-negative duration");

			_instantReplaySettings = replaySettings ?? throw new ArgumentNullException(nameof(replaySettings));

			// Offset of the trigger from the interval start. For example, a start of 10 s and a
			// trigger at 12.5 s give 2.5 s, which goes to the save model factory.
			var triggerTime = (systemTriggerTime - captureTimeInterval.Start);
			_hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
			_captureSettings = captureSettings;
			_isCurrentGolferLeftHanded = isCurrentGolferLeftHanded;

			State = _state.CastToNonBlocking();

			SaveModel = takeSaveModelFactory.Create(triggerTime);

			_captureMode = _captureSettings.CaptureMode;
			_captureStart = DateTime.Now;

			Log.Video.Debug($"New capture started for interval: {captureTimeInterval} with sources:\n" + String.Join("\n", captureSources));
			// One capture source may yield several take sources. They are flattened into one fixed
			// list used for replay, progress, gathering and saving.
			DataSources = captureSources.SelectMany(v => v.CreateTakeCaptureSources(captureTimeInterval))
					.Select(v => new TakeCaptureSourceEntry(v)).ToList();

			// The player replays the same entries that are being gathered, at the update rate,
			// rate and loop setting from the instant replay settings.
			_takeCapturePlayer = new TakeCapturePlayer(DataSources, null, _instantReplaySettings.UpdateRate, _instantReplaySettings.Rate, _instantReplaySettings.Loop);
			// Keeps a bound collection of only the entries that support progress. The subscription
			// lives until Dispose.
			_subscriptions.Add(DataSources.AsObservableChangeSet()
					.Filter(v => v.Source.SupportsProgress)
					.Bind(out var progressSources)
					.SubCatchLog()
			);

			// Averages the latest progress of each such entry; for example, 0.2 and 0.6 give 0.4.
			// CombineLatest emits only after every entry has reported at least once.
			Progress =
					progressSources.Where(v => v.Source.SupportsProgress)
							.Select(v => v.WhenAnyValue(x => x.Progress)).CombineLatest(v => v.Average());

			_subscriptions.Add(_state.Subscribe(v => Log.Model.Info($"State is {v}")));
		}


		/// <summary>
		/// Write-only; the rating is passed straight to the save model.
		/// </summary>
		public RatingEnum Rating
		{
			set
			{
				SaveModel.Rating = value;
			}
		}

		public IReadOnlyList<TakeCaptureSourceEntry> DataSources { get; }
		public IObservable<double> Progress { get; }

		public TakeCapturePlayer ReplayPlayer
		{
			get
			{
				return _takeCapturePlayer;
			}
		}

		public ITakeSaveModel SaveModel { get; }
		public INonBlockingObservable<TakeCaptureModelStateEnum> State { get; }
		public bool IsDisposed { get; private set; }


		/// <summary>
		/// The action is stored before signalling, so code that reads ActionToPerformWithTake after
		/// the replay wait ends sees it.
		/// </summary>
		public void CompleteReplay(ActionToPerformWithTake actionToPerformWithTake)
		{
			_actionToPerformWithTake = actionToPerformWithTake;
			_completeReplay.OnNext(true);
		}

		public ActionToPerformWithTake? ActionToPerformWithTake
		{
			get { return _actionToPerformWithTake; }
		}

		public void Dispose()
		{
			// Repeated calls do nothing. IsDisposed is set in finally, so a step that throws is
			// not retried by a later call.
			if (IsDisposed) return;
			try
			{
				_subscriptions.Dispose();
				_takeCapturePlayer.Dispose();
				foreach (var source in DataSources) source.Dispose();
				_state.Dispose();
				_completeReplay.Dispose();
				SaveModel.Dispose();

			}
			finally
			{
				IsDisposed = true;
			}
		}

		public void Cancel()
		{
			// Has an effect only while CaptureAsync is running; otherwise the field is null and
			// nothing happens.
			_cancellationTokenSource?.CancelSafe();
		}

		public async Task CaptureAsync()
		{
			if (_cancellationTokenSource != null) throw new InvalidOperationException("Already capturing");
			_captureDate = DateTime.Now;


			SensorPlateVersion sensorPlateVersion = (SensorPlateVersion) SensorPlateVersions.GetFromVersionNumber(_hardwareSettings.SensorPlateVersion);
			// Built once per capture. SaveTakeAsync gets a factory that wraps this same instance
			// in a new TypedLock owned by this model on each call.
			var dataHolder = new HardwareData()
			{
				IsLeftHanded = _isCurrentGolferLeftHanded,
				SensorPlateVersion = sensorPlateVersion.Version
			};

			// Disposed when the method exits. The finally block clears the field so Cancel cannot
			// reach a disposed source.
			using var externalCts = new AutoCancelCancellationTokenSource();
			_cancellationTokenSource = externalCts;

			try
			{
				_state.OnNext(TakeCaptureModelStateEnum.StartedGathering);

				var dataSources = DataSources;
				// Unless replay is set to start paused, playback runs at the same time as
				// gathering.
				if (!_instantReplaySettings.StartPaused)
				{
					_takeCapturePlayer.PlaybackService.Player.Start();
				}

				// Order matters: gather, then save, then wait for the replay, then stop the
				// player. Completed is published only after all four steps.
				await GatherAsync(dataSources, externalCts.Token);

				Log.Model.Info("All data gathered, starting saving");
				CapturedTake = await SaveTakeAsync(dataSources, () => new TypedLock<HardwareData>(this, dataHolder), externalCts.Token);

				await WaitForPlaybackTaskAsync(externalCts.Token, _takeCapturePlayer);
				_takeCapturePlayer.PlaybackService.Player.Stop(true);

				var duration = DateTime.Now - _captureStart;
				Log.Model.Info($"Capture and replay complete. Duration: {duration.TotalSeconds.ToString("#0.0 seconds")}");
				_state.OnNext(TakeCaptureModelStateEnum.Completed);
			}
			catch (TakeCaptureException e) when (e.Reason ==
				TakeCaptureExceptionReasonEnum.WaitForStartingSampleCompleteCallbackTimeout
					|| e.Reason == TakeCaptureExceptionReasonEnum.MissingDataAtStart
					|| e.Reason == TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout)
			{
				Log.Model.Warn("Failed to gather data");
				externalCts.CancelSafe();
				_state.OnNext(TakeCaptureModelStateEnum.FailedToGatherAndSerialize);
				throw;
			}
			catch (OperationCanceledException)
			{
				Log.Model.Warn("Canceled.");
				externalCts.CancelSafe();
				_state.OnNext(TakeCaptureModelStateEnum.Canceled);
				throw;
			}
			catch (TimeoutException)
			{
				Log.Model.Warn("Timed out.");
				externalCts.Cancel();
				_state.OnNext(TakeCaptureModelStateEnum.FailedTimeout);
				throw;
			}
			catch (Exception e)
			{
				Log.Model.Error(e, "Error.");
				externalCts.Cancel();
				_state.OnNext(TakeCaptureModelStateEnum.FailedUnknown);
				throw;
			}
			finally
			{
				// Clearing the field allows a new CaptureAsync call.
				_cancellationTokenSource = null;
			}
		}

		private async Task GatherAsync(IReadOnlyList<TakeCaptureSourceEntry> dataSources, CancellationToken cancelSource)
		{
			// Linked source, so a failing entry can cancel its sibling entries without cancelling
			// the caller's token.
			using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancelSource);
			Log.Model.Info("Start gathering data.");
			await Task.WhenAll(dataSources.Select(entry => GatherAndSerializeAsync(entry, cts)));
			_state.OnNext(TakeCaptureModelStateEnum.GatherAndSerializeFinished);
		}

		private async Task<Take> SaveTakeAsync(IReadOnlyList<TakeCaptureSourceEntry> dataSources,
				Func<TypedLock<HardwareData>> dataHolderWriteScope, CancellationToken cancel)
		{
			cancel.ThrowIfCancellationRequested();
			try
			{
				// One student and one session are resolved and shared by every entry save and by
				// the take record.
				var (student, session) = SaveModel.GetOrCreateStudentAndSessionForNewTake();

				await Task.WhenAll(dataSources.Select(entry =>
						entry.SaveDataAsync(entry.SerializedData, dataHolderWriteScope, student, session, _captureDate, cancel)));

				// Stops the take record being created if cancellation arrived during the entry
				// saves.
				cancel.ThrowIfCancellationRequested();

				var result = await SaveModel.CreateAndSaveTake(session, student, dataHolderWriteScope, _captureDate);
				_state.OnNext(TakeCaptureModelStateEnum.SavingFinished);
				return result;
			}
			catch (Exception e)
			{
				Log.Model.Error(e, $"Failed to save take");
				_state.OnNext(TakeCaptureModelStateEnum.FailedSaving);
				throw;
			}
		}

		private readonly CaptureModeEnum _captureMode;

		public Take? CapturedTake { get; private set; }

		public CaptureModeEnum CaptureMode
		{
			get
			{
				return _captureMode;
			}
		}

		/// <summary>
		/// Gathers, then serializes with the same shared token. Only gather failures and
		/// cancellations cancel the siblings; serialization errors pass through Task.WhenAll
		/// without cancelling them.
		/// </summary>
		private async Task GatherAndSerializeAsync(TakeCaptureSourceEntry entry, CancellationTokenSource cancellationTokenSource)
		{
			try
			{
				await entry.GatherDataAsync(cancellationTokenSource.Token);
			}
			catch (TakeCaptureException e) when (e.Reason ==
				TakeCaptureExceptionReasonEnum.WaitForStartingSampleCompleteCallbackTimeout
					|| e.Reason == TakeCaptureExceptionReasonEnum.MissingDataAtStart
					|| e.Reason == TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout)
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

			await entry.SerializeDataAsync(entry.CapturedData, cancellationTokenSource.Token);
		}



		private async Task WaitForPlaybackTaskAsync(CancellationToken cancellationToken, TakeCapturePlayer takeCapturePlayer)
		{
			// Reads the mode from settings again rather than using the value cached in the
			// constructor.
			switch (_captureSettings.CaptureMode)
			{
				// Finishes when the position reaches the duration or CompleteReplay is called.
				// Both Duration and Position must have emitted before this can happen.
				case CaptureModeEnum.WithCaptureUntilPlaybackFinished:
					await
							takeCapturePlayer.PlaybackService.Player.Duration
									.CombineLatest(takeCapturePlayer.PlaybackService.Player.Position, (dur, pos) => pos >= dur)
									.CombineLatest(_completeReplay, (a, b) => a | b)
									.ObserveOn(Scheduler.Default)
									.FirstAsync(v => v)
									.ToTask(cancellationToken);
					break;
				// Returns at once, with no wait for the replay.
				case CaptureModeEnum.WithoutCapture:
					break;
				// Waits only for CompleteReplay. The continuation runs on the default scheduler,
				// not on the thread that emitted the signal.
				case CaptureModeEnum.WithCapture:
					await _completeReplay.ObserveOn(Scheduler.Default)
						.FirstAsync(v => v).ToTask(cancellationToken);
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}
