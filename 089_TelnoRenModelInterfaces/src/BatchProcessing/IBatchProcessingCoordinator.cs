/*
 * Contracts for running disposable inputs through a processing function in batches with progress
 * and cancellation, a factory that makes coordinators, and a limit that caps a requested batch
 * size.
 */
using TelnoRen.Utilities.Ref;

namespace TelnoRen.Model.Interfaces.BatchProcessing;

public interface IBatchProcessingCoordinator : IDisposable
{
    int SystemBatchSize { get; }

    Task<TResult[]> ProcessBatchAsync<TInput, TResult>(
        RefArray<TInput> items,
        IProgress<double> progress,
        Func<RefArray<TInput>, TResult[]> processingFunc,
        Action<IReadOnlyList<TResult>>? onBatchCompleted = null,
        CancellationToken cancellationToken = default)
        where TInput : class, IDisposable;

    /// <summary>
    /// Pipelined variant: the begin callback receives an input batch, and the end callback receives
    /// an int and returns that step's results.
    /// </summary>
    Task<TResult[]> ProcessBatchPipelinedAsync<TInput, TResult>(
        RefArray<TInput> items,
        IProgress<double> progress,
        Action<RefArray<TInput>> beginPreprocessFunc,
        Func<int, TResult[]> endPreprocessAndInferFunc,
        CancellationToken cancellationToken = default)
        where TInput : class, IDisposable;
}

public interface IBatchProcessingCoordinatorFactory
{
    IBatchProcessingCoordinator Create();
}

/// <summary>
/// Interface for limiting batch sizes based on system capabilities
/// </summary>
public interface IBatchSizeLimit
{
    int Apply(int batchSize);
}
