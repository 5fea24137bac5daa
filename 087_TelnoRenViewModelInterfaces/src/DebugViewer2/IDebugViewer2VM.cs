namespace TelnoRen.ViewModel.Interfaces.DebugViewer2;
/// <summary>
/// Debug Viewer for Version 2 of app.
/// </summary>
public interface IDebugViewer2VM
{
    /// <summary>
    /// Gives access to the export/import and capture stress tests.
    /// </summary>
    ITakeExportImportStressTestVM TakeExportImportStressTestVM { get; }
    ITakeCaptureStressTestVM TakeCaptureStressTestVM { get; }
}
