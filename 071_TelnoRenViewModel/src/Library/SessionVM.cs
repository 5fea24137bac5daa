/*
 * Keeps one session's take view models in a source list and exposes a filtered subset bound to a
 * read-only collection on the UI scheduler. Take add and delete events from the unit of work keep
 * that source list in sync. The filter requires a take to pass both the search filters and a
 * station-scope rule that applies in multi-station mode. TakesCount and IsVisible are derived from
 * the filtered list's count. Selecting and opening takes is passed to the swing explorer view
 * model. Dispose tears down the pipeline, the subscriptions and the take view models the list
 * holds.
 */
using System.Collections.ObjectModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces.Interaction.DragDrop;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Interfaces.Station;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.General.Notifications;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Library;

public sealed class SessionVM : ReactiveObject, ISessionVM, IDragSource, IDisposable
{
    private readonly ISwingExplorerVM _swingExplorerVM;
    private bool _isSelected;
    private bool _isExpanded;
    private ICommand? _handleTakeDoubleClick;
    private IExplorerTakeVM? _focusedTake;
    private readonly SourceList<IExplorerTakeVM> _takes;
    private readonly ObservableAsPropertyHelper<bool> _isVisibleProperty;
    private readonly ObservableAsPropertyHelper<int> _takesCountProperty;
    private readonly TakeRelatedViewModelFactory _vmFactory;
    private readonly DisposableGroup _subscriptions = new();

    public SessionVM(
        ISwingExplorerVM swingExplorerVM,
        IList<IExplorerTakeVM> takes,
        bool isExpanded,
        int? studentSessionId,
        int? groupSessionId,
        SessionTypeEnum type,
        DateTime date,
        TakeRelatedViewModelFactory vmFactory,
        ISearchFiltersVM searchFiltersVM,
        IUnitOfWork unitOfWork,
        IPlaybackModel playbackModel,
        IStationModel stationModel,
        IScheduler? uiScheduler = null)
    {
        ArgumentNullException.ThrowIfNull(takes);
        ArgumentNullException.ThrowIfNull(stationModel);

        // The hub is built from the same unit of work and playback model, and Dispose releases it
        // last.
        _takeNotifications = new TakeNotificationHub(unitOfWork, playbackModel);

        // When no scheduler is passed, UI updates go through ThreadingDiscipline.UiScheduler.
        var scheduler = uiScheduler ?? ThreadingDiscipline.UiScheduler;

        _swingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
        StudentSessionId = studentSessionId;
        GroupSessionId = groupSessionId;
        Type = type;
        Date = date;
        _vmFactory = vmFactory;
        _isExpanded = isExpanded;

        _takes = new SourceList<IExplorerTakeVM>();
        // The initial takes are already in the source list when the filter pipeline connects, so
        // they are filtered like later additions.
        _takes.AddRange(takes);

        // Turns the current set of search filters into a predicate. An empty set yields a
        // predicate that accepts every take.
        var filterObservable = searchFiltersVM.SearchFilters
#pragma warning disable S107
            .Connect()
#pragma warning restore S107
            .ToCollection()
            .Select(filters => filters.Count switch
            {
                0 => new Func<IExplorerTakeVM, bool>(_ => true),
                _ => new Func<IExplorerTakeVM, bool>(vm =>
                {
                    // Filters combine with AND across groups and OR within a group. For example,
                    // with A1 and A2 in group 1 and B1 in group 2, a take passes only if (A1 or
                    // A2) and B1.
                    foreach (var firstLetterGroup in filters.GroupBy(filter => filter.FilterGroupId))
                    {
                        var matchesAnyTakenWithTheSameFilterGroup = false;
                        foreach (var filter in firstLetterGroup)
                        {
                            if (filter.FilterVM(vm))
                            {
                                matchesAnyTakenWithTheSameFilterGroup = true;
                                break;
                            }
                        }

                        if (!matchesAnyTakenWithTheSameFilterGroup)
                            return false;
                    }

                    return true;
                })
            })
            .StartWith(_ => true);

        // CombineLatest emits only once both station observables have produced a value. Until then
        // the StartWith predicate lets every take through.
        var stationScopeFilter = Observable.CombineLatest(
                stationModel.IsMultiStationMode,
                stationModel.ActiveStation,
                (isMulti, active) => (Multi: isMulti, Active: active))
            .Select(state =>
            {
                // In single-station mode, or when no station is active, takes are not restricted
                // by station.
                if (!state.Multi || state.Active is null)
                    return new Func<IExplorerTakeVM, bool>(_ => true);

                var activeStationId = state.Active.Id;
                // A take with no station id is shown whichever station is active.
                return new Func<IExplorerTakeVM, bool>(vm =>
                    vm.StationId == null || vm.StationId == activeStationId);
            })
            .StartWith(_ => true);

        // The two filters are chained, so a take must pass both predicates.
        var combinedFilter = _takes.Connect()
            .Filter(filterObservable)
            .Filter(stationScopeFilter);

        // The materialized list is kept in a field so Dispose can release it.
        _filteredTakesList = combinedFilter.AsObservableList();

        // Binding after ObserveOn means _filteredTakes only changes on the scheduler chosen above.
        _subscriptions.Add(
            _filteredTakesList.Connect()
                .ObserveOn(scheduler)
                .Bind(out _filteredTakes)
                .Subscribe());

        // On an error, the Catch logs it and ends the stream, so TakesCount keeps its last value
        // from then on.
        _takesCountProperty = _filteredTakesList
            .CountChanged
            .Catch<int, Exception>(e =>
            {
                Log.VM.Error(e, "Error when retrieving the number of takes");
                return Observable.Empty<int>();
            })
            .ToProperty(this, x => x.TakesCount);

        _isVisibleProperty = _filteredTakesList
            .CountChanged
            .Select(v => v > 0)
            .Catch<bool, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining the value of the IsVisible property");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, v => v.IsVisible);

        // Only takes that TakeBelongsToThisSession matches to this session become view models
        // here.
        _subscriptions.Add(Observable.FromEvent<Take>(
                h => unitOfWork.AddedTake += h,
                h => unitOfWork.AddedTake -= h)
            .Where(TakeBelongsToThisSession)
            .Subscribe(TakeAdded));

        // Deletions are not filtered by session. TakeDeleted looks the take up by id and ignores
        // ids it does not hold.
        _subscriptions.Add(Observable.FromEvent<Take>(
                h => unitOfWork.DeletedTake += h,
                h => unitOfWork.DeletedTake -= h)
            .SubCatchLog(TakeDeleted));
    }

