/*
 * Backs the library explorer's menu. It turns the swing explorer's current selection into enabled
 * or disabled commands that add takes to the export list, delete sessions, students, groups and
 * recordings, open takes, export raw data or a student CSV, and start import or export workers.
 * Destructive actions first send a question dialog message through the default Messenger, and the
 * work runs in a callback only for the matching answer. A small recent-swings list is filled from
 * the work model's TakeOpened event and bound for the view on the UI scheduler. Every subscription
 * and command the constructor creates is released in Dispose.
 */
using CsvHelper;
using CsvHelper.Configuration;
using GalaSoft.MvvmLight.Messaging;
using DynamicData;
using DynamicData.Binding;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Export.RawData;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Rx;
using MelraLin.WPF.Dialogs;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Export.RawData;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Utilities;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Analysis;
using TelnoRen.ViewModel.ContextMenu;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.ContextMenu;
using TelnoRen.ViewModel.Interfaces.Library;
using TelnoRen.ViewModel.Users;
using MelraLin.WPF.VM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using MelraLin.Video.Filtering;
using MelraLin.Video.GUI;
using MelraLin.Video.GUI.Mvvm.ViewModels;
using MotionCatalyst.Settings.Settings;
using TelnoRen.Model.Interfaces.Messages;
using UnitsNet;
using Unit = System.Reactive.Unit;

namespace TelnoRen.ViewModel.Library;

