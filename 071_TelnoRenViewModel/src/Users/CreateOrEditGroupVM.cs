/*
 * Backs a dialog that creates a new student group or edits an existing one. A messenger message
 * picks the mode, the user moves students between an available list and a selected list, and Save
 * writes the group and its members. The selected students sit in a SourceList that is sorted and
 * bound on the UI scheduler, and each change re-runs the available-list filter so selected
 * students drop out of it. Rows are rewired between AddStudent and RemoveStudent as they move, so
 * one click event toggles membership. Dispose tears down the subjects, the list, the subscriptions
 * and the messenger registration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;

namespace TelnoRen.ViewModel.Users
{
    public class CreateOrEditGroupVM : ViewModelDialogReactiveBase, IDisposable, ICreateOrEditGroupVM
    {
        private readonly IActiveStudentService _activeStudentService;
        private readonly IUnitOfWork _unitOfWork;
        private ICommand _saveCommand;
        private readonly GeneralSettings _generalSettings;
        private int? _id;
        private string _name;
        private readonly SourceList<IStudentOrGroupVM> _selectedStudents;
        private string _searchStudentText;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedSelectedStudents;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedAvailableStudents;
        private readonly IWorkModel _workModel;

        /// <summary>
        /// With a buffer of one, the Filter subscribes late and still receives the latest reapply
        /// signal.
        /// </summary>
        private readonly ReplaySubject<Unit> _filterReapplySubject = new ReplaySubject<Unit>(bufferSize: 1);
        private readonly DisposableGroup _cds = new ();
        private readonly IMessageDialogService _messageDialogService;

        public CreateOrEditGroupVM(IActiveStudentService activeStudentService, IWorkModel workModel, IStudentsAndGroupsModel studentsAndGroupsModel,
       GeneralSettings generalSettings, IUnitOfWork unitOfWork, IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            // The predicate object never changes. It reads SearchStudentText and
            // SortedSelectedStudents each time it runs, so new values take effect only when
            // _filterReapplySubject fires.
            var searchStudentBroadcast = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterAvailableStudents);
            _selectedStudents = new SourceList<IStudentOrGroupVM>();

            // The comparer is built once from the model's sorting at construction, and both lists
            // share it.
            var studentsSortBroadcast = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(studentsAndGroupsModel.SelectedSorting));

            // The reapply signal is raised after Bind, so the filter sees the updated
            // SortedSelectedStudents. AutoRefresh re-sorts when a selected row's properties
            // change.
            _selectedStudents.Connect()
                    .AutoRefresh()
                    .Sort(studentsSortBroadcast)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .Bind(out _sortedSelectedStudents)
                .Do(_ => _filterReapplySubject.OnNext(Unit.Default))
                .Subscribe()
                .AddTo(_cds);

            // Each regular student becomes a new row view model. DisposeMany disposes rows that
            // leave this pipeline.
            studentsAndGroupsModel.RegularStudents
                .Connect()
                .Transform(TransformIntoViewModel)
                .Filter(searchStudentBroadcast, _filterReapplySubject)
                .Sort(studentsSortBroadcast)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedAvailableStudents)
                .DisposeMany()
                .Subscribe()
                .AddTo(_cds);

            // StartMode runs whenever a CreateOrEditGroupMessage is sent while this instance is
            // registered.
            Messenger.Default.Register<CreateOrEditGroupMessage>(this, StartMode);
        }

        /// <summary>
        /// A new row starts wired to AddStudent, so its first click selects it.
        /// </summary>
        private IStudentOrGroupVM TransformIntoViewModel(Student student)
        {
            var stVm = new StudentOrGroupVM(student, _generalSettings);
            stVm.SelectItemRequested += AddStudent;

            return stVm;
        }

        
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }
        
        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedAvailableStudents => _sortedAvailableStudents;

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedSelectedStudents => _sortedSelectedStudents;

        public event Action PostSaveGroupRequested;
        
        private void StartMode(CreateOrEditGroupMessage group)
        {
            if (group.IsNew)
            {
                StartNewMode();
                return;
            }
                
            StartEditMode(group.Id, group.Name);
        }

        /// <summary>
        /// Copying Items with ToList first lets RemoveStudent change the source list during the
        /// loop.
        /// </summary>
        public void StartNewMode()
        {
            _id = null;
            Name = string.Empty;
            // Each row is released through RemoveStudent, so a reused row from the available list
            // is unselected and wired to AddStudent again.
            _selectedStudents.Items.ToList().ForEach(RemoveStudent);
        }

        /// <summary>
        /// Members are loaded from the database as new row view models, separate from the available
        /// rows. For example, if the group holds IDs 5 and 9, both appear as selected and the
        /// available rows with those IDs are filtered out.
        /// </summary>
        private void StartEditMode(int id, string name)
        {
            _id = id;
            Name = name;
            _selectedStudents.Items.ToList().ForEach(RemoveStudent);

            foreach (var student in _unitOfWork.DoReadOnly(ctx => ctx.GetStudentsInGroup(_id.Value)))
            {
                var studentVm = TransformIntoViewModel(student);
                AddStudent(studentVm);
            }
        }

        /// <summary>
        /// A row is shown only when the search matches and no selected row has the same StudentID,
        /// so matching is by ID and not by instance.
        /// </summary>
        private bool FilterAvailableStudents(IStudentOrGroupVM student)
        {
            var searchPartOfNameMatch = SearchFilters
                .SearchMatchesPartOfName(SearchStudentText, student);

            return searchPartOfNameMatch && SortedSelectedStudents.All(a => a.StudentID != student.StudentID);
        }

        /// <summary>
        /// IsSearching is true only for the duration of the setter. The filter is reapplied only
        /// when the text actually changes.
        /// </summary>
        public string SearchStudentText
        {
            get => _searchStudentText;
            set
            {
                _workModel.IsSearching = true;

                if (_searchStudentText != value)
                {
                    this.RaiseAndSetIfChanged(ref _searchStudentText, value);
                    _filterReapplySubject.OnNext(Unit.Default);
                }

                _workModel.IsSearching = false;
            }
        }
        
        
        /// <summary>
        /// Unsubscribing before subscribing keeps exactly one handler on the row, so the next click
        /// removes it.
        /// </summary>
        private void AddStudent(IStudentOrGroupVM studentVM)
        {
            studentVM.IsSelected = true;
            studentVM.SelectItemRequested -= AddStudent;
            studentVM.SelectItemRequested += RemoveStudent;

            _selectedStudents.Add(studentVM);
        }

        /// <summary>
        /// This mirrors AddStudent. The row is unmarked and rewired so the next click adds it back.
        /// </summary>
        private void RemoveStudent(IStudentOrGroupVM studentVM)
        {
            studentVM.IsSelected = false;
            studentVM.SelectItemRequested -= RemoveStudent;
            studentVM.SelectItemRequested += AddStudent;

            _selectedStudents.Remove(studentVM);
        }


        /// <summary>
        /// The command is created on first access. Its can-execute value is recomputed from CanSave
        /// whenever Name or the selected count changes.
        /// </summary>
        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = ReactiveCommand.Create(Save,
                       this.WhenAnyValue(x => x.Name).CombineLatest(_selectedStudents.CountChanged,
                           (_, _) => CanSave()))); }
        }

        /// <summary>
        /// CanSave is checked again here because Save can run even when the command's can-execute
        /// value is stale.
        /// </summary>
        private void Save()
        {
            if (!CanSave()) { return; }
            if (!ValidateExisting()) { return; }
            // The dialog closes only after the write returns. A failed write is logged and shown,
            // and the dialog stays open.
            try
            {
                PersistOnDatabase();
            }
            catch (Exception ex)
            {
                SaveException(ex);
                return;
            }
            RaiseCloseDialog();
            PostSaveGroupRequested?.Invoke();
        }

        /// <summary>
        /// Trimming assigns Name, which raises a change notification. Edit mode skips the duplicate
        /// check. A new name is compared trimmed and case-insensitively, so " Team A " clashes with
        /// an existing "team a", shows the dialog and returns false. A read failure is logged and
        /// also returns false.
        /// </summary>
        private bool ValidateExisting()
        {
            try
            {
                var allStudentGroups = _unitOfWork.DoReadOnly(db => db.GetAllStudentGroups());
                
                Name = Name.Trim();

                if (_id.HasValue || allStudentGroups.Any(group => string.Equals(group.Name.Trim(), Name, StringComparison.InvariantCultureIgnoreCase)) == false)
                    return true;

                var callback = new NotificationMessageAction<MessageBoxResult>(string.Empty, _ => { });
                var dialogMessage = new TelnoRen.Model.Interfaces.Messages.TelnoRenQuestionDialogMessage("Group exists", Loc.Service.GetFormattedString("User.Group.NameAlreadyExists", Name), MessageBoxButton.OK, callback);
                Messenger.Default.Send(dialogMessage);
                return false;
                
            }
            catch (Exception ex)
            {
                SaveException(ex);
                return false;
            }
        }

        /// <summary>
        /// Adding and updating run inside one Do call. A new group's Id is stored, so a second Save
        /// in the same session updates the group instead of adding another.
        /// </summary>
        private void PersistOnDatabase()
        {
            _unitOfWork.Do(ctx =>
            {
                // If we are in "add mode" then save it and get the ID back.
                if (!_id.HasValue)
                {
                    var group = ctx.AddGroupToInstructor(_activeStudentService.ActiveInstructorId, new StudentGroup { Name = Name });
                    _id = group?.Id;
                }
                else
                {
                    ctx.UpdateGroup(_id.Value, group => { group.Name = Name; });
                }

                // If adding returned no group, _id stays null and membership is not written.
                if (!_id.HasValue)
                {
                    return;
                }

                // Membership is replaced with the selected IDs. StudentID is assumed non-null for
                // every selected row.
                ctx.SetStudentsInGroup(_id.Value, _selectedStudents.Items.Select(s => s.StudentID!.Value).ToList());
            });
        }

        /// <summary>
        /// The error is both logged and shown to the user. Callers then return without closing the
        /// dialog.
        /// </summary>
        private void SaveException(Exception exception)
        {
            Log.VM.Error(exception, "Error saving group.");
            _messageDialogService.ShowErrorDialog($"Failed to save", "Failed to save group, please try again.\n\nIf the problem persists, please try to restart TelnoRen.");
        }

        /// <summary>
        /// Save requires a non-blank name and at least one selected student.
        /// </summary>
        private bool CanSave()
        {
            return !string.IsNullOrWhiteSpace(Name) && _selectedStudents.Items.Any();
        }
        
        /// <summary>
        /// The messenger is unregistered so StartMode no longer runs on this instance. Disposing
        /// _cds ends both list pipelines.
        /// </summary>
        public void Dispose()
        {
            _filterReapplySubject.Dispose();
            _selectedStudents.Dispose();
            Messenger.Default.Unregister<CreateOrEditGroupMessage>(this, StartMode);
            _cds?.Dispose();
        }
    }
}
