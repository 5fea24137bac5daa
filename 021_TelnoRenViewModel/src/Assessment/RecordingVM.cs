/*
 * Presents an assessment recording session to the view and sends the user's actions back to the
 * assessment model. In the constructor, each observable from the assessment, countdown and
 * capture-start models is mapped through ToProperty into a read-only property that raises change
 * notifications; most of these helpers go into one disposable group. Lazily created commands call
 * into the assessment model, the default messenger or the report event. Choosing a countdown
 * option pushes a value into a subject that makes the trigger description recompute. Each
 * countdown start event replaces the sound subscription on the countdown timer. Dispose releases
 * the helpers and unhooks that event.
 */
#nullable enable
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Capture;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;

namespace TelnoRen.ViewModel.Assessment;

/// <summary>
/// Expects the constructor to run before any command or property is used, since every getter reads
/// a helper or model assigned there.
/// </summary>
public class RecordingVM: ReactiveObject, IRecordingVM, IDisposable
{
    /// <inheritdoc />
    public ICaptureOptionsVM CaptureOptions { get; }

    /// <inheritdoc />
    public ICountdownOptionEntryVm CountdownOptionSelected
    {
        // Has no backing field of its own; the selection lives on CaptureOptions, so the view and
        // the capture options always read the same entry.
        get => CaptureOptions.CountdownSelected;
        set
        {
            // A list that loses its selection (deselect, items or data context reset) sends null;
            // CaptureOptions reads Time from the entry, so the current choice is kept instead.
            if (value is null) return;
            CaptureOptions.CountdownSelected = value;
            // The emitted Time is not read downstream; the emission only re-runs the trigger
            // description pipeline.
            _hasNewCountdownDuration.OnNext(value.Time);
        }
    }

    private readonly ObservableAsPropertyHelper<bool> _canTriggerProp;
    
    /// <inheritdoc />
    public bool CanTrigger => _canTriggerProp.Value;
    
    private readonly IAssessmentModel _assessmentModel;
    private readonly CountdownTriggerModel _countdownTriggerModel;
    /// <summary>
    /// Assigning a new Disposable disposes the previous one, so starting a countdown again replaces
    /// the earlier sound subscription instead of adding a second one.
    /// </summary>
    private readonly SerialDisposable _countdownSound = new();
    private readonly ISoundPlayerService _soundPlayerService;
    private readonly ObservableAsPropertyHelper<ActivityEnum> _currentActivityProp;
    private readonly ObservableAsPropertyHelper<string?> _currentActivityNameProp;
    private readonly ObservableAsPropertyHelper<TimeSpan> _countdownTimeLeftProp;
    private readonly ObservableAsPropertyHelper<string?> _nextActivityNameProp;
    private readonly ObservableAsPropertyHelper<bool> _isCountdownTriggerProp;
    private readonly ObservableAsPropertyHelper<bool> _showNewAthleteOptionProp;
    
    /// <inheritdoc />
    public RecordingModeEnum CurrentMode => _recordingModeProp.Value;
    
    /// <inheritdoc />
    public ActivityEnum CurrentActivity => _currentActivityProp.Value;
    
    /// <inheritdoc />
    public string? CurrentActivityName => _currentActivityNameProp.Value;
    
    /// <inheritdoc />
    public TimeSpan CountdownTimeLeft => _countdownTimeLeftProp.Value;
    
    /// <inheritdoc />
    public string? NextActivityName => _nextActivityNameProp.Value;

    private readonly ObservableAsPropertyHelper<string> _recordingTriggerDescriptionProp;
    
    /// <inheritdoc />
    public string RecordingTriggerDescription => _recordingTriggerDescriptionProp.Value;
    
    private readonly ObservableAsPropertyHelper<string> _recordingTriggerTooltipProp;
    
    /// <inheritdoc />
    public string RecordingTriggerTooltip => _recordingTriggerTooltipProp.Value;
    /// <inheritdoc />
    public bool IsCountdownTrigger => _isCountdownTriggerProp.Value;

