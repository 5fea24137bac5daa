/*
 * Registers a MiniProfiler wrapper with the shared profiler list, so that every profiling session
 * it reports as ended is logged at debug level with its name, duration and report.
 */
namespace MotionCatalyst
{
   using MelraLin.Utils.NetFx.Profiling;
   using MotionCatalyst.Logging;
   using StackExchange.Profiling;
   using TelnoRen.Utilities.Profiling;

   internal static class ProfilingConfig 
   {
      internal static void SetupProfilers()
      {
         var minipro = new MiniProfilerWrapper( LogProfilerSessionEnded );
         DotNetProfiler.Profilers.Add(minipro);
      }

      static void LogProfilerSessionEnded( MiniProfiler miniProfiler )
      {
         var report = MiniProfilerWrapper.GetReport( miniProfiler );
         // The duration is in milliseconds, and the full report text follows on a new line.
         Log.PerfProfile.Debug( $"NanoProfiler session [{miniProfiler.Name}] ended after [{miniProfiler.DurationMilliseconds} ms]\n{report}" );
      }
   }
}
