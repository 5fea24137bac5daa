using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using MotionCatalyst.Logging;

namespace MelraLin.App;

/// <summary>
/// Records faults raised inside the UI Automation tree (automation peers queried by screen readers,
/// touch and test tools). WPF swallows most of them, so they are logged here, once per fault kind
/// and place, to explain later UI faults. Recording stops on Dispose.
/// </summary>
public sealed class AutomationTreeFaultRecorder : IDisposable
{
    private readonly ConcurrentDictionary<string, int> _seenFaults = new(StringComparer.Ordinal);
    private bool _isDisposed;

    private AutomationTreeFaultRecorder()
    {
    }

    public static AutomationTreeFaultRecorder Start()
    {
        var recorder = new AutomationTreeFaultRecorder();
        AppDomain.CurrentDomain.FirstChanceException += recorder.OnFirstChanceException;
        return recorder;
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;

        AppDomain.CurrentDomain.FirstChanceException -= OnFirstChanceException;
        _isDisposed = true;
    }

    private void OnFirstChanceException(object? sender, FirstChanceExceptionEventArgs e)
    {
        var exception = e.Exception;
        var stackTrace = exception.StackTrace;
        // Only faults thrown while the automation tree (System.Windows.Automation and its peers) is
        // walked are recorded.
        var isAutomationFault = exception.GetType().Namespace?.StartsWith("System.Windows.Automation", StringComparison.Ordinal) == true
                                || (stackTrace != null && stackTrace.Contains("System.Windows.Automation", StringComparison.Ordinal));
        if (!isAutomationFault)
            return;

        // One log entry per fault kind and throwing method; repeats are counted, not logged.
        var key = exception.GetType().FullName + "@" + exception.TargetSite;
        if (_seenFaults.AddOrUpdate(key, 1, (_, count) => count + 1) == 1)
        {
            Log.App.Warn(exception, "Fault in the UI Automation tree.");
        }
    }
}
