/*
 * Shows the model's regular students and groups, and separately its downloadable students, as
 * view-model items. Each list is filtered by search text and sorted by the model's chosen sorting,
 * then bound on the UI dispatcher. Selection is kept in step across SelectedItem, SelectedStudent
 * and SelectedGroup, and sport-specific display flags follow the selected item. Navigation
 * commands raise events and Messenger messages. Deletion is two-phase: a question dialog first
 * shows the recording count, and its callback runs the delete as a please-wait job. License and
 * user-limit streams become read-only properties through ObservableAsPropertyHelper fields, all
 * disposed with the instance.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags.Categories;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Users;
using System.Data;
using System.Windows.Input;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Users {
    public sealed class SelectStudentOrGroupVM : ReactiveObject, ISelectStudentOrGroupVM, IDisposable {
        /// <summary>
        /// Seeded with an empty array, so a subscriber to SortedStudentsAndGroupsSnapshots gets a
        /// value at once. It is pushed a full copy after each change of the bound list and
        /// completed in Dispose.
        /// </summary>
        private readonly BehaviorSubject<IReadOnlyCollection<IStudentOrGroupVM>> _sortedStudentsAndGroupsSnapshots = new(Array.Empty<IStudentOrGroupVM>());
        private readonly Lazy<IWorkModel> _workModelLazy;
        private readonly IUnitOfWork _unitOfWork;
        private readonly ILicensedProductModel _productModel;
        private readonly IPleaseWaitModel _pleaseWaitModel;
        private readonly GeneralSettings _generalSettings;
        private readonly IToastVM _toastVM;
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private string _searchText;
        private IStudentOrGroupVM _selectedItem;
        private ISportDescriptionVM _selectedSport;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedDownloadableContents;
        /// <summary>
        /// Only ever holds FilterByText. That predicate reads SearchText and ShowImportToolbar when
        /// it runs, so the lists are re-filtered by signalling _filterReapplySubject, not by
        /// pushing a new predicate.
        /// </summary>
        private readonly BehaviorSubject<Func<IStudentOrGroupVM, bool>> _filterByText;
        private bool _showHandicapInformation;
        private bool _showHandednessInformation;
        private bool _showSkiJumpInformation;
        /// <summary>
        /// Receives a fresh StudentOrGroupComparer whenever the model's SelectedSorting changes.
        /// Both list pipelines then re-sort with it.
        /// </summary>
        private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
        private readonly ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
        /// <summary>
        /// Owns the constructor's subscriptions and property helpers, so one Dispose call tears
        /// them all down.
        /// </summary>
        private readonly DisposableGroup _cds = new();
        private readonly ICommand _deleteStudentGroupCommand;
        /// <summary>
        /// The re-filter trigger passed to both Filter stages. With a buffer of one, a late
        /// subscriber replays the last signal.
        /// </summary>
        private readonly ReplaySubject<Unit> _filterReapplySubject = new(1);
        private readonly ReplaySubject<Unit> _filterReapplyOnlyStudents = new(1);
        private bool _showSkiJumpBranding;
        private bool _showGenericBranding;
        private bool _sportSelectorIsEnabled;
        private readonly ObservableAsPropertyHelper<bool> _supportCreateGroup;
        private readonly ObservableAsPropertyHelper<int> _maxNumberOfUsers;
        private readonly ObservableAsPropertyHelper<string> _currentUsers;
        private readonly ObservableAsPropertyHelper<bool> _hasMaxUsersDefined;
        private readonly ObservableAsPropertyHelper<bool> _hasMaxUsersReached;
        private readonly ObservableAsPropertyHelper<int> _maxUsers;
        private readonly ObservableAsPropertyHelper<int> _currentNumberOfUsers;
        /// <summary>
        /// Taken by GetStudentVm and GetGroupVm while they enumerate the bound collection.
        /// </summary>
        private readonly object _syncRoot = new();
        private ICommand _chooseNewStudentOrGroupViewCommand;
        private ICommand _editStudentOrGroupViewCommand;
        private ICommand _nextViewCommand;
        private ICommand _saveCommand;
        private ICommand _saveAndOpenCommand;
        private readonly ObservableAsPropertyHelper<bool> _isStudentOrGroupSelected;
        private IStudentOrGroupVM _selectedGroup;
        private IStudentOrGroupVM _selectedStudent;
        private bool _showNextViewToolbar;
        private bool _showImportToolbar;

        public bool SupportCreateGroup => _supportCreateGroup.Value;
        /// <summary>
        /// Fed by the license feature MaxUsers. The choose-new command checks this value, while the
        /// displayed limit properties come from usersFlagsModel.
        /// </summary>
        private int MaxNumberOfUsers => _maxNumberOfUsers.Value;
        public string CurrentUsers => _currentUsers.Value;
        public bool HasMaxUsersDefined => _hasMaxUsersDefined.Value;
        public bool HasMaxUsersReached => _hasMaxUsersReached.Value;
        public int MaxUsers => _maxUsers.Value;
        public int CurrentNumberOfUsers => _currentNumberOfUsers.Value;
        public bool IsStudentOrGroupSelected => _isStudentOrGroupSelected.Value;

        /// <summary>
        /// Request a change from this view to the next view.
        /// </summary>
        public event Action NextViewRequested = () => { };
        /// <summary>
        /// Created on first read and cached through ??=, so bindings that read the property
        /// repeatedly share one command.
        /// </summary>
        public ICommand NextViewCommand => _nextViewCommand ??=
            ReactiveCommand.Create(() => NextViewRequested?.Invoke());

        /// <summary>
        /// Request a change from this view to the saving.
        /// </summary>
        public event Action SaveRequested = () => { };
        public ICommand SaveCommand => _saveCommand ??= ReactiveCommand.Create(() => SaveRequested?.Invoke());


        /// <summary>
        /// Request a change from this view to the saving and opening.
        /// </summary>
        public event Action SaveAndOpenRequested = () => { };
        public ICommand SaveAndOpenCommand => _saveAndOpenCommand ??= ReactiveCommand.Create(() => SaveAndOpenRequested?.Invoke());


        /// <summary>
        /// Request a change from this view to the choosing view.
        /// </summary>
        public event Action ChooseNewStudentOrGroupViewRequested = () => {};

        /// <summary>
        /// Compares the count of all model Students, not only regular ones, with the licensed
        /// maximum. For example, a maximum of 5 with 5 students shows the limit dialog and stops.
        /// With 4 students, ChooseNewStudentOrGroupMessage is broadcast and then the event is
        /// raised.
        /// </summary>
        public ICommand ChooseNewStudentOrGroupViewCommand => _chooseNewStudentOrGroupViewCommand ??=
            ReactiveCommand.Create(() => {
                if(_studentsAndGroupsModel.Students.Count >= MaxNumberOfUsers) {
                    // Player when the licensed product is Player; every other product falls back
                    // to Instructor. The name is lowercased with the invariant culture for the
                    // dialog text.
                    string product = _productModel.Product.Value == MotionCatalystLicense.LicenseProducts.Player
                        ? MotionCatalystLicense.LicenseProducts.Player.ToString().ToLower(CultureInfo.InvariantCulture)
                        : MotionCatalystLicense.LicenseProducts.Instructor.ToString().ToLower(CultureInfo.InvariantCulture);

                    var message = new TelnoRenQuestionDialogMessage("Max number of users reached", $"The maximum number of users supported by your license has been reached.\nYou can upgrade your license at shop.{product}.com", MessageBoxButton.None, true);
                    Messenger.Default.Send(message);
                    return;
                }
                Messenger.Default.Send(new ChooseNewStudentOrGroupMessage());
                ChooseNewStudentOrGroupViewRequested?.Invoke();
            });

        /// <summary>
        /// Request a change from this view to the edit student view.
        /// </summary>
        public event Action<CreateOrEditStudentMessage> EditStudentViewRequested = a => {};
        
        /// <summary>
        /// Request a change from this view to the edit group view.
        /// </summary>
        public event Action<CreateOrEditGroupMessage> EditGroupViewRequested = a => {};

        /// <summary>
        /// CanExecute follows SelectedItem, so the command is disabled whenever nothing is
        /// selected.
        /// </summary>
        public ICommand EditStudentOrGroupViewCommand => _editStudentOrGroupViewCommand ??=
             ReactiveCommand.Create(EditSelectedStudentOrGroup, this.WhenAnyValue(vm => vm.SelectedItem, (Func<IStudentOrGroupVM, bool>)(item => item != null)));

        /// <summary>
        /// Reads SelectedItem once into a local so the target can't change mid-method. A student
        /// with an ID sends the student edit message and returns. Otherwise the group branch is
        /// tried, which also needs an ID. An item flagged as neither, or lacking the matching ID,
        /// does nothing.
        /// </summary>
        private void EditSelectedStudentOrGroup() {
            var studentOrGroupSnapshot = SelectedItem;
            if (studentOrGroupSnapshot == null) {
                return;
            }
            if (studentOrGroupSnapshot.IsStudent) {
                if (studentOrGroupSnapshot.StudentID.HasValue) {
                    var message = new CreateOrEditStudentMessage(studentOrGroupSnapshot.StudentID.Value);
                    Messenger.Default.Send(message);
                    EditStudentViewRequested?.Invoke(message);
                    return;
                }
            }
            if (studentOrGroupSnapshot.IsGroup) {
                if (studentOrGroupSnapshot.GroupID.HasValue) {
                    var message = new CreateOrEditGroupMessage(studentOrGroupSnapshot.GroupID.Value, studentOrGroupSnapshot.Name);
                    Messenger.Default.Send(message);
                    EditGroupViewRequested?.Invoke(message);
                }
            }
        }

        /// <summary>
        /// Runs in a read-only unit of work. An unknown student yields (true, null, null). The
        /// first group whose member count is at most one makes it return false with the student and
        /// group names. For example, a group holding only this student blocks the delete.
        /// </summary>
        private static Task<(bool CanDelete, string StudentName, string GroupName)> CanStudentLeaveAllHisGroupsAsync(IUnitOfWork unitOfWork, int studentId) {
            return unitOfWork.DoReadOnlyAsync(db => {
                var student = db.TryGetStudent(studentId);
                if (student == null) {
                    return (true, (string)null, (string)null);
                }
                foreach (var studentGroup in student.Groups) {
                    if (studentGroup.Students.Count <= 1) {
                        return (false, student.FullName, studentGroup.Name);
                    }
                }
                return (true, (string)null, (string)null);
            });
        }

        /// <summary>
        /// Public and static so other callers can run the same check. When blocked, it shows an OK
        /// dialog with a no-op callback and returns false.
        /// </summary>
        public static async Task<bool> CanDeleteStudentAsync(IUnitOfWork unitOfWork, int studentId) {
            var (canDelete, studentName, groupName) = await CanStudentLeaveAllHisGroupsAsync(unitOfWork, studentId);
            if (!canDelete) {
                GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> messageAction = new(string.Empty, _ => { });
                var question = new TelnoRenQuestionDialogMessage("Cannot delete user", $"Cannot delete {studentName} as that would leave {groupName} empty", MessageBoxButton.OK, messageAction);
                Messenger.Default.Send(question);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The setter writes to the model, not to a field. The new value comes back through the
        /// model's property-change streams, which update the comparer and this property's helper.
        /// </summary>
        public StudentOrGroupSortSettings SelectedSorting {
            get => _selectedSorting.Value;
            set => _studentsAndGroupsModel.SelectedSorting = value;
        }

        public List<StudentOrGroupSortSettings> SortOptions => _studentsAndGroupsModel.SortOptions;


        /// <summary>
        /// Projects model entities into item view models. A group loads its member list in a
        /// read-only unit of work when it is projected. Any other type throws ArgumentException.
        /// </summary>
        private IStudentOrGroupVM CreateViewModel(object arg) {
            if (arg is Student student) {
                return new StudentOrGroupVM(student, _generalSettings);
            }
            if (arg is StudentGroup group) {
                var students = _unitOfWork.DoReadOnly(db => db.GetStudentsInGroup(group.Id).ToList());
                return new StudentOrGroupVM(group, students, _generalSettings);
            }
            throw new ArgumentException("Not a valid type");
        }

        /// <summary>
        /// While the import toolbar is shown, every item is hidden. Otherwise SearchFilters decides
        /// by matching the search text against the name.
        /// </summary>
        private bool FilterByText(IStudentOrGroupVM studentOrGroup) =>
            !ShowImportToolbar
            && SearchFilters.SearchMatchesPartOfName(SearchText, studentOrGroup);

        /// <summary>
        /// Returns the StudentOrGroupVM with the given studentId, or null if not found.
        /// </summary>
        public IStudentOrGroupVM GetStudentVm(int studentId) {
            // Returns the first match or null. Groups carry no StudentID, so comparing it with an
            // int never matches them.
            lock (_syncRoot) {
                return SortedStudentsAndGroups
                        .FirstOrDefault(vm => vm.StudentID == studentId);
            }
        }

        /// <summary>
        /// Returns the StudentOrGroupVM with the given groupId, or null if not found.
        /// </summary>
        public IStudentOrGroupVM GetGroupVm(int groupId) {
            lock (_syncRoot) {
                return SortedStudentsAndGroups
                        .FirstOrDefault(vm => vm.GroupID == groupId);
            }
        }

        /// <summary>
        /// Subscribed to StudentOrGroupDeleted in the constructor, so each successful delete shows
        /// a toast with the matching word.
        /// </summary>
        private void OnStudentOrGroupDeleted(bool isStudent) {
            var type = isStudent ? "User" : "Group";
            _toastVM.ShowToast($"{type} deleted successfully");
        }

        /// <summary>
        /// Built once per instance, ordered by description, with one view model per sport
        /// description.
        /// </summary>
        public List<ISportDescriptionVM> Sports { get; } =
            SportDescription.Sports
                .OrderBy(s => s.Description)
                .Select(v => new SportDescriptionVM(v)).ToList<ISportDescriptionVM>();

        public ISportDescriptionVM SelectedSport {
            get => _selectedSport;
            set => this.RaiseAndSetIfChanged(ref _selectedSport, value);
        }

        public bool ShowSkiJumpInformation {
            get => _showSkiJumpInformation;
            private set => this.RaiseAndSetIfChanged(ref _showSkiJumpInformation, value);
        }

        public ISelectActivityVM SelectActivity { get; }

        public bool ShowHandicapInformation {
            get => _showHandicapInformation;
            private set => this.RaiseAndSetIfChanged(ref _showHandicapInformation, value);
        }

        public bool ShowHandednessInformation {
            get => _showHandednessInformation;
            private set => this.RaiseAndSetIfChanged(ref _showHandednessInformation, value);
        }

        public bool ShowSportSelector => _sportSelectorIsEnabled;
        public bool SportSelectorIsEnabled {
            get => _sportSelectorIsEnabled;
            set => this.RaiseAndSetIfChanged(ref _sportSelectorIsEnabled, value);
        }

        public event Action<bool> StudentOrGroupDeleted;
        public event Action<IStudentOrGroupVM> SelectedItemChanged;
        public event Action<IChooseNewStudentOrGroupVM> ShowChooseNewStudentOrGroupDialogEvent;

        public bool ShowSkiJumpBranding {
            get => _showSkiJumpBranding;
            private set => this.RaiseAndSetIfChanged(ref _showSkiJumpBranding, value);
        }

        public bool ShowGenericBranding {
            get => _showGenericBranding;
            private set => this.RaiseAndSetIfChanged(ref _showGenericBranding, value);
        }

        /// <summary>
        /// Order matters here: _filterByText and _sortObservable must exist before the pipelines
        /// that take them as Filter and Sort inputs. SearchText is assigned only after the
        /// pipelines are built, so its reapply signal reaches them.
        /// </summary>
        public SelectStudentOrGroupVM(Lazy<IWorkModel> workModelLazy, IUnitOfWork unitOfWork, ILicensedProductModel productModel, ISportActivityModel sportActivityModel, IPleaseWaitModel pleaseWaitModel, IStudentsAndGroupsModel studentsAndGroupsModel, GeneralSettings generalSettings, ISelectActivityVM selectActivityVM, IUsersFlagsModel usersFlagsModel, ISchedulers schedulers, IToastVM toastVM) {
            _workModelLazy = workModelLazy ?? throw new ArgumentNullException(nameof(workModelLazy));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _productModel = productModel;
            _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
            _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
            _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _filterByText = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterByText);
            SelectActivity = selectActivityVM;
            StudentOrGroupDeleted += OnStudentOrGroupDeleted;
            // Seeded with the model's current sorting so the first Sort has a comparer before any
            // change arrives.
            _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));
            // The true argument also emits the current value on subscribe, so the current sorting
            // is pushed again right away.
            _studentsAndGroupsModel.WhenPropertyChanged(vm => vm.SelectedSorting, true)
                .Subscribe(value => {
                    _sortObservable.OnNext(new StudentOrGroupComparer(value.Value));
                })
                .AddTo(_cds);

            // A failing sorting stream is logged and ends empty, so SelectedSorting keeps its last
            // value afterwards.
            _selectedSorting = _studentsAndGroupsModel
                .WhenAnyValue(model => model.SelectedSorting)
                .Catch<StudentOrGroupSortSettings, Exception>(e => {
                    Log.VM.Error(e, "Error when determining the selected sorting");
                    return Observable.Empty<StudentOrGroupSortSettings>();
                })
                .ToProperty(this, vm => vm.SelectedSorting)
                .AddTo(_cds);

            // int.MaxValue is the value meaning no limit. Any other value counts as a defined
            // maximum.
            _hasMaxUsersDefined = usersFlagsModel.MaxUsers
                .Select(maxUsers => maxUsers != int.MaxValue)
                .ToProperty(this, vm => vm.HasMaxUsersDefined)
                .AddTo(_cds);

            // Counts only regular students, which differs from the Students count used by the
            // choose-new command.
            _currentNumberOfUsers = _studentsAndGroupsModel.RegularStudents.CountChanged.ToProperty(this, vm => vm.CurrentNumberOfUsers)
                .AddTo(_cds);

            // Emits only after both streams have produced a value. For example, a maximum of 10
            // with 10 regular students gives true, and int.MaxValue gives false at any count.
            _hasMaxUsersReached = usersFlagsModel.MaxUsers
               .CombineLatest(_studentsAndGroupsModel.RegularStudents
                    .CountChanged)
                .Select(s => s.Item1 != int.MaxValue && s.Item2 >= s.Item1)
                .ToProperty(this, vm => vm.HasMaxUsersReached)
                .AddTo(_cds);

            _maxUsers = usersFlagsModel.MaxUsers
                .ToProperty(this, vm => vm.MaxUsers)
                .AddTo(_cds);

            // For example, 3 regular students with a maximum of 10 gives "(3/10)". With
            // int.MaxValue the text is empty.
            _currentUsers = usersFlagsModel.MaxUsers
                .CombineLatest(_studentsAndGroupsModel.RegularStudents
                    .CountChanged)
                .Select(s => s.Item1 != int.MaxValue ? $"({s.Item2}/{s.Item1})" : "")
                .ToProperty(this, vm => vm.CurrentUsers)
                .AddTo(_cds);

            _isStudentOrGroupSelected = this
                .WhenAnyValue(vm => vm.SelectedItem)
                .Select(item => item != null)
                .ToProperty(this, vm => vm.IsStudentOrGroupSelected)
                .AddTo(_cds);

            // The chain runs Transform, then Filter (predicate plus reapply trigger), then Sort.
            // On the UI dispatcher it binds into _sortedStudentsAndGroups, and DisposeMany
            // disposes items that leave it. ToCollection then hands a full copy per change to the
            // handler, which runs on the dispatcher again.
            studentsAndGroupsModel.RegularStudentsAndGroups
                .Connect()
                .Transform(CreateViewModel)
                .Filter(_filterByText, _filterReapplySubject)
                .Sort(_sortObservable)
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _sortedStudentsAndGroups)
                .DisposeMany()
                .ToCollection()
                .ObserveOn(schedulers.UiDispatcher)
                .SubCatchLog(studentsAndGroups => {
                    // Fires when exactly one item is left and it is in the bound list, for example
                    // after a search narrows to one name. It goes through SelectedStudent even
                    // when that item is a group, and the setter still makes it SelectedItem.
                    if (studentsAndGroups.Count == 1 && _sortedStudentsAndGroups.Contains(studentsAndGroups.First())) {
                        // Horrible hack so the interaction feels right.
                        SelectedStudent = studentsAndGroups.First();
                    }
                    // Published after any auto-selection above, so snapshot subscribers see the
                    // list with the selection already set.
                    _sortedStudentsAndGroupsSnapshots.OnNext(studentsAndGroups);
                })
                .AddTo(this._cds);

            // Same projection, filter and sort for downloadable students, with no snapshot. The
            // empty Subscribe keeps the pipeline running until _cds is disposed.
            studentsAndGroupsModel.DownloadableStudents
                .Connect()
                .Transform(CreateViewModel)
                .Filter(_filterByText, _filterReapplySubject)
                .Sort(_sortObservable)
                .ObserveOn(schedulers.UiDispatcher)
                .Bind(out _sortedDownloadableContents)
                .DisposeMany()
                .Subscribe()
                .AddTo(_cds);

            // Acts only while SkipUserSelection is true. Each students changeset yields its first
            // change's current item. If that first change is a removal, it yields the first of
            // StudentsAndGroups instead.
            productModel.Features.Licenses.SkipUserSelection.Where(startCapturing => startCapturing)
                .CombineLatest(studentsAndGroupsModel.Students.Connect(), (_, students) => {
                    if (students == null || students.FirstOrDefault().Reason != ChangeReason.Remove) {
                        return students?.FirstOrDefault().Current;
                    }

                    return studentsAndGroupsModel.StudentsAndGroups.Items.FirstOrDefault();
                })
                .Subscribe(student => {
                    if (student == null) {
                        return;
                    }
                    // Wraps the entity in a new view model rather than looking one up, so
                    // SelectedItem need not be an instance held in SortedStudentsAndGroups.
                    SelectedItem = CreateViewModel(student);
                })
                .AddTo(this._cds);


            // _searchText starts null, so string.Empty counts as a change. The reapply subject
            // fires once and the lazy work model is created here.
            SearchText = string.Empty;

            // SelectedSport becomes null when no listed sport matches the model's sport.
            sportActivityModel.Sport
                .Subscribe(v => SelectedSport = Sports.FirstOrDefault(s => s.Sport == v))
                .AddTo(_cds);

            // Update UI for sport-specific information.
            this.WhenAnyValue(vm => vm.SelectedItem)
                .Subscribe(v => {
                    // A null selection leaves the three flags at their previous values.
                    if (v is null) {
                        return;
                    }

                    // For example, a golf student shows handicap and handedness, a baseball
                    // student shows only handedness, and a group shows none.
                    ShowHandicapInformation = v.IsStudent && v.IsGolfRelated;
                    ShowHandednessInformation = v.IsStudent && (v.IsGolfRelated || v.IsBaseballRelated);
                    ShowSkiJumpInformation = v.IsStudent && v.IsSkiJumpRelated;
                })
                .AddTo(_cds);

            // Enabled only while something is selected. The command only opens a confirmation, and
            // the delete itself runs in the dialog callback.
            _deleteStudentGroupCommand = ReactiveCommand.CreateFromTask(_ => DeleteStudentGroupAsync(), 
                this.WhenAnyValue(v => v.SelectedItem, (Func<IStudentOrGroupVM, bool>)(vm => vm != null)));

            // Exactly one branding flag is true at a time: ski jump alone gets its own branding,
            // and every other sport gets the generic one.
            sportActivityModel.Sport.Subscribe(s => {
                if (s == SportEnum.SkiJump) {
                    ShowSkiJumpBranding = true;
                    ShowGenericBranding = false;
                } else {
                    ShowSkiJumpBranding = false;
                    ShowGenericBranding = true;
                }
            }).AddTo(this._cds);

            // Written to the field directly, so no change notification is raised for
            // SportSelectorIsEnabled or ShowSportSelector.
            _sportSelectorIsEnabled = false;

            // The out overloads assign the helpers. These two are not added to _cds.
            productModel.Features.Users.GroupsCreation.ToProperty(this, vm => vm.SupportCreateGroup, out _supportCreateGroup);

            productModel.Features.Users.MaxUsers.ToProperty(this, v => v.MaxNumberOfUsers, out _maxNumberOfUsers);
        }

        /// <summary>
        /// SelectedItemChanged is raised before the field is written, so a handler reading
        /// SelectedItem still sees the old value. Null clears both group and student. Those setters
        /// call back into this one only for non-null values, so the recursion stops.
        /// </summary>
        public IStudentOrGroupVM SelectedItem {
            get => _selectedItem;
            set {
                if (_selectedItem != value)
                {
                    SelectedItemChanged?.Invoke(value);
                }

                if(value == null) {
                    SelectedGroup = null;
                    SelectedStudent = null;
                }
                this.RaiseAndSetIfChanged(ref _selectedItem, value);
            }
        }

        /// <summary>
        /// A non-null group clears the student and becomes SelectedItem. Null clears only this
        /// field and leaves SelectedItem alone.
        /// </summary>
        public IStudentOrGroupVM SelectedGroup {
            get => _selectedGroup;
            set {
                if (value != null) {
                    SelectedStudent = null;
                    SelectedItem = value;
                }
                this.RaiseAndSetIfChanged(ref _selectedGroup, value);
            }
        }

        /// <summary>
        /// Mirror of SelectedGroup: a non-null student clears the group first, so at most one of
        /// the two is non-null.
        /// </summary>
        public IStudentOrGroupVM SelectedStudent {
            get => _selectedStudent;
            set {
                if (value != null) {
                    SelectedGroup = null;
                    SelectedItem = value;
                }
                this.RaiseAndSetIfChanged(ref _selectedStudent, value);
            }
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups => _sortedStudentsAndGroups;
        public IObservable<IReadOnlyCollection<IStudentOrGroupVM>> SortedStudentsAndGroupsSnapshots => _sortedStudentsAndGroupsSnapshots;
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedDownloadableContents => _sortedDownloadableContents;

        /// <summary>
        /// IsSearching is true only while the value is applied. Assigning the same text raises
        /// nothing and skips the re-filter.
        /// </summary>
        public string SearchText {
            get => _searchText;
            set {
                IWorkModel workModel = _workModelLazy.Value;
                workModel.IsSearching = true;

                if (_searchText != value) {
                    this.RaiseAndSetIfChanged(ref _searchText, value);
                    _filterReapplySubject.OnNext(Unit.Default);
                }

                workModel.IsSearching = false;
            }
        }

        public ICommand DeleteStudentGroupCommand => _deleteStudentGroupCommand;

        private bool IsUserSelected() => _selectedItem != null;

        /// <summary>
        /// Turning this toolbar on turns the import toolbar off. Turning it off leaves the other as
        /// it is.
        /// </summary>
        public bool ShowNextViewToolbar {
            get => _showNextViewToolbar;
            set {
                this.RaiseAndSetIfChanged(ref _showNextViewToolbar, value);
                if (value)
                {
                    ShowImportToolbar = false;
                }
            }
        }

        /// <summary>
        /// Every assignment, even one with an unchanged value, pushes both reapply subjects.
        /// </summary>
        public bool ShowImportToolbar {
            get => _showImportToolbar;
            set {
                this.RaiseAndSetIfChanged(ref _showImportToolbar, value);
                // FilterByText reads the toolbar flag, and the lists are re-filtered only by
                // _filterReapplySubject, so that subject is pushed as well.
                _filterReapplyOnlyStudents.OnNext(Unit.Default);
                _filterReapplySubject.OnNext(Unit.Default);
                // Shares the mutual exclusion with ShowNextViewToolbar. Assigning false cascades
                // nothing, so the two setters don't loop.
                if (value)
                {
                    ShowNextViewToolbar = false;
                }
            }
        }
        /// <summary>
        /// A StudentID takes precedence, so an item carrying both IDs is deleted as a student. An
        /// item with neither ID throws with its name attached.
        /// </summary>
        private async Task DeleteStudentGroupAsync() {
            if (SelectedItem == null) {
                Log.VM.Warn("No user or group selected.");
                return;
            }

            if (SelectedItem.StudentID.HasValue) {
                await DeleteStudentAsync(SelectedItem);
            } else if (SelectedItem.GroupID.HasValue) {
                await DeleteGroupAsync(SelectedItem);
            } else {
                throw new NotImplementedException("Neither StudentID nor GroupID was set.")
                    .AddData(SelectedItem.Name);
            }
        }

        /// <summary>
        /// Returns once the dialog message is sent, not after deletion. The delete runs only if the
        /// callback later receives Yes.
        /// </summary>
        private async Task DeleteStudentAsync(IStudentOrGroupVM studentOrGroupVm) {
            if (!studentOrGroupVm.StudentID.HasValue) {
                return;
            }

            GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> messageAction = new(string.Empty,
                async result => await DeleteStudentCallback(result, studentOrGroupVm));

            // The recording count is loaded before the dialog so the question can show it.
            var takesCount = await _unitOfWork.DoReadOnlyAsync((ctx) => ctx.GetTakesCountForStudent(studentOrGroupVm.StudentID.Value));

            TelnoRenQuestionDialogMessage question = new("Delete user", $"Delete user {studentOrGroupVm.Name}?\nRecordings: {takesCount}",
                MessageBoxButton.YesNo, messageAction);

            Messenger.Default.Send(question);
        }

        /// <summary>
        /// Any answer other than Yes does nothing. After a delete attempt the search text and the
        /// selection are both cleared, even if the delete was refused.
        /// </summary>
        private async Task DeleteStudentCallback(MessageBoxResult result, IStudentOrGroupVM studentOrGroupVm) {
            ArgumentNullException.ThrowIfNull(studentOrGroupVm, nameof(studentOrGroupVm));

            if (result != MessageBoxResult.Yes) {
                return;
            }

            await DeleteStudentOrGroupAsync(studentOrGroupVm);
            SearchText = string.Empty;
            SelectedItem = null;
        }

        /// <summary>
        /// A missing GroupID leaves the count at 0, and the callback then returns without deleting.
        /// </summary>
        private async Task DeleteGroupAsync(IStudentOrGroupVM studentOrGroupVm) {
            GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult> messageAction = new(string.Empty,
                    async result => await DeleteGroupCallback(result, studentOrGroupVm));

            var takesCount = 0;

            if (studentOrGroupVm.GroupID != null) {
                takesCount = await _unitOfWork.DoReadOnlyAsync((ctx) => ctx.GetTakesCountForGroup(studentOrGroupVm.GroupID.Value));
            }
            
            var text = "Are you sure you want to delete the selected group? It has " + takesCount + " recording(s).";

            // Three buttons. The callback treats Yes as removing the group's recordings too, No as
            // removing only the group, and anything else as cancel.
            TelnoRenQuestionDialogMessage question = new("Delete group", text,
                MessageBoxButton.YesYesNoNoNo, messageAction, false, new[] { "Group and recordings", "Only group", "Cancel" });

            Messenger.Default.Send(question);
        }

        private async Task DeleteGroupCallback(MessageBoxResult result, IStudentOrGroupVM studentOrGroupVm) {
            ArgumentNullException.ThrowIfNull(studentOrGroupVm, nameof(studentOrGroupVm));

            if (studentOrGroupVm.GroupID is null || result is not (MessageBoxResult.Yes or MessageBoxResult.No)) {
                return;
            }

            if (result == MessageBoxResult.Yes) {

                // In one unit of work, it deletes the group's takes and then empty sessions,
                // passing in the sessions the work model reports in use.
                await _unitOfWork.DoAsync((ctx) => {
                    ctx.DeleteTakesFromGroup(studentOrGroupVm.GroupID.Value);

                    ctx.DeleteEmptySessions(_workModelLazy.Value.GetSessionsInUse());

                });
            }

            // Reached for both Yes and No. Only Yes deleted the recordings first.
            await DeleteStudentOrGroupAsync(studentOrGroupVm);
            SearchText = string.Empty;
            SelectedItem = null;
        }

        /// <summary>
        /// The group membership check runs again here, so a refused student delete shows its dialog
        /// and returns. The progress object and token source go to the please-wait job. Only the
        /// student delete also passes them to the database call.
        /// </summary>
        private async Task DeleteStudentOrGroupAsync(IStudentOrGroupVM studentOrGroup) {
            var progress = new Progress<double>();
            var cts = new CancellationTokenSource();

            // Mirrors the dispatch in DeleteStudentGroupAsync: StudentID is checked before
            // GroupID.
            bool isStudent = studentOrGroup.StudentID.HasValue;
            bool isGroup = studentOrGroup.GroupID.HasValue;

            try {
                IPleaseWaitJob pleaseWaitJob;
                if (isStudent) {
                    if (!await CanDeleteStudentAsync(_unitOfWork, studentOrGroup.StudentID.Value)) {
                        return;
                    }

                    pleaseWaitJob = _pleaseWaitModel.Add("Deleting user", $"Deleting user {studentOrGroup.Name} and all of the person's recordings.",
                        _unitOfWork.DoAsync(db => {
                            db.DeleteStudent(studentOrGroup.StudentID.Value, progress, cts.Token);
                        }), progress, cts);
                } else if (isGroup) {
                    pleaseWaitJob = _pleaseWaitModel.Add("Deleting group", $"Deleting group {studentOrGroup.Name} and all its recordings (if previously selected).",
                        _unitOfWork.DoAsync(db => {
                            db.DeleteStudentGroup(studentOrGroup.GroupID.Value);
                        }), progress, cts);

                } else {
                    throw new NotImplementedException("Neither StudentID nor GroupID was set.")
                        .AddData(studentOrGroup.Name);
                }

                // StudentOrGroupDeleted, and so the toast, is raised only after the job completes
                // without throwing.
                await pleaseWaitJob.Task;

                StudentOrGroupDeleted?.Invoke(isStudent);
            } catch (OperationCanceledException) {
                // Cancellation from the please-wait job is only logged. Every other failure is
                // logged and shown in an error dialog that carries the exception.
                Log.VM.Warn($"User canceled to delete {(isGroup ? "group" : "user")}.");
            } catch (Exception ex) {
                var type = isGroup ? "group" : "user";
                Log.VM.Error(ex, $"Failed to delete {type}.");
                Messenger.Default.Send(new TelnoRenDialogMessage("Failed to delete", $"Failed to delete {type}.", MessageBoxButton.None, TelnoRenDialogsEnum.InformationErrorDialog, exception: ex));
            }
        }

        /// <summary>
        /// Disposes the subjects and the subscription group. The snapshot subject is completed
        /// instead, so its subscribers get OnCompleted.
        /// </summary>
        public void Dispose() {
            _filterReapplyOnlyStudents.Dispose();
            _filterReapplySubject.Dispose();
            _filterByText?.Dispose();
            _sortObservable?.Dispose();
            _cds?.Dispose();
            _sortedStudentsAndGroupsSnapshots.OnCompleted();
        }
    }
}
