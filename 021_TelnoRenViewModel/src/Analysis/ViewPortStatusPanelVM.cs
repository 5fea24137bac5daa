/*
 * Drives the status strip over one viewport, A or B. It shows the student, club, sport, activity
 * and rating of the take open in that pane, or the current recording setup while capturing.
 * Work-model and active-student events, together with Rx streams of system state, active playback
 * takes and the current sport and activity, feed bindable properties. The sport, activity, club
 * and rating setters write back: in Playback they persist to this pane's open take through the
 * unit of work, and in Capture they change the shared sport/activity model or the active club.
 * Golf clubs appear as a two-level tree grouped by club type, and Dispose detaches all events and
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.Analysis;
using DynamicData;
using MelraLin.DomainModel.Core;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Rx;
using ReactiveUI.SourceGenerators;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Entities.Activities;
using TelnoRen.Model.Entities.Golf;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using ExtendedObservable = System.ObservableExtensions;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using ViewPort = TelnoRen.Model.Interfaces.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;
using TakeTypeEnum = MelraLin.MotionCatalyst.DomainModel.TakeTypeEnum;
using RatingEnum = MelraLin.DomainModel.Core.RatingEnum;

namespace TelnoRen.ViewModel.Analysis;

public sealed partial class ViewPortStatusPanelVM : ReactiveObject, IViewPortStatusPanelVM
{
    ////////////////////////////////////////////////////////////////////////////
    // Fields
    ////////////////////////////////////////////////////////////////////////////
    #region Private Fields

    private readonly IWorkModel _workModel;
    private readonly IActiveStudentService _activeStudentService;
    private readonly ISystemStateModel _systemStateModel;
    
    /// <summary>
    /// Collects every Rx subscription made in the constructor so that Dispose can release them
    /// together.
    /// </summary>
    private readonly DisposableGroup _subscriptions = [];
    /// <summary>
    /// Identifies the pane this instance serves; handlers and saves compare against it so the other
    /// pane's take is ignored.
    /// </summary>
    private readonly ViewPort _viewPort;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IPlaybackModel _playbackModel;
    /// <summary>
    /// UI-thread view of _clubs, filled by the Bind call in the constructor and exposed as Clubs.
    /// </summary>
    private readonly ReadOnlyObservableCollection<ITreeViewItemVM> _clubsCollection;

    private readonly ISportActivityModel _sportActivityModel;
    /// <summary>
    /// Recordable activities only, built once; Activities is a sport-filtered subset of this list.
    /// </summary>
    private readonly List<IActivityDescriptionVM> _listableActivities;
    /// <summary>
    /// Tree roots, one item per club type, each holding its clubs as children.
    /// </summary>
    private readonly SourceList<ITreeViewItemVM> _clubs = new();
    private readonly IChangeStudentViewPortStatusPanelVM _changeStudentViewPort;
    private bool _clubsMenuChecked;
    /// <summary>
    /// Re-entry counter for the ClubsMenuChecked setter; while it is nonzero, nested sets are
    /// dropped.
    /// </summary>
    private int _clubsMenuCheckedEntryCount;
    private Club? _selectedClub;

    private ReactiveCommand<Unit, Unit>? _closeSwingCommand;

    private RatingEnum _rating;
    private ISportDescriptionVM? _selectedSport;
    private IActivityDescriptionVM? _selectedActivity;
    private bool _isDisposed;

    #endregion

    /// <summary>
    /// Built once from the static sport list, sorted by description; every sport lookup by
    /// SportEnum returns one of these instances.
    /// </summary>
    public ReadOnlyObservableCollection<ISportDescriptionVM> Sports { get; } =
        new(new ObservableCollection<ISportDescriptionVM>(SportDescription.Sports.OrderBy(s => s.Description).Select(v => (ISportDescriptionVM) new SportDescriptionVM(v)).ToList()));

    [Reactive]
    public partial ReadOnlyObservableCollection<IActivityDescriptionVM> Activities { get; private set; } = null!;

    [Reactive]
    public partial bool ShowActivitySelector { get; set; }

    [Reactive]
    public partial bool ActivitySelectorIsEnabled { get; set; }

    [Reactive]
    public partial bool ShowRating { get; set; }

    //Visibility of all controls.
    [Reactive]
    public partial bool StatusVisible { get; set; }

    [Reactive]
    public partial string InfoText { get; set; } = null!;

    [Reactive]
    public partial string StudentName { get; set; } = null!;

    [Reactive]
    public partial string ClubName { get; set; } = null!;

    public ReadOnlyObservableCollection<ITreeViewItemVM> Clubs => _clubsCollection;

    [Reactive]
    public partial bool ShowClubSelector { get; set; }

    public IBodyweightViewPortVM BodyweightViewPort { get; set; }

    [Reactive]
    public partial string SportName { get; set; } = null!;

    public IChangeStudentViewPortStatusPanelVM ChangeStudentViewPort => _changeStudentViewPort;

    ////////////////////////////////////////////////////////////////////////////
    // Constructor
    ////////////////////////////////////////////////////////////////////////////
    #region Constructor

    public ViewPortStatusPanelVM(IWorkModel workModel, IActiveStudentService activeStudentService
        , ISystemStateModel systemStateModel, ViewPort viewPort, ILicensedProductModel productModel
        , ISportActivityModel sportActivityModel, IPlaybackModel playbackModel, IUnitOfWork unitOfWork
        , ISchedulers schedulers, IGolfClubsVM golfClubsVM, IBodyweightViewPortVM bodyweightViewPortVM
        , IChangeStudentViewPortStatusPanelVM changeStudentViewPortVM)
    {
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));

        _systemStateModel = systemStateModel ?? throw new ArgumentNullException(nameof(systemStateModel));

        _viewPort = viewPort;
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));

        _playbackModel = playbackModel ?? throw new ArgumentNullException(nameof(playbackModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _changeStudentViewPort = changeStudentViewPortVM ?? throw new ArgumentNullException(nameof(changeStudentViewPortVM));

        // Handlers attached here are detached in Dispose; each handler filters by _viewPort
        // itself.
        _activeStudentService.ActiveStudentChanged += WorkspaceActiveStudentChanged;

        _workModel.TakeOpened += WorkspaceTakeOpened;
        _workModel.TakeClosed += WorkspaceTakeClosed;
        _workModel.TakeChanged += WorkModelOnTakeChanged;
        _workModel.WorkSessionEndedEvent += WorkspaceWorkSessionEndedEvent;

        BodyweightViewPort = bodyweightViewPortVM ?? throw new ArgumentNullException(nameof(bodyweightViewPortVM));

        // Starts read-only until an opened take or the capture state says otherwise.
        IsTakeNullOrReadOnly = true;

        // Combining both streams makes the selector run when either pane's entry changes, always
        // yielding this pane's current entry.
        var activePlayback = _playbackModel.ActivePlaybackTakeA.CombineLatest(
            _playbackModel.ActivePlaybackTakeB,
            (playbackA, playbackB) => viewPort == ViewPort.A ? playbackA : playbackB);

        // Playback info updates on each change of this pane's take while the state is Playback.
        // CombineLatest keeps the last state, so a take change arriving later updates the strip
        // only while the state is still Playback.
        _systemStateModel.SystemStateObservable
            .CombineLatest(activePlayback, (state, takeEntry) => (state, takeEntry))
            .Where(current => current.state == SystemStateEnum.Playback)
            .Select(current => current.takeEntry)
            .Subscribe(UpdateInfoForPlayback)
            .AddTo(_subscriptions);

        // The state is filtered before CombineLatest, so nothing fires until a Capture state has
        // arrived and both model streams have emitted. After that, every sport or activity change
        // re-runs UpdateInfoForCapture.
        _systemStateModel.SystemStateObservable
            .Where(state => state == SystemStateEnum.Capture)
            .CombineLatest(sportActivityModel.Sport, sportActivityModel.Activity, 
                (_, sport, activity) => (sport, activity))
            .Subscribe(current => { UpdateInfoForCapture(current.sport, current.activity); })
            .AddTo(_subscriptions);

        // Only activities flagged Recordable are listable, ordered by their description text.
        _listableActivities = ActivityDescription.Activities
            .Where(activities => activities.Value.Features.HasFlag(ActivityFeatureEnum.Recordable))
            .OrderBy(p => p.Value.Description)
            .Select(activity => new ActivityDescriptionVM(activity.Value)).ToList<IActivityDescriptionVM>();

        // Model changes go through SetSport/SetActivity rather than the public setters, so they
        // update the display without writing back to the model or the database.
        sportActivityModel.Sport
            .Subscribe(OnSportChanged).AddTo(_subscriptions);

        sportActivityModel.Activity
            .Subscribe(OnActivityChanged).AddTo(_subscriptions);

        // The selector is hidden only while in Capture with a product that carries the
        // TelnoRenCore flag; every other state or product shows it.
        systemStateModel.SystemStateObservable
            .Subscribe(c => ShowActivitySelector = c != SystemStateEnum.Capture
                                                   || !productModel.Product.Value
                                                       .HasFlag(MotionCatalystLicense.LicenseProducts
                                                           .TelnoRenCore))
            .AddTo(_subscriptions);

        // ObserveOn the UI dispatcher, so the bound collection is only mutated on the UI thread.
        _clubs.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _clubsCollection)
            .Subscribe()
            .AddTo(_subscriptions);

        // Each change to the club catalogue passes the whole current collection to InitClubs,
        // which rebuilds the tree from scratch.
        _ = golfClubsVM.AllClubs.Connect()
            .ToCollection()
            .Subscribe(InitClubs)
            .AddTo(_subscriptions);
    }

    /// <summary>
    /// An unknown sport yields null, which SetSport ignores, so the previous selection stays.
    /// </summary>
    private void OnSportChanged(SportEnum sport) => SetSport(Sports.FirstOrDefault(v => v.Sport == sport));

    private void OnActivityChanged(ActivityEnum activity)
        => SetActivity(_listableActivities.FirstOrDefault(v => v.Activity == activity));

    /// <summary>
    /// The setter persists only when SetSport reports a real change. In Playback it saves to the
    /// take open in this pane, if any. In Capture it pushes to the shared model; if the model
    /// echoes the value back, OnSportChanged finds the same instance and SetSport stops there.
    /// </summary>
    public ISportDescriptionVM? SelectedSport
    {
        get => _selectedSport;
        set
        {
            if (!SetSport(value))
                return;

            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                    if (_viewPort == ViewPort.A)
                    {
                        if (_playbackModel.ActivePlaybackTakeA.Value?.Take != null)
                            SaveSport(_playbackModel.ActivePlaybackTakeA.Value.Take.Id, _selectedSport!.Sport);
                    }
                    else if (_viewPort == ViewPort.B)
                    {
                        if (_playbackModel.ActivePlaybackTakeB.Value?.Take != null)
                            SaveSport(_playbackModel.ActivePlaybackTakeB.Value.Take.Id, _selectedSport!.Sport);
                    }

                    break;
                case SystemStateEnum.Capture:
                    _sportActivityModel.SetCurrentSport(_selectedSport!.Sport);
                    break;
            }

            return;
        }
    }

    /// <summary>
    /// Same flow as SelectedSport. Playback saves the activity to this pane's open take, and
    /// Capture updates the shared model's current activity.
    /// </summary>
    public IActivityDescriptionVM? SelectedActivity
    {
        get => _selectedActivity;
        set
        {
            if (!SetActivity(value))
                return;

            switch (_systemStateModel.SystemState)
            {
                case SystemStateEnum.Playback:
                    if (_viewPort == ViewPort.A)
                    {
                        if (_playbackModel.ActivePlaybackTakeA.Value?.Take != null)
                            SaveActivity(_playbackModel.ActivePlaybackTakeA.Value.Take.Id, _selectedActivity!.Activity);
                    }
                    else if (_viewPort == ViewPort.B)
                    {
                        if (_playbackModel.ActivePlaybackTakeB.Value?.Take != null)
                            SaveActivity(_playbackModel.ActivePlaybackTakeB.Value.Take.Id, _selectedActivity!.Activity);
                    }

                    break;
                case SystemStateEnum.Capture:
                    _sportActivityModel.SetCurrentActivity(_selectedActivity!.Activity);
                    break;
            }

            return;
        }
    }

    /// <summary>
    /// Returns true only for a non-null description different from the current one, and that result
    /// gates persistence in the setter. It also refreshes SportName and shows the club selector
    /// only for Golf.
    /// </summary>
    private bool SetSport(ISportDescriptionVM? sportDescription)
    {
        if (_selectedSport?.Equals(sportDescription) == true)
            return false;
        if (sportDescription == null)
            return false;

        _selectedSport = sportDescription;
        this.RaisePropertyChanged(nameof(SelectedSport));

        SportName = sportDescription?.Description!;
        ShowClubSelector = sportDescription != null && sportDescription.Sport == SportEnum.Golf;

        return true;
    }

    /// <summary>
    /// Unlike SetSport, this clears unconditionally and raises the change even if the sport was
    /// already null.
    /// </summary>
    private void ClearSport()
    {
        _selectedSport = null;
        this.RaisePropertyChanged(nameof(SelectedSport));

        SportName = string.Empty;
        ShowClubSelector = false;
    }

    /// <summary>
    /// Same rule as SetSport: null or an equal value leaves the selection unchanged and returns
    /// false.
    /// </summary>
    private bool SetActivity(IActivityDescriptionVM? activityDescription)
    {
        if (_selectedActivity?.Equals(activityDescription) == true)
            return false;
        if (activityDescription == null)
            return false;

        _selectedActivity = activityDescription;
        this.RaisePropertyChanged(nameof(SelectedActivity));
            
        return true;
    }

    private void ClearActivity()
    {
        _selectedActivity = null;
        this.RaisePropertyChanged(nameof(SelectedActivity));            
    }

    private void SetClub(Club? club)
    {
        _selectedClub = club;
        this.RaisePropertyChanged(nameof(SelectedClub));
    }

    private void SetRating(RatingEnum rating)
    {
        _rating = rating;
        this.RaisePropertyChanged(nameof(Rating));
    }

    /// <summary>
    /// Each call is its own unit-of-work write, keyed by take id.
    /// </summary>
    private void SaveActivity(int takeId, ActivityEnum activity)
    {
        _unitOfWork.Do(db => db.UpdateActivityForTake(takeId, activity));
    }

    /// <summary>
    /// Besides saving, it toggles the club selector, since only golf takes carry clubs.
    /// </summary>
    private void SaveSport(int takeId, SportEnum sport)
    {
        _unitOfWork.Do(db => db.UpdateSportForTake(takeId, sport));

        ShowClubSelector = sport == SportEnum.Golf;
        this.RaisePropertyChanged(nameof(ShowClubSelector));
    }
    #endregion

    /// <summary>
    /// Created lazily on first access. Failures are logged instead of rethrown, so the command's
    /// exception stream never sees them.
    /// </summary>
    public ICommand CloseSwingCommand => _closeSwingCommand ??= ReactiveCommand.CreateFromTask(async () =>
    {
        try
        {
            await CloseSwing();
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed to close swing");
        }
    });

    private async Task CloseSwing() => await _workModel.CloseTakeAsync(_viewPort);

    /// <summary>
    /// Setting it selects the tree node of the selected club and expands its type.
    /// SelectClubInTreeView changes IsSelected on items built with this VM, so the counter ignores
    /// any set that arrives while the setter is still running.
    /// </summary>
    public bool ClubsMenuChecked
    {
        get => _clubsMenuChecked;
        set
        {
            if (_clubsMenuCheckedEntryCount > 0)
                return;

            _clubsMenuCheckedEntryCount += 1;
            try
            {
                if (_clubsMenuChecked == value)
                    return;

                _ = this.RaiseAndSetIfChanged(ref _clubsMenuChecked, value);
                SelectClubInTreeView();
            }
            finally
            {
                _clubsMenuCheckedEntryCount -= 1;
            }
        }
    }

    /// <summary>
    /// Every set saves the club, even when the value is unchanged, and then closes the clubs menu.
    /// </summary>
    public Club? SelectedClub
    {
        get => _selectedClub;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref _selectedClub, value);
            SaveClub();
            ClubsMenuChecked = false;
        }
    }

    /// <summary>
    /// A null entry hides the strip. IsInPlaybackMode is set before UpdateInfo because the
    /// activity-selector enablement reads it.
    /// </summary>
    private void UpdateInfoForPlayback(PlaybackModelTakeEntry takeEntry)
    {
        IsInPlaybackMode = true;
        ShowRating = true;

        var takeWithData = takeEntry?.Take;
        StatusVisible = takeWithData != null;

        if (takeWithData == null)
            return;

        UpdateInfo(takeWithData.Entity);
    }

    /// <summary>
    /// Only pane A shows capture status; pane B is hidden and keeps its previous values.
    /// </summary>
    private void UpdateInfoForCapture(SportEnum sport, ActivityEnum activity)
    {
        IsInPlaybackMode = false;       //to show all controls and path
        ShowRating = false;
        IsTakeNullOrReadOnly = false;   //to show all controls

        if (_viewPort != ViewPort.A)
        {
            StatusVisible = false;      //all controls and path shoud be hidden
            return;
        }

        // The Set* helpers are used instead of the public setters, so refreshing the display
        // writes nothing back.
        SetClub(_activeStudentService.ActiveClub);
        SetActivity(_listableActivities.FirstOrDefault(x => x.Activity == activity));
        SetSport(Sports.FirstOrDefault(x => x.Sport == sport));

        InfoText = "Recording with";
        StudentName = _activeStudentService.ActiveStudent?.FullName;
        // A null active club is shown as "Default Club", the same wording SaveClub uses.
        ClubName = _activeStudentService.ActiveClub == null ? "Default Club" : _activeStudentService.ActiveClub.Name;
        StatusVisible = true;   // to show all controls and path
        // ShowStudentName is derived from InfoText and has no notification of its own, so it is
        // raised by hand.
        this.RaisePropertyChanged(nameof(ShowStudentName));
    }

    [Reactive] 
    public partial bool IsInPlaybackMode { get; set; }

    /// <summary>
    /// The setter saves even when the value is unchanged. Loading from a take goes through
    /// SetRating instead, so it does not save.
    /// </summary>
    public RatingEnum Rating
    {
        get => _rating;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref _rating, value);
            SaveRating(value);
        }
    }

    /// <summary>
    /// Becomes true only after UpdateInfoForCapture sets InfoText; UpdateInfo clears it.
    /// </summary>
    public bool ShowStudentName => !string.IsNullOrEmpty(InfoText);

    [Reactive]
    public partial bool IsTakeNullOrReadOnly { get; set; }

    /// <summary>
    /// Writes only to the take open in this pane. With no take, nothing is saved, which also covers
    /// Capture.
    /// </summary>
    private void SaveRating(RatingEnum value)
    {
        var takeA = _playbackModel.ActivePlaybackTakeA.Value?.Take?.Entity;
        var takeB = _playbackModel.ActivePlaybackTakeB.Value?.Take?.Entity;

        if (_viewPort == ViewPort.A && takeA != null)
        {
            _unitOfWork.Do(context => context.SaveTakeColumns(takeA.Id, take => take.Rating = value));
        }
        else if (_viewPort == ViewPort.B && takeB != null)
        {
            _unitOfWork.Do(context => context.SaveTakeColumns(takeB.Id, take => take.Rating = value));
        }
    }

    /// <summary>
    /// When the session ends, the club resets to the database default; a null default keeps the
    /// current club.
    /// </summary>
    private void WorkspaceWorkSessionEndedEvent()
    {
        var defaultClub = _unitOfWork.DoReadOnly(db => db.GetDefaultClub());
        if (defaultClub != null)
            SetClub(defaultClub);
    }

    /// <summary>
    /// Walks the two-level tree and matches children by club Id. A match is selected and its type
    /// expanded; other selected children are cleared, and types without a match are collapsed.
    /// </summary>
    private void SelectClubInTreeView()
    {
        foreach (var clubType in Clubs)
        {
            var isAnyChildSelected = false;
            foreach (var clubTypeChild in clubType.Children)
            {
                if (_selectedClub?.Id  == (clubTypeChild.Tag as Club)?.Id)
                {
                    clubTypeChild.IsSelected = true;
                    clubType.IsExpanded = true;
                    isAnyChildSelected = true;

                    Log.VM.Debug("Selected club is: " + (clubType.Name + "->" + clubTypeChild.Name));
                }
                else
                {
                   if (clubTypeChild.IsSelected)
                      clubTypeChild.IsSelected = false;
                }
            }

            if (!isAnyChildSelected)
            {
                clubType.IsExpanded = false;
            }
        }
    }

    /// <summary>
    /// In Playback the club is reloaded by Id inside the same context before being assigned to this
    /// pane's take. In Capture it becomes the active club. Other states do nothing.
    /// </summary>
    private void SaveClub()
    {
        var takeA = _playbackModel.ActivePlaybackTakeA.Value?.Take?.Entity;
        var takeB = _playbackModel.ActivePlaybackTakeB.Value?.Take?.Entity;
        
        switch (_systemStateModel.SystemState)
        {
            case SystemStateEnum.Playback:
                if (_viewPort == ViewPort.A && takeA != null)
                {
                    _unitOfWork.Do(context => context.SaveTake(takeA.Id, t =>
                    {
                        var club = context.TryGetClub(SelectedClub!.Id);
                        t.Club = club;
                    }));
                }
                else if (_viewPort == ViewPort.B && takeB != null)
                {
                    _unitOfWork.Do(context => context.SaveTake(takeB.Id, t =>
                    {
                        var club = context.TryGetClub(SelectedClub!.Id);
                        t.Club = club;
                    }));
                }
                break;
            case SystemStateEnum.Capture:
                _activeStudentService.ActiveClub = _selectedClub;
                ClubName = _selectedClub == null ? "Default Club" : _selectedClub.Name;
                break;
            default:
                break;
        }
    }

    ////////////////////////////////////////////////////////////////////////////
    // Event Handlers
    ////////////////////////////////////////////////////////////////////////////
    #region Private Methods

    private void WorkModelOnTakeChanged(TakeChangedEventArgs args)
    {
        // Ignores change events for any take not currently open in this pane.
        var takeInfo = args.Take;
        if (_viewPort == ViewPort.A && takeInfo.Id != _playbackModel.ActivePlaybackTakeA.Value?.Take?.Id ||
            _viewPort == ViewPort.B && takeInfo.Id != _playbackModel.ActivePlaybackTakeB.Value?.Take?.Id)
            return;

        // Club and student names come from a fresh database read; if the take no longer exists
        // there, the whole update is skipped.
        var result = _unitOfWork.DoReadOnly(result => result.GetTakeResult(takeInfo.Id));
        if (result == null)
        {
            Log.VM.Debug("Skipping take update, take no longer resolves in the database");
            return;
        }

        ClubName = result.ClubName;
        StudentName = result.StudentName;

        // SetRating is used instead of the Rating setter, so reflecting the change does not save
        // it again.
        SetRating(takeInfo.Rating);

        var sport = Sports.FirstOrDefault(s => s.Sport == takeInfo.SportID);
        if (sport != null)
            SetSport(sport);
    }

    //Student changed.
    private void WorkspaceActiveStudentChanged(Student student)
    {
        // Only in Capture does the name follow the active student; in Playback it reflects the
        // take's own student.
        if (_systemStateModel.SystemState == SystemStateEnum.Capture)
        {
            StudentName = student.FullName;
        }
    }

    //Take is closed.
    private void WorkspaceTakeClosed(TakeClosedEventArgs args)
    {
        // Events for the other viewport are ignored.
        if (args.ViewPort != _viewPort) return;

        ClearAndHideInfo();
        // After closing, the club display falls back to the active student's club.
        SetClub(_activeStudentService.ActiveClub);
    }

    //Take is opened.
    private void WorkspaceTakeOpened(TakeOpenedEventArgs args)
    {
        if (args.ViewPort != _viewPort) return;

        // The take passed with the event drives the display directly, without a database read.
        UpdateInfo(args.Take);
        StatusVisible = true;
    }

    /// <summary>
    /// Only names and visibility are reset here; sport, activity and rating keep their last values.
    /// </summary>
    private void ClearAndHideInfo()
    {
        StudentName = string.Empty;
        ClubName = string.Empty;
        StatusVisible = false;
    }

    /// <summary>
    ///     Updates info.
    /// </summary>
    /// <param name="take"></param>
    private void UpdateInfo(Take? take)
    {
        // Cleared so that ShowStudentName is false for takes; "Recording with" is only set in
        // Capture.
        InfoText = string.Empty;

        if (take != null)
        {
            // Demo takes are treated as read-only.
            IsTakeNullOrReadOnly = take.Type == TakeTypeEnum.Demo;
            ClubName = take.Club?.Name;
            SetClub(take.Club);
            SetRating(take.Rating);

            var sport = Sports.FirstOrDefault(s => s.Sport == take.SportID);
            SetSport(sport);

            // Activities is replaced per take, because the allowed list depends on the sport and
            // on the take's own activity.
            Activities = GetSportRelatedActivities(sport?.Sport, take);
            //for kendo, for now we have no possibility to show it
            ActivitySelectorIsEnabled = sport != null && sport.Sport == SportEnum.Kendo && IsInPlaybackMode;

            // If the take's activity is not in the filtered list, this finds null and the previous
            // selection stays.
            SetActivity(Activities.FirstOrDefault(v => v.Activity == take.Activity));

            // Raised again even when SetActivity returned false, so bindings re-read the value.
            this.RaisePropertyChanged(nameof(SelectedActivity));

            StudentName = take.Session?.Student.FullName ?? string.Empty;
            this.RaisePropertyChanged(nameof(ShowStudentName));
        }
        else
        {
            // With no take, the strip falls back to the active club, Unrated, and no sport or
            // activity.
            IsTakeNullOrReadOnly = true;
            ClubName = string.Empty;
            StudentName = string.Empty;
            SetClub(_activeStudentService.ActiveClub);
            SetRating(RatingEnum.Unrated);

            ClearSport();
            ClearActivity();
        }

        // Reached in both branches, so UpdateInfo always leaves the strip visible.
        StatusVisible = true;

    }

    /// <summary>
    /// Non-Kendo sports, including null, get every listable activity. Kendo keeps only activities
    /// without Feat1, plus the take's own activity so it can still be shown. take is dereferenced
    /// only in that last case. Example: sport Golf makes the first clause true, so the full list is
    /// returned.
    /// </summary>
    private ReadOnlyObservableCollection<IActivityDescriptionVM> GetSportRelatedActivities(SportEnum? sport,
        Take? take) =>
        new(new ObservableCollection<IActivityDescriptionVM>(_listableActivities
            .Where(activities => sport is not SportEnum.Kendo || sport is SportEnum.Kendo && !activities.ActivityDescription.Features.HasFlag(ActivityFeatureEnum.Feat1) ||
                                 activities.Activity == take!.Activity).ToList()!));

    /// <summary>
    /// Rebuilds the tree inside one Edit, so subscribers receive a single change set. It clears the
    /// list, then adds a root per club type in enum order whose children are that type's clubs.
    /// Each child's Tag holds the Club, which SelectClubInTreeView matches by Id.
    /// </summary>
    private void InitClubs(IReadOnlyCollection<IGolfClubVM> clubs)
    {
        var clubTypes = Enum.GetValues<ClubTypeEnum>().ToList();
        _clubs.Edit(l =>
        {
            l.Clear();
            foreach (var type in clubTypes)
            {
                if (type is ClubTypeEnum.None or ClubTypeEnum.Other)
                    return;
                var childItems = new List<ITreeViewItemVM>();

                foreach (var cvm in clubs.Where(c => c.Type == type))
                {
                    var clubItem = new TreeViewItemVM(this)
                    {
                        Name = cvm.Name,
                        Tag = cvm.Club
                    };
                    childItems.Add(clubItem);
                }

                var clubTypeItem = new TreeViewItemVM(this, childItems)
                {
                    Name = Enum.GetName(type)
                };
                l.Add(clubTypeItem);
            }
        });
    }

    #endregion

    /// <summary>
    /// Guarded by _isDisposed, which is set in finally, so a throw during unsubscription still
    /// marks the instance disposed and later calls return at once.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _activeStudentService.ActiveStudentChanged -= WorkspaceActiveStudentChanged;
            _workModel.TakeOpened -= WorkspaceTakeOpened;
            _workModel.TakeClosed -= WorkspaceTakeClosed;
            _workModel.TakeChanged -= WorkModelOnTakeChanged;
            _workModel.WorkSessionEndedEvent -= WorkspaceWorkSessionEndedEvent;
            _subscriptions?.Dispose();

            _clubs?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
