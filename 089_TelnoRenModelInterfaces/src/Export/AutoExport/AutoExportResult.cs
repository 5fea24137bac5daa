namespace TelnoRen.Model.Interfaces.Export.AutoExport;

/// <summary>
/// Result of an auto-export attempt.
/// </summary>
public enum AutoExportResult
{
    /// <summary>
    /// Export completed successfully
    /// </summary>
    Completed,

    /// <summary>
    /// No export folder configured - UI should show folder context menu
    /// </summary>
    NoExportFolderConfigured
}
