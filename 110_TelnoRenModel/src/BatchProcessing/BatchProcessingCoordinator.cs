using System.Collections.Concurrent;
using TelnoRen.Model.Interfaces.BatchProcessing;
using TelnoRen.Utilities.Ref;
using MotionCatalyst.Settings;
using MotionCatalyst.Logging;

namespace TelnoRen.Model.BatchProcessing;

/// <summary>
/// Coordinator for batch processing with global batch size management.
/// Reads batch size from ISettingsModel and listens for changes.
/// An optional batch size limit may further restrict the batch size.
/// </summary>
public sealed class BatchProcessingCoordinator : IBatchProcessingCoordinator
{
    /// <summary>
    /// Disposed in Dispose so the settings stream stops writing requestedBatchSize once the
    /// coordinator is gone.
    /// </summary>
    private readonly IDisposable settingsSubscription;
    /// <summary>
    /// Serializes whole runs; a second call waits until the current one has processed every batch,
    /// so runs never interleave.
    /// </summary>
    private readonly SemaphoreSlim processingLock = new(1, 1);
    private readonly IBatchSizeLimit? batchSizeLimit;

    private const int DefaultBatchSize = 16;
    private const int MaxBatchSize = 128;
    /// <summary>
    /// Volatile because the settings callback may write it on another thread while a run reads it;
    /// each run reads it once and keeps that size throughout.
    /// </summary>
    private volatile int requestedBatchSize;
    private bool isDisposed;

    public BatchProcessingCoordinator(ISettingsModel settingsModel, IBatchSizeLimit? batchSizeLimit = null)
    {
        this.batchSizeLimit = batchSizeLimit;

        // Initialize from settings (read current value, no reactive wrapper needed)
        requestedBatchSize = NormalizeBatchSize(settingsModel.MotionCaptureSettings.BatchSize);

        // Subscribe to changes using the correct property path: MotionCaptureSettings.BatchSize
        settingsSubscription = settingsModel.MotionCaptureSettings.GetReactiveProperty(s => s.BatchSize)
            .Subscribe(newBatchSize => {
                // Zero or negative updates are dropped and the previous size stays, unlike
                // construction, which falls back to DefaultBatchSize.
                if (newBatchSize <= 0)
                {
                    Log.Model.Warn($"Invalid system batch size update: {newBatchSize}. Ignoring.");
                    return;
                }

                int normalized = ClampToMax(newBatchSize);
                if (requestedBatchSize != normalized)
                {
                    Log.Model.Debug($"System batch size changed from {requestedBatchSize} to {normalized}");
                    requestedBatchSize = normalized;
                }
            });
    }

    /// <summary>
    /// The optional limit is applied on every read, not stored, so requestedBatchSize keeps the
    /// clamped settings value unchanged by the limit.
    /// </summary>
    private int Limit(int batchSize) =>
        batchSizeLimit?.Apply(batchSize) ?? batchSize;

    /// <summary>
    /// Used only for the initial value: non-positive becomes DefaultBatchSize, anything above
    /// MaxBatchSize becomes 128, so 300 gives 128.
    /// </summary>
    private static int NormalizeBatchSize(int requested)
    {
        if (requested <= 0)
        {
            Log.Model.Warn($"Invalid system batch size: {requested}. Using default: {DefaultBatchSize}");
            return DefaultBatchSize;
        }
        return ClampToMax(requested);
    }

    private static int ClampToMax(int requested)
    {
        if (requested > MaxBatchSize)
        {
            Log.Model.Warn($"System batch size {requested} exceeds the maximum {MaxBatchSize}; clamping to {MaxBatchSize}.");
            return MaxBatchSize;
        }
        return requested;
    }

    public int SystemBatchSize => Limit(requestedBatchSize);

