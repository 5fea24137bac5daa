/*
 * Tracks the background tasks reported by a TaskModel and exposes them to the UI as an active
 * list, a finished history, overall progress, remaining time and issue flags. Model events add
 * tasks to a source list, and completion, failure or cancellation removes them; completed and
 * failed tasks are wrapped as view models in the history. Both lists are bound to read-only
 * collections on the UI dispatcher, and changes to the active list start or stop a 50 ms timer
 * that recomputes progress and time. It also handles application exit, asking the user before it
 * cancels pending tasks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using MotionCatalyst.Logging;
using MelraLin.Utils.Rx;
using MelraLin.WPF.VM;
using PrettyPrintNet;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Messages;
using TelnoRen.Model.State;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces;
using Timer = System.Timers.Timer;

namespace TelnoRen.ViewModel.General {
    public class TasksProgressVM : ViewModelDialogBase, ITasksProgressVM, IApplicationExitRequestHandler {
        private readonly TaskModel                          _taskModel;
        private readonly IDialogsVM                         _dialogsVM;
        private readonly IToastVM                           _toastVM;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so RefreshInfo does not run
        /// on the UI thread.
        /// </summary>
        private readonly Timer                              _timer = new Timer();
        /// <summary>
        /// Holds view models of completed and failed tasks until an item's RemoveFromHistory event
        /// removes it.
        /// </summary>
        private readonly SourceList<IUploadTaskVM>          _finishedTasks = new SourceList<IUploadTaskVM>();
        /// <summary>
        /// Owns the three binding subscriptions created in the constructor and is disposed with
        /// them in Dispose.
        /// </summary>
        private readonly DisposableGroup                    _cds = new DisposableGroup();
        private          bool                               _hasUnresolvedIssues;
        private          int                                _remainingTasks;
        private          string                             _timeRemaining;
        private          int                                _currentProgress;
        private          DelegateCommand                    _uploadProgressCommand;
        /// <summary>
        /// Mirrors whether _timer is running, so the timer is started or stopped only when the task
        /// count crosses zero.
        /// </summary>
        private          bool                               _timerStarted;
        private          bool                               _isDisposed;
        private          bool                               _uploadActive;
        private          DelegateCommand                    _openMailSettingsCommand;
        private          DelegateCommand                    _openYouTubeSettingsCommand;
        private readonly ReadOnlyObservableCollection<IUploadTaskVM> _activeUploadsProp;
        private readonly ReadOnlyObservableCollection<ITask>         _tasksProp;
        private          bool                                        _requestAttention;
        private readonly SourceList<ITask>                           _tasks;
        private readonly ReadOnlyObservableCollection<IUploadTaskVM> _finishedTasksProp;
        /// <summary>
        /// Keeps the subscription that sets UploadActive from the number of active uploads without
        /// an issue.
        /// </summary>
        private readonly IDisposable                                 _anyTasksWithIssuesObs;
        private          int                                         _selectedTabIndex;

        public TasksProgressVM(TaskModel taskModel, IMailSettingsVM mailSettingsVM, IGoogleSettingsVM googleSettingsVM, IDialogsVM dialogsVM, IApplicationModel applicationModel, IToastVM toastVM, ISchedulers schedulers) {
            _taskModel   = taskModel;
            _dialogsVM   = dialogsVM;
            _toastVM     = toastVM;
            MailSettings = mailSettingsVM;
            GoogleSettings = googleSettingsVM;

            _taskModel.TaskAdded  += TaskAdded;
            _taskModel.TaskCancelled += TaskCancelled;
            _taskModel.TaskCompleted += TaskCompleted;
            _taskModel.TaskFailed    += TaskFailed;
            _taskModel.HasUnresolvedIssuesChanged += TaskModelHasUnresolvedIssuesChanged;
            _taskModel.RemainingTasksChanged      += TaskModelRemainingTasksChanged;
            _taskModel.StatusChanged              += TaskModelStatusChanged;
            _taskModel.TaskRetrying += TaskRetrying;

            _timer.Interval =  50;
            _timer.Elapsed  += RefreshInfo;
            
            _tasks = new SourceList<ITask>();
            // Each pipeline moves its changes onto the UI dispatcher before Bind, so the bound
            // collections are changed only on that thread.
            _cds.Add(_tasks.Connect()
                          .ObserveOn(schedulers.UiDispatcher)
                          .Bind(out _tasksProp)
                          .Subscribe());
            
            _cds.Add(_finishedTasks.Connect()
                          .ObserveOn(schedulers.UiDispatcher)
                          .Bind(out _finishedTasksProp)
                          .Subscribe());
            
            // A second subscription to _tasks wraps each added task in a new UploadTaskVM, so
            // ActiveUploads mirrors Tasks. The Do step runs after each change set and checks
            // Tasks.Count, which the separate first pipeline binds.
            _cds.Add(_tasks.Connect()
                    .Transform(v => new UploadTaskVM(_taskModel, v) as IUploadTaskVM)
                    .ObserveOn(schedulers.UiDispatcher)
                    .Bind(out _activeUploadsProp)
                    .Do(_ => StartOrStopUpdateTimer())
                    .Subscribe());

            // The setter also raises notifications for RemainingTasksTooltip and
            // AnyRemainingTasks, so both start out consistent with zero.
            RemainingTasks = 0;

            // UploadActive is true while at least one active upload has no issue, and AutoRefresh
            // re-runs the filter whenever an item's HasIssue changes. Example: with two uploads,
            // one with an issue, the count is 1 and UploadActive is true; if the other also
            // reports an issue, the count drops to 0 and UploadActive becomes false.
            _anyTasksWithIssuesObs = ActiveUploads.ToObservableChangeSet()
                                                  .AutoRefresh(vm => vm.HasIssue)
                                                  .Filter(vm => !vm.HasIssue)
                                                  .Count()
                                                  .Subscribe(s => UploadActive = s > 0);

            applicationModel.AddExitRequestHandler(this);
        }

        /// <summary>
        /// A retry turns UploadActive on directly, without waiting for the HasIssue-based count to
        /// change.
        /// </summary>
        private void TaskRetrying() {
            UploadActive = true;
        }

        /// <summary>
        /// The flag is set in finally, so after a first call, even one where a disposal threw, any
        /// later call returns at once.
        /// </summary>
        public void Dispose() {
            if(_isDisposed)
                return;

            try {
                _anyTasksWithIssuesObs?.Dispose();
                _cds.Dispose();
                _finishedTasks.Dispose();
                _timer.Dispose();
                _tasks.Dispose();
            } finally {
                _isDisposed = true;
            }
        }

        public event Action<ITasksProgressVM> ShowTasksProgressDialog = a => { };

        public ApplicationExitResponse ApproveApplicationExitRequest() {
            // Exit is approved at once when no tasks remain. Otherwise the user is asked, and a
            // refusal returns a denying response that carries a reason text.
            return (RemainingTasks > 0) && !HandleAndApproveExitRequestWithPendingTasks()
                       ? new ApplicationExitResponse("Backend", false, false, "User chose to not exit when requested to cancel all pending tasks.", "", null)
                       : new ApplicationExitResponse("Backend", true, false, "", "", null);
        }

        private bool HandleAndApproveExitRequestWithPendingTasks() {
            var canExit = false;
            // Lists each active upload's TaskName on its own line; uploads named A and B give
            // "A\nB\n".
            var remainingTasks = ActiveUploads.Aggregate("", (current, remainingTask) => current + remainingTask.TaskName + "\n");

            // Only an Ok result cancels all tasks through the model and approves the exit; any
            // other result keeps the application running.
            if(_dialogsVM.ShowUserChoiceDialog("Stop Pending Tasks?", $"Exiting {ProductInformation.ProductName} will cancel the following tasks: \n{remainingTasks}", MessageBoxButton.OKCancel) == MessageBoxResult.Ok) {
                Log.VM.Info("Cancelling all tasks.");
                CancelAllTasks();
                canExit = true;
            }
            return canExit;
        }

        public bool RequestAttention {
            get => _requestAttention;
            set => SetValue(ref _requestAttention, value);
        }

        /// <summary>
        /// The status goes to each active view model that wraps this same task instance. The cast
        /// holds because the constructor's Transform creates only UploadTaskVM items.
        /// </summary>
        private void TaskModelStatusChanged(ITask task, string status) {
            foreach(var activeUpload in ActiveUploads.Cast<UploadTaskVM>())
                if(activeUpload.Task == task)
                    activeUpload.StatusMessage = status;
        }

        /// <summary>
        /// Starts the timer when the first task appears and stops it when the list empties; changes
        /// that leave the count on the same side of zero do nothing.
        /// </summary>
        private void StartOrStopUpdateTimer() {
            if(Tasks.Count > 0 && !_timerStarted) {
                _timer.Start();
                _timerStarted = true;
            } else if(_timerStarted && Tasks.Count == 0) {
                _timer.Stop();
                _timerStarted = false;
            }
        }

        public ReadOnlyObservableCollection<IUploadTaskVM> ActiveUploads  => _activeUploadsProp;
        public bool  HasUnresolvedIssues { get => _hasUnresolvedIssues; set => SetValue(ref _hasUnresolvedIssues, value); }
        public ReadOnlyObservableCollection<ITask> Tasks => _tasksProp;
        public string TimeRemaining { get => _timeRemaining; set => SetValue(ref _timeRemaining, value); }

        public int RemainingTasks {
            get => _remainingTasks;
            // The two derived properties read _remainingTasks instead of stored values, so the
            // setter raises their notifications on every set.
            set {
                SetValue(ref _remainingTasks, value);
                RaisePropertyChanged(nameof(RemainingTasksTooltip));
                RaisePropertyChanged(nameof(AnyRemainingTasks));
            }
        }

        /// <summary>
        /// Example: 3 gives "3 tasks in progress", 1 gives the singular text, and 0 or a negative
        /// count gives "No tasks in progress".
        /// </summary>
        public string RemainingTasksTooltip {
            get {
                if(_remainingTasks > 1)
                    return $"{_remainingTasks} tasks in progress";
                return _remainingTasks == 1 ? "1 task in progress" : "No tasks in progress";
            }
        }

        public int CurrentProgress { get => _currentProgress; set => SetValue(ref _currentProgress, value); }

        /// <summary>
        /// Attention is requested only when the count grows compared with the previous
        /// RemainingTasks, so RemainingTasks must be updated after this check. Example: going from
        /// 2 to 3 requests attention, but going from 3 to 2 does not; reaching 0 clears
        /// UploadActive.
        /// </summary>
        private void TaskModelRemainingTasksChanged(int remainingTasks) {
            if(remainingTasks > 0) {
                if(remainingTasks > RemainingTasks)
                    RequestAttention = true;
            } else {
                UploadActive = false;
            }

            RemainingTasks = remainingTasks;
        }

        private void TaskModelHasUnresolvedIssuesChanged(bool hasUnresolvedIssues) {
            HasUnresolvedIssues = hasUnresolvedIssues;
        }

        /// <summary>
        /// Runs on each timer tick and combines all tasks. Progress is averaged over the tasks that
        /// are not indeterminate. Example: two determinate tasks at 40 and 80 plus one
        /// indeterminate task give a denominator of 200, and 120 / 200 * 100 = 60.
        /// </summary>
        private void RefreshInfo(object sender, System.Timers.ElapsedEventArgs e) {
            var remainingTime  = TimeSpan.Zero;
            var countedTasks   = Tasks.Count(task => !task.IsIndeterminate);
            var denominator    = 100 * countedTasks;
            var currentTasks   = 0;
            var hasAnyIssue    = false;

            foreach(var task in Tasks) {
                // The maximum is kept, not the sum, so the time shown is that of the slowest task.
                if(task.RemainingTime > remainingTime)
                    remainingTime = task.RemainingTime;

                if(!task.IsIndeterminate)
                    currentTasks += task.Progress;

                if(task.HasIssue)
                    hasAnyIssue = true;
            }

            // This is overwritten on every tick from the tasks themselves, replacing the value the
            // model's HasUnresolvedIssuesChanged event last set.
            HasUnresolvedIssues = hasAnyIssue;

            TimeRemaining = remainingTime.ToTimeRemainingString(1, UnitStringRepresentation.Long, TimeSpanUnit.Days, TimeSpanUnit.Seconds);
            // AnyTimeRemaining is computed from the TimeRemaining text, so its notification is
            // raised right after that text changes.
            RaisePropertyChanged(nameof(AnyTimeRemaining));
            // With every task indeterminate the denominator is zero, so progress is shown as zero.
            CurrentProgress = denominator == 0 ? 0 : (int) (((double) currentTasks / denominator) * 100);

            if(Tasks.Count == 0)
                CurrentProgress = 0;
        }

        public IGoogleSettingsVM GoogleSettings { get; set; }
        public bool AnyRemainingTasks => _remainingTasks > 0;
        /// <summary>
        /// True whenever TimeRemaining differs from the exact text "0 seconds"; any other wording
        /// of a zero span counts as time remaining.
        /// </summary>
        public bool AnyTimeRemaining => !TimeRemaining.Equals("0 seconds");

        public int SelectedTabIndex {
            get => _selectedTabIndex;
            set => SetValue(ref _selectedTabIndex, value);
        }

        public event Action<IMailSettingsVM> ShowMailSettingsDialog;
        public event Action<IGoogleSettingsVM> ShowYouTubeSettingsDialog;
        
        public bool UploadActive { 
            get => _uploadActive; 
            set {
                // Returning early when the value is unchanged guarantees that no change
                // notification is raised for a repeated value.
                if(_uploadActive == value)
                    return;
                SetValue(ref _uploadActive, value);
            }
        }

        /// <summary>
        /// The command is created on first access and then reused.
        /// </summary>
        public System.Windows.Input.ICommand OpenMailSettingsCommand => _openMailSettingsCommand ?? (_openMailSettingsCommand = new DelegateCommand(OpenMailSettings));

        private void OpenMailSettings() {
            ShowMailSettingsDialog?.Invoke(MailSettings);
        }

        public System.Windows.Input.ICommand OpenYouTubeSettingsCommand => _openYouTubeSettingsCommand ?? (_openYouTubeSettingsCommand = new DelegateCommand(OpenYouTubeSettings));

        public IMailSettingsVM MailSettings { get; set; }

        private void OpenYouTubeSettings() {
            ShowYouTubeSettingsDialog?.Invoke(GoogleSettings);
        }

        /// <summary>
        /// A completed task gets a fresh UploadTaskVM for the history instead of reusing its active
        /// one. Its status is the completion text for its type, for example "Email sent" for
        /// SendEmail, and that same text is shown as a toast.
        /// </summary>
        private void TaskCompleted(ITask task, string s) {
            var uploadTaskVM    = new UploadTaskVM(_taskModel, task);
            uploadTaskVM.RemoveFromHistory += RemoveFinishedUploadTaskFromHistory;

            uploadTaskVM.StatusMessage = GetTaskToastText(task, false);

            _finishedTasks.Add(uploadTaskVM);
            // Removing the task from _tasks drops its active view model and stops the refresh
            // timer if no tasks remain.
            _tasks.Remove(task);

            _toastVM.ShowToast(uploadTaskVM.StatusMessage);
            Log.VM.Debug("Task Completed");
        }

        /// <summary>
        /// A failed task keeps the model's message and error link on its history item, and
        /// SelectedTabIndex is switched to 1.
        /// </summary>
        private void TaskFailed(ITask task, string message, string errorLink) {
            var uploadTaskVM    = new UploadTaskVM(_taskModel, task);
            uploadTaskVM.RemoveFromHistory += RemoveFinishedUploadTaskFromHistory;

            uploadTaskVM.StatusMessage = message;
            uploadTaskVM.StatusUri     = errorLink;

            _finishedTasks.Add(uploadTaskVM);
            _tasks.Remove(task);

            _toastVM.ShowToast(uploadTaskVM.StatusMessage);
            SelectedTabIndex = 1;
            Log.VM.Debug("Task Failed");
        }

        /// <summary>
        /// Each history item gets this handler when it is created, so it can remove itself from
        /// _finishedTasks.
        /// </summary>
        private void RemoveFinishedUploadTaskFromHistory(IUploadTaskVM task) {
            _finishedTasks.Remove(task);
        }

        public ReadOnlyObservableCollection<IUploadTaskVM> FinishedTasks => _finishedTasksProp;

        /// <summary>
        /// A cancelled task leaves the active list with no history entry and no toast.
        /// </summary>
        private void TaskCancelled(ITask task) {
            _tasks.Remove(task);
            Log.VM.Debug("Task cancelled");
        }

        /// <summary>
        /// Clears the flag raised when the task count grew; because the implementation is explicit,
        /// it is reachable only through ITasksProgressVM.
        /// </summary>
        void ITasksProgressVM.RequestAttentionCompleted() {
            RequestAttention = false;
        }

        public void CancelAllTasks() {
            _taskModel.CancelAllTasks();
        }

        private void TaskAdded(ITask task) {
            // UploadActive is turned on before the task reaches the list, so the flag does not
            // wait for the HasIssue-based count.
            UploadActive = true;
            _tasks.Add(task);
            _toastVM.ShowToast(GetTaskToastText(task, true));
            Log.VM.Debug("Task Added");
        }

        public System.Windows.Input.ICommand ShowUploadProgressCommand => _uploadProgressCommand ?? (_uploadProgressCommand = new DelegateCommand(ShowUploadProgress));

        private void ShowUploadProgress() {
            // The event starts with an empty handler, so Invoke needs no null check.
            ShowTasksProgressDialog.Invoke(this);
        }

        /// <summary>
        /// Maps a task type to toast text for the start of a task (starting true) or its end.
        /// TaskFailed, TaskSucceeded and unlisted types fall back to generic text. Example:
        /// OnlineUpload gives "Uploading to Online" when starting and "Upload complete" when
        /// finished.
        /// </summary>
        private static string GetTaskToastText(ITask task, bool starting) {
            var statusMessage = "Starting task";

            switch(task.Type) {
                case TaskType.SendEmail:
                    statusMessage = starting ? "Sending email" : "Email sent";
                    break;

                case TaskType.YouTubeUpload:
                    statusMessage = starting ? "Uploading to YouTube" : "YouTube upload complete";
                    break;

                case TaskType.OnlineUpload:
                    statusMessage = starting ? "Uploading to Online" : "Upload complete";
                    break;

                case TaskType.OnlineDownload:
                    statusMessage = starting ? "Downloading from Online" : "Download complete";
                    break;

                case TaskType.DownloadRecording:
                    statusMessage = starting ? "Downloading recording" : "Download complete";
                    break;
                
                case TaskType.TaskFailed:
                case TaskType.TaskSucceeded:
                default:
                    statusMessage = starting ? "Starting task" : "Task complete";
                    break;
            }

            return statusMessage;
        }
    }
}
