/*
 * Adds a MiniProfiler-based wrapper to the shared DotNetProfiler list, so each finished profiling
 * session is written to the performance debug log with its name, duration and report.
 */
using MelraLin.Utils.Profiling;
using MotionCatalyst.Logging;
using TelnoRen.Utilities.Profiling;

namespace MelraLin.App;

internal static class ProfilingConfig
{
    internal static void SetupProfilers()
    {
        var miniProfilerWrapper = new MiniProfilerWrapper(LogProfilerSessionEnded);
        DotNetProfiler.Profilers.Add(miniProfilerWrapper);
    }

    private static void LogProfilerSessionEnded(StackExchange.Profiling.MiniProfiler miniProfiler)
    {
        var report = MiniProfilerWrapper.GetReport(miniProfiler);
        Log.PerfProfile.Debug($"NanoProfiler session [{miniProfiler.Name}] ended after [{miniProfiler.DurationMilliseconds} ms]\n{report}");
    }
}
