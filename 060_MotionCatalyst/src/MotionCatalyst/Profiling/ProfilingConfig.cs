/*
 * Registers a NanoProfilerWrapper in the shared DotNetProfiler list, routing each finished
 * session's report to the PerfProfile debug log instead of the console.
 */
using MotionCatalyst;
using EF.Diagnostics.Profiling.Timings;
using MelraLin.Utils.NetFx.Profiling;
using TelnoRen.Services.Logging;

namespace MotionCatalyst.Profiling;

internal static class ProfilingConfig
{
    internal static void SetupProfilers()
    {
        var nanoProfiler = new NanoProfilerWrapper( LogNanoProfilerSessionEnded );
        DotNetProfiler.Profilers.Add( nanoProfiler );
    }

    private static void LogNanoProfilerSessionEnded( ITimingSession session )
    {
        var report = NanoProfilerWrapper.GetReport( session );

        Log.PerfProfile.Debug( $"NanoProfiler session [{session.Name}] ended after [{session.DurationMilliseconds} ms]\n{report}" );                
    }
}
