/*
 * Declares a background task for uploads, downloads and sharing: a TaskType kind, progress and
 * transfer figures, state flags, events that announce each change, and async start, pause, resume,
 * cancel and retry calls. TaskType gives some kinds several names.
 */
using System;
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public enum TaskType
{
    Mail,
    YouTube,
    Facebook,
    Video,
    TelnoRenOnlineUpload,
    TelnoRenOnlineDownload,
    RecordingDownload,
    ComponentDownload,

    // Names the current callers use (071 TasksProgressVM, 077/110 tasks) for the kinds above.
    Email = Mail,
    /// <summary>
    /// Aliases share one underlying value each, so ToString on such a value may print either name.
    /// </summary>
    ScViewerUpload = YouTube,
    OnlineUpload = TelnoRenOnlineUpload,
    OnlineDownload = TelnoRenOnlineDownload,
    DownloadRecording = RecordingDownload,
    DownloadableComponent = ComponentDownload,

    // Further kinds the current callers name.
    OnlineUploadBulk = ComponentDownload + 1,
    /// <summary>
    /// OnlineUploadBulk sits just past ComponentDownload (7), so it is 8, this is 9 and Online is
    /// 10.
    /// </summary>
    OnlineDownloadBulk,
    Online
}

public interface ITask : IDisposable
{
    event Action<ITask, string, string> TaskFailed;
    event Action TaskRetrying;
    event Action<ITask> TaskCancelled;
    event Action<ITask, string> TaskCompleted;

    int Progress { get; set; }
    TimeSpan RemainingTime { get; }
    int TransferSpeedInKilobytesPrSecond { get; }
    string TaskName { get; }
    string Recipient { get; }
    bool IsIndeterminate { get; }
    bool HasIssue { get; }
    bool CanCancel { get; }
    bool CanPause { get; }
    TaskType Type { get; }
    long? TotalSizeInBytes { get; }

    event Action<int> ProgressChanged;
    event Action<ITask, string> StatusChanged;
    event Action<bool> IsIndeterminateChanged;
    event Action<bool> CanCancelChanged;
    event Action<bool> CanPauseChanged;
    event Action<TimeSpan> TimeRemainingChanged;
    event Action<int> UploadSpeedChanged;
    event Action<long> TotalSizeChanged;

    Task RetryAsync();
    Task CancelAsync();
    Task ResumeAsync();
    Task PauseAsync();
    Task StartAsync();
}
