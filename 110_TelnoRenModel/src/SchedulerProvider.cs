using System.Reactive.Concurrency;
using MelraLin.Utils.Rx;
using TelnoRen.Model.Interfaces.Platform;
using TelnoRen.Utilities.Threads;

namespace TelnoRen.Model;

/// <summary>
/// This is taking the platform scheduler provider and combining the shared schedulers,
/// as well as the app-specific scheduler
/// </summary>
public sealed class SchedulerProvider : ISchedulers
{
    /// <summary>
    /// Hiding ISchedulerLongRunning makes Rx operators schedule long-running work as ordinary
    /// thread pool items instead of dedicated threads.
    /// </summary>
    private static readonly IScheduler ThreadPoolNoLongRunning =
        Scheduler.DisableOptimizations(ThreadPoolScheduler.Instance, [typeof(ISchedulerLongRunning)]);

    private readonly ISchedulerProvider _platformSchedulerProvider;

    public SchedulerProvider(ISchedulerProvider platformSchedulerProvider)
    {
        _platformSchedulerProvider = platformSchedulerProvider;
    }

    /// <summary>
    /// Without a platform provider, Dispatcher falls back to the current-thread scheduler, so work
    /// runs on whichever thread schedules it rather than a UI thread.
    /// </summary>
    public SchedulerProvider() : this(new FallbackSchedulerProvider())
    {
    }

    #region Schedulers API

    public IScheduler CurrentThread => Scheduler.CurrentThread;

    /// <summary>
    /// Platform main thread; this can differ from UiDispatcher, which comes from
    /// ThreadingDiscipline.
    /// </summary>
    public IScheduler Dispatcher => _platformSchedulerProvider.MainThread;

    public IScheduler UiDispatcher => ThreadingDiscipline.UiScheduler;

    public IScheduler Immediate => Scheduler.Immediate;

    public IScheduler NewThread => NewThreadScheduler.Default;

    public TaskScheduler TaskScheduler => TaskScheduler.Default;

    public IScheduler Default => ThreadPoolNoLongRunning;

    #endregion

    /// <summary>
    /// A primitive fallback if scheduler provider is not available
    /// </summary>
    private sealed class FallbackSchedulerProvider : ISchedulerProvider
    {
        public IScheduler MainThread => CurrentThreadScheduler.Instance;

        public IScheduler TaskPool => TaskPoolScheduler.Default;
    }
}
