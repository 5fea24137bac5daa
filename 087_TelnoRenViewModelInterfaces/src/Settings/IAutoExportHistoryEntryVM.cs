/*
 * Describes one auto-export history row as display strings plus a success flag; ErrorDetails is
 * the only nullable member.
 */
#nullable enable

namespace TelnoRen.ViewModel.Interfaces.Settings;

public interface IAutoExportHistoryEntryVM
{
    string TimestampText { get; }
    string OperationTypeText { get; }
    string FileName { get; }
    string StatusText { get; }
    bool Success { get; }
    string? ErrorDetails { get; }
    string TooltipText { get; }
}
