/*
 * Presents the students and groups the user can pick from, filtered by search text and sorted by
 * the model's chosen sorting, and turns each pick into a change of the active student or group
 * through the active-student service. The constructor wires reactive pipelines: the model's cache
 * is turned into item view models, filtered, sorted and bound on the UI scheduler, and after each
 * change the active student or group is selected again; a second cache holds the members of the
 * selected group. Setting SelectedItem may ask to end a session that has saved takes, blocking
 * until the dialog callback answers, then raises EndSession and starts a student or group session.
 * Deletion sends a confirmation dialog through Messenger, checks deletability again in the
 * callback, switches away from the target on the UI thread and runs the delete as a please-wait
 * job. Subscriptions are collected in _cds and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using DynamicData;
using DynamicData.Binding;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using ReactiveUI;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Model.Interfaces.FeatureFlags;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Messages.Users;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Dialogs;
using TelnoRen.ViewModel.General;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Users;
using DialogMessage = TelnoRen.Model.Interfaces.Messages.TelnoRenDialogMessage;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Analysis
{
    /// <summary>
    /// Must be disposed to release the pipelines, subjects and member cache; after that the bound
    /// collections no longer follow the model.
    /// </summary>
    public sealed class ChangeStudentOrGroupVM : ReactiveObject, IChangeStudentOrGroupVM, IDisposable
    {
        /// <summary>
        /// Collects the constructor's subscriptions so Dispose can release them together.
        /// </summary>
        private readonly DisposableGroup _cds = new DisposableGroup();
        private readonly GeneralSettings _generalSettings;
        /// <summary>
        /// The predicate is set once to FilterStudentsAndGroups, which reads SearchText each time
        /// it runs, so a search change needs only a reapply signal, not a new predicate.
        /// </summary>
        private readonly BehaviorSubject<Func<IStudentOrGroupVM,bool>> _filterSubject;
        /// <summary>
        /// Each value pushed here makes the Filter operator run the current predicate again over
        /// every item; the SearchText setter pushes to it.
        /// </summary>
        private readonly BehaviorSubject<Unit> _filterReapplySubject = new BehaviorSubject<Unit>(Unit.Default);
        private readonly ICommand _deleteStudentGroupCommand;
        private readonly IPleaseWaitModel _pleaseWaitModel;

        private bool _studentMenuChecked;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IWorkModel _workModel;
        private bool _isStudentsAndGroupsPopupOpen;
        private readonly IStudentsAndGroupsModel _studentsAndGroupsModel;
        private readonly IToastVM _toastVM;
        private readonly IUnitOfWork _unitOfWork;
        /// <summary>
        /// Used by SwitchAwayFromOnUiThreadAsync so that the switch-away, which sets SelectedItem,
        /// runs on the UI thread.
        /// </summary>
        private readonly IScheduler _uiScheduler;


        private ReactiveCommand<KeyEventArgs, Unit> _menuKeyDownCommand;
        private string _searchText;

        private IStudentOrGroupVM _selectedStudentInGroup;
        private string _selectedGroupName;
        /// <summary>
        /// Backing field for SelectedItem; ShowActiveItem writes it directly to show an item
        /// without running the session logic of the setter.
        /// </summary>
        private IStudentOrGroupVM _selectedItem;
        private bool _isStudentsInGroupPopupOpen;
        /// <summary>
        /// False while LatestActiveCapture reports a capture; it blocks deletion and disables the
        /// delete command.
        /// </summary>
        private bool _canChangeStudentOrGroup;
        private bool _isDisposed;

        private ObservableAsPropertyHelper<bool> _supportCreateStudent;
        private readonly ObservableAsPropertyHelper<bool> _enableUserDeleteButton;
        /// <summary>
        /// Main list, bound on the UI scheduler after transform, filter and sort of the model's
        /// RegularStudentsAndGroups.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsAndGroups;
        /// <summary>
        /// Keyed by student Id, so adding a student that is already present replaces it instead of
        /// adding a duplicate; UpdateListsAsync refills it whenever a group is selected.
        /// </summary>
        private readonly SourceCache<Student, int> _studentsInSelectedGroupCache;
        private readonly ReadOnlyObservableCollection<IStudentOrGroupVM> _sortedStudentsInSelectedGroup;
        /// <summary>
        /// Current comparer shared by both sorted lists and by FindStudentToSwitchTo; a new one is
        /// pushed whenever the model's SelectedSorting changes.
        /// </summary>
        private readonly BehaviorSubject<IComparer<IStudentOrGroupVM>> _sortObservable;
        private readonly ObservableAsPropertyHelper<StudentOrGroupSortSettings> _selectedSorting;
        private readonly ObservableAsPropertyHelper<bool> _supportCreateGroup;

        /// <summary>
        /// The order of steps matters: the sort and filter subjects must exist before the pipelines
        /// that use them subscribe, and the SearchText assignment at the end runs the first filter
        /// pass.
        /// </summary>
        public ChangeStudentOrGroupVM(
            IWorkModel workModel, 
            IActiveStudentService activeStudentService, 
            IActiveCaptureModel activeCaptureModel, 
            IStudentsAndGroupsModel studentsAndGroupsModel, 
            IPleaseWaitModel pleaseWaitModel, 
            GeneralSettings generalSettings, 
            IUnitOfWork unitOfWork,
            IFeatureFlagsModel featureFlagsModel,
            IToastVM toastVM)
        {
            // The checks run before any field is assigned or any subscription is made.
            if (generalSettings == null) throw new ArgumentNullException(nameof(generalSettings));
            if(workModel == null) throw new ArgumentNullException(nameof(workModel));
            if(activeStudentService == null) throw new ArgumentNullException(nameof(activeStudentService));
            if(toastVM == null) throw new ArgumentNullException(nameof(toastVM));
            if(unitOfWork == null) throw new ArgumentNullException(nameof(unitOfWork));
            _generalSettings = generalSettings;
            _workModel = workModel;
            _activeStudentService = activeStudentService;
            _studentsAndGroupsModel = studentsAndGroupsModel;
            _toastVM = toastVM;
            _unitOfWork = unitOfWork;
            _pleaseWaitModel = pleaseWaitModel; 
            _uiScheduler = ThreadingDiscipline.UiScheduler;

            // Seeded with the current sorting so the Sort operators have a comparer from the first
            // change set.
            _sortObservable = new BehaviorSubject<IComparer<IStudentOrGroupVM>>(new StudentOrGroupComparer(_studentsAndGroupsModel.SelectedSorting));

            _filterSubject = new BehaviorSubject<Func<IStudentOrGroupVM, bool>>(FilterStudentsAndGroups);
            _studentsInSelectedGroupCache = new SourceCache<Student, int>(i => i.Id);

            // Selection is allowed from the start, until LatestActiveCapture reports a capture.
            CanChangeStudentOrGroup = true;

            // Each change of the model's SelectedSorting builds a new comparer and pushes it,
            // which re-sorts both bound lists.
            _cds.Add(
                studentsAndGroupsModel
                    .WhenPropertyChanged(vm => vm.SelectedSorting)
                    .Select(value => new StudentOrGroupComparer(value.Value))
                    .SubCatchLog(value => _sortObservable.OnNext(value)));

            // Mirrors the model's sorting into SelectedSorting; on error it logs and completes, so
            // the property keeps its last value.
            _cds.Add(_studentsAndGroupsModel.WhenAnyValue(model => model.SelectedSorting)
                .Catch<StudentOrGroupSortSettings, Exception>(e =>
                {
                    MotionCatalyst.Logging.Log.VM.Error(e, "Error when determining the selected sorting");
                    return Observable.Empty<StudentOrGroupSortSettings>();
                })
                .ToProperty(this, vm => vm.SelectedSorting, out _selectedSorting));

            // Each Student or StudentGroup becomes a view model, is filtered by the search
            // predicate, sorted, moved to the UI thread and bound; after binding,
            // HandleSortedStudentsAndGroupsChanged selects the active item again, and DisposeMany
            // disposes view models that leave the list.
            _cds.Add(_studentsAndGroupsModel.RegularStudentsAndGroups.Connect()
                .Transform(CreateViewModel)
                .Filter(_filterSubject, _filterReapplySubject)
                .Sort(_sortObservable)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedStudentsAndGroups)
                .Do(HandleSortedStudentsAndGroupsChanged)
                .DisposeMany()
                .SubCatchLog());

            // set this.SupportCreateGroup to true if groups creation flag is enabled
            _supportCreateGroup = featureFlagsModel.Users
                .GroupsCreation
                .ToProperty(this, vm => vm.SupportCreateGroup);

            // set this.SupportCreateStudent to true if max users is not reached
            _cds.Add(featureFlagsModel.Users
                .MaxUsers
                .CombineLatest(studentsAndGroupsModel.RegularStudents.CountChanged, (max, current) => current < max)
                .ToProperty(this, nameof(SupportCreateStudent), out _supportCreateStudent));

            // enable/disable the delete user/group button
            _cds.Add(_studentsAndGroupsModel
                .RegularStudents
                .CountChanged
                .Select(v => v > 1)
                .ToProperty(this, vm => vm.IsDeleteEnabled, out _enableUserDeleteButton));
            
            // Same shape for the members of the selected group, without a filter; after each
            // change the active student is picked out of the member list.
            _cds.Add(_studentsInSelectedGroupCache.Connect()
                .Transform(CreateViewModel)
                .Sort(_sortObservable)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Bind(out _sortedStudentsInSelectedGroup)
                .Do(_ => SelectActiveStudentInGroup())
                .DisposeMany()
                .SubCatchLog());


            // When an item is selected, update the list of students in the selected group.
            _cds.Add(this.WhenPropertyChanged(i => i.SelectedItem)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .Select(i => Observable.FromAsync(() => UpdateListsAsync(i)).Select(_ => Unit.Default))
                .Concat()
                .SubCatchLog());

            // Only refreshes IsGroupSession; unlike the two handlers below, this one is not moved
            // to the UI scheduler.
            _cds.Add(Observable.FromEvent<ISession>(
                    h => _activeStudentService.ActiveSessionChanged += h,
                    h => _activeStudentService.ActiveSessionChanged -= h)
                .SubCatchLog(WorkModelOnActiveSessionChanged));

            // Moved to the UI scheduler because the handler sets SelectedItem, whose notifications
            // reach bound controls.
            _cds.Add(Observable.FromEvent<StudentGroup>(
                    h => _activeStudentService.ActiveStudentGroupChanged += h,
                    h => _activeStudentService.ActiveStudentGroupChanged -= h)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .SubCatchLog(WorkModelOnActiveStudentGroupChanged));

            _cds.Add(Observable.FromEvent<Student>(
                    h => _activeStudentService.ActiveStudentChanged += h,
                    h => _activeStudentService.ActiveStudentChanged -= h)
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .SubCatchLog(WorkModelOnActiveStudentChanged));

            // A non-null latest capture disables changing student or group until the capture
            // becomes null again.
            _cds.Add(activeCaptureModel.LatestActiveCapture
                .ObserveOn(ThreadingDiscipline.UiScheduler)
                .SubCatchLog(takeCaptureModel => CanChangeStudentOrGroup = takeCaptureModel == null));

            // The command is enabled only while something is selected and no capture is active;
            // executing it runs DeleteStudentGroupAsync.
            _deleteStudentGroupCommand = ReactiveCommand.CreateFromTask(_ => DeleteStudentGroupAsync(),
                this.WhenAnyValue(v => v.SelectedItem, v => v.CanChangeStudentOrGroup,
                    (vm, canChange) => vm != null && canChange));

            //Force an update of Search so Sort/Filter are setup
            SearchText = string.Empty;
        }

        public bool SupportCreateGroup => _supportCreateGroup.Value;
        public bool SupportCreateStudent => _supportCreateStudent.Value;

        /// <summary>
        /// Every time a new item will be asigned
        /// we will check if the new selected item is group or student
        /// then the current session should be ended and the new session started
        /// </summary>
        /// <param name="newSelectedItem"></param>
        /// <returns></returns>
        private bool TryEndSessionOnSelectedItemChanged(IStudentOrGroupVM newSelectedItem)
        {
            // don't end the session if we select the same user again
            if (ShouldChangeStudentOrGroup(newSelectedItem, _selectedItem) == false)
            {
                //group is already selected
                //the user may have selected a different student in the applicable group.
                if (newSelectedItem.StudentID != null)
                {
                    // Reached only when the old and new items are both students with the same
                    // StudentID; the active student is set again with false, where
                    // StartStudentSession passes true, and the session is not ended.
                    _activeStudentService.ChangeActiveStudent(newSelectedItem.StudentID.Value, false);
                }
                return true;
            }

            // don't end the session if the newly selected group is empty
            if (newSelectedItem.IsGroup && IsEmptyGroup(newSelectedItem))
            {
                // Returning false makes the SelectedItem setter keep the old selection while still
                // raising its notifications, so the view goes back to the old item.
                Messenger.Default.Send(new DialogMessage("Golfer group is empty",
                    "Please add users to the golfer group before starting a new session",
                    MessageBoxButton.OK,
                    TelnoRenDialogsEnum.Warning));
                return false;
            }
           
            // don't end the session if current session is empty (if the session has no saved recordings)
            // user is just swapping between group or users
            if (!TryChangeStudentOrGroup(newSelectedItem))
            {
                // False here means the user chose Cancel in the end-session dialog.
                return false;
            }

            // The dialog callback in TryChangeStudentOrGroup may already have changed the active
            // student or group; EndSession listeners run before the new session type and active
            // entity are set here.
            if (newSelectedItem.IsStudent) 
            {
                FireEndSession(); 
                StartStudentSession(newSelectedItem);
            }
            else
            {
                FireEndSession(); 
                StartGroupSession(newSelectedItem); 
            }
            return true;
        }

        /// <summary>
        /// Counts members in the database rather than in the cached view model; an item without a
        /// GroupID counts as not empty.
        /// </summary>
        private bool IsEmptyGroup(IStudentOrGroupVM group)
        {
            if (group.GroupID is { } groupId)
            {
                return _unitOfWork.DoReadOnly(db => db.GetStudentsInGroupCount(groupId)) == 0;
            }
            return false;
        }

        /// <summary>
        /// The session type follows the latest SessionMode: Analysis gives AnalysisGroupCapture and
        /// any other mode DrillGroupCapture. The group name is stored before the active group
        /// changes.
        /// </summary>
        private void StartGroupSession(IStudentOrGroupVM vm)
        {
            ArgumentNullException.ThrowIfNull(vm);
            if (vm.GroupID is not { } groupId)
            {
                throw new ArgumentException($"{nameof(vm.GroupID)} property was null.", nameof(vm));
            }
            SelectedGroupName = vm.Name;
            _activeStudentService.CurrentSessionType =
                _workModel.SessionMode.Latest() ==
                SessionModeEnum.Analysis
                    ? MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisGroupCapture
                    : MelraLin.DomainModel.Session.SessionTypeEnum.DrillGroupCapture;
            _activeStudentService.ChangeActiveStudentGroup(groupId);
        }

        /// <summary>
        /// Returns false only when both items are students with equal StudentID. Example: old
        /// student 5 and new student 5 give false; old group 2 and new group 2 give true, as does a
        /// first selection with no previous item.
        /// </summary>
        private static bool ShouldChangeStudentOrGroup(IStudentOrGroupVM newSelectedItem, IStudentOrGroupVM selectedItem)
        {
            if (selectedItem != null
                && newSelectedItem.IsStudent
                && selectedItem.IsStudent)
            {
                int? newStudentId = newSelectedItem.StudentID;
                int? selectedStudentId = selectedItem.StudentID;
                return !(newStudentId == selectedStudentId);
            }
            return true;
        }

        /// <summary>
        /// Same mode mapping as StartGroupSession: Analysis gives AnalysisOneGolfer, any other mode
        /// DrillOneGolfer; true is passed when the active student changes.
        /// </summary>
        private void StartStudentSession(IStudentOrGroupVM vm)
        {
            ArgumentNullException.ThrowIfNull(vm);
            if (vm.StudentID is not { } studentId)
            {
                throw new ArgumentException(nameof(vm.StudentID) + " property was null.", nameof(vm));
            }
            _activeStudentService.CurrentSessionType =
                _workModel.SessionMode.Latest() ==
                SessionModeEnum.Analysis
                    ? MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisOneGolfer
                    : MelraLin.DomainModel.Session.SessionTypeEnum.DrillOneGolfer;
            _activeStudentService.ChangeActiveStudent(studentId, true);
        }

        /// <summary>
        /// Determines if the given group or student VM is the currently selected/active
        /// entity (pointer).
        /// </summary>
        /// <param name="entity">VM with a name, could be a group or a user (student).</param>
        /// <returns></returns>
        private bool IsInUse(IStudentOrGroupVM entity)
        {
            // StudentID is checked first, so an item with a StudentID is compared only with the
            // active student. An item with neither id is never in use.
            if (entity.StudentID is { } studentId)
            {
                return studentId == _activeStudentService.ActiveStudent?.Id;
            }

            if (entity.GroupID is { } groupId)
            {
                return groupId == _activeStudentService.ActiveStudentGroup?.Id;
            }

            return false;
        }

        /// <summary>
        /// Takes all regular students, not only those visible under the search filter, drops the
        /// target, reuses bound view models where one exists and creates one otherwise, then
        /// returns the first in sort order, or null when no other student exists. For a group
        /// target StudentID is null, so no student is dropped.
        /// </summary>
        private IStudentOrGroupVM FindStudentToSwitchTo(IStudentOrGroupVM target)
        {
            var candidates = _studentsAndGroupsModel.RegularStudents.Items
                .Where(student => student.Id != target.StudentID)
                .Select(student => _sortedStudentsAndGroups
                                       .FirstOrDefault(vm => vm.IsStudent && vm.StudentID == student.Id)
                                   ?? CreateViewModel(student))
                .ToList();
            // Uses the comparer held by _sortObservable, so the chosen student is the first one in
            // the order shown on screen.
            candidates.Sort(_sortObservable.Value);
            return candidates.FirstOrDefault();
        }

        /// <summary>
        /// Raising SelectedIndex makes the view read the item's position again after the list
        /// changed, for example when a rename moves it elsewhere in the sort order.
        /// </summary>
        private void UpdateSelectedItem()
        {
            // This is a way to change the label when the name of the selected group changes.
            if (_sortedStudentsAndGroups.Contains(SelectedItem))
            {
                this.RaisePropertyChanged(nameof(SelectedIndex));
            }
        }

        /// <summary>
        /// An active group takes precedence over an active student. If an item with the same
        /// GroupID is already selected, possibly another instance after a new transform, it is only
        /// shown, because the setter treats any group as a change and would run the session logic;
        /// otherwise SelectedItem is set.
        /// </summary>
        private void SelectActiveStudentOrGroup()
        {
            if (_activeStudentService.ActiveStudentGroup != null)
            {
                var group = _sortedStudentsAndGroups
                    .FirstOrDefault(g => g.IsGroup
                                         && g.GroupID == _activeStudentService.ActiveStudentGroup.Id);
                if (group != null)
                {
                    if (_selectedItem != null && _selectedItem.IsGroup && _selectedItem.GroupID == group.GroupID)
                    {
                        SelectedGroupName = group.Name;
                        ShowActiveItem(group);
                    }
                    else
                    {
                        SelectedItem = group;
                    }
                }
            }
            else if(_activeStudentService.ActiveStudent != null)
            {
                var student = _sortedStudentsAndGroups
                    .FirstOrDefault(s => s.IsStudent
                                         && s.StudentID == _activeStudentService.ActiveStudent.Id);
                if(student == null)
                {
                    return;
                }

                // In a one-golfer analysis session, a different student is shown without the
                // setter. In other cases the setter runs, and for the same StudentID it only
                // confirms the active student without ending the session.
                if(_activeStudentService.CurrentSessionType == MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisOneGolfer)
                {
                    if(_selectedItem?.StudentID != student.StudentID)
                    {
                        ShowActiveItem(student);
                        return;
                    }
                }

                SelectedItem = student;
            }
        }

        /// <summary>
        /// Called after each bind of the main list, on the UI scheduler.
        /// </summary>
        private void HandleSortedStudentsAndGroupsChanged(IChangeSet<IStudentOrGroupVM, string> set)
        {
            UpdateSelectedItem();
            SelectActiveStudentOrGroup();
        }

        /// <summary>
        /// The setter writes to the model; the getter reads back through _selectedSorting, and the
        /// same model change also pushes a new comparer.
        /// </summary>
        public StudentOrGroupSortSettings SelectedSorting
        {
            get => _selectedSorting.Value;
            set => _studentsAndGroupsModel.SelectedSorting = value;
        }
        public List<StudentOrGroupSortSettings> SortOptions => _studentsAndGroupsModel.SortOptions;

        /// <summary>
        /// Called after every change to the member list; if the active student is not a member, the
        /// current pick stays.
        /// </summary>
        private void SelectActiveStudentInGroup()
        {
            if (_activeStudentService.ActiveStudent == null)
            {
                return;
            }

            var student = _sortedStudentsInSelectedGroup
                .FirstOrDefault(s => s.IsStudent
                                     && s.StudentID == _activeStudentService.ActiveStudent.Id);
            if (student != null)
            {
                SelectedStudentInGroup = student;
            }
        }

        /// <summary>
        /// Calls are run one after another by Concat in the constructor, so a later selection waits
        /// until the earlier load has finished. For a group, the cache is cleared and refilled in
        /// one Edit, so the bound list gets a single change set. For a student, only the member
        /// pick is cleared.
        /// </summary>
        private async Task UpdateListsAsync(PropertyValue<ChangeStudentOrGroupVM, IStudentOrGroupVM> propertyValue)
        {
            // this.WhenPropertyChanged emits one value just for subscription
            if (propertyValue.Value is null)
            {
                return;
            }

            if (propertyValue.Value.IsGroup)
            {
                var studentsInGroup = await _unitOfWork.DoReadOnlyAsync(db => db.GetStudentsInGroup(propertyValue.Value.GroupID.GetValueOrDefault()));

                _studentsInSelectedGroupCache.Edit(list =>
                {
                    list.Clear();
                    list.AddOrUpdate(studentsInGroup);
                });
            }
            else // this is a user
            {
                // Null skips the active-student change in SelectedStudentInGroup's setter.
                SelectedStudentInGroup = null;
            }
        }

        /// <summary>
        /// StudentID is checked first, so an item with both ids is deleted as a student; an item
        /// with neither id throws.
        /// </summary>
        private async Task DeleteStudentGroupAsync()
        {
            var target = SelectedItem;
            if (target is null)
            {
                Log.VM.Warn("No user or group selected.");
                return;
            }
            if (target.StudentID.HasValue)
            {
                await DeleteStudentAsync(target);
                return;
            }
            if (target.GroupID.HasValue)
            {
                await DeleteGroupAsync(target);
                return;
            }
           
            throw new NotImplementedException("Neither StudentID nor GroupID was set.").AddData(target.Name);
        }

        /// <summary>
        /// Holds the task started by the latest dialog callback, which Messenger cannot await;
        /// ReportFailureAsync wraps that task so failures are logged and shown to the user.
        /// </summary>
        internal Task PendingDelete { get; private set; } = Task.CompletedTask;

        /// <summary>
        /// Deletability is checked before the prompt and again in the callback, because the state
        /// can change while the dialog is open. The take count is used only in the prompt text.
        /// </summary>
        private async Task DeleteStudentAsync(IStudentOrGroupVM target)
        {
            int studentId = target.StudentID!.Value;
            if (!await IsDeletableAsync(target))
            {
                return;
            }
            // The dialog answer arrives through this action, which stores the wrapped delete task
            // in PendingDelete.
            var messageAction = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(
                String.Empty, result => PendingDelete = ReportFailureAsync(DeleteStudentCallback(result, target), target));

            int recordingsCount = await _unitOfWork.DoReadOnlyAsync(ctx => ctx.GetTakesCountForStudent(studentId));

            var msg = new TelnoRenQuestionDialogMessage("Delete user",
                $"Delete user {target.Name}?\nRecordings: {recordingsCount}",
                MessageBoxButton.YesNo,
                messageAction,
                false);

            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// Cancellation is only logged as a warning; any other exception is logged and shown in an
        /// error dialog.
        /// </summary>
        private static async Task ReportFailureAsync(Task delete, IStudentOrGroupVM target)
        {
            try
            {
                await delete;
            }
            catch (OperationCanceledException)
            {
                Log.VM.Warn($"User canceled to delete {(target.IsGroup ? "group" : "user")}.");
            }
            catch(Exception e)
            {
                ShowDeleteFailed(target, e);
            }
        }

        /// <summary>
        /// Title and message come from localized resources chosen by IsGroup; the exception is
        /// attached to the dialog message.
        /// </summary>
        private static void ShowDeleteFailed(IStudentOrGroupVM target, Exception e)
        {
            Log.VM.Error(e, $"Failed to delete {(target.IsGroup ? "group" : "user")}.");
            string title = target.IsGroup
                 ? Loc.Service.GetString("Error.Title.FailedToDeleteGroup")
                 : Loc.Service.GetString("Error.Title.FailedToDeleteUser");
            string message = target.IsGroup
                 ? Loc.Service.GetString("Error.Message.FailedToDeleteGroup")
                 : Loc.Service.GetString("Error.Message.FailedToDeleteUser");
            Messenger.Default.Send(new DialogMessage(title, message, MessageBoxButton.OK, TelnoRenDialogsEnum.Error, null, e));

        }

        /// <summary>
        /// Any answer other than Yes does nothing. After the second check, the target is switched
        /// away from on the UI thread so the delete does not run while it is still active; clearing
        /// the search afterwards also reapplies the filter.
        /// </summary>
        private async Task DeleteStudentCallback(MessageBoxResult result, IStudentOrGroupVM target) // args asserted to be non-null
        {
            ArgumentNullException.ThrowIfNull(target);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            if (!await IsDeletableAsync(target) || !await SwitchAwayFromOnUiThreadAsync(target))
            {
                return;
            }
            await RunDeleteJobAsync(target);
            SearchText = String.Empty;
        }

        /// <summary>
        /// Three-button dialog; the callback treats Yes as deleting the group with its recordings
        /// and No as deleting the group only, which matches the order of the custom labels passed
        /// here.
        /// </summary>
        private async Task DeleteGroupAsync(IStudentOrGroupVM target)
        {
            int groupId = target.GroupID!.Value;
            if (!await IsDeletableAsync(target))
            {
                return;
            }
            var messageAction = new GalaSoft.MvvmLight.Messaging.NotificationMessageAction<MessageBoxResult>(
                String.Empty, result => PendingDelete = ReportFailureAsync(DeleteGroupCallback(result, target), target));

            // Number of takes for the group, quoted in the 'Group and recordings' line of the
            // prompt.
            int recordingsCount = await _unitOfWork.DoReadOnlyAsync(ctx => ctx.GetTakesCountForGroup(groupId));

            string groupDeleteExplanation = $"Are you sure you want to delete the selected group?" +
                $"\r\n" +
                $"\r\n'Only group' will:" +
                $"\r\n - Delete the group" +
                $"\r\n - Not delete associated users and recordings" +
                $"\r\n" +
                $"\r\n'Group and recordings' will:" +
                $"\r\n - Delete the group" +
                $"\r\n - Delete {recordingsCount} recordings generated for the respective associated users" +
                $"\r\n - Not delete associated users";

            var msg = new TelnoRenQuestionDialogMessage("Delete group",
                groupDeleteExplanation,
                MessageBoxButton.YesNoCancel,
                messageAction,
                false,
                "Group and recordings", 
                "Only group", 
                "Cancel");

            Messenger.Default.Send(msg);
        }

        /// <summary>
        /// Cancel and any other answer return. Yes and No both delete the group; only Yes first
        /// deletes the group's takes and calls DeleteEmptySessions with the sessions the service
        /// reports in use, in one unit of work, before the group delete job runs.
        /// </summary>
        private async Task DeleteGroupCallback(MessageBoxResult result, IStudentOrGroupVM target) // args asserted to be non-null
        {
            ArgumentNullException.ThrowIfNull(target);
            if (result is not (MessageBoxResult.No or MessageBoxResult.Yes))
            {
                return;
            }
            if (!await IsDeletableAsync(target) || !await SwitchAwayFromOnUiThreadAsync(target))
            {
                return;
            }
            var groupId = target.GroupID!.Value;
            if (result == MessageBoxResult.Yes)
            {
                await _unitOfWork.DoAsync(ctx =>
                {
                    ctx.DeleteTakesFromGroup(groupId);
                    ctx.DeleteEmptySessions(_activeStudentService.GetSessionsInUse());
                });
            }
            await RunDeleteJobAsync(target);
            SearchText = String.Empty;
        }

        /// <summary>
        /// Determines if the given student or group can be deleted.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        private async Task<bool> IsDeletableAsync(IStudentOrGroupVM target)
        {
            // Nothing can be deleted during a capture. An in-use target is refused only when no
            // other student exists to switch to; for example, deleting the active student while
            // two students exist is allowed, because TrySwitchAwayFrom selects the other one.
            // Students must also pass CanDeleteStudentAsync; groups need no further check.
            if (!CanChangeStudentOrGroup)
            {
                ShowCannotDeleteActive(target);
                return false;
            }
            if (IsInUse(target) && !_studentsAndGroupsModel.RegularStudents.Items.Any(student => student.Id != target.StudentID))
            {
                ShowCannotDeleteActive(target);
                return false;
            }
            if (target.StudentID is { } studentId)
            {
                return await SelectStudentOrGroupVM.CanDeleteStudentAsync(_unitOfWork, studentId);
            }
            return true;
        }

        /// <summary>
        /// Shown for every refusal; the localized texts are chosen by IsGroup.
        /// </summary>
        private static void ShowCannotDeleteActive(IStudentOrGroupVM target)
        {
            string title;
            string text;
            if (target.IsGroup)
            {
                title = Loc.Service.GetString("Explorer.Dialog.CannotDeleteActiveGroup.Title");
                text = Loc.Service.GetString("Explorer.Dialog.CannotDeleteActiveGroup.Message");
            }
            else
            {
                title = Loc.Service.GetString("Explorer.Dialog.CannotDeleteActiveUser.Title");
                text = Loc.Service.GetString("Explorer.Dialog.CannotDeleteActiveUser.Message");
            }
            Messenger.Default.Send(new DialogMessage(title, text, MessageBoxButton.OK, TelnoRenDialogsEnum.CannotDeleteActiveStudent));
        }

        /// <summary>
        /// Makes sure that switching away from the student or group occurs on the UI thread.
        /// </summary>
        private async Task<bool> SwitchAwayFromOnUiThreadAsync(IStudentOrGroupVM target)
        {
            // Observable.Start runs the switch on _uiScheduler, and awaiting it yields its single
            // bool result.
            return await Observable.Start(() => TrySwitchAwayFrom(target), _uiScheduler);
        }

        /// <summary>
        /// Setting SelectedItem runs the full change path, including the end-session dialog; if the
        /// user cancels there, the target is still in use and false is returned, which stops the
        /// delete.
        /// </summary>
        private bool TrySwitchAwayFrom(IStudentOrGroupVM target)
        {
            if (!IsInUse(target))
            {
                return true;
            }
            // If in use and active, try to switch to another, or show dialog.
            if (!CanChangeStudentOrGroup)
            {
                ShowCannotDeleteActive(target);
                return false;
            }
            var alternative = FindStudentToSwitchTo(target);
            if (alternative == null)
            {
                ShowCannotDeleteActive(target);
                return false;
            }
            SelectedItem = alternative;
            // The target must no longer be in use after the switchover.
            return !IsInUse(target);
        }

        /// <summary>
        /// The delete task starts when _unitOfWork.DoAsync is called and is passed to the
        /// please-wait model with the progress reporter and token source; only the student delete
        /// passes progress and token to the database call. Success shows a toast, cancellation is
        /// logged, and other errors show the failure dialog.
        /// </summary>
        private async Task RunDeleteJobAsync(IStudentOrGroupVM studentOrGroup)  // args asserted to be non-null
        {
            var progress = new Progress<double>();

            var cts = new CancellationTokenSource();

            bool isStudent = studentOrGroup.StudentID.HasValue;
            bool isGroup = studentOrGroup.GroupID.HasValue;
            try
            {
                IPleaseWaitJob job;
                if (isStudent)
                {
                    job = _pleaseWaitModel.Add("Deleting user", $"Deleting user {studentOrGroup.Name} and all of the person's recordings.", _unitOfWork.DoAsync(
                        db => db.DeleteStudent(studentOrGroup.StudentID!.Value, progress, cts.Token)), progress, cts);
                }
                else if (isGroup)
                {
                    job = _pleaseWaitModel.Add("Deleting group", $"Deleting group {studentOrGroup.Name} and all its recordings (if previously selected).", _unitOfWork.DoAsync(
                        db => db.DeleteStudentGroup(studentOrGroup.GroupID!.Value)), progress, cts);
                }
                else
                {
                    throw new NotImplementedException("Neither StudentID nor GroupID was set.").AddData(studentOrGroup.Name);
                }

                await job.Task;

                var userOrGroup = isStudent ? "User" : "Group";
                _toastVM.ShowToast($"{userOrGroup} deleted successfully");
            }
            catch (OperationCanceledException)
            {
                Log.VM.Warn($"User canceled to delete {(isGroup ? "group" : "user")}.");
            }
            catch (Exception e)
            {
                ShowDeleteFailed(studentOrGroup, e);
            }
        }

        public bool IsDeleteEnabled => _enableUserDeleteButton.Value;

        /// <summary>
        /// Takes object because it serves both caches. Student and StudentGroup are supported; any
        /// other type throws.
        /// </summary>
        private IStudentOrGroupVM CreateViewModel(object arg)
        {
            if (arg is Student student)
            {
                return new StudentOrGroupVM(student, _generalSettings);
            }
            if(arg is StudentGroup group)
            {
                return GetStudentOrGroupVM(group);
            }

            throw new ArgumentException("Not a valid type");
        }

        /// <summary>
        /// Runs a synchronous read-only query for each group it turns into a view model, so
        /// building the list queries the database once per group.
        /// </summary>
        private StudentOrGroupVM GetStudentOrGroupVM(StudentGroup studentGroup)
        {
            var studentsInGroup = _unitOfWork
                .DoReadOnly(db => db.GetStudentsInGroup(studentGroup.Id).ToList());

            return new StudentOrGroupVM(studentGroup, studentsInGroup, _generalSettings);
        }

        /// <summary>
        /// Reads SearchText each time it is called, which is why only a reapply signal is needed
        /// when the search changes.
        /// </summary>
        private bool FilterStudentsAndGroups(IStudentOrGroupVM studentOrGroupVM)
        {
            return SearchFilters.SearchMatchesPartOfName(SearchText, studentOrGroupVM);
        }

        public bool CanChangeStudentOrGroup
        {
            get => _canChangeStudentOrGroup;
            set => this.RaiseAndSetIfChanged(ref _canChangeStudentOrGroup, value);
        }

        /// <summary>
        /// Raised by TryChangeStudentOrGroup with a new end-session view model and a callback that
        /// must receive the user's choice before that method can return.
        /// </summary>
        public event Action<IEndSessionDialogVM, Action<EndSessionResultEnum>> ShowEndSessionDialog;

        // While a session is running, the active student should be shown as selected.
        private void WorkModelOnActiveStudentChanged(Student student)
        {
            // In a one-golfer session the list item is shown through ShowActiveItem, which skips
            // the session logic of the setter; in a group analysis session the matching member
            // becomes SelectedStudentInGroup. Other session types leave the selection unchanged.
            if (_activeStudentService.CurrentSessionType == MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisOneGolfer)
            {
                var vm = _sortedStudentsAndGroups
                    .FirstOrDefault(studentOrGroupVM =>
                        studentOrGroupVM != null
                        && studentOrGroupVM.IsStudent
                        && studentOrGroupVM.StudentID == student.Id);
                if (vm != null)
                {
                    ShowActiveItem(vm);
                }
            }
            else if (_activeStudentService.CurrentSessionType == MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisGroupCapture)
            {
                var vm = _sortedStudentsInSelectedGroup
                    .FirstOrDefault(studentOrGroupVM =>
                        studentOrGroupVM != null
                        && studentOrGroupVM.IsStudent
                        && studentOrGroupVM.StudentID == student.Id);
                if (vm != null)
                {
                    SelectedStudentInGroup = vm;
                }
            }
        }

        private void ShowActiveItem(IStudentOrGroupVM item)
        {
            // Selecting the same instance again does nothing.
            if (ReferenceEquals(item, _selectedItem))
            {
                return;
            }
            // Writes the field directly and raises the same three notifications as the setter, so
            // the view updates without ending or starting a session; the popup is not closed here.
            _selectedItem = item;
            this.RaisePropertyChanged(nameof(SelectedItem));
            this.RaisePropertyChanged(nameof(SelectedIndex));
            this.RaisePropertyChanged(nameof(IsGroupSession));
        }

        // While a session is running, the group should be set, which we want to show as the selected item.
        private void WorkModelOnActiveStudentGroupChanged(StudentGroup studentGroup)
        {
            // Unlike the student handler, this goes through the SelectedItem setter, which treats
            // any group as a change and may therefore show the end-session prompt, unless the same
            // instance is already selected.
            if (studentGroup != null)
            {
                var vm = _sortedStudentsAndGroups
                    .FirstOrDefault(g => g.IsGroup && g.GroupID == studentGroup.Id);
                if (vm != null)
                {
                    SelectedItem = vm;
                }
            }
        }

        public bool StudentMenuChecked
        {
            get => _studentMenuChecked;
            set => this.RaiseAndSetIfChanged(ref _studentMenuChecked, value);
        }
       

        /// <summary>
        /// In a group session, a non-null member becomes the active student, with true passed,
        /// before the value is stored; null values and student sessions only store the value.
        /// </summary>
        public IStudentOrGroupVM SelectedStudentInGroup
        {
            get => _selectedStudentInGroup;
            set
            {
                if(ReferenceEquals(value, _selectedStudentInGroup))
                {
                    return;
                }
                if(value != null && IsGroupSession)
                {
                    _activeStudentService.ChangeActiveStudent(value.StudentID!.Value, true);
                }
                this.RaiseAndSetIfChanged(ref _selectedStudentInGroup, value);
            }
        }

        public string SelectedGroupName
        {
            get => _selectedGroupName;
            set
            {
                // Null is ignored, so the last group name is kept.
                if (_selectedGroupName == value || value == null) return;

                this.RaiseAndSetIfChanged(ref _selectedGroupName, value);
            }
        }

        public bool IsStudentsAndGroupsPopupOpen
        {
            get => _isStudentsAndGroupsPopupOpen;
            set => this.RaiseAndSetIfChanged(ref _isStudentsAndGroupsPopupOpen, value);
        }

        /// <summary>
        /// Depends only on SelectedItem, not on the service's session type: true exactly when a
        /// group is selected.
        /// </summary>
        public bool IsGroupSession => SelectedItem switch
        {
            null => false,
            var item when item.IsGroup => true,
            _ => false,
        };

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsInSelectedGroup => _sortedStudentsInSelectedGroup;


        /// <summary>
        /// Null or a refused change keeps _selectedItem, but the notifications are still raised so
        /// a bound control shows the kept item again. The field is assigned only after
        /// TryEndSessionOnSelectedItemChanged, which compares against the previous item. On success
        /// the popup is closed first.
        /// </summary>
        public IStudentOrGroupVM SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (ReferenceEquals(value, _selectedItem))
                    return;
                if (value != null && TryEndSessionOnSelectedItemChanged(value))
                {
                    IsStudentsAndGroupsPopupOpen = false;
                    _selectedItem = value;
                }
                
                this.RaisePropertyChanged(nameof(SelectedItem));
                this.RaisePropertyChanged(nameof(SelectedIndex));
                this.RaisePropertyChanged(nameof(IsGroupSession));
            }
        }

        /// <summary>
        /// The getter gives -1 when nothing is selected or the selected item is filtered out.
        /// Negative values are ignored, and other values go through the SelectedItem setter.
        /// </summary>
        public int SelectedIndex
        {
            get => _sortedStudentsAndGroups.IndexOf(SelectedItem);
            set
            {
                if(value >= 0)
                {
                    SelectedItem = _sortedStudentsAndGroups[value];
                }
            }
        }

        // try change the student or group
        private bool TryChangeStudentOrGroup(IStudentOrGroupVM newStudentOrGroup)
        {
            // WaitOne returns only after mre is set: at once when there is no active session or it
            // has no saved takes, otherwise when the ShowEndSessionDialog callback receives its
            // answer.
            bool shouldChange = false;
            var mre = new ManualResetEvent(false);
            // ends all recording session immediatelly if only the current session is empty (it has no take saved)
            if (_activeStudentService.ActiveSession != null
                && _unitOfWork.DoReadOnly(ctx => ctx.GetTakesCountForSession(_activeStudentService.ActiveSession)) > 0)
            {
                if (ShowEndSessionDialog != null)
                {
                    var endSessionVm = new EndSessionDialogVM(_workModel, _activeStudentService, _unitOfWork);

                    ShowEndSessionDialog(endSessionVm, result =>
                    {
                        switch (result)
                        {
                            case EndSessionResultEnum.KeepAllSwings:
                            case EndSessionResultEnum.DeleteAllSwings:
                            case EndSessionResultEnum.KeepTouchedSwings:
                            case EndSessionResultEnum.KeepRatedSwings:
                                // Any keep or delete choice switches the active group or student
                                // here with the Analysis session types; the caller then ends the
                                // session and starts the new one itself.
                                if (newStudentOrGroup != null && newStudentOrGroup.IsGroup)
                                {
                                    _activeStudentService.CurrentSessionType =
                                        MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisGroupCapture;
                                    _activeStudentService.ChangeActiveStudentGroup(newStudentOrGroup.GroupID!.Value);
                                }
                                else if(newStudentOrGroup != null && newStudentOrGroup.IsStudent)
                                {
                                    _activeStudentService.CurrentSessionType =
                                        MelraLin.DomainModel.Session.SessionTypeEnum.AnalysisOneGolfer;
                                    _activeStudentService.ChangeActiveStudent(newStudentOrGroup.StudentID!.Value, true);
                                }

                                shouldChange = true;
                                mre.Set();
                                break;
                            // Cancel leaves shouldChange false, so the caller refuses the
                            // selection.
                            case EndSessionResultEnum.Cancel:
                                shouldChange = false;
                                mre.Set();
                                break;
                            default:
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

            mre.WaitOne();
            return shouldChange;
        }

        public ReadOnlyObservableCollection<IStudentOrGroupVM> SortedStudentsAndGroups => _sortedStudentsAndGroups;

        public string SearchText
        {
            get => _searchText;
            set
            {
                // IsSearching is true while the change is raised and the reapply is signalled. The
                // reapply is pushed even when RaiseAndSetIfChanged sees no change, so assigning
                // the same text still filters again.
                _workModel.IsSearching = true;
                this.RaiseAndSetIfChanged(ref _searchText, value);
                _filterReapplySubject.OnNext(Unit.Default);
                _workModel.IsSearching = false;
            }
        }

        /// <summary>
        /// Created on first read and reused; Enter checks CanStartSession, and other keys do
        /// nothing.
        /// </summary>
        public ICommand MenuKeyDownCommand => _menuKeyDownCommand
            ??= ReactiveCommand.Create<KeyEventArgs>(e =>
            {
                if (e.Key == Key.Enter)
                {
                    CanStartSession();
                }
            });


        public bool IsStudentsInGroupPopupOpen
        {
            get => _isStudentsInGroupPopupOpen;
            set => this.RaiseAndSetIfChanged(ref _isStudentsInGroupPopupOpen, value);
        }

        public event Action EndSession;


        // Changes to the current session should cause the UI to update.
        private void WorkModelOnActiveSessionChanged(ISession session)
        {
            this.RaisePropertyChanged(nameof(IsGroupSession));
        }


        private void FireEndSession()
        {
            // Raised by TryEndSessionOnSelectedItemChanged just before a new student or group
            // session starts.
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
            // A second call does nothing; the flag is set in finally, so the method is not retried
            // even if one disposal throws. The subjects and cache are disposed before _cds, which
            // holds the subscriptions built on them.
            if (_isDisposed) return;

            try
            {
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
        /// A new command instance is created on each read of the property. When group creation is
        /// supported the chooser message is sent; otherwise the student creation message is sent
        /// directly.
        /// </summary>
        public ICommand ChooseNewStudentOrGroupViewCommand => ReactiveCommand.Create(() =>
        {
            if (SupportCreateGroup)
                Messenger.Default.Send(new ChooseNewStudentOrGroupMessage());
            else
                Messenger.Default.Send(new CreateOrEditStudentMessage());
        });

        /// <summary>
        /// Also created on each read. An item is edited as a student or a group according to its
        /// kind; an item without the matching id sends nothing.
        /// </summary>
        public ICommand EditStudentOrGroupViewCommand => ReactiveCommand.Create(() =>
        {
            if (SelectedItem == null)
                return;

            if (SelectedItem.IsStudent && SelectedItem.StudentID != null)
            {
                var message = new CreateOrEditStudentMessage(SelectedItem.StudentID.Value);
                Messenger.Default.Send(message);
            }
            else if (SelectedItem.IsGroup && SelectedItem.GroupID != null)
            {
                var changeUserGroupMessage = new CreateOrEditGroupMessage(SelectedItem.GroupID.Value, SelectedItem.Name);
                Messenger.Default.Send(changeUserGroupMessage);
            }
        });
    }
}
