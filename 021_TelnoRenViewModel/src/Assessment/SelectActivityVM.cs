/*
 * Builds the activity picker's view model: one source list of activity items feeds three
 * DynamicData pipelines that produce the bound general, sport and full activity lists. The source
 * list is rebuilt whenever the licensed activities or the selected sensor plate version change,
 * using favorites read from the repository and, when branding asks for it, promoted unlicensed
 * entries. A behavior subject carries the search predicate to all three pipelines, while the
 * favorite toggle narrows only the full list. A selection made directly or through the sport or
 * general selectors is pushed to the sport activity model, whose activity stream in turn drives
 * the selection. Help-button changes are watched across all items so that checking one unchecks
 * the others.
 */
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.WPF.VM;
using MotionCatalyst.Logging;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SciChart.Core.Extensions;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Assessment;

public class SelectActivityVM : ReactiveObject, ISelectActivityVM
{
    /// <summary>
    /// Handed to every licensed item built in SetLicensedActivities; promoted unlicensed items get
    /// an empty tooltip instead.
    /// </summary>
    private const string UnsupportedActivityToolTip
        = "This activity is not supported by the connected sensor plate";
    private readonly IDbRepository _repository;
    private readonly ISportActivityModel _sportActivityModel;
    /// <summary>
    /// Holds the pipeline subscriptions and the filter subject so that Dispose can release them
    /// together.
    /// </summary>
    private readonly DisposableGroup _cds = new();
    private bool _isDisposed;
    private readonly ISystemStateModel _systemStateModel;
    private readonly ILicensedProductModel _licensedProductModel;
    private ISelectActivityItemVM _selectedActivity;
    private readonly ReadOnlyObservableCollection<ISelectActivityItemVM> _generalActivities;
    private readonly ReadOnlyObservableCollection<ISelectActivityItemVM> _sportActivities;
    private readonly ReadOnlyObservableCollection<ISelectActivityItemVM> _allActivities;
    private string? _searchText;
    /// <summary>
    /// A behavior subject, so each pipeline receives the current predicate when it subscribes; it
    /// is replaced on every SearchText assignment.
    /// </summary>
    private readonly BehaviorSubject<Func<ISelectActivityItemVM, bool>> _filterSubject;

    /// <summary>
    /// Single source for the three bound collections; it is only ever replaced wholesale inside
    /// SetLicensedActivities.
    /// </summary>
    private readonly SourceList<ISelectActivityItemVM> _activities = new();
    private ICommand? _nextViewCommand;
    private IDisposable? _helpCheckedObs;
    private bool _isSwitchActivityDropDownOpen;
    /// <summary>
    /// Mirror of the source list that the activity-stream subscription searches when it resolves an
    /// enum to an item.
    /// </summary>
    private readonly List<ISelectActivityItemVM> _licensedActivities = new();

    public SelectActivityVM(
        IDbRepository repository,
        ISportActivityModel sportActivityModel,
        ISystemStateModel systemStateModel,
        ILicensedProductModel licensedProductModel,
        ISensorPlateVersionModel sensorPlateVersionModel)
    {
        ArgumentNullException.ThrowIfNull(repository);
        ArgumentNullException.ThrowIfNull(sportActivityModel);
        ArgumentNullException.ThrowIfNull(systemStateModel);
        ArgumentNullException.ThrowIfNull(licensedProductModel);
        ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);

        _repository = repository;
        _sportActivityModel = sportActivityModel;
        _systemStateModel = systemStateModel;
        _licensedProductModel = licensedProductModel;

        // Until SearchText is first set, this case-sensitive predicate is the one in force.
        _filterSubject = new BehaviorSubject<Func<ISelectActivityItemVM, bool>>(FilterActivities)
            .AddTo(_cds);