    /// <inheritdoc />
    public bool ShowNewAthleteOption => _showNewAthleteOptionProp.Value;

    // Take Count Properties

    private readonly ObservableAsPropertyHelper<RecordingModeEnum> _recordingModeProp;

    private readonly ObservableAsPropertyHelper<int> _currentTakeCountProp;
    private readonly ObservableAsPropertyHelper<int?> _targetTakeCountProp;
    private readonly ObservableAsPropertyHelper<string> _takeCountDisplayProp;
    private readonly ObservableAsPropertyHelper<bool> _hasReachedTargetProp;
    /// <summary>
    /// Seeded with TimeSpan.Zero so that the CombineLatest for the trigger description can emit as
    /// soon as CurrentEntry emits, without waiting for a countdown choice.
    /// </summary>
    private readonly BehaviorSubject<TimeSpan> _hasNewCountdownDuration = new (TimeSpan.Zero);
    /// <inheritdoc />
    public int CurrentTakeCount => _currentTakeCountProp.Value;
    
    /// <inheritdoc />
    public int? TargetTakeCount => _targetTakeCountProp.Value;
    
    /// <inheritdoc />
    public string TakeCountDisplay => _takeCountDisplayProp.Value;
    
    /// <inheritdoc />
    public bool HasReachedTarget => _hasReachedTargetProp.Value;

    // Countdown options visibility
    private bool _showCountdownOptions;

    /// <summary>
    /// Gets or sets whether to show the countdown settings panel.
    /// </summary>
    public bool ShowCountdownOptions
    {
        get => _showCountdownOptions;
        // The setter is private: only the toggle command and a recording mode change set this
        // flag.
        private set => this.RaiseAndSetIfChanged(ref _showCountdownOptions, value);
    }

    private bool _showHowToPopup;

    /// <inheritdoc />
    public bool ShowHowToPopup
    {
        get => _showHowToPopup;
        set => this.RaiseAndSetIfChanged(ref _showHowToPopup, value);
    }
    
    /// <summary>
    /// Holds most of the property helpers and is disposed last in Dispose.
    /// </summary>
    private readonly DisposableGroup _cds = new ();
    
    /// <summary>
    /// Each command is created on the first read of its property and cached through ??=, so the
    /// view always binds to the same instance.
    /// </summary>
    private ICommand? _startCurrentCommand;
    private ICommand? _redoCurrentCommand;
    private ICommand? _goToNextCommand;
    private ICommand? _skipCurrentCommand;
    private ICommand? _skipNextCommand;
    private ICommand? _endSessionCommand;
    private ICommand? _toggleCountdownCommand;
    private ICommand? _toggleHowToPopupCommand;
    private ICommand? _newAthleteCommand;
    private ICommand? _nextAthleteCommand;
    private ICommand? _viewReportCommand;
    private bool _isDisposed;
    
    /// <inheritdoc />
    public event Action? OnViewReportRequested;
    /// <inheritdoc />
    public ICommand StartCurrentCommand => _startCurrentCommand ??= ReactiveCommand.Create(() =>
    {
        _assessmentModel.StartAssessment();
    });

    /// <inheritdoc />
    public ICommand SkipCurrentCommand => _skipCurrentCommand ??= ReactiveCommand.Create(() =>
    {
        // Passes a step of 1, the same argument GoToNextCommand passes.
        _assessmentModel.GoToNextAssessment(1);
    });


    /// <inheritdoc />
    public ICommand RedoCurrentCommand => _redoCurrentCommand ??= ReactiveCommand.Create(() =>
    {
        _assessmentModel.RedoAssessment();
    });

    /// <inheritdoc />
    public ICommand GoToNextCommand => _goToNextCommand ??= ReactiveCommand.Create(() =>
    {   
        _assessmentModel.GoToNextAssessment(1);
    });

