using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class DirectXDebugViewDesignVM : ReactiveObject, IDirectXDebugViewVM
{
    public void Dispose()
    {
    }

    public bool EnableDxDebug { get; set; }

    public bool EnableSharpDxLeakDetection { get; set; }

    public bool EnableDxReportLiveObjects { get; set; }

    public ICommand ReportLiveObject { get; set; }
}
