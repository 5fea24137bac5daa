#region

using System.Runtime.CompilerServices;
using MelraLin.Utils.Profiling;
using StackExchange.Profiling;

#endregion

namespace TelnoRen.Utilities.Profiling;

/// <summary>
///     Implements <see cref="IDotNetProfiler" /> backed by the MiniProfiler library (by StackOverflow).
///     <para>
///         MiniProfiler is a lightweight .NET profiling library with optional built-in database and
///         http profiling for simple live-profiling support. It just works, no extra steps needed.
///     </para>
///     <para>
///         See MiniProfiler here: https://github.com/MiniProfiler/dotnet
///     </para>
/// </summary>
/// <remarks>
///     <para>
///         Nested sessions are tracked per asynchronous flow through the use of the AsyncLocal construct.
///     </para>
/// </remarks>
public sealed class MiniProfilerWrapper : IDotNetProfiler
{
    public static string GetReport(MiniProfiler profiler) => profiler.RenderPlainText();

    public void Flag(string name)
    {
    }

    public IDisposable? Span(string name)
    {
        Session? session = _session.Value;
        // Returns null when no session is active, so callers must allow a null span.
        return session?.Profiler.Step(name);
    }

    public void Start(string name)
    {
        // Each Start pushes a new session on top of the current one for this async flow; a Start
        // inside an awaited call does not affect the caller's flow.
        _session.Value = new Session(MiniProfiler.StartNew(name), _session.Value);
    }

    public void Stop(bool discardResults = false)
    {
        Session? session = _session.Value;
        if (session == null)
            return;

        // The outer session is restored before Stop and the callback run, so a callback that
        // throws still leaves the session stack consistent.
        _session.Value = session.Outer;
        session.Profiler.Stop();
        // discardResults is not used; every stopped session is passed to the callback.
        _onSessionEnded?.Invoke(session.Profiler);
    }

    private readonly Action<MiniProfiler>? _onSessionEnded;
    private readonly AsyncLocal<Session?> _session = new();

    public MiniProfilerWrapper(Action<MiniProfiler>? onSessionEnded = null)
    {
        _onSessionEnded = onSessionEnded;
    }

    private sealed record Session(
        MiniProfiler Profiler,
        Session? Outer
    );
}
