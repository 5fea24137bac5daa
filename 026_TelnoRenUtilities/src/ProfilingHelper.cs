using System.Reactive.Disposables;
using System.Runtime.CompilerServices;
using MelraLin.Utils.Profiling;

namespace TelnoRen.Utilities;

/// <summary>
/// Times a block with a using statement: the returned handle is a span on every registered
/// profiler (DotNetProfiler) and ends it when disposed. With enabled false nothing is profiled.
/// </summary>
public static class ProfilingHelper
{
    public static IDisposable Create([CallerMemberName] string name = null, bool enabled = true)
    {
        return enabled ? DotNetProfiler.Span(name ?? string.Empty) : Disposable.Empty;
    }

    /// <summary>
    /// The span is named after the owner's type when an owner is given.
    /// </summary>
    public static IDisposable Create(object owner, string name, bool enabled = true)
    {
        return Create(owner == null ? name : owner.GetType().Name + "." + name, enabled);
    }
}
