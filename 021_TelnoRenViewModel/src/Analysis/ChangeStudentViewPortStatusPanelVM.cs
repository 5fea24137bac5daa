/*
 * Drives a per-viewport panel for reassigning the active playback take to a different student. The
 * model's sorted student list feeds two pipelines: an unfiltered one used to find the take's
 * current owner, and a search-filtered, re-sortable one shown as the pick list. When a take opens,
 * its owner is looked up by student ID. The user then opens the picker, selects a student and
 * saves, which asks the model to move the take. The selection, search text, checkbox and command
 * handlers share the panel's visibility flags, and every constructor subscription is collected in
 * one group that Dispose releases.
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
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using SystemStateEnum = TelnoRen.Model.Interfaces.SystemStateEnum;

namespace TelnoRen.ViewModel.Analysis;

public sealed partial class ChangeStudentViewPortStatusPanelVM : ReactiveObject, IDisposable, IChangeStudentViewPortStatusPanelVM
{
    private readonly GeneralSettings _generalSettings;
    private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
    /// <summary>
    /// Every student, unfiltered and including read-only ones; it is used only to resolve a take's
    /// owner.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _students;
    /// <summary>
    /// The pick list: it excludes read-only students, matches SearchText and is ordered by the
    /// comparer held in _sortObservable.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedAvailableStudents;
    private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
    private readonly BehaviorSubject<Func<IStudentOrGroupVM, bool>> _filterSubject;
    /// <summary>
    /// Ticks whenever SearchText is set, so the filter predicate, which reads SearchText at
    /// evaluation time, is re-run over all items.
    /// </summary>
    private readonly BehaviorSubject<Unit> _filterReapplySubject = new BehaviorSubject<Unit>(Unit.Default);
    private readonly ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
    private IStudentOrGroupVM _selectedItem;
    private IStudentOrGroupVM _currentStudentOrGroup;
    private bool _studentChecked;
    private bool _isSaveButtonEnabled;
    private bool _isDisposed;
    /// <summary>
    /// The take for this viewport, recorded once an owner with a student ID and a loaded take are
    /// both known; SaveNewStudentCommand changes this entry's student.
    /// </summary>
    private PlaybackModelTakeEntry _currentTakeEntry;
    private ICommand _changeStudentCommand;
    private ICommand _cancelChangeStudentCommand;
    private ICommand _saveNewStudentCommand;
    private ICommand _showAvailableStudentsListCommand;
    private string _searchText;
    private readonly DisposableGroup _cds = new();

    public ChangeStudentViewPortStatusPanelVM(IStudentsAndGroupsModel studentsAndGroupsModel, GeneralSettings generalSettings, ViewPort viewPort, IPlaybackModel playbackModel, ISystemStateModel systemStateModel)
    {
        _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
        _studentsAndGroupsModel = studentsAndGroupsModel;
        // Created before the pick-list pipeline, which subscribes to it.
        _filterSubject = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterStudentsAndGroups);

        var activeTakeObservable = viewPort == ViewPort.A
            ? playbackModel.ActivePlaybackTakeA
            : playbackModel.ActivePlaybackTakeB;

        // Seeded with the current sorting so the first Sort has a comparer; each later
        // SelectedSorting change pushes a new comparer and re-sorts the pick list.
        _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));
        _studentsAndGroupsModel.WhenPropertyChanged(vm => vm.SelectedSorting)
            .SubCatchLog(value => _sortObservable.OnNext(new StudentOrGroupComparer(value.Value))).AddTo(_cds);

        // Mirrors the model's sorting for binding; on error it logs and stops updating, keeping
        // the last value.
        _selectedSorting = _studentsAndGroupsModel
            .WhenAnyValue(model => model.SelectedSorting)
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, $"Error when determining the selected sorting");
                return Observable.Empty<StudentOrGroupSortSettings>();
            })
            .ToProperty(this, vm => vm.SelectedSorting).AddTo(_cds);

        // Transform runs separately in each pipeline, so the two collections hold distinct
        // view-model instances for the same student; code comparing across them uses StudentID,
        // not references.
        _studentsAndGroupsModel.SortedStudents.Connect()
            .Transform(CreateViewModel)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _students)
            .DisposeMany()
            .SubCatchLog()
            .AddTo(_cds);

        _studentsAndGroupsModel.SortedStudents.Connect()
            .Transform(CreateViewModel)
            .Filter(_filterSubject, _filterReapplySubject)
            .Sort(_sortObservable)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _sortedAvailableStudents)
            .DisposeMany()
            .SubCatchLog()
            .AddTo(_cds);

        // Records the take only when the owner has a student ID and the take is loaded; a group
        // owner or an empty take leaves the previous entry in place.
        this.WhenPropertyChanged(vm => vm.CurrentStudentOrGroup)
            .CombineLatest(activeTakeObservable, (studentID, take) => (studentID: studentID.Value?.StudentID, take))
            .Where(v => (v.studentID is not null && v.take?.Take != null))
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .SubCatchLog(v => _currentTakeEntry = v.take)
            .AddTo(_cds);

        // Each newly opened take resets the displayed owner to that take's student.
        activeTakeObservable.Where(v => v?.Take is not null)
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Subscribe(take =>
            {
                SetCurrentStudentOrGroupFromOpenedTake(take.Take?.Entity);
            })
            .AddTo(_cds);

        // Runs after both pipelines exist, so the reapply tick re-filters them with an empty
        // search.
        SearchText = string.Empty;

        // The change control is shown only in Analysis (Playback) state with a take loaded.
        // DistinctUntilChanged skips repeated states so the flag is not recomputed needlessly.
        systemStateModel.SystemStateObservable
            .DistinctUntilChanged()
            .CombineLatest(activeTakeObservable, (state, take) => (state, take))
            .Subscribe(res => ShowChangeUserSelector = res is { state: SystemStateEnum.Playback, take.Take: not null })
            .AddTo(_cds);
    }

    private void SetCurrentStudentOrGroupFromOpenedTake(Take take)
    {
        // A take with no session or no student leaves the current owner unchanged.
        int? studentIdForTake = take.Session?.Student?.Id;
        if (studentIdForTake is null)
        {
            return;
        }

        // If the student is not in _students yet, the owner becomes null.
        IStudentOrGroupVM? takeStudent = _students.FirstOrDefault(s => take.Session!.Student is not null
                                                                       && s.IsStudent is true
                                                                       && s.StudentID == studentIdForTake
        );
        CurrentStudentOrGroup = takeStudent;
    }

    public StudentOrGroupSortSettings SelectedSorting
    {
        get => _selectedSorting.Value;
        // The value is written to the model; it comes back through the constructor subscriptions,
        // which update this getter and re-sort the pick list.
        set => _studentsAndGroupsModel.SelectedSorting = value;
    }

    private IStudentOrGroupVM CreateViewModel(object arg)
    {
        if (arg is not Student student)
        {
            // A non-Student item throws inside Transform and surfaces as an error in that
            // pipeline.
            throw new ArgumentException($"Not a valid type");
        }

        return new StudentOrGroupVM(student, _generalSettings);
    }

    private bool FilterStudentsAndGroups(IStudentOrGroupVM studentOrGroupVM)
    {
        return SearchFilters.SearchMatchesPartOfName(SearchText, studentOrGroupVM)
               && studentOrGroupVM?.StudentDetails?.IsReadOnly == false;
    }

    private void HandleChangeStudent()
    {
        ShowChangeStudent = true;
    }

    private void HandleCancelChangeStudent()
    {
        ShowChangeStudent = false;
        ShowAvailableStudentsList = false;

        // IDs are compared because the selection and the owner come from different collections. If
        // they match, including both being null, the selection and search are kept; otherwise both
        // are cleared.
        if (_selectedItem?.StudentID == _currentStudentOrGroup?.StudentID)
        {
            return;
        }

        SelectedItem = null;
        SearchText = string.Empty;
    }

    private void HandleShowAvailableStudentsList()
    {
        ShowAvailableStudentsList = true;
    }

    private async void HandleSaveNewStudentCommand()
    {
        CurrentStudentOrGroup = SelectedItem;
        // Nothing is sent to the model when no take is recorded or the selection has no student
        // ID; the UI is still reset below.
        if (CurrentStudentOrGroup is not null && _currentTakeEntry?.Take is not null)
        {
            if (CurrentStudentOrGroup.StudentID != null)
            {
                // The take's viewport is cast by numeric value to the model's ViewPort enum.
                await _studentsAndGroupsModel.ChangeStudentForTake(_currentTakeEntry.Take.Entity, (TelnoRen.Model.Interfaces.ViewPort)_currentTakeEntry.ViewPort,
                    CurrentStudentOrGroup.StudentID.Value, true);
            }
        }

        // Raised explicitly because the setter stays silent when the same reference is assigned.
        this.RaisePropertyChanged(nameof(CurrentStudentOrGroup));
        SelectedItem = null;
        SearchText = string.Empty;
        // Clearing StudentChecked also hides the change panel and the pick list.
        StudentChecked = false;
    }

    public IStudentOrGroupVM SelectedItem
    {
        get => _selectedItem;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref _selectedItem, value);
            // Recomputed on every assignment, even when the value is unchanged.
            IsSaveButtonEnabled = IsSelectItemValid();
        }
    }

    private bool IsSelectItemValid()
    {
        if (SelectedItem is null)
        {
            return false;
        }

        // Save is enabled only for a switch from one student to a different student. A group on
        // either side, or no owner yet, never enables it.
        if (SelectedItem.IsStudent && CurrentStudentOrGroup?.IsStudent == true)
        {
            // For example, with owner ID 5, selecting ID 7 enables Save, while selecting ID 5
            // keeps it disabled.
            return SelectedItem.StudentID != CurrentStudentOrGroup.StudentID;
        }

        return false;
    }

    public IStudentOrGroupVM CurrentStudentOrGroup
    {
        get => _currentStudentOrGroup;
        set
        {
            // Reference equality, so an equal student held in a different instance still counts as
            // a change.
            if (value == _currentStudentOrGroup)
            {
                return;
            }

            _currentStudentOrGroup = value;
            this.RaisePropertyChanged(nameof(CurrentStudentOrGroup));
        }
    }

    public bool IsSaveButtonEnabled
    {
        get => _isSaveButtonEnabled;
        set => this.RaiseAndSetIfChanged(ref _isSaveButtonEnabled, value);
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref _searchText, value);
            // Pushed even when the text is unchanged, so every assignment re-runs the filter.
            _filterReapplySubject.OnNext(Unit.Default);
        }
    }

    public bool StudentChecked
    {
        get => _studentChecked;
        set
        {
            // Notification is raised on every set, even when the value does not change.
            _studentChecked = value;
            if (!value)
            {
                ShowChangeStudent = false;
            }

            ShowAvailableStudentsList = false;

            this.RaisePropertyChanged(nameof(StudentChecked));

            if (_selectedItem?.StudentID == _currentStudentOrGroup?.StudentID)
            {
                return;
            }

            // Restores the owner as the selection; with equal IDs IsSelectItemValid returns false,
            // so Save stays disabled until another student is picked.
            SelectedItem = CurrentStudentOrGroup;
            SearchText = string.Empty;
        }
    }

    /// <summary>
    /// Source-generated properties that raise change notifications; ShowChangeUserSelector is set
    /// from the state subscription in the constructor.
    /// </summary>
    [Reactive] public partial bool ShowChangeUserSelector { get; set; }
    [Reactive] public partial bool ShowChangeStudent { get; set; }
    [Reactive] public partial bool ShowAvailableStudentsList { get; set; }

    /// <summary>
    /// Each command is created on first access and cached in its field.
    /// </summary>
    public ICommand ChangeStudentCommand => _changeStudentCommand ??= ReactiveCommand.Create(HandleChangeStudent);
    public ICommand CancelChangeStudentCommand => _cancelChangeStudentCommand ??= ReactiveCommand.Create(HandleCancelChangeStudent);
    public ICommand SaveNewStudentCommand => _saveNewStudentCommand ??= ReactiveCommand.Create(HandleSaveNewStudentCommand);
    public ICommand ShowAvailableStudentsListCommand => _showAvailableStudentsListCommand ??= ReactiveCommand.Create(HandleShowAvailableStudentsList);
    public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedAvailableStudents => _sortedAvailableStudents;

    public void Dispose()
    {
        // Repeat calls do nothing; the finally block marks the object disposed even if one of the
        // Dispose calls throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _filterReapplySubject.Dispose();
            _filterSubject.Dispose();
            _sortObservable.Dispose();
            _cds.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
