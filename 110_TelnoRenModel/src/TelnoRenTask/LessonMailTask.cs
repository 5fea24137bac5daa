/*
 * Runs the sending of one lesson email as a task the caller can start, cancel and retry, reporting
 * the outcome through the ITask events. StartAsync makes a fresh cancellation source, sends
 * through MailClient with the provider factory, and turns the result into TaskCompleted,
 * TaskCancelled or TaskFailed. RetryAsync clears the issue flag and calls StartAsync again. Pause
 * and resume do nothing. The task owns its attachments: Dispose disposes them along with the
 * cancellation source, so the task must not be started again afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using TelnoRen.Model.Services.Email;

#nullable enable

namespace TelnoRen.Model.TelnoRenTask
{
    public sealed class LessonMailTask : ITask, IDisposable
    {
        private readonly List<Attachment> _attachments;
        private readonly string _body;
        private readonly IEnumerable<string>? _cc;

        private readonly string? _facility;
        private bool _isDisposed;
        private readonly string? _studentName;
        private readonly string _subject;
        private readonly string _to;
        private readonly IEmailProviderFactory _emailProviderFactory;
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
            set
            {
                _remainingTime = value;
                TimeRemainingChanged?.Invoke(_remainingTime);
            }
        }

        private int _transferSpeedInKilobytesPrSecond;

        public int TransferSpeedInKilobytesPrSecond
        {
            get => _transferSpeedInKilobytesPrSecond;
            set
            {
                _transferSpeedInKilobytesPrSecond = value;
                UploadSpeedChanged?.Invoke(_transferSpeedInKilobytesPrSecond);
            }
        }

        public string TaskName { get; set; }
        public string Recipient { get; set; }

        public LessonMailTask(
            IEmailProviderFactory emailProviderFactory,
            string? facility,
            string? studentName,
            string subject,
            string? body,
            string to,
            IEnumerable<string> cc,
            List<Attachment> attachments)
        {
            _emailProviderFactory = emailProviderFactory;
            _facility = facility;
            _studentName = studentName;
            // Subject is the only argument checked for null here.
            _subject = subject ?? throw new ArgumentNullException(nameof(subject));
            // The null-forgiving operator only quiets the analyzer; a null body is stored as is
            // and passed on to MailClient.
            _body = body!;
            _to = to;
            _cc = cc;
            _attachments = attachments;
            // hh is the 12-hour clock, so tt adds the AM or PM designator needed to tell the two
            // halves of the day apart.
            TaskName = $"{ProductInformation.ProductName} lesson email: {DateTime.Now:yyyy-MM-dd_hh-mm-ss-tt}";
            Recipient = to;
        }

        public void Dispose()
        {
            if (_isDisposed) { return; }
            try
            {
                if (_attachments != null)
                {
                    foreach (var attachment in _attachments)
                    {
                        attachment.Dispose();
                    }
                }

                _cts?.Dispose();
            }
            finally
            {
                _isDisposed = true;
            }
        }

        private void OnMailFailed(MailError error)
        {
            HasIssue = true;
            // The formatted error is the message; the second text argument is left empty for mail
            // failures.
            TaskFailed?.Invoke(this, error.GetFormattedError()!, string.Empty);
        }

        /// <summary>
        /// Always true: sending reports no progress, and ProgressChanged is never raised by this
        /// class.
        /// </summary>
        public bool IsIndeterminate => true;

        public bool HasIssue { get; private set; }

        private bool _canCancel;
        private CancellationTokenSource? _cts;

        public async Task RetryAsync()
        {
            TaskRetrying?.Invoke();
            HasIssue = false;
            await StartAsync();
        }

        public Task CancelAsync()
        {
            // Before StartAsync there is no source and nothing happens; during a send,
            // cancellation reaches MailClient through the token.
            _cts?.Cancel();
            return Task.CompletedTask;
        }

        public Task ResumeAsync() => Task.CompletedTask;

        public Task PauseAsync() => Task.CompletedTask;

        public bool CanCancel
        {
            get => _canCancel;
            private set
            {
                _canCancel = value;
                CanCancelChanged?.Invoke(_canCancel);
            }
        }

        public async Task StartAsync()
        {
            try
            {
                // A source from an earlier attempt may already be cancelled, so each start
                // disposes the old one and gets a new one.
                _cts?.Dispose();
                _cts = new CancellationTokenSource();

                StatusChanged?.Invoke(this, "Sending mail. Please wait...");
                CanCancel = true;
                // ConfigureAwait(true) resumes on the captured context, so the events below are
                // raised there, on the UI thread when the task was started from it.
                await MailClient.SendLessonMailAsync(_emailProviderFactory, _facility!, _studentName!, _to, _cc!, _subject, _body, _attachments, _cts.Token).ConfigureAwait(true);
                HasIssue = false;
                TaskCompleted?.Invoke(this, "Mail successfully sent to: " + _to);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not treated as an issue.
                HasIssue = false;
                TaskCancelled?.Invoke(this);
            }
            catch (MailException mailEx)
            {
                OnMailFailed(mailEx.Error);
            }
            catch (Exception ex)
            {
                // Any other exception is reported to listeners as an unknown mail error and logged
                // in full.
                OnMailFailed(MailError.UnknownError);
                Log.Model.Error(ex);
            }

            // Runs after every outcome, since all exceptions are caught above.
            CanCancel = false;
        }

        public TaskType Type => TaskType.EMail;
    }
}
