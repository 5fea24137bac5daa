using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.State;

/// <summary>
/// Provides a model for managing and observing a collection of tasks.
/// </summary>
/// <remarks>The TaskModel class encapsulates a collection of ITask instances and exposes events to notify
/// subscribers when tasks are added, completed, cancelled, retrying, failed, or when their status changes. It also
/// provides methods for cancelling individual tasks or all tasks as a batch. Thread safety for collection modifications
/// is ensured using an internal synchronization object.</remarks>
public sealed class TaskModel
{
    #region private fields

    private readonly object _syncRoot;

    #endregion
    #region constructors

    public TaskModel()
    {
        // Any add or remove on Tasks reports the new count through RemainingTasksChanged.
        Tasks.CollectionChanged += TasksCollectionChanged;
        _syncRoot = new object();
    }

    #endregion

    #region private methods

    private void TasksCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        lock (_syncRoot)
        {
            RemainingTasksChanged?.Invoke(Tasks.Count);
        }
    }
    #endregion

    #region public methods

    public void AddTask(ITask task)
    {
        lock (_syncRoot)
        {
            // Handlers are attached before the task is listed and started, so no early completion
            // or failure event is missed.
            task.TaskCompleted += OnTaskCompleted;
            task.TaskCancelled += OnTaskCancelled;
            task.StatusChanged += TaskStatusChanged;
            task.TaskFailed += OnTaskFailed;
            task.TaskRetrying += OnTaskRetrying;

            Tasks.Add(task);
        }

        // Raised outside the lock so subscribers cannot hold it while they run.
        TaskAdded?.Invoke(task);

        // Start runs in the background; a start exception is only logged and the task stays in
        // Tasks unless it raises its own end event.
        Task.Run(async () => {
            try
            {
                await task.StartAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Model.Error(ex, "Failed to start task.");
            }
        }).ForgetAsync();
    }

    private void OnTaskRetrying()
    {
        TaskRetrying?.Invoke();
    }

    #endregion

    #region private methods

    private void TaskStatusChanged(ITask task, string status)
    {
        StatusChanged?.Invoke(task, status);
    }

    /// <summary>
    /// Failed, cancelled and completed tasks all leave the collection and are disposed before
    /// subscribers hear of it, then the issue flag is recomputed from the tasks still listed.
    /// </summary>
    private void OnTaskFailed(ITask task, string errorMessage, string errorLink)
    {
        lock (_syncRoot)
        {
            Tasks.Remove(task);
            task.Dispose();
        }

        SetUnresolvedIssueState();

        TaskFailed?.Invoke(task, errorMessage, errorLink);
    }

    private void OnTaskCancelled(ITask task)
    {
        lock (_syncRoot)
        {
            Tasks.Remove(task);
            task.Dispose();
        }

        SetUnresolvedIssueState();

        TaskCancelled?.Invoke(task);
    }

    private void OnTaskCompleted(ITask task, string s)
    {
        lock (_syncRoot)
        {
            Tasks.Remove(task);
            task.Dispose();
        }

        SetUnresolvedIssueState();

        TaskCompleted?.Invoke(task, s);
    }

    public Task CancelTaskAsync(ITask task)
    {
        return task.CancelAsync();
    }


    private void SetUnresolvedIssueState()
    {
        lock (_syncRoot)
        {
            // Raised after every finished task, even when the value is unchanged; false when no
            // tasks remain.
            if (Tasks.Any(task => task.HasIssue))
            {
                HasUnresolvedIssuesChanged?.Invoke(true);
            }
            else
            {
                HasUnresolvedIssuesChanged?.Invoke(false);
            }
        }
    }

    #endregion
    #region public methods (cancel all)
    public Task CancelAllTasks()
    {
        Log.Model.Debug("Cancelling all tasks.");
        return Task.Run(async () =>
        {
            try
            {
                IEnumerable<Task> cts;
                lock (_syncRoot)
                {
                    // The list is copied under the lock, but CancelAsync runs lazily when WhenAll
                    // enumerates it, outside the lock.
                    cts = Tasks.ToList().Select(t => t.CancelAsync());
                }

                await Task.WhenAll(cts).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A failure from any cancellation is logged and swallowed, so the returned task
                // always completes successfully.
                Log.Model.Error(ex, "Failed to cancel tasks.");
            }
        });
    }

    #endregion

    #region public properties

    public ObservableCollection<ITask> Tasks { get; } = new();

    #endregion

    #region public events

    /// <summary>
    /// Occurs when a new task is added to the collection.
    /// </summary>
    public event Action<ITask>? TaskAdded;

    /// <summary>
    /// Occurs when a task is cancelled before completion.
    /// </summary>
    public event Action<ITask>? TaskCancelled;

    /// <summary>
    /// Occurs when a task has completed successfully.
    /// </summary>
    public event Action<ITask, string>? TaskCompleted;

    /// <summary>
    /// Occurs when the state of unresolved issues changes.
    /// </summary>
    public event Action<bool>? HasUnresolvedIssuesChanged;

    public event Action<int>? RemainingTasksChanged;
    public event Action<ITask, string, string>? TaskFailed;
    public event Action<ITask, string>? StatusChanged;
    public event Action? TaskRetrying;
    #endregion
}
