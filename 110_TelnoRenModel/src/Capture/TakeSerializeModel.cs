/*
 * Turns the data captured by each source into a saved take: every source serializes its captured
 * data in parallel, then every source saves its serialized data in parallel against one student
 * and session, and the save model creates the take. SaveAsync drives the whole run and reports
 * each stage to the state model. Depending on capture mode it then waits for playback to finish or
 * for CompleteReplay before stopping the player. Cancel, CompleteReplay and Dispose can be called
 * from other threads, so they share the disposal flag, the pending token source and the cancel
 * request under one lock. On cancel, timeout or error, serialized temp files are deleted and a
 * matching state is published.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Forces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils;
using Lock = System.Threading.Lock;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using Log = MotionCatalyst.Logging.Log;
using RatingEnum = TelnoRen.Model.Interfaces.RatingEnum;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

namespace TelnoRen.Model.Capture
{
    public sealed class TakeSerializeModel : ITakeSerializeModel
    {
        private readonly ICaptureSettings _captureSettings;
        private readonly DateTime _captureStart;
        private readonly IReadOnlyList<ITakeCaptureSourceEntry> _dataSources;
        /// <summary>
        /// Starts false; CompleteReplay pushes true. Because it is a BehaviorSubject, a true pushed
        /// before WaitForPlaybackTaskAsync subscribes is still seen by that later subscription.
        /// </summary>
        private readonly BehaviorSubject<bool> _completeReplay = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Guards _isDisposed, _cancellationTokenSource and _cancelRequested, which SaveAsync
        /// shares with Cancel, CompleteReplay and Dispose.
        /// </summary>
        private readonly Lock _disposeLock = new();
        private bool _isDisposed;

        private readonly HardwareSettings _hardwareSettings;
        private readonly DeviceLayoutSettings _deviceLayoutSettings;
        private readonly bool _isCurrentGolferLeftHanded;
        private readonly Handedness? _handednessOverride;
        private readonly ITakeSaveModel _saveModel;
        /// <summary>
        /// Non-null only while a SaveAsync call is running; SaveAsync clears it in its finally
        /// block.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;
        /// <summary>
        /// Records a Cancel that arrives before SaveAsync has published its token source, so that
        /// source is cancelled as soon as it is published.
        /// </summary>
        private bool _cancelRequested;
        private readonly ITakeCapturePlayer _takeCapturePlayer;
        private readonly ITakeCaptureStateModel _takeCaptureStateModel;
        private ActionToPerformWithTake _actionToPerformWithTake;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Holds the take produced by SaveTakeAsync, which SaveAsync returns.
        /// </summary>
        private Take? _captureTake;

        public TakeSerializeModel(IReadOnlyList<ITakeCaptureSourceEntry> dataSources, DateTime captureStart,
            ICaptureSettings captureSettings, HardwareSettings hardwareSettings, DeviceLayoutSettings deviceLayoutSettings,
            bool isCurrentGolferLeftHanded, Handedness? handednessOverride, ITakeSaveModel saveModel, ITakeCapturePlayer takeCapturePlayer,
            ITakeCaptureStateModel takeCaptureStateModel, ISchedulers schedulers)
        {
            // captureStart is both the timestamp handed to every serialize and save call and the
            // baseline for the logged durations.
            _dataSources = dataSources ?? throw new ArgumentNullException(nameof(dataSources));
            _captureStart = captureStart;
            _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
            _hardwareSettings = hardwareSettings ?? throw new ArgumentNullException(nameof(hardwareSettings));
            _deviceLayoutSettings = deviceLayoutSettings ?? throw new ArgumentNullException(nameof(deviceLayoutSettings));
            _isCurrentGolferLeftHanded = isCurrentGolferLeftHanded;
            _handednessOverride = handednessOverride;
            _saveModel = saveModel ?? throw new ArgumentNullException(nameof(saveModel));
            _takeCapturePlayer = takeCapturePlayer ?? throw new ArgumentNullException(nameof(takeCapturePlayer));
            _takeCaptureStateModel = takeCaptureStateModel ?? throw new ArgumentNullException(nameof(takeCaptureStateModel));
            _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        }

        public RatingEnum Rating
        {
            // Write-only; the rating is only forwarded to the save model.
            set => _saveModel.Rating = value;
        }

        public void CompleteReplay(ActionToPerformWithTake actionToPerformWithTake)
        {
            // The action is stored before the disposed check, so it is recorded even on a disposed
            // instance; only the replay signal is skipped.
            _actionToPerformWithTake = actionToPerformWithTake;
            using (_disposeLock.EnterScope())
            {
                if (_isDisposed) return;
                // OnNext runs inside the lock, and Dispose sets _isDisposed under the same lock
                // before disposing the subject, so this never signals a disposed subject.
                _completeReplay.OnNext(true);
            }
        }

        public ActionToPerformWithTake ActionToPerformWithTake => _actionToPerformWithTake;

        /// <summary>
        /// Cancel the in-flight <see cref="SaveAsync"/>.
        /// </summary>
        public void Cancel()
        {
            CancellationTokenSource? source;
            using (_disposeLock.EnterScope())
            {
                // If no save is running, source is null and only the flag is set; the next
                // SaveAsync then cancels itself at once.
                _cancelRequested = true;
                source = _cancellationTokenSource;
            }
            // The source is cancelled outside the lock, so callbacks registered on the token do
            // not run while the lock is held.
            source?.CancelSafe();
        }

        public async Task<Take> SaveAsync()
        {
            // Rejects a second SaveAsync while one is in progress.
            if (_cancellationTokenSource is not null) throw new InvalidOperationException("Already capturing");
            // Null when no layout has the active id; the gap and layout id in SensorPlateData are
            // then null too.
            MotionCatalyst.Settings.Program.DeviceLayoutSetting? deviceLayout = _deviceLayoutSettings.Layouts.FirstOrDefault(v => v.DeviceLayoutId == _deviceLayoutSettings.ActiveLayoutId);
            int sensorPlateVersion = 0;
            // The sensor plate version is recorded only when a force plate or pressure pad source
            // is present; otherwise it stays 0.
            if (_dataSources.Any(source => source.Source is TakeCaptureSourceForcePlate or TakeCaptureSourcePressurePad))
            {
                sensorPlateVersion = _hardwareSettings.SensorPlateVersion;
            }
            HardwareData dataHolder = new HardwareData
            {
                IsLeftHanded = _isCurrentGolferLeftHanded,
                SensorPlate = new SensorPlateData
                {
                    Version = sensorPlateVersion,
                    Gap = deviceLayout?.Gap.Value.Centimeters,
                    DeviceLayoutId = deviceLayout?.DeviceLayoutId
                }
            };
            AutoCancelCancellationTokenSource cancellationTokenSource = new();
            
            try
            {
                bool cancelRequested;
                using (_disposeLock.EnterScope())
                {
                    _cancellationTokenSource = cancellationTokenSource;
                    cancelRequested = _cancelRequested;
                }
                // The source is published and the flag read under one lock, so any Cancel either
                // finds this source or leaves a flag that is seen here; no cancel request is lost.
                if (cancelRequested) cancellationTokenSource.CancelSafe();
                try
                {
                    cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    await SerializeAllInternalAsync(_dataSources, cancellationTokenSource.Token);
                    // Runs after serialization because it inspects each entry's SerializedData.
                    ThrowIfOnlyCamerasWithNoVideoRemain(_dataSources);

                    DateTime serializeEnded = DateTime.Now;
                    // Measured from capture start, so it includes the time before SaveAsync began;
                    // for example, a start at 10:00:00 and an end at 10:00:07.5 logs "7.5
                    // seconds".
                    TimeSpan serializeDuration = serializeEnded - _captureStart;
                    Log.Model.Info($"Serialize duration: {serializeDuration.TotalSeconds.ToString("#0.0 seconds")}");
                    try
                    {
                        // Each call of the factory builds a new TypedLock around the same
                        // dataHolder; every source save and take creation receives this factory.
                        _captureTake = await SaveTakeAsync(_dataSources, () => new TypedLock<HardwareData>(this, dataHolder), cancellationTokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown untouched so the outer
                        // OperationCanceledException handler deals with it.
                        throw;
                    }
                    catch (Exception ex) when (!cancellationTokenSource.IsCancellationRequested && !_isDisposed)
                    {
                        // A real save failure publishes SaveTakeFailed; the rethrow then reaches
                        // the outer general handler, which also publishes Error.
                        DiskFull.ErrorUnlessDiskFull(Log.Model, ex, "Failed to save take");
                        _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.SaveTakeFailed);
                        throw;
                    }

                    TimeSpan saveDuration = DateTime.Now - serializeEnded;
                    Log.Model.Info($"Save duration: {saveDuration.TotalSeconds.ToString("#0.0 seconds")}");

                    // Playback is waited for only after the take is saved; the player is then
                    // stopped and rewound.
                    await WaitForPlaybackTaskAsync(_takeCapturePlayer, cancellationTokenSource.Token);
                    _takeCapturePlayer.PlaybackService.Player.Stop(resetPosition: true);
                    TimeSpan captureDuration = DateTime.Now - _captureStart;
                    Log.Model.Info($"Total capture duration: {captureDuration.TotalSeconds.ToString("#0.0 seconds")}");
                }
                catch (OperationCanceledException)
                {
                    // A cancellation token set by Cancel, or an already-cancelled token, lands
                    // here and publishes Canceled.
                    Log.Model.Warn("Canceled.");
                    cancellationTokenSource.CancelSafe();
                    CleanUpUnsavedSerializedFiles(_dataSources);
                    _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.Canceled);
                    throw;
                }
                catch (TimeoutException)
                {
                    Log.Model.Warn("Timed out.");
                    // Cancelling the source also stops any work still observing its token before
                    // the files are removed.
                    await cancellationTokenSource.CancelAsync();
                    CleanUpUnsavedSerializedFiles(_dataSources);
                    _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.Timeout);
                    throw;
                }
                catch (Exception exception) when (cancellationTokenSource.IsCancellationRequested || _isDisposed)
                {
                    // Any other failure after a cancel request or disposal is reported as a
                    // cancellation rather than an error. Canceled is published only when not
                    // disposed, because Dispose disposes the state model.
                    Log.Model.Warn(exception, "Canceled; the save failed after it was cancelled or disposed.");
                    cancellationTokenSource.CancelSafe();
                    CleanUpUnsavedSerializedFiles(_dataSources);
                    using (_disposeLock.EnterScope())
                    {
                        if (!_isDisposed)
                        {
                            _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.Canceled);
                        }
                    }

                    // The original exception is kept as the inner exception of the
                    // OperationCanceledException.
                    throw new OperationCanceledException("The save failed after it was cancelled or disposed.", exception,
                        cancellationTokenSource.Token);
                }
                catch (Exception exception)
                {
                    // The last handler covers every remaining failure, including an unknown
                    // capture mode from WaitForPlaybackTaskAsync.
                    DiskFull.ErrorUnlessDiskFull(Log.Model, exception, "Error.");
                    await cancellationTokenSource.CancelAsync();
                    CleanUpUnsavedSerializedFiles(_dataSources);
                    _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.Error);
                    throw;
                }
            }
            finally
            {
                // Cleared in finally so a later SaveAsync is not rejected by the "Already
                // capturing" check and does not inherit this save's cancel request.
                using (_disposeLock.EnterScope())
                {
                    _cancellationTokenSource = null;
                    _cancelRequested = false;
                }
                // The field is cleared before the source is disposed, so a later Cancel no longer
                // reaches this source through the field.
                cancellationTokenSource.Dispose();
            }

            // Reached only when no exception escaped, so the take was set by SaveTakeAsync.
            return _captureTake;
        }

        private async Task<Take> SaveTakeAsync(IReadOnlyList<ITakeCaptureSourceEntry> dataSources,
            Func<TypedLock<HardwareData>> dataHolderWriteScope, CancellationToken cancel)
        {
            // Publishes CreatingTake at the start and SavingTake after the take is created; a
            // failure in between leaves CreatingTake as the last state published here.
            _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.CreatingTake);
            cancel.ThrowIfCancellationRequested();
            (Student student, ISession session) =
                await _saveModel.GetOrCreateStudentAndSessionForNewTake();

            // All sources save in parallel; the await waits for all of them and then rethrows the
            // first failure.
            await Task.WhenAll(dataSources.Select((entry) => entry.SaveDataAsync(entry.SerializedData, dataHolderWriteScope,
                student, session, _captureStart, cancel)));
            
            cancel.ThrowIfCancellationRequested();
            // The take is created only after all source data is saved; the handedness override is
            // applied to the returned take.
            Take take = await _saveModel.CreateAndSaveTake(session, student, dataHolderWriteScope, _captureStart);
            take.HandednessOverride = _handednessOverride;
            _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.SavingTake);
            return take;
        }
        
        private async Task SerializeAllInternalAsync(IReadOnlyList<ITakeCaptureSourceEntry> dataSources, CancellationToken cancelSource)
        {
            // SerializedAll is published only when every source has serialized; a failure skips
            // it.
            _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.Serializing);
            using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(cancelSource);
            Log.Model.Info("Start serializing data.");
            await Task.WhenAll(dataSources.Select((entry) => SerializeAsync(entry, cts)));
            cts.Dispose();
            _takeCaptureStateModel.OnNext(TakeCaptureModelStateEnum.SerializedAll);
        }

        /// <summary>
        /// If the video could not be saved for one or more cameras, (presumably camera entries that are <see cref="TakeSerializedDataNoVideo"/>)
        /// and that was all there was to save, then the committed state of the take is useless.
        /// Detect this condition and throw an exception.
        /// </summary>
        /// <param name="dataSources"></param>
        /// <exception cref="InvalidOperationException"></exception>
        private static void ThrowIfOnlyCamerasWithNoVideoRemain(IReadOnlyList<ITakeCaptureSourceEntry> dataSources)
        {
            List<ITakeSerializedData> allData = dataSources
                .Select((entry) => entry.SerializedData)
                .ToList()!;
            List<string> camerasWithNoVideo = allData
                .OfType<TakeSerializedDataNoVideo>()
                .Select((data) => data.CameraName)
                .ToList()!;
            if (camerasWithNoVideo.Count > 0 &&
                allData.All((data) => data is TakeSerializedDataNoVideo or TakeSerializedDataEmpty ||
                                      data is ITakeSerializedDataThatMayBeEmpty { HasData: false }))
            {
                throw new InvalidOperationException($"The take was not saved: no video could be saved from {string.Join(", ", camerasWithNoVideo)}, and the take has no other data.");
            }
        }

        private async Task SerializeAsync(ITakeCaptureSourceEntry entry, CancellationTokenSource cancellationTokenSource)
        {
            // Each entry serializes its own CapturedData; the results are read later through
            // SerializedData.
            await entry.SerializeDataAsync(entry.CapturedData, _captureStart, cancellationTokenSource.Token);
        }

        private static void CleanUpUnsavedSerializedFiles(IReadOnlyList<ITakeCaptureSourceEntry> dataSources)
        {
            // Only entries in the Serialized state whose data is file-backed have a file to
            // remove. Each entry has its own try, so a failed delete is logged and the remaining
            // entries are still cleaned.
            foreach (ITakeCaptureSourceEntry source in dataSources)
            {
                TakeSerializedDataFile? data = null;
                try
                {
                    if (source.State != TakeCaptureSourceEntryState.Serialized)
                    {
                        continue;
                    }

                    if (source.SerializedData is not TakeSerializedDataFile fileData)
                    {
                        // We're not looking at a data object that has a file to clean up.
                        continue;
                    }
                    data = fileData;
                    // FileInfo caches existence, so it is refreshed before checking whether the
                    // file is still there.
                    data.File.Refresh();
                    if (data.File.Exists)
                    {
                        data.File.Delete();    
                    }
                }
                catch (Exception exception)
                {
                    Log.Model.Warn(exception,
                        $"Unable to delete leftover temp file for {source.Name}: {data?.File}");
                }
            }
        }
        
        private async Task WaitForPlaybackTaskAsync(ITakeCapturePlayer takeCapturePlayer,
            CancellationToken cancellationToken)
        {
            // MultiCapture ends when the position reaches the duration or replay is completed,
            // whichever comes first; MultiCaptureWithReplay waits only for CompleteReplay;
            // SingleCapture returns at once.
            switch (_captureSettings.CaptureMode)
            {
                // CombineLatest emits only after both Duration and Position have produced a value;
                // for example, a duration of 5 s and a position of 5 s gives true. That result is
                // ORed with the replay flag.
                case CaptureModeEnum.MultiCapture:

                    // Cancelling the token makes the awaited task throw a cancellation exception,
                    // which SaveAsync treats as Canceled.
                    await takeCapturePlayer.PlaybackService.Player.Duration
                        .CombineLatest(takeCapturePlayer.PlaybackService.Player.Position,
                            (dur, pos) => pos >= dur)
                        .CombineLatest(_completeReplay, (a, b) => a | b)
                        .ObserveOn(_schedulers.Default)
                        .Where((v) => v)
                        .FirstAsync()
                        .ToTask(cancellationToken);
                    break;

                case CaptureModeEnum.MultiCaptureWithReplay:
                    // If this hangs forever, then ActionToPerformWithTake has not been set on this object,
                    // and no code calls _completeReplay.OnNext(true)
                    await _completeReplay
                        .ObserveOn(_schedulers.Default)
                        .Where((v) => v)                    
                        .FirstAsync()
                        .ToTask(cancellationToken);
                    break;

                case CaptureModeEnum.SingleCapture:
                    // SingleCapture does not wait for playback.
                    break;

                default:
                    // Any other mode throws; SaveAsync then publishes Error and deletes the
                    // serialized files.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void Dispose()
        {
            // The flag is set under the lock before anything is disposed, so CompleteReplay and
            // SaveAsync's disposed checks see it first.
            using (_disposeLock.EnterScope())
            {
                _isDisposed = true;
            }
            _completeReplay.Dispose();
            // This also disposes the state model, player and subject it was given, so none of them
            // may be used after Dispose.
            _takeCaptureStateModel.Dispose();
            _cancellationTokenSource?.Dispose();
            _takeCapturePlayer?.Dispose();
        }
    }
}
