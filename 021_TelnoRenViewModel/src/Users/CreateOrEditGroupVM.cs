/*
 * A dialog view model for creating a new student group or editing an existing one. Two DynamicData
 * pipelines feed the view. Selected students flow from a SourceList into SortedSelectedStudents.
 * Regular students from the shared model are wrapped in view models, filtered by search text and
 * by not being selected already, sorted, and bound to SortedAvailableStudents. A
 * CreateOrEditGroupMessage chooses new or edit mode. Save checks the name against stored groups,
 * writes the group and its member IDs in one repository call, then closes the dialog and raises
 * PostSaveGroupRequested.
 */
using GalaSoft.MvvmLight.Messaging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DynamicData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Persistence.DB;
using MelraLin.WPF.VM;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using System.Reactive.Linq;
using TelnoRen.Utilities;
using ThreadingDiscipline = TelnoRen.Utilities.Threads.ThreadingDiscipline;
using TelnoRen.Utilities.Filtering;
using TelnoRen.ViewModel.Interfaces.Strokes.Filtering;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;

namespace TelnoRen.ViewModel.Users {
    public class CreateOrEditGroupVM : ViewModelDialogReactiveBase, IDisposable, ICreateOrEditGroupVM {
        private ICommand _saveCommand;
        /// <summary>
        /// Null means the group is new. It is set after the insert, so later saves follow the
        /// update path.
        /// </summary>
        private int? _id;
        private string _name;
        private string _searchStudentText;
        /// <summary>
        /// The buffer of one keeps the latest reapply signal, so a signal sent before the
        /// available-student filter subscribes still reaches it.
        /// </summary>
        private readonly ReplaySubject<System.Reactive.Unit> _filterReapplySubject = new ReplaySubject<System.Reactive.Unit>(1);
        private readonly SourceList<IStudentOrGroupVM> _selectedStudents;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedAvailableStudents;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedSelectedStudents;
        /// <summary>
        /// Holds both pipeline subscriptions until Dispose.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        private readonly IWorkModel _workModel;
        private readonly GeneralSettings _generalSettings;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IDbRepository _dbRepository;

        public CreateOrEditGroupVM(IActiveStudentService activeStudentService, IWorkModel workModel ,IStudentsAndGroupsModel studentsAndGroupsModel, GeneralSettings generalSettings, IDbRepository dbRepository) {
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));

