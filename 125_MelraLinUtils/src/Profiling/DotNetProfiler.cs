/*
 * Passes profiling calls on to every IDotNetProfiler in the shared Profilers bag. Span opens a
 * span on each profiler and returns one disposable that closes them all, optionally wrapped in a
 * session through Start and Stop. IsEnabled gates Span and Flag only, so Start and Stop always
 * reach the profilers.
 */
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;

namespace MelraLin.Utils.Profiling;

public static class DotNetProfiler
{
    public static ConcurrentBag<IDotNetProfiler> Profilers { get; } = new ConcurrentBag<IDotNetProfiler>();

    public static bool IsEnabled { get; set; } = true;

    public static IDisposable SpanByCallerName(
        [CallerMemberName] string? name = null,
        [CallerFilePath] string? filePath = null,
        [CallerLineNumber] int lineNumber = default
    )
    {
        return Span($"[{name} in {Path.GetFileName(filePath)}:{lineNumber}]");
    }

    public static IDisposable Span(string name, bool startSession = false)
    {
        if (!IsEnabled)
        {
            return Disposable.Empty;
        }

        if (startSession)
        {
            Start("Session: " + name);
        }

        // Iterates a snapshot array, so profilers added later get no part of this span. Null spans
        // are dropped before composing.
        var cds = new CompositeDisposable(
            Profilers.ToArray().Select(x => x.Span(name)).Where(v => v != null).ToList()!
        );
        // The spans are disposed first and the session is stopped after them, mirroring the start
        // order.
        return Disposable.Create(() =>
        {
            cds.Dispose();
            if (startSession)
            {
                Stop();
            }
        });
    }

    public static void Flag(string name)
    {
        if (!IsEnabled)
        {
            return;
        }

        foreach (var profiler in Profilers.ToArray())
        {
            profiler.Flag(name);
        }
    }

    public static void Start(string name)
    {
        foreach (var profiler in Profilers.ToArray())
        {
            profiler.Start(name);
        }
    }

    public static void Stop(bool discardResults = false)
    {
        foreach (var profiler in Profilers.ToArray())
        {
            profiler.Stop(discardResults);
        }
    }
}
