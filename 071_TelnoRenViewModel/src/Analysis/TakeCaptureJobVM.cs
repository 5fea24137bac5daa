/*
 * Presents one take capture job to the view by turning the job's state, gather progress and
 * serialize progress streams into bindable properties and commands. Each capture state change goes
 * through OnCaptureStateChanged, which sets the State text and IsFailed. On SavingFinished it
 * calls CompleteCapture, which records the saved take, picks a thumbnail and carries out any Open
 * or Delete the user asked for before the take existed, and then starts auto-export in the
 * background. Open, delete and keep requests also tell the serialize model how the replay ended
 * through CompleteReplay. Dispose releases the property helpers, subscriptions, playback view
 * model and data-source view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Collect.Core.Video;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Video;
using MelraLin.MotionCatalyst.DomainModel.Entities.Videos;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using MelraLin.Utils.Types.Extensions;
using MelraLin.Video.Core;
using ReactiveUI;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Capture;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.Helpers;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Utilities;
using RatingEnum = MelraLin.DomainModel.Core.RatingEnum;
using InstantReplaySettings = MotionCatalyst.Settings.InstantReplaySettings;
using CameraAngleEnum = MelraLin.MotionCatalyst.DomainModel.Video.CameraAngleEnum;

namespace TelnoRen.ViewModel.Analysis;

public sealed class TakeCaptureJobVM : ReactiveObject, ITakeCaptureVM
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly IActiveCaptureModel _activeCaptureModel;
    private readonly ISettingsModel _settingsModel;
    private readonly IAutoExportService _autoExportService;
    private readonly IToastVM _toastVM;
    private readonly ITakeCaptureJob _takeCaptureJob;
    private readonly DisposableGroup _subscriptions = new();
    private readonly IWorkModel _workModel;
    private readonly IActiveStudentService _activeStudentService;
    /// <summary>
    /// Read-only view over a copy of _captureSourcesVMs. The shown code never adds or removes
    /// entries, so it stays fixed for the view model's lifetime.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> _captureSourcesVMsReadonly;
    /// <summary>
    /// Concrete list kept so Dispose can dispose each source view model and the info-message
    /// streams can watch each InfoMessage.
    /// </summary>
    private readonly IReadOnlyList<TakeDataSourceCaptureVM> _captureSourcesVMs;
    private readonly ObservableAsPropertyHelper<string> _infoMessagesProp;
    private readonly ObservableAsPropertyHelper<bool> _hasInfoMessagesProp;

    /// <summary>
    /// True when any data source's current message holds non-whitespace text.
    /// </summary>
    public bool HasInfoMessages
    {
        get { return _hasInfoMessagesProp.Value; }
    }

    /// <summary>
    /// Every source's message joined by newline, blank ones included. A blank first message
    /// followed by "Low light" gives a leading newline, then "Low light".
    /// </summary>
    public string InfoMessages
    {
        get { return _infoMessagesProp.Value; }
    }

    private readonly ObservableAsPropertyHelper<bool> _isSavingCompleteProp;
    /// <summary>
    /// True once serialize progress reaches 1 or more.
    /// </summary>
    public bool IsSavingComplete
    {
        get { return _isSavingCompleteProp.Value; }
    }

    private readonly ObservableAsPropertyHelper<bool> _canPlaybackProp;
    /// <summary>
    /// True in StartedSerialize, StartedSave, SerializeFinished and Completed.
    /// </summary>
    public bool CanPlayback
    {
        get { return _canPlaybackProp.Value; }
    }

    /// <summary>
    /// Read straight from the general settings on each get.
    /// </summary>
    public bool ShowVideoImage
    {
        get { return _settingsModel.General.UseVideoReplay; }
    }


    private string? _polaroidImageSource;
    public string? PolaroidImageSource
    {
        get { return _polaroidImageSource; }
        private set { this.RaiseAndSetIfChanged(ref _polaroidImageSource, value); }
    }

    private bool _cancelCaptureButtonIsEnabled;
    /// <summary>
    /// Set true in the constructor and false once SavingFinished is handled. Failure states leave
    /// it unchanged.
    /// </summary>
    public bool CancelCaptureButtonIsEnabled
    {
        get
        {
            return _cancelCaptureButtonIsEnabled;
        }
        private set { this.RaiseAndSetIfChanged(ref _cancelCaptureButtonIsEnabled, value); }
    }

    private RatingEnum _rating;
    /// <summary>
    /// Held only by DeleteTake.
    /// </summary>
    private readonly Lock _syncRoot = new();

    /// <summary>
    /// The setter copies the rating to the serialize model when one exists. The cast maps by
    /// numeric value, so the two RatingEnum types must keep matching numbers.
    /// </summary>
    public RatingEnum Rating
    {
        get { return _rating; }
        set
        {
            this.RaiseAndSetIfChanged(ref _rating, value);
            if (_takeCaptureJob.TakeSerializeModel is not null)
            {
                _takeCaptureJob.TakeSerializeModel.Rating = (TelnoRen.Model.Interfaces.RatingEnum)_rating;
            }
        }
    }

    private ICommand? _cancelCommand;
    private ICommand? _keepTakeCommand;
    /// <summary>
    /// Ends the instant replay with Save, or does nothing if the job has no serialize model. The
    /// command is created on first use and cached in _keepTakeCommand.
    /// </summary>
    public ICommand FinishInstantReplay => _keepTakeCommand ??= ReactiveCommand.Create(() =>
    {
        _takeCaptureJob.TakeSerializeModel?.CompleteReplay(ActionToPerformWithTake.Save);
    });

    private ICommand? _deleteTakeCommand;
    public ICommand DeleteTakeCommand => _deleteTakeCommand ??= ReactiveCommand.Create(DeleteTake);

    public double GatherBufferProgress => _gatherProgress.Value;

    private readonly ObservableAsPropertyHelper<bool> _showPlaybackProp;
    public bool ShowPlayback => _showPlaybackProp.Value;

    private string? _state;
    public string? State
    {
        get
        {
            return _state;
        }
        // Every assignment is logged, even when the value does not change.
        private set
        {
            Log.VM.Info($" = {value}");
            this.RaiseAndSetIfChanged(ref _state, value);
        }
    }

    public ICommand CancelCommand => _cancelCommand ??= ReactiveCommand.Create(Cancel);

    private ICommand? _openTakeCommand;
    /// <summary>
    /// A failure shows an error dialog and is then rethrown, so the command's thrown-exceptions
    /// stream still receives it.
    /// </summary>
    public ICommand OpenTakeCommand => _openTakeCommand ??= ReactiveCommand.CreateFromTask(async () =>
    {
        try
        { 
            await OpenTakeAsync();
        }
        catch (Exception e)
        {
            _messageDialogService.ShowErrorDialog("Open take failed", "Opening take failed due to an unknown error.");
            throw;
        }
    });
    private readonly ObservableAsPropertyHelper<double> _serializeProgress;
    private readonly ObservableAsPropertyHelper<double> _gatherProgress;
    /// <summary>
    /// Null until CompleteCapture records the saved take. Once it is set, CompleteCapture returns
    /// early, and open or delete act on the take directly.
    /// </summary>
    private Take? _take;
    /// <summary>
    /// Holds an Open or Delete requested before the take was saved, so that CompleteCapture can
    /// carry it out when the take arrives.
    /// </summary>
    private TakeActionEnum _takeAction = TakeActionEnum.None;
    private enum TakeActionEnum
    {
        None,
        Open,
        Delete,
    }
    /// <summary>
    /// Assigned in the constructor; the initializer only satisfies the nullable check.
    /// </summary>
    private readonly PlaybackVM _playbackVM = null!;
    private bool _isDisposed;
    private bool _isFailed;
    /// <summary>
    /// Latest session mode from the work model, null until it first emits. Completed reads it to
    /// decide whether to show take actions.
    /// </summary>
    private SessionModeEnum? _sessionMode;

    private readonly IMessageDialogService _messageDialogService;

    public TakeCaptureJobVM(ITakeCaptureJob takeCaptureJob, IActiveCaptureModel activeCaptureModel, IWorkModel workModel,
        IActiveStudentService activeStudentService, ISettingsModel settingsModel, IUnitOfWork unitOfWork, InstantReplaySettings instantReplaySettings,
        IAutoExportService autoExportService, IToastVM toastVM, IMessageDialogService messageDialogService
        )
    {
        _messageDialogService = messageDialogService;
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _takeCaptureJob = takeCaptureJob ?? throw new ArgumentNullException(nameof(takeCaptureJob));
        _activeCaptureModel = activeCaptureModel ?? throw new ArgumentNullException(nameof(activeCaptureModel));
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        _autoExportService = autoExportService ?? throw new ArgumentNullException(nameof(autoExportService));
        _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));

        // Each progress stream becomes a property, so the view is notified on every emitted value.
        _gatherProgress = takeCaptureJob
            .TakeGatherModel
            .GatherProgress
            .ToProperty(this, x => x.GatherBufferProgress);
        _serializeProgress = takeCaptureJob
            .TakeGatherModel
            .SerializeProgress
            .ToProperty(this, x => x.SerializeProgress);

        _isSavingCompleteProp = takeCaptureJob
            .TakeGatherModel
            .SerializeProgress
            .Select(v => v >= 1)
            .ToProperty(this, x => x.IsSavingComplete);

        // One view model per data source, taken once as a list from the gather model. Later
        // changes to the model's list are not picked up.
        _captureSourcesVMs = takeCaptureJob
            .TakeGatherModel
            .DataSources
            .Select(v => new TakeDataSourceCaptureVM(v))
            .ToList();
        _captureSourcesVMsReadonly = new ReadOnlyObservableCollection<ITakeDataSourceCaptureVM>(new ObservableCollection<ITakeDataSourceCaptureVM>(_captureSourcesVMs));

        // State changes drive State, IsFailed and the completion path. This subscription is
        // disposed with _subscriptions.
        _subscriptions.Add(takeCaptureJob.TakeCaptureStateModel
            .State
            .SubCatchLog(OnCaptureStateChanged));

        _workModel
            .SessionMode
            .Select(mode => mode)
            .Subscribe(mode => _sessionMode = mode)
            .AddTo(_subscriptions);

        // Playback runs on the gather model's replay player.
        _playbackVM = new PlaybackVM(_takeCaptureJob.TakeGatherModel.ReplayPlayer.PlaybackService, instantReplaySettings, settingsModel);

        _canPlaybackProp = takeCaptureJob
            .TakeCaptureStateModel
            .State
            .Select(v => v is TakeCaptureModelStateEnum.StartedSerialize or TakeCaptureModelStateEnum.StartedSave or TakeCaptureModelStateEnum.SerializeFinished or TakeCaptureModelStateEnum.Completed)
            .ToProperty(this, vm => vm.CanPlayback);

        // Shows playback only when the state allows it and gathering has finished. For example,
        // StartedSave with gather progress 0.6 gives false, and with 1.0 gives true.
        _showPlaybackProp = this.WhenAnyValue(vm => vm.CanPlayback)
            .CombineLatest(this.WhenAnyValue(vm => vm.GatherBufferProgress), (canPlayback, gatherProgress) => canPlayback && gatherProgress >= 1)
            .ToProperty(this, vm => vm.ShowPlayback);

        CancelCaptureButtonIsEnabled = true;

        // WhenAnyValue emits each source's current message first. CombineLatest therefore produces
        // a value as soon as every source is subscribed, and again whenever any message changes.
        var messages = _captureSourcesVMs
            .Select(v => v.WhenAnyValue(x => x.InfoMessage))
            .CombineLatest();

        _hasInfoMessagesProp = messages
            .Select(values => values.Any(v => !string.IsNullOrWhiteSpace(v)))
            .ToProperty(this, vm => vm.HasInfoMessages);

        _infoMessagesProp = messages
            .Select(v => string.Join('\n', v))
            .ToProperty(this, vm => vm.InfoMessages);
    }

    public ReadOnlyObservableCollection<ITakeDataSourceCaptureVM> DataSources => _captureSourcesVMsReadonly;

    public double SerializeProgress => _serializeProgress.Value;

    /// <summary>
    /// Ends the replay with Open first. If the take is not saved yet, the request is remembered in
    /// _takeAction; CompleteCapture then calls this method again once the take exists, and that
    /// call opens it in view port A.
    /// </summary>
    private async Task OpenTakeAsync()
    {
if (_takeCaptureJob.TakeSerializeModel is null){ return;}        
        _takeCaptureJob.TakeSerializeModel.CompleteReplay(ActionToPerformWithTake.Open);

        try
        {
            if (_take != null)
            {
                await _workModel.OpenTakeAsync(TelnoRen.Model.Interfaces.ViewPort.A, _take.Id);
            }
            else
            {
                _takeAction = TakeActionEnum.Open;
            }
        }
        catch (Exception e)
        {
            Log.VM.Info(e, "Failed to open take");
            throw;
        }
    }

    /// <summary>
    /// Holds _syncRoot while it ends the replay with Delete. It then either deletes the saved take
    /// at once or, if none is saved yet, leaves the deletion to CompleteCapture.
    /// </summary>
    public void DeleteTake()
    {
        using var _ = _syncRoot.EnterScope();
        if (_takeCaptureJob.TakeSerializeModel is null)
        {
            return;
        }

        _takeCaptureJob.TakeSerializeModel.CompleteReplay(ActionToPerformWithTake.Delete);

        if (_take is null)
        {
            _takeAction = TakeActionEnum.Delete;
            return;
        }

        // Deletes the take, then any empty sessions other than those the active student service
        // reports in use, within one unit of work.
        _unitOfWork.Do(ctx =>
        {
            ctx.DeleteTake(_take!.Id);
            ctx.DeleteEmptySessions(_activeStudentService.GetSessionsInUse());
        }, flushAction: SessionFlushAction.Never, txIsolationLevel: IsolationLevel.Unspecified);
    }

    /// <summary>
    /// A second call returns at once. Because _isDisposed is set in finally, this also holds after
    /// an earlier call threw partway.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed) return;
        try
        {
            _hasInfoMessagesProp.Dispose();
            _infoMessagesProp.Dispose();
            _showPlaybackProp.Dispose();
            _isSavingCompleteProp.Dispose();
            _gatherProgress.Dispose();
            _serializeProgress.Dispose();
            _canPlaybackProp.Dispose();

            _subscriptions.Dispose();
            _playbackVM.Dispose();

            foreach (var vm in _captureSourcesVMs)
            {
                vm.Dispose();
            }
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public IPlaybackVM PlaybackVM => _playbackVM;

    public bool IsFailed
    {
        get { return _isFailed; }
        private set { this.RaiseAndSetIfChanged(ref _isFailed, value); }
    }

    /// <summary>
    /// Asks the active capture model to cancel; any error is logged and not rethrown.
    /// </summary>
    private void Cancel()
    {
        try
        {
            _activeCaptureModel.CancelCaptureInProgress();
        }
        catch (Exception e)
        {
            Log.VM.Error(e);
        }
    }

    /// <summary>
    /// Maps each capture state to the State text and IsFailed value that the view reads. An
    /// unlisted state throws.
    /// </summary>
    private void OnCaptureStateChanged(TakeCaptureModelStateEnum state)
    {
        switch (state)
        {
            case TakeCaptureModelStateEnum.StartedSerialize:
            case TakeCaptureModelStateEnum.StartedSave:
            case TakeCaptureModelStateEnum.SerializeFinished:
                IsFailed = false;
                break;
            case TakeCaptureModelStateEnum.SavingFinished:
                // If CompleteCapture throws, the break skips auto-export and leaves State and the
                // cancel button as they were.
                try
                {
                    CompleteCapture(_takeCaptureJob.CapturedTake);
                }
                catch (Exception e)
                {
                    Log.VM.Error(e, $"{nameof(OnCaptureStateChanged)}:{nameof(CompleteCapture)} failed");
                    break;
                }

                TriggerAutoExport(_takeCaptureJob.CapturedTake);

                // Saving is done, so the cancel button is switched off.
                CancelCaptureButtonIsEnabled = false;
                State = state.ToString();
                IsFailed = false;
                break;
            case TakeCaptureModelStateEnum.Completed:
                // Take actions are shown only in Analysis session mode with a persisting capture
                // mode. MultiCapture always hides them.
                switch (_settingsModel.Capture.CaptureMode)
                {
                    case CaptureModeEnum.MultiCapture:
                        State = $"{TakeCaptureModelStateEnum.SavingFinished}HideActions";
                        break;
                    case CaptureModeEnum.MultiCaptureWithReplay or CaptureModeEnum.SingleCapture:
                        State = _sessionMode == SessionModeEnum.Analysis
                            ? $"{TakeCaptureModelStateEnum.SavingFinished}ShowActions"
                            : $"{TakeCaptureModelStateEnum.SavingFinished}HideActions";
                        break;
                    default:
                        // Any other capture mode throws, leaving State unchanged.
                        throw new ArgumentOutOfRangeException();
                }
                IsFailed = false;
                break;
            case TakeCaptureModelStateEnum.NotStarted:
            case TakeCaptureModelStateEnum.StartedGathering:
            case TakeCaptureModelStateEnum.GatherFinished:
                State = state.ToString();
                IsFailed = false;
                break;
            // Every failure and cancellation shows the same Failed text and sets IsFailed.
            case TakeCaptureModelStateEnum.FailedToSave or TakeCaptureModelStateEnum.FailedToGather or TakeCaptureModelStateEnum.Canceled or TakeCaptureModelStateEnum.FailedUnknown or TakeCaptureModelStateEnum.FailedTimeout or TakeCaptureModelStateEnum.FailedToSerialize:
                State = "Failed";
                IsFailed = true;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(state), state, null);
        }
    }

    /// <summary>
    /// Does its work once per view model: it records the take, chooses a thumbnail and performs any
    /// deferred open or delete. Its own exceptions are logged here rather than passed to the
    /// caller.
    /// </summary>
    private void CompleteCapture(Take? capturedTake)
    {
        try
        {
            // Track that completion already triggered
            if (_take is not null)
            {
                // Already completed
                return;
            }

            // Set before the student check, so later calls return early even if that check stops
            // this one.
            _take = capturedTake;

            // The ! assumes a take. A null one throws here, the catch below logs it, and _take is
            // left null.
            if (capturedTake!.Session?.Student is null && _activeStudentService.ActiveStudent is null)
            {
                Log.VM.Error("Bug? Not student assigned to recording and no active student.");
                return;
            }

            // Right-handed takes prefer FaceOnLeft and all others FaceOnRight, with FaceOn as the second choice. The
            // first clip in that order supplies the thumbnail.
            var firstAngleAllowed = capturedTake.ResolvedHandedness is Handedness.RightHanded
                ? CameraAngleEnum.FaceOnLeft
                : CameraAngleEnum.FaceOnRight;

            var allowedTypes = new[] { firstAngleAllowed, CameraAngleEnum.FaceOn };
            List<VideoClip> clips = _take.Data.Videos.SortObjectsByAngleOrder(a => a.AngleOrName.ParseCameraAngle(),
                allowedTypes);

            // If no clip comes back, the thumbnail stays unset.
            if (clips.Count > 0)
            {
                PolaroidImageSource = clips.First().ThumbnailFilePathAbsolute;
            }

            switch (_takeAction)
            {
                case TakeActionEnum.Open:
                    // The open runs unawaited. Its continuation excludes both completion and
                    // cancellation, so it fires only when the task faults, and it logs the base
                    // exception.
                    OpenTakeAsync().ContinueWith(t =>
                        {
                            Log.VM.Error(t.Exception!.GetBaseException(), "Failed to open take after capture completed");
                        },
                        CancellationToken.None,
                        TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Current);
                    break;
                case TakeActionEnum.Delete:
                    // Same deletion as DeleteTake, for a delete requested before the take was
                    // saved.
                    _unitOfWork.Do(ctx =>
                    {
                        ctx.DeleteTake(_take.Id);
                        ctx.DeleteEmptySessions(_activeStudentService.GetSessionsInUse());
                    }, flushAction: SessionFlushAction.Never,
                        txIsolationLevel: IsolationLevel.Unspecified);
                    break;
                case TakeActionEnum.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch (Exception e)
        {
            Log.VM.Error(e);
        }
    }

    /// <summary>
    /// Does nothing when auto-export is disabled. Otherwise it exports on the thread pool without
    /// awaiting, so capture handling continues at once.
    /// </summary>
    private void TriggerAutoExport(Take take)
    {
        if (!_autoExportService.IsEnabled)
        {
            return;
        }

        _ = Task.Run(async () =>
        {
            try
            {
                // ConfigureAwait(false) keeps the rest off the caller's context, so the toasts
                // below may be raised from a pool thread.
                var result = await _autoExportService.ExportAsync(take).ConfigureAwait(false);

                // A missing export folder comes back as a result, not an exception, and gets a
                // warning toast shown for 5 seconds.
                if (result is AutoExportResult.NoExportFolderConfigured)
                {
                    Log.VM.Warn($"Auto-export skipped for take {take.Id}, no export folder is configured");
                    _toastVM.ShowToast(new ToastOptions
                    {
                        Text = Loc.Service.GetString("Toast.AutoExport.NoExportFolder"),
                        Type = ToastType.Warning,
                        Duration = 5.s()
                    });
                }
            }
            catch (Exception exc)
            {
                // Any exception from the export is logged and shown as an error toast.
                Log.VM.Error(exc, $"Auto-export failed for take {take.Id}");
                _toastVM.ShowToast(new ToastOptions
                {
                    Text = Loc.Service.GetString("Toast.AutoExport.Failed"),
                    Type = ToastType.Error,
                    Duration = 5.s()
                });
            }
        });
    }
}
