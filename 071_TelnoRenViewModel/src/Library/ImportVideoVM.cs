/*
 * A dialog view model that lists students so one can be picked as the import target. Students from
 * the model are wrapped in StudentOrGroupVM, filtered by SearchText, sorted by the model's
 * selected sorting, and bound on the UI scheduler into StudentsAndGroups. Editing SearchText
 * reruns the same filter predicate, and changing the model's sorting pushes a new comparer. While
 * nothing is selected, an added item matching the active student becomes the selection, which
 * enables saving. Save and Cancel set Cancelled and close the dialog.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.WpfFramework.VM;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;

namespace TelnoRen.ViewModel.Library
{
    public sealed class ImportVideoVM : ViewModelDialogReactiveBase, IImportVideoVM
    {
        private readonly DisposableGroup _cds;
        /// <summary>
        /// Holds a single predicate, FilterStudents, which reads SearchText each time it runs, so a
        /// new search only needs a reapply signal rather than a new predicate.
        /// </summary>
        private readonly BehaviorSubject<Func<IStudentOrGroupVM, bool>> _filterSubject;
        /// <summary>
        /// Replays the latest reapply request to the filter stage even if it subscribes after the
        /// signal was sent.
        /// </summary>
        private readonly ReplaySubject<Unit> _filterReapplySubject = new ReplaySubject<Unit>(1);
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private readonly IUnitOfWork _unitOfWork;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
        private readonly GeneralSettings _generalSettings;
        private ReactiveCommand<Unit, Unit> _cancelCommand;
        private ReactiveCommand<Unit, Unit> _saveCommand;
        private string _searchText;
        private IStudentOrGroupVM _selectedStudent;
        private ReactiveCommand<Unit, Unit> _showNewStudentDialogCommand;
        private ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
        private bool _canSave;
        private readonly IActiveStudentService _activeStudentService;
        private ObservableAsPropertyHelper<bool> _supportCreateStudent;
        /// <summary>
        /// Set only while Save or Cancel closes the dialog, so OnClosing can tell those closes
        /// apart from the window being closed directly.
        /// </summary>
        private bool _isClosingProgrammatically;

        public ImportVideoVM(IStudentsAndGroupsModel studentsAndGroupsModel, IUnitOfWork unitOfWork, GeneralSettings generalSettings,
            IActiveStudentService activeStudentService, ICreateOrEditStudentVM createOrEditStudentVM, IFeatureFlagsModel featureFlagsModel)
        {
            _generalSettings = generalSettings;
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _unitOfWork = unitOfWork;
            _cds = new DisposableGroup();
            CreateOrEditStudent = createOrEditStudentVM;

            _filterSubject = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterStudents);
            _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));
            // Every change to the model's sorting builds a fresh comparer and pushes it, which
            // makes the Sort stage reorder the whole list.
            _cds.Add(_studentsAndGroupsModel.WhenPropertyChanged(vm => vm.SelectedSorting)
                .Subscribe(value =>
                    {
                        _sortObservable.OnNext(new StudentOrGroupComparer(value.Value));
                    }));

            // The Catch logs the error and completes the stream, so SelectedSorting keeps its last
            // value afterwards.
            _cds.Add(_studentsAndGroupsModel.WhenAnyValue(model => model.SelectedSorting)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when determining the selected sorting settings");
                    return Observable.Empty<StudentOrGroupSortSettings>();
                })
                .ToProperty(this, vm => vm.SelectedSorting, out _selectedSorting));
            // Transform runs before Filter so the predicate sees view models. ObserveOn comes
            // before Bind so the bound collection changes only on the UI thread. Do runs after
            // Bind so the selected item is already in the collection. DisposeMany disposes view
            // models that are removed.
            _cds.Add(studentsAndGroupsModel.Students.Connect()
                .Transform(CreateViewModel)
                .Filter(_filterSubject, _filterReapplySubject)
                .Sort(_sortObservable, SortOptimisations.None)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedStudentsAndGroups)
                .Do(SetSelectedStudentToActiveStudentIfNotSet)
                .DisposeMany()
                .Subscribe());

            // CombineLatest emits only after both sources have emitted once. For example, with a
            // maximum of 5 users, a count of 4 gives true and a count of 5 gives false.
            _cds.Add(Observable.CombineLatest(featureFlagsModel.Users.MaxUsers, _studentsAndGroupsModel.RegularStudents.CountChanged, (max, current) => current < max)
                .ToProperty(this, s => s.SupportCreateStudent, out _supportCreateStudent));
        }

        /// <summary>
        /// Only Add changes are checked, and the match is made on the student ID. Once a match sets
        /// the selection, later change sets return early.
        /// </summary>
        private void SetSelectedStudentToActiveStudentIfNotSet(IChangeSet<IStudentOrGroupVM, string> set)
        {
            if (SelectedStudent is not null)
                return;

            foreach (var change in set)
            {
                if (change.Reason == ChangeReason.Add)
                {
                    if (change.Current.StudentID == _activeStudentService.ActiveStudent?.Id)
                    {
                        SelectedStudent = change.Current;
                    }
                }
            }
        }

        public List<StudentOrGroupSortSettings> SortOptions => _studentsAndGroupsModel.SortOptions;

        public ICommand? MenuKeyDownCommand => null;

        public ICreateOrEditStudentVM CreateOrEditStudent { get; }

        public StudentOrGroupSortSettings SelectedSorting
        {
            get => _selectedSorting.Value;
            // The value is written to the model, and the WhenAnyValue pipeline carries it back
            // into the getter and into a new comparer.
            set => _studentsAndGroupsModel.SelectedSorting = value;
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> StudentsAndGroups => _sortedStudentsAndGroups;

        public event Action<IStudentOrGroupVM>? SelectedStudentChanged;

        public bool CanSave
        {
            get => _canSave;
            set => this.RaiseAndSetIfChanged(ref _canSave, value);
        }

        /// <summary>
        /// Each command is created on first access and cached in its field.
        /// </summary>
        public ICommand SaveCommand => _saveCommand ??= ReactiveCommand.Create(Save);

        public ICommand CancelCommand => _cancelCommand ??= ReactiveCommand.Create(Cancel);

        public bool Cancelled { get; private set; }

        public ICommand ShowNewStudentDialogCommand
            => _showNewStudentDialogCommand ??= ReactiveCommand.Create(() => NewStudentViewRequested?.Invoke());

        public event Action? NewStudentViewRequested = () => { };

        /// <summary>
        /// The lookup runs inside a read-only unit of work. A null selection, or one without a
        /// StudentID, gives null.
        /// </summary>
        public Student? GetStudentFromVM(IStudentOrGroupVM? selectedStudent)
        {
            return _unitOfWork.DoReadOnly(context =>
            {
                var studentOrGroupId = selectedStudent?.StudentID;
                if (studentOrGroupId.HasValue)
                    return context.GetStudent(studentOrGroupId.Value);
                return null;
            });
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _searchText, value);
                // Sent after every assignment, even an unchanged one, so the filter always reruns.
                _filterReapplySubject.OnNext(Unit.Default);
            }
        }

        public IStudentOrGroupVM SelectedStudent
        {
            get => _selectedStudent;
            set
            {
                this.RaiseAndSetIfChanged(ref _selectedStudent, value);
                // CanSave follows whether anything is selected. The event fires on every
                // assignment, including repeats of the same value.
                CanSave = value != null;
                SelectedStudentChanged?.Invoke(_selectedStudent);
            }
        }

        public bool SupportCreateStudent => _supportCreateStudent.Value;

        public void Dispose()
        {
            _filterReapplySubject.Dispose();
            _filterSubject.Dispose();
            _sortObservable.Dispose();
            _cds.Dispose();
        }

        /// <summary>
        /// Only Student items are accepted. Any other type throws inside the pipeline.
        /// </summary>
        private IStudentOrGroupVM CreateViewModel(object arg)
        {
            return arg switch
            {
                Student student => new StudentOrGroupVM(student, _generalSettings),
                _ => throw new ArgumentException("Not a valid type")
            };
        }

        private bool FilterStudents(IStudentOrGroupVM studentOrGroup)
        {
            return SearchFilters.SearchMatchesPartOfName(SearchText, studentOrGroup);
        }

        public override void OnClosing(object? sender, CancelEventArgs e)
        {
            // Runs the base closing logic first, then decides Cancelled.
            base.OnClosing(sender, e);
            // A close from the window itself, not from Save or Cancel, counts as cancelled.
            if (!_isClosingProgrammatically)
            {
                Cancelled = true;
            }
        }

        private void Save()
        {
            // If closing reaches OnClosing during RaiseCloseDialog, the flag keeps it from
            // overwriting Cancelled. The finally block clears the flag even if the close throws.
            _isClosingProgrammatically = true;
            try
            {
                Cancelled = false;

                RaiseCloseDialog();
            }
            finally
            {
                _isClosingProgrammatically = false;
            }
        }

        private void Cancel()
        {
            // Same steps as Save, except Cancelled is set to true.
            _isClosingProgrammatically = true;
            try
            {
                Cancelled = true;

                RaiseCloseDialog();
            }
            finally
            {
                _isClosingProgrammatically = false;
            }
        }
    }
}
