/*
 * Keeps a searchable, sorted list of students and groups, plus the members of a selected group, in
 * step with the active student, group and session. A DynamicData pipeline turns model entities
 * into item view models, filters them by SearchText and sorts them by the model's chosen sorting
 * before binding them on the UI scheduler. Choosing an item runs the session checks in
 * TryChangeStudentOrGroup, then ends the current session and starts a student or group session.
 * Delete, create and edit commands show dialogs through the messenger, and deletion runs as a
 * please-wait job. All subscriptions are collected in one disposable group and released in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.Utils.Extensions;
using MelraLin.WpfFramework.VM;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Utilities;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.Utils;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Model.Interfaces.Users;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// Two read-only collections are exposed: SortedStudentsAndGroups and
    /// SortedStudentsInSelectedGroup. Changes to SelectedItem and to the active student service
    /// move the selection, and the selection in turn changes the active student or group.
    /// </summary>
    public sealed class ChangeStudentOrGroupVM : ReactiveObject, IChangeStudentOrGroupVM
    {
        private readonly GeneralSettings _generalSettings;
        private readonly IWorkModel _workModel;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private readonly IDbRepository _dbRepository;
        private readonly IToastVM _toastVM;
        private bool _studentMenuChecked;
        private bool _isStudentsAndGroupsPopupOpen;
        private DelegateCommand<KeyEventArgs> _menuKeyDownCommand;
        private string _searchText;
        private IStudentOrGroupVM? _selectedStudentInGroup;
        private string? _selectedGroupName;
        private IStudentOrGroupVM? _selectedItem;
        private bool _isStudentsInGroupPopupOpen;
        private bool _canChangeStudentOrGroup;
        private readonly ObservableAsPropertyHelper<bool> _enableUserDeleteButton;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        /// <summary>
        /// Holds the members of the selected group, keyed by student id. UpdateListsAsync refills
        /// it and it feeds SortedStudentsInSelectedGroup.
        /// </summary>
        private readonly SourceCache<Student, int> _studentsInSelectedGroupCache;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsInSelectedGroup;
        /// <summary>
        /// Carries the current comparer. Pushing a new comparer makes both sorted pipelines
        /// re-sort.
        /// </summary>
        private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
        private readonly ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
        /// <summary>
        /// Holds the search predicate for the main list. The predicate reads SearchText at call
        /// time, so a text change alone does not refilter anything.
        /// </summary>
        private readonly BehaviorSubject<Func<IStudentOrGroupVM, bool>> _filterSubject;
        /// <summary>
        /// Owns the subscriptions and derived properties created in the constructor, so Dispose can
        /// release them together.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        /// <summary>
        /// Each value pushed here makes the filter run its predicate again over all items.
        /// SearchText pushes one on every change.
        /// </summary>
        private readonly BehaviorSubject<Unit> _filterReapplySubject = new(Unit.Default);
        private readonly ICommand _deleteStudentGroupCommand;
        private readonly IPleaseWaitModel? _pleaseWaitModel;
        private readonly ObservableAsPropertyHelper<bool> _supportCreateGroup;
        private bool _isDisposed;

        public ChangeStudentOrGroupVM(IWorkModel workModel, IActiveStudentService activeStudentService,
            IActiveCaptureModel activeCaptureModel,
            IStudentsAndGroupsModel studentsAndGroupsModel,
            IPleaseWaitModel? pleaseWaitModel,
            GeneralSettings generalSettings,
            IDbRepository dbRepository,
            IFeatureFlagsModel featureFlagsModel,
            IToastVM toastVM)
        {
            // Every dependency except studentsAndGroupsModel and pleaseWaitModel is checked for
            // null here. The studentsAndGroupsModel value is used unchecked on the next lines.
            _generalSettings = generalSettings ?? throw new ArgumentNullException(nameof(generalSettings));
            _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
            _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _dbRepository = dbRepository ?? throw new ArgumentNullException(nameof(dbRepository));
            _toastVM = toastVM ?? throw new ArgumentNullException(nameof(toastVM));
            _pleaseWaitModel = pleaseWaitModel;
            _filterSubject = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterStudentsAndGroups);
            // Cache entries are keyed by student id, so a duplicate id in one load keeps only the
            // last student with that id.
            _studentsInSelectedGroupCache = new SourceCache<Student, int>(i => i.id);

            CanChangeStudentOrGroup = true;

            // Starts with a comparer for the model's current sorting, so the first sort is done
            // before any change notification arrives.
            _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));
            // A sorting change in the model is turned into a fresh comparer, and both lists
            // re-sort.
            _cds.Add(_studentsAndGroupsModel.WhenPropertyChanged(vm => vm.SelectedSorting)
                .SubCatchLog(value =>
                {
                    _sortObservable.OnNext(new StudentOrGroupComparer(value.Value));
                }));

            // Mirrors the model's sorting into SelectedSorting. If the stream errors, the error is
            // logged and the stream ends, so the property keeps its last value.
            _cds.Add(_selectedSorting = _studentsAndGroupsModel.WhenAnyValue(model => model.SelectedSorting)
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, $"Error when determining the selected sorting");
                    return Observable.Empty<StudentOrGroupSortSettings?>();
                })
                .ToProperty(this, vm => vm.SelectedSorting));

            // We do not dispose the actual cache, this is on purpose. So can't "use" the source above. The reason is that other models using this list
            // expect a non-disposed list. Since the list is static we can live with this disposable object being alive.
            _cds.Add(studentsAndGroupsModel.RegularStudentsAndGroups.Connect()
                .Transform(CreateViewModel)
                .Filter(_filterSubject, _filterReapplySubject)
                .Sort(_sortObservable)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedStudentsAndGroups)
                .Do(HandleSortedStudentsAndGroupsChanged)
                .DisposeMany()
                .SubCatchLog()
            );

            // Delete is enabled only with more than one regular student. For example, a count of 1
            // gives false and a count of 2 gives true.
            _cds.Add(_enableUserDeleteButton = _studentsAndGroupsModel.RegularStudents.CountChanged.Select(v => v > 1)
                .ToProperty(this, vm => vm.IsDeleteEnabled));

            // Group member pipeline. It has no search filter. After each change it re-selects the
            // active student inside the group.
            _cds.Add(_studentsInSelectedGroupCache.Connect()
                .Transform(CreateViewModel)
                .Sort(_sortObservable)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedStudentsInSelectedGroup)
                .Do(_ =>
                {
                    // Update the active selected student 
                    SelectActiveStudentInGroup();
                })
                .DisposeMany()
                .SubCatchLog());

            // Each SelectedItem change queues one UpdateListsAsync call. Concat runs these calls
            // one at a time in order, so a slow group load cannot finish after a newer selection's
            // load.
            _cds.Add(this.WhenPropertyChanged(i => i.SelectedItem)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Select(i => Observable.FromAsync(() => UpdateListsAsync(i)))
                .Concat()
                .SubCatchLog());

            // Unlike the two subscriptions below, this one is not moved to the UI scheduler. It
            // only raises IsGroupSession.
            _cds.Add(Observable.FromEvent<IStudentOrGroupSession>(
                        h => _activeStudentService.ActiveSessionChanged += h,
                        h => _activeStudentService.ActiveSessionChanged -= h)
                    .SubCatchLog(WorkModelOnActiveSessionChanged));

            _cds.Add(Observable.FromEvent<IStudentGroupInfo>(
                        h => _activeStudentService.ActiveStudentGroupChanged += h,
                        h => _activeStudentService.ActiveStudentGroupChanged -= h)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .SubCatchLog(WorkModelOnActiveStudentGroupChanged));

            _cds.Add(Observable.FromEvent<IStudentInfo>(
                        h => _activeStudentService.ActiveStudentChanged += h,
                        h => _activeStudentService.ActiveStudentChanged -= h)
                    .ObserveOn(ThreadingDiscipline.UiScheduler)
                    .SubCatchLog(WorkModelOnActiveStudentChanged));

            // While a capture is active, LatestActiveCapture is non-null and changing the student
            // or group is disallowed.
            _cds.Add(activeCaptureModel
                .LatestActiveCapture.SubCatchLog(takeCaptureModel => { CanChangeStudentOrGroup = takeCaptureModel == null; }));

            // The command can run only while an item is selected.
            _deleteStudentGroupCommand = ReactiveCommand.CreateFromTask(
                _ => DeleteStudentGroupAsync(),
                this.WhenAnyValue(v => v.SelectedItem)
                    .Select(vm => vm is not null));

            // Assigning through the property, rather than the field, also triggers a filter
            // reapply and toggles the work model's IsSearching flag.
            SearchText = string.Empty;

            // This property follows the feature flag for group creation.
            // ChooseNewStudentOrGroupViewCommand reads it to decide which dialog to open.
            _supportCreateGroup = featureFlagsModel.Users.GroupsCreation.ToProperty(this, vm => vm.SupportCreateGroup);
            // CombineLatest emits only after both sources have produced a value. With a maximum of
            // 5 users, a count of 4 allows creation and a count of 5 does not.
            _cds.Add(featureFlagsModel.Users.MaxUsers.CombineLatest(_studentsAndGroupsModel.RegularStudents.CountChanged,
                    (max, current) => current < max)
                .ToPropertyEx(this, vm => vm.SupportCreateStudent));
        }

        /// <summary>
        /// Backed by the groups creation feature flag.
        /// </summary>
        public bool SupportCreateGroup => _supportCreateGroup.Value;

        /// <summary>
        /// The value is supplied by ToPropertyEx in the constructor through the
        /// ObservableAsProperty attribute.
        /// </summary>
        [ObservableAsProperty]
        public bool SupportCreateStudent { get; }

        /// <summary>
        /// Try to end the session on selected item has changed.
        /// In case the current session was not ended, we want to reset the selection
        /// </summary>
        /// <param name="newSelectedItem">The new selected item.</param>
        /// <returns></returns>
        private bool TryEndSessionOnSelectedItemChanged(IStudentOrGroupVM newSelectedItem)
        {
            // ShouldChangeStudentOrGroup is false only when both the old and new items are
            // students with the same id. That case happens when a different view model instance
            // represents the same student. The student is then re-activated without ending the
            // session.
            if (!ShouldChangeStudentOrGroup(newSelectedItem, _selectedItem))
            {
                if (newSelectedItem.StudentID.HasValue)
                {
                    _activeStudentService.ChangeActiveStudent(newSelectedItem.StudentID.Value, true);
                }

                return true;
            }

            // TryChangeStudentOrGroup may ask the user, through the end-session dialog, whether to
            // close a session that has recordings.
            if (!TryChangeStudentOrGroup(newSelectedItem))
            {
                // Not successful keep the old selection
                return false;
            }

            // The order matters: the end-session dialog callback may already have set a free-mode
            // session type, then EndSession is raised, then the Start helper sets the final
            // session type and active student or group.
            if (newSelectedItem.IsStudent)
            {
                // End any active session
                FireEndSession();

                StartStudentSession(newSelectedItem);
            }
            else
            {
                // End any active session
                FireEndSession();

                StartGroupSession(newSelectedItem);
            }

            return true;

            void StartGroupSession(IStudentOrGroupVM vm)
            {
                // Both local helpers require the matching id. A group without GroupID, or a
                // student without StudentID, throws instead of starting a session.
                ArgumentNullException.ThrowIfNull(vm);

                if (!vm.GroupID.HasValue)
                {
                    throw new ArgumentException("GroupID property was null.", nameof(vm));
                }

                var groupID = vm.GroupID.Value;
                SelectedGroupName = vm.Name;
                // A group session uses the latest session mode. FreeMode maps to
                // StudentGroupFreeMode, and every other mode maps to StudentGroupProgramMode.
                _activeStudentService.CurrentSessionType = _workModel.SessionMode.Latest() == SessionModeEnum.FreeMode
                    ? SessionTypeEnum.StudentGroupFreeMode
                    : SessionTypeEnum.StudentGroupProgramMode;
                _activeStudentService.ChangeActiveStudentGroup(groupID);
            }

            void StartStudentSession(IStudentOrGroupVM vm)
            {
                ArgumentNullException.ThrowIfNull(vm);

                if (!vm.StudentID.HasValue)
                {
                    throw new ArgumentException("StudentID property was null.", nameof(vm));
                }

                // Same mapping as for groups, but to the student-only session types.
                _activeStudentService.CurrentSessionType = _workModel.SessionMode.Latest() == SessionModeEnum.FreeMode
                    ? SessionTypeEnum.StudentOnlyFreeMode
                    : SessionTypeEnum.StudentOnlyProgramMode;
                _activeStudentService.ChangeActiveStudent(vm.StudentID.Value, true);
            }
        }

        /// <summary>
        /// For example, old student 3 and new student 3 give false. Old student 3 and new student 5
        /// give true. A group on either side, or no previous selection, gives true.
        /// </summary>
        private static bool ShouldChangeStudentOrGroup(IStudentOrGroupVM newSelectedItem, IStudentOrGroupVM? selectedItem)
            => selectedItem == null
               || !newSelectedItem.IsStudent
               || !selectedItem.IsStudent
               || newSelectedItem.StudentID != selectedItem.StudentID;

        private void UpdateSelectedItem()
        {
            // Only notifies SelectedIndex when the selection is still in the list, because the
            // item's position may have moved after a sort or filter change.
            if (SortedStudentsAndGroups.Contains(SelectedItem))
            {
                this.RaisePropertyChanged(nameof(SelectedIndex));
            }
        }

        /// <summary>
        /// Change current group
        /// </summary>
        private void SelectActiveStudentOrGroup()
        {
            // Update the active selected item 
            if (_activeStudentService.ActiveStudentGroup != null)
            {
                // An active group takes precedence over an active student. The active student is
                // looked up only when no group is active.
                var activeStudentGroup =
                    _sortedStudentsAndGroups.FirstOrDefault(g => g.IsGroup &&
                                                                 g.GroupID == _activeStudentService.ActiveStudentGroup.id);

                // If the active group is filtered out or not loaded, the selection stays as it is.
                if (activeStudentGroup != null)
                {
                    SelectedItem = activeStudentGroup;
                }
            }
            else if (_activeStudentService.ActiveStudent != null)
            {
                var activeStudent =
                    _sortedStudentsAndGroups.FirstOrDefault(s => s.IsStudent &&
                                                                 s.StudentID == _activeStudentService.ActiveStudent.id);

                if (activeStudent != null)
                {
                    SelectedItem = activeStudent;
                }
            }
        }

        /// <summary>
        /// Runs on the UI scheduler after every main-list change set. It first refreshes
        /// SelectedIndex, then moves the selection to the active group or student.
        /// </summary>
        private void HandleSortedStudentsAndGroupsChanged(IChangeSet<IStudentOrGroupVM, string> set)
        {
            UpdateSelectedItem();
            SelectActiveStudentOrGroup();
        }

        public StudentOrGroupSortSettings? SelectedSorting
        {
            // The getter reads the mirrored value. The setter writes to the model, and the model's
            // change then flows back through both sorting subscriptions.
            get => _selectedSorting.Value;
            set => _studentsAndGroupsModel.SelectedSorting = value;
        }

        public List<StudentOrGroupSortSettings?> SortOptions => _studentsAndGroupsModel.SortOptions;

        private void SelectActiveStudentInGroup()
        {
            if (_activeStudentService.ActiveStudent == null)
            {
                return;
            }

            // Only students in the loaded group are searched. If the active student is not a
            // member, SelectedStudentInGroup stays as it is.
            var activeStudent =
                _sortedStudentsInSelectedGroup.FirstOrDefault(s => s.IsStudent &&
                                                                   s.StudentID == _activeStudentService.ActiveStudent
                                                                       .id);

            if (activeStudent != null)
            {
                SelectedStudentInGroup = activeStudent;
            }
        }

        /// <summary>
        /// Updates the lists.
        /// </summary>
        /// <param name="propertyValue">The property value.</param>
        /// <returns></returns>
        private async Task UpdateListsAsync(PropertyValue<ChangeStudentOrGroupVM, IStudentOrGroupVM?> propertyValue)
        {
            // A null selection leaves both the member list and SelectedStudentInGroup untouched.
            if (propertyValue.Value == null)
            {
                return;
            }

            if (propertyValue.Value.IsGroup)
            {
                // Loads the members on the repository's read path. GetValueOrDefault passes 0 if
                // GroupID is missing.
                var studentsInGroup = await _dbRepository
                    .DoReadOnlyAsync(db => db.GetStudentsInGroup(propertyValue.Value.GroupID.GetValueOrDefault()));

                // Clear and AddOrUpdate run inside one Edit, so the member pipeline receives a
                // single change set. The view never shows an empty list between the two steps.
                _studentsInSelectedGroupCache.Edit(list =>
                {
                    list.Clear();
                    list.AddOrUpdate(studentsInGroup);
                });
            }
            else
            {
                // Selecting a student clears the in-group selection. The old member list itself is
                // kept.
                SelectedStudentInGroup = null;
            }
        }

        private async Task DeleteStudentGroupAsync()
        {
            if (SelectedItem == null)
            {
                Log.VM.Warn("No user or group selected.");
                return;
            }

            // StudentID is checked first, so an item with both ids is treated as a student.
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
                throw new NotImplementedException("Neither StudentID nor GroupID was set.")
                    .AddData(SelectedItem.Name);
            }
        }

        /// <summary>
        /// Deleting a student takes two steps. This method reads the recording count and sends a
        /// Yes/No question. DeleteStudentCallback performs the deletion after the answer arrives.
        /// </summary>
        private async Task DeleteStudentAsync(IStudentOrGroupVM studentOrGroupVm)
        {
            if (studentOrGroupVm.StudentID == null)
            {
                return;
            }

            // Show confirmation dialog
            var messageAction = new NotificationMessageAction<MessageBoxResult>(string.Empty, async result
                => await DeleteStudentCallback(result, studentOrGroupVm));

            // Convert the DB method to run in a task, preserve the correct flags
            var takesCount = await _dbRepository.DoReadOnlyAsync(ctx => ctx.GetTakesCountForStudent(studentOrGroupVm.StudentID.Value));

            var confirmationMessage = new TelnoRenQuestionDialogMessage("Delete user", $"Delete user {studentOrGroupVm.Name}?\nRecordings: {takesCount}",
                        MessageBoxButton.YesNo, messageAction, htmlMessage: false, []);
            Messenger.Default.Send(confirmationMessage);
        }

        private async Task DeleteStudentCallback(MessageBoxResult result, IStudentOrGroupVM studentOrGroupVm)
        {
            ArgumentNullException.ThrowIfNull(studentOrGroupVm);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            await DeleteStudentOrGroupAsync(studentOrGroupVm);

            SearchText = string.Empty;
        }

        /// <summary>
        /// Like DeleteStudentAsync, this only asks. The three options come back as Yes, No or
        /// Cancel to DeleteGroupCallback, which does the work. GroupID is assumed non-null here.
        /// </summary>
        private async Task DeleteGroupAsync(
            IStudentOrGroupVM studentOrGroupVm)
        {
            // Show confirmation dialog with group and take deletion options
            var messageAction = new NotificationMessageAction<MessageBoxResult>(string.Empty, async result =>
                await DeleteGroupCallback(result, studentOrGroupVm)
            );

            // Convert the DB method to run in a task, preserve the correct flags
            var takesCount = await _dbRepository.DoReadOnlyAsync(ctx => ctx.GetTakesCountForGroup(studentOrGroupVm.GroupID!.Value));
            var confirmationMessage = new TelnoRenQuestionDialogMessage(
                "Delete group",
                $"""
                 Are you sure you want to delete the selected group?

                 'Only group' will:
                  - Delete the group
                  - Not delete associated users and recordings

                 'Group and recordings' will:
                  - Delete the group
                  - Delete {takesCount} recordings generated for the respective associated users
                  - Not delete associated users
                 """,
                MessageBoxButton.YesNoCancel,
                messageAction,
                htmlMessage: false,
                options: ["Group and recordings", "Only group", "Cancel"]);

            Messenger.Default.Send(confirmationMessage);
        }

        private async Task DeleteGroupCallback(MessageBoxResult result,
            IStudentOrGroupVM studentOrGroupVm)
        {
            ArgumentNullException.ThrowIfNull(studentOrGroupVm);

            // Cancel or any other result, or a missing GroupID, deletes nothing.
            if (studentOrGroupVm.GroupID is null || result is not (MessageBoxResult.Yes or MessageBoxResult.No))
            {
                return;
            }

            if (result == MessageBoxResult.Yes) // Meaning "Delete everything", but called "Yes" by mistake
            {
                // Takes are removed before the group itself, and sessions left empty are cleaned
                // up in the same repository call. The No answer skips this step and removes only
                // the group.
                await _dbRepository.DoAsync(ctx =>
                    {
                        ctx.DeleteTakesFromGroup(studentOrGroupVm.GroupID.Value);
                        ctx.DeleteEmptySessions();
                    },
                    SessionFlushAction.None);
            }

            await DeleteStudentOrGroupAsync(studentOrGroupVm);

            // The search is reset after deletion so the list shows all remaining items again.
            SearchText = string.Empty;
        }

        private async Task DeleteStudentOrGroupAsync(IStudentOrGroupVM studentOrGroup)
        {
            // The progress reporter and cancellation source are handed to the please-wait job. The
            // user can cancel from that job, which ends here as an OperationCanceledException.
            var progress = new Progress<double>();

            var cts = new System.Threading.CancellationTokenSource();
            var isStudent = studentOrGroup.StudentID.HasValue;
            var isGroup = studentOrGroup.GroupID.HasValue;

            try
            {
                IPleaseWaitJob deleteStuInGroupsTask;
                if (isStudent)
                {
                    // Student deletion is blocked by CanDeleteStudentAsync, which shows its own
                    // dialog when it refuses.
                    if (!await CanDeleteStudentAsync(_dbRepository, studentOrGroup.StudentID.Value))
                    {
                        return;
                    }

                    deleteStuInGroupsTask = _pleaseWaitModel.Add("Deleting user",
                        "Deleting user " + studentOrGroup.Name + " and all of the person's recordings.",
                        _dbRepository.DoAsync(
                            db => db.DeleteStudent(studentOrGroup.StudentID.Value, progress, cts.Token),
                            SessionFlushAction.None),
                        progress, cts);
                }
                else if (isGroup)
                {
                    deleteStuInGroupsTask = _pleaseWaitModel.Add("Deleting group",
                        "Deleting group " + studentOrGroup.Name +" and all its recordings (if previously selected).",
                        _dbRepository.DoAsync(
                            db => db.DeleteStudentGroup(studentOrGroup.GroupID.Value),
                            SessionFlushAction.None),
                        progress, cts);
                }
                else
                {
                    throw new NotImplementedException("Neither StudentID nor GroupID was set.").AddData(studentOrGroup
                    .Name);
                }

                // Awaiting the job's task sends a failure or cancellation to the catch blocks
                // below, so the toast is shown only after success.
                await deleteStuInGroupsTask.Task;

                if (!SortedStudentsAndGroups.IsEmpty())
                {
                    // Selects the first student whose id differs from the deleted one. For
                    // example, after deleting student 4 the first listed student with another id
                    // is chosen. After deleting a group, StudentID is null, so the first listed
                    // student is chosen. The assignment goes through the full SelectedItem session
                    // logic.
                    SelectedItem = _sortedStudentsAndGroups.FirstOrDefault(s =>
                        s.IsStudent && s.StudentID != studentOrGroup.StudentID);
                }

                var type = isStudent ? "User" : "Group";
                _toastVM.ShowToast($"{type} deleted successfully");
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged only. No dialog is shown.
                Log.VM.Warn($"User canceled to delete {(isGroup ? "group" : "user")}.");
            }
            catch (Exception e)
            {
                Log.VM.Error(e, $"Failed to delete {(isGroup ? "group" : "user")}.");
                // Other failures are logged and shown to the user with the exception attached.
                var failedToDeleteMessage = new TelnoRenDialogMessage(
                    "Failed to delete",
                    $"""
                     Failed to delete {(isGroup ? "group" : "user")}.
                     """,
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.FailedToDeleteStudent,
                    null,
                    e,
                    null);
                Messenger.Default.Send(failedToDeleteMessage);
            }
        }

        private static Task<(bool canDelete, string? studentName, string? groupName)> CanStudentLeaveAllHisGroupsAsync(
            IDbRepository repository, int studentId)
            => repository.DoReadOnlyAsync(db =>
            {
                // Returns at the first group where the student is the only member. For example, a
                // group with Students.Count 1 gives (false, student's name, group's name). If no
                // group is affected, the result is (true, null, null).
                var student = db.GetStudent(studentId);
                foreach (var studentGroup in student.Groups) // for all groups
                {
                    if (studentGroup
                        .Students.Count <= 1) // if only one student (the one beeing deleted) remains in group fail
                    {
                        return (canDelete: false, studentName: student.FullName, studentGroup.Name);
                    }
                }

                return (canDelete: true, null, null);
            });

        public bool IsDeleteEnabled => _enableUserDeleteButton.Value;

        private async Task<bool> CanDeleteStudentAsync(IDbRepository repository, int studentId)
        {
            // The last-item check applies only to the active student. Count is taken from the
            // filtered, visible list, so a search that leaves one visible entry also triggers the
            // refusal.
            if (studentId == _activeStudentService.ActiveStudent?.id)
            {
                if (SortedStudentsAndGroups.Count == 1) // max 1 regular students
                {
                    var message = new TelnoRenDialogMessage(
                        "Cannot delete active user",
                        "You cannot delete the last user in an active session.\nPlease end session before deleting.",
                        MessageBoxButton.OK,
                        TelnoRenDialogsEnum.CannotDeleteLastStudentInSession,
                        null, null, null);
                    Messenger.Default.Send(message);
                    return false;
                }
            }

            // we need to check if deleting the student leave any empty student group
            var (leaveAllGroups, studentName, groupName) = await CanStudentLeaveAllHisGroupsAsync(repository, studentId);
            // Deletion is refused when it would leave any group with no members. The user is told
            // which student and group are involved.
            if (!leaveAllGroups)
            {
                var questionMessage = new TelnoRenQuestionDialogMessage(
                    "Cannot delete user",
                    $"Cannot delete {studentName} as that would leave {groupName} empty",
                    MessageBoxButton.OK,
                    new NotificationMessageAction<MessageBoxResult>(string.Empty, _ =>
                    {
                    }),
                    false,
                    []);
                Messenger.Default.Send(questionMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Students are wrapped directly. Groups need a database read of their members first. Any
        /// other entity type throws ArgumentException, which the pipeline's SubCatchLog handles.
        /// </summary>
        private IStudentOrGroupVM CreateViewModel(IDatabaseEntity arg)
        {
            if (arg is Student student)
            {
                return new StudentOrGroupVM(student, _generalSettings);
            }

            if (arg is StudentGroup studentGroup)
            {
                return GetStudentOrGroupVM(studentGroup);
            }

            throw new ArgumentException("Not a valid type");
        }

        private StudentOrGroupVM GetStudentOrGroupVM(StudentGroup studentGroup)
        {
            // The member read is synchronous and runs once per group each time the pipeline
            // transforms that group.
            var studentsInGroup = _dbRepository.DoReadOnly(db => db.GetStudentsInGroup(studentGroup.id).ToList<IStudentInfo>());
            return new StudentOrGroupVM(studentGroup, studentsInGroup, _generalSettings);
        }

        private bool FilterStudentsAndGroups(IStudentOrGroupVM studentOrGroupVM)
        {
            // The predicate reads SearchText when it is called, which is why SearchText pushes a
            // reapply signal.
            return SearchFilters.SearchMatchesPartOfName(SearchText, studentOrGroupVM);
        }

        public bool CanChangeStudentOrGroup
        {
            get => _canChangeStudentOrGroup;
            set => this.RaiseAndSetIfChanged(ref _canChangeStudentOrGroup, value);
        }

        public event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>>? ShowEndSessionDialog;

        /// <summary>
        /// Reacts only in the two free-mode session types. In student-only free mode, the main list
        /// selection follows the active student. In group free mode, the in-group selection follows
        /// it. Program-mode session types leave the selection unchanged.
        /// </summary>
        private void WorkModelOnActiveStudentChanged(IStudentInfo student)
        {
            if (_activeStudentService.CurrentSessionType == SessionTypeEnum.StudentOnlyFreeMode)
            {
                var studentOrGroupVM = _sortedStudentsAndGroups.FirstOrDefault(studentOrGroupVm =>
                    (studentOrGroupVm?.IsStudent ?? false) && studentOrGroupVm.StudentID == student.id);

                if (studentOrGroupVM != null)
                {
                    SelectedItem = studentOrGroupVM;
                }
            }
            else if (_activeStudentService.CurrentSessionType == SessionTypeEnum.StudentGroupFreeMode)
            {
                var studentOrGroupVM =
                    _sortedStudentsInSelectedGroup.FirstOrDefault(studentOrGroupVm =>
                        ((studentOrGroupVm?.IsStudent ?? false) && studentOrGroupVm.StudentID == student.id));

                if (studentOrGroupVM != null)
                {
                    SelectedStudentInGroup = studentOrGroupVM;
                }
            }
        }

        private void WorkModelOnActiveStudentGroupChanged(IStudentGroupInfo studentGroup)
        {
            // A null group, or a group not present in the filtered list, leaves the selection
            // unchanged.
            if (studentGroup != null)
            {
                var studentOrGroupVM = _sortedStudentsAndGroups.FirstOrDefault(studentOrGroupVm =>
                    studentOrGroupVm.IsGroup && studentOrGroupVm.GroupID == studentGroup.id);

                if (studentOrGroupVM != null)
                {
                    SelectedItem = studentOrGroupVM;
                }
            }
        }

        public bool StudentMenuChecked
        {
            get => _studentMenuChecked;
            set => this.RaiseAndSetIfChanged(ref _studentMenuChecked, value);
        }

        public IStudentOrGroupVM? SelectedStudentInGroup
        {
            get => _selectedStudentInGroup;
            set
            {
                // Reference comparison: reselecting the same instance does nothing, including not
                // re-activating the student.
                if (value == _selectedStudentInGroup)
                {
                    return;
                }

                // Selection on "add user to current session" method
                if (value != null
                    && IsGroupSession)
                {
                    // In a group session, picking a member makes that student active. The item
                    // must carry a StudentID, because the ! operator assumes one.
                    _activeStudentService.ChangeActiveStudent(value.StudentID!.Value, true);
                }

                this.RaiseAndSetIfChanged(ref _selectedStudentInGroup, value);
            }
        }

        public string? SelectedGroupName
        {
            get => _selectedGroupName;
            set
            {
                // Null is ignored, so the last non-null group name stays until another group
                // session starts.
                if (_selectedGroupName == value || value == null)
                {
                    return;
                }

                this.RaiseAndSetIfChanged(ref _selectedGroupName, value);
            }
        }

        public bool IsStudentsAndGroupsPopupOpen
        {
            get => _isStudentsAndGroupsPopupOpen;
            set => this.RaiseAndSetIfChanged(ref _isStudentsAndGroupsPopupOpen, value);
        }

        public bool IsGroupSession
        {
            get
            {
                // Derived from the current selection, not from the active session. It is true only
                // while a group item is selected.
                if (SelectedItem == null)
                {
                    return false;
                }

                if (SelectedItem.IsGroup)
                {
                    return true;
                }

                return false;
            }
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsInSelectedGroup =>
            _sortedStudentsInSelectedGroup;

        public IStudentOrGroupVM? SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Null, and the instance already selected, are never stored. A null value only
                // raises the notifications below.
                if (value == _selectedItem)
                {
                    return;
                }

                // The value is stored only if the session logic accepts the change. When it is
                // accepted, the popup closes.
                if (value != null && TryEndSessionOnSelectedItemChanged(value))
                {
                    IsStudentsAndGroupsPopupOpen = false;

                    _selectedItem = value;
                }

                // These notifications are raised even when the value was rejected. Bound controls
                // then re-read the old selection and snap back to it.
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(SelectedIndex));
                this.RaisePropertyChanged(nameof(IsGroupSession));
            }
        }

        public int SelectedIndex
        {
            // IndexOf returns -1 when nothing is selected or when the selected item is filtered
            // out of the list.
            get => _sortedStudentsAndGroups.IndexOf(SelectedItem!);
            set
            {
                // Negative indexes, such as -1 from a cleared list control, are ignored rather
                // than clearing the selection.
                if (value >= 0)
                {
                    SelectedItem = _sortedStudentsAndGroups[value];
                }
            }
        }

        private bool TryChangeStudentOrGroup(IStudentOrGroupVM? newStudentOrGroup)
        {
            var shouldChange = false;
            var mre = new System.Threading.ManualResetEvent(false);

            // The end-session question is asked only when there is an active session and it
            // already has at least one recorded take. Otherwise the change is approved
            // immediately.
            if (_activeStudentService.ActiveSession != null &&
                _dbRepository.Do(ctx => ctx.GetTakesCountForSession(_activeStudentService.ActiveSession)) > 0)
            {
                if (ShowEndSessionDialog != null)
                {
                    var viewModel = new EndSessionDialogVM(_workModel, _activeStudentService, _dbRepository);

                    // The handler receives a fresh end-session view model and a callback. The
                    // event must lead to the callback being called, because the result is returned
                    // only after the callback has set the reset event.
                    ShowEndSessionDialog(viewModel, result =>
                    {
                        switch (result)
                        {
                            // Any result from 0 up to, but excluding, DoNothing approves the
                            // change. The new item then becomes active in a free-mode session
                            // before TryEndSessionOnSelectedItemChanged continues.
                            case >= 0 and < EndSessionResultEnum.DoNothing:
                                if (newStudentOrGroup != null && newStudentOrGroup.IsGroup)
                                {
                                    _activeStudentService.CurrentSessionType = SessionTypeEnum.StudentGroupFreeMode;
                                    _activeStudentService.ChangeActiveStudentGroup(newStudentOrGroup.GroupID!.Value);
                                }
                                else if (newStudentOrGroup != null && newStudentOrGroup.IsStudent)
                                {
                                    _activeStudentService.CurrentSessionType = SessionTypeEnum.StudentOnlyFreeMode;
                                    _activeStudentService.ChangeActiveStudent(newStudentOrGroup.StudentID!.Value, true);
                                }

                                shouldChange = true;
                                mre.Set();
                                break;
                            // DoNothing keeps the current session and rejects the new selection.
                            case EndSessionResultEnum.DoNothing:
                                shouldChange = false;
                                mre.Set();
                                break;
                            default:
                                // Any other result, such as a negative value, throws from inside
                                // the callback.
                                throw new ArgumentOutOfRangeException(nameof(result), result, null);
                        }
                    });
                }
            }
            else
            {
                shouldChange = true;
                mre.Set();
            }

            // Blocks the calling thread until one of the branches above sets the event.
            mre.WaitOne();
            return shouldChange;
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups => _sortedStudentsAndGroups;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // IsSearching is true only while the filter reapply runs inside this setter.
                _workModel.IsSearching = true;
                this.RaiseAndSetIfChanged(ref _searchText, value);
                // Even an unchanged value triggers a reapply, because the signal is sent
                // regardless of RaiseAndSetIfChanged.
                _filterReapplySubject.OnNext(Unit.Default);
                _workModel.IsSearching = false;
            }
        }

        public ICommand MenuKeyDownCommand
        {
            get
            {
                // Created on first access and cached. Every other access returns the same command.
                return _menuKeyDownCommand ?? (_menuKeyDownCommand = new DelegateCommand<KeyEventArgs>(
                    e =>
                    {
                        if (e.Key == System.Windows.Input.Key.Enter)
                        {
                            CanStartSession();
                        }
                    }));
            }
        }

        public bool IsStudentsInGroupPopupOpen
        {
            get => _isStudentsInGroupPopupOpen;
            set => this.RaiseAndSetIfChanged(ref _isStudentsInGroupPopupOpen, value);
        }

        public event Action? EndSession;

        /// <summary>
        /// Only IsGroupSession needs refreshing on a session change, because it depends on the
        /// selection and not on the session object itself.
        /// </summary>
        private void WorkModelOnActiveSessionChanged(IStudentOrGroupSession session)
        {
            this.RaisePropertyChanged(nameof(IsGroupSession));
        }

        private void FireEndSession()
        {
            EndSession?.Invoke();
        }

        private bool CanStartSession()
        {
            if (_selectedItem != null)
            {
                return true;
            }

            return false;
        }

        public void Dispose()
        {
            // Repeated calls are no-ops. The flag is set in finally, so a dispose that throws is
            // not retried.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // The subjects and the group-member cache are disposed before _cds, which holds
                // the pipelines subscribed to them.
                _enableUserDeleteButton.Dispose();
                _studentsInSelectedGroupCache.Dispose();
                _filterReapplySubject.Dispose();
                _filterSubject.Dispose();
                _sortObservable.Dispose();
                _supportCreateGroup.Dispose();
                _cds.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public ICommand DeleteStudentGroupCommand => _deleteStudentGroupCommand;
        
        /// <summary>
        /// Each access creates a new command. With group creation supported, the user first chooses
        /// between a student and a group. Otherwise the student editor opens directly.
        /// </summary>
        public ICommand ChooseNewStudentOrGroupViewCommand => new DelegateCommand(() =>
        {
            if (SupportCreateGroup)
            {
                Messenger.Default.Send(new ChooseNewStudentOrGroupMessage());
            }
            else
            {
                Messenger.Default.Send(new CreateOrEditStudentMessage());
            }
        });

        /// <summary>
        /// An item with no matching id sends no message.
        /// </summary>
        public ICommand EditStudentOrGroupViewCommand => new DelegateCommand(() =>
        {
            if (SelectedItem is null)
            {
                return;
            }

            // Students open the student editor by id. Groups open the group editor with their id
            // and current name.
            if (SelectedItem.IsStudent)
            {
                if (SelectedItem.StudentID.HasValue)
                {
                    var studentMessage = new CreateOrEditStudentMessage(SelectedItem.StudentID.Value);
                    Messenger.Default.Send(studentMessage);
                    return;
                }
            }

            if (SelectedItem.IsGroup)
            {
                if (SelectedItem.GroupID.HasValue)
                {
                    var studentMessage = new CreateOrEditGroupMessage(SelectedItem.GroupID.Value, SelectedItem.Name);
                    Messenger.Default.Send(studentMessage);
                }
            }
        });
    }
}
