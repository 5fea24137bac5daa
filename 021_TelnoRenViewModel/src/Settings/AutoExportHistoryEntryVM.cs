/*
 * Turns one auto-export history entry into fixed display text: a formatted timestamp, an operation
 * label, a status word and a multi-line tooltip. Every value is computed once in the constructor.
 * The tooltip reuses the same label mapping and timestamp format, and it adds an error line only
 * for failed entries.
 */
using TelnoRen.Model.Interfaces.Export.AutoExport;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings;

public sealed class AutoExportHistoryEntryVM : IAutoExportHistoryEntryVM
{
    public AutoExportHistoryEntryVM(AutoExportHistoryEntry entry)
    {
        TimestampText = entry.Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
        OperationTypeText = GetOperationTypeText(entry.OperationType);
        FileName = entry.FileName;
        StatusText = entry.Success ? "Success" : "Failed";
        Success = entry.Success;
        ErrorDetails = entry.ErrorDetails;
        TooltipText = BuildTooltipText(entry);
    }

    public string TimestampText { get; }
    public string OperationTypeText { get; }
    public string FileName { get; }
    public string StatusText { get; }
    public bool Success { get; }
    public string? ErrorDetails { get; }
    public string TooltipText { get; }

    /// <summary>
    /// Any operation value not matched by the three known cases is shown as "Unknown" rather than
    /// throwing.
    /// </summary>
    private static string GetOperationTypeText(AutoExportOperationType operationType) =>
        operationType switch
        {
            AutoExportOperationType.ExportTake => "Export Take",
            AutoExportOperationType.ExportRawData => "Export Raw Data",
            AutoExportOperationType.ImportTake => "Import",
            _ => "Unknown"
        };

    private static string BuildTooltipText(AutoExportHistoryEntry entry)
    {
        var tooltip = $"{GetOperationTypeText(entry.OperationType)}: {entry.FileName}\n" +
                      $"Time: {entry.Timestamp:yyyy-MM-dd HH:mm:ss}\n" +
                      $"Status: {(entry.Success ? "Success" : "Failed")}";

        // A successful entry never gets an error line, even if ErrorDetails is set. A failed entry
        // with null or empty details keeps just the three base lines.
        if (!entry.Success && !string.IsNullOrEmpty(entry.ErrorDetails))
        {
            tooltip += $"\nError: {entry.ErrorDetails}";
        }

        return tooltip;
    }
}
