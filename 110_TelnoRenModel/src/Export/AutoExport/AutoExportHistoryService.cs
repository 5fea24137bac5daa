/*
 * Keeps a newest-first list of auto-export operations, capped at 100 entries and guarded by one
 * lock. RecordOperation builds a timestamped entry and passes it to AddEntry. GetHistory returns a
 * copied snapshot and ClearHistory empties the list. Each change raises its event after the lock
 * is released.
 */
namespace TelnoRen.Model.Export.AutoExport;

using System;
using System.Collections.Generic;
using System.Linq;
using TelnoRen.Model.Interfaces.Export.AutoExport;

/// <summary>
/// Implementation of history service for auto-export operations.
/// Maintains an in-memory list of recent operations with bounded size.
/// </summary>
public sealed class AutoExportHistoryService : IAutoExportHistoryService
{
    private readonly object _lock = new();
    private readonly LinkedList<AutoExportHistoryEntry> _history = new();
    private const int MaxHistoryEntries = 100;

    /// <inheritdoc />
    public event Action<AutoExportHistoryEntry>? HistoryEntryAdded;

    /// <inheritdoc />
    public event Action? HistoryCleared;

    /// <summary>
    /// Initializes a new instance of the <see cref="AutoExportHistoryService"/> class.
    /// </summary>
    public AutoExportHistoryService()
    {
    }

    /// <inheritdoc />
    public AutoExportHistoryEntry RecordOperation(
        AutoExportOperationType operationType, 
        string? fileName, 
        bool success, 
        string? errorDetails = null)
    {
        var entry = new AutoExportHistoryEntry(
            DateTime.Now,
            operationType,
            fileName,
            success,
            errorDetails);

        AddEntry(entry);
        return entry;
    }

    /// <inheritdoc />
    public IReadOnlyList<AutoExportHistoryEntry> GetHistory(int maxEntries = 100)
    {
        lock (_lock)
        {
            // Larger requests are capped: a maxEntries of 500 yields at most 100, and zero or less
            // yields an empty list. ToList copies inside the lock, so callers never see later
            // changes.
            return _history.Take(Math.Min(maxEntries, MaxHistoryEntries)).ToList();
        }
    }

    /// <inheritdoc />
    public int ClearHistory()
    {
        int count;
        lock (_lock)
        {
            count = _history.Count;
            _history.Clear();
        }

        // Fires even when the list was already empty, in which case 0 is returned.
        HistoryCleared?.Invoke();
        return count;
    }

    private void AddEntry(AutoExportHistoryEntry entry)
    {
        lock (_lock)
        {
            _history.AddFirst(entry);
            
            // Trim if over limit
            while (_history.Count > MaxHistoryEntries)
            {
                // New entries go to the head, so the tail is the oldest entry; the 101st entry
                // pushes out the first one recorded.
                _history.RemoveLast();
            }
        }

        HistoryEntryAdded?.Invoke(entry);
    }
}
