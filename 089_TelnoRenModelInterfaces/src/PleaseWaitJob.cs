/*
 * Wraps a running task as an observable job for a wait display, exposing name, description, task
 * status, optional progress and optional cancellation with property-change notifications. A
 * continuation on the task updates TaskStatus and CanCancel once the task ends. Reports from an
 * optional Progress<T> flow into the Progress property, and Dispose stops only that progress
 * subscription.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MotionCatalyst.Logging;
using ReactiveUI;
using Splat;

namespace TelnoRen.Model.Interfaces;

/// <summary>
/// Adapts an untyped task to Task&lt;object&gt; so the generic class does all the work.
/// </summary>
public sealed class PleaseWaitJob : PleaseWaitJob<object>
{
    public PleaseWaitJob(
        string jobName,
        string description,
        Task task,
        Progress<PleaseWaitProgress>? progress = null,
        CancellationTokenSource? cts = null) : base(jobName, description, task.WrapAsTask<object>(), progress, cts)
    {
    }
}

public class PleaseWaitJob<TResult> : ReactiveObject, IPleaseWaitJob<TResult>, IDisposable
{
    private readonly CancellationTokenSource? _cts;
    private bool _isDisposed;
    private ObservableAsPropertyHelper<PleaseWaitProgress>? _progressProp;

    private TaskStatus _taskStatus;

    public PleaseWaitJob(
        string jobName,
        string description,
        Task<TResult> task,
        Progress<PleaseWaitProgress>? progress = null,
        CancellationTokenSource? cts = null)
    {
        JobName = jobName ?? throw new ArgumentNullException(nameof(jobName));
        Description = description ?? throw new ArgumentNullException(nameof(description));
        Task = task ?? throw new ArgumentNullException(nameof(task));
        _cts = cts;

        HasProgress = progress != null;
        // Runs however the task ends. CanCancel reads task state that raises no notification of
        // its own, so its change is raised here; until then TaskStatus holds the enum default,
        // Created.
        Task.ContinueWith(t =>
            {
                TaskStatus = t.Status;
                this.RaisePropertyChanged(nameof(CanCancel));
            }
        ).ForgetAsync();

        // A progress error is logged and ends the stream, leaving Progress at its last value.
        // Without a progress source, Progress stays null and IsIndeterminate stays true.
        if (progress != null)
            _progressProp = Observable
                .FromEventPattern<PleaseWaitProgress>(h => progress.ProgressChanged += h, h => progress.ProgressChanged -= h)
                .Select(v => v.EventArgs)
                .Catch<PleaseWaitProgress, Exception>( e =>
                {
                    Log.Model.Error(e, "Error when getting progress");
                    return Observable.Empty<PleaseWaitProgress>();
                })
                .ToProperty(this, o => o.Progress);
    }

    /// <summary>
    /// False when no token source was supplied, once cancellation is requested, or once the task is
    /// in any final state.
    /// </summary>
    public bool CanCancel =>
        _cts != null && !_cts.IsCancellationRequested && !Task.IsCanceled && !Task.IsCompleted && !Task.IsFaulted;

    public string Description { get; }

    public bool HasProgress { get; }

    public bool IsIndeterminate => Progress == null;

    public string JobName { get; }

    public PleaseWaitProgress? Progress => _progressProp?.Value;

    public Task<TResult> Task { get; }

    public TaskStatus TaskStatus
    {
        get => _taskStatus;
        private set => this.RaiseAndSetIfChanged(ref _taskStatus, value);
    }

    Task IPleaseWaitJob.Task => Task;

    /// <summary>
    /// Does nothing without a token source, and a source already disposed elsewhere is logged
    /// rather than thrown.
    /// </summary>
    public void Cancel()
    {
        if (_cts != null)
            try
            {
                _cts.Cancel();
            }
            catch (ObjectDisposedException e)
            {
                Log.Model.Error(e, "Could not cancel job: " + JobName);
            }
    }

    /// <summary>
    /// Only the progress helper is disposed, and the task and token source are left to their
    /// owners. The flag is set in finally, so a throwing dispose is not retried.
    /// </summary>
    public virtual void Dispose()
    {
        if (_isDisposed) return;

        try
        {
            _progressProp?.Dispose();
            _progressProp = null;
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
