/*
 * The constructor copies the task's current progress, time, speed and flags into fields, then
 * hooks ten task events. Each handler only assigns the matching property, so every change reaches
 * the view through ReactiveUI notification. Completion, cancellation and failure all mark the
 * entry finished, failure also flags an issue, and RetryAsync clears both. The size texts are not
 * stored: they read the task on each get and are re-announced whenever Progress is set or the
 * total size changes. Cancelling goes through the TaskModel, while pause, resume and retry call
 * the task itself.
 */
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Humanizer;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.State;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.General;

/// <summary>
/// One entry of the task progress dialog: mirrors a TaskModel task's progress, speed and state, and
/// cancels, pauses/resumes or retries it. An entry made for a task the model no longer holds starts
/// finished. OpenSettingsCommand runs the owner's openSettings (the settings that fix the task's
/// issue); without one it cannot execute.
/// </summary>
public sealed class UploadTaskVM : ReactiveObject, IUploadTaskVM
{
    private readonly TaskModel _taskModel;
    private int _progress;
    private string _remainingTime = string.Empty;
    /// <summary>
    /// Bytes per second. The task reports kilobytes and each value is multiplied by 1024, so 250
    /// becomes 256000.
    /// </summary>
    private int _uploadSpeed;
    private string _statusMessage = string.Empty;
    private string _statusUri = string.Empty;
    private bool _hasIssue;
    private bool _isIndeterminate;
    private bool _canCancel;
    private bool _canPause;
    /// <summary>
    /// Kept here only: it starts false for every entry, flips solely in TogglePauseAsync, and no
    /// task event changes it.
    /// </summary>
    private bool _isPaused;
    private bool _isFinished;

    public UploadTaskVM(TaskModel taskModel, ITask task, Action? openSettings = null)
    {
        _taskModel = taskModel ?? throw new ArgumentNullException(nameof(taskModel));
        Task = task ?? throw new ArgumentNullException(nameof(task));

        _progress = task.Progress;
        _remainingTime = FormatRemaining(task.RemainingTime);
        _uploadSpeed = task.TransferSpeedInKilobytesPrSecond * 1024;
        _hasIssue = task.HasIssue;
        _isIndeterminate = task.IsIndeterminate;
        _canCancel = task.CanCancel;
        _canPause = task.CanPause;
        _isFinished = !taskModel.Tasks.Contains(task);

        task.ProgressChanged += OnProgressChanged;
        task.TimeRemainingChanged += OnTimeRemainingChanged;
        task.UploadSpeedChanged += OnUploadSpeedChanged;
        task.IsIndeterminateChanged += OnIsIndeterminateChanged;
        task.CanCancelChanged += OnCanCancelChanged;
        task.CanPauseChanged += OnCanPauseChanged;
        task.TotalSizeChanged += OnTotalSizeChanged;
        task.TaskCompleted += OnTaskCompleted;
        task.TaskCancelled += OnTaskCancelled;
        task.TaskFailed += OnTaskFailed;

        // Like every ReactiveCommand, each of these cannot execute again while a run of it is
        // still in progress.
        CancelCommand = ReactiveCommand.CreateFromTask(() => _taskModel.CancelTaskAsync(Task));
        PauseCommand = ReactiveCommand.CreateFromTask(TogglePauseAsync);
        RetryCommand = ReactiveCommand.CreateFromTask(RetryAsync);
        RemoveFromHistoryCommand = ReactiveCommand.Create(() => RemoveFromHistory?.Invoke(this));
        RequestNavigateCommand = ReactiveCommand.Create(OpenStatusUri);
        // Without openSettings, a do-nothing action stands in and CanExecute is a single false, so
        // the command never runs.
        OpenSettingsCommand = ReactiveCommand.Create(openSettings ?? (() => { }), Observable.Return(openSettings is not null));
    }

    public event Action<IUploadTaskVM>? RemoveFromHistory;

    public ITask Task { get; }

    public string TaskName => Task.TaskName;

    public string Recipient => Task.Recipient;

    /// <summary>
    /// Only the four listed download types count as downloads; every other type counts as an
    /// upload.
    /// </summary>
    public bool IsUpload => Task.Type is not (TaskType.TelnoRenOnlineDownload or TaskType.RecordingDownload
        or TaskType.ComponentDownload or TaskType.OnlineDownloadBulk);

    /// <summary>
    /// Setting Progress always announces TransferredSize and TransferText, even when the value is
    /// unchanged, because both are computed from it. For example, with a 2,000,000-byte total, 25
    /// gives 500,000 bytes transferred.
    /// </summary>
    public int Progress
    {
        get => _progress;
        set
        {
            this.RaiseAndSetIfChanged(ref _progress, value);
            this.RaisePropertyChanged(nameof(TransferredSize));
            this.RaisePropertyChanged(nameof(TransferText));
        }
    }

    public string RemainingTime
    {
        get => _remainingTime;
        set => this.RaiseAndSetIfChanged(ref _remainingTime, value);
    }

