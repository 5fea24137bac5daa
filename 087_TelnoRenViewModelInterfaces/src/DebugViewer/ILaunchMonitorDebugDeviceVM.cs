/*
 * Debug view of one device: read-only status strings, with Enabled given as text, and a read-only
 * stroke list with a writable selection. It is disposable.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ILaunchMonitorDebugDeviceVM : IDisposable
{
    string LiveFeed { get; }
    string Enabled { get; }
    string DeviceType { get; }
    string ParsedData { get; }
    ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM> StrokeData { get; }

    ILaunchMonitorDebugDataVM SelectedData { get; set; }
}
