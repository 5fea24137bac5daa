/*
 * Groups the stress tests: four interval-based actions share IIntervalBasedStressTestingActionVM,
 * and there is one mixed capture and playback test. It is disposable.
 */
namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IStressTestingVM : IDisposable
{
    IIntervalBasedStressTestingActionVM IntervalTestingCapture { get; }
    IIntervalBasedStressTestingActionVM IntervalTestingCaptureChangeActivity { get; }
    IIntervalBasedStressTestingActionVM IntervalTestingPlaybackOpenTake { get; }

    IMixedCaptureAndPlaybackTestingVM MixedCaptureAndPlaybackTesting { get; }

    IIntervalBasedStressTestingActionVM ChangeDataBoxSelection { get; }
}
