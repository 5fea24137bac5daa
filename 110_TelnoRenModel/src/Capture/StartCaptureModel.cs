/*
 * Decides whether a new capture may start, and starts one either when asked directly or when the
 * optional trigger source fires. The constructor combines the capture state, the latest active
 * capture job and the weighing stage into a stream of decisions. StartCaptureAsync reads the
 * latest decision, asks the capture model for a data interval and hands it to the active capture
 * model, which returns the take and the next action. Failures coming from the trigger are logged
 * and shown in an error dialog. Only one such dialog is open at a time, and none is shown within a
 * cooldown after the last one.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Capture
{
	public sealed class StartCaptureModel : IStartCaptureModel
	{
		private readonly IActiveCaptureModel _activeCaptureModel;
		private readonly ICaptureTriggerModel? _captureTriggerModel;
		private readonly ICaptureModel _captureModel;
		private readonly IMessageDialogService _messageDialogService;
		private readonly TimeProvider _timeProvider;
		/// <summary>
		/// Combined decision stream; StartCaptureAsync reads its latest value instead of
		/// subscribing.
		/// </summary>
		private readonly INonBlockingObservable<CaptureStartDecision> _captureStartDecision;
		private readonly DisposableGroup _subs = new();
		private bool _isDisposed;

		// Debounce repeated failure dialogs. Without this a broken capture/sync setup
		// allows a flood of modal dialogs, each clogging the UI thread. The timestamp
		// is TimeProvider based, and the interlocked flag makes sure only one dialog is
		// ever open at a time.
		private static readonly TimeSpan FailureDialogCooldown = TimeSpan.FromSeconds(30);
		/// <summary>
		/// GetTimestamp value of the last dialog that was actually shown; long.MinValue means none
		/// yet, which skips the cooldown check.
		/// </summary>
		private long _lastFailureDialogTimestamp = long.MinValue;
		/// <summary>
		/// 1 while a failure dialog is in progress and 0 otherwise; it is claimed and released only
		/// through Interlocked.
		/// </summary>
		private int _failureDialogShowing;

		/// <summary>
		/// The active capture and weighing streams are seeded with null and the default stage, so
		/// CombineLatest can emit before they publish; the capture state stream has no seed, so no
		/// decision exists until it emits.
		/// </summary>
		public StartCaptureModel(ICaptureModel captureModel, IActiveCaptureModel activeCaptureModel, ICaptureTriggerModel? captureTriggerModel,
			IUserWeightModel userWeightModel, IMessageDialogService messageDialogService, TimeProvider? timeProvider = null)
		{
			_captureModel = captureModel ?? throw new ArgumentNullException(nameof(captureModel));
			_activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
			_captureTriggerModel = captureTriggerModel;
			_messageDialogService = messageDialogService ?? throw new ArgumentNullException(nameof(messageDialogService));
			_timeProvider = timeProvider ?? TimeProvider.System;

			// Recompute whenever any component of the decision changes.
			_captureStartDecision = _captureModel.CurrentState
				.DistinctUntilChanged()
				.CombineLatest(
					_activeCaptureModel.LatestActiveCapture
						.StartWith((ITakeCaptureJob?)null)
						.DistinctUntilChanged(),
					userWeightModel.WeighingStage
						.StartWith(default(MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight.WeighingStageEnum))
						.DistinctUntilChanged(),
					(state, activeCapture, weighingStage) => DecideCaptureStart(state, activeCapture, weighingStage))
				.CastToNonBlocking();

			// Only the yes/no part, so subscribers are not notified when just the block reason
			// changes.
			CanStartNewCapture = _captureStartDecision
				.Select(decision => decision.CanStart)
				.DistinctUntilChanged()
				.CastToNonBlocking();

			if (captureTriggerModel != null)
			{
				// Removed again in Dispose.
				captureTriggerModel.Trigger += HandleTrigger;
			}
		}

		private async void HandleTrigger(TimeSpan? time)
		{
			try
			{
				// The outer await covers the decision and interval request, and the inner await
				// covers the take itself, so failures from both stages reach the catch below.
				await await StartCaptureAsync(time);
			}
			catch (Exception ex)
			{
				// No throws in void, just capture for analysis past here
				Log.Model.ErrorUnlessDiskFull(ex, "Capture process failed");
				ShowCaptureFailedDialogThrottled(ex);
			}
		}

		private void ShowCaptureFailedDialogThrottled(Exception e)
		{
			string title = "Capture process failed";
			string message = "An error occured during capture. Recording has been discarded.\n\n" + e.Message;

			if (DiskFull.IsDiskFull(e))
			{
				title = DiskFullExplainer.Title;
				message = DiskFullExplainer.Describe();
			}

			// Only one capture failure dialog at a time.
			if (Interlocked.CompareExchange(ref _failureDialogShowing, 1, 0) != 0)
			{
				Log.Model.Warn("Capture failure dialog suppressed, previous dialog still open");
				return;
			}

			try
			{
				// Cooldown so a broken rig cannot bury the user in dialogs.
				long lastShown = Interlocked.Read(ref _lastFailureDialogTimestamp);
				// With the 30 s cooldown, a failure 12 s after the last shown dialog is suppressed
				// and one 31 s after is shown.
				if (lastShown != long.MinValue && _timeProvider.GetElapsedTime(lastShown) < FailureDialogCooldown)
				{
					Log.Model.Warn($"Capture failure dialog suppressed by {FailureDialogCooldown.TotalSeconds:0}s cooldown");
					return;
				}

				try
				{
					_messageDialogService.ShowErrorDialog(title, message);
				}
				catch (OperationCanceledException)
				{
					Log.Model.Info("Capture failure dialog not shown, the UI thread is shutting down");
					return;
				}
				catch (Exception dialogError)
				{
					// Never let a failed dialog mask the original capture failure.
					Log.Model.Error(dialogError, "Could not show dialog \"Capture process failed\"");
					return;
				}

				// Only a dialog that was really shown starts the cooldown; the cancelled and
				// failed paths return before this.
				Interlocked.Exchange(ref _lastFailureDialogTimestamp, _timeProvider.GetTimestamp());
			}
			finally
			{
				// Runs on every path after the flag was claimed, including the cooldown return, so
				// the next failure can claim it.
				Interlocked.Exchange(ref _failureDialogShowing, 0);
			}
		}

		public INonBlockingObservable<bool> CanStartNewCapture { get; }

		/// <summary>
		/// The inner task yields the take, or null when the decision blocks the start, the capture
		/// model returns no interval, or it reports not enough data.
		/// </summary>
		public async Task<Task<MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take?>> StartCaptureAsync(TimeSpan? triggerTime)
		{
			try
			{
				// Trigger calls do not pass through CanStartNewCapture, so the decision is checked
				// here as well.
				var decision = _captureStartDecision.Latest();
				if (!decision.CanStart)
				{
					Log.Model.Warn($"Trigger ignored, capture cannot start: {decision.BlockReason}");
					return Task.FromResult<MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take?>(null);
				}

				var captureInterval = await _captureModel.TryStartCaptureAsync(triggerTime);
				if (captureInterval == null)
				{
					Log.Model.Warn("Trigger ignored, the capture model returned no data interval");
					return Task.FromResult<MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take?>(null);
				}

				try
				{
					// Not awaited, so the take task becomes the inner task the caller waits on
					// separately.
					return HandleNewCaptureInterval(captureInterval.Value);
				}
				catch (TimeoutException)
				{
					Log.Model.Info("Failed to start capture, timeout, no capture interval, resuming buffering");
					// A start is only allowed in Buffering, so this returns the model to a state
					// where later triggers can succeed.
					await _captureModel.StartBufferingAsync();
					return Task.FromResult<MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take?>(null);
				}
			}
			catch (CaptureModelExceptionType e) when (e.ExceptionType == CaptureModelExceptionTypeEnum.NotEnoughData)
			{
				Log.Model.Warn(e, "Failed to start capture, the trigger-time check found sources without data");
				return Task.FromResult<MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take?>(null);
			}
		}

		internal readonly record struct CaptureStartDecision(bool CanStart, string? BlockReason);

		/// <summary>
		/// Pure decision logic, kept static so it can be unit tested without any of the
		/// model's collaborators.
		/// </summary>
		internal static CaptureStartDecision DecideCaptureStart(
			MelraLin.MotionCatalyst.DomainModel.Capture.CaptureModelState state,
			ITakeCaptureJob? activeCapture,
			MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight.WeighingStageEnum weighingStage)
		{
			// Every blocker is collected rather than stopping at the first, so the reason lists
			// all of them.
			var blockers = new List<string>(capacity: 3);

			if (state != MelraLin.MotionCatalyst.DomainModel.Capture.CaptureModelState.Buffering)
			{
				blockers.Add($"capture state is {state}");
			}

			if (activeCapture != null)
			{
				blockers.Add("a capture is already running");
			}

			// Only NotStarted and Done let a capture start; every other stage counts as weighing
			// in progress.
			bool duringTrial = weighingStage is
				MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight.WeighingStageEnum.NotStarted or
				MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight.WeighingStageEnum.Done;
			if (!duringTrial)
			{
				blockers.Add($"weighing is in progress ({weighingStage})");
			}

			// Buffering, null and Done give (true, null); Buffering with a running capture gives
			// (false, "a capture is already running").
			return blockers.Count == 0
				? new CaptureStartDecision(true, null)
				: new CaptureStartDecision(false, string.Join(", ", blockers));
		}

		/// <summary>
		/// The flag is set in finally, so even a throwing cleanup marks the model disposed and
		/// later calls return at once.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			try
			{
				if (_captureTriggerModel != null)
				{
					_captureTriggerModel.Trigger -= HandleTrigger;
				}

				_subs.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		/// <summary>
		/// Only StopCapture needs a follow-up here, telling the capture model the capture is
		/// finished before the take is returned; an unknown action faults the returned task.
		/// </summary>
		private async Task<MelraLin.MotionCatalyst.DomainModel.Entities.Takes.Take?> HandleNewCaptureInterval(CaptureDataInterval captureDataInterval)
		{
			var (take, actionToPerform) = await _activeCaptureModel.StartNewCaptureAsync(captureDataInterval);
			switch (actionToPerform)
			{
				case ActionToPerformWithTake.None:
					return take;
				case ActionToPerformWithTake.StopCaptureAndDiscardBuffer:
					return take;
				case ActionToPerformWithTake.StopCapture:
					// Capture is finished
					await _captureModel.CaptureFinishedAsync();
					return take;
				case ActionToPerformWithTake.DiscardTake:
					return take;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

	}
}
