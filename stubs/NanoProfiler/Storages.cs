// Stand-in for NanoProfiler (EF.Diagnostics.Profiling): where finished sessions go.
using EF.Diagnostics.Profiling.Timings;

namespace EF.Diagnostics.Profiling.Storages
{
    public interface IProfilingStorage
    {
        void SaveSession(ITimingSession session);
    }
}