    /// <summary>
    /// Process items in batches using the standard system batch size.
    /// </summary>
    /// <typeparam name="TInput">Type of input items</typeparam>
    /// <typeparam name="TResult">Type of processing results</typeparam>
    /// <param name="items">Items to process (may exceed single-frame capacity)</param>
    /// <param name="progress">Optional progress reporter (0.0 to 1.0)</param>
    /// <param name="processingFunc">Function that processes exactly SystemBatchSize items (padding handled internally)</param>
    /// <param name="onBatchCompleted">Optional callback invoked after each batch with results</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Combined results from all batches, stripped of padding.</returns>
    public async Task<TResult[]> ProcessBatchAsync<TInput, TResult>(
        RefArray<TInput> items,
        IProgress<double>? progress,
        Func<RefArray<TInput>, TResult[]> processingFunc,
        Action<IReadOnlyList<TResult>>? onBatchCompleted = null,
        CancellationToken cancellationToken = default)
        where TInput : class, IDisposable
    {
        // Taking ownership of items first means the caller's reference is released on every exit,
        // including the empty return and the argument exception below.
        using var itemsLease = items;
        ArgumentNullException.ThrowIfNull(processingFunc);

        if (items.Length == 0)
        {
            return Array.Empty<TResult>();
        }

        // Captured once so a settings change mid-run cannot alter batch boundaries or the progress
        // step.
        int batchSize = SystemBatchSize;
        var allResults = new List<TResult>(items.Length);

        Log.Model.Debug($"Processing {items.Length} items with batch size {batchSize}");

        // Calculate total number of batches for progress tracking
        int totalBatches = (items.Length + batchSize - 1) / batchSize;
        // Ceiling division: 40 items at batch size 16 gives 3 batches and steps of about 0.333.
        double progressPerBatch = 1.0 / totalBatches;
        double currentProgress = 0.0;

        // Waiting happens after the batch count is computed; a cancellation while queued throws
        // without taking the lock.
        await processingLock.WaitAsync(cancellationToken);
        try
        {
            for (int batchStart = 0; batchStart < items.Length; batchStart += batchSize)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Only the final batch can be short; with 40 items and size 16 it holds 8 real
                // items and 8 pad slots.
                int currentBatchSize = Math.Min(batchSize, items.Length - batchStart);

                // Pad the batch to full size
                using var batchArray = new RefArray<TInput>(batchSize);
                for (int i = 0; i < currentBatchSize; i++)
                {
                    batchArray[i] = items[batchStart + i].Share();
                }

                // Fill padding slots with a cheap placeholder (last real item)
                if (currentBatchSize < batchSize)
                {
                    // Safe index because currentBatchSize is at least 1 here; each slot gets its
                    // own Share so every slot is released independently when batchArray is
                    // disposed.
                    using var padItem = batchArray[currentBatchSize - 1].Share();
                    for (int p = currentBatchSize; p < batchSize; p++)
                    {
                        batchArray[p] = padItem.Share();
                    }
                }

                try
                {
                    // The callee receives its own share and always sees exactly batchSize items;
                    // this batch still owns and disposes its copy.
                    TResult[] batchResults = processingFunc(batchArray.Share());

                    // Only take results for the real (non-padding) entries
                    var realResults = new List<TResult>(currentBatchSize);
                    // Results past currentBatchSize belong to padding and are discarded; a short
                    // result array is logged and the run continues with fewer results.
                    for (int i = 0; i < currentBatchSize; i++)
                    {
                        if (i < batchResults.Length)
                        {
                            realResults.Add(batchResults[i]);
                        }
                        else
                        {
                            Log.Model.Warn($"Batch processing returned fewer results ({batchResults.Length}) than expected ({currentBatchSize})");
                        }
                    }

                    allResults.AddRange(realResults);
                    onBatchCompleted?.Invoke(realResults);
                }
                finally
                {
                    // Runs even when processingFunc throws, so progress has advanced before the
                    // exception propagates; Math.Min guards against rounding past 1.0.
                    currentProgress += progressPerBatch;
                    progress?.Report(Math.Min(currentProgress, 1.0));
                }
            }
        }
        finally
        {
            processingLock.Release();
        }

