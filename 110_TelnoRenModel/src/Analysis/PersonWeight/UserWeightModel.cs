/*
 * Tracks the body weight shown in view ports A and B, and decides where each weight is read from
 * and written to. During live analysis, a weight entered while force data is available goes into
 * an in-memory cache keyed by student id; otherwise it goes to the database. During playback, each
 * view port shows the weight stored on its active take, and edits are written back to that take.
 * Subscriptions set up in the constructor push values into the weight and availability subjects
 * whenever the active student, live state, updated takes or playback takes change. The cache is
 * cleared when the system leaves Starting and the grace period since the last live weighing has
 * passed.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using MelraLin.MotionCatalyst.Contexts;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonWeight;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Analysis;
using TelnoRen.Model.Interfaces.Analysis.PersonWeight;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Wrappers;
using TelnoRen.Utilities;
using UnitsNet;
using UnitsNet.Units;
using static MelraLin.Utils.Extensions.ObservableExtensions;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.Model.Analysis.PersonWeight;

public sealed class UserWeightModel : IUserWeightModel
{
    private readonly IActiveStudentService _activeStudentService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IDateTimeProvider _dateTimeProvider;
    private readonly IAnalysisLiveModel _analysisLiveModel;
    private readonly IPlaybackModel _playbackModel;
    private readonly ISystemStateModel _systemStateModel;
    private readonly ISettingsModel _settingsModel;
    private readonly BehaviorSubject<MassUnit> _massUnit;

    public IObservable<WeighingStageEnum> WeighingStage => _stage;
  
    /// <summary>
    /// Filled only by SaveWeightForViewPort while running with force data. It is cleared from the
    /// Default-scheduler subscription while other calls read and write it, hence the concurrent
    /// dictionary.
    /// </summary>
    private readonly ConcurrentDictionary<int, Mass> _userToPersonWeightCache = new();

    private readonly DisposableGroup _cds = [];
    
    /// <summary>
    /// These are plain subjects rather than BehaviorSubjects, so a subscriber only sees values
    /// pushed after it subscribes.
    /// </summary>
    private readonly Subject<bool> _userWeightAAvailable = new();
    private readonly Subject<bool> _userWeightBAvailable = new();
    private readonly Subject<Mass?> _userWeightA = new();
    private readonly Subject<Mass?> _userWeightB = new();

    private readonly TimeSpan _weighingGracePeriod = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Starts at UnixEpoch, so before any live weighing the grace check in ShouldResetCache always
    /// counts as passed.
    /// </summary>
    private DateTime _lastActiveWeighing = DateTime.UnixEpoch;
    private readonly BehaviorSubject<WeighingStageEnum> _stage = new(WeighingStageEnum.Initial);
    private bool _isDisposed;

    public UserWeightModel(
        IActiveStudentService activeStudentService,
        IAnalysisLiveModel analysisLiveModel,
        ISchedulers schedulers,
        ISettingsModel settingsModel,
        IPlaybackModel playbackModel,
        ISystemStateModel systemStateModel,
        IUnitOfWork unitOfWork,
        IDateTimeProvider dateTimeProvider)
    {
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _analysisLiveModel = analysisLiveModel ?? throw new ArgumentNullException(nameof(analysisLiveModel));
        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _dateTimeProvider = dateTimeProvider;
        _settingsModel = settingsModel ?? throw new ArgumentNullException(nameof(settingsModel));
        
        ArgumentNullException.ThrowIfNull(activeStudentService);
        ArgumentNullException.ThrowIfNull(schedulers);
        ArgumentNullException.ThrowIfNull(systemStateModel);

        // Pairs each distinct state with the one before it, and Skip(1) drops the first pair. The
        // cache is then cleared only on a transition out of Starting, and only when
        // ShouldResetCache also finds the grace period has passed.
        systemStateModel.SystemStateObservable
            .ObserveOn(schedulers.Default)
            .DistinctUntilChanged()
            .PairWithPrevious()
            .Skip(1)
            .Where(state => ShouldResetCache(state.previous))    
            .Subscribe(_ => _userToPersonWeightCache.Clear())
            .AddTo(_cds);
        
        // The initial unit comes from the current settings; OnGeneralSettingsSaved pushes a new
        // unit each time the general settings are saved.
        _massUnit = new BehaviorSubject<MassUnit>(settingsModel.General.Units == UnitSystemType.Metric ? MassUnit.Kilogram : MassUnit.Pound);
        settingsModel.General.Saved += OnGeneralSettingsSaved;
        
        // No value flows until ActiveStudentChanged fires at least once. The updated-take stream
        // starts with a default so CombineLatest can emit before any take is saved. The take
        // itself is dropped from the tuple, so DistinctUntilChanged compares only student id,
        // running flag and state. The weight is re-read only while live analysis runs and the
        // system is in Running.
        Observable.FromEvent<Student>(
                h => activeStudentService.ActiveStudentChanged += h,
                h => activeStudentService.ActiveStudentChanged -= h)
            .Select(student => student.Id)
            .ObserveOn(schedulers.UiDispatcher)
            .CombineLatest(
                analysisLiveModel.IsRunning,
                systemStateModel.SystemStateObservable,
                Observable.FromEvent<Take>(
                        add => unitOfWork.UpdatedTake += add,
                        remove => unitOfWork.UpdatedTake -= remove)
                    .StartWith(default(Take)),
                (activeUserId, isRunning, state, _) => (activeUserId, isRunning, state))
            .DistinctUntilChanged()
            .Where(res => res.isRunning && res.state == SystemStateEnum.Running)
            .ObserveOn(schedulers.Default)
            .Subscribe(res => HandleStateOrStudentChange(res.activeUserId))
            .AddTo(_cds);
        
        
        // Each emission of state or view port A's playback take re-pushes that take's weight and
        // availability. The subscription below does the same for view port B.
        systemStateModel.SystemStateObservable
            .ObserveOn(schedulers.UiDispatcher)
            .CombineLatest(playbackModel.ActivePlaybackTakeA, (state, takeA) => (state, takeA))
            .Subscribe(res => HandleTakePlayback(ViewPort.A, res.takeA, res.state))
            .AddTo(_cds);

        systemStateModel.SystemStateObservable
            .ObserveOn(schedulers.UiDispatcher)
            .CombineLatest(playbackModel.ActivePlaybackTakeB, (state, takeB) => (state, takeB))
            .Subscribe(res => HandleTakePlayback(ViewPort.B, res.takeB, res.state))
            .AddTo(_cds);
    }

    public void WeightStageChanged(WeighingStageEnum weighingStageEnum)
    {
        _stage.OnNext(weighingStageEnum);
    }

    /// <summary>
    /// Force data counts as measurable only in Running with a non-null force stream. GetUserWeight
    /// and SaveWeightForViewPort use this to choose between cache and database.
    /// </summary>
    public bool HasForceDataForMeasure() => _systemStateModel.SystemState == SystemStateEnum.Running && _analysisLiveModel.ForceDataObs != null;

    private bool ShouldResetCache(SystemStateEnum previousState)
    {
        // Example: if the last live weighing was 15 minutes ago, this exceeds the 10-minute period
        // and a transition out of Starting clears the cache; at 5 minutes it is kept.
        var isWeighingGracePassed = _dateTimeProvider.GetNow() - _lastActiveWeighing > _weighingGracePeriod;
        return previousState == SystemStateEnum.Starting && isWeighingGracePassed;
    }

    private void OnGeneralSettingsSaved(GeneralSettings settings)
    {
        _massUnit.OnNext(settings.Units == UnitSystemType.Metric ? MassUnit.Kilogram : MassUnit.Pound);
    }

    /// <summary>
    /// A read failure is logged and the update is skipped, so the exception does not escape into
    /// the subscription. On success, view port A always receives the weight and is marked
    /// available, even when the weight is null.
    /// </summary>
    private void HandleStateOrStudentChange(int activeUserId)
    {
        Mass? newUserWeight;
        try
        {
            newUserWeight = GetUserWeight(activeUserId);
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Failed to read user weight");
            return;
        }

        _userWeightA.OnNext(newUserWeight);
        _userWeightAAvailable.OnNext(true);
    }

    private void HandleTakePlayback(
        ViewPort viewPort,
        PlaybackModelTakeEntry takeEntry, 
        SystemStateEnum state)
    {
        // A missing entry or take yields a null weight, which clears the displayed value.
        var userWeight = takeEntry?.Take?.Entity.UserWeight;
        var userWeightSubject = viewPort == ViewPort.A ? _userWeightA : _userWeightB;
        userWeightSubject.OnNext(userWeight);

        var hasData = takeEntry?.Take is not null && takeEntry.Take.HasForceData();
        var userWeightAvailable = viewPort == ViewPort.A ? _userWeightAAvailable : _userWeightBAvailable;
        // A take's weight is editable only when it has force data and the system is in Playback.
        userWeightAvailable.OnNext(hasData && state == SystemStateEnum.Playback);
    }

    /// <summary>
    /// Only Playback and Running do anything; in any other state the weight is discarded.
    /// </summary>
    public void SaveWeightForViewPort(ViewPort viewPort, Mass weight)
    {
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback:
                var userWeightSubject = viewPort == ViewPort.A ? _userWeightA : _userWeightB;
                userWeightSubject.OnNext(weight);
                UpdateWeightForTake(viewPort, weight);
                break;
            case SystemStateEnum.Running:
                if (_activeStudentService.ActiveStudent is {} student)
                {
                    if (HasForceDataForMeasure())
                    {
                        // With force data, the weight stays in memory and restarts the grace
                        // period. Without it, the weight is persisted to the student's record.
                        _userToPersonWeightCache[student.Id] = weight;
                        _lastActiveWeighing = _dateTimeProvider.GetNow(); 
                    }
                    else
                    {
                        _unitOfWork.Do(db => db.UpdateUserWeight(student.Id, weight));
                    }
                    _userWeightA.OnNext(weight); // ViewPort is ignored while running
                }
                break;
        }
    }

    private void UpdateWeightForTake(ViewPort viewPort, Mass weight)
    {
        var take = GetTakeForViewPort(viewPort);
        _unitOfWork.Do(c =>
            {
                c.UpdateUserWeightForTake(take.Id, weight);
            }
        );
    }

    /// <summary>
    /// The null-forgiving operators assume the view port has an active playback take with a loaded
    /// take.
    /// </summary>
    private ITakeWithData GetTakeForViewPort(ViewPort viewPort)
    {
        return viewPort == ViewPort.A
            ? _playbackModel.ActivePlaybackTakeA.Value!.Take!
            : _playbackModel.ActivePlaybackTakeB.Value!.Take!;
    }
    
    /// <summary>
    /// With force data, only the cache is consulted, so a student with no cached entry gets null
    /// even if the database holds a weight. Otherwise the cache wins, and the database is the
    /// fallback.
    /// </summary>
    public Mass? GetUserWeight(int userId)
    {
        // We're doing liveview - always grab the forceplate weight
        if (HasForceDataForMeasure())
        {
            return GetUserWeightFromCache(userId);
        }

        // We're doing playback
        var weight = GetUserWeightFromCache(userId);
        if (weight is not null)
        {
            return weight;
        }
        
        // Get the weight from the database
        return GetUserWeightFromDatabase(userId);
    }

    private Mass? GetUserWeightFromDatabase(int userId)
    {
        // An unknown student id gives null through the null-conditional access rather than
        // throwing.
        return _unitOfWork.DoReadOnly(
            db => db.TryGetStudent(userId)?.UserWeight);
    }

    private Mass? GetUserWeightFromCache(int userId)
    {
        return _userToPersonWeightCache.TryGetValue(userId, out var weight) ? weight : null;
    }

    public bool HasMassForActiveStudent()
    {
        var student = _activeStudentService.ActiveStudent;
        if (student is null)
            return false;
        
        var weight = GetUserWeight(student.Id);
        // Requires a strictly positive value, so a stored zero is treated the same as no weight.
        return weight is {Value: > 0};
    }

    public IObservable<MassUnit> SelectedMassUnit => _massUnit;
    public IObservable<bool> UserWeightAAvailable => _userWeightAAvailable;
    public IObservable<bool> UserWeightBAvailable => _userWeightBAvailable;

    public IObservable<Mass?> UserWeightA => _userWeightA;
    public IObservable<Mass?> UserWeightB => _userWeightB;
    
    /// <summary>
    /// Safe to call repeatedly. The flag is set in finally, so if any step throws, later calls
    /// still return early and the remaining steps are not retried.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        
        try
        {
            _settingsModel.General.Saved -= OnGeneralSettingsSaved;
            _cds.Dispose();
            _userWeightA.Dispose();
            _userWeightB.Dispose();
            _userWeightAAvailable.Dispose();
            _userWeightBAvailable.Dispose();
            _massUnit.Dispose();
            _stage.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

}
