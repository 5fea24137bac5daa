/*
 * Three writable DirectX debug toggles and a command to report live objects; the holder disposes
 * it.
 */
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IDirectXDebugViewVM : IDisposable
{
    bool EnableDxDebug { get; set; }
    bool EnableSharpDxLeakDetection { get; set; }
    bool EnableDxReportLiveObjects { get; set; }

    ICommand ReportLiveObject { get; }

}
