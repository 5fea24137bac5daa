/*
 * Immutable record of one auto-export attempt: its time, operation, file name, success flag and
 * optional error text.
 */
using TelnoRen.Model.Interfaces.Analysis.Bookmarks;
using UnitsNet;

namespace TelnoRen.Model.Interfaces.Export.AutoExport;

public sealed record AutoExportHistoryEntry(
    DateTime Timestamp,
    AutoExportOperationType OperationType,
    string FileName,
    bool Success,
    string? ErrorDetails = null);
