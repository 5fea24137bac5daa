using System.Reactive.Concurrency;

namespace TelnoRen.Model.Interfaces.Platform;

/// <summary>
/// Provides schedulers for reactive operations in both sync and async contexts.
/// </summary>
public interface ISchedulerProvider
{
    /// <summary>
    /// Scheduler for UI operations and main thread.
    /// Uses the actual GUI scheduler for Avalonia UI operations.
    /// </summary>
    IScheduler MainThread { get; }

    /// <summary>
    /// Scheduler for background processing and CPU-intensive tasks.
    /// Uses ThreadPool for background operations.
    /// </summary>
    IScheduler TaskPool { get; }
}