        // Items whose Activity is null fail the property pattern, so the separator never appears
        // here. The 25 passed to Bind is DynamicData's reset threshold: larger change sets raise a
        // single reset instead of per-item notifications.
        _activities
            .Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Filter(item => item.Activity is { SportRelatedActivity: false } && item.IsEnabled)
            .Filter(_filterSubject, ListFilterPolicy.ClearAndReplace)
            .Bind(out _generalActivities, 25)
            .Subscribe()
            .AddTo(_cds);

        _activities
            .Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Filter(item => item.Activity is { SportRelatedActivity: true } && item.IsEnabled)
            .Filter(_filterSubject, ListFilterPolicy.ClearAndReplace)
            .Bind(out _sportActivities, 25)
            .Do(_ =>
            {
                // Written after Bind, so the flag reflects the filtered sport list, including any
                // search text.
                _hasSportAssociated = _sportActivities.Count > 0;
            })
            .Subscribe()
            .AddTo(_cds);

        // WhenValueChanged emits the current FilterFavorite value first, so the full list is
        // filtered from the start.
        var favoriteFilter = this.WhenValueChanged(vm => vm.FilterFavorite)
            .Select(CreatePredicate);

        // Sorting on the bool puts ShowExtraInfo false items before true ones, each group ordered
        // by description.
        _activities
            .Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Filter(favoriteFilter, ListFilterPolicy.ClearAndReplace)
            .Filter(_filterSubject, ListFilterPolicy.ClearAndReplace)
            .Sort(SortExpressionComparer<ISelectActivityItemVM>.Ascending(v => v.ShowExtraInfo).ThenByAscending(v => v.Activity?.Description))
            .Bind(out _allActivities, 25)
            .Subscribe()
            .AddTo(_cds);

        // CombineLatest emits nothing until both the licensed list and the plate version have
        // produced a value; after that, a change to either triggers a rebuild.
        _sportActivityModel
            .LicensedActivities.Connect()
            .ToCollection()
            .CombineLatest(sensorPlateVersionModel.SelectedSensorPlateVersion, (licensedActivities, sensorPlateVersion) => (licensedActivities, sensorPlateVersion))
            .Subscribe(v => SetLicensedActivities(v.licensedActivities, v.sensorPlateVersion))
            .AddTo(_cds);

        _sportActivityModel
            .Activity
            .Subscribe(activity =>
            {
                // Promoted unlicensed items are also in this list and can match; the
                // SelectedActivity setter still rejects items with ShowExtraInfo set.
                var selected = _licensedActivities.FirstOrDefault(s => s.Activity is not null && s.Activity.Activity == activity);
                var defaulted = _licensedActivities.First();
                // An Unknown activity falls back to the first entry without logging a warning.
                if (selected is null && activity != ActivityEnum.Unknown)
                {
                    Log.VM.Warn($"Did not find the activity '{activity}' in our list of activities, defaulting to first activity '{defaulted.Activity}'");
                }
                SelectedActivity = selected ?? defaulted;
            })
            .AddTo(_cds);

