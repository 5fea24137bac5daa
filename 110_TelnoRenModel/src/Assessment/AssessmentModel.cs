/*
 * Drives an assessment run. Each active sport activity is expanded into one entry per movement
 * variation, and the entries are queued in a remaining list. The run steps through that list one
 * entry at a time. Behavior subjects publish the current entry, the entry after it, the recording
 * mode and the take count. Any change to the active activities restarts the queue through
 * PrepareAssessment. StartAssessment switches the mode to Countdown or Shoot, and the
 * capture-state subscription then counts successful takes and switches the mode to Redo or
 * Complete.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using MelraLin.DomainModel.Core;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Assessment;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Capture.Trigger;
using TelnoRen.Model.State;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Assessment;

public sealed class AssessmentModel : IAssessmentModel
{
    /// <summary>
    /// Holds the constructor's two subscriptions so Dispose can end them together.
    /// </summary>
    private readonly DisposableGroup _cds = [];
    /// <summary>
    /// Queue of entries not yet made current; after each advance its head is the entry published as
    /// next.
    /// </summary>
    private readonly SourceList<IActivityAssessmentEntry> _remainingEntriesList = new();
    private readonly BehaviorSubject<IActivityAssessmentEntry?> _currentEntryObs = new(null);
    private readonly BehaviorSubject<IActivityAssessmentEntry?> _nextEntryObs = new(null);
    /// <summary>
    /// Starts at Ready; the capture handler reacts only while this is Shoot or Countdown, so the
    /// mode also acts as the gate for counting takes.
    /// </summary>
    private readonly BehaviorSubject<RecordingModeEnum> _recordingModeObs = new(RecordingModeEnum.Ready);
    private readonly BehaviorSubject<int> _currentTakeCountObs = new(0);
    
    private readonly CountdownTriggerModel _countdownTriggerModel;
    private readonly ICurrentCaptureParametersService _captureParametersService;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IWorkSessionModel _workSessionModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly ReadOnlyObservableCollection<IActivityAssessmentEntry> _currentActivities;

    public AssessmentModel(IWorkSessionModel workSessionModel, CountdownTriggerModel countdownTriggerModel, ISportActivityModel sportActivityModel, IActiveCaptureModel activeCaptureModel, ICurrentCaptureParametersService captureParametersService, IActiveStudentService activeStudentService)
    {
        _workSessionModel = workSessionModel;
        _countdownTriggerModel = countdownTriggerModel;
        _captureParametersService = captureParametersService;
        _activeStudentService = activeStudentService;
        _sportActivityModel = sportActivityModel;

        // Maps each active capture to its state stream, or to an empty stream when there is none,
        // so Switch below follows only the latest capture's states.
        var captureJobStateObs = activeCaptureModel.LatestActiveCapture.Select(takeCaptureJob => takeCaptureJob?.TakeCaptureStateModel.State ?? Observable.Empty<TakeCaptureModelStateEnum>());
        // The handler below runs only on new capture states, and only while the current mode is
        // Shoot or Countdown.
        //Increment the take count on capture success.
        //Only increment if already in shooting mode to prevent double execution of Start because of multiple sources.
        _cds.Add(
            captureJobStateObs.Switch()
                .WithLatestFrom(_recordingModeObs, (state, mode) => (state, mode))
                .Where(current => current.mode == RecordingModeEnum.Shoot || current.mode == RecordingModeEnum.Countdown)
                .Subscribe(current =>
                {
                    if (current.state == TakeCaptureModelStateEnum.Success)
                    {
                        _currentTakeCountObs.OnNext(_currentTakeCountObs.Value + 1);
                        // After a take, the mode becomes Redo, or Complete when no next entry
                        // exists; either value closes the Shoot/Countdown gate until
                        // StartAssessment runs again.
                        _recordingModeObs.OnNext(RedoMode);
                    }
                    else if (current.state == TakeCaptureModelStateEnum.Idle)
                    {
                        // Idle also leaves recording mode but does not count a take.
                        _recordingModeObs.OnNext(RedoMode);
                    }
                })
        );

        // Every change to the active activities rebuilds the flattened entry collection and
        // restarts the queue; Bind comes before Do so PrepareAssessment reads the updated
        // _currentActivities.
        _cds.Add(sportActivityModel.ActiveActivities.Connect()
            .TransformMany(TransformActivityAssessmentEntries)
            .Bind(out _currentActivities)
            .Do(_ =>
            {
                PrepareAssessment();
            })
            .Subscribe()
        );
    }

    /// <summary>
    /// Expands one activity into entries that share its activity, order and capture parameters, one
    /// per set movement-variation flag; for example two set flags give two entries, and no set
    /// flags give a single entry without a variation.
    /// </summary>
    private IEnumerable<IActivityAssessmentEntry> TransformActivityAssessmentEntries(ActivityWithOrder assessment)
    {
        var captureParameters = _captureParametersService.GetCaptureParametersForActivity(assessment.Activity);
        MovementVariationEnum allVariations = captureParameters.MovementVariations;
        //no movements
        var variationsCollection = new List<IActivityAssessmentEntry>();
        if (!allVariations.GetFlags().Any())
        {
            variationsCollection.Add(new ActivityAssessmentEntry(assessment.Activity, assessment.Order, captureParameters));
            return variationsCollection;
        }
        foreach (var movementVariation in allVariations.GetFlags())
        {
            variationsCollection.Add(new ActivityAssessmentEntry(assessment.Activity, assessment.Order, captureParameters, movementVariation));
        }
        
        return variationsCollection;
        
    }

    public INonBlockingObservable<RecordingModeEnum> RecordingMode => _recordingModeObs.CastToNonBlocking();
    
    /// <summary>
    /// Complete when nothing is queued after the current entry, otherwise Redo, so the final take
    /// ends the run.
    /// </summary>
    private RecordingModeEnum RedoMode => NextEntry?.Latest() is null ? RecordingModeEnum.Complete : RecordingModeEnum.Redo;

    public INonBlockingObservable<IActivityAssessmentEntry> CurrentEntry => _currentEntryObs.CastToNonBlocking();
    public INonBlockingObservable<IActivityAssessmentEntry> NextEntry => _nextEntryObs.CastToNonBlocking();

    public INonBlockingObservable<int> CurrentTakeCount => _currentTakeCountObs.CastToNonBlocking();
    
    public event Action? OnCountdownTriggerStarted;
    
    public void StartAssessment()
    {
        // Without a current entry or its capture parameters the call does nothing and the mode
        // stays as it was.
        var captureParameters = CurrentEntry?.Latest()?.CaptureParameters;
        if (captureParameters is null) return;
        // Countdown is chosen whenever the entry allows it; the event fires after the countdown is
        // started and before the mode changes.
        if (captureParameters.AvailableTriggerTypes.HasFlag(TriggerTypesEnum.Countdown))
        {
            _countdownTriggerModel.StartCountdown();
            OnCountdownTriggerStarted?.Invoke();
            _recordingModeObs.OnNext(RecordingModeEnum.Countdown);
        }
        else
        {
            _recordingModeObs.OnNext(RecordingModeEnum.Shoot);
        }
    }

    public void GoToNextAssessment(int goToEntry = 1)
    {
        // Advances goToEntry times, publishing each step; for example with a queue of e1, e2, e3
        // and goToEntry 2, the first pass publishes e1 as current and e2 as next and removes e1,
        // and the second pass publishes e2 and e3 and removes e2. Zero or a negative count changes
        // nothing.
        for(var i=0; i<goToEntry; i++)
        {
            var currentEntry = _remainingEntriesList.Items.FirstOrDefault();
            // An empty queue clears both entries and ends the run with NoMoreRemainingEntries,
            // stopping any further passes.
            if (currentEntry is null)
            {
                _currentEntryObs.OnNext(null);
                _nextEntryObs.OnNext(null);
                _recordingModeObs.OnNext(RecordingModeEnum.NoMoreRemainingEntries);
                return;
            }
            // Read before the removal below, so this is the same head item as currentEntry.
            var nextEntry = _remainingEntriesList.Items.FirstOrDefault();
            if (nextEntry != null)
            {
                _sportActivityModel.SetCurrentActivity(
                    nextEntry.Activity,
                    nextEntry.Order,
                    nextEntry.Variation
                );
            }
            _currentTakeCountObs.OnNext(0);
            _currentEntryObs.OnNext(nextEntry);
            // Next is the item after the head, or null when the head is the last one.
            _nextEntryObs.OnNext(_remainingEntriesList.Items.SkipFirst().FirstOrDefault());
            _recordingModeObs.OnNext(_remainingEntriesList.Items.Any() ? RecordingModeEnum.Ready : RecordingModeEnum.NoMoreRemainingEntries);
            // Removing the head last leaves the queue holding only the entries after the new
            // current one.
            _remainingEntriesList.Remove(currentEntry);
        }
    }

    public void RedoAssessment()
    {
        // Only reopens the Ready mode; the take count and the current entry are kept.
        _recordingModeObs.OnNext(RecordingModeEnum.Ready);
    }

    private void PrepareAssessment()
    {
        // Refills the queue with every entry and resets the take count, then advances once so the
        // first entry becomes current and the second becomes next.
        _remainingEntriesList.Clear();
        _remainingEntriesList.AddRange(_currentActivities);
        _currentTakeCountObs.OnNext(0);
        GoToNextAssessment();
    }
    
    public void StartNewAthlete()
    {
        PrepareAssessment();
    }

    public void GoToNextAthlete()
    {
        // Restarts the same entries only when the service moved to another student in the group;
        // otherwise the run ends with NoMoreRemainingEntries and the entries are left as they are.
        if (_activeStudentService.NextStudentOnCurrentGroup())
        {
            PrepareAssessment();
            return;
        }

        _recordingModeObs.OnNext(RecordingModeEnum.NoMoreRemainingEntries);
    }

    public Task EndSession()
    {
        // Any running countdown is cancelled before the work session is ended, and the ending task
        // is returned without being awaited.
        _countdownTriggerModel.CancelCountdown();
        return _workSessionModel.EndWorkSessionAsync();
    }

    public void Dispose()
    {
        _recordingModeObs?.Dispose();
        _currentTakeCountObs?.Dispose();
        _cds?.Dispose();
        _remainingEntriesList?.Dispose();
        _currentEntryObs?.Dispose();
        _nextEntryObs?.Dispose();
        // Also disposes the injected active student service.
        _activeStudentService?.Dispose();
    }
}
