/*
 * Uploads a local video file to YouTube for a lesson, then mails the resulting link to each
 * recipient, reporting progress and state through events. StartAsync records the file size, awaits
 * UploadVideoAsync and, only when the upload succeeded, starts SendNotificationMailAsync without
 * awaiting it. Upload progress goes from a Progress object through a transfer estimation
 * observable into ClientUploadProgressChanged, which sets progress, remaining time and speed. Each
 * phase has its own cancellation source, replaced on every attempt; CancelAsync cancels both.
 * After a successful upload, RetryAsync resends only the mails.
 */
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using Splat;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities.YouTube;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Job.BaseJob;
using MelraLin.Networking;
using MelraLin.Utils;

namespace TelnoRen.Model.Tasks;

public sealed class YouTubeTask : ITask, IDisposable
{
    private readonly string _description;
    private readonly GeneralSettings _generalSettings;
    private readonly string _lessonName;
    private readonly FileInfo _mediaPath;
    private readonly string[] _recipients;
    private readonly YouTubeService _service;
    private readonly string _studentName;
    private readonly YouTubeVideoPrivacy _videoPrivacy;
    /// <summary>
    /// Counts failed mail rounds across retries and is never reset; MailFailed changes its wording
    /// from the second failure on.
    /// </summary>
    private int _failedMailsCounter;
    /// <summary>
    /// Set only after a successful upload and passed to the mails and to MailFailed.
    /// </summary>
    private Uri _uploadedVideoLink;
    /// <summary>
    /// Lets RetryAsync skip the upload and go straight to mailing once the video is online.
    /// </summary>
    private bool _uploadWasSuccessfull;
    private TimeSpan _remainingTime;
    private int _transferSpeedInKilobytesPrSecond;
    private long _totalSizeInBytes;
    private bool _isIndeterminate;
    private CancellationTokenSource _videoCts;
    private YouTubeVideoUploadJob _job;
    private bool _canCancel;
    private bool _canPause;
    private CancellationTokenSource _mailCts;
    private bool _isDisposed;
    private readonly IEmailProviderFactory _emailProviderFactory;

    /// <summary>
    /// Starts with an empty delegate, so it is never null, unlike the other events, which are
    /// checked before raising.
    /// </summary>
    public event Action<long> TotalSizeChanged = delegate { };

    public YouTubeTask(
        IEmailProviderFactory emailProviderFactory,
        GeneralSettings generalSettings,
        FileInfo mediaPath,
        string lessonName,
        string studentName,
        string description,
        string[] recipients,
        YouTubeVideoPrivacy videoPrivacy)
    {
        _emailProviderFactory = emailProviderFactory;
        _generalSettings = generalSettings;
        _mediaPath = mediaPath;
        _lessonName = lessonName;
        _studentName = studentName;
        _description = description;
        _recipients = recipients;
        _videoPrivacy = videoPrivacy;
        TaskName = $"YouTube: {_lessonName}";
        // The access and refresh tokens are read from the settings once, here, when the service is
        // built.
        _service = new YouTubeService(
            new GoogleCredentialsTelnoRen(),
            new GoogleCredentialsUser(_generalSettings.YouTubeAccessToken, _generalSettings.YouTubeRefreshToken), 
            ProductInformation.ProductName);
    }

    /// <summary>
    /// Guarded by a flag so repeated calls do nothing; the finally block marks the task disposed
    /// even if disposing a token source throws.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
            return;

