/*
 * Backs a WPF screen that lists students and groups and lets the user search, sort, select, edit
 * and delete them, while tracking a licensed user limit. The constructor wires DynamicData
 * pipelines from the students-and-groups model onto the UI dispatcher, binding two read-only
 * collections. Each pipeline turns entities into view models, filters them by text and sorts them
 * with a swappable comparer. SearchText and ShowImportToolbar re-run the filter by pushing to a
 * replay subject, and a change of the model's sort setting swaps the comparer. A deletion first
 * sends a confirmation dialog over the default messenger; the dialog's callback runs the deletion
 * as a please-wait job and then clears the search and the selection.
 */
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Users;
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Users;

/// <summary>
/// Selection is held in three linked properties. SelectedItem is the single current item.
/// SelectedStudent and SelectedGroup each clear the other and forward to SelectedItem. Setting
/// SelectedItem to null clears both of them.
/// </summary>
public sealed class SelectStudentOrGroupVM : ReactiveObject, ISelectStudentOrGroupVM, IDisposable
{
    /// <summary>
    /// Loads the student in one read-only repository call and walks the student's groups. The first
    /// group with at most one member makes the result fail, carrying the student's full name and
    /// that group's name; otherwise the result is (true, null, null). Example: a student in group A
    /// with 3 members and group B with 1 member yields (false, student name, "B").
    /// </summary>
    private static Task<(bool ok, string? studentName, string? groupName)> CanStudentLeaveAllHisGroupsAsync(IDbRepository repository, int studentId)
    {
        return repository.DoReadOnlyAsync((IDbContext db) =>
        {
            var student = db.GetStudent(studentId);

            foreach (var studentGroup in student.Groups)
            {
                if (studentGroup.Students.Count <= 1)
                    return (false, (string?)student.FullName, (string?)studentGroup.Name); // Is this the only student in the group, then it will be empty
            }

            return (true, (string?)null, (string?)null);
        });
    }

    /// <summary>
    /// Public and static, so it needs no instance. It returns false after telling the user why
    /// through a one-button dialog, and true when the student can leave all groups.
    /// DeleteStudentOrGroupAsync calls it again right before a student is removed.
    /// </summary>
    public static async Task<bool> CanDeleteStudentAsync(IDbRepository repository, int studentId)
    {
        // A local constant, so the dialog branch below runs every time the check fails.
        const bool showDialog = true;

        var (ok, studentName, groupName) = await CanStudentLeaveAllHisGroupsAsync(repository, studentId);

        if (!ok)
        {
            if (showDialog)
            {
                // The null-forgiving operators rely on the helper returning both names whenever ok
                // is false.
                var message = new TelnoRenQuestionDialogMessage(
                    "Cannot delete user",
                    $"Cannot delete {studentName!} as that would leave {groupName!} empty",
                    MessageBoxButton.OK,
                    responseCallback: new NotificationMessageAction<MessageBoxResult>(string.Empty, static (_) => { /* intension: no callback */ }));

                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message);
            }

            return false;
        }