    /// <summary>
    /// The group session id is checked first. If it is set, the student session id is never
    /// compared. If both ids are null, the result is false.
    /// </summary>
    private bool TakeBelongsToThisSession(Take take)
    {
        var isBelongsToSession = false;
        if (GroupSessionId != null)
        {
            if (take.GroupSession?.Id is not { } takeGroupSessionId)
                return false;

            isBelongsToSession = GroupSessionId == takeGroupSessionId;
        }
        else if (StudentSessionId != null)
        {
            if (take.Session?.Id is not { } takeStudentSessionId)
                return false;

            isBelongsToSession = StudentSessionId == takeStudentSessionId;
        }

        return isBelongsToSession;
    }

    private void TakeAdded(Take take)
    {
        var explorerTakeVM = _vmFactory.CreateExplorerTakeViewModel(take.Id, this);

        // Skips adding when a view model with the same TakeID is already present.
        if (_takes.Items.All(x => x.TakeID != explorerTakeVM.TakeID))
            _takes.Add(explorerTakeVM);
    }

    private void TakeDeleted(Take take)
    {
        var takeVM = _takes.Items.FirstOrDefault(t => t.TakeID == take.Id);
        if (takeVM != null)
        {
            _takes.Remove(takeVM);
            // The view model is removed from the list before it is disposed.
            takeVM.Dispose();
        }
    }

    public ReadOnlyObservableCollection<IExplorerTakeVM> FilteredTakes => _filteredTakes;

    public int TakesCount => _takesCountProperty.Value;

