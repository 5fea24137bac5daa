namespace TelnoRen.Model.Interfaces.Export.AutoExport;

public interface IAutoExportHistoryService
{
    /// <summary>
    /// Fired when a new history entry is added
    /// </summary>
    event Action<AutoExportHistoryEntry>? HistoryEntryAdded;

    /// <summary>
    /// Fired when history is cleared
    /// </summary>
    event Action? HistoryCleared;

    /// <summary>
    /// Records a completed operation in history
    /// </summary>
    AutoExportHistoryEntry RecordOperation(AutoExportOperationType operationType, string fileName, bool success, string? errorDetails = null);

    /// <summary>
    /// Gets history entries
    /// </summary>
    IReadOnlyList<AutoExportHistoryEntry> GetHistory(int maxEntries = 100);

    /// <summary>
    /// Clears all history
    /// </summary>
    int ClearHistory();
}
