/*
 * Uploads a lesson video to YouTube and then mails the video link to each recipient, exposed as an
 * ITask with progress, speed and remaining-time events. StartAsync runs UploadVideoAsync and
 * starts SendNotificationMailAsync without awaiting it, only when the upload returns true. The
 * upload result is kept in _uploadWasSuccessfull and _uploadedVideoLink, so RetryAsync after a
 * mail failure resends only the mails instead of uploading again. Each phase has its own
 * cancellation source, recreated on every attempt; CancelAsync cancels both and Dispose disposes
 * both.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Networking;
using MelraLin.Utils;
using JetBrains.Annotations;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Program;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email;
using TelnoRen.Utilities.YouTube;

#nullable enable

namespace TelnoRen.Model.TelnoRenTask
{
    public sealed class YouTubeTask : ITask, IDisposable
    {
        private readonly string? _description;
        private readonly GeneralSettings _generalSettings;
        private readonly string? _lessonName;
        private readonly System.IO.FileInfo? _mediaPath;
        private readonly string[]? _recipients;
        private readonly YouTubeService _service;
        private readonly string? _studentName;
        private readonly YouTubeVideoPrivacy _videoPrivacy;

        /// <summary>
        /// Counts mail failures over the task's lifetime; it picks the wording of the failure
        /// message and is never reset.
        /// </summary>
        private int _failedMailsCounter;
        private Uri? _uploadedVideoLink;
        /// <summary>
        /// Set once the upload finishes and never cleared, so every later retry goes straight to
        /// the mails.
        /// </summary>
        private bool _uploadWasSuccessfull;
        private TimeSpan _remainingTime;
        
        public event Action<ITask, string, string>? TaskFailed;
        public event Action? TaskRetrying;
        public event Action<ITask>? TaskCancelled;
        public event Action<ITask, string?>? TaskCompleted;
        
        public event Action<int>? ProgressChanged;
        public event Action<ITask, string>? StatusChanged;
        public event Action<bool>? IsIndeterminateChanged;
        public event Action<bool>? CanCancelChanged;
        public event Action<TimeSpan>? TimeRemainingChanged;
        public event Action<int>? UploadSpeedChanged;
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

        private int _transferSpeedInKilobytesPrSecond;

        public int TransferSpeedInKilobytesPrSecond
        {
            get => _transferSpeedInKilobytesPrSecond;
            private set
            {
                _transferSpeedInKilobytesPrSecond = value;
                UploadSpeedChanged?.Invoke(_transferSpeedInKilobytesPrSecond);
            }
        }

        public string TaskName { get; }
        public string? Recipient { get; private set; }
        
        private bool _isIndeterminate;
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

        private bool _canCancel;
        private CancellationTokenSource? _mailCts;
        private CancellationTokenSource? _videoCts;
        private bool _isDisposed;
        private YouTubeVideoUploadJob? _job;
        private readonly IEmailProviderFactory _emailProviderFactory;

        public YouTubeTask(
            IEmailProviderFactory emailProviderFactory,
            GeneralSettings generalSettings,
            System.IO.FileInfo? mediaPath,
            string? lessonName,
            string? studentName,
            string? description,
            string[]? recipients,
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

            // A null lesson name leaves the task name as just "YouTube: ".
            TaskName = "YouTube: " + _lessonName;

            // The credentials take the YouTube tokens from the settings once, when the task is
            // built.
            _service = new YouTubeService(
                new GoogleCredentialsTelnoRen(),
                new GoogleCredentialsUser(_generalSettings.YouTubeAccessToken, _generalSettings.YouTubeRefreshToken, null, null),
                ProductInformation.ProductName);
        }

        private async Task SendNotificationMailAsync()
        {
            StatusChanged?.Invoke(this, "Sending link via mail. Please wait...");

            try
            {
                _mailCts?.Dispose();
                _mailCts = new CancellationTokenSource();

                // One send per recipient runs concurrently, all sharing one token; awaiting
                // WhenAll rethrows the first failure, while other mails may already have gone out.
                // With three recipients and one failure, a retry sends to all three again. A null
                // recipient array throws inside the try and ends as an unknown error.
                await Task.WhenAll(_recipients!.Select(v => MailClient.SendYouTubeMailAsync(_emailProviderFactory, _generalSettings.FacilityName!, _studentName!, _description!, v, _uploadedVideoLink!, _mailCts.Token))).ConfigureAwait(true);
                HasIssue = false;
                StatusChanged?.Invoke(this, "Lesson uploaded successfully");
                TaskCompleted?.Invoke(this, string.Empty);
            }
            catch (OperationCanceledException)
            {
                TaskCancelled?.Invoke(this);
            }
            catch (MailException mailEx)
            {
                MailFailed(mailEx.Error);
                // The task is left cancellable after a mail failure.
                CanCancel = true;
            }
            catch (Exception ex)
            {
                MailFailed(MailError.UnknownError);
                Log.Model.Error(ex);
                CanCancel = true;
            }
        }

        private void MailFailed(MailError mailError)
        {
            HasIssue = true;
            _failedMailsCounter++;

            // The first failure says the video has been uploaded and later ones say it is
            // available; in both cases the link is passed as the second text.
            var message = _failedMailsCounter > 1
                ? $"Failed to notify student via e-mail:\n{mailError.GetFormattedError()}\nThe video is available at: "
                : $"Failed to notify student via e-mail:\n{mailError.GetFormattedError()}\nThe video has however been uploaded to: ";

            // The link is always set here, because mails are only sent after a successful upload.
            TaskFailed?.Invoke(this, message, _uploadedVideoLink!.AbsoluteUri);
        }

        private void ClientUploadProgressChanged(TransferEstimationData<IDataSendProgress> transferEstimationData)
        {
            // The reported progress is scaled by 100 and truncated by the cast, so 0.425 gives 42.
            Progress = (int)(transferEstimationData.LastProgress.Progress() * 100);
            RemainingTime = transferEstimationData.TimeLeftEstimation;
            // The speed is truncated to whole kilobytes per second.
            TransferSpeedInKilobytesPrSecond = (int)transferEstimationData.Speed.TotalKiloBytes;

            StatusChanged?.Invoke(this, "Uploading");
            ProgressChanged?.Invoke(Progress);
        }

        public async Task RetryAsync()
        {
            HasIssue = false;
            TaskRetrying?.Invoke();
            StatusChanged?.Invoke(this, "Uploading");

            // After a completed upload only the mails are sent again. That send is not awaited, so
            // RetryAsync returns before it finishes, and the mail status at once replaces the
            // "Uploading" status raised above.
            if (_uploadWasSuccessfull)
            {
                // ReSharper disable once MethodSupportsCancellation
                TaskUtils.RethrowExceptions(SendNotificationMailAsync());
                return;
            }

            await StartAsync();
        }

        public Task CancelAsync()
        {
            // Both phases are cancelled because either may be running; TaskCancelled is raised
            // here whether or not anything was in progress.
            _videoCts?.Cancel();
            _mailCts?.Cancel();

            TaskCancelled?.Invoke(this);
            return Task.CompletedTask;
        }

        public Task ResumeAsync() => Task.CompletedTask;

        public Task PauseAsync() => Task.CompletedTask;

        public async Task StartAsync()
        {
            CanCancel = true;
            try
            {
                // A false result means UploadVideoAsync has already raised TaskCancelled or
                // TaskFailed, so nothing more is reported.
                if (!await UploadVideoAsync().ConfigureAwait(true)) { return; }

                // ReSharper disable once MethodSupportsCancellation
                TaskUtils.RethrowExceptions(SendNotificationMailAsync());
            }
            catch (Exception ex)
            {
                // Sets the failed state for errors that escape UploadVideoAsync's own handlers.
                HasIssue = true;
                IsIndeterminate = false;
                TaskFailed?.Invoke(this, string.Empty, string.Empty);
                Log.Model.Error(ex);
                CanCancel = true;
            }
        }

        public TaskType Type => TaskType.YouTube;

        public void Dispose()
        {
            if (_isDisposed) { return; }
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

        private async Task<bool> UploadVideoAsync()
        {
            _videoCts?.Dispose();
            _videoCts = new CancellationTokenSource();

            // Progress<T> raises its reports on the context captured here; they feed the
            // estimation observable, whose values ClientUploadProgressChanged applies.
            var progress = new Progress<IDataSendProgress>();
            var observable = progress.CreateTransferEstimationObservable();

            // The subscription ends with this block, so no progress events follow the end of the
            // upload.
            using (observable.Subscribe<TransferEstimationData<IDataSendProgress>>(ClientUploadProgressChanged))
            {
                // UploadVideo is called outside the try below, so an exception while creating the
                // job, including one from a null _mediaPath, reaches the catch in StartAsync
                // instead.
                _job = _service.UploadVideo(new MelraLin.FileSystem.NetFx.FileWin32(_mediaPath!.FullName), _lessonName, _description, _videoPrivacy, YouTubeService.VideoCategorySports, YouTubeService.TelnoRenGolfTags, progress, _videoCts?.Token ?? default);

                try
                {
                    var youTubeVideoUploadResult = await _job.Start().ConfigureAwait(true);
                    _uploadedVideoLink = youTubeVideoUploadResult.Uri;
                    _uploadWasSuccessfull = true;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation leaves HasIssue unchanged; when CancelAsync was the cause, it
                    // has already raised TaskCancelled as well.
                    TaskCancelled?.Invoke(this);
                    return false;
                }
                catch (YouTubeVideoUploadException uploadEx)
                {
                    HasIssue = true;
                    IsIndeterminate = false;
                    // The error type supplies both texts of the failure.
                    TaskFailed?.Invoke(this, uploadEx.ErrorType.GetFriendlyExplanation(), uploadEx.ErrorType.GetFriendlyExplanation2());
                    return false;
                }
                catch (Exception ex)
                {
                    HasIssue = true;
                    IsIndeterminate = false;
                    TaskFailed?.Invoke(this, string.Empty, string.Empty);
                    Log.Model.Error(ex);
                    return false;
                }
            }

            return true;
        }
    }
}
