/*
 * Mirrors a TaskModel's task events into UI-bound collections and summary properties. An added
 * task goes into a source list that feeds two pipelines on the UI dispatcher: Tasks, and
 * ActiveUploads, which wraps each task in an UploadTaskVM. On completion or failure the task
 * leaves that list, and a new UploadTaskVM for it enters the finished history; a cancelled task is
 * only removed. While tasks exist, a 50 ms timer recomputes overall progress, time remaining and
 * issue state on the UI thread. The class also registers as an exit handler that asks before
 * cancelling pending tasks.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Humanizer;
using MelraLin.Utils.Rx;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using ReactiveUI;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using static TelnoRen.Model.Interfaces.Platform.Loc;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WpfFramework.VM;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.General;

public class TasksProgressVM : ViewModelDialogBase, ITasksProgressVM, IDisposable, IApplicationExitRequestHandler
{
    private readonly TaskModel _taskModel;
    private readonly IDialogsVM _dialogsVm;
    private readonly IToastVM _toastVM;
    private bool _hasUnresolvedIssues;
    private int _remainingTasks;
    private string? _timeRemaining;
    private int _currentProgress;
    private ReactiveCommand<Unit,Unit>? _uploadProgressCommand;
    /// <summary>
    /// Records whether the timer is running, so that Start and Stop are each called once per
    /// transition.
    /// </summary>
    private bool _timerStarted;
    private bool _isDisposed;
    private bool _uploadActive;
    private ReactiveCommand<Unit,Unit>? _openMailSettingsCommand;
    private ReactiveCommand<Unit, Unit>? _openYouTubeSettingsCommand;
    private readonly System.Timers.Timer _timer = new();
    private readonly ReadOnlyObservableCollection<IUploadTaskVM> _activeUploadsProp;
    private readonly ReadOnlyObservableCollection<ITask> _tasksProp;
    /// <summary>
    /// History of completed and failed tasks, each held as its own UploadTaskVM. An entry leaves
    /// only when its RemoveFromHistory event fires.
    /// </summary>
    private readonly SourceList<IUploadTaskVM> _finishedTasks = new();
    private bool _requestAttention;
    /// <summary>
    /// The live tasks, and the single source of both Tasks and ActiveUploads.
    /// </summary>
    private readonly SourceList<ITask> _tasks;
    private readonly DisposableGroup _cds = new();
    private readonly ReadOnlyObservableCollection<IUploadTaskVM> _finishedTasksProp;
    private readonly IDisposable _anyTasksWithIssuesObs;
    private readonly ISchedulers _schedulers;
    private int _selectedTabIndex;

    /// <summary>
    /// Starts with an empty handler, so ShowUploadProgress can invoke the event without a null
    /// check.
    /// </summary>
    public event Action<ITasksProgressVM> ShowTasksProgressDialog = _ => { };

    public TasksProgressVM(
        TaskModel taskModel, 
        IMailSettingsVM mailSettingsVM,
        IGoogleSettingsVM googleSettingsVM,
        IDialogsVM dialogsVM,
        IApplicationModel applicationModel,
        IToastVM toastVM,
        ISchedulers schedulers ) 
    {
        _taskModel = taskModel;
        _schedulers = schedulers; 
        _dialogsVm = dialogsVM;
        _toastVM = toastVM;
        MailSettings = mailSettingsVM;
        GoogleSettings = googleSettingsVM;

        // Of these handlers, only the status handler schedules itself onto the UI dispatcher. The
        // others run on the raising thread, and their list changes reach the bound collections
        // through ObserveOn.
        _taskModel.TaskAdded += TaskAdded;
        _taskModel.TaskCancelled += TaskCancelled;
        _taskModel.TaskCompleted += TaskCompleted;
        _taskModel.TaskFailed += TaskFailed;
        _taskModel.HasUnresolvedIssuesChanged += TaskModelHasUnresolvedIssuesChanged;
        _taskModel.RemainingTasksChanged += TaskModelRemainingTasksChanged;
        _taskModel.StatusChanged += TaskModelStatusChanged;
        _taskModel.TaskRetrying += TaskRetrying;

        _timer.Interval = 50;
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so RefreshInfo is
        // rescheduled onto the UI dispatcher before it touches bound properties.
        _timer.Elapsed += (s, e) => schedulers.UiDispatcher.Schedule(() => RefreshInfo()); // Force elapsed back to the UI Thread so we don't check for InvokeRequired

        _tasks = new SourceList<ITask>();
        // Tasks follows _tasks one to one, and its changes are applied on the UI dispatcher.
        _cds.Add(_tasks.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _tasksProp)
            .Subscribe());

        _cds.Add(_finishedTasks.Connect()
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _finishedTasksProp)
            .Subscribe());

        // Each task added to _tasks is wrapped in an UploadTaskVM that carries its settings
        // opener. Removing the task removes the wrapper. The timer check runs after each change
        // set is bound.
        _cds.Add(_tasks.Connect()
            .Transform(v => (IUploadTaskVM)new UploadTaskVM(_taskModel, v, SettingsOpenerFor(v)))
            .ObserveOn(schedulers.UiDispatcher)
            .Bind(out _activeUploadsProp)
            .Do(_ => StartOrStopUpdateTimer())
            .Subscribe());

        // Sets the count to zero through the setter, which also raises change notifications for
        // the tooltip and for AnyRemainingTasks.
        RemainingTasks = 0;

        // UploadActive becomes true when at least one active upload has no issue. AutoRefresh
        // re-runs the filter whenever an item's HasIssue changes. For example, two uploads with
        // one issue give a count of 1, so true; two issues give 0, so false.
        _anyTasksWithIssuesObs = ActiveUploads
            .ToObservableChangeSet()
            .AutoRefresh(vm => vm.HasIssue)
            .Filter(vm => !vm.HasIssue)
            .Count()
            .Subscribe(s => UploadActive = s > 0);
        
        // Registers this instance so that ApproveApplicationExitRequest is consulted when the
        // application exits.
        applicationModel.AddExitRequestHandler(this);
    }

    private void TaskRetrying()
    {
        // Marks uploads active immediately on a retry, without waiting for the issue-count
        // pipeline to update.
        UploadActive = true;
    }

    public void Dispose()
    {
        // A second call returns at once. The finally block sets the flag even if one of the
        // disposals throws, so a later call does not repeat them.
        if (_isDisposed) return;
        try
        {
            _anyTasksWithIssuesObs?.Dispose();
            _cds.Dispose();
            _finishedTasks.Dispose();
            _timer.Dispose();
            _tasks.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public ApplicationExitResponse ApproveApplicationExitRequest()
    {
        // With no remaining tasks, exit is approved without a prompt. Otherwise the user decides,
        // and a refusal returns false along with the reason text.
        if ((RemainingTasks > 0) && !HandleAndApproveExitRequestWithPendingTasks())
        {
            return new ApplicationExitResponse(
                "Backend",
                false,
                false,
                "User chose to not exit when requested to cancel all pending tasks.");
        }

        return new ApplicationExitResponse(
            "Backend",
            true,
            false,
            string.Empty);
    }

    private bool HandleAndApproveExitRequestWithPendingTasks()
    {
        var exitApproved = false;

        // Builds one line per active upload name; for example, uploads "A" and "B" give "A\nB\n".
        var taskListText = ActiveUploads.Aggregate("", (current, remainingTask) => current + remainingTask.TaskName + "\n");
        if (_dialogsVm.ShowUserChoiceDialog(
                "Stop Pending Tasks?",
                $"Exiting {ProductInformation.ProductName} will cancel the following tasks: \n{taskListText}",
                Model.Interfaces.Messages.MessageBoxButton.None | Model.Interfaces.Messages.MessageBoxButton.OkCancel) == Model.Interfaces.Messages.MessageBoxResult.Ok)
        {
            Log.VM.Info("Cancelling all tasks.");
            // Cancellation is started without being awaited, so exit is approved before the tasks
            // have actually stopped.
            CancelAllTasks();
            exitApproved = true;
        }

        return exitApproved;
    }

    #region Bindable Properties
        
    #region RequestAttention
    public bool RequestAttention
    {
        get => _requestAttention;
        set => this.RaiseAndSetIfChanged(ref _requestAttention, value);
    }
    #endregion

    #region ActiveUploads
    public ReadOnlyObservableCollection<IUploadTaskVM> ActiveUploads => _activeUploadsProp;

    private void TaskModelStatusChanged(ITask task, string status)
    {
        // Status changes are scheduled onto the UI dispatcher because ApplyStatus writes a bound
        // property on an UploadTaskVM.
        _schedulers.UiDispatcher.Schedule(() => ApplyStatus(task, status));
    }

    private void ApplyStatus(ITask task, string status)
    {
        // Matches the task by reference. The cast to UploadTaskVM holds because the ActiveUploads
        // pipeline creates only that type.
        foreach (var uploadTaskVm in from UploadTaskVM uploadTaskVm in ActiveUploads where ReferenceEquals(uploadTaskVm.Task, task) select uploadTaskVm) 
        {
            uploadTaskVm.StatusMessage = status;
        }
    }

    private void StartOrStopUpdateTimer()
    {
        // The timer starts when the first task arrives and stops once the list is empty. The flag
        // prevents Start and Stop from being repeated.
        if (Tasks.Count > 0 && !_timerStarted)
        {
            _timer.Start();
            _timerStarted = true;
        }
        else if (_timerStarted && Tasks.Count == 0)
        {
            _timer.Stop();
            _timerStarted = false;
        }
    }
    #endregion
        
    #region HasUnresolvedIssues
    public bool HasUnresolvedIssues
    {
        get => _hasUnresolvedIssues;
        set => this.RaiseAndSetIfChanged(ref _hasUnresolvedIssues, value);
    }

    public ReadOnlyObservableCollection<ITask> Tasks => _tasksProp;
    #endregion

    #region TimeRemaining
    public string? TimeRemaining
    {
        get => _timeRemaining;
        set => this.RaiseAndSetIfChanged(ref _timeRemaining, value);
    }
    #endregion

    #region RemainingTasks
    public int RemainingTasks
    {
        get => _remainingTasks;
        set
        {
            this.RaiseAndSetIfChanged(ref _remainingTasks, value);
            this.RaisePropertyChanged(nameof(RemainingTasksTooltip));
            this.RaisePropertyChanged(nameof(AnyRemainingTasks));
        }
    }
    public string RemainingTasksTooltip 
    {
        get 
        {
            // The text is chosen by count: 3 gives the plural format with 3, 1 gives the singular
            // text, and 0 or less gives the no-tasks text.
            if ( _remainingTasks > 1 )
            {
                return Service.GetFormattedString("Common.Status.TasksInProgress", _remainingTasks);
            }
            else if ( _remainingTasks == 1 )
            {
                return Service.GetString("Common.Status.OneTaskInProgress");
            }
            else
            {
                return Service.GetString("Common.Status.NoTasksInProgress");
            }
        }             
    }
    #endregion

    #region CurrentProgress
    public int CurrentProgress
    {
        get => _currentProgress;
        set => this.RaiseAndSetIfChanged(ref _currentProgress, value);
    }
    #endregion

    private void TaskModelRemainingTasksChanged(int remainingTasks)
    {
        if (remainingTasks > 0)
        {
            // This comparison runs before RemainingTasks is updated, so attention is requested
            // only when the count grows: from 2 to 3 it is requested, from 3 to 2 it is not.
            if (remainingTasks > RemainingTasks)
            {
                RequestAttention = true;
            }
        }
        else
        {
            // Handle the UploadActive here
            UploadActive = false;
        }

        RemainingTasks = remainingTasks;
    }

    private void TaskModelHasUnresolvedIssuesChanged(bool hasUnresolvedIssues)
    {
        HasUnresolvedIssues = hasUnresolvedIssues;
    }
    #endregion

    #region Private Methods
    private void RefreshInfo()
    {
        var remainingTime = TimeSpan.Zero;
        // Counts the tasks that are not indeterminate. Each contributes 100 to maxProgress, since
        // a task's Progress is summed on a 0 to 100 scale.
        var indeterminateTasksCount = Tasks.Count(task => !task.IsIndeterminate);
        var maxProgress = 100 * indeterminateTasksCount;
        var totalProgress = 0;
        var hasIssues = false;

        foreach (var task in Tasks)
        {
            // The time shown is the longest remaining time of any single task, not the sum; for
            // example, 10 s and 40 s show 40 s.
            if (task.RemainingTime > remainingTime)
            {
                remainingTime = task.RemainingTime;
            }

            // Indeterminate tasks add nothing to the progress total. For example, determinate
            // tasks at 30 and 90 give 120 of 200, which is 60.
            if (!task.IsIndeterminate)
            {
                totalProgress += task.Progress;
            }

            if (task.HasIssue)
            {
                hasIssues = true;
            }
        }

        HasUnresolvedIssues = hasIssues;
        // With a precision of 1, only the largest unit is kept; for example, 1 minute 30 seconds
        // becomes "1 minute".
        TimeRemaining = remainingTime.Humanize(precision: 1, minUnit: TimeUnit.Millisecond, maxUnit: TimeUnit.Week);
        // AnyTimeRemaining is derived from TimeRemaining, so its change is raised by hand on every
        // refresh.
        this.RaisePropertyChanged(nameof(AnyTimeRemaining));

        // For example, totals of 150 out of 300 give 50. When no task is determinate, maxProgress
        // is 0, so progress is shown as zero.
        CurrentProgress = maxProgress == 0 ? 0 : (int) ((double) totalProgress / maxProgress * 100);

        if (Tasks.Count == 0)
        {
            CurrentProgress = 0;
        }
    }
    #endregion

    #region ITasksProgressVM

    #region GoogleSettings

    public IGoogleSettingsVM GoogleSettings { get; set; }

    #endregion

    #region RemainingTasksCount

    public bool AnyRemainingTasks => _remainingTasks > 0;
    #endregion
        
    #region AnyTimeRemaining
    /// <summary>
    /// True for any humanized text other than the exact string "0 seconds".
    /// </summary>
    public bool AnyTimeRemaining => !TimeRemaining!.Equals("0 seconds");
    #endregion

    #region SelectedTabIndex

    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set => this.RaiseAndSetIfChanged(ref _selectedTabIndex, value);
    }

    #endregion

    #region MailSettings

    public event Action<IMailSettingsVM>? ShowMailSettingsDialog;
    public event Action<IGoogleSettingsVM>? ShowYouTubeSettingsDialog;

    /// <summary>
    /// Set from several places: the issue-count pipeline, TaskAdded, TaskRetrying, and the
    /// remaining-count handler when the count reaches zero.
    /// </summary>
    public bool UploadActive
    {
        get => _uploadActive;
        set
        {
            if (_uploadActive == value) return;
            this.RaiseAndSetIfChanged(ref _uploadActive, value);
        }
    }

    /// <summary>
    /// Each command is created on first access and then cached in its field.
    /// </summary>
    public System.Windows.Input.ICommand OpenMailSettingsCommand => _openMailSettingsCommand ??= ReactiveCommand.Create(OpenMailSettings);
    public System.Windows.Input.ICommand OpenYouTubeSettingsCommand => _openYouTubeSettingsCommand ??= ReactiveCommand.Create(OpenYouTubeSettings);

    public IMailSettingsVM MailSettings { get; set; }

    private void OpenMailSettings()
    {
        ShowMailSettingsDialog?.Invoke(MailSettings);
    }

    private void OpenYouTubeSettings()
    {
        ShowYouTubeSettingsDialog?.Invoke(GoogleSettings);
    }

    /// <summary>
    /// The settings a task's Open Settings shows: mail for an email, YouTube for a YouTube upload; other kinds have none.
    /// </summary>
    private Action? SettingsOpenerFor(ITask task) => task.Type switch
    {
        TaskType.Email => OpenMailSettings,
        TaskType.ScViewerUpload => OpenYouTubeSettings,
        _ => null
    };

    private void TaskCompleted(ITask task, string s)
    {
        // The history entry is a new view model with no settings opener, separate from the active
        // wrapper that disappears when the task is removed. Its status text is reused for the
        // toast.
        var taskVM = new UploadTaskVM(_taskModel, task);
        taskVM.RemoveFromHistory += RemoveFinishedUploadTaskFromHistory;
        taskVM.StatusMessage = GetTaskToastText(task, false);

        // The task is added to the history before it leaves _tasks.
        _finishedTasks.Add(taskVM);

        _tasks.Remove(task);

        _toastVM.ShowToast(taskVM.StatusMessage);

        Log.VM.Debug($"Task Completed");
    }

    private void TaskFailed(ITask task, string message, string errorLink)
    {
        // Unlike a completed task, a failed one keeps its settings opener, so the mail or YouTube
        // settings can be opened from the history. The error link goes into StatusUri.
        var taskVM = new UploadTaskVM(_taskModel, task, SettingsOpenerFor(task));
        taskVM.RemoveFromHistory += RemoveFinishedUploadTaskFromHistory;
        taskVM.StatusMessage = message;
        taskVM.StatusUri = errorLink;
        _finishedTasks.Add(taskVM);
        _tasks.Remove(task);

        _toastVM.ShowToast(taskVM.StatusMessage);
            
        // Switches the view to tab index 1 so the failure is shown.
        SelectedTabIndex = 1;


        Log.VM.Debug($"Task Failed");
    }

    /// <summary>
    /// Called with starting true when a task is added and false when it completes. The bulk types
    /// get the same text as the default case.
    /// </summary>
    private static string GetTaskToastText(ITask task, bool starting) =>
        task.Type switch
        {
            TaskType.Email => starting ? "Sending email" : "Email sent",
            TaskType.ScViewerUpload => starting ? "Uploading to YouTube" : "YouTube upload complete",
            TaskType.OnlineUpload => starting ? "Uploading to Online" : "Upload complete",
            TaskType.OnlineDownload => starting ? "Downloading from Online" : "Download complete",
            TaskType.DownloadRecording => starting ? "Downloading recording" : "Download complete",
            TaskType.OnlineUploadBulk or TaskType.OnlineDownloadBulk => starting ? "Starting task" : "Task complete",
            _ => starting ? "Starting task" : "Task complete"
        };

    private void RemoveFinishedUploadTaskFromHistory(IUploadTaskVM task)
    {
        _finishedTasks.Remove(task);
    }

    public ReadOnlyObservableCollection<IUploadTaskVM> FinishedTasks => _finishedTasksProp;

    private void TaskCancelled(ITask task)
    {
        // A cancelled task is only removed: it gets no history entry and no toast.
        _tasks.Remove(task);
        Log.VM.Debug($"Task cancelled");
    }

    void ITasksProgressVM.RequestAttentionCompleted()
    {
        // Clears the flag once the view has handled the attention request, so a later increase in
        // tasks can raise it again.
        RequestAttention = false;
    }

    public void CancelAllTasks()
    {
        // Returns at once; the model's task events then update the lists.
        _taskModel.CancelAllTasks().ForgetAsync();
    }

    private void TaskAdded(ITask task)
    {
        // Marks uploads active before the task reaches the list, so the flag is already set when
        // the issue-count pipeline sees the new upload.
        UploadActive = true;

        _tasks.Add(task);
        _toastVM.ShowToast(GetTaskToastText(task, true));

        Log.VM.Debug($"Task Added");
    }
    #endregion

    #region TasksCommand

    public System.Windows.Input.ICommand ShowUploadProgressCommand => _uploadProgressCommand ??= ReactiveCommand.Create(ShowUploadProgress);

    private void ShowUploadProgress()
    {
        // Passes this instance to the view, which opens the progress dialog.
        ShowTasksProgressDialog(this);
    }

    #endregion

    #endregion
}