        return true;
    }
    

    /// <summary>
    /// Collects the constructor's subscriptions so that Dispose tears them down together.
    /// </summary>
    private readonly DisposableGroup _cds = new DisposableGroup();
    private readonly IWorkModel _workModel;
    private readonly IDbRepository _repository;
    private readonly ILicensedProductModel _productModel;
    private readonly IPleaseWaitModel _pleaseWaitModel;
    private readonly GeneralSettings _generalSettings;
    private readonly IToastVM _toastVM;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;

    /// <summary>
    /// Starts as null; the constructor's assignment of the empty string therefore counts as a
    /// change.
    /// </summary>
    private string _searchText;
    private IStudentOrGroupVM? _selectedItem;
    private ISportDescriptionVM? _selectedSport;

    private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
    private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedDownloadableContents;
    /// <summary>
    /// With a replay size of one, a subscriber that arrives after a push still receives the latest
    /// reapply signal.
    /// </summary>
    private readonly ReplaySubject<Unit> _filterReapplySubject = new(1);
    private readonly ReplaySubject<Unit> _filterReapplyOnlyStudents = new(1);
    /// <summary>
    /// Holds the single predicate shared by both list pipelines. It is created once from
    /// FilterByText and is never replaced here, so re-filtering goes through _filterReapplySubject.
    /// The predicate reads SearchText and ShowImportToolbar live each time it runs.
    /// </summary>
    private readonly BehaviorSubject<Func<IStudentOrGroupVM, bool>> _filterByText;

    private bool _showHandicapInformation;
    private bool _showHandednessInformation;
    private bool _showSkiJumpInformation;

    /// <summary>
    /// Taken only by GetStudentVm and GetGroupVm around their scans of the bound collection.
    /// </summary>
    private readonly object _syncRoot = new();
    /// <summary>
    /// Carries the current comparer; each new StudentOrGroupComparer pushed here makes both Sort
    /// stages re-sort.
    /// </summary>
    private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
    /// <summary>
    /// Backs the SelectedSorting getter with the model's latest sort setting.
    /// </summary>
    private readonly ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
    private readonly ICommand _deleteStudentGroupCommand;

    private bool _showSkiJumpBranding;
    private bool _showGenericBranding;
    private bool _sportSelectorIsEnabled;

    /// <summary>
    /// Each of these Fody-generated properties is fed by a ToPropertyEx call in the constructor.
    /// Until its source emits, it reads the type's default of false, 0 or null.
    /// </summary>
    [ObservableAsProperty] public bool SupportCreateGroup { get; }
    /// <summary>
    /// Fed by the license feature, unlike MaxUsers, which comes from the users flags model; only
    /// ChooseNewStudentOrGroupViewCommand reads it.
    /// </summary>
    [ObservableAsProperty] private int MaxNumberOfUsers { get; }
    [ObservableAsProperty] public string? CurrentUsers { get; }
    [ObservableAsProperty] public bool HasMaxUsersDefined { get; }
    [ObservableAsProperty] public bool HasMaxUsersReached { get; }
    [ObservableAsProperty] public int MaxUsers { get; }
    [ObservableAsProperty] public int CurrentNumberOfUsers { get; }
    [ObservableAsProperty] public bool IsStudentOrGroupSelected { get; }

    /// <summary>
    /// Initialised with empty handlers, so raising these events with no subscribers does nothing.
    /// </summary>
    public event Action NextViewRequested = () => { };
    public event Action SaveRequested = () => { };
    public event Action SaveAndOpenRequested = () => { };
    public event Action ChooseNewStudentOrGroupViewRequested = () => { };
    public event Action<CreateOrEditStudentMessage> EditStudentViewRequested = (_) => { };
    public event Action<CreateOrEditGroupMessage> EditGroupViewRequested = (_) => { };

    private ICommand? _chooseNewStudentOrGroupViewCommand;
    private ICommand? _editStudentOrGroupViewCommand;
    private ICommand? _nextViewCommand;
    private ICommand? _saveCommand;
    private ICommand? _saveAndOpenCommand;
    private IStudentOrGroupVM? _selectedGroup;
    private IStudentOrGroupVM? _selectedStudent;
    private bool _showNextViewToolbar;
    private bool _showImportToolbar;

    /// <summary>
    /// Built once per instance from SportDescription.Sports and ordered by description.
    /// SelectedSport is looked up in this list by sport value, so it stays null for a sport without
    /// an entry.
    /// </summary>
    public List<ISportDescriptionVM> Sports { get; } = SportDescription.Sports
        .OrderBy(s => s.Description)
        .Select(v => (ISportDescriptionVM)new SportDescriptionVM(v))
        .ToList();

    public SelectStudentOrGroupVM(
        IWorkModel workModel,
        IDbRepository repository, 
        ILicensedProductModel productModel,
        ISportActivityModel sportActivityModel,
        IPleaseWaitModel pleaseWaitModel,
        IStudentsAndGroupsModel studentsAndGroupsModel,
        GeneralSettings generalSettings,
        ISelectActivityVM selectActivityVM,
        IUsersFlagsModel usersFlagsModel,
        ISchedulers schedulers,
        IToastVM toastVM)
    {
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _productModel = productModel;
        _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
        _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
        _studentsAndGroupsModel = studentsAndGroupsModel;
        // Passed as a method group, so the predicate evaluates the current property values on each
        // call rather than values captured here.
        _filterByText = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterByText);
        SelectActivity = selectActivityVM;

        // Every successful deletion raises this event, and the handler turns it into a toast.
        StudentOrGroupDeleted += OnStudentOrGroupDeleted;
        // Seeded with a comparer for the current sort setting, so the Sort stages have one before
        // any change arrives.
        _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));

        // This subscription and the next both watch SelectedSorting. This one rebuilds the
        // comparer for the lists; the next one feeds the SelectedSorting getter.
        _studentsAndGroupsModel.WhenPropertyChanged(vm => vm.SelectedSorting)
            .Subscribe(value =>
            {
                _sortObservable.OnNext(new StudentOrGroupComparer(value.Value));
            })
            .AddTo(_cds);

        // On an error the sequence logs it and completes empty, so the property keeps its last
        // value instead of rethrowing.
        _studentsAndGroupsModel.WhenAnyValue(model => model.SelectedSorting)
            .Catch<StudentOrGroupSortSettings, Exception>(e =>
            {
                Log.VM.Error(e, "Error when determining the selected sorting");
                return Observable.Empty<StudentOrGroupSortSettings>();
            })
            .ToProperty(this, vm => vm.SelectedSorting, out _selectedSorting)
            .AddTo(_cds);

        // A limit of int.MaxValue is treated as no limit; any other value counts as a defined
        // maximum.
        usersFlagsModel.MaxUsers
            .Select(maxUsers => maxUsers != int.MaxValue)
            .ToPropertyEx(this, vm => vm.HasMaxUsersDefined)
            .AddTo(_cds);
        
        _studentsAndGroupsModel.RegularStudents
            .CountChanged
            .ToPropertyEx(this, vm=> vm.CurrentNumberOfUsers)
            .AddTo(_cds);

        // CombineLatest waits until both the limit and the count have emitted. Example: a limit of
        // 5 with 5 regular students gives true, and 4 students gives false. A limit of
        // int.MaxValue always gives false.
        usersFlagsModel.MaxUsers.CombineLatest(_studentsAndGroupsModel.RegularStudents.CountChanged)
            .Select(s => s.Item1 != int.MaxValue && s.Item2 >= s.Item1)
            .ToPropertyEx(this, vm=> vm.HasMaxUsersReached)
            .AddTo(_cds);

        usersFlagsModel.MaxUsers
            .ToPropertyEx(this, vm=> vm.MaxUsers)
            .AddTo(_cds);

        // Example: a limit of 10 with 3 regular students yields "(3/10)". With no limit the text
        // is empty.
        usersFlagsModel.MaxUsers.CombineLatest(_studentsAndGroupsModel.RegularStudents.CountChanged)
            .Select(s => s.Item1 != int.MaxValue ? $"({s.Item2}/{s.Item1})" : "")
            .ToPropertyEx(this, vm=> vm.CurrentUsers)
            .AddTo(_cds);

        this.WhenAnyValue(vm => vm.SelectedItem)
            .Select(item => item != null)
            .ToPropertyEx(this, vm => vm.IsStudentOrGroupSelected)
            .AddTo(_cds);

        // Main list. Each database entity becomes a view model, and items failing the text
        // predicate are dropped; the predicate is re-evaluated whenever _filterReapplySubject
        // fires. The survivors are sorted with the latest comparer, and with resetThreshold 100,
        // large change batches are sent as a reset. Binding happens on the UI dispatcher, and
        // DisposeMany disposes view models as they leave the list.
        studentsAndGroupsModel.RegularStudentsAndGroups.Connect()
            .Transform(CreateViewModel)
            .Filter(_filterByText, _filterReapplySubject)
            .Sort(_sortObservable, resetThreshold: 100)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _sortedStudentsAndGroups)
            .DisposeMany()
            .Subscribe()
            .AddTo(_cds);

        // When the bound list holds exactly one entry, that entry is selected through
        // SelectedStudent, which also sets SelectedItem. This applies to a lone group too. Zero or
        // several entries leave the selection unchanged.
        _sortedStudentsAndGroups.ToObservableChangeSet()
            .ToCollection()
            .ObserveOn(schedulers.UiDispatcher)
            .Subscribe(studentsAndGroups =>
            {
                if (studentsAndGroups.Count == 1)
                {
                    SelectedStudent = studentsAndGroups.First();
                }
            })
            .AddTo(_cds);

        // Same chain for downloadable students. It shares the predicate, reapply signal and
        // comparer, so the search text, the import state and the sort order affect both lists.
        studentsAndGroupsModel.DownloadableStudents.Connect()
            .Transform(CreateViewModel)
            .Filter(_filterByText, _filterReapplySubject)
            .Sort(_sortObservable, resetThreshold: 100)
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _sortedDownloadableContents)
            .DisposeMany()
            .Subscribe()
            .AddTo(_cds);

        // Active only after the license reports that user selection is skipped. For each later
        // student change set, the first change is used unless it is a removal; after a removal,
        // the first entry of StudentsAndGroups is used instead. A non-null result becomes
        // SelectedItem as a freshly created view model, a separate instance from the one in the
        // bound list.
        productModel.Features.Licenses.SkipUserSelection.Where(startCapturing => startCapturing)
            .CombineLatest(studentsAndGroupsModel.Students.Connect(), (_, students) => students is null || students.FirstOrDefault().Reason != ChangeReason.Remove ? (IDatabaseEntity?)students?.FirstOrDefault().Current : studentsAndGroupsModel.StudentsAndGroups.Items.FirstOrDefault())
            .Subscribe(student =>
            {
                if (student is null)
                    return;
                SelectedItem = CreateViewModel(student);
            })
            .AddTo(_cds);

        // Because _searchText starts as null, this counts as a change and pushes the first filter
        // reapply.
        SearchText = String.Empty;

        sportActivityModel.Sport.Subscribe(v =>
        {
            SelectedSport =
                Sports.FirstOrDefault(s => s.Sport == v);
        }).AddTo(_cds);

        // The visibility flags are recomputed only for a non-null selection; clearing SelectedItem
        // leaves the previous flags in place.
        this.WhenAnyValue(vm => vm.SelectedItem)
            .Subscribe((v) =>
            {
                if (v == null)
                    return;

                // Handicap is shown only for golf students, and handedness for golf or baseball
                // students. Ski-jump details appear only for ski-jump students, and a group turns
                // all three off.
                ShowHandicapInformation = v.IsStudent && v.IsGolfRelated;
                ShowHandednessInformation = v.IsStudent && (v.IsGolfRelated || v.IsBaseballRelated);
                ShowSkiJumpInformation = v.IsStudent && v.IsSkiJumpRelated;
            })
            .AddTo(_cds);

        // The command can execute only while SelectedItem is non-null; DeleteStudentGroupAsync
        // checks for null again before routing.
        _deleteStudentGroupCommand = ReactiveCommand.CreateFromTask(
            _ => DeleteStudentGroupAsync(),
            this.WhenAnyValue(v => v.SelectedItem).Select(vm => vm != null));
        
        // Exactly one of the two branding flags is true after each sport value, decided by whether
        // the sport is ski jumping.
        sportActivityModel.Sport.Subscribe(s =>
        {
            if (s == SportEnum.SkiJump)
            {
                ShowSkiJumpBranding = true;
                ShowGenericBranding = false;
            }
            else
            {
                ShowSkiJumpBranding = false;
                ShowGenericBranding = true;
            }
        }).AddTo(_cds);

        _sportSelectorIsEnabled = false;

        // SupportCreateGroup follows the licensed group-creation feature, and MaxNumberOfUsers
        // follows the license's user limit.
        productModel.Features.Users.GroupsCreation
            .ToPropertyEx(this, vm => vm.SupportCreateGroup);

        productModel.Features.Users.MaxUsers
            .ToPropertyEx(this, vm => vm.MaxNumberOfUsers);
    }

    /// <summary>
    /// Reads come from the helper fed by the model, while writes go straight to the model. A new
    /// value shows up here only after the model raises its change.
    /// </summary>
    public StudentOrGroupSortSettings SelectedSorting
    {
        get => _selectedSorting.Value;
        set => _studentsAndGroupsModel.SelectedSorting = value;
    }

    public List<StudentOrGroupSortSettings> SortOptions => _studentsAndGroupsModel.SortOptions;

    /// <summary>
    /// A student maps directly. For a group, the members are loaded with a synchronous read-only
    /// repository call inside the pipeline transform, so each group added costs one database read.
    /// Any other entity type throws ArgumentException.
    /// </summary>
    private IStudentOrGroupVM CreateViewModel(IDatabaseEntity arg)
    {
        if (arg is IStudentInfo studentInfo)
        {
            return new StudentOrGroupVM(studentInfo, _generalSettings);
        }

        if (arg is IStudentGroupInfo studentGroup)
        {
            var list = _repository.DoReadOnly(db => db.GetStudentsInGroup(studentGroup.id).ToList<IStudentInfo>());
            return new StudentOrGroupVM(studentGroup, list, _generalSettings);
        }

        throw new ArgumentException("Not a valid type");
    }

    /// <summary>
    /// While the import toolbar is shown, nothing passes, so both bound lists are empty. Otherwise
    /// the item must match SearchText through SearchFilters.
    /// </summary>
    private bool FilterByText(IStudentOrGroupVM studentOrGroup)
    {
        return !ShowImportToolbar && SearchFilters.SearchMatchesPartOfName(SearchText, studentOrGroup);
    }

    /// <summary>
    /// Searches the sorted, filtered collection, so a student that is hidden by the current search
    /// returns null just like an unknown ID.
    /// </summary>
    public IStudentOrGroupVM? GetStudentVm(int studentId)
    {
        lock (_syncRoot)
        {
            return SortedStudentsAndGroups.FirstOrDefault(vm => vm.StudentID == studentId);
        }
    }

    /// <summary>
    /// Same lookup by group ID, with the same filtering caveat.
    /// </summary>
    public IStudentOrGroupVM? GetGroupVm(int groupId)
    {
        lock (_syncRoot)
        {
            return SortedStudentsAndGroups.FirstOrDefault(vm => vm.GroupID == groupId);
        }
    }

    /// <summary>
    /// The flag comes from DeleteStudentOrGroupAsync: true for a student and false for a group.
    /// </summary>
    private void OnStudentOrGroupDeleted(bool isStudent)
    {
        var text = isStudent ? "User" : "Group";
        _toastVM.ShowToast(text + " deleted successfully");
    }

    public ISportDescriptionVM? SelectedSport
    {
        get => _selectedSport;
        set => this.RaiseAndSetIfChanged(ref _selectedSport, value);
    }

    public bool ShowSkiJumpInformation
    {
        get => _showSkiJumpInformation;
        private set => this.RaiseAndSetIfChanged(ref _showSkiJumpInformation, value);
    }

    public ISelectActivityVM SelectActivity { get; }

    public bool ShowHandicapInformation
    {
        get => _showHandicapInformation;
        private set => this.RaiseAndSetIfChanged(ref _showHandicapInformation, value);
    }

    public bool ShowHandednessInformation
    {
        get => _showHandednessInformation;
        private set => this.RaiseAndSetIfChanged(ref _showHandednessInformation, value);
    }

    public bool ShowSportSelector => _sportSelectorIsEnabled;

    public bool SportSelectorIsEnabled
    {
        get => _sportSelectorIsEnabled;
        set => this.RaiseAndSetIfChanged(ref _sportSelectorIsEnabled, value);
    }

    public event Action<bool>? StudentOrGroupDeleted;
    public event Action<IStudentOrGroupVM?>? SelectedItemChanged;
    public event Action<IChooseNewStudentOrGroupVM>? ShowChooseNewStudentOrGroupDialogEvent;

    /// <summary>
    /// Each command is created lazily on first access. IsUserSelected serves as its can-execute
    /// predicate, so it runs only while a selection exists.
    /// </summary>
    public ICommand NextViewCommand =>
        _nextViewCommand ??= new DelegateCommand(() => { NextViewRequested?.Invoke(); }, IsUserSelected);

    public ICommand SaveCommand =>
        _saveCommand ??= new DelegateCommand(() => { SaveRequested?.Invoke(); }, IsUserSelected);

    public ICommand SaveAndOpenCommand => _saveAndOpenCommand ??=
        new DelegateCommand(
                             () => { SaveAndOpenRequested?.Invoke(); },
                             IsUserSelected);
    public bool ShowSkiJumpBranding
    {
        get => _showSkiJumpBranding;
        private set => this.RaiseAndSetIfChanged(ref _showSkiJumpBranding, value);
    }

    public bool ShowGenericBranding
    {
        get => _showGenericBranding;
        private set => this.RaiseAndSetIfChanged(ref _showGenericBranding, value);
    }

    /// <summary>
    /// Blocks creation when the student count has reached MaxNumberOfUsers and shows a one-button
    /// dialog instead. Example: a limit of 10 with 10 students shows the dialog and returns. Below
    /// the limit, it announces the new-user flow on the messenger and then raises
    /// ChooseNewStudentOrGroupViewRequested.
    /// </summary>
    public ICommand ChooseNewStudentOrGroupViewCommand =>
        _chooseNewStudentOrGroupViewCommand ??= new DelegateCommand(() =>
        {
            if (_studentsAndGroupsModel.Students.Count >= MaxNumberOfUsers)
            {
                // Any product other than Advanced is reported as Professional in the dialog text.
                var productText = _productModel.Product.Value == MotionCatalystLicense.LicenseProducts.Advanced
                    ? MotionCatalystLicense.LicenseProducts.Advanced.ToString().ToLower(CultureInfo.InvariantCulture)
                    : MotionCatalystLicense.LicenseProducts.Professional.ToString().ToLower(CultureInfo.InvariantCulture);
                
                var messageBox = new TelnoRenQuestionDialogMessage("Max number of users reached", $"The maximum number of users supported by your license has been reached.\nYou can upgrade your license at shop.{productText}.com", MessageBoxButton.OK,
                    linkToDefaultBrowser: true);
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(messageBox);
                return;
            }
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ChooseNewStudentOrGroupMessage());
            ChooseNewStudentOrGroupViewRequested?.Invoke();
        });

    /// <summary>
    /// SelectedItemChanged fires before the backing field changes, so handlers that read
    /// SelectedItem still see the old value. A null value first clears SelectedGroup and
    /// SelectedStudent, and only then is the field set.
    /// </summary>
    public IStudentOrGroupVM? SelectedItem
    {
        get => _selectedItem;
        set
        {
            if (_selectedItem != value)
                SelectedItemChanged?.Invoke(value);

            if (value == null)
            {
                SelectedGroup = null;
                SelectedStudent = null;
            }
            
            this.RaiseAndSetIfChanged(ref _selectedItem, value);
        }
    }

    /// <summary>
    /// A student with an ID opens the student editor and returns. A group with an ID opens the
    /// group editor with its name. Each path sends a message on the messenger and raises the
    /// matching event, and an item without the matching ID does nothing. The null selection is
    /// ruled out only by the IsUserSelected predicate.
    /// </summary>
    public ICommand EditStudentOrGroupViewCommand =>
        _editStudentOrGroupViewCommand ??= new DelegateCommand(() =>
        {
            if (SelectedItem.IsStudent)
            {
                if (SelectedItem.StudentID.HasValue)
                {
                    var data = new CreateOrEditStudentMessage(SelectedItem.StudentID.Value);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(data);
                    EditStudentViewRequested?.Invoke(data);
                    return;
                }
            }

            if (SelectedItem.IsGroup)
            {
                if (SelectedItem.GroupID.HasValue)
                {
                    var data = new CreateOrEditGroupMessage(SelectedItem.GroupID.Value, SelectedItem.Name);
                    GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(data);
                    EditGroupViewRequested?.Invoke(data);
                }
            }
        }, IsUserSelected);

    /// <summary>
    /// A non-null group clears SelectedStudent and becomes SelectedItem. The mutual clearing does
    /// not loop: clearing the other property with null skips its branch, and SelectedItem clears
    /// both only when it is given null.
    /// </summary>
    public IStudentOrGroupVM? SelectedGroup
    {
        get => _selectedGroup;
        set
        {
            if (value != null)
            {
                SelectedStudent = null;
                SelectedItem = value;
            }

            this.RaiseAndSetIfChanged(ref _selectedGroup, value);
        }
    }

    /// <summary>
    /// Mirror of SelectedGroup: a non-null student clears SelectedGroup and becomes SelectedItem.
    /// </summary>
    public IStudentOrGroupVM? SelectedStudent
    {
        set
        {
            if (value != null)
            {
                SelectedGroup = null;
                SelectedItem = value;
            }

            this.RaiseAndSetIfChanged(ref _selectedStudent, value);
        }
        get => _selectedStudent;
    }

    public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups => _sortedStudentsAndGroups;

    public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedDownloadableContents => _sortedDownloadableContents;

    /// <summary>
    /// IsSearching is raised around every assignment, even when the value is unchanged. The filter
    /// reapply is pushed only for an actual change, and the list update itself reaches the bound
    /// collections through the UI dispatcher.
    /// </summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            _workModel.IsSearching = true;
            
            if (_searchText != value)
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                _filterReapplySubject.OnNext(Unit.Default);
            }

            _workModel.IsSearching = false;
        }
    }

    public ICommand DeleteStudentGroupCommand => _deleteStudentGroupCommand;

    private bool IsUserSelected()
    {
        return _selectedItem != null;
    }

    /// <summary>
    /// The two toolbar flags are kept mutually exclusive. Turning one on turns the other off, while
    /// turning one off leaves the other as it is.
    /// </summary>
    public bool ShowNextViewToolbar
    {
        get => _showNextViewToolbar;
        set
        {
            this.RaiseAndSetIfChanged(ref _showNextViewToolbar, value);

            if (value)
                ShowImportToolbar = false;
        }
    }

    public bool ShowImportToolbar
    {
        get => _showImportToolbar;
        set
        {
            this.RaiseAndSetIfChanged(ref _showImportToolbar, value);

            // Pushes to a subject that no pipeline here subscribes to. The import state is read by
            // FilterByText, and the main list is re-filtered only by _filterReapplySubject, so that
            // subject is pushed as well.
            _filterReapplyOnlyStudents.OnNext(Unit.Default);
            _filterReapplySubject.OnNext(Unit.Default);

            // Set after the filter pushes, so the lists are already re-filtered for the import
            // state when the other toolbar is hidden.
            if (value)
                ShowNextViewToolbar = false;
        }
    }

    /// <summary>
    /// Routes on the IDs, and a student ID wins over a group ID. An item with neither throws, with
    /// its name attached to the exception data.
    /// </summary>
    private async Task DeleteStudentGroupAsync()
    {
        if (SelectedItem == null)
        {
            Log.VM.Warn("No user or group selected.");
            return;
        }

        if (SelectedItem.StudentID != null)
        {
            await DeleteStudentAsync(SelectedItem);
        }
        else if (SelectedItem.GroupID != null)
        {
            await DeleteGroupAsync(SelectedItem);
        }
        else
        {
            throw new NotImplementedException("Neither StudentID nor GroupID was set.").AddData(SelectedItem.Name, nameof(SelectedItem) + "." + nameof(SelectedItem.Name));
        }
    }

    /// <summary>
    /// Deletes nothing itself. It reads the student's recording count and sends a Yes/No dialog
    /// whose callback performs the deletion, so it returns before the user answers.
    /// </summary>
    private async Task DeleteStudentAsync(IStudentOrGroupVM studentOrGroupVm)
    {
        if (!studentOrGroupVm.StudentID.HasValue)
            return;

        // The callback captures this view model, so the deletion targets the item that was
        // selected when the dialog opened, even if the selection changes meanwhile.
        var messageAction = new NotificationMessageAction<MessageBoxResult>(string.Empty, async result => await DeleteStudentCallback(result, studentOrGroupVm));
        var takesCount = await _repository.DoReadOnlyAsync(ctx => ctx.GetTakesCountForStudent(studentOrGroupVm.StudentID!.Value));
        var message = new TelnoRenQuestionDialogMessage(
            "Delete user",
            $"Delete user {studentOrGroupVm.Name}?\nRecordings: {takesCount}",
            MessageBoxButton.YesNo,
            messageAction);

        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(message);
    }

    /// <summary>
    /// Any answer but Yes does nothing. After a deletion, clearing SearchText reapplies the filter,
    /// and clearing SelectedItem also clears SelectedStudent and SelectedGroup.
    /// </summary>
    private async Task DeleteStudentCallback(MessageBoxResult result, IStudentOrGroupVM? studentOrGroupVm)
    {
        if (studentOrGroupVm == null)
            throw new ArgumentNullException(nameof(studentOrGroupVm));

        if (result != MessageBoxResult.Yes)
            return;

        await DeleteStudentOrGroupAsync(studentOrGroupVm);

        SearchText = string.Empty;
        SelectedItem = null;
    }

    /// <summary>
    /// Sends a three-button dialog whose custom labels are passed in Yes, No and Cancel order.
    /// DeleteGroupCallback treats Yes as group plus recordings and No as group only.
    /// </summary>
    private async Task DeleteGroupAsync(IStudentOrGroupVM studentOrGroupVm)
    {
        var messageAction = new NotificationMessageAction<MessageBoxResult>(string.Empty, async result => await DeleteGroupCallback(result, studentOrGroupVm));
        // Stays 0 when the item has no group ID, and that 0 then appears in the dialog text.
        var takesCount = 0;

        if (studentOrGroupVm.GroupID != null)
            takesCount = await _repository.DoReadOnlyAsync(ctx => ctx.GetTakesCountForGroup(studentOrGroupVm.GroupID.Value));

        var message = $"Are you sure you want to delete the selected group?\r\n\r\n'Only group' will:\r\n - Delete the group\r\n - Not delete associated users and recordings\r\n\r\n'Group and recordings' will:\r\n - Delete the group\r\n - Delete {takesCount} recordings generated for the respective associated users\r\n - Not delete associated users";
        var dialogMessage = new TelnoRenQuestionDialogMessage(
            "Delete group",
            message,
            MessageBoxButton.YesNoCancel,
            messageAction,
            false,
            "Group and recordings","Only group","Cancel");

        GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(dialogMessage);
    }

    /// <summary>
    /// Cancel or any other answer returns without change. Yes first deletes the group's takes and
    /// then the sessions left empty, in one repository call, before the group itself is removed. No
    /// removes only the group.
    /// </summary>
    private async Task DeleteGroupCallback(MessageBoxResult result, IStudentOrGroupVM? studentOrGroupVm)
    {
        if (studentOrGroupVm == null)
            throw new ArgumentNullException(nameof(studentOrGroupVm));

        if (studentOrGroupVm.GroupID == null || result is not (MessageBoxResult.Yes or MessageBoxResult.No))
            return;

        if (result == MessageBoxResult.Yes)
        {
            await _repository.DoAsync(ctx =>
            {
                ctx.DeleteTakesFromGroup(studentOrGroupVm.GroupID.Value);
                ctx.DeleteEmptySessions();
            });
        }

        await DeleteStudentOrGroupAsync(studentOrGroupVm);

        SearchText = string.Empty;
        SelectedItem = null;
    }

    /// <summary>
    /// Runs the actual deletion as a please-wait job with a progress reporter and a cancellation
    /// source. A student is re-checked with CanDeleteStudentAsync first, which may show a dialog
    /// and stop. Only the student deletion receives the progress and the token. A cancellation is
    /// logged as a warning; any other failure is logged and reported in an error dialog.
    /// </summary>
    private async Task DeleteStudentOrGroupAsync(IStudentOrGroupVM studentOrGroup)
    {
        var progress = new Progress<double>();
        var cts = new CancellationTokenSource();

        var isStudent = studentOrGroup.StudentID != null;
        var isGroup = studentOrGroup.GroupID != null;

        try
        {
            IPleaseWaitJob job;
            if (isStudent)
            {
                if (!await CanDeleteStudentAsync(_repository, studentOrGroup.StudentID!.Value))
                    return;

                job = _pleaseWaitModel.Add("Deleting user", $"Deleting user {studentOrGroup.Name} and all of the person's recordings.", _repository.DoAsync(db => db.DeleteStudent(studentOrGroup.StudentID.Value, progress, cts.Token)), progress, cts);
            }
            else if (isGroup)
            {
                job = _pleaseWaitModel.Add("Deleting group", $"Deleting group {studentOrGroup.Name} and all its recordings (if previously selected).", _repository.DoAsync(db => db.DeleteStudentGroup(studentOrGroup.GroupID!.Value)), progress, cts);
            }
            else
            {
                throw new NotImplementedException("Neither StudentID nor GroupID was set.").AddData(studentOrGroup.Name, nameof(studentOrGroup) + ".Name");
            }

            // Awaiting the job surfaces cancellation or failure from the repository task into the
            // catch blocks below.
            await job.Task;

            // Reached only when the job finished without an exception, so the toast appears only
            // on success.
            StudentOrGroupDeleted?.Invoke(isStudent);
        }
        catch (OperationCanceledException)
        {
            // isGroup is false for a student, so the message says "user" in that case.
            Log.VM.Warn($"User canceled to delete {(isGroup ? "group" : "user")}.");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, $"Failed to delete {(isGroup ? "group" : "user")}.");
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new TelnoRenDialogMessage("Failed to delete", $"Failed to delete {(isGroup ? "group" : "user")}.", MessageBoxButton.OK, TelnoRenDialogsEnum.Error, null, e));
        }
    }

    /// <summary>
    /// Disposes the subjects the pipelines read from, then every subscription collected in _cds,
    /// which stops the bound collections from updating.
    /// </summary>
    public void Dispose()
    {
        _filterReapplyOnlyStudents.Dispose();
        _filterReapplySubject.Dispose();
        _filterByText?.Dispose();
        _sortObservable?.Dispose();
        _cds?.Dispose();
    }
}
