/*
 * Lists the students and groups for selection and starts sessions, edits, creations and deletions
 * from that list. The model's StudentsAndGroups cache runs through a DynamicData pipeline. Each
 * entity is wrapped in a StudentOrGroupVM, filtered by the search text, sorted by a comparer built
 * from the model's SelectedSorting, moved to the UI scheduler and bound into
 * SortedStudentsAndGroups. Changing SearchText pushes a signal that re-runs the filter, and a new
 * sorting setting pushes a new comparer. The product model's sport drives SelectedSport and the
 * branding and information flags, while SelectedSport writes back to the product model. Dialogs
 * are raised through events and messenger messages, and the selection then moves to the edited or
 * created row by looking up its ID in the bound collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using DynamicData;
using DynamicData.Annotations;
using DynamicData.Binding;
using MelraLin.Collect.Linq.Async;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.ObvaNex.Dto;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.Dialogs;
using MelraLin.WpfFramework.VM;
using TelnoRen.Licensing.Core;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.ProgramSettings.Hardware;
using TelnoRen.Model.ProgramSettings.Program;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.ListBoxVM;
using TelnoRen.Common;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using ReactiveUI;
using TelnoRen.ViewModel.Dialogs;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Menu
{
    /// <summary>
    /// View model behind the student and group picker, which also serves as the view model for the
    /// "new student or group" chooser dialog.
    /// </summary>
    public class SelectStudentVM : ReactiveObject, ISelectStudentVM, IDisposable, IChooseNewStudentOrGroupVM
    {
        /// <summary>
        /// Holds the subscriptions made in the constructor so that Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _cds = new CompositeDisposable();
        private readonly IWorkModel _workModel;
        private readonly IActiveStudentService _activeStudentService;
        private DelegateCommand _editStudentCommand;
        private DelegateCommand<KeyEventArgs> _menuKeyDownCommand;
        private DelegateCommand _newStudentCommand;
        private readonly IDbRepository _repository;
        private readonly ILicensedProductModel _productModel;
        private readonly IPleaseWaitModel _pleaseWaitModel;
        private readonly DebugSettings _debugSettings;
        private readonly GeneralSettings _generalSettings;
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private string _searchText;
        private IStudentOrGroupVM _selectedItem;
        private DelegateCommand _startSessionCommand;
        private ISportDescriptionVM _selectedSport;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        /// <summary>
        /// The Filter step re-evaluates every item each time this emits. Because the predicate
        /// reads SearchText when it is called, this signal is how a new search becomes visible.
        /// </summary>
        private readonly ReplaySubject<Unit> _filterReapplySubject = new ReplaySubject<Unit>(1);
        /// <summary>
        /// Holds the single predicate FilterStudents, which is never replaced.
        /// </summary>
        private readonly BehaviorSubject<Func<IStudentOrGroupVM, bool>> _filterSubject;
        private ICommand _newGroupCommand;
        private bool _showHandicapInformation = false;
        private bool _showHandednessInformation = false;
        private bool _showSkiJumpInformation = false;
        /// <summary>
        /// Built once per instance, ordered by description, with each sport wrapped in its own view
        /// model.
        /// </summary>
        public List<ISportDescriptionVM> Sports { get; } = SportDescription.Sports.OrderBy(s => s.Description)
            .Select(v => new SportDescriptionVM(v))
            .Cast<ISportDescriptionVM>()
            .ToList();

        /// <summary>
        /// Each comparer pushed here makes the Sort step re-sort the bound list.
        /// </summary>
        private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
        /// <summary>
        /// Mirrors the model's SelectedSorting and backs the SelectedSorting getter.
        /// </summary>
        private readonly ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
        private readonly ICommand _deleteStudentCommand;
        private bool _showSkiJumpBranding = false;
        private bool _showGenericBranding = false;
        private bool _sportSelectorIsEnabled;

        public SelectStudentVM(IWorkModel workModel,
                               IActiveStudentService activeStudentService,
                               IDbRepository repository,
                               ILicensedProductModel productModel,
                               IPleaseWaitModel pleaseWaitModel,
                               DebugSettings debugSettings,
                               IStudentsAndGroupsModel studentsAndGroupsModel,
                               GeneralSettings generalSettings)
        {
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _productModel = productModel;
            _pleaseWaitModel = pleaseWaitModel ?? throw new ArgumentNullException(nameof(pleaseWaitModel));
            _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
            _debugSettings = debugSettings ?? throw new ArgumentNullException(nameof(debugSettings));
            _studentsAndGroupsModel = studentsAndGroupsModel;

            // Seeded with the predicate so the pipeline can filter from the first change set
            // onward.
            _filterSubject = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterStudents);
            // Seeded with the current sorting so the first batch arrives already sorted, before
            // any change to the setting.
            _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));

            // Each new sorting setting on the model is turned into a fresh comparer, which
            // re-sorts the list.
            _cds.Add(this._studentsAndGroupsModel.WhenPropertyChanged(vm => vm.SelectedSorting).Subscribe((value) => {
                _sortObservable.OnNext(new StudentOrGroupComparer(value.Value));
            }));

            // If the stream faults, the error is logged and replaced by an empty sequence. The
            // property then keeps the last value it received.
            _cds.Add(_studentsAndGroupsModel.WhenAnyValue(model => model.SelectedSorting)
                .Catch((Exception e) => {
                    Log.VM.Error(e, "Error when determining the selected sorting");
                    return Observable.Empty<StudentOrGroupSortSettings>();
                }).ToProperty(this, vm => vm.SelectedSorting, out _selectedSorting));

            // The pipeline order matters. Transform wraps each entity, and Filter and Sort work on
            // the wrappers. ObserveOn moves the changes to the UI scheduler before Bind, so the
            // bound collection is only changed on the UI thread. DisposeMany disposes wrappers
            // when they are removed, or all of them when the subscription ends.
            _cds.Add(studentsAndGroupsModel.StudentsAndGroups.Connect()
                .Transform(CreateViewModel)
                .Filter(_filterSubject, _filterReapplySubject)
                .Sort(_sortObservable)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedStudentsAndGroups)
                .DisposeMany()
                .Subscribe());

            // _searchText starts as null, so setting an empty string counts as a change. It raises
            // the notification and triggers the first filter reapply.
            this.SearchText = string.Empty;
            // On every sport emission, selects the first Sports entry whose Sport equals the
            // model's current value. The SelectedSport setter then passes that sport back to
            // SetSport.
            _cds.Add(productModel.Sport.Subscribe(sport => {
                this.SelectedSport = Sports.FirstOrDefault(s => s.Sport == _productModel.Sport.Value);
            }));

            // Recomputes the information flags for the selected sport. For example,
            // BaseballUniversity with Golf turns on handicap and handedness, BaseballUniversity
            // with Pitching turns on handedness only, and PGA_Pro with SkiJump turns on ski jump
            // information only.
            _cds.Add(this.WhenAnyValue(vm => vm.SelectedSport).Subscribe(v => {
                ShowHandicapInformation = _productModel.ProductType == MotionCatalystLicense.LicenseProducts.BaseballUniversity && v.Sport == SportEnum.Golf;
                ShowHandednessInformation = _productModel.ProductType == MotionCatalystLicense.LicenseProducts.BaseballUniversity
                                            && (v.Sport == SportEnum.Golf || v.Sport == SportEnum.Pitching);
                ShowSkiJumpInformation = _productModel.ProductType == MotionCatalystLicense.LicenseProducts.PGA_Pro
                                            && v.Sport == SportEnum.SkiJump;
            }));

            // Enabled only while an item is selected. The task it runs only asks for confirmation,
            // and the actual deletion follows in DeleteCallback.
            _deleteStudentCommand = ReactiveCommand.CreateFromTask(o => DeleteStudentAsync(), this.WhenAnyValue(v => v.SelectedItem).Select(vm => vm != null));

            // The two branding flags are always opposite: SkiJump shows the ski jump branding, and
            // any other sport shows the generic branding.
            _cds.Add(_productModel.Sport.Subscribe(s => {
                if (s == SportEnum.SkiJump) {
                    ShowSkiJumpBranding = true;
                    ShowGenericBranding = false;
                } else {
                    ShowSkiJumpBranding = false;
                    ShowGenericBranding = true;
                }
            }));

            // Assigned to the field directly, so no change notification is raised during
            // construction.
            _sportSelectorIsEnabled = false;
        }

        /// <summary>
        /// The setter writes to the model only. The getter reflects the new value once the model
        /// raises its change and the value comes back through _selectedSorting.
        /// </summary>
        public StudentOrGroupSortSettings SelectedSorting {
            get => _selectedSorting.Value;
            set { _studentsAndGroupsModel.SelectedSorting = value; }
        }

        public List<StudentOrGroupSortSettings> SortOptions => _studentsAndGroupsModel.SortOptions;
        /// <summary>
        /// Wraps database entities for the list. Any entity that is neither a Student nor a
        /// StudentGroup throws ArgumentException inside the Transform step.
        /// </summary>
        private IStudentOrGroupVM CreateViewModel(IDatabaseEntity arg)
        {
            if (arg is Student s)
            {
                return new StudentOrGroupVM(s, _generalSettings);
            }
            else if (arg is StudentGroup sg)
            {
                return new StudentOrGroupVM(sg, _generalSettings);
            }
            else
            {
                throw new ArgumentException("Not a valid type");
            }
        }

        /// <summary>
        /// Predicate for the Filter step. It reads the current SearchText on every call rather than
        /// capturing it.
        /// </summary>
        private bool FilterStudents(IStudentOrGroupVM studentOrGroup)
        {
            return SearchFilters.SearchMatchesPartOfName(this.SearchText, studentOrGroup);
        }

        /// <summary>
        /// Searches only the filtered, bound list, so a student hidden by the current search yields
        /// null.
        /// </summary>
        public IStudentOrGroupVM GetStudentVm(int studentId)
        {
            var result = _sortedStudentsAndGroups.ToList().FirstOrDefault(sg => sg.StudentID == studentId);
            return result;
        }

        public IStudentOrGroupVM GetGroupVm(int groupId)
        {
            var result = _sortedStudentsAndGroups.ToList().FirstOrDefault(sg => sg.GroupID == groupId);
            return result;
        }

        /// <summary>
        /// SetSport is called on every assignment, even when RaiseAndSetIfChanged finds the value
        /// unchanged and raises no notification.
        /// </summary>
        public ISportDescriptionVM SelectedSport {
            get => _selectedSport;
            set {
                this.RaiseAndSetIfChanged(ref _selectedSport, value);
                _productModel.SetSport(_selectedSport.Sport);
            }
        }

        public bool ShowSkiJumpInformation {
            get => _showSkiJumpInformation;
            private set {
                this.RaiseAndSetIfChanged(ref _showSkiJumpInformation, value);
            }
        }

        public bool ShowHandicapInformation {
            get => _showHandicapInformation;
            private set {
                this.RaiseAndSetIfChanged(ref _showHandicapInformation, value);
            }
        }

        public bool ShowHandednessInformation {
            get => _showHandednessInformation;
            private set {
                this.RaiseAndSetIfChanged(ref _showHandednessInformation, value);
            }
        }

        /// <summary>
        /// Reads the same field as SportSelectorIsEnabled.
        /// </summary>
        public bool ShowSportSelector => _sportSelectorIsEnabled;

        public bool SportSelectorIsEnabled {
            get => _sportSelectorIsEnabled;
            set {
                this.RaiseAndSetIfChanged(ref _sportSelectorIsEnabled, value);
            }
        }

        /// <summary>
        /// Runs in a read-only repository call. It returns false with the student's full name and
        /// the group name for the first group with at most one member, because removing the student
        /// would leave that group empty. For example, groups A (3 members) and B (1 member) give
        /// (false, name, "B"). A student in no groups gives (true, null, null).
        /// </summary>
        public static async Task<(bool, string, string)> CanStudentLeaveAllHisGroupsAsync(IDbRepository repository, int studentId)
        {
            return await repository.DoReadOnlyAsync(db => {
                var stud = db.GetStudent(studentId);
                foreach (var group in stud.Groups) {
                    if (group.Students.Count <= 1) {
                        return (false, stud.FullName, group.Name);
                    }
                }
                return (true, null, null);
            });
        }
        /// <summary>
        /// When deletion is blocked, shows an OK-only dialog through the messenger with a callback
        /// that does nothing, and returns false.
        /// </summary>
        public static async Task<bool> CanDeleteStudentAsync(IDbRepository repository, int studentId)
        {
            var (canDelete, studentName, groupName) = await CanStudentLeaveAllHisGroupsAsync(repository, studentId);
            if (!canDelete) {
                var action = new NotificationMessageAction<MessageBoxResult>(string.Empty, (r) => { return; });
                var message = new TelnoRenQuestionDialogMessage("Cannot delete user", $"Cannot delete {studentName} as that would leave {groupName} empty", MessageBoxButton.OK, action);
                Messenger.Default.Send(message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each read of this property builds a new command instance.
        /// </summary>
        public ICommand CreateNewStudentOrGroupCommand => new DelegateCommand(ShowChooseNewStudentOrGroupDialog);

        public event Action<IChooseNewStudentOrGroupVM> ShowChooseNewStudentOrGroupDialogEvent;
        public event Action<IStudentDialogVM> ShowEditStudentDialogEvent;
        public event Action<IGroupDialogVM> ShowEditStudentGroupDialogEvent;
        public event Action<IStudentDialogVM> ShowNewStudentDialogEvent;
        public event Action<IGroupDialogVM> ShowNewStudentGroupDialogEvent;
        public bool ShowSkiJumpBranding {
            get => _showSkiJumpBranding;
            private set {
                this.RaiseAndSetIfChanged(ref _showSkiJumpBranding, value);
            }
        }

        public bool ShowGenericBranding {
            get => _showGenericBranding;
            private set {
                this.RaiseAndSetIfChanged(ref _showGenericBranding, value);
            }
        }

        /// <summary>
        /// Passes this instance as the chooser's view model. Nothing happens if no handler is
        /// attached.
        /// </summary>
        private void ShowChooseNewStudentOrGroupDialog()
        {
            ShowChooseNewStudentOrGroupDialogEvent?.Invoke(this);
        }

        /// <summary>
        /// SelectedItemChanged fires before the field is stored. Handlers receive the new value as
        /// an argument while SelectedItem still returns the old one.
        /// </summary>
        public IStudentOrGroupVM SelectedItem {
            get => _selectedItem;
            set {
                if (!ReferenceEquals(_selectedItem, value)) {
                    SelectedItemChanged?.Invoke(value);
                }
                this.RaiseAndSetIfChanged(ref _selectedItem, value);
            }
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups => _sortedStudentsAndGroups;

        /// <summary>
        /// Created lazily on first read and then reused. The same pattern applies to the other
        /// lazily built commands below.
        /// </summary>
        public ICommand NewStudentCommand {
            get {
                return _newStudentCommand ??
                       (_newStudentCommand = new DelegateCommand(() => {
                           EditOrCreateStudent();
                       }));
            }
        }

        public ICommand NewGroupCommand {
            get {
                return _newGroupCommand ??
                       (_newGroupCommand = new DelegateCommand(() => {
                           EditOrCreateGroup();
                       }));
            }
        }

        /// <summary>
        /// IsSearching stays true for the whole setter, including the synchronous filter reapply.
        /// Assigning the same text still toggles IsSearching but skips the reapply.
        /// </summary>
        public string SearchText {
            get => _searchText;
            set {
                _workModel.IsSearching = true;
                if (_searchText != value) {
                    this.RaiseAndSetIfChanged(ref _searchText, value);
                    _filterReapplySubject.OnNext(Unit.Default);
                }
                _workModel.IsSearching = false;
            }
        }

        public ICommand DeleteStudentCommand => _deleteStudentCommand;

        public ICommand StartSessionCommand {
            get {
                return _startSessionCommand ??
                       (_startSessionCommand = new DelegateCommand(StartSession, CanStartSession));
            }
        }

        public ICommand EditStudentCommand {
            get {
                return _editStudentCommand ??
                       (_editStudentCommand = new DelegateCommand(EditStudent, CanEditStudent));
            }
        }

        /// <summary>
        /// Only Return is handled, and it starts a session only when an item is selected.
        /// </summary>
        public ICommand MenuKeyDownCommand {
            get {
                return _menuKeyDownCommand ??
                       (_menuKeyDownCommand = new DelegateCommand<KeyEventArgs>((e) => {
                           if (e.Key == Key.Return) {
                               if (this.CanStartSession()) {
                                   this.StartSession();
                               }
                           }
                       }));
            }
        }

        private bool CanEditStudent()
        {
            return _selectedItem != null;
        }

        /// <summary>
        /// Relies on a selection being present, which the command guarantees through
        /// CanEditStudent.
        /// </summary>
        private void EditStudent()
        {
            if (SelectedItem.IsGroup) {
                EditOrCreateGroup(edit: true);
            } else {
                EditOrCreateStudent(edit: true);
            }
        }

        public event Action<IStudentOrGroupVM> SelectedItemChanged;
        public event Action StudentOrGroupDeleted;

        /// <summary>
        /// A student starts an individual session. A group first has its members counted, and an
        /// empty group gets an info dialog instead of a session. Whatever the outcome, the search
        /// text is then cleared so the full list shows again.
        /// </summary>
        private void StartSession()
        {
            if (_selectedItem.StudentID.HasValue) {
                var id = _selectedItem.StudentID.Value;
                _activeStudentService.CurrentSessionType = SessionType.Individual;
                _activeStudentService.ChangeActiveStudent(id);
                _workModel.StartWorkSession();
            } else if (_selectedItem.GroupID.HasValue) {
                var studsInGroupCount = _repository.DoReadOnly(db => db.GetStudentsInGroupCount(_selectedItem.GroupID.Value));
                if (studsInGroupCount == 0) {
                    MessageDialog.Current.ShowInfoDialog("Golfer group is empty", "Please add users to the golfer group before starting a new session");
                } else {
                    _activeStudentService.CurrentSessionType = SessionType.Group;
                    _activeStudentService.ChangeActiveStudentGroup(_selectedItem.GroupID.Value);
                    _workModel.StartWorkSession();
                }
            }
            this.SearchText = "";
        }

        private bool CanStartSession()
        {
            return _selectedItem != null;
        }

        /// <summary>
        /// Captures the selection up front, so later selection changes do not alter the deletion
        /// target. For a student, the recording count is read for the prompt, for example "Delete
        /// user X? Recordings: 12". The YesNo question is sent through the messenger, and the
        /// answer is handled in DeleteCallback.
        /// </summary>
        private async Task DeleteStudentAsync()
        {
            var studentOrGroupVm = SelectedItem;
            if (studentOrGroupVm == null) {
                Log.VM.Warn("No student or group selected.");
                return;
            }

            string title;
            string message;
            if (studentOrGroupVm.StudentID != null) {
                int nTakes = await _repository.DoReadOnlyAsync(ctx => ctx.GetTakesCountForStudent(studentOrGroupVm.StudentID.Value));
                title = "Delete user";
                message = $"Delete user {studentOrGroupVm.Name}?\r\nRecordings: {nTakes}";
            } else if (studentOrGroupVm.GroupID != null) {
                title = "Delete group";
                message = $"Delete group {studentOrGroupVm.Name}?\r\nNo recordings or users will be deleted.";
            } else {
                throw new NotImplementedException("Neither StudentID nor GroupID was set.")
                    .AddVar(() => studentOrGroupVm.Name);
            }

            // The callback closes over the captured item rather than reading SelectedItem when the
            // answer arrives.
            var action = new NotificationMessageAction<MessageBoxResult>(string.Empty, (result) => { DeleteCallback(result, studentOrGroupVm); });

            var messageToSend = new TelnoRenQuestionDialogMessage(title, message, MessageBoxButton.YesNo, action);
            Messenger.Default.Send(messageToSend);

        }

        /// <summary>
        /// Clears the search whatever the answer. DeleteAsync is not awaited, so the reset happens
        /// while the deletion may still be running.
        /// </summary>
        private void DeleteCallback(MessageBoxResult result, IStudentOrGroupVM studentOrGroupVm)
        {
            if (studentOrGroupVm == null) throw new ArgumentNullException(nameof(studentOrGroupVm));

            if (result == MessageBoxResult.Yes) {
                DeleteAsync(studentOrGroupVm);
            }
            this.SearchText = string.Empty;
        }

        /// <summary>
        /// For a student, the group check is repeated first, and a student whose removal would
        /// empty a group is not deleted. Each job is registered with the please-wait model together
        /// with a shared progress reporter and cancellation source. On success,
        /// StudentOrGroupDeleted is raised. A cancellation is logged as a warning, and other
        /// failures are logged and reported in a dialog message that carries the exception.
        /// </summary>
        private async void DeleteAsync(IStudentOrGroupVM studentOrGroup)
        {
            var progress = new Progress<double>();
            var cts = new System.Threading.CancellationTokenSource();
            try {
                IPleaseWaitJob job;
                if (studentOrGroup.StudentID != null) {
                    if (!(await CanDeleteStudentAsync(_repository, studentOrGroup.StudentID.Value))) {
                        return;
                    }
                    job = _pleaseWaitModel.Add("Deleting user",
                            $"Deleting user {studentOrGroup.Name} and all of the person's recordings.",
                            _repository.DoAsync(db => db.DeleteStudent(studentOrGroup.StudentID.Value, progress, cts.Token)),
                            progress, cts);
                } else if (studentOrGroup.GroupID != null) {
                    job = _pleaseWaitModel.Add("Deleting group",
                        $"Deleting group {studentOrGroup.Name} and all its recordings.",
                        _repository.DoAsync(db => db.DeleteStudentGroup(studentOrGroup.GroupID.Value)),
                        progress, cts);
                } else {
                    throw new NotImplementedException("Neither StudentID nor GroupID was set.")
                        .AddVar(() => studentOrGroup.Name);
                }

                // StudentOrGroupDeleted is raised only after the job's task completes without an
                // exception.
                await job.Task;
                StudentOrGroupDeleted?.Invoke();
                return;
            } catch (OperationCanceledException) {
                Log.VM.Warn("User canceled to delete student.");
            } catch (Exception e) {
                Log.VM.Error(e, "Failed to delete student.");
                Messenger.Default.Send(new TelnoRenDialogMessage("Failed to delete", "Failed to delete user.", MessageBoxButton.OK, TelnoRenDialogsEnum.InformationDialog,
                    data: e));
            }
        }

        /// <summary>
        /// In edit mode, loads the selected student entity. Otherwise the dialog receives null.
        /// StudentToEditOrCreate is read as soon as the event handlers return, so a result is only
        /// picked up if a handler finishes the dialog before returning.
        /// </summary>
        private void EditOrCreateStudent(bool edit = false)
        {
            var editMode = edit ? StudentEditModeEnum.EditStudent : StudentEditModeEnum.NewStudent;

            Student student = null;
            if (editMode == StudentEditModeEnum.EditStudent && SelectedItem != null && SelectedItem.IsStudent) {
                student = _repository.Do(context => context.GetStudent(SelectedItem.StudentID.GetValueOrDefault()));
            }

            // The dialog view model is disposed when this block exits, after its result has been
            // read.
            using (var studentDialogVM = new StudentDialogVM(editMode, student, _repository, _productModel,
                       _generalSettings, _activeStudentService))
            {
                if (edit) {
                    ShowEditStudentDialogEvent?.Invoke(studentDialogVM);
                } else {
                    ShowNewStudentDialogEvent?.Invoke(studentDialogVM);
                }

                var stud = studentDialogVM.StudentToEditOrCreate;
                if (stud != null) {
                    // If the saved student is filtered out or not yet in the bound list, the
                    // lookup gives null and the selection is cleared.
                    var item = _sortedStudentsAndGroups.ToList().FirstOrDefault(s => s.IsStudent && s.StudentID == stud.id);
                    this.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// The selected item's GroupID is passed even when creating a group, while its name is
        /// passed only in edit mode. As with students, the result is read right after the event
        /// handlers return.
        /// </summary>
        private void EditOrCreateGroup(bool edit = false)
        {
            var groupEditMode = edit ? GroupEditModeEnum.EditGroup : GroupEditModeEnum.NewGroup;

            var groupDialogVm = new GroupDialogVM(_activeStudentService.ActiveInstructorId,
                groupEditMode, _repository,
                SelectedItem?.GroupID,
                edit ? SelectedItem?.Name : string.Empty);

            if (edit) {
                ShowEditStudentGroupDialogEvent?.Invoke(groupDialogVm);
            } else {
                ShowNewStudentGroupDialogEvent?.Invoke(groupDialogVm);
            }

            var group = groupDialogVm.GroupToEditOrCreate;
            if (group != null)
            {
                // Looks only in the filtered, bound list, so a group that is not shown there
                // leaves SelectedItem null.
                var item = this._sortedStudentsAndGroups.ToList().FirstOrDefault(s => s.GroupID == group.id);
                this.SelectedItem = item;
            }
        }

        /// <summary>
        /// Disposing _cds ends the list pipeline, and DisposeMany then disposes the remaining row
        /// view models.
        /// </summary>
        public void Dispose()
        {
            _filterReapplySubject.Dispose();
            _filterSubject.Dispose();
            _sortObservable.Dispose();
            _cds.Dispose();
        }
    }
}
