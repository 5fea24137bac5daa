/*
 * Builds the list of activities a user can pick from, using the licensed activities and the
 * selected sensor plate version, and shows it in three bound collections: general, sport, and all.
 * SetLicensedActivities rebuilds the item view models and replaces the contents of `_activities`.
 * Three DynamicData pipelines on the UI dispatcher then filter that list by category, favourites
 * and the shared search predicate in `_filterSubject`. A selection flows through SelectedActivity
 * into the sport activity model, and that model's Activity stream sets the selection in return. A
 * further pipeline watches every item's help toggle and unchecks the others when one is checked.
 * Subscriptions live in `_cds` and are released in Dispose.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.Collect.Core;
using MelraLin.Collect.Core.SensorPlate.Versions;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using ReactiveUI;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Entities.Activities;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using System.ComponentModel;
using TelnoRen.ViewModel.Interfaces.Assessment;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Assessment
{
    public class SelectActivityVM : ReactiveObject, ISelectActivityVM
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly ISportActivityModel _sportActivityModel;
        /// <summary>
        /// Holds the pipeline subscriptions so that Dispose can release them together.
        /// </summary>
        private readonly DisposableGroup _cds = new();
        private bool _isDisposed;

        private readonly ISystemStateModel _systemStateModel;
        private readonly ILicensedProductModel _licensedProductModel;

        private ISelectActivityItemVM _selectedActivity = null!;

        private readonly ReadOnlyObservableCollection<ISelectActivityItemVM> _generalActivities;
        private readonly ReadOnlyObservableCollection<ISelectActivityItemVM> _sportActivities;
        private readonly ReadOnlyObservableCollection<ISelectActivityItemVM> _allActivities;

        private string? _searchText;
        /// <summary>
        /// Starts with FilterActivities as its predicate. Each SearchText change pushes a
        /// replacement predicate, and all three pipelines re-filter when it arrives.
        /// </summary>
        private readonly BehaviorSubject<Func<ISelectActivityItemVM, bool>> _filterSubject;
        private readonly SourceList<ISelectActivityItemVM> _activities = new();


        public SelectActivityVM(IUnitOfWork unitOfWork,
            ISportActivityModel sportActivityModel,
            ISystemStateModel systemStateModel,
            ILicensedProductModel licensedProductModel,
            ISensorPlateVersionModel sensorPlateVersionModel,
            ISchedulers schedulers)
        {
            ArgumentNullException.ThrowIfNull(sportActivityModel);
            ArgumentNullException.ThrowIfNull(systemStateModel);
            ArgumentNullException.ThrowIfNull(licensedProductModel);
            ArgumentNullException.ThrowIfNull(sensorPlateVersionModel);
            ArgumentNullException.ThrowIfNull(schedulers);

            _unitOfWork = unitOfWork;
            _sportActivityModel = sportActivityModel;
            _systemStateModel = systemStateModel;
            _licensedProductModel = licensedProductModel;

            _filterSubject =
                new BehaviorSubject<Func<ISelectActivityItemVM, bool>>(item => FilterActivities(item));
            _filterSubject.AddTo(_cds);

            _activities.Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Filter(item => item.Activity is { SportRelatedActivity: false } && item.IsEnabled)
                .Filter(_filterSubject)
                .Bind(out _generalActivities)
                .Subscribe()
                .AddTo(_cds);

            _activities.Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .Filter(item => item.Activity is { SportRelatedActivity: true } && item.IsEnabled)
                .Filter(_filterSubject)
                .Bind(out _sportActivities)
                // Through the setter, so the view's sport list follows the flag.
                .Do(_ => HasSportAssociated = _sportActivities.Count > 0)
                .Subscribe()
                .AddTo(_cds);

            // Turns the FilterFavorite value into a predicate, so toggling the flag re-filters
            // AllActivities without rebuilding the list.
            var filterPredicateObs = this
                                     .WhenValueChanged(vm => vm.FilterFavorite)
                                     .Select(CreatePredicate);

            _activities.Connect()
                       .ObserveOn(schedulers.UiDispatcher)

                       .Filter(filterPredicateObs)
                       .Filter(_filterSubject)
                       .Sort(SortExpressionComparer<ISelectActivityItemVM>
                              .Ascending(v => v.ShowExtraInfo)
                              .ThenByAscending(v => v.Activity?.Description))
                       .Bind(out _allActivities)
                       .Do(_ => this.RaisePropertyChanged(nameof(SelectedActivityInList)))
                       .Subscribe()
                       .AddTo(_cds);

            // CombineLatest first emits once both sources have produced a value. After that, a
            // change to either the licensed set or the plate version rebuilds the whole list.
            Observable
                .CombineLatest(
                    _sportActivityModel.LicensedActivities.Connect().ToCollection(),
                    sensorPlateVersionModel.SelectedSensorPlateVersion,
                    (licensedActivities, sensorPlateVersion) => (licensedActivities, sensorPlateVersion)
                )
                .Subscribe(v => SetLicensedActivities(v.licensedActivities, v.sensorPlateVersion))
                .AddTo(_cds);


            _sportActivityModel.Activity
                .Subscribe(activity =>
                {
                    // Matches on the activity enum value rather than on the item instance. The
                    // rebuilt items are new objects, so instance equality would not find them.
                    var matchingActivity = _licensedActivities.FirstOrDefault(s => s.Activity is not null && s.Activity.Activity == activity);
                    var firstActivityInList = _licensedActivities.First();

                    // Unknown is treated as "no activity yet", so falling back to the first entry
                    // does not log a warning.
                    if (matchingActivity == null && activity != ActivityEnum.Unknown)
                    {
                        Log.VM.Warn($"Did not find the activity '{activity}' in our list of activities, defaulting to first activity '{firstActivityInList.Activity}'");
                    }

                    SelectedActivity = matchingActivity ?? firstActivityInList;
                })
                .AddTo(_cds);

            // Every change to the list hands the full collection to GetIsCheckedHelpButtonObs,
            // which resubscribes to the help toggles of the current items.
            _activities.Connect()
                .ObserveOn(schedulers.UiDispatcher)
                .ToCollection()
                .SubCatchLog(GetIsCheckedHelpButtonObs)
                .AddTo(_cds);
        }

        /// <summary>
        /// With false, every item passes. With true, only items whose IsFavorite is set pass.
        /// </summary>
        private Func<ISelectActivityItemVM, bool> CreatePredicate(bool showOnlyFavorites)
        {
            return activity =>
            {
                return !showOnlyFavorites || activity.IsFavorite;
            };
        }

        /// <summary>
        /// The extra-info item always passes. Other items pass when their description contains
        /// SearchText, using the default case-sensitive Contains. A null SearchText becomes "",
        /// which every description contains.
        /// </summary>
        private bool FilterActivities(ISelectActivityItemVM arg)
        {
            if (arg.ShowExtraInfo)
                return true;
            return arg.Activity!.Description.Contains(SearchText ?? "");
        }

        /// <summary>
        /// Runs when one item's IsHelpButtonChecked changes. If that item was unchecked, the
        /// overall status goes false. Otherwise every other item is unchecked and the checked item
        /// is recorded in HelpActivityToggled.
        /// </summary>
        private void UpdateIsHelpButtonChecked((PropertyValue<ISelectActivityItemVM, bool> sender, IReadOnlyCollection<ISelectActivityItemVM> activities) result)
        {
            if (!result.sender.Sender.IsHelpButtonChecked)
            {
                HelpButtonCheckedStatus = false;
                return;
            }
            foreach (var activity in result.activities)
            {
                if (!activity.Equals(result.sender.Sender))
                    activity.IsHelpButtonChecked = false;
                HelpActivityToggled = result.sender.Sender;
                HelpButtonCheckedStatus = result.sender.Sender.IsHelpButtonChecked;
            }
        }

        /// <summary>
        /// Kept outside `_cds` because it is replaced each time the list changes, and the previous
        /// subscription has to be disposed first.
        /// </summary>
        private IDisposable? _helpCheckedObs;
        private void GetIsCheckedHelpButtonObs(IReadOnlyCollection<ISelectActivityItemVM> list)
        {
            // Dropping the old subscription stops items from an earlier list, which are now
            // discarded, from driving the help state.
            _helpCheckedObs?.Dispose();
            _helpCheckedObs = list.Select(selectActivityItemVM => selectActivityItemVM
                                                .WhenPropertyChanged(vm => vm.IsHelpButtonChecked)).Merge()
                                  .SubCatchLog(vm => UpdateIsHelpButtonChecked((vm, list)));
        }

        public ReadOnlyObservableCollection<ISelectActivityItemVM> GeneralActivities => _generalActivities;
        public ReadOnlyObservableCollection<ISelectActivityItemVM> SportActivities => _sportActivities;
        public ReadOnlyObservableCollection<ISelectActivityItemVM> AllActivities => _allActivities;

        private bool _helpButtonCheckedStatus;
        public bool HelpButtonCheckedStatus
        {
            get => _helpButtonCheckedStatus;
            set => this.RaiseAndSetIfChanged(ref _helpButtonCheckedStatus, value);
        }

        private ISelectActivityItemVM _helpActivityToggled = null!;
        public ISelectActivityItemVM HelpActivityToggled
        {
            get => _helpActivityToggled;
            set => this.RaiseAndSetIfChanged(ref _helpActivityToggled, value);
        }
     
        /// <summary>
        /// Plain copy of the items from the last rebuild. The Activity subscription in the
        /// constructor searches it by enum value.
        /// </summary>
        private readonly List<ISelectActivityItemVM> _licensedActivities = new();
        /// <summary>
        /// The localized tooltip is resolved once for the type and shared by every unsupported
        /// item.
        /// </summary>
        private static readonly string UnsupportedActivityToolTip = Model.Interfaces.Platform.Loc.Service.GetString("Assessment.Tooltip.UnsupportedActivity");

        /// <summary>
        /// An empty activity set returns at once and leaves the previous items in place. Example:
        /// with a null plate version every licensed activity is supported. If the plate lists
        /// activity X as unsupported, the item for X gets isSupported false and this tooltip.
        /// </summary>
        private void SetLicensedActivities(IReadOnlyCollection<ActivityEnum> activityEnums, ISensorPlateVersion? sensorPlateVersion)
        {
            if (activityEnums.IsEmpty())
                return;

            // Only used in memory, so not reading from you work, but a new instance. And because we are reading from disk which is slower, we do it before we clear the list.
            var favorites = _unitOfWork.DoReadOnly(db => db.GetFavoriteActivities());

            _licensedActivities.Clear();

            // Iterates the ActivityDescription catalogue, so the item order follows the catalogue
            // rather than the order of activityEnums.
            foreach (var (_, description) in ActivityDescription.Activities)
            {
                if (activityEnums.Contains(description.Activity))
                {
                    var isSupported = sensorPlateVersion == null || !sensorPlateVersion.UnsupportedActivities.Contains(description.Activity);
                    var isFavorite = favorites.Any(f => f.Activity == description.Activity);

                    _licensedActivities.Add(
                        new SelectActivityItemVM(description, isFavorite, isSupported, UnsupportedActivityToolTip, _unitOfWork));
                }
            }

            // Promote MC in SC
            if (_licensedProductModel.Features.Branding.PromoteMCInSC.Latest().FirstOrDefault())
            {
                var addedActivity = false;
                foreach (var (_, description) in ActivityDescription.Activities
                                                                    .Where(w => w.Value.Features.HasFlag(ActivityFeatureEnum.Collect | ActivityFeatureEnum.Viewer)))
                {
                    if (!activityEnums.Contains(description.Activity))
                    {
                        _licensedActivities.Add(new SelectActivityItemVM(description, false, false, "", _unitOfWork));
                        addedActivity = true;
                    }
                }

                // The extra-info marker is appended only when at least one unlicensed activity was
                // added.
                if (addedActivity)
                    _licensedActivities.Add(new SelectActivityItemVM(true));
            }

            // Clearing and re-adding inside one Edit batch means each pipeline receives a single
            // change set instead of an empty intermediate list.
            _activities.Edit(activities =>
            {
                activities.Clear();
                activities.AddRange(_licensedActivities);
            });

            // if we are assessing don't change the activity
            if (_systemStateModel.SystemState == SystemStateEnum.Assessing)
                return;

            // If none of the licensed enums appears in the catalogue, FirstOrDefault returns null.
            // The SelectedActivity setter ignores null, so the current selection stays.
            SelectedActivity = _licensedActivities.FirstOrDefault()!;
        }

        private bool _isSwitchActivityDropDownOpen;
        public bool IsSwitchActivityDropDownOpen
        {
            get => _isSwitchActivityDropDownOpen;
            set => this.RaiseAndSetIfChanged(ref _isSwitchActivityDropDownOpen, value);
        }

        /// <summary>
        /// The setter ignores null, the extra-info item, and a value equal to the current one. If
        /// the model later reports the same activity through its Activity stream, the equality
        /// check turns the repeated set into a no-op. A real change closes the drop-down, raises
        /// both selection properties, and passes the enum value to the model.
        /// </summary>
        public ISelectActivityItemVM SelectedActivity
        {
            get => _selectedActivity!;
            set
            {
                if (value is null)
                    return;
                if (value.ShowExtraInfo)
                    return;
                if (_selectedActivity is not null && _selectedActivity.Equals(value)) return;
                
                IsSwitchActivityDropDownOpen = false;
                this.RaiseAndSetIfChanged(ref _selectedActivity, value);
                this.RaisePropertyChanged(nameof(SelectedActivityInList));
                _sportActivityModel.SetCurrentActivity(value.Activity!.Activity);
            }
        }
        /// <summary>
        /// Returns the entry in AllActivities that equals the selection, or null when the current
        /// filters hide it. This lets the list show no highlight rather than an item it does not
        /// contain.
        /// </summary>
        public ISelectActivityItemVM? SelectedActivityInList
        {
            get => _selectedActivity != null
                ? _allActivities.FirstOrDefault(a => a.Equals(_selectedActivity))
                : null;
            set
            {
                if (value != null)
                    SelectedActivity = value;
            }
        }

        private bool _hasSportAssociated;
        public bool HasSportAssociated
        {
            get => _hasSportAssociated;
            set => this.RaiseAndSetIfChanged(ref _hasSportAssociated, value);
        }

        private ISelectActivityItemVM? _selectedGeneralActivity;
        private ISelectActivityItemVM? _selectedSportActivity;

        /// <summary>
        /// Routes the choice through SelectedActivity first, then stores it and clears the
        /// general-list selection, so only one of the two lists keeps a selected item.
        /// </summary>
        public ISelectActivityItemVM? SelectedSportActivity
        {
            get => _selectedSportActivity;
            set
            {
                SelectedActivity = value!;
                this.RaiseAndSetIfChanged(ref _selectedSportActivity, value);
                this.RaiseAndSetIfChanged(ref _selectedGeneralActivity, null, nameof(SelectedSportActivity));
            }
        }

        /// <summary>
        /// Mirror of SelectedSportActivity: it sets the shared selection and clears the sport-list
        /// selection.
        /// </summary>
        public ISelectActivityItemVM? SelectedGeneralActivity
        {
            get => _selectedGeneralActivity;
            set
            {
                SelectedActivity = value!;
                this.RaiseAndSetIfChanged(ref _selectedGeneralActivity, value);
                this.RaiseAndSetIfChanged(ref _selectedSportActivity, null, nameof(SelectedGeneralActivity));
            }
        }

        /// <summary>
        /// Starts with an empty handler, so invoking the event with no subscribers does nothing.
        /// </summary>
        public event Action NextViewRequested = () => { };

        private ICommand? _nextViewCommand;

        /// <summary>
        /// The command is created on the first read, and every later read returns the same
        /// instance.
        /// </summary>
        public ICommand NextViewCommand
        {
            get
            {
                if (_nextViewCommand is null)
                {
                    _nextViewCommand = ReactiveCommand.Create(() =>
                    {
                        NextViewRequested?.Invoke();
                    });
                }

                return _nextViewCommand;
            }
        }

        /// <summary>
        /// Each assignment pushes a new predicate. Items without an Activity always pass, and
        /// others need a case-insensitive substring match. Example: "run" keeps an activity
        /// described as "Running".
        /// </summary>
        public string? SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                _filterSubject.OnNext(v =>
                                          v.Activity == null || v.Activity.Description.Contains(value!,
                                              StringComparison.OrdinalIgnoreCase));
            }
        }

        private bool _filterFavorite;
        public bool FilterFavorite
        {
            get => _filterFavorite;
            set => this.RaiseAndSetIfChanged(ref _filterFavorite, value);
        }

        /// <summary>
        /// Returns at once on repeat calls. The flag is set in finally, so it is recorded even when
        /// one of the disposals throws.
        /// </summary>
        public void Dispose()
        {

            if (_isDisposed) return;
            try
            {
                _activities.Dispose();
                _filterSubject.Dispose();
                _cds?.Dispose();
                _helpCheckedObs?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }
    }
}
