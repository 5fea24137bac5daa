namespace MelraLin.Utils.Profiling;

/// <summary>
/// One profiler behind DotNetProfiler: sessions are started and stopped, spans measure the time
/// until they are disposed, flags mark a moment.
/// </summary>
public interface IDotNetProfiler
{
    void Flag(string name);

    /// <summary>
    /// May return null when the profiler has no session running.
    /// </summary>
    IDisposable? Span(string name);

    void Start(string name);

    void Stop(bool discardResults = false);
}