            var filterSubject = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterAvailableStudents);
            _selectedStudents = new SourceList<IStudentOrGroupVM>();
            // Both lists share this comparer, taken from the model's sorting at construction.
            // Nothing here pushes a new comparer, so the order stays fixed for this instance.
            var comparerSubjectSelected = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(studentsAndGroupsModel.SelectedSorting));


            // AutoRefresh re-sorts when an item's properties change. Do runs after Bind, so
            // SortedSelectedStudents already holds the change when the reapply signal makes the
            // available filter read it. That is how an added student leaves the available list and
            // a removed one comes back.
            _selectedStudents.Connect()
                .AutoRefresh()
                .Sort(comparerSubjectSelected)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedSelectedStudents)
                .Do(_ => _filterReapplySubject.OnNext(System.Reactive.Unit.Default))
                .Subscribe()
                .AddTo(_cds);
            
            // Each source student gets a new view model. DisposeMany disposes view models whose
            // students leave the source list.
            studentsAndGroupsModel.RegularStudents.Connect()
                .Transform(TransformIntoViewModel)
                .Filter(filterSubject, _filterReapplySubject)
                .Sort(comparerSubjectSelected)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedAvailableStudents)
                .DisposeMany()
                .Subscribe()
                .AddTo(_cds);

            Messenger.Default.Register<CreateOrEditGroupMessage>(this, StartMode);
        }

        /// <summary>
        /// Starts each view model in the unselected role: its SelectItemRequested adds it to the
        /// group.
        /// </summary>
        private IStudentOrGroupVM TransformIntoViewModel(IStudentInfo student) {
            var vm = new StudentOrGroupVM(student, _generalSettings);
            vm.SelectItemRequested += AddStudent;
            return vm;
        }

        public string Name {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedAvailableStudents => _sortedAvailableStudents;
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedSelectedStudents => _sortedSelectedStudents;

        public event Action PostSaveGroupRequested;

        private void StartMode(CreateOrEditGroupMessage group) {
            if (group.IsNew) {
                StartNewMode();
            }
            else {
                StartEditMode(group.Id, group.Name);
            }
        }

        /// <summary>
        /// Clears every trace of an earlier group, so the same instance can be reused for a new
        /// one.
        /// </summary>
        public void StartNewMode() {
            _id = null;
            Name = string.Empty;
            _selectedStudents.Clear();
        }

        /// <summary>
        /// Members are loaded as fresh view models, not the instances in the available list. The
        /// filter matches by StudentID, though. For a group holding students 3 and 7, the selected
        /// list gets new objects for 3 and 7, and IDs 3 and 7 disappear from the available list.
        /// </summary>
        private void StartEditMode(int id, string name) {
            _id = id;
            Name = name;
            _selectedStudents.Clear();
            var students = _dbRepository.DoReadOnly(ctx => ctx.GetStudentsInGroup(_id.Value));
            foreach (var student in students) {
                var studentVm = TransformIntoViewModel(student);
                AddStudent(studentVm);
            }
        }

        /// <summary>
        /// A student is available when the search text matches part of its name and no selected
        /// student has the same ID.
        /// </summary>
        private bool FilterAvailableStudents(IStudentOrGroupVM student) {
            return SearchFilters.SearchMatchesPartOfName(SearchStudentText, student) && SortedSelectedStudents.All(a => a.StudentID != student.StudentID);
        }

        public string SearchStudentText {
            get => _searchStudentText;
            set {
                // IsSearching is true only while the setter runs, and it is reset even when the
                // value is unchanged.
                _workModel.IsSearching = true;
                // Skips the reapply signal when the text is the same, so the list is not filtered
                // again needlessly.
                if (_searchStudentText != value) {
                    this.RaiseAndSetIfChanged(ref _searchStudentText, value);
                    _filterReapplySubject.OnNext(System.Reactive.Unit.Default);
                }
                _workModel.IsSearching = false;
            }
        }

        /// <summary>
        /// Swaps the handler so the next request on this view model removes it. Unsubscribing first
        /// keeps only one handler attached.
        /// </summary>
        private void AddStudent(IStudentOrGroupVM studentVM) {
            studentVM.IsSelected = true;
            studentVM.SelectItemRequested -= AddStudent;
            studentVM.SelectItemRequested += RemoveStudent;
            _selectedStudents.Add(studentVM);
        }

        private void RemoveStudent(IStudentOrGroupVM studentVM) {
            studentVM.IsSelected = false;
            studentVM.SelectItemRequested -= RemoveStudent;
            studentVM.SelectItemRequested += AddStudent;
            _selectedStudents.Remove(studentVM);
        }

        /// <summary>
        /// Created on first access. It can run only when the name is not blank and at least one
        /// student is selected.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave));

        /// <summary>
        /// Order matters: validate, persist, then close and notify. On any failure the method
        /// returns early, so the dialog stays open with its state intact.
        /// </summary>
        private void Save() {
            if (!ValidateExisting()) {
                return;
            }
            try {
                PersistOnDatabase();
            }
            catch (Exception exception) {
                SaveException(exception);
                return;
            }
            RaiseCloseDialog();
            PostSaveGroupRequested?.Invoke();
        }

        /// <summary>
        /// Writes the trimmed name back through the setter. Edits skip the duplicate check. For new
        /// groups both sides are trimmed and compared without case, so " Math " clashes with a
        /// stored "math".
        /// </summary>
        private bool ValidateExisting() {
            try {
                var groups = _dbRepository.DoReadOnly(db => db.GetAllStudentGroups());
                Name = Name.Trim();
                if(_id.HasValue || !groups.Any(group => string.Equals(group.Name.Trim(), Name, StringComparison.InvariantCultureIgnoreCase))) {
                    return true;
                }
                // The OK reply needs no action, so the callback is empty.
                var okResult = new NotificationMessageAction<MessageBoxResult>(string.Empty, _ => { });
                var msg = new TelnoRenQuestionDialogMessage("Group exists", $"Group '{Name}' already exists. Please change group name", MessageBoxButton.OK, okResult);
                Messenger.Default.Send(msg);
                return false;
            }
            catch (Exception exception) {
                SaveException(exception);
                return false;
            }
        }
        

        /// <summary>
        /// _id is assigned inside the same call, so SetStudentsInGroup below, and any later save,
        /// use the new group's id.
        /// </summary>
        private void PersistOnDatabase() {
            _dbRepository.Do(dbSession => {
                if (!_id.HasValue) {
                    var newGroup = new StudentGroup() {
                        Name = Name
                    };
                    var dbGroup = dbSession.AddGroupToInstructor(_activeStudentService.ActiveInstructorId, newGroup);
                    _id = dbGroup.id;
                }
                else {
                    dbSession.UpdateGroup(_id.Value, group => {
                        group.Name = Name;
                    });
                }
                // Replaces the group's membership with the IDs of the currently selected view
                // models.
                dbSession.SetStudentsInGroup(_id.Value, _selectedStudents.Items.Select(s => s.StudentID.Value).ToList());
            });
        }

        /// <summary>
        /// Logs the exception and shows a generic error dialog; the caller decides whether to
        /// abort.
        /// </summary>
        private void SaveException(Exception exception) {
            Log.VM.Error(exception, "Error saving group.");
            MessageDialog.Current.ShowErrorDialog("Failed to save", "Failed to save group, please try again.\n\nIf the problem persists, please try to restart TelnoRen.");
        }

        private bool CanSave() {
            return !string.IsNullOrWhiteSpace(Name) && _selectedStudents.Items.Any();
        }

        /// <summary>
        /// Unregistering stops StartMode from running on a disposed instance; _cds ends both
        /// pipelines.
        /// </summary>
        public void Dispose() {
            _filterReapplySubject.Dispose();
            _selectedStudents.Dispose();
            Messenger.Default.Unregister<CreateOrEditGroupMessage>(this, StartMode);
            _cds?.Dispose();
        }
    }
}
