/*
 * Builds both stress-test child view models once per instance, so repeated reads return the same
 * export/import and capture objects.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer2;

namespace TelnoRen.ViewModel.Design.DebugViewer2;

public class DebugViewer2DesignVM : IDebugViewer2VM
{
    public ITakeExportImportStressTestVM TakeExportImportStressTestVM { get; } = new TakeExportImportStressTestDesignVM();
    public ITakeCaptureStressTestVM TakeCaptureStressTestVM { get; } = new TakeCaptureStressTestDesignVM();
}