    /// <inheritdoc />
    public ICommand SkipNextCommand =>
        _skipNextCommand ??= ReactiveCommand.Create(() =>
        {
            // Passes a step of 2, where the other navigation commands pass 1.
            _assessmentModel.GoToNextAssessment(2);
        });

    /// <inheritdoc />
    public ICommand EndSessionCommand => _endSessionCommand ??= ReactiveCommand.Create(EndSession);

    /// <inheritdoc />
    public ICommand ToggleCountdownOptionsCommand => _toggleCountdownCommand ??= ReactiveCommand.Create(ToggleCountdownOptions);

    /// <inheritdoc />
    public ICommand ToggleHowToPopupCommand => _toggleHowToPopupCommand ??= ReactiveCommand.Create(ToggleHowToPopup);

    /// <inheritdoc />
    public ICommand NewAthleteCommand => _newAthleteCommand ??= ReactiveCommand.Create(() =>
    {
        // Goes through the MvvmLight default messenger, so this view model does not reference
        // whatever registers for SelectStudentOrGroupMessage.
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new SelectStudentOrGroupMessage());
    });

    /// <inheritdoc />
    public ICommand NextAthleteCommand => _nextAthleteCommand ??= ReactiveCommand.Create(() =>
    {
        _assessmentModel.GoToNextAthlete();
    });

    /// <inheritdoc />
    public ICommand ViewReportCommand => _viewReportCommand ??= ReactiveCommand.Create(() =>
    {
        // With no subscriber, the null-conditional call makes this command do nothing.
        OnViewReportRequested?.Invoke();
    });

    private void ToggleCountdownOptions()
    {
        ShowCountdownOptions = !ShowCountdownOptions;
    }

    private void ToggleHowToPopup()
    {
        ShowHowToPopup = !ShowHowToPopup;
    }

    /// <summary>
    /// Is async void because ReactiveCommand.Create takes an Action, so the command returns before
    /// the session has ended.
    /// </summary>
    private async void EndSession()
    {
        try
        {
            await _assessmentModel.EndSession();
        }
        catch (Exception e)
        {
            // An exception from an async void method would otherwise go unobserved to the
            // synchronization context; here it is logged and the view model stays usable.
            Log.VM.Error(e);
        }
    }

    private void PlayCountdownSound()
    {
        // Truncates the remaining time to whole seconds, and DistinctUntilChanged keeps one value
        // per second. For example, 2.9 s and 2.4 s both become 2 and play one tick, and 0.6 s
        // becomes 0 and plays the done sound. Negative values play nothing.
        _countdownSound.Disposable = _countdownTriggerModel.CountdownTimeLeft
            .Select(v => (int)v.TotalSeconds)
            .DistinctUntilChanged()
            .Subscribe(v =>
            {
                if (v > 0) _soundPlayerService.PlaySound(SoundType.CaptureCountdownTimer);
                if (v == 0) _soundPlayerService.PlaySound(SoundType.CaptureCountdownTimerDone);
            });
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Makes a repeated Dispose a no-op.
        if (_isDisposed) return;
        try
        {
            _showNewAthleteOptionProp.Dispose();
            _canTriggerProp.Dispose();
            _currentActivityProp.Dispose();
            _recordingModeProp.Dispose();
            _countdownTimeLeftProp.Dispose();
            _nextActivityNameProp.Dispose();
            _recordingTriggerTooltipProp.Dispose();
            _recordingTriggerDescriptionProp.Dispose();
            _isCountdownTriggerProp.Dispose();
            _showNewAthleteOptionProp.Dispose();
            _currentTakeCountProp.Dispose();
            _targetTakeCountProp.Dispose();
            _takeCountDisplayProp.Dispose();
            _hasReachedTargetProp.Dispose();
            _hasNewCountdownDuration.Dispose();
            _currentActivityNameProp.Dispose();
            // Unhooks the event before disposing the sound subscription, so a countdown start can
            // no longer attach a new one afterwards.
            _assessmentModel.OnCountdownTriggerStarted -= PlayCountdownSound;
            _countdownSound?.Dispose();
            _cds?.Dispose();
        }
        finally
        {
            // Set in finally, so if any Dispose call throws, a later call to Dispose still returns
            // at once and does not retry.
            _isDisposed = true;
        }
    }

    public RecordingVM(
        IAssessmentModel assessmentModel,
        CountdownTriggerModel countdownTriggerModel,
        CaptureSettings captureSettings,
        IStartCaptureModel startCaptureModel,
        ICaptureOptionsVM captureOptionsVM,
        IActiveStudentService activeStudentService,
        ISoundPlayerService soundPlayerService)
    {
        _assessmentModel = assessmentModel;
        _countdownTriggerModel = countdownTriggerModel;
        _soundPlayerService = soundPlayerService;
        CaptureOptions = captureOptionsVM;

        // The false argument subscribes at once. The Do step runs on every mode change and closes
        // the countdown panel and the how-to popup before the new mode is shown. Catch turns an
        // error into an empty sequence, so the property keeps its last value and the stream ends
        // without raising the error.
        _recordingModeProp = _assessmentModel.RecordingMode
            .Do(_ =>
            {
                ShowCountdownOptions = false;
                ShowHowToPopup = false;
            })
            .Catch<RecordingModeEnum, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning recording mode.");
                return Observable.Empty<RecordingModeEnum>();
            })
            .ToProperty(this, p => p.CurrentMode, false)
            .AddTo(_cds);

        // This only emits at Finished (end of session). The new-athlete option shows when the current group has
        // no next student, and it keeps its last value until the next end of session.
        _showNewAthleteOptionProp = _assessmentModel.RecordingMode
            .Where(v => v != null)
            .Where(w => w == RecordingModeEnum.Finished)
            .Select(_ => !activeStudentService.CheckNextStudentOnCurrentGroup())
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning show new athlete flag.");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.ShowNewAthleteOption, initialValue: false);

        // Null entries are filtered out, so CurrentActivity keeps the previous activity while
        // CurrentActivityName below becomes null for the same emission.
        _currentActivityProp = _assessmentModel.CurrentEntry.Where(v => v != null)
            .Select(s => s.Activity)
            .Catch<ActivityEnum, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning current activity.");
                return Observable.Empty<ActivityEnum>();
            })
            .ToProperty(this, p => p.CurrentActivity, false)
            .AddTo(_cds);

        _currentActivityNameProp = _assessmentModel.CurrentEntry
            .Select(s => s?.Name)
            .Catch<string?, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning current activity name.");
                return Observable.Empty<string?>();
            })
            .ToProperty(this, p => p.CurrentActivityName, false)
            .AddTo(_cds);

        // Has no Catch, unlike the other pipelines; CanTrigger reads false until SampleResponsive
        // emits its first value.
        _canTriggerProp = startCaptureModel.CanStartNewCapture
            .SampleResponsive(100.ms())
            .ToProperty(this, vm => vm.CanTrigger, initialValue: false);

        // No initial value is given, so CountdownTimeLeft reads TimeSpan.Zero until the countdown
        // model emits.
        _countdownTimeLeftProp = countdownTriggerModel.CountdownTimeLeft
            .ToProperty(this, vm => vm.CountdownTimeLeft, false);

        // A null entry counts as not countdown; otherwise the entry's AvailableTriggerTypes must
        // include the Countdown flag.
        _isCountdownTriggerProp = _assessmentModel.CurrentEntry
            .Select(s => s is not null && s.CaptureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Countdown))
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning countdown flag.");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.IsCountdownTrigger, initialValue: false)
            .AddTo(_cds);

        // Recomputes whenever the entry changes or a countdown option is chosen. The text takes
        // the Seconds component of the captureSettings duration (0 to 59), not the emitted value;
        // for example, a 5 s duration gives 5. A null or non-countdown entry gives the fixed
        // automatic text.
        _recordingTriggerDescriptionProp = _assessmentModel.CurrentEntry
            .CombineLatest(_hasNewCountdownDuration, (entry, _) =>
                entry is null || !entry.CaptureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Countdown)
                    ? "Automatic recording"
                    : Loc.Service.GetFormattedString("Recording.Status.CountdownMessage", captureSettings.CountdownTriggerDuration.Seconds))
            .Catch<string, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning current recording trigger description.");
                return Observable.Empty<string>();
            })
            .ToProperty(this, p => p.RecordingTriggerDescription, false)
            .AddTo(_cds);
        
        // Uses the same countdown test as IsCountdownTrigger, so the tooltip and the flag always
        // agree for a given entry.
        _recordingTriggerTooltipProp = _assessmentModel.CurrentEntry
            .Select(s => s is not null && s.CaptureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Countdown)
                ? "After you click start, a timer will countdown to the recording starts.\nClick the icon to change delay time."
                : "Recording will start automatically when you jump")
            .Catch<string, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning current recording trigger tooltip.");
                return Observable.Empty<string>();
            })
            .ToProperty(this, p => p.RecordingTriggerTooltip, false)
            .AddTo(_cds);

        // A null next entry maps to a null name, which lets the view clear the upcoming activity
        // text.
        _nextActivityNameProp = _assessmentModel.NextEntry
            .Select(s => s?.Name)
            .Catch<string?, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning next activity name.");
                return Observable.Empty<string?>();
            })
            .ToProperty(this, p => p.NextActivityName, false)
            .AddTo(_cds);

        // Take Count Properties
        _currentTakeCountProp = _assessmentModel.CurrentTakeCount
            .Catch<int, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning current take count.");
                return Observable.Empty<int>();
            })
            .ToProperty(this, p => p.CurrentTakeCount, false)
            .AddTo(_cds);

        // Becomes null both when there is no entry and when the entry has no target count.
        _targetTakeCountProp = _assessmentModel.CurrentEntry
            .Select(s => s?.CaptureParameters.TargetTakeCount)
            .Catch<int?, Exception>(e =>
            {
                Log.VM.Error(e, "Error assigning target take count.");
                return Observable.Empty<int?>();
            })
            .ToProperty(this, p => p.TargetTakeCount, false)
            .AddTo(_cds);

        // CombineLatest emits only after both the take count and the entry have emitted once. For
        // example, count 2 with target 5 gives "2/5", and count 2 with no target gives "2".
        _takeCountDisplayProp = _assessmentModel.CurrentTakeCount
            .CombineLatest(_assessmentModel.CurrentEntry.Select(s => s?.CaptureParameters.TargetTakeCount),
                (count, target) => target.HasValue ? $"{count}/{target.Value}" : $"{count}")
            .Catch<string, Exception>(e =>
            {
                Log.VM.Error(e, "Error computing take count display.");
                return Observable.Empty<string>();
            })
            .ToProperty(this, p => p.TakeCountDisplay, false)
            .AddTo(_cds);

        // For example, count 5 with target 5 gives true, and count 6 with target 5 also gives
        // true. With no target, the result is always false, however many takes exist.
        _hasReachedTargetProp = _assessmentModel.CurrentTakeCount
            .CombineLatest(_assessmentModel.CurrentEntry.Select(s => s?.CaptureParameters.TargetTakeCount),
                (count, target) => target.HasValue && count >= target.Value)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error computing target reached flag.");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, p => p.HasReachedTarget, initialValue: false)
            .AddTo(_cds);

        // Hooked up last, after every helper exists, so a countdown start raised during
        // construction cannot reach a half-built instance.
        _assessmentModel.OnCountdownTriggerStarted += PlayCountdownSound;
    }
}
