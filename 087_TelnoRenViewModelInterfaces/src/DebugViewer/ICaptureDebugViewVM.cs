/*
 * Lists capture sources read-only, and exposes a writable clock both as a TimeSpan and as a
 * writable tick count.
 */
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ICaptureDebugViewVM : IDisposable
{
    ReadOnlyObservableCollection<ICaptureSourceDebugViewVM> CaptureSources { get; }
    TimeSpan ClockValue { get; set; }
    long ClockValueTicks { get; set; }
    bool EnableAutoUpdateClock { get; set; }
}