        // Every change to the source list resubscribes help tracking on the current items.
        _activities
            .Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .ToCollection()
            .SubCatchLog(GetIsCheckedHelpButtonObs)
            .AddTo(_cds);
    }

    private Func<ISelectActivityItemVM, bool> CreatePredicate(bool showOnlyFavorites)
    {
        // With showOnlyFavorites false every item passes; with true, only items marked favorite
        // pass.
        return activity => !showOnlyFavorites || activity.IsFavorite;
    }

    private bool FilterActivities(ISelectActivityItemVM arg)
    {
        // Items with ShowExtraInfo set always pass, so the separator survives any search.
        if (arg.ShowExtraInfo == true) return true;

        return arg.Activity.Description.Contains(SearchText ?? "");
    }

    private void UpdateIsHelpButtonChecked((PropertyValue<ISelectActivityItemVM,bool>, IReadOnlyCollection<ISelectActivityItemVM> items) result)
    {
        // Sender is the item whose IsHelpButtonChecked changed; if it was unchecked, the status is
        // cleared and other items are left alone.
        if (result.Item1.Sender.IsHelpButtonChecked == false)
        {
            HelpButtonCheckedStatus = false;
            return;
        }

        // Unchecking another item can re-enter this method through that item's own subscription;
        // the toggled item and status are reassigned from the sender on each pass afterwards.
        foreach (var item in result.items)
        {
            if (item.Equals(result.Item1.Sender) == false)
            {
                item.IsHelpButtonChecked = false;
            }

            HelpActivityToggled = result.Item1.Sender;
            HelpButtonCheckedStatus = result.Item1.Sender.IsHelpButtonChecked;
        }
    }

    private void GetIsCheckedHelpButtonObs(IReadOnlyCollection<ISelectActivityItemVM> list)
    {
        // Drops the handlers attached to the previous set of items before watching the new ones.
        _helpCheckedObs?.Dispose();

        _helpCheckedObs = list
            .Select(selectActivityItemVM => selectActivityItemVM.WhenPropertyChanged(vm => vm.IsHelpButtonChecked))
            .Merge()
            .SubCatchLog(vm => UpdateIsHelpButtonChecked((vm, list)));
    }

    public ReadOnlyObservableCollection<ISelectActivityItemVM> GeneralActivities => _generalActivities;
    public ReadOnlyObservableCollection<ISelectActivityItemVM> SportActivities => _sportActivities;
    public ReadOnlyObservableCollection<ISelectActivityItemVM> AllActivities => _allActivities;

    [Reactive]
    public bool HelpButtonCheckedStatus { get; set; }

    [Reactive]
    public ISelectActivityItemVM? HelpActivityToggled { get; set; }

    private void SetLicensedActivities(IReadOnlyCollection<ActivityEnum> activityEnums, ISensorPlateVersion? sensorPlateVersion)
    {
        // An empty licensed list leaves the current items and selection unchanged.
        if (activityEnums.IsEmpty())
        {
            return;
        }
        // Favorites are read from the database once per rebuild and matched by activity enum.
        var favoriteActivities = _repository.Do(db => db.GetFavoriteActivities());

        _licensedActivities.Clear();

        // Items follow the catalog order of ActivityDescription.Activities. With no plate version,
        // every licensed activity counts as supported.
        foreach (var (_, description ) in ActivityDescription.Activities.ToList())
        {
            if (activityEnums.Contains(description.Activity))
            {
                var isSupported = sensorPlateVersion is null || sensorPlateVersion.UnsupportedActivities.Contains(description.Activity) == false;
                var isFavorite = favoriteActivities.Any(f => f.Activity == description.Activity);
                var selectActivityItemVM = new SelectActivityItemVM(description, isFavorite, isSupported,UnsupportedActivityToolTip, _repository);
                _licensedActivities.Add(selectActivityItemVM);
            }
        }

        // Takes a single value of the branding flag through Rx's Latest enumerable; false when the
        // enumerable yields nothing.
        var showLorbetroPromotion = _licensedProductModel.Features.Branding.PromoteMCInSC
            .Latest()
            .FirstOrDefault();
        if (showLorbetroPromotion)
        {
            var promotedToUnlicensed = false;
            // Catalog activities with the Mc feature that are not licensed are added as neither
            // favorite nor supported.
            foreach (var (_, description) in ActivityDescription.Activities.Where(w => w.Value.Features.HasFlag(ActivityFeatureEnum.Mc)))
            {
                if (activityEnums.Contains(description.Activity) == false)
                {
                    _licensedActivities.Add(new SelectActivityItemVM(description, false, false, "", _repository));
                    promotedToUnlicensed = true;
                }
            }
            // The separator is added only if at least one promoted item was added.
            if (promotedToUnlicensed)
            {
                // to separate the promoted activities from the non-promoted ones by the bool property ShowExtraInfo
                _licensedActivities.Add(new SelectActivityItemVM(true));
            }
        }

        // clear and repopulate the list of activities so that the ui updates
        // this is terrible but there doesn't seem to be a better way to refresh the list details
        _activities.Edit(activities =>
        {
            // Running inside Edit sends the clear and the re-add downstream as one change set.
            activities.Clear();
            activities.AddRange(_licensedActivities);
        });

        // While the plate is online, the current selection is kept; otherwise it resets to the
        // first item, if there is one.
        if (_systemStateModel.SystemState == SystemStateEnum.PlateOnline)
            return;

        SelectedActivity = _licensedActivities.FirstOrDefault();
    }

    public bool IsSwitchActivityDropDownOpen
    {
        get => _isSwitchActivityDropDownOpen;
        set => this.RaiseAndSetIfChanged(ref _isSwitchActivityDropDownOpen, value);
    }

    public ISelectActivityItemVM SelectedActivity
    {
        get => _selectedActivity;
        set
        {
            if (value == null)
            {
                return;
            }
            if (value.ShowExtraInfo)
            {
                return;
            }
            // Reselecting the same item neither closes the drop-down nor notifies the model.
            if (_selectedActivity is not null && _selectedActivity.Equals(value))
            {
                return;
            }
            IsSwitchActivityDropDownOpen = false;
            this.RaiseAndSetIfChanged(ref _selectedActivity, value);

            // The model's activity stream feeds back into this setter; the equality check above
            // stops the round trip when it resolves to the same item.
            _sportActivityModel.SetCurrentActivity(value.Activity.Activity);
        }
    }

    private bool _hasSportAssociated;

    public bool HasSportAssociated
    {
        get => _hasSportAssociated;
        set => this.RaiseAndSetIfChanged(ref _hasSportAssociated, value);
    }

    public ISelectActivityItemVM SelectedSportActivity
    {
        get => _selectedSportActivity;
        set
        {
            // The own field is set and the other selector cleared even if SelectedActivity
            // rejected the value.
            SelectedActivity = value;
            this.RaiseAndSetIfChanged(ref _selectedSportActivity, value);
            this.RaiseAndSetIfChanged(ref _selectedGeneralActivity, null, nameof(SelectedGeneralActivity));
        }
    }

    public ISelectActivityItemVM SelectedGeneralActivity
    {
        get => _selectedGeneralActivity;
        set
        {
            SelectedActivity = value;
            this.RaiseAndSetIfChanged(ref _selectedGeneralActivity, value);
            this.RaiseAndSetIfChanged(ref _selectedSportActivity, null, nameof(SelectedSportActivity));
        }
    }

    public string? SearchText
    {
        get => _searchText;
        set
        {
            this.RaiseAndSetIfChanged(ref _searchText, value);
            // The new predicate ignores case and passes items with a null Activity, and
            // ClearAndReplace re-evaluates all three lists against it.
            _filterSubject.OnNext(v => v.Activity is null || v.Activity.Description.Contains(value ?? "", StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// Starts with an empty handler, so raising it never fails for want of subscribers.
    /// </summary>
    public event Action NextViewRequested = () => { };

    public ICommand NextViewCommand
    {
        // Created on first access and reused afterwards.
        get { return _nextViewCommand ??= new DelegateCommand(() => NextViewRequested?.Invoke()); }
    }

    private bool _filterFavorite;
    private ISelectActivityItemVM _selectedGeneralActivity;
    private ISelectActivityItemVM _selectedSportActivity;

    public bool FilterFavorite
    {
        get => _filterFavorite;
        set => this.RaiseAndSetIfChanged(ref _filterFavorite, value);
    }

    public void Dispose()
    {
        // Repeated calls do nothing after the first.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _activities.Dispose();
            _filterSubject.Dispose();
            _cds?.Dispose();
            _helpCheckedObs?.Dispose();
        }
        finally
        {
            // Set in finally, so a dispose that throws still marks the instance as disposed.
            _isDisposed = true;
        }
    }
}
