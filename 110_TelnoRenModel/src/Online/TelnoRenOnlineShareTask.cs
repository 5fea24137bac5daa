/*
 * Shares one recording, identified by a lesson id, with a list of user profiles through the
 * repository, and reports the outcome through the ITask events. StartAsync and RetryAsync both run
 * CreateAndStartAsync, which makes one share call per user. A failed user is collected and does
 * not stop the loop, and the failures are listed in the TaskCompleted text. TaskFailed is raised
 * when permission is missing or when an exception escapes the loop. Cancel, pause and resume
 * return completed tasks without doing anything.
 */
#nullable enable

using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.ObvaNex.Client.Api;
using MelraLin.ObvaNex.Client.Repository;
using MelraLin.ObvaNex.Dto;
using TelnoRen.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.Online;

public sealed class TelnoRenOnlineShareTask : ITask
{
    private readonly ObvaNexRepository _obvaNexRepository;
    private readonly int _lessonID;
    private readonly IEnumerable<UserProfileDto> _userProfileDtos;
    private readonly string? _comment;
    private readonly bool _canShare;

    public event Action<ITask, string> StatusChanged = (a, b) => { };

    /// <summary>
    /// Its token is passed to each ShareRecording call, and Dispose releases it.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private bool _isIndeterminate;
    private int _progress;
    private bool _isDisposed;

    public event Action<long> TotalSizeChanged = (a) => { };

    public TelnoRenOnlineShareTask(ObvaNexRepository obvaNexRepository, int lessonID, IEnumerable<UserProfileDto> userProfileDtos, string? comment, bool canShare)
    {
        this._obvaNexRepository = obvaNexRepository;
        this._lessonID = lessonID;
        this._userProfileDtos = userProfileDtos;
        this._comment = comment;
        this._canShare = canShare;
        TaskName = "Sharing lesson";
        // Raised from the constructor, when only the empty handler from the field initializer is
        // attached.
        StatusChanged(this, "Sharing lesson");
    }

    public void Dispose()
    {
        // Guards against disposing the token source twice; the finally marks the task disposed
        // even if that Dispose throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _cancellationTokenSource.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public int Progress
    {
        get => _progress;
        // Raises ProgressChanged on every assignment, even when the value is unchanged.
        set
        {
            _progress = value;
            ProgressChanged?.Invoke(Progress);
        }
    }

    public TimeSpan RemainingTime { get; set; } = new();

    public int TransferSpeedInKilobytesPrSecond { get; set; }

    public long? TotalSizeInBytes
    {
        // Zero stands for an unknown size. Example: setting 500 raises TotalSizeChanged(500),
        // setting 500 again raises nothing, and setting null stores 0, raises nothing and makes
        // the getter return null.
        get => _totalSizeInBytes > 0 ? _totalSizeInBytes : null;
        private set
        {
            var val = value ?? 0;
            if (_totalSizeInBytes != val)
            {
                _totalSizeInBytes = val;
                if (val > 0)
                {
                    TotalSizeChanged?.Invoke(_totalSizeInBytes);
                }
            }
        }
    }

    public string TaskName { get; set; }
    public string Recipient { get; set; }

    public bool IsIndeterminate
    {
        get => _isIndeterminate;
        private set
        {
            // Raises IsIndeterminateChanged only on a real change.
            if (value != _isIndeterminate)
            {
                _isIndeterminate = value;
                IsIndeterminateChanged?.Invoke(_isIndeterminate);
            }
        }
    }

    public bool HasIssue { get; private set; }
    public bool CanCancel { get; } = false;
    public bool CanPause { get; } = false;
    public TaskType Type { get; } = TaskType.Online;

    public event Action<ITask, string, string>? TaskFailed;
    public event Action? TaskRetrying;
    public event Action<ITask>? TaskCancelled;
    public event Action<ITask, string>? TaskCompleted;
    public event Action<int>? ProgressChanged;
    public event Action<bool>? IsIndeterminateChanged;
    public event Action<bool>? CanCancelChanged;
    public event Action<bool>? CanPauseChanged;
    public event Action<TimeSpan>? TimeRemainingChanged;
    public event Action<int>? UploadSpeedChanged;
    private long _totalSizeInBytes;

    /// <summary>
    /// Runs the whole share again for every user, including users whose share already succeeded.
    /// </summary>
    public Task RetryAsync()
    {
        TaskRetrying?.Invoke();
        return CreateAndStartAsync();
    }

    public Task CancelAsync()
    {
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

    public Task StartAsync()
    {

        // Publishes the current value, false on a first start, before CreateAndStartAsync sets it
        // to true.
        IsIndeterminateChanged?.Invoke(IsIndeterminate);
        return CreateAndStartAsync();
    }

    private async Task CreateAndStartAsync()
    {
        IsIndeterminate = true;
        try
        {
            // Without permission, the task fails before contacting the repository, and Progress
            // 100 marks it as finished.
            if (!_canShare)
            {
                HasIssue = true;
                Progress = 100;
                TaskFailed?.Invoke(this, "You do not have permission to share this recording", string.Empty);
                return;
            }

            List<UserProfileDto> failedToShare = new();
            foreach (var userProfileDto in _userProfileDtos)
            {
                // The catch here takes every exception type, including cancellation, so such a
                // user is counted as failed rather than ending the task.
                try
                {
                    var shareRecording = new CreateRecordingShareRequestDto(_lessonID, userProfileDto.UserId, _comment, false);
                    await _obvaNexRepository.ShareRecording(shareRecording, _cancellationTokenSource.Token);
                }
                catch (Exception)
                {
                    failedToShare.Add(userProfileDto);
                    HasIssue = true;
                }
            }

            Progress = 100;
            var completedString = string.Empty;

            // Example: with three users and one throwing, HasIssue becomes true and TaskCompleted
            // receives the failure text; if all succeed, the text is empty.
            if (failedToShare.Count > 0)
            {
                completedString = "Failed to share to: " + string.Join(",", failedToShare);
            }

            TaskCompleted?.Invoke(this, completedString);
            Log.Model.Info($"Success");
        }
        catch (ApiResponseException ex)
        {
            HasIssue = true;
            TaskFailed?.Invoke(this, "Share failed", string.Empty);
            Log.Model.Error(ex, "Failed");
        }
        catch (OperationCanceledException)
        {
            TaskCancelled?.Invoke(this);
            Log.Model.Info("Canceled task");
        }
        catch (Exception e)
        {
            HasIssue = true;
            TaskFailed?.Invoke(this, "Upload failed", string.Empty);
            Log.Model.Error(e, "Failed");
        }
    }
}
