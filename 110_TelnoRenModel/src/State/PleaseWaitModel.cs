/*
 * Keeps a lock-guarded list of running jobs for a please-wait display. Each Add overload turns an
 * action, a plain task or a typed task into a job and registers it. Before the job is registered,
 * its raw fractional progress is converted into reports that also carry an estimated time
 * remaining. Registering a job also attaches a continuation to its task that logs the outcome and
 * removes the job, so jobs leave the list by themselves once their task ends.
 */
using System.Runtime.CompilerServices;

using DynamicData;
using DynamicData.Binding;

using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Extensions;

using TelnoRen.Model.Interfaces;

using Log = MotionCatalyst.Logging.Log;

namespace TelnoRen.Model.State;

public sealed class PleaseWaitModel : IPleaseWaitModel
{
    /// <summary>
    /// A sample is dropped from the front whenever the oldest and newest samples lie further apart
    /// than this, so the rate follows roughly the last ten seconds.
    /// </summary>
    private static readonly TimeSpan EstimatedTimeRemainingMovingAverageWindow = TimeSpan.FromSeconds(10);
    private readonly SourceList<IPleaseWaitJob> _jobs = new ();
    private readonly System.Threading.Lock _syncRoot = new ();
    private bool _isDisposed;

    /// <summary>
    /// Callers receive the live list itself, not a snapshot, and follow changes by subscribing to
    /// it.
    /// </summary>
    public IObservableList<IPleaseWaitJob> Jobs
    {
        get
        {
            lock (_syncRoot)
            {
                return _jobs;
            }
        }
    }

    /// <summary>
    /// The flag is set in finally, so a second call returns at once even if disposing the list
    /// threw.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _jobs.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public void Add<TResult>(IPleaseWaitJob<TResult> job)
    {
        lock (_syncRoot)
        {
            // The continuation's Remove takes the same lock, so when it runs on another thread it
            // waits until this job has been added.
            ObserveTask(job);
            _jobs.Add(job);
            
            Log.Model.Debug($"Added job: {job.JobName}");
        }
    }

    public IPleaseWaitJob Add(string jobName, string description, Action action, Progress<double> progress, CancellationTokenSource? cts = null)
    {
        // The action runs on the thread pool, and WrapAsTask(0) gives it a typed task so every
        // overload ends in the generic Add.
        return Add(jobName, description, Task.Run(action).WrapAsTask(0), progress, cts);
    }

    public IPleaseWaitJob Add(string jobName, string description, Task task, Progress<double> progress, CancellationTokenSource? cts = null)
    {
        return Add(jobName, description, task.WrapAsTask(0), progress, cts);
    }

    public IPleaseWaitJob<TResult> Add<TResult>(string jobName, string description, Task<TResult> task, Progress<double> progress, CancellationTokenSource? cts = null)
    {
        // The job gets the converted progress with time estimates, not the raw progress passed in.
        var job = new PleaseWaitJob<TResult>(
            jobName, 
            description, 
            task, 
            GetPleaseWaitProgress(progress, EstimatedTimeRemainingMovingAverageWindow),
            cts);
        Add(job);
        return job;
    }

    public void Remove(IPleaseWaitJob job)
    {
        lock (_syncRoot)
        {
            _jobs.Remove(job);
            Log.Model.Debug($"Removed job: {job.JobName}");
        }
    }

    /// <summary>
    /// Worked example: samples (0 s, 0.1) and (4 s, 0.3) give a rate of 0.2 / 4 = 0.05 per second,
    /// and the remaining 0.7 gives 14 s. If progress stalls, the interval falls back to end.Value,
    /// as if progress began at zero at the oldest sample.
    /// </summary>
    private static Progress<PleaseWaitProgress> GetPleaseWaitProgress(Progress<double>? src, TimeSpan estimatedTimeRemainingMovingAverageWindow)
    {
        Progress<PleaseWaitProgress> dest = new ();
        // Report is called through IProgress because Progress<T> implements it explicitly.
        IProgress<PleaseWaitProgress> destReporter = dest;

        List<TimeValue> progressSamples = [];
        object sync = new ();
        // Times are measured from the creation of this converter, not from the start of the task.
        var start = DateTime.Now;

        if (src != null)
        {
            src.ProgressChanged += (_, value) =>
            {
                TimeValue end;
                TimeValue beg;
                lock (sync)
                {
                    TimeValue timeValure = new(value, DateTime.Now - start);
                    progressSamples.Add(timeValure);
                    // The first sample only seeds the window; a rate needs two points.
                    if (progressSamples.Count <= 1)
                    {
                        return;
                    }

                    end = progressSamples.Last();
                    beg = progressSamples.First();
                    if (end.Time - beg.Time > estimatedTimeRemainingMovingAverageWindow)
                    {
                        // Only one sample is trimmed per report, and after beg was read, so this
                        // report still uses the older start point.
                        progressSamples.RemoveAt(0);
                    }
                }

                var timeInterval = end.Time - beg.Time;
                var valueInterval = end.Value - beg.Value;
                var valueRemaining = 1 - end.Value;

                if (valueInterval == 0)
                {
                    valueInterval = end.Value;
                }

                // Nothing is reported when no time has passed or the progress has not risen, which
                // avoids dividing by zero.
                if (timeInterval > TimeSpan.Zero && valueInterval > 0)
                {
                    var rate = valueInterval / timeInterval.TotalSeconds;
                    var timeRemaining = TimeSpan.FromSeconds(valueRemaining / rate);
                    destReporter.Report(new PleaseWaitProgress(value, timeRemaining));
                }
            };
        }

        return dest;
    }

    private void ObserveTask(IPleaseWaitJob job)
    {
        job.Task
            .ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    Log.Model.Warn(t.Exception, $"Job failed: {job.JobName}");
                }
                else if (t.IsCanceled)
                {
                    Log.Model.Warn($"Job canceled: {job.JobName}");
                }
                else
                {
                    Log.Model.Info($"Job completed: {job.JobName}");
                }

                // The job is removed whatever the outcome: faulted, canceled or completed.
                Remove(job);
            })
            .ForgetAsync();
    }

    /// <summary>
    /// An immutable pair of a progress value and the time elapsed since the converter was created.
    /// </summary>
    private sealed class TimeValue
    {
        public readonly TimeSpan Time;
        public readonly double Value;

        public TimeValue(double value, TimeSpan time)
        {
            Value = value;
            Time = time;
        }
    }
}