public sealed class ExplorerMenuVM : ReactiveObject, 
    IExplorerMenuVM
{
    private readonly IDialogsVM _dialogsVM;
    private readonly ReactiveCommand<Unit, Unit> _exportRecordingAsRawDataCommand;
    private readonly ReactiveCommand<Unit, Unit> _exportSessionAsRawDataCommand;
    private readonly ReactiveCommand<Unit, Unit> _exportStudentsCommand;
    private readonly PersistenceModel _persistenceModel;
    private readonly TsvDataExporter _tsvDataExporter;
    private readonly IDbRepository _repository;
    private readonly IStudentMediaVM _studentMediaVM;
    private readonly IWorkModel _workModel;
    /// <summary>
    /// These DelegateCommand fields stay null until their public property is first read, which
    /// creates the command and caches it here.
    /// </summary>
    private DelegateCommand _addSessionToListCommand;
    private DelegateCommand _addStudentToListCommand;
    private DelegateCommand _addSwingToListCommand;
    private DelegateCommand _clearListCommand;
    private DelegateCommand _deleteSessionCommand;
    private DelegateCommand _deleteStudentCommand;
    private DelegateCommand _deleteGroupCommand;
    private DelegateCommand _deleteRecordingCommand;
    /// <summary>
    /// Guards Dispose so that a second call returns at once.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Holds the subscription to the ItemComplete event of the most recently started file or folder
    /// import worker. Each new import disposes it and replaces it, so only the newest worker
    /// changes the selection.
    /// </summary>
    private IDisposable? _itemCompleteObservable;
    private DelegateCommand _openLeftCommand;
    private DelegateCommand _openRightCommand;
    private DelegateCommand _openSessionCommand;
    private DelegateCommand _startExportCommand;
    /// <summary>
    /// Recent take menu items, oldest first. WorkspaceTakeOpened caps it at five entries, and it is
    /// mirrored into _recentSwingsCollection.
    /// </summary>
    private readonly SourceList<IDelegatedMenuItem> _recentSwingsSource = new();
    private readonly ReadOnlyObservableCollection<IDelegatedMenuItem> _recentSwingsCollection;
    private readonly ObservableAsPropertyHelper<bool> _recentSwingsEnabledProp;
    private readonly IActiveStudentService _activeStudentService;
    private readonly IStackModel _stackModel;
    private readonly ISportActivityModel _sportActivityModel;
    private readonly ISchedulers _schedulers;

    //Subscription Container
    private readonly DisposableGroup _subs = new();

    public ExplorerMenuVM(ISwingExplorerVM swingExplorerVM, IStudentMediaVM studentMediaVM, PersistenceModel persistenceModel, IWorkModel workModel, IDialogsVM dialogsVM, TsvDataExporter tsvDataExporter,
        IDbRepository repository, IActiveStudentService activeStudentService, IStackModel stackModel, ISportActivityModel sportActivityModel, ISchedulers schedulers)
    {
        ImportVideoVM =  swingExplorerVM.ImportVideo;
        SwingExplorerVM = swingExplorerVM ?? throw new ArgumentNullException(nameof(swingExplorerVM));
        _studentMediaVM = studentMediaVM ?? throw new ArgumentNullException(nameof(studentMediaVM));
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        _workModel = workModel ?? throw new ArgumentNullException(nameof(workModel));
        _dialogsVM = dialogsVM ?? throw new ArgumentNullException(nameof(dialogsVM));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _activeStudentService = activeStudentService ?? throw new ArgumentNullException(nameof(activeStudentService));
        _stackModel = stackModel ?? throw new ArgumentNullException(nameof(stackModel));
        _sportActivityModel = sportActivityModel ?? throw new ArgumentNullException(nameof(sportActivityModel));
        _schedulers = schedulers ?? throw new ArgumentNullException(nameof(schedulers));
        
        _tsvDataExporter = tsvDataExporter ?? throw new ArgumentNullException(nameof(tsvDataExporter));

        LastExportedFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
        LastImportedFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

        // Changes to the source list are observed on the UI scheduler before they are applied to
        // the bound read-only collection, so the view sees updates on that scheduler whichever
        // thread changed the source.
        _subs.Add(_recentSwingsSource.Connect()
            .ObserveOn(ThreadingDiscipline.UiScheduler)
            .Bind(out _recentSwingsCollection)
            .Subscribe());

        // Detached again in Dispose, so the work model no longer holds this instance through the
        // handler.
        _workModel.TakeOpened += WorkspaceTakeOpened;

        // The selected take IDs are read when the command runs, not when it is created. The
        // command can run only while at least one item is selected.
        _exportRecordingAsRawDataCommand = ReactiveCommand.CreateFromTask(
            _ => ExportRecordingsAsRawDataAsync(SwingExplorerVM.SelectedTakes.Select(t => t.TakeID)),
            this.WhenAnyValue(x => x.SwingExplorerVM.TotalSelectedCount).Select(v => v > 0)
        );

        // Exports the selected session's FilteredTakes, not the individually selected takes. A
        // selection count above zero is still required, together with a non-null session.
        _exportSessionAsRawDataCommand = ReactiveCommand.CreateFromTask(
            _ => ExportRecordingsAsRawDataAsync(SwingExplorerVM.SelectedSession.FilteredTakes.Select(t => t.TakeID)),
            this.WhenAnyValue(x => x.SwingExplorerVM.SelectedSession, x => x.SwingExplorerVM.TotalSelectedCount,
                (session, selectedTakeCount) => session != null && selectedTakeCount > 0)
        );

        // Observable.Return(true) keeps this command always executable.
        _exportStudentsCommand = ReactiveCommand.CreateFromTask(async _ => await ExportStudentsAsync(), Observable.Return(true));

        //Setup UI Observables
        _recentSwingsEnabledProp =
            _recentSwingsSource.CountChanged
            .Select(v => v > 0)
            .Catch((Exception e)=>
            {
                // Swallowing the error into an empty sequence ends the stream, so
                // RecentSwingsEnabled keeps its last value and stops updating after a failure.
                Log.VM.Error(e, "Error when determining whether recent swings are enabled or not");
                return Observable.Empty<bool>();
            })
            .ToProperty(this, vm => vm.RecentSwingsEnabled);
    }

    /// <summary>
    /// The can-execute predicates passed here read SwingExplorerVM's selection on each call, so
    /// they reflect the state at the time they are asked.
    /// </summary>
    public ICommand AddSessionToListCommand => _addSessionToListCommand ?? (_addSessionToListCommand = new DelegateCommand(AddSessionToList, CanAddSessionToList));
    public ICommand AddStudentToListCommand => _addStudentToListCommand ?? (_addStudentToListCommand = new DelegateCommand(AddStudentToList, CanAddStudentToList));
    public ICommand AddSwingsToListCommand => _addSwingToListCommand ?? (_addSwingToListCommand = new DelegateCommand(AddSwingsToList, CanAddSwingsToList));
    public ICommand ClearListCommand => _clearListCommand ?? (_clearListCommand = new DelegateCommand(ClearList, CanClearList));
    public ICommand DeleteSessionCommand => _deleteSessionCommand ?? (_deleteSessionCommand = new DelegateCommand(DeleteSession, CanDeleteSession));
    public ICommand DeleteStudentCommand => _deleteStudentCommand ?? (_deleteStudentCommand = new DelegateCommand(DeleteStudent, CanDeleteStudent));
    /// <summary>
    /// Recomputed from the current selection on each read. No change notification for it is raised
    /// in this class.
    /// </summary>
    public bool IsDeleteStudentEnabled => CanDeleteStudent();
    public ICommand DeleteGroupCommand => _deleteGroupCommand ?? (_deleteGroupCommand = new DelegateCommand(DeleteGroupAsync, CanDeleteGroup));
    public bool IsDeleteGroupEnabled => CanDeleteGroup();
    public ICommand DeleteRecordingCommand => _deleteRecordingCommand ?? (_deleteRecordingCommand = new DelegateCommand(DeleteRecording, CanDeleteSwing));
    public ICommand ExportRecordingAsRawDataCommand => _exportRecordingAsRawDataCommand;
    public ICommand ExportSessionAsRawDataCommand => _exportSessionAsRawDataCommand;
    public ICommand ExportStudentsCommand => _exportStudentsCommand;
    public IImportVideoVM ImportVideoVM { get; }

    public string LastExportedFolderPath { get; }

    public string LastImportedFolderPath { get; }
    public ICommand OpenLeftCommand => _openLeftCommand ?? (_openLeftCommand = new DelegateCommand(OpenLeft, IsSingleTakeSelected));
    public ICommand OpenRightCommand => _openRightCommand ?? (_openRightCommand = new DelegateCommand(OpenRight, IsSingleTakeSelected));
    /// <summary>
    /// Returns the swing explorer's own command, so open behaviour and its enablement belong to
    /// that view model.
    /// </summary>
    public ICommand OpenCommand => SwingExplorerVM.OpenSelectedTakesCommand;
    public ICommand OpenSessionCommand => _openSessionCommand ?? (_openSessionCommand = new DelegateCommand(OpenSession, CanOpenSession));
    public ReadOnlyObservableCollection<IDelegatedMenuItem> RecentSwings => _recentSwingsCollection;
    public bool RecentSwingsEnabled => _recentSwingsEnabledProp.Value;
    public ICommand StartExportCommand => _startExportCommand ?? (_startExportCommand = new DelegateCommand(StartExport, CanStartExport));
    public ISwingExplorerVM SwingExplorerVM { get; }

    /// <summary>
    /// The flag is set in finally, so a later call is a no-op even if one of the disposal steps
    /// threw.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;
        try
        {
            _itemCompleteObservable?.Dispose();
            _recentSwingsEnabledProp.Dispose();
            _subs.Dispose();
            _recentSwingsSource.Dispose();
            _exportRecordingAsRawDataCommand.Dispose();
            _exportSessionAsRawDataCommand.Dispose();
            _exportStudentsCommand.Dispose();

            _workModel.TakeOpened -= WorkspaceTakeOpened;
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void StartExport()
    {
        // Export itself is left to the student media view model.
        _studentMediaVM.Export();
    }

    /// <summary>
    /// The active instructor ID and the current sport value are captured when the worker is built.
    /// Replacing the ItemComplete subscription means that starting a new import stops the previous
    /// worker from changing the selected student.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewImportSession(IEnumerable<string> importFilePaths,
        IStudentInfo student)
    {
        var worker = new DatabaseImportWorker(_persistenceModel, _repository, _activeStudentService.ActiveInstructorId, student, _sportActivityModel.Sport.Value, importFilePaths);
        _itemCompleteObservable?.Dispose();
        _itemCompleteObservable = Observable
            .FromEvent(
                _ => worker.ItemComplete += SelectStudentForTake,
                _ => worker.ItemComplete -= SelectStudentForTake)
            .Subscribe();
        return new ImportPleaseWaitVM(worker, _schedulers);
    }

    /// <summary>
    /// Same as StartNewImportSession but for directories: it also replaces the single ItemComplete
    /// subscription.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewImportSessionFromFolders(IEnumerable<DirectoryInfo> directoryInfo, IStudentInfo student)
    {
        var worker = new DatabaseImportWorker(_persistenceModel, _repository, _activeStudentService.ActiveInstructorId, student, _sportActivityModel.Sport.Value, directoryInfo);
        _itemCompleteObservable?.Dispose();
        _itemCompleteObservable = Observable
            .FromEvent(
                _ => worker.ItemComplete += SelectStudentForTake,
                _ => worker.ItemComplete -= SelectStudentForTake)
            .Subscribe();
        return new ImportPleaseWaitVM(worker, _schedulers);
    }

    /// <summary>
    /// Unlike the file and folder imports, the JC and V1 database imports attach no ItemComplete
    /// handler, so they never change the selected student.
    /// </summary>
    public IProcessingPleaseWaitVM StartNewJCImportSession(string databasePath)
        => new ImportPleaseWaitVM(new JCDatabaseImportWorker(_persistenceModel, _activeStudentService.ActiveInstructorId, new FileInfo(databasePath), _sportActivityModel.Sport.Value, _repository), _schedulers);

    public IProcessingPleaseWaitVM StartNewV1ImportSession(string databasePath)
        => new ImportPleaseWaitVM(new V1DatabaseImportWorker(_persistenceModel, _activeStudentService.ActiveInstructorId, new FileInfo(databasePath), _sportActivityModel.Sport.Value, _repository), _schedulers);

    private void AddSessionToList()
    {
        // Adds every take in the session's Takes list, not just the filtered ones. It relies on
        // CanAddSessionToList having ensured a session is selected.
        foreach (var takeItem in SwingExplorerVM.SelectedSession.Takes.Items)
            _studentMediaVM.AddTake(takeItem);
    }

    /// <summary>
    /// A student adds each of its student sessions, passed as the first argument. A group adds each
    /// of its group sessions, passed as the second argument. Any failure, including an item with
    /// neither ID, is logged and not rethrown.
    /// </summary>
    private void AddStudentToList()
    {
        if (SwingExplorerVM.SelectedStudentOrGroup is not {} item)
            return;
        try
        {
            if (item.StudentID is {})
            {
                foreach (var studentSessionId in _repository.DoReadOnly(db => db.GetStudentSessionIdsForStudentId(item.StudentID.Value)))
                    SwingExplorerVM.AddSessionToExportList(studentSessionId, null);
            }
            else if (item.GroupID is { })
            {
                foreach (var studentSessionId in _repository.DoReadOnly(db => db.GetGroupSessionIdsForGroupId(item.GroupID.Value)))
                    SwingExplorerVM.AddSessionToExportList(null, studentSessionId);
            }
            else throw new InvalidOperationException("Either StudentID or GroupID must be assigned.");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Error adding student's takes to export list.");
        }
    }

    private void AddSwingsToList()
    {
        foreach (var item in SwingExplorerVM.SelectedTakes)
            _studentMediaVM.AddTake(item);
    }

    /// <summary>
    /// "&lt; 2" allows zero or one selected take, so selecting two takes disables the command even
    /// with a session chosen. CanDeleteSession and CanOpenSession use the same rule.
    /// </summary>
    private bool CanAddSessionToList() => SwingExplorerVM.SelectedSession != null && SwingExplorerVM.TotalSelectedCount < 2;

    private bool CanAddStudentToList() => SwingExplorerVM.SelectedStudentOrGroup != null;

    private bool CanAddSwingsToList() => SwingExplorerVM.TotalSelectedCount > 0;

    /// <summary>
    /// With a null list the lifted comparison yields false, so the command is disabled instead of
    /// throwing.
    /// </summary>
    private bool CanClearList() => _studentMediaVM.TakesToExport?.Count > 0;

    private bool CanDeleteSession() => SwingExplorerVM.SelectedSession != null && SwingExplorerVM.TotalSelectedCount < 2;

    /// <summary>
    /// The property pattern is false both for no selection and for a selected group.
    /// </summary>
    private bool CanDeleteStudent() => SwingExplorerVM.SelectedStudentOrGroup is { IsStudent: true };

    private bool CanDeleteGroup() => SwingExplorerVM.SelectedStudentOrGroup is { IsGroup: true };

    private bool CanDeleteSwing() => SwingExplorerVM.TotalSelectedCount > 0;

    private bool CanOpenSession() => SwingExplorerVM.SelectedSession != null && SwingExplorerVM.TotalSelectedCount < 2;

    private bool CanStartExport() => _studentMediaVM.TakesToExport.Count > 0;

    private void ClearList()
    {
        //Delegate
        var callback = new NotificationMessageAction<MessageBoxResult>(
            string.Empty,
            ClearListCallback
            );

        //Display Dialog
        var query = new TelnoRenQuestionDialogMessage(
            "Clear Export List?",
            @"Are you sure you want to clear the export list?",
            MessageBoxButton.YesNo,
            callback);

        // Sending only requests the dialog. The export list is cleared later, in
        // ClearListCallback, and only on Yes.
        Messenger.Default.Send(query);
    }

    private void ClearListCallback(MessageBoxResult result)
    {
        if (result == MessageBoxResult.Yes)
            _studentMediaVM.ClearExportList();
    }

    private void DeleteSession()
    {
        //Delegate
        var callback = new NotificationMessageAction<MessageBoxResult>(
            string.Empty,
            DeleteSessionCallback
            );

        //Display Dialog
        var query = new TelnoRenQuestionDialogMessage(
            "Delete Session?",
            @"Are you sure you want to delete this session and all its recordings?",
            MessageBoxButton.YesNo,
            callback);

        Messenger.Default.Send(query);
    }

    private void DeleteSessionCallback(MessageBoxResult result)
    {
        if (result != MessageBoxResult.Yes)
            return;

        try
        {
            // Both IDs are read from the selection at the time of the answer, not when the dialog
            // was opened. A failure is only logged and shows no success dialog.
            var stuSessionId = SwingExplorerVM.SelectedSession.StudentSessionId;
            var grpSessionId = SwingExplorerVM.SelectedSession.GroupSessionId;
            SwingExplorerVM.DeleteSession(stuSessionId, grpSessionId);
            MessageDialog.Current.ShowInfoDialog("Session deleted", "Session deleted successfully");
        }
        catch (Exception ex)
        {
            Log.VM.Error(ex, "Failed to delete session.");
        }
    }

    private void DeleteStudent()
    {
        // The async lambda becomes an async void delegate. The rethrow after the error dialog
        // therefore surfaces on the calling synchronization context, not to the Messenger sender.
        var callback = new NotificationMessageAction<MessageBoxResult>(
            string.Empty,
            async result =>
            {
                try
                {
                    if (result != MessageBoxResult.Yes) return;
                    await DeleteStudentCallbackAsync(result);
                }
                catch (Exception)
                {
                    MessageDialog.Current.ShowErrorDialog("Failed to delete the user",
                        "Failed to delete user.");
                    throw;
                }
            }
        );

        var query = new TelnoRenQuestionDialogMessage(
            "Delete user?",
            @"Are you sure you want to delete the selected user?",
            MessageBoxButton.YesNo,
            callback);
        Messenger.Default.Send(query);
    }

    /// <summary>
    /// Checks run in this order: a Yes answer, a selected item that has a student ID, and not the
    /// active student. Then the repository veto runs, and only after all of them is the student
    /// deleted and the success dialog shown.
    /// </summary>
    private async Task DeleteStudentCallbackAsync (MessageBoxResult result)
    {
        if (result != MessageBoxResult.Yes)
            return;
        if (SwingExplorerVM.SelectedStudentOrGroup.StudentID is not { } selectedStudentId)
            return;

        // With no active student the null-conditional yields null, the comparison is false and
        // deletion continues.
        if (_activeStudentService.ActiveStudent?.id == selectedStudentId)
        {
            var message = new TelnoRenDialogMessage("Cannot delete active user", "Unable to delete active user", MessageBoxButton.OK, TelnoRenDialogsEnum.UnableToDeleteActiveStudentError);
            Messenger.Default.Send(message);
            return;
        }

        // A further repository check may veto the deletion; when it returns false the method
        // returns quietly without a success dialog.
        if (!await SelectStudentOrGroupVM.CanDeleteStudentAsync(_repository, selectedStudentId))
            return;

        await _repository.DoAsync(db => db.DeleteStudent(selectedStudentId));
        MessageDialog.Current.ShowInfoDialog("User deleted", "User deleted successfully");
    }

    /// <summary>
    /// The take count is queried before the dialog is sent, so the number in the message reflects
    /// the database at that moment. When no group ID is set, the count stays 0.
    /// </summary>
    private async void DeleteGroupAsync()
    {
        var msgAction = new NotificationMessageAction<MessageBoxResult>(
            string.Empty,
            async result =>
            {
                try
                {
                    // Cancel and any other answer, such as closing the dialog, end here. Yes and
                    // No both continue, and the callback then tells the two apart.
                    if (result != MessageBoxResult.Yes && result != MessageBoxResult.No) return;
                    await DeleteGroupCallbackAsync(result);
                }
                catch (Exception)
                {
                    MessageDialog.Current.ShowErrorDialog("Failed to delete the group", "Failed to delete Group.");
                    throw;
                }
            });

        var numberOfTakes = 0;
        if (SwingExplorerVM.SelectedStudentOrGroup.GroupID is { })
        {
            numberOfTakes = await _repository.DoReadOnlyAsync(ctx =>
                ctx.GetTakesCountForGroup(SwingExplorerVM.SelectedStudentOrGroup.GroupID.Value));
        }

        var messageBody = $"Are you sure you want to delete the selected group?\r\n" +
            $"\r\n" +
            $"'Only group' will:\r\n" +
            $" - Delete the group\r\n" +
            $" - Not delete associated users and recordings\r\n" +
            $"\r\n" +
            $"'Group and recordings' will:\r\n" +
            $" - Delete the group\r\n" +
            $" - Delete {numberOfTakes} recordings generated for the respective associated users\r\n" +
            $" - Not delete associated users";
        var query = new TelnoRenQuestionDialogMessage(
            "Delete group?",
            messageBody,
            MessageBoxButton.YesNoCancel, msgAction, false, "Group and recordings", "Only group", "Cancel");
        // In the callback, Yes removes the group's takes and then the group, and No removes only
        // the group.
        Messenger.Default.Send(query);
    }

    private async Task DeleteGroupCallbackAsync(MessageBoxResult result)
    {   
        if (result == MessageBoxResult.Cancel)  
            return;
        if (SwingExplorerVM.SelectedStudentOrGroup.GroupID is not { } selectedGroupId)
            return;

        // A null active group compares as false, so deletion proceeds when no group is active.
        if (_activeStudentService.ActiveStudentGroup?.id == selectedGroupId)
        {
            var message = new TelnoRenDialogMessage("Cannot delete active group", "Unable to delete active group", MessageBoxButton.OK, TelnoRenDialogsEnum.UnableToDeleteActiveStudentError);
            Messenger.Default.Send(message);
            return;
        }

        // Takes and the sessions they leave empty are removed in one repository call. The group is
        // then deleted in a separate call that follows it.
        if (result == MessageBoxResult.Yes)
            await _repository.DoAsync(ctx =>
            {
                ctx.DeleteTakesFromGroup(selectedGroupId);
                ctx.DeleteEmptySessions();
            });

        await _repository.DoAsync(db => db.DeleteStudentGroup(selectedGroupId));
        MessageDialog.Current.ShowInfoDialog("Group deleted", "Group deleted successfully");
    }

    private void DeleteRecording()
    {
        //Delegate
        var callback = new NotificationMessageAction<MessageBoxResult>(
            string.Empty,
            DeleteRecordingCallback
            );

        //Display Dialog
        var query = new TelnoRenQuestionDialogMessage(
            "Delete Recording(s)?",
            @"Are you sure you want to delete the selected recording(s)?",
            MessageBoxButton.YesNo,
            callback);

        Messenger.Default.Send(query);
    }

    private void DeleteRecordingCallback(MessageBoxResult result)
    {
        if (result != MessageBoxResult.Yes)
            return;

        // Deleting the takes and pruning empty sessions share a single repository call. The
        // selected IDs are read inside it, so they reflect the selection at the time of the
        // answer.
        _repository.Do(ctx =>
        {
            var selectedIds = SwingExplorerVM.SelectedTakes.Select(v => v.TakeID);
            ctx.DeleteTakes(selectedIds);
            ctx.DeleteEmptySessions();
        });
        
        // Clears the selection after the delete so that the deleted takes no longer count as
        // selected.
        SwingExplorerVM.ClearAllSelections();
        MessageDialog.Current.ShowInfoDialog("Recording deleted", "Recording deleted successfully");
    }

    private async Task ExportRecordingsAsRawDataAsync(IEnumerable<int> takeIds)
    {
        // ConfigureAwait(false) means the rest of this method may run off the UI thread. Dialogs
        // after this point are raised through the exporter or Messenger.
        var dialogResult = await _dialogsVM.ShowBrowseDirectoryDialogAsync().ConfigureAwait(false);
        var exportDir = dialogResult.Directory;
        if (exportDir == null)
        {
            Log.VM.Warn("Skip. No directory chosen.");
            return;
        }

        // Starts empty so the catch block can still count tasks when ExportAsync throws before
        // returning any.
        var exportTakeTasks = Enumerable.Empty<Task>();
        try
        {
            exportTakeTasks = _tsvDataExporter.ExportAsync(exportDir, takeIds, TsvDataTypeEnum.All, exportRacketInfoData: true, exportForceData: true);
            await Task.WhenAll(exportTakeTasks.ToArray());
            var msg = new StringBuilder();
            // Distinct counts each take once: for IDs [5, 5, 7] the message says 2 takes.
            msg.AppendLine($"Exported {takeIds.Distinct().Count()} takes as raw data.");
            msg.AppendLine();
            msg.AppendLine("Do you want to open the folder?");
            TsvDataExporter.AskUserThenOpenExportFolderOnYes(exportDir, msg.ToString());
            Log.VM.Info($"Exported {takeIds.Distinct().Count()} takes as raw data.");
        }
        catch (Exception e)
        {
            // Counts tasks that faulted. For example, if 1 of 3 tasks failed the dialog reads
            // "Failed to export 1 of 3 recordings." If ExportAsync itself threw, the count is 0
            // and the error is only logged.
            var faultedCount = exportTakeTasks.Count(t => t.IsFaulted);
            Log.VM.Error(e, $"Failed to export {faultedCount} out of {exportTakeTasks.Count()} recordings.");
            if (faultedCount > 0)
                Messenger.Default.Send(new TelnoRenDialogMessage("Error exporting recordings",
                    $"Failed to export {faultedCount} of {exportTakeTasks.Count()} recordings.",
                    MessageBoxButton.OK, TelnoRenDialogsEnum.ErrorExportingRecordings));
        }
        finally
        {
            // Runs on success, failure or a caught exception, resetting the exporter before its
            // next use.
            _tsvDataExporter.Clear();
        }
    }

    private async Task ExportStudentsAsync()
    {
        var file = _dialogsVM.ShowNewFileDialog("students.csv", ".csv", "Select where to save the file");
        if (!file.Success) return;

        // Only students of the active instructor are exported.
        var students = await _repository.DoReadOnlyAsync(context => context.GetStudents(_activeStudentService.ActiveInstructorId));
        var conf = new CsvConfiguration(CultureInfo.InvariantCulture);
        var map = new PersonMap();
        try
        {
            using (var writer = new StreamWriter(file.File!.FullName))
            {
                // A "sep=" line is written before the header to name the delimiter for spreadsheet
                // programs that read it. With the invariant culture that delimiter is a comma.
                await writer.WriteLineAsync("sep=" + conf.Delimiter).ConfigureAwait(false);
                using (var csvWriter = new CsvWriter(writer, conf, false))
                {
                    // The header and columns come from PersonMap, not from the student type's own
                    // properties.
                    csvWriter.Context.RegisterClassMap(map);
                    await csvWriter.WriteRecordsAsync(students);
                }
            }
        }
        catch (IOException)
        {
            // An IOException, such as the file being open elsewhere, gives a warning dialog. Any
            // other failure is only logged.
            MessageDialog.Current.ShowWarningDialog("Unable to create file", "File is already in use");
        }
        catch (Exception e)
        {
            Log.VM.Error(e, "Unable to export students");
        }
    }

    public IProcessingPleaseWaitVM ExportAllRecordingsAsTakeFiles(DirectoryInfo mainExportDir, bool subFolder)
    {
        var takeIds = new List<int>();

        //We can't ask for all takes since that will construct a TakeVM instance for each one - eventually consuming all our memory.
        try
        {
            _repository.Do(ctx =>
            {
                // A null result throws here and is wrapped like any other failure below, so
                // callers see only TakeExportException.
                var takesCollection = ctx.GetAllTakes() ?? throw new ArgumentNullException();
                takeIds.AddRange(takesCollection.Select(t => t.id));
            });
        }
        catch (Exception ex)
        {
            throw new TakeExportException("ExportWorkerVM: Error while parsing take", ex);
        }

        // Only the take IDs are handed to the worker, which exports them as video files into
        // mainExportDir, optionally in subfolders.
        return new ExportPleaseWaitVM(new DatabaseExportWorker(mainExportDir, DatabaseExportWorker.ExportAs.VideoFile, _repository, subFolder, takeIds), _schedulers);
    }

    private bool IsSingleTakeSelected()
    {
        return SwingExplorerVM.TotalSelectedCount == 1;
    }

    /// <summary>
    /// Fire-and-forget: the command returns before the take has opened in the left viewport. The
    /// take used is the last one selected.
    /// </summary>
    private void OpenLeft() => SwingExplorerVM.OpenTakeAsync(ViewPort.Left, SwingExplorerVM.LastSelectedTake).ForgetAsync();

    private void OpenRight() => SwingExplorerVM.OpenTakeAsync(ViewPort.Right, SwingExplorerVM.LastSelectedTake).ForgetAsync();

    private void OpenSession()
    {
        // Takes already in the stack are skipped. For example, a stack of {1, 2} and a session of
        // {2, 3, 4} adds [3, 4]. When nothing is new, the stack is left untouched.
        var stackTakeIds = _stackModel.StackTakes.Items.ToList();
        var sessionTakeIds = SwingExplorerVM.SelectedSession.Takes.Items
            .Where(takeVM => stackTakeIds.All(stackTakeId => stackTakeId != takeVM.TakeID))
            .ToList()
            .Select(t => t.TakeID)
            .ToList();
        
        if(sessionTakeIds.IsEmpty()) 
            return;
        
        _stackModel.Add(sessionTakeIds);
    }

    /// <summary>
    /// Called once per completed import item, so after an import the selection rests on the student
    /// of the last completed take that has one. Takes without a session or student leave the
    /// selection unchanged.
    /// </summary>
    private void SelectStudentForTake(int completeditemcount, int itemcount, Take completeditem, Ratio progress)
    {
        if (completeditem.Session?.Student is { } takeStudent)
            SwingExplorerVM.SelectedStudentOrGroup = SwingExplorerVM.StudentsList.GetStudentVm(takeStudent.id);
    }

    private void WorkspaceTakeOpened(TakeOpenedEventArgs args)
    {
        try
        {
            var newItem = args.Take;
            // A missing student gives an empty name, so the label becomes " - 42" for take 42.
            var menuItem = new DelegatedMenuItem($"{newItem.Session?.Student?.FullName} - {newItem.id}", false);
            // At five entries the oldest item, at index 0, is removed before the new one is
            // appended. The list therefore keeps the five most recent, with the newest last.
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
            // Any failure while building the entry is logged, and that take is left out of the
            // list.
            Log.VM.Error(e, "Unable to add take to recent recordings list.\nTake may be corrupted in some way ");
        }
    }
}
