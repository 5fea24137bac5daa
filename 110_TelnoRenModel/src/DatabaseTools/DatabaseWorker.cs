using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using UnitsNet;

namespace TelnoRen.Model.DatabaseTools;

/// <summary>
/// Runs a list of work items one after the other on a background thread, each producing one output
/// that is saved to the database, and reports the progress through the events of
/// <see cref="IDatabaseWorker{TOutput}"/>. A cancelled run stops before the next item and calls
/// <see cref="OnCancel"/> so that the subclass can undo the items processed so far.
/// </summary>
/// <typeparam name="TWorkItem">One unit of input (a file, a take ID, a record of an old database).</typeparam>
/// <typeparam name="TOutput">What one item produces.</typeparam>
public abstract class DatabaseWorker<TWorkItem, TOutput> : IDatabaseWorker<TOutput>
{
    private readonly List<TOutput> _processedItems = new();
    private readonly CancellationTokenSource _cancellation = new();
    private IEnumerable<TWorkItem> _workItems = Array.Empty<TWorkItem>();
    private IReadOnlyList<TWorkItem> _items;
    private bool _isRunning;
    private bool _cancelHandled;

    /// <param name="abortOnFail">True ends the whole run at the first failed item; false skips to the next item.</param>
    protected DatabaseWorker(bool abortOnFail)
    {
        AbortOnFail = abortOnFail;
    }

    public event DatabaseWorkerStartedEventHandler Started;
    public event DatabaseWorkerItemStartedEventHandler ItemStarted;
    public event DatabaseWorkerItemCompleteEventHandler<TOutput> ItemComplete;
    public event Action<double> ItemProgressChanged;
    public event Action CancelStarted;
    public event Action CancelCompleted;
    public event Action<object, Exception> ItemFailed;
    public event DatabaseWorkerCompletedEventHandler<TOutput> Completed;
    public event DatabaseWorkerFailedEventHandler Failed;
    public event Action<string> NotifyError;
    public event Action Initialized;

    public bool AbortOnFail { get; }

    public bool IsInitialized { get; set; }

    /// <summary>
    /// The items to process; a deferred query is enumerated once, by <see cref="Initialize"/>.
    /// </summary>
    protected IEnumerable<TWorkItem> WorkItems
    {
        get => _items ?? _workItems;
        set
        {
            _workItems = value ?? Array.Empty<TWorkItem>();
            _items = null;
        }
    }

    /// <summary>
    /// The outputs of the items processed so far, in order (an item may have produced null).
    /// </summary>
    protected IReadOnlyList<TOutput> ProcessedItems => _processedItems;

    public int NumWorkItems => Items.Count;

    private IReadOnlyList<TWorkItem> Items => _items ??= _workItems.ToList();

    /// <summary>
    /// Takes the work items (subclasses that read them from a source set <see cref="WorkItems"/>
    /// first and then call this).
    /// </summary>
    public virtual void Initialize()
    {
        _items = _workItems.ToList();
        IsInitialized = true;
        Initialized?.Invoke();
    }

    public Task RunAsync()
    {
        if (!IsInitialized)
        {
            Initialize();
        }

        return Task.Run(RunItemsAsync);
    }

    public void Cancel()
    {
        if (_cancellation.IsCancellationRequested)
        {
            return;
        }

        CancelStarted?.Invoke();
        _cancellation.Cancel();

        // A running worker undoes its work when it reaches the next item; an idle one does it now.
        if (!_isRunning)
        {
            HandleCancel();
        }
    }

    /// <summary>
    /// Processes one item and returns what it produced.
    /// </summary>
    protected abstract Task<TOutput> ProcessWorkItemAsync(TWorkItem item);

    /// <summary>
    /// Undoes what the processed items (<see cref="ProcessedItems"/>) did, after a cancel.
    /// </summary>
    protected abstract void OnCancel();

    /// <summary>
    /// Reports the progress (0..1) of the item being processed.
    /// </summary>
    protected void UpdateItemProgress(double itemProgress) => ItemProgressChanged?.Invoke(itemProgress);

    /// <summary>
    /// Passes a message for the user to the listeners of <see cref="NotifyError"/>.
    /// </summary>
    protected void SendErrorNotification(string message) => NotifyError?.Invoke(message);

    private async Task RunItemsAsync()
    {
        _isRunning = true;
        try
        {
            var items = Items;
            var count = items.Count;
            Started?.Invoke(count, Progress(0, count));

            for (var i = 0; i < count; i++)
            {
                if (_cancellation.IsCancellationRequested)
                {
                    break;
                }

                ItemStarted?.Invoke(i, count, Progress(i, count));
                var item = items[i];
                TOutput output;
                try
                {
                    output = await ProcessWorkItemAsync(item).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Model.Warn(e, $"Database worker item {i + 1} of {count} failed");
                    ItemFailed?.Invoke(item, e);
                    if (AbortOnFail)
                    {
                        Failed?.Invoke(e);
                        return;
                    }

                    continue;
                }

                _processedItems.Add(output);
                ItemComplete?.Invoke(i + 1, count, output, Progress(i + 1, count));
            }

            if (_cancellation.IsCancellationRequested)
            {
                HandleCancel();
                return;
            }

            Completed?.Invoke(_processedItems.ToList(), Progress(count, count));
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Database worker failed");
            Failed?.Invoke(e);
        }
        finally
        {
            _isRunning = false;
        }
    }

    private void HandleCancel()
    {
        if (_cancelHandled)
        {
            return;
        }

        _cancelHandled = true;
        try
        {
            OnCancel();
        }
        catch (Exception e)
        {
            Log.Model.Error(e, "Undoing the cancelled database work failed");
            Failed?.Invoke(e);
        }

        CancelCompleted?.Invoke();
    }

    private static Ratio Progress(int done, int count) =>
        Ratio.FromDecimalFractions(count == 0 ? 1d : (double)done / count);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cancellation.Dispose();
        }
    }
}