        // Reported again outside the loop so listeners see exactly 1.0 even if the summed steps
        // fall slightly short.
        progress?.Report(1.0);
        return allResults.ToArray();
    }

    /// <summary>
    /// Process items in pipelined batches, overlapping preprocessing with inference.
    /// While the current batch is being processed, the next batch is preprocessed in parallel.
    /// </summary>
    /// <typeparam name="TInput">Type of input items</typeparam>
    /// <typeparam name="TResult">Type of processing results</typeparam>
    /// <param name="items">Items to process (may exceed single-frame capacity)</param>
    /// <param name="progress">Optional progress reporter (0.0 to 1.0)</param>
    /// <param name="beginPreprocessFunc">Function that takes a RefArray of items and begins preprocessing them (non-blocking)</param>
    /// <param name="endPreprocessAndInferFunc">Function that ends preprocessing and runs inference for a batch of the specified count</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Combined results from all batches, stripped of padding.</returns>
    public async Task<TResult[]> ProcessBatchPipelinedAsync<TInput, TResult>(
        RefArray<TInput> items,
        IProgress<double>? progress,
        Action<RefArray<TInput>> beginPreprocessFunc,
        Func<int, TResult[]> endPreprocessAndInferFunc,
        CancellationToken cancellationToken = default)
        where TInput : class, IDisposable
    {
        using var itemsLease = items;
        ArgumentNullException.ThrowIfNull(beginPreprocessFunc);
        ArgumentNullException.ThrowIfNull(endPreprocessAndInferFunc);

        if (items.Length == 0)
        {
            return Array.Empty<TResult>();
        }

        int batchSize = SystemBatchSize;
        var allResults = new List<TResult>(items.Length);

        Log.Model.Debug($"Processing {items.Length} items with pipelined batch size {batchSize}");

        int totalBatches = (items.Length + batchSize - 1) / batchSize;
        double progressPerBatch = 1.0 / totalBatches;
        double currentProgress = 0.0;
        int startedBatches = 0;
        int endedBatches = 0;

        await processingLock.WaitAsync(cancellationToken);
        try
        {
            // Pre-process the first batch
            using (var firstBatch = CreateBatch(items, 0, batchSize))
            {
                // The first batch is started before the loop so that each iteration can start the
                // following batch before finishing the current one.
                beginPreprocessFunc(firstBatch.Share());
                startedBatches++;
            }

            for (int batchIndex = 0; batchIndex < totalBatches; batchIndex++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                int batchStart = batchIndex * batchSize;
                // The batch bounds are recomputed from the index here, matching the layout
                // CreateBatch used when starting preprocessing.
                int currentBatchSize = Math.Min(batchSize, items.Length - batchStart);

                // Start pre-processing the next batch while we'll run inference on the current one
                int nextBatchStart = (batchIndex + 1) * batchSize;
                // Preprocessing for batch n+1 is started before inference for batch n is awaited,
                // so at most two batches are in flight.
                if (nextBatchStart < items.Length)
                {
                    using var nextBatch = CreateBatch(items, nextBatchStart, batchSize);
                    beginPreprocessFunc(nextBatch.Share());
                    startedBatches++;
                }

                // End preprocessing for the current batch and run inference
                try
                {
                    // Only the real count is passed; the callee pairs this call with the earliest
                    // started batch, which the begin/end order keeps as the current one.
                    endedBatches++;
                    TResult[] batchResults = endPreprocessAndInferFunc(currentBatchSize);

                    for (int i = 0; i < currentBatchSize; i++)
                    {
                        if (i < batchResults.Length)
                        {
                            allResults.Add(batchResults[i]);
                        }
                        else
                        {
                            Log.Model.Warn($"Pipelined batch processing returned fewer results ({batchResults.Length}) than expected ({currentBatchSize})");
                        }
                    }
                }
                finally
                {
                    // Runs even when inference throws, matching the non-pipelined progress
                    // behaviour.
                    currentProgress += progressPerBatch;
                    progress?.Report(Math.Min(currentProgress, 1.0));
                }
            }
        }
        finally
        {
            // End any batches whose preprocessing was started but not ended, so the callee's
            // begin/end pairing stays aligned for the next run.
            while (endedBatches < startedBatches)
            {
                int pendingStart = endedBatches * batchSize;
                int pendingCount = Math.Min(batchSize, items.Length - pendingStart);
                endedBatches++;
                try
                {
                    endPreprocessAndInferFunc(pendingCount);
                }
                catch (Exception ex)
                {
                    Log.Model.Warn($"Ending an unfinished pipelined batch failed: {ex.Message}");
                }
            }
            processingLock.Release();
        }

        progress?.Report(1.0);
        return allResults.ToArray();
    }

    /// <summary>
    /// Creates a RefArray batch from items, padding to batchSize by duplicating the last item.
    /// </summary>
    private RefArray<TInput> CreateBatch<TInput>(RefArray<TInput> items, int startIndex, int batchSize)
        where TInput : class, IDisposable
    {
        // With startIndex beyond the item count, count is zero or negative and the batch stays all
        // empty slots.
        int count = Math.Min(batchSize, items.Length - startIndex);
        var batch = new RefArray<TInput>(batchSize);

        for (int i = 0; i < count; i++)
        {
            batch[i] = items[startIndex + i].Share();
        }

        // The count > 0 guard avoids reading batch[-1] when there are no real items to copy.
        if (count < batchSize && count > 0)
        {
            using var padItem = batch[count - 1].Share();
            for (int p = count; p < batchSize; p++)
            {
                batch[p] = padItem.Share();
            }
        }

        return batch;
    }

    public void Dispose()
    {
        // Repeated calls do nothing; a run still holding processingLock when it is disposed is not
        // waited for.
        if (isDisposed) return;

        settingsSubscription.Dispose();
        processingLock.Dispose();

        isDisposed = true;
    }
}
