/*
 * Presents the stress-testing settings with capture stress testing off and its interval at 10 ms;
 * the five interval and mixed testing child view models are settable and start unassigned.
 */
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class StressTestingDesignVM : IStressTestingVM
{
    public StressTestingDesignVM()
    {
        // The only value set in the constructor; every other member starts at its default.
        CaptureStressTestingIntervalMilliseconds = 10;
    }

    public int CaptureStressTestingIntervalMilliseconds { get; set; }
    public bool CaptureStressTestingEnabled { get; set; }

    public void Dispose()
    {
    }

    public IIntervalBasedStressTestingActionVM IntervalTestingCapture { get; set; }
    public IIntervalBasedStressTestingActionVM IntervalTestingCaptureChangeActivity { get; set; }
    public IIntervalBasedStressTestingActionVM IntervalTestingPlaybackOpenTake { get; set; }
    public IMixedCaptureAndPlaybackTestingVM MixedCaptureAndPlaybackTesting { get; set; }
    public IIntervalBasedStressTestingActionVM ChangeDataBoxSelection { get; set; }
}
