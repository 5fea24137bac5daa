/*
 * A disposable stress action configured by a millisecond interval and an Enabled switch.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IIntervalBasedStressTestingActionVM : IDisposable
{
    int IntervalMilliseconds { get; set; }

    bool Enabled { get; set; }
}