    public bool IsVisible => _isVisibleProperty.Value;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            this.RaiseAndSetIfChanged(ref _isExpanded, value);
            // This runs on every set, even when the value is unchanged and no change is raised, so
            // it always makes this session the explorer's selected session.
            _swingExplorerVM.SelectedSession = this;
        }
    }

    /// <summary>
    /// The command is created on first read and reused after that.
    /// </summary>
    public ICommand HandleLibraryTakeDoubleClick =>
        _handleTakeDoubleClick ?? (_handleTakeDoubleClick = ReactiveCommand.Create(OpenFocusedTake));

    private void OpenFocusedTake()
    {
        if (FocusedTake is not null)
            _swingExplorerVM.OpenTakeAsync(default, FocusedTake).ForgetAsync();
    }

    /// <summary>
    /// A new command instance is created each time this property is read.
    /// </summary>
    public ICommand SelectAllTakesInSessionCommand =>
        ReactiveCommand.Create(() =>
        {
            _swingExplorerVM.SelectAllInSession(this);
        });

    public ICommand ClearSessionSelectionCommand =>
        ReactiveCommand.Create(() =>
        {
            // ToList takes a snapshot first, because toggling changes SelectedTakes while the loop
            // is running.
            foreach (var take in GetSelectedTakes().ToList())
                _swingExplorerVM.ToggleTakeSelection(take);
        });

    public IObservableList<IExplorerTakeVM> Takes => _takes;

    private readonly TakeNotificationHub _takeNotifications;
    public ITakeNotifications TakeNotifications => _takeNotifications;

    private readonly IObservableList<IExplorerTakeVM> _filteredTakesList; // Keep the original list so we can dispose it properly
    private readonly ReadOnlyObservableCollection<IExplorerTakeVM> _filteredTakes;

    public IExplorerTakeVM? FocusedTake
    {
        get => _focusedTake;
        set => _ = this.RaiseAndSetIfChanged(ref _focusedTake, value);
    }

    public IEnumerable<IExplorerTakeVM> GetSelectedTakes()
    {
        // Counts only selected takes that pass this session's filters. Contains scans
        // FilteredTakes for each selected take.
        return _swingExplorerVM.SelectedTakes.Where(t => FilteredTakes.Contains(t));
    }

    /// <summary>
    /// Recomputed on every read, and no change notification is raised for it.
    /// </summary>
    public int SelectedCount => GetSelectedTakes().Count();

    public bool HasSelectedTakes => SelectedCount > 0;

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    public int? StudentSessionId { get; }
    public int? GroupSessionId { get; }
    public SessionTypeEnum Type { get; }
    public DateTime Date { get; }

    /// <summary>
    /// GeneralSession and BodyHAndBFilm show as "Analysis". Every other type shows as "Assessment
    /// Test".
    /// </summary>
    public string SessionModeString => Type == SessionTypeEnum.GeneralSession || Type == SessionTypeEnum.BodyHAndBFilm
        ? "Analysis"
        : "Assessment Test";

    public string SessionDateString => Loc.Service.FormatDate(Date);

    public string SessionTimeString => Loc.Service.FormatTime(Date);

    public override string ToString()
    {
        // The student session id is checked first here, the reverse of the order
        // TakeBelongsToThisSession uses.
        if (StudentSessionId.HasValue)
        {
            return $"Student session #[{StudentSessionId}], date[{Date}]";
        }
        if (GroupSessionId.HasValue)
        {
            return $"Group session #[{GroupSessionId}], date[{Date}]";
        }
        return "N/A";
    }

    private int _disposed;
    public void Dispose()
    {
        // Exchange sets the flag atomically, so only the first call runs the teardown.
        if (Interlocked.Exchange(ref _disposed, 1) != 0)
            return; // already disposed

        // The filtered list is disposed before the source list it draws from.
        _filteredTakesList.Dispose();
        _subscriptions.Dispose();
        _isVisibleProperty.Dispose();
        _takesCountProperty.Dispose();
        // Each take view model is disposed before the list is cleared and disposed.
        foreach (var element in Takes.Items)
            element.Dispose();

        _takes.Clear();
        _takes.Dispose();

        _takeNotifications.Dispose();
    }

    public void Add(IEnumerable<IExplorerTakeVM> explorerTakeVMs)
    {
        // Edit applies the whole range as a single change set to the filter pipeline.
        _takes.Edit(lst => lst.AddRange(explorerTakeVMs));
    }

    public void Add(IExplorerTakeVM explorerTakeVM)
    {
        _takes.Add(explorerTakeVM);
    }

    public void Remove(IExplorerTakeVM explorerTakeVM)
    {
        _takes.Remove(explorerTakeVM);
    }

    public void StartDrag(IDragInfo dragInfo)
    {
        // Only ITakeVM items start a move drag. For other items dragInfo is left unchanged.
        if (dragInfo.SourceItem is ITakeVM)
        {
            dragInfo.Data = dragInfo.SourceItem;
            dragInfo.ShowDragAdorner = true;
            dragInfo.AllowedEffects = DragDropEffects.Move;
        }
    }
}