        try
        {
            _mailCts?.Dispose();
            _videoCts?.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public int Progress { get; set; }

    public TimeSpan RemainingTime
    {
        get => _remainingTime;
        private set
        {
            _remainingTime = value;
            TimeRemainingChanged?.Invoke(_remainingTime);
        }
    }

    public int TransferSpeedInKilobytesPrSecond
    {
        get => _transferSpeedInKilobytesPrSecond;
        private set
        {
            _transferSpeedInKilobytesPrSecond = value;
            UploadSpeedChanged?.Invoke(_transferSpeedInKilobytesPrSecond);
        }
    }

    public long? TotalSizeInBytes
    {
        // A stored 0 means unknown and is reported as null.
        get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
        private set
        {
            // Null is stored as 0. The event fires only when the value changes to a positive
            // number, so setting 1048576 twice raises it once.
            var val = value ?? 0;
            if (_totalSizeInBytes == val)
                return;
            _totalSizeInBytes = val;
            if (val > 0)
                TotalSizeChanged?.Invoke(_totalSizeInBytes);
        }
    }

    public string TaskName { get; }
    public string Recipient { get; private set; }

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set
        {
            _isIndeterminate = value;
            IsIndeterminateChanged?.Invoke(_isIndeterminate);
        }
    }
    public bool HasIssue { get; private set; }

    public bool CanCancel
    {
        get => _canCancel;
        private set
        {
            _canCancel = value;
            CanCancelChanged?.Invoke(_canCancel);
        }
    }

    public bool CanPause
    {
        get => _canPause;
        private set
        {
            _canPause = value;
            CanPauseChanged?.Invoke(_canPause);
        }
    }

    public TaskType Type => TaskType.YouTube;

    public event Action<ITask, string, string> TaskFailed;
    public event Action TaskRetrying;
    public event Action<ITask> TaskCancelled;
    public event Action<ITask, string> TaskCompleted;
    public event Action<int> ProgressChanged;
    public event Action<ITask, string> StatusChanged;
    public event Action<bool> IsIndeterminateChanged;
    public event Action<bool> CanCancelChanged;
    public event Action<bool> CanPauseChanged;
    public event Action<TimeSpan> TimeRemainingChanged;
    public event Action<int> UploadSpeedChanged;

    public Task RetryAsync()
    {
        HasIssue = false;
        TaskRetrying?.Invoke();
        StatusChanged?.Invoke(this, "Uploading");
        // The mail task is not awaited, so RetryAsync returns a completed task before the mails
        // finish.
        if (_uploadWasSuccessfull)
        {
            SendNotificationMailAsync().RethrowExceptions();
            return Task.CompletedTask;
        }

        return StartAsync();
    }

    public Task CancelAsync()
    {
        // Either source is null if its phase never started, hence the null checks.
        _videoCts?.Cancel();
        _mailCts?.Cancel();
        TaskCancelled?.Invoke(this);
        return Task.CompletedTask;
    }

    public Task ResumeAsync()
    {
        return Task.CompletedTask;
    }

    public Task PauseAsync()
    {
        return Task.CompletedTask;
    }

    public async Task StartAsync()
    {
        CanCancel = true;
        CanPause = false;

        // When the file is missing the size stays unknown and listeners get no TotalSizeChanged.
        if (_mediaPath != null && _mediaPath.Exists)
            TotalSizeInBytes = _mediaPath.Length;

        try
        {
            // False means the upload failed or was cancelled and was already reported, so no mail
            // is sent.
            if (!await UploadVideoAsync())
                return;
            SendNotificationMailAsync().RethrowExceptions();
        }
        catch (Exception)
        {
            CanCancel = true;
            // Handled within UploadVideoAsync, do nothing else
        }
    }

