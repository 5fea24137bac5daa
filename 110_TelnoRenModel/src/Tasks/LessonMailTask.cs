/*
 * Wraps the sending of one lesson email as a cancellable background task that reports its state
 * through events. The constructor stores the message parts. StartAsync creates a fresh
 * cancellation source, marks the task cancellable, and awaits MailClient.SendLessonMailAsync. It
 * then raises TaskCompleted, TaskCancelled or TaskFailed depending on the outcome. RetryAsync
 * clears the issue flag and runs StartAsync again, and CancelAsync signals the current token.
 * Pause and resume do nothing, and Dispose releases the attachments that were passed in along with
 * the current token source.
 */
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Services.Email.Providers;
using System;
using System.Collections.Generic;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Model.Services.Email;


namespace TelnoRen.Model.Tasks;

public sealed class LessonMailTask : ITask, IDisposable
{
	private readonly List<System.Net.Mail.Attachment> _attachments;

	private readonly string _body;

	private readonly IEnumerable<string> _cc;

	private readonly string _facility;

	private readonly string _studentName;

	private readonly string _subject;

	private readonly string _to;

	private readonly IEmailProviderFactory _emailProviderFactory;

	private TimeSpan _remainingTime;
	private int _transferSpeedInKilobytesPrSecond;
	private long _totalSizeInBytes;

	private bool _canCancel;
	private bool _canPause;
	private CancellationTokenSource? _cts;
	private bool _isDisposed;

	public event Action<long> TotalSizeChanged = _ => { };

	public LessonMailTask(IEmailProviderFactory emailProviderFactory, string facility, string studentName, string subject, string body, string to, IEnumerable<string> cc, List<Attachment> attachments)
	{
		_emailProviderFactory = emailProviderFactory;
		_facility = facility;
		_studentName = studentName;
		// Only the subject is checked for null; every other argument is stored exactly as given.
		_subject = subject ?? throw new ArgumentNullException(nameof(subject));
		_body = body;
		_to = to;
		_cc = cc;
		_attachments = attachments;

		// Argument {1} is the product name and {0} is the current local time. The format uses hh
		// for the 12-hour clock and tt for the AM/PM marker, so morning and afternoon sends at the
		// same clock time get different names.
		TaskName = string.Format("{1} lesson email: {0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now, Installation.Info.ProductInformation.ProductName);

		Recipient = to;
	}

	public void Dispose()
	{
		// Makes Dispose idempotent, so a second call does not dispose the attachments again.
		if (_isDisposed)
		{
			return;
		}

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
			// Set in finally so the task counts as disposed even if one attachment's Dispose
			// throws; a later call then does nothing.
			_isDisposed = true;
		}
	}

	/// <summary>
	/// HasIssue is set before TaskFailed is raised, so handlers already see the flag. The third
	/// event argument is always an empty string.
	/// </summary>
	private void OnMailFailed(MailError error)
	{
		HasIssue = true;
		TaskFailed?.Invoke(this, error.GetFormattedError("Mail "), string.Empty);
	}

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

	public int TransferSpeedInKilobytesPrSecond
	{
		get => _transferSpeedInKilobytesPrSecond;
		set
		{
			_transferSpeedInKilobytesPrSecond = value;
			UploadSpeedChanged?.Invoke(_transferSpeedInKilobytesPrSecond);
		}
	}

	public long? TotalSizeInBytes
	{
		// A stored size of zero or less reads as null, which means the size is unknown.
		get => _totalSizeInBytes <= 0 ? null : _totalSizeInBytes;
		private set
		{
			// Null is stored as 0. The event fires only when the size changes to a positive value,
			// so setting 0 after 500 clears the size without notifying anyone.
			var newTotalSizeInBytes = value ?? 0;
			if (_totalSizeInBytes != newTotalSizeInBytes)
			{
				_totalSizeInBytes = newTotalSizeInBytes;

				if (newTotalSizeInBytes > 0)
				{
					TotalSizeChanged?.Invoke(_totalSizeInBytes);
				}
			}
		}
	}

	public string TaskName { get; set; }

	public string Recipient { get; set; }

	/// <summary>
	/// Fixed at true; the send reports no measured progress.
	/// </summary>
	public bool IsIndeterminate => true;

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

	public TaskType Type => TaskType.Mail;

	public event Action<ITask, string, string>? TaskFailed;

	public event Action? TaskRetrying;

	public event Action<ITask>? TaskCancelled;

	public event Action<ITask, string>? TaskCompleted;

	public event Action<int>? ProgressChanged;

	public event Action<ITask, string>? StatusChanged;

	public event Action<bool>? IsIndeterminateChanged;

	public event Action<bool>? CanCancelChanged;

	public event Action<bool>? CanPauseChanged;

	public event Action<TimeSpan>? TimeRemainingChanged;

	public event Action<int>? UploadSpeedChanged;

	public Task RetryAsync()
	{
		// Subscribers hear about the retry before the issue flag is cleared and the send restarts.
		TaskRetrying?.Invoke();
		HasIssue = false;
		return StartAsync();
	}

	public Task CancelAsync()
	{
		// Does nothing if StartAsync has never run, because _cts is still null.
		_cts?.Cancel();
		return Task.CompletedTask;
	}

	public Task ResumeAsync()
	{
		// Pause and resume are no-ops; StartAsync sets CanPause to false to match.
		return Task.CompletedTask;
	}

	public Task PauseAsync()
	{
		return Task.CompletedTask;
	}

	public async Task StartAsync()
	{
		try
		{
            // Every start disposes the previous source and creates a new one, so a token cancelled
            // during an earlier attempt cannot abort this one.
            _cts?.Dispose();
			_cts = new CancellationTokenSource();
			StatusChanged?.Invoke(this, "Sending mail. Please wait...");

			CanCancel = true;
            CanPause = false;

            await MailClient.SendLessonMailAsync(_emailProviderFactory, _facility, _studentName, _to, _cc, _subject, _body, _attachments, _cts.Token);
			HasIssue = false;
			TaskCompleted?.Invoke(this, "Mail successfully sent to: " + _to);
		}
		catch (OperationCanceledException)
		{
			// A cancellation counts as a normal outcome, not an issue.
			HasIssue = false;
			TaskCancelled?.Invoke(this);
		}
		catch (MailException mailException)
		{
			this.OnMailFailed(mailException.Error);
		}
		catch (Exception e)
		{
            // Any other exception is reported as an unknown mail error and logged with its
            // details.
            this.OnMailFailed(MailError.UnknownError);
            Log.Model.Error(e);
		}

		// Reached after success and after each caught outcome, so cancelling is turned off once
		// the send ends.
		CanCancel = false;
	}
}
