/*
 * Debug view model that holds two stress tests, one exporting and importing takes and one
 * capturing takes. The constructor passes each test the services it needs; the export/import test
 * gets the multi-view's QuickStart rather than the whole multi-view.
 */
using System;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer2;

namespace TelnoRen.ViewModel.Windows.DebugViewer2;

public sealed class DebugViewer2VM : IDebugViewer2VM, IDisposable
{
    private readonly TakeExportImportStressTestVM _takeExportImportStressTestVM;
    private readonly TakeCaptureStressTestVM _takeCaptureStressTestVM;

    public ITakeExportImportStressTestVM TakeExportImportStressTestVM => _takeExportImportStressTestVM;

    public ITakeCaptureStressTestVM TakeCaptureStressTestVM => _takeCaptureStressTestVM;

    public DebugViewer2VM(IActiveStudentService activeStudentService, IStackVM stack, IMultiViewVM multiView, 
        ICaptureModel captureModel, IAnalysisCaptureVM analysisCaptureVM, IActiveCaptureModel activeCaptureModel,
        IWorkModel workModel)
    {
        _takeExportImportStressTestVM = new TakeExportImportStressTestVM(activeStudentService, stack, 
            multiView.QuickStart);
        
        _takeCaptureStressTestVM = new TakeCaptureStressTestVM(captureModel, activeCaptureModel, stack,
            analysisCaptureVM, workModel);
    }
    
    public void Dispose()
    {
        // Both tests are created and owned here, so disposing this view model disposes them, in
        // the order they were created.
        _takeExportImportStressTestVM.Dispose();
        _takeCaptureStressTestVM.Dispose();
    }
}