    private async Task<bool> UploadVideoAsync()
    {
        // The previous attempt's source is disposed before a new one replaces it, so retries do
        // not leak sources.
        _videoCts?.Dispose();
        _videoCts = new CancellationTokenSource();
        var progress = new Progress<IDataSendProgress>();
        // The subscription is disposed by the using when the method returns, stopping progress
        // updates after the upload ends.
        var videoObservable = progress.CreateTransferEstimationObservable();

        using var dump = videoObservable.Subscribe(ClientUploadProgressChanged);

        try
        {
            _job = _service.UploadVideo(new FileInfo(_mediaPath.FullName), _lessonName, _description,
                _videoPrivacy, YouTubeService.VideoCategorySports, YouTubeService.TelnoRenGolfTags,
                progress, _videoCts?.Token ?? default);
            // The job's result carries the video's Uri, which the notification mails link to.
            var result = await _job.Start();
            _uploadedVideoLink = result.Uri;
            _uploadWasSuccessfull = true;
            return true;
        }
        catch (OperationCanceledException)
        {
            TaskCancelled?.Invoke(this);
            return false;
        }
        catch (YouTubeVideoUploadException uploadException)
        {
            // The upload's error type is mapped to two friendly texts, passed as the message and
            // detail of TaskFailed.
            HasIssue = true;
            IsIndeterminate = false;
            TaskFailed?.Invoke(this,
                uploadException.ErrorType.GetFriendlyExplanation(),
                uploadException.ErrorType.GetFriendlyExplanation2());
            return false;
        }
        catch (Exception e)
        {
            // Errors other than upload errors raise TaskFailed with empty texts and are logged.
            HasIssue = true;
            IsIndeterminate = false;

            TaskFailed?.Invoke(this, string.Empty, string.Empty);

            Log.Model.Error(e);
            return false;
        }
    }

    private async Task SendNotificationMailAsync()
    {
        StatusChanged?.Invoke(this, "Sending link via mail. Please wait...");
        try
        {
            _mailCts?.Dispose();
            _mailCts = new CancellationTokenSource();
            // One mail per recipient is sent concurrently under one token. WhenAll throws if any
            // send fails, so one failing recipient puts the task on the failure path even if
            // others were sent. With no recipients it completes at once and the task counts as
            // completed.
            await Task.WhenAll(_recipients.Select(v => MailClient.SendYouTubeMailAsync(
                _emailProviderFactory,
                _generalSettings.FacilityName,
                _studentName, _description, v,
                _uploadedVideoLink,
                _mailCts.Token)));

            HasIssue = false; // We now know that all was successful
            StatusChanged?.Invoke(this, "Lesson uploaded successfully");
            TaskCompleted?.Invoke(this, string.Empty);
        }
        catch (OperationCanceledException)
        {
            TaskCancelled?.Invoke(this);
        }
        catch (MailException e)
        {
            // The error carried by the exception selects the formatted message; other exceptions
            // fall back to UnknownError and are logged.
            MailFailed(e.Error);
            CanCancel = true;
        }
        catch (Exception e)
        {
            MailFailed(MailError.UnknownError);

            Log.Model.Error(e);
            CanCancel = true;
        }
    }

    /// <summary>
    /// Marks the task as having an issue and raises TaskFailed with the explanation and the video's
    /// absolute URI as the second text, so the link stays reachable.
    /// </summary>
    private void MailFailed(MailError mailError)
    {
        HasIssue = true;
        _failedMailsCounter++;

        string errorExplanation;
        // The first failure (counter 1) says the video has however been uploaded; later failures
        // say it is available at the link.
        if (_failedMailsCounter > 1)
            errorExplanation = "Failed to notify student via e-mail:\n" +
                               mailError.GetFormattedError("Mail ") +
                               "\nThe video is available at: ";
        else
            errorExplanation = "Failed to notify student via e-mail:\n" +
                               mailError.GetFormattedError("Mail ") +
                               "\nThe video has however been uploaded to: ";

        TaskFailed?.Invoke(this, errorExplanation, _uploadedVideoLink.AbsoluteUri);
    }

    private void ClientUploadProgressChanged(
        TransferEstimationData<IDataSendProgress> transferEstimationData)
    {
        // The progress value is multiplied by 100 and truncated toward zero, so 0.4275 becomes 42.
        Progress = (int)(transferEstimationData.LastProgress.Progress() * 100d);

        RemainingTime = transferEstimationData.TimeLeftEstimation;
        // Speed is truncated to whole kilobytes per second before it is raised through
        // UploadSpeedChanged.
        TransferSpeedInKilobytesPrSecond = (int)transferEstimationData.Speed.TotalKiloBytes;

        StatusChanged?.Invoke(this, "Uploading");
        ProgressChanged?.Invoke(Progress);
    }
}