    public int UploadSpeed
    {
        get => _uploadSpeed;
        set => this.RaiseAndSetIfChanged(ref _uploadSpeed, value);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        set => this.RaiseAndSetIfChanged(ref _statusMessage, value);
    }

    public string StatusUri
    {
        get => _statusUri;
        set => this.RaiseAndSetIfChanged(ref _statusUri, value);
    }

    public bool HasIssue
    {
        get => _hasIssue;
        set => this.RaiseAndSetIfChanged(ref _hasIssue, value);
    }

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set => this.RaiseAndSetIfChanged(ref _isIndeterminate, value);
    }

    public bool CanCancel
    {
        get => _canCancel;
        private set => this.RaiseAndSetIfChanged(ref _canCancel, value);
    }

    public bool CanPause
    {
        get => _canPause;
        private set => this.RaiseAndSetIfChanged(ref _canPause, value);
    }

    public bool IsPaused
    {
        get => _isPaused;
        private set => this.RaiseAndSetIfChanged(ref _isPaused, value);
    }

    public bool IsFinished
    {
        get => _isFinished;
        private set => this.RaiseAndSetIfChanged(ref _isFinished, value);
    }

    /// <summary>
    /// Empty while the task's size is unknown.
    /// </summary>
    public string TotalSize => Task.TotalSizeInBytes is long total ? total.Bytes().Humanize("0.#") : string.Empty;

    /// <summary>
    /// The share of the total size given by Progress (0 to 100); empty while the size is unknown.
    /// </summary>
    public string TransferredSize => Task.TotalSizeInBytes is long total
        ? ((long)(total * Math.Clamp(Progress, 0, 100) / 100.0)).Bytes().Humanize("0.#")
        : string.Empty;

    /// <summary>
    /// "transferred / total", or empty while the size is unknown.
    /// </summary>
    public string TransferText => Task.TotalSizeInBytes is null ? string.Empty : $"{TransferredSize} / {TotalSize}";

    public ICommand CancelCommand { get; }

    public ICommand PauseCommand { get; }

    public ICommand RetryCommand { get; }

    public ICommand RemoveFromHistoryCommand { get; }

    public ICommand RequestNavigateCommand { get; }

    public ICommand OpenSettingsCommand { get; }

    /// <summary>
    /// The direction follows this entry's IsPaused, not the task. IsPaused changes only after the
    /// awaited call returns, so if that call throws the flag stays as it was.
    /// </summary>
    private async System.Threading.Tasks.Task TogglePauseAsync()
    {
        if (IsPaused)
        {
            await Task.ResumeAsync();
            IsPaused = false;
        }
        else
        {
            await Task.PauseAsync();
            IsPaused = true;
        }
    }

    /// <summary>
    /// The issue and finished flags are cleared before awaiting, so the entry shows as running at
    /// once. A new failure sets them again through OnTaskFailed. IsPaused is not touched.
    /// </summary>
    private async System.Threading.Tasks.Task RetryAsync()
    {
        HasIssue = false;
        IsFinished = false;
        await Task.RetryAsync();
    }

    private void OpenStatusUri()
    {
        if (string.IsNullOrWhiteSpace(StatusUri))
            return;

        // UseShellExecute hands the text to the operating system, which opens it with its default
        // handler, such as a browser for a web address. Blank or whitespace text returns earlier
        // without doing anything.
        Process.Start(new ProcessStartInfo(StatusUri) { UseShellExecute = true });
    }

    /// <summary>
    /// Zero or negative times give empty text. A positive one is humanized to its two largest
    /// units, for example 90 minutes as "1 hour, 30 minutes".
    /// </summary>
    private static string FormatRemaining(TimeSpan remaining) =>
        remaining > TimeSpan.Zero ? remaining.Humanize(2) : string.Empty;

    private void OnProgressChanged(int progress) => Progress = progress;

    private void OnTimeRemainingChanged(TimeSpan remaining) => RemainingTime = FormatRemaining(remaining);

    private void OnUploadSpeedChanged(int kilobytesPerSecond) => UploadSpeed = kilobytesPerSecond * 1024;

    private void OnIsIndeterminateChanged(bool isIndeterminate) => IsIndeterminate = isIndeterminate;

    private void OnCanCancelChanged(bool canCancel) => CanCancel = canCancel;

    private void OnCanPauseChanged(bool canPause) => CanPause = canPause;

    /// <summary>
    /// The new size is ignored because the three size texts read Task.TotalSizeInBytes on each get,
    /// so they only need to be announced.
    /// </summary>
    private void OnTotalSizeChanged(long _)
    {
        this.RaisePropertyChanged(nameof(TotalSize));
        this.RaisePropertyChanged(nameof(TransferredSize));
        this.RaisePropertyChanged(nameof(TransferText));
    }

    private void OnTaskCompleted(ITask task, string _) => IsFinished = true;

    private void OnTaskCancelled(ITask task) => IsFinished = true;

    /// <summary>
    /// The failure's two texts are ignored; HasIssue is set before IsFinished.
    /// </summary>
    private void OnTaskFailed(ITask task, string _, string __)
    {
        HasIssue = true;
        IsFinished = true;
    }
}
