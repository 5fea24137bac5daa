/*
 * Design-time interval view model whose times and difference text are left at their defaults, with
 * a Dispose that does nothing.
 */
using ReactiveUI;

using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class CaptureSourceIntervalDesignVM : ReactiveObject, ICaptureModelSourceIntervalVM
{
    public TimeSpan CurrentDataIntervalEnd { get; private set; }

    public TimeSpan CurrentDataIntervalDuration { get; private set; }

    public TimeSpan CurrentDataIntervalStart { get; private set; }

    public string NowEndDiff { get; private set; }

    public void Dispose()
    {
    }
}
