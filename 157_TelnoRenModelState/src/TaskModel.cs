/*
 * Tracks background tasks: it subscribes to each task's events and re-raises them as its own,
 * keeping a live list of unfinished tasks and a separate history of every task added. AddTask
 * attaches handlers, stores the task, announces it and only then starts it; completion or
 * cancellation removes the task from the live list and recomputes the unresolved-issue flag. Every
 * change to the live list raises RemainingTasksChanged with the new count. The bulk pause, resume,
 * start and cancel calls act on a snapshot of the live list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.Model.State
{
    public class TaskModel
    {
        private readonly object _syncRoot;

        public event Action<ITask> TaskAdded;
        public event Action<ITask> TaskCancelled;
        public event Action<ITask, string> TaskCompleted;
        public event Action<bool> HasUnresolvedIssuesChanged;
        public event Action<int> RemainingTasksChanged;
        public event Action<ITask, string, string> TaskFailed;
        public event Action<ITask, string> StatusChanged;

        /// <summary>
        /// No method here removes from the history, so it keeps every task ever added.
        /// </summary>
        private readonly List<ITask> _history = new List<ITask>();
        private readonly ObservableCollection<ITask> _tasks = new ObservableCollection<ITask>();

        public TaskModel()
        {
            // Add and Remove on _tasks raise CollectionChanged synchronously, so each one reports
            // the new count; adding to an empty list reports 1.
            _tasks.CollectionChanged += TasksCollectionChanged;
            _syncRoot = new object();
        }

        private void TasksCollectionChanged(object sender,
                                            NotifyCollectionChangedEventArgs e)
        {
            // This usually runs inside the lock already held by AddTask or a removal handler;
            // Monitor locks are reentrant, so the same thread does not deadlock.
            lock (_syncRoot)
            {
                if (RemainingTasksChanged != null)
                {
                    RemainingTasksChanged(_tasks.Count);
                }
            }
        }

        public void AddTask(ITask task)
        {
            lock (_syncRoot)
            {
                // Handlers are attached before Start is called below, so events raised while the
                // task is starting still reach this model.
                task.TaskCompleted += OnTaskCompleted;

                task.TaskCancelled += OnTaskCancelled;
                task.StatusChanged += TaskStatusChanged;
                task.TaskFailed += OnTaskFailed;
                _tasks.Add(task);
                _history.Add(task);
            }

            // Raised outside the lock and before Start, so listeners learn of the task before it
            // runs.
            if (TaskAdded != null)
            {
                TaskAdded(task);
            }

            task.Start();
        }

        private void TaskStatusChanged(ITask task, string status)
        {
            if (StatusChanged != null)
            {
                StatusChanged(task, status);
            }
        }

        /// <summary>
        /// A failed task is not removed from _tasks, so it still counts as remaining and can keep
        /// the issue flag true.
        /// </summary>
        private void OnTaskFailed(ITask task, string errorMessage, string errorLink)
        {
            SetUnresolvedIssueState();
            if (TaskFailed != null)
            {
                TaskFailed(task, errorMessage, errorLink);
            }
        }

        private void OnTaskCancelled(ITask task)
        {
            lock (_syncRoot)
            {
                _tasks.Remove(task);
            }
            SetUnresolvedIssueState();
            if (TaskCancelled != null)
            {
                TaskCancelled(task);
            }
        }

        private void OnTaskCompleted(ITask task, string s)
        {
            lock (_syncRoot)
            {
                _tasks.Remove(task);
            }
            SetUnresolvedIssueState();
            if (TaskCompleted != null)
            {
                TaskCompleted(task, s);
            }
        }

        #region Task Control

        public void CancelTask(ITask task)
        {
            task.Cancel();
        }
        #endregion

        /// <summary>
        /// Raises the event on every call, even if the value did not change; an empty list yields
        /// false.
        /// </summary>
        private void SetUnresolvedIssueState()
        {
            lock (_syncRoot)
            {
                if (_tasks.Any(task => task.HasIssue))
                {
                    if (HasUnresolvedIssuesChanged != null)
                    {
                        HasUnresolvedIssuesChanged(true);
                    }
                }
                else
                {
                    if (HasUnresolvedIssuesChanged != null)
                    {
                        HasUnresolvedIssuesChanged(false);
                    }
                }
            }
        }

        public void PauseAllTasks()
        {
            lock (_syncRoot)
            {
                // Cancel or other calls may cause a handler to remove tasks from _tasks on this
                // thread, so iterating a copy avoids modifying the collection while enumerating
                // it.
                var tasks = new List<ITask>(_tasks);
                foreach (ITask task in tasks)
                {
                    task.Pause();
                }
            }
        }

        public void ResumeAllTasks()
        {
            lock (_syncRoot)
            {
                var tasks = new List<ITask>(_tasks);
                foreach (ITask task in tasks)
                {
                    task.Resume();
                }
            }
        }

        public void StartAllTasks()
        {
            lock (_syncRoot)
            {
                var tasks = new List<ITask>(_tasks);
                foreach (ITask task in tasks)
                {
                    task.Start();
                }
            }
        }

        public void CancelAllTasks()
        {
            lock (_syncRoot)
            {
                Log.Model.Debug("Cancelling all tasks");
                var tasks = new List<ITask>(_tasks);
                foreach (ITask task in tasks)
                {
                    task.Cancel();
                }
            }
        }
    }
}
