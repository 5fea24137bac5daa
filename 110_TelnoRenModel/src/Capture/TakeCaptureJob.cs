/*
 * Runs one take capture as a cancellable progress job. It gathers data through the gather model,
 * saves the take through the serializer that gathering returns, and marks the shared state model
 * Completed. It then asks the active capture model to finish the capture. One flag makes sure
 * CaptureFinishedAsync is requested at most once per job, whether early for quick resume
 * buffering, after success, or after a timeout or failure. Analytics are started without being
 * awaited, each failure kind is logged and rethrown, and the job removes itself from the active
 * capture model on every exit.
 */
using MelraLin.Job.BaseJob;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analytics;
using TelnoRen.Model.Interfaces.Analytics.Collect;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using System;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Capture
{
    /// <summary>
    /// The result pairs the saved take with the action chosen during serialization; the progress
    /// sink and token are handed straight to the base job.
    /// </summary>
    public sealed class TakeCaptureJob : BaseProgressJob<double, (Take,ActionToPerformWithTake)>, ITakeCaptureJob, IDisposable
    {
        private readonly IActiveCaptureModel _activeCaptureModel;
        private readonly CaptureDataInterval _captureDataInterval;
        private readonly bool _useQuickResumeBuffering;
        private bool _isDisposed;
        /// <summary>
        /// Set by whichever path first requests CaptureFinishedAsync, so every later path skips it;
        /// it is never reset.
        /// </summary>
        private bool _bufferingRestartRequested;
        private readonly ICollectAnalyticsFactory _collectAnalyticsFactory;
        private readonly bool _isMotionCaptureActive;
        private readonly ISportActivityModel _sportActivityModel;

        public ITakeGatherModel TakeGatherModel { get; }
        /// <summary>
        /// Null until GatherAsync returns, and it may stay null. In that case nothing is saved and
        /// the returned action falls back to None.
        /// </summary>
        public ITakeSerializeModel TakeSerializeModel { get; private set; }
        /// <summary>
        /// Null until SaveAsync completes, so analytics fired from a catch block, or after a null
        /// serializer, receive a null take.
        /// </summary>
        public Take CapturedTake { get; private set; }
        public ITakeCaptureStateModel TakeCaptureStateModel { get; }

        public TakeCaptureJob(IActiveCaptureModel activeCaptureModel, ITakeGatherModel takeGatherModel, ITakeCaptureStateModel takeCaptureStateModel, ISportActivityModel sportActivityModel, CaptureDataInterval captureDataInterval, ICollectAnalyticsFactory collectAnalyticsFactory, bool useQuickResumeBuffering, bool isMotionCaptureActive, IProgress<double> progress, System.Threading.CancellationToken cancellationToken) : base(progress, cancellationToken)
        {
            _activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));

            _captureDataInterval = captureDataInterval;
            _collectAnalyticsFactory = collectAnalyticsFactory;
            _useQuickResumeBuffering = useQuickResumeBuffering;
            _isMotionCaptureActive = isMotionCaptureActive;

            TakeGatherModel = takeGatherModel ?? throw new ArgumentNullException(nameof(takeGatherModel));

            TakeCaptureStateModel = takeCaptureStateModel ?? throw new ArgumentNullException(nameof(takeCaptureStateModel));
            _sportActivityModel = sportActivityModel;
        }

        protected override async Task<(Take,ActionToPerformWithTake)> DoWork(CancellationToken cancellationToken = default)
        {
            // Cancelling the token cancels the gather in progress. The registration is disposed
            // when DoWork exits, so a later cancellation no longer reaches the gather model.
            await using var register = cancellationToken.Register(() => TakeGatherModel.Cancel());
            // The collectors are created before the try so every catch block can use them; only
            // the capture collector is disposed on exit.
            var analysisCollectAnalytics = _collectAnalyticsFactory.CreateForAnalysis();
            using var captureCollectAnalytics = _collectAnalyticsFactory.CreateForCapture();
            var sessionCollectAnalytics = _collectAnalyticsFactory.CreateForSession();

            try
            {
                TakeSerializeModel = await TakeGatherModel.GatherAsync();

                // Runs before saving, so with quick resume buffering the capture is reported
                // finished as soon as data is gathered, while the take is still being saved.
                await HandleQuickBufferingAsync();

                if (TakeSerializeModel != null)
                {
                    // A cancellation that arrives after gathering stops here, before saving, and
                    // is handled by the OperationCanceledException block.
                    cancellationToken.ThrowIfCancellationRequested();

                    CapturedTake = await TakeSerializeModel.SaveAsync();
                }

                TakeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.Completed);

                // Example: with quick resume on and motion capture off, HandleQuickBufferingAsync
                // already set the flag, so this is skipped; otherwise the finish is requested
                // here, after the save. If this call throws, the flag is already set, so the
                // generic catch does not request it again.
                if (!_bufferingRestartRequested)
                {
                    _bufferingRestartRequested = true;
                    await _activeCaptureModel.CaptureFinishedAsync();
                }

                FireAnalytics(() => captureCollectAnalytics.CollectAsync(_activeCaptureModel, _sportActivityModel.Activity.Value, CollectStatusEnum.Completed),
                    "Failed to collect capture analytics after a completed capture");
                FireAnalytics(() => analysisCollectAnalytics.CollectMocapAsync(CapturedTake, MotionCaptureStageEnum.Stop, CollectStatusEnum.Completed),
                    "Failed to collect mocap analytics after a completed capture");
                FireAnalytics(() => sessionCollectAnalytics.CollectAsync(CapturedTake),
                    "Failed to collect session analytics after a completed capture");
            }
            catch (TakeCaptureException ex)
            {
                // Known reasons map to fixed log text, and any other reason is logged with its
                // value. This handler sends no analytics and does not restart buffering.
                var reason = ex.Reason switch
                {
                    TakeCaptureExceptionReasonEnum.MissingDataAtStart => "Missing data at start",
                    TakeCaptureExceptionReasonEnum.FailedToGatherData => "Failed to gather data",
                    TakeCaptureExceptionReasonEnum.TriggerCallbackTimeout => "Trigger callback timed out",
                    _ => $"Failed on take capture ({ex.Reason})"
                };

                Log.Model.Info(reason);

                throw;
            }
            catch (TimeoutException)
            {
                Log.Model.Info("Capture timed out");

                FireAnalytics(() => captureCollectAnalytics.CollectAsync(_activeCaptureModel, _sportActivityModel.Activity.Value, CollectStatusEnum.Timeout),
                    "Failed to collect capture analytics after a capture timeout");
                FireAnalytics(() => analysisCollectAnalytics.CollectMocapAsync(CapturedTake, MotionCaptureStageEnum.Stop,
                    CollectStatusEnum.Timeout),
                    "Failed to collect mocap analytics after a capture timeout");

                // Timeouts and general failures restart buffering here; the cancellation handler
                // does not, and the restart also returns early once the token is cancelled.
                await RestartBufferingAfterFailedTakeAsync(cancellationToken);

                throw;
            }
            catch (OperationCanceledException)
            {
                Log.Model.Info("Capture was cancelled");

                FireAnalytics(() => captureCollectAnalytics.CollectAsync(_activeCaptureModel, _sportActivityModel.Activity.Value, CollectStatusEnum.Cancelled),
                    "Failed to collect capture analytics after a cancelled capture");
                FireAnalytics(() => analysisCollectAnalytics.CollectMocapAsync(CapturedTake, MotionCaptureStageEnum.Stop, CollectStatusEnum.Cancelled),
                    "Failed to collect mocap analytics after a cancelled capture");

                throw;
            }
            catch (Exception ex)
            {
                Log.Model.ErrorUnlessDiskFull(ex, $"Capture failed");

                FireAnalytics(() => captureCollectAnalytics.CollectAsync(_activeCaptureModel, _sportActivityModel.Activity.Value, CollectStatusEnum.Failed),
                    "Failed to collect capture analytics after a failed capture");
                FireAnalytics(() => analysisCollectAnalytics.CollectMocapAsync(CapturedTake, MotionCaptureStageEnum.Stop, CollectStatusEnum.Failed),
                    "Failed to collect mocap analytics after a failed capture");

                await RestartBufferingAfterFailedTakeAsync(cancellationToken);

                throw;
            }
            finally
            {
                // Runs on success and before every rethrow, so a finished or failed job is always
                // removed from the active capture model.
                _activeCaptureModel.RemoveJob(this);
            }

            // Reached only on success; None covers the case where gathering produced no
            // serializer.
            return (CapturedTake, TakeSerializeModel?.ActionToPerformWithTake ?? ActionToPerformWithTake.None);
        }

        /// <summary>
        /// Fires an analytics collection step without blocking the capture result or the buffering
        /// restart, logging any failure against the step that produced it.
        /// </summary>
        private static void FireAnalytics(Func<Task> collect, string warnMessage)
        {
            try
            {
                // The outer try catches exceptions thrown while creating the task, such as reading
                // the sport activity inside the lambda. The ForgetAsync callback logs faults of
                // the task itself, so neither blocks the capture result.
                collect().ForgetAsync(e => Log.Model.Warn(e, warnMessage));
            }
            catch (Exception e)
            {
                Log.Model.Warn(e, warnMessage);
            }
        }

        /// <summary>
        /// Reports the capture as finished right after gathering when quick resume buffering is used,
        /// unless motion capture is also active.
        /// </summary>
        private async Task HandleQuickBufferingAsync()
        {
            // Only quick resume on together with motion capture off requests the finish here;
            // every other combination leaves it to the later paths.
            if (!_useQuickResumeBuffering || _isMotionCaptureActive)
            {
                return;
            }

            _bufferingRestartRequested = true;
            await _activeCaptureModel.CaptureFinishedAsync();
        }

        /// <summary>
        /// A failed or timed-out take has no owner to restart buffering for it, so this job restarts
        /// it. Skipped when buffering was already restarted, or after a cancellation.
        /// </summary>
        private async Task RestartBufferingAfterFailedTakeAsync(CancellationToken cancellationToken)
        {
            if (_bufferingRestartRequested || cancellationToken.IsCancellationRequested)
            {
                return;
            }

            _bufferingRestartRequested = true;

            // Errors are only logged, so the exception the calling catch block rethrows is the
            // original one and is not replaced by this one.
            try
            {
                await _activeCaptureModel.CaptureFinishedAsync();
            }
            catch (Exception ex)
            {
                Log.Model.Warn(ex, "Could not restart buffering after a failed take");
            }
        }

        public override string ToString()
        {
            return $"TakeCaptureJob: Interval {_captureDataInterval}";
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            // The flag is set in finally, so if one Dispose throws, a second call returns at once
            // and the remaining models are not retried.
            try
            {
                TakeGatherModel.Dispose();
                TakeSerializeModel?.Dispose();
                TakeCaptureStateModel.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
