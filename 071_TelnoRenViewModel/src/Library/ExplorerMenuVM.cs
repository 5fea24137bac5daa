/*
 * Backs the library explorer's menu. It turns the explorer's current selection into commands that
 * add takes, sessions, students or groups to an export list, delete recordings, sessions, students
 * and groups, open takes, export raw data or a student CSV, and start import or export workers.
 * Most commands are ReactiveCommands whose can-execute streams watch properties of the injected
 * swing explorer or student-media view model, observed on the UI dispatcher. Destructive actions
 * send a question message through the messenger and do their database work through the unit of
 * work only in the callback that receives the answer. Opening a take in the workspace feeds a
 * five-item recent list, and file or folder imports subscribe to their worker so each completed
 * item selects its student in the explorer; Dispose releases the subscriptions, several commands
 * and the workspace event handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CsvHelper;
using CsvHelper.Configuration;
using DynamicData;
using GalaSoft.MvvmLight.Messaging;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Model.Windows.DatabaseTools;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Interfaces.Users;
using TelnoRen.ViewModel.Users;
using UnitsNet;
using ViewPort = MelraLin.MotionCatalyst.DomainModel.Analysis.ViewPort;
using TelnoRenDialogsEnum = MelraLin.MotionCatalyst.DomainModel.TelnoRenDialogsEnum;

namespace TelnoRen.ViewModel.Library;

/// <summary>
/// Holds little state of its own: the selection-driven commands read the selection from
/// SwingExplorerVM or the export list on _studentMediaVM when they run, except where a prompt
/// captures ids first.
/// </summary>
public sealed class ExplorerMenuVM : ReactiveObject, IExplorerMenuVM, IDisposable
{
    /// <summary>
    /// Stores the collaborators and throws ArgumentNullException for most null arguments. It builds
    /// the three export commands and the recent-swings pipeline here; the remaining commands are
    /// created lazily on the first read of their property.
    /// </summary>
    public ExplorerMenuVM(
        ISwingExplorerVM swingExplorerVM,
        IStudentMediaVM studentMediaVM,
        PersistenceModel persistenceModel,
        IWorkModel workModel,
        IDialogsVM dialogsVM,
        TsvDataExporter tsvDataExporter,
        IUnitOfWork unitOfWork,
        IActiveStudentService activeStudentService,
        IStackModel stackModel,
        ISportActivityModel sportActivityModel,
        ISchedulers schedulers,
        IMessageDialogService messageDialogService,
        IMessenger messenger,
        IApplicationModel applicationModel)
    {
        _messageDialogService = messageDialogService;
        _messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
        ImportVideoVM = swingExplorerVM.ImportVideo;
        SwingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
        _studentMediaVM = studentMediaVM ?? throw new ArgumentNullException(nameof(studentMediaVM));
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        _tsvDataExporter = tsvDataExporter ?? throw new ArgumentNullException(nameof(tsvDataExporter));
        _applicationModel = applicationModel ?? throw new ArgumentNullException(nameof(applicationModel));

		// Both paths start at the MyComputer special folder and, being get-only, keep that value
		// for the object's lifetime.
		LastExportedFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
        LastImportedFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

        // Mirrors _recentSwingsSource into _recentSwingsCollection and applies changes on the UI
        // scheduler, so the bound menu changes on the UI thread. The subscription is held in _subs
        // and ends in Dispose.
        _subs.Add(_recentSwingsSource.Connect()
                                     .ObserveOn(ThreadingDiscipline.UiScheduler)
                                     .Bind(out _recentSwingsCollection)
                                     .Subscribe());

        // Each take opened in the workspace reaches WorkspaceTakeOpened, which fills the recent
        // list. Dispose removes this handler.
        workModel.TakeOpened += WorkspaceTakeOpened;

        // The take ids are copied with ToList when the command runs, so a later change to the
        // selection does not alter that export. The command can run only while at least one
        // visible take is selected.
        _exportRecordingAsRawDataCommand = ReactiveCommand.CreateFromTask(_ =>
                                                                              ExportRecordingsAsRawDataAsync(
                                                                                      SwingExplorerVM.VisibleSelectedTakes.Select(t => t.TakeID)
                                                                                                     .ToList()),
                                                                          this.WhenAnyValue(x => x.SwingExplorerVM.VisibleSelectedCount)
                                                                              .Select(v => v > 0)
                                                                              .ObserveOn(schedulers.UiDispatcher));

        // Exports the filtered takes of the selected session and is enabled when a session is
        // selected and at least one take is selected overall, using the latest value of both. The
        // id sequence is not copied, so it is enumerated again by the exporter and by each summary
        // count.
        _exportSessionAsRawDataCommand = ReactiveCommand.CreateFromTask(_ =>
                                                                            ExportRecordingsAsRawDataAsync(
                                                                                    SwingExplorerVM.SelectedSession
                                                                                                   .FilteredTakes.Select(t => t.TakeID)),
                                                                        Observable.CombineLatest(this.WhenAnyValue(x => x.SwingExplorerVM.SelectedSession),
                                                                                                 this.WhenAnyValue(x => x.SwingExplorerVM.TotalSelectedCount),
                                                                                                 (session, selectedTakeCount) =>
                                                                                                     session != null && selectedTakeCount > 0)
                                                                            .ObserveOn(schedulers.UiDispatcher));

        // Always enabled; the choice of target file happens inside ExportStudentsAsync.
        _exportStudentsCommand = ReactiveCommand.CreateFromTask(async () => { await ExportStudentsAsync(); },
                                                                Observable.Return(true));

        // Follows the number of recent swings. A failure is logged and the stream ends, which
        // leaves the property at its last value.
        _recentSwingsEnabledProp = _recentSwingsSource.CountChanged
                                       .Select(v => v > 0)
                                       .Catch<bool, Exception>(e =>
                                                               {
                                                                   Log.VM.Error(e,
                                                                                "Error when determining whether recent swings are enabled or not");
                                                                   return Observable.Empty<bool>();
                                                               })
                                       .ToProperty(this, vm => vm.RecentSwingsEnabled, deferSubscription: false);
    }

    /// <summary>
    /// Created on first read, which is also when its can-execute stream subscribes. It is enabled
    /// for a selected session with at most one take selected.
    /// </summary>
    public ICommand AddSessionToListCommand =>
        _addSessionToListCommand ?? (_addSessionToListCommand =
                                         ReactiveCommand.Create(AddSessionToList,
                                                                WhenSingleSessionSelected()));

    /// <summary>
    /// Enabled whenever any student or group item is selected; AddStudentToList then takes a
    /// different path for students and for groups.
    /// </summary>
    public ICommand AddStudentToListCommand =>
        _addStudentToListCommand ?? (_addStudentToListCommand =
                                         ReactiveCommand.Create(AddStudentToList,
                                                                WhenStudentOrGroupSelected()));

    /// <summary>
    /// Enabled while the visible selection holds at least one take.
    /// </summary>
    public ICommand AddSwingsToListCommand =>
        _addSwingToListCommand ?? (_addSwingToListCommand =
                                       ReactiveCommand.Create(AddSwingsToList,
                                                              WhenAnyShownTakeSelected()));

    /// <summary>
    /// Has no can-execute stream, so it is always enabled. The list is cleared only after the user
    /// confirms.
    /// </summary>
    public ICommand ClearListCommand =>
        _clearListCommand ?? (_clearListCommand = ReactiveCommand.Create(ClearList));

    /// <summary>
    /// Shares the single-session condition with AddSessionToListCommand and OpenSessionCommand.
    /// </summary>
    public ICommand DeleteSessionCommand =>
        _deleteSessionCommand ?? (_deleteSessionCommand =
                                      ReactiveCommand.Create(DeleteSession,
                                                             WhenSingleSessionSelected()));

    /// <summary>
    /// Always enabled as a command; IsDeleteStudentEnabled separately reports whether the selected
    /// item is a student.
    /// </summary>
    public ICommand DeleteStudentCommand =>
        _deleteStudentCommand ?? (_deleteStudentCommand = ReactiveCommand.Create(DeleteStudent));

    /// <summary>
    /// Recomputed from the current selection on every read.
    /// </summary>
    public bool IsDeleteStudentEnabled => CanDeleteStudent();

    /// <summary>
    /// Wraps the async void DeleteGroupAsync, so the command finishes before the count query and
    /// the prompt complete.
    /// </summary>
    public ICommand DeleteGroupCommand =>
        _deleteGroupCommand ?? (_deleteGroupCommand = ReactiveCommand.Create(DeleteGroupAsync));

    public bool IsDeleteGroupEnabled => CanDeleteGroup();

    /// <summary>
    /// Always enabled; DeleteRecording itself returns early when no visible take is selected.
    /// </summary>
    public ICommand DeleteRecordingCommand =>
        _deleteRecordingCommand ?? (_deleteRecordingCommand = ReactiveCommand.Create(DeleteRecording));

    public ICommand ExportRecordingAsRawDataCommand => _exportRecordingAsRawDataCommand;
    public ICommand ExportSessionAsRawDataCommand => _exportSessionAsRawDataCommand;
    public ICommand ExportStudentsCommand => _exportStudentsCommand;

    public IImportVideoVM ImportVideoVM { get; }

    public string LastExportedFolderPath { get; }

    public string LastImportedFolderPath { get; }

    public ICommand OpenLeftCommand =>
        _openLeftCommand ?? (_openLeftCommand = ReactiveCommand.Create(OpenLeft));

    public ICommand OpenRightCommand =>
        _openRightCommand ?? (_openRightCommand = ReactiveCommand.Create(OpenRight));

    /// <summary>
    /// Delegates to the explorer's own command, so its enablement is decided there.
    /// </summary>
    public ICommand OpenCommand => SwingExplorerVM.OpenSelectedTakesCommand;

    /// <summary>
    /// Adds the selected session's takes that are not yet in the stack, under the same
    /// single-session condition.
    /// </summary>
    public ICommand OpenSessionCommand =>
        _openSessionCommand ?? (_openSessionCommand =
                                    ReactiveCommand.Create(OpenSession,
                                                           WhenSingleSessionSelected()));

    /// <inheritdoc />
    public ReadOnlyObservableCollection<IDelegatedMenuItem> RecentSwings => _recentSwingsCollection;

    /// <summary>
    /// Reads the helper built in the constructor. Before any count is seen it holds false, the
    /// default for bool.
    /// </summary>
    public bool RecentSwingsEnabled => _recentSwingsEnabledProp.Value;

    /// <summary>
    /// Enabled while the export list is not empty; StartExport checks the same condition again when
    /// it runs.
    /// </summary>
    public ICommand StartExportCommand =>
        _startExportCommand ?? (_startExportCommand =
                                    ReactiveCommand.Create(StartExport,
                                                           WhenExportListHasTakes()));

    public ISwingExplorerVM SwingExplorerVM { get; }

    public void Dispose()
    {
        // A second call returns at once. Because _isDisposed is set in the finally block, an
        // exception from one disposal step still marks the object disposed and later calls skip
        // the whole body.
        if (_isDisposed)
            return;

        try
        {
            // Ends the current import's ItemComplete subscription, which detaches
            // SelectStudentForTake from that worker.
            _itemCompleteObservable?.Dispose();
            _recentSwingsEnabledProp.Dispose();
            _subs.Dispose();
            _recentSwingsSource.Dispose();
            _exportRecordingAsRawDataCommand.Dispose();
            _exportSessionAsRawDataCommand.Dispose();
            _exportStudentsCommand.Dispose();
            _addSessionToListCommand?.Dispose();
            _addStudentToListCommand?.Dispose();
            _addSwingToListCommand?.Dispose();
            _deleteSessionCommand?.Dispose();
            _openSessionCommand?.Dispose();
            _startExportCommand?.Dispose();

            // Removes the handler so the work model's event no longer holds a delegate to this
            // instance.
            _workModel.TakeOpened -= WorkspaceTakeOpened;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void StartExport()
    {
        // Nothing is exported for an empty list, even when the command is invoked directly.
        if (_studentMediaVM.IsListEmpty)
            return;

        _studentMediaVM.Export();
    }

    public IProcessingPleaseWaitVM StartNewImportSession(IEnumerable<string> importFilePaths, Student student)
    {
        // The worker imports the given files for the active instructor and the given student,
        // under the sport current at this moment.
        var worker = new DatabaseImportWorker(_persistenceModel,
                                              _unitOfWork,
                                              _activeStudentService.ActiveInstructorId,
                                              student,
                                              _sportActivityModel.Sport.Value,
                                              importFilePaths);

        // Only one import subscription is kept. The previous worker's handler is detached before
        // this worker's is attached, so completions from an older import no longer change the
        // selection.
        _itemCompleteObservable?.Dispose();
        // FromEvent attaches SelectStudentForTake directly on subscribe and removes it on dispose.
        // The Rx handler passed in is ignored, and the empty Subscribe exists to trigger the
        // attachment.
        _itemCompleteObservable = Observable.FromEvent(_ => worker.ItemComplete += SelectStudentForTake,
                                                       _ => worker.ItemComplete -= SelectStudentForTake)
                                            .Subscribe();

        // The returned wait view model wraps the worker; this class keeps only the ItemComplete
        // subscription.
        return new ImportPleaseWaitVM(worker, _schedulers);
    }

    /// <summary>
    /// Same as StartNewImportSession, but the worker reads from the given folders instead of file
    /// paths.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewImportSessionFromFolders(IEnumerable<DirectoryInfo> directoryInfo, Student student)
    {
        var worker = new DatabaseImportWorker(_persistenceModel, _unitOfWork,
                                              _activeStudentService.ActiveInstructorId,
                                              student,
                                              _sportActivityModel.Sport.Value,
                                              directoryInfo);

        _itemCompleteObservable?.Dispose();
        _itemCompleteObservable = Observable.FromEvent(_ => worker.ItemComplete += SelectStudentForTake,
                                                       _ => worker.ItemComplete -= SelectStudentForTake)
                                            .Subscribe();

        return new ImportPleaseWaitVM(worker, _schedulers);
    }

    /// <summary>
    /// Imports from a database file. Unlike the file and folder imports, no ItemComplete handler is
    /// attached, so completed items do not change the explorer selection.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewJCImportSession(string databasePath)
        => new ImportPleaseWaitVM(new JCDatabaseImportWorker(_persistenceModel,
                                                             _activeStudentService.ActiveInstructorId,
                                                             new FileInfo(databasePath),
                                                             _sportActivityModel.Sport.Value,
                                                             _unitOfWork), _schedulers);

    /// <summary>
    /// Same as StartNewJCImportSession, with a different worker type for the database file.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewV1ImportSession(string databasePath)
        => new ImportPleaseWaitVM(new V1DatabaseImportWorker(_persistenceModel,
                                                             _activeStudentService.ActiveInstructorId,
                                                             new FileInfo(databasePath),
                                                             _sportActivityModel.Sport.Value,
                                                             _unitOfWork), _schedulers);

    /// <summary>
    /// Adds every take of the selected session to the export list on _studentMediaVM, using Takes
    /// rather than FilteredTakes, so takes hidden by a filter are included.
    /// </summary>
    private void AddSessionToList()
    {
        var selectedSession = SwingExplorerVM.SelectedSession;

        if (selectedSession == null)
            return;

        foreach (var take in selectedSession.Takes.Items)
        {
            _studentMediaVM.AddTake(take);
        }
    }

    private void AddStudentToList()
    {
        var item = SwingExplorerVM.SelectedStudentOrGroup;

        if (item == null)
            return;

        try
        {
            // A student item adds each of its student session ids with a null group id; a group
            // item does the reverse. Sessions go through the explorer's AddSessionToExportList,
            // not directly to _studentMediaVM.
            if (item.StudentID is not null)
            {
                foreach (int id in _unitOfWork.DoReadOnly(db
                                                              => db.GetStudentSessionIdsForStudentId(item.StudentID.Value)))
                {
                    SwingExplorerVM.AddSessionToExportList(id, null);
                }
            }
            else if (item.GroupID is not null)
            {
                foreach (int id in _unitOfWork.DoReadOnly(db
                                                              => db.GetGroupSessionIdsForGroupId(item.GroupID.Value)))
                {
                    SwingExplorerVM.AddSessionToExportList(null, id);
                }
            }
            else
            {
                // An item with neither id ends up here. The exception is caught below, so it is
                // only logged and nothing is added.
                throw new InvalidOperationException("Either StudentID or GroupID must be assigned.");
            }
        }
        catch (Exception e)
        {
            // A failure part-way through leaves the sessions already added on the list.
            Log.VM.Error(e, "Error adding student's takes to export list.");
        }
    }

    private void AddSwingsToList()
    {
        // The selection is copied with ToList before the loop, so the loop works from the
        // selection as it stood when the command ran.
        foreach (var take in SwingExplorerVM.VisibleSelectedTakes.ToList())
        {
            _studentMediaVM.AddTake(take);
        }
    }

    /// <summary>
    /// True for a selected session with zero or one take selected. For example, a session with 3
    /// takes selected gives false, and no session gives false whatever the count.
    /// </summary>
    private IObservable<bool> WhenSingleSessionSelected()
        => this.WhenAnyValue(x => x.SwingExplorerVM.SelectedSession,
                             x => x.SwingExplorerVM.TotalSelectedCount,
                             (session, selectedTakeCount) =>
                                 session != null && selectedTakeCount < 2)
               .ObserveOn(_schedulers.UiDispatcher);

    /// <summary>
    /// True whenever any student or group item is selected.
    /// </summary>
    private IObservable<bool> WhenStudentOrGroupSelected()
        => this.WhenAnyValue(x => x.SwingExplorerVM.SelectedStudentOrGroup)
               .Select(item => item != null)
               .ObserveOn(_schedulers.UiDispatcher);

    /// <summary>
    /// True while the visible selection count is above zero.
    /// </summary>
    private IObservable<bool> WhenAnyShownTakeSelected()
        => this.WhenAnyValue(x => x.SwingExplorerVM.VisibleSelectedCount)
               .Select(selectedTakeCount => selectedTakeCount > 0)
               .ObserveOn(_schedulers.UiDispatcher);

    /// <summary>
    /// Inverts the export list's IsListEmpty flag, so the stream is true while the list holds at
    /// least one take.
    /// </summary>
    private IObservable<bool> WhenExportListHasTakes()
        => _studentMediaVM.WhenAnyValue(x => x.IsListEmpty)
                          .Select(isListEmpty => !isListEmpty)
                          .ObserveOn(_schedulers.UiDispatcher);

    /// <summary>
    /// A null TakesToExport and an empty one both give false.
    /// </summary>
    private bool CanClearList()
    {
        if (_studentMediaVM.TakesToExport != null && _studentMediaVM.TakesToExport.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for a selected item flagged as a student; a null selection gives false.
    /// </summary>
    private bool CanDeleteStudent()
    {
        if (SwingExplorerVM.SelectedStudentOrGroup != null && SwingExplorerVM.SelectedStudentOrGroup.IsStudent)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only for a selected item flagged as a group; a null selection gives false.
    /// </summary>
    private bool CanDeleteGroup()
    {
        if (SwingExplorerVM.SelectedStudentOrGroup != null && SwingExplorerVM.SelectedStudentOrGroup.IsGroup)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when at least one take is selected in total, hidden or visible.
    /// </summary>
    private bool CanDeleteSwing()
    {
        if (SwingExplorerVM.TotalSelectedCount > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sends a yes/no question; the clearing happens in ClearListCallback, which receives the
    /// user's answer.
    /// </summary>
    private void ClearList()
    {
        var msgAction = new NotificationMessageAction<MessageBoxResult>(string.Empty, ClearListCallback);

        var msg = new TelnoRenQuestionDialogMessage("Clear Export List?",
                                                         "Are you sure you want to clear the export list?",
                                                         MessageBoxButton.YesNo,
                                                         msgAction);

        _messenger.Send(msg);
    }

    private void ClearListCallback(MessageBoxResult result)
    {
        // Only Yes clears the list; No or any other result leaves it as it is.
        if (result == MessageBoxResult.Yes)
        {
            _studentMediaVM.ClearExportList();
        }
    }

    private void DeleteSession()
    {
        var selectedSession = SwingExplorerVM.SelectedSession;

        // Without a selected session the method logs a warning and sends no question.
        if (selectedSession == null)
        {
            Log.VM.Warn("Delete session was invoked with no session selected. Nothing to delete.");
            return;
        }

        // Both ids are captured now and passed to the callback, so the session deleted is the one
        // selected when the question was asked, even if the selection changes before the answer.
        var studentSessionId = selectedSession.StudentSessionId;
        var groupSessionId = selectedSession.GroupSessionId;

        var msgAction = new NotificationMessageAction<MessageBoxResult>(string.Empty,
                                                                        result
                                                                            => DeleteSessionCallback(result,
                                                                                                     studentSessionId,
                                                                                                     groupSessionId));

        var msg = new TelnoRenQuestionDialogMessage("Delete Session?",
                                                         "Are you sure you want to delete this session and all its recordings?",
                                                         MessageBoxButton.YesNo,
                                                         msgAction);

        _messenger.Send(msg);
    }

    private void DeleteSessionCallback(MessageBoxResult result,
                                       int? studentSessionId,
                                       int? groupSessionId)
    {
        // Only Yes deletes. A failure from the explorer's DeleteSession is logged and the success
        // dialog is skipped.
        if (result != MessageBoxResult.Yes)
            return;

        try
        {
            SwingExplorerVM.DeleteSession(studentSessionId, groupSessionId);
            _messageDialogService.ShowInfoDialog("Session deleted", "Session deleted successfully");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to delete session.");
        }
    }

    private void DeleteStudent()
    {
        // The async lambda runs as an async void delegate, so its try/catch is what reports
        // failures: they are logged and shown in an error dialog.
        var msgAction = new NotificationMessageAction<MessageBoxResult>(String.Empty, async result =>
        {
            try
            {
                // The answer is also checked here, so a No never reaches
                // DeleteStudentCallbackAsync.
                if (result != MessageBoxResult.Yes)
                    return;

                await DeleteStudentCallbackAsync(result);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to delete user");
                _messageDialogService.ShowErrorDialog("Failed to delete the user", "Failed to delete user.");
            }
        });

        var msg = new TelnoRenQuestionDialogMessage("Delete user?",
                                                         "Are you sure you want to delete the selected user?",
                                                         MessageBoxButton.YesNo, msgAction);

        _messenger.Send(msg);
    }

    private async Task DeleteStudentCallbackAsync(MessageBoxResult result)
    {
        if (result != MessageBoxResult.Yes)
            return;

        // The selection is read when the answer arrives, not when the question was asked. A null
        // StudentID, as on a group item, ends the method quietly.
        var selectedStudentId = SwingExplorerVM.SelectedStudentOrGroup.StudentID;

        if (selectedStudentId == null)
            return;

        // If there is no active student, the right side is null and the comparison with a non-null
        // id is false, so deletion continues. A match sends a dialog message instead of deleting.
        if (selectedStudentId == _activeStudentService.ActiveStudent?.Id)
        {
            var msg = new TelnoRenDialogMessage("Cannot delete active user",
                                                     "Unable to delete active user", MessageBoxButton.OK,
                                                     TelnoRenDialogsEnum.CannotDeleteActiveStudent);

            _messenger.Send(msg);

            return;
        }

        // The shared check on SelectStudentOrGroupVM can veto the deletion. When it does, the
        // method returns quietly without a success dialog.
        if (!await SelectStudentOrGroupVM.CanDeleteStudentAsync(_unitOfWork, selectedStudentId.Value))
            return;

        // The success dialog is shown only after the delete completes without throwing.
        await _unitOfWork.DoAsync(db => db.DeleteStudent(selectedStudentId.Value));
        _messageDialogService.ShowInfoDialog("User deleted", "User deleted successfully");
    }

    private async void DeleteGroupAsync()
    {
        // As in DeleteStudent, this async void lambda reports its own failures through logging and
        // an error dialog.
        var msgAction = new NotificationMessageAction<MessageBoxResult>(string.Empty, async result =>
        {
            try
            {
                // Cancel and any other result stop here; Yes and No go on to the callback, which
                // treats them as two different delete choices.
                if (result != MessageBoxResult.Yes && result != MessageBoxResult.No)
                    return;

                await DeleteGroupCallbackAsync(result);
            }
            catch (Exception e)
            {
                Log.VM.Error(e, "Failed to delete group");
                _messageDialogService.ShowErrorDialog("Failed to delete the group", "Failed to delete Group.");
            }
        });

        int takeCount = 0;

        // The recording count is read before the dialog is built so the question can show it. A
        // selection without a GroupID shows 0. The method is async void, so a failure here (no
        // selection, or the count query) is logged and no dialog is shown.
        try
        {
            // Reads the selection without a null check; a null selection throws into the catch
            // below.
            if (SwingExplorerVM.SelectedStudentOrGroup.GroupID.HasValue)
            {
                takeCount = await _unitOfWork.DoReadOnlyAsync(ctx
                                                                  => ctx.GetTakesCountForGroup(SwingExplorerVM
                                                                          .SelectedStudentOrGroup.GroupID!.Value));
            }
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to read the group's recording count");
            return;
        }

        string message
            = $"Are you sure you want to delete the selected group? It has {takeCount} recording(s).";

        // The three custom labels stand beside YesNoCancel. In DeleteGroupCallbackAsync, Yes
        // removes the group's recordings and then the group, No removes only the group, and Cancel
        // does nothing.
        var msg = new TelnoRenQuestionDialogMessage("Delete group?",
                                                         message,
                                                         MessageBoxButton.YesNoCancel,
                                                         msgAction,
                                                         false,
                                                         ["Group and recordings", "Only group",
                                                                            "Cancel"]);

        _messenger.Send(msg);
    }

    private async Task DeleteGroupCallbackAsync(MessageBoxResult result)
    {
        // Rechecks Cancel so the method stays correct when called on its own.
        if (result == MessageBoxResult.Cancel)
            return;

        // The group is read from the selection when the answer arrives, not when the question was
        // asked.
        var selectedGroupId = SwingExplorerVM.SelectedStudentOrGroup.GroupID;

        if (selectedGroupId == null)
            return;

        // The active group cannot be deleted; the dialog reuses the CannotDeleteActiveStudent
        // kind. With no active group, the null right side never matches.
        if (selectedGroupId == _activeStudentService.ActiveStudentGroup?.Id)
        {
            var msg = new TelnoRenDialogMessage("Cannot delete active group",
                                                     "Unable to delete active group",
                                                     MessageBoxButton.OK,
                                                     TelnoRenDialogsEnum.CannotDeleteActiveStudent);

            _messenger.Send(msg);
            return;
        }

        if (result == MessageBoxResult.Yes)
        {
            // Recordings of the group are deleted first, then sessions left empty are removed,
            // except those the active student service reports as in use, all in one unit of work.
            await _unitOfWork.DoAsync(ctx
                                          =>
                                      {
                                          ctx.DeleteTakesFromGroup(selectedGroupId.Value);
                                          ctx.DeleteEmptySessions(_activeStudentService.GetSessionsInUse());
                                      });
        }

        // Runs for both Yes and No; with No, DeleteTakesFromGroup is skipped.
        await _unitOfWork.DoAsync(db => db.DeleteStudentGroup(selectedGroupId.Value));
        _messageDialogService.ShowInfoDialog("Group deleted", "Group deleted successfully");
    }

    private void DeleteRecording()
    {
        // The ids are captured before the question, so the callback deletes what was selected when
        // it was asked. An empty selection sends no question.
        var takeIdsToDelete = SwingExplorerVM.VisibleSelectedTakes.Select(v => v.TakeID)
                                             .ToList();

        if (takeIdsToDelete.Count == 0)
            return;

        var msgAction = new NotificationMessageAction<MessageBoxResult>(String.Empty,
                                                                        result
                                                                            => DeleteRecordingCallback(result,
                                                                                takeIdsToDelete));

        // The question text is built from the number of takes, for example 3.
        var msg = new TelnoRenQuestionDialogMessage("Delete Recording(s)?",
                                                         ExplorerDeleteQuestion.For(takeIdsToDelete.Count),
                                                         MessageBoxButton.YesNo, msgAction);

        _messenger.Send(msg);
    }

    private void DeleteRecordingCallback(MessageBoxResult result,
                                         List<int> takeIdsToDelete)
    {
        if (result != MessageBoxResult.Yes)
            return;

        // Synchronous: the takes are deleted, then the empty sessions not in use are pruned,
        // within one Do call. All explorer selections are cleared afterwards.
        _unitOfWork.Do(ctx =>
                       {
                           ctx.DeleteTakes(takeIdsToDelete);
                           ctx.DeleteEmptySessions(_activeStudentService.GetSessionsInUse());
                       });
        SwingExplorerVM.ClearAllSelections();
        _messageDialogService.ShowInfoDialog("Recording deleted", "Recording deleted successfully");
    }

    private async Task ExportRecordingsAsRawDataAsync(IEnumerable<int> takeIds)
    {
        // Ask the user to choose the output directory.
        var browseResult = await _dialogsVM.ShowBrowseDirectoryDialogAsync().ConfigureAwait(false);
        var exportDir = browseResult.Directory;
        // With no directory chosen, the method returns before the try, so the exporter's Clear is
        // not called on this path.
        if (exportDir is null)
        {
            Log.VM.Warn("Skip. No directory chosen.");
            return;
        }

        try
        {
            // Exports the non-computed data types for the given ids into the chosen directory.
            await _tsvDataExporter.ExportAsync(exportDir, takeIds,
                                              TsvDataTypeEnum.AllNonComputed,
                                              true, true, true).ConfigureAwait(false);

            // Prepare a user‑friendly message summarizing the export
            var message = new System.Text.StringBuilder();
            // The count uses distinct ids, so ids 4, 4 and 7 report 2 takes. The ids are
            // enumerated again for the log line below.
            message.AppendLine($"Exported {takeIds.Distinct()
                                                  .Count()} takes successfully.");
            message.AppendLine();
            message.AppendLine("Do you want to open the folder?");

            TsvDataExporter.AskUserThenOpenExportFolderOnYes(exportDir, message.ToString());
            Log.VM.Info($"Exported {takeIds.Distinct().Count()} takes as raw data.");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Failed to export recordings as raw data");
            // The exception's message becomes the body of the error dialog.
            var msg = new TelnoRenDialogMessage("Error exporting recordings", e.Message,
                                                     MessageBoxButton.OK,
                                                     TelnoRenDialogsEnum.GenericError);
            _messenger.Send(msg);
        }
        finally
        {
            // Clears the shared exporter after both success and failure.
            _tsvDataExporter.Clear();
        }
    }

    private async Task ExportStudentsAsync()
    {
        // If the user cancels the save dialog, nothing is queried or written.
        var file = _dialogsVM.ShowNewFileDialog("students.csv", ".csv", "Select where to save the file");

        if (file.Success is false)
        {
            return;
        }

        // Only students of the active instructor are exported. This query is outside the try, so a
        // failure here leaves the method instead of being logged below.
        var students = await _unitOfWork.DoReadOnlyAsync(context => context.GetStudents(_activeStudentService.ActiveInstructorId));
        var conf = new CsvConfiguration(CultureInfo.InvariantCulture);
        var map = new PersonMap();

        try
        {
            using var writer = new StreamWriter(file.File.FullName);
            // The first line is sep= followed by the delimiter, which under the invariant culture
            // is a comma, giving sep=,. Spreadsheet programs such as Excel read this line to
            // choose the column separator.
            await writer.WriteLineAsync("sep=" + conf.Delimiter)
                        .ConfigureAwait(false);
            // leaveOpen is false, so disposing the CsvWriter also disposes the StreamWriter.
            // Columns come from the PersonMap registered on the next line.
            using var csvWriter = new CsvWriter(writer, conf, false);
            csvWriter.Context.RegisterClassMap(map);
            await csvWriter.WriteRecordsAsync(students); // writes records async
        }
        catch (IOException)
        {
            // An IOException, such as a file held open elsewhere, gives a warning dialog; any
            // other failure is only logged.
            _messageDialogService.ShowWarningDialog("Unable to create file", "File is already in use");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Unable to export students");
        }
    }

    public IProcessingPleaseWaitVM ExportAllRecordingsAsTakeFiles(DirectoryInfo mainExportDir, bool subFolder)
    {
        IList<int> takeIds = new List<int>();

        try
        {
            // Collects the id of every take in the database, not just selected ones. A null result
            // from GetAllTakes throws inside the lambda.
            _unitOfWork.Do(ctx =>
                           {
                               var takes = ctx.GetAllTakes()
                                              ?? throw new ArgumentNullException();

                               takeIds.Add(takes.Select(t => t.Id));
                           });
        }
        catch (Exception e)
        {
            // Any failure while collecting ids leaves this method as a TakeExportException
            // wrapping the cause, and no worker is created.
            throw new TakeExportException("ExportWorkerVM: Error while parsing take", e);
        }

        // The worker gets the full id list, the target directory and the subFolder flag. The
        // returned view model wraps it together with the dialog service and the application model.
        var dbExportWorker = new DatabaseExportWorker(mainExportDir, DatabaseExportWorker.ExportAs.TakeFiles, _unitOfWork,
                                                      subFolder, takeIds);
        return new ExportPleaseWaitVM(dbExportWorker, _schedulers, _messageDialogService, _applicationModel);
    }

    private bool IsSingleTakeSelected()
    {
        // True only when exactly one take is selected in total.
        if (SwingExplorerVM.TotalSelectedCount == 1)
        {
            return true;
        }

        return false;
    }

    private void OpenLeft()
    {
        // Opens the last selected take in viewport A; the returned task is not awaited.
        _ = SwingExplorerVM.OpenTakeAsync(ViewPort.A, SwingExplorerVM.LastSelectedTake)
                           .ForgetAsync();
    }

    private void OpenRight()
    {
        // Same as OpenLeft, using viewport B.
        _ = SwingExplorerVM.OpenTakeAsync(ViewPort.B, SwingExplorerVM.LastSelectedTake)
                           .ForgetAsync();
    }

    private void OpenSession()
    {
        var selectedSession = SwingExplorerVM.SelectedSession;

        if (selectedSession == null)
            return;

        // Only add the take that is not already in the stack
        List<int> stackTakeIds = _stackModel.StackTakes.Items.ToList();

        // Keeps the session takes whose id is not already stacked. For example, with stack ids 3
        // and 5 and session takes 3, 4 and 5, only 4 is added.
        List<int> takeIds = selectedSession.Takes.Items.Where(takeVM => stackTakeIds
                                                                            .All(stackTakeId
                                                                                     => stackTakeId
                                                 != takeVM.TakeID))
                                           .ToList()
                                           .Select(t => t.TakeID)
                                           .ToList();

        // When every take is already stacked, nothing is added.
        if (takeIds.IsEmpty())
        {
            return;
        }

        _stackModel.Add(takeIds);
    }

    /// <summary>
    /// Called once per completed import item; only the completed take is used, and the counts and
    /// progress are ignored. After a multi-item import, the student of the last completed item with
    /// a student stays selected.
    /// </summary>
    private void SelectStudentForTake(int completeditemcount, int itemcount, Take completeditem, Ratio progress)
    {
        // Takes without a session or student leave the selection unchanged.
        if (completeditem.Session?.Student is { } studentEntity)
        {
            SwingExplorerVM.SelectedStudentOrGroup = SwingExplorerVM.StudentsList.GetStudentVm(studentEntity.Id);
        }
    }

    /// <summary>
    /// Adds a menu item for each take opened in the workspace, keeping at most five.
    /// </summary>
    private void WorkspaceTakeOpened(TakeOpenedEventArgs args)
    {
        try
        {
            var take = args.Take;

            // The label is the student's full name, " - " and the take id. When Session is null,
            // the null name concatenates as empty, giving " - 42" for take 42.
            var menuItem = new DelegatedMenuItem(take.Session?.Student.FullName +
                                                 " - " +
                                                 take.Id,
                                                 false);

            // At five items the oldest, at index 0, is removed before the new one is appended.
            // Items a to e followed by opening f give b to f.
            if (_recentSwingsSource.Count >= 5)
            {
                _recentSwingsSource.RemoveAt(0);
                _recentSwingsSource.Add(menuItem);
            }
            else
            {
                _recentSwingsSource.Add(menuItem);
            }
        }
        catch (Exception e)
        {
            // Any exception while building or adding the item is logged, and the recent list is
            // left as it was.
            Log.VM.Error(e, "Unable to add take to recent recordings list.\n" +
                            "Take may be corrupted in some way ");
        }
    }

    /// <summary>
    /// Set once by Dispose and never cleared.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// The mutable recent list, capped at five by WorkspaceTakeOpened and bound to the menu through
    /// _recentSwingsCollection.
    /// </summary>
    private readonly SourceList<IDelegatedMenuItem> _recentSwingsSource = new();
    private readonly IDialogsVM _dialogsVM;
    private readonly ReactiveCommand<Unit, Unit> _exportRecordingAsRawDataCommand;
    private readonly ReactiveCommand<Unit, Unit> _exportSessionAsRawDataCommand;
    private readonly ReactiveCommand<Unit, Unit> _exportStudentsCommand;
    private readonly PersistenceModel _persistenceModel;
    private readonly TsvDataExporter _tsvDataExporter;
    private readonly IUnitOfWork _unitOfWork;
    private readonly IStudentMediaVM _studentMediaVM;
    private readonly IWorkModel _workModel;
    private ReactiveCommand<Unit, Unit> _addSessionToListCommand;
    private ReactiveCommand<Unit, Unit> _addStudentToListCommand;
    private ReactiveCommand<Unit, Unit> _addSwingToListCommand;
    private ReactiveCommand<Unit, Unit> _clearListCommand;
    private ReactiveCommand<Unit, Unit> _deleteSessionCommand;
    private ReactiveCommand<Unit, Unit> _deleteStudentCommand;
    private ReactiveCommand<Unit, Unit> _deleteGroupCommand;
    private ReactiveCommand<Unit, Unit> _deleteRecordingCommand;
    /// <summary>
    /// Assigned by Bind in the constructor; it reflects _recentSwingsSource on the UI scheduler.
    /// </summary>
    private readonly ReadOnlyObservableCollection<IDelegatedMenuItem> _recentSwingsCollection;
    /// <summary>
    /// Backs RecentSwingsEnabled; disposed in Dispose.
    /// </summary>
    private readonly ObservableAsPropertyHelper<bool> _recentSwingsEnabledProp;

    /// <summary>
    /// The current import worker's ItemComplete subscription; each new file or folder import
    /// replaces it, and it is null until the first one.
    /// </summary>
    private IDisposable _itemCompleteObservable;
    private ReactiveCommand<Unit, Unit> _openLeftCommand;
    private ReactiveCommand<Unit, Unit> _openRightCommand;
    private ReactiveCommand<Unit, Unit> _openSessionCommand;
    private ReactiveCommand<Unit, Unit> _startExportCommand;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IStackModel _stackModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly ISchedulers _schedulers;
    private readonly IApplicationModel _applicationModel;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IMessenger _messenger;
    /// <summary>
    /// Holds the constructor's long-lived subscriptions; disposed in Dispose.
    /// </summary>
    private readonly DisposableGroup _subs = new();
}
