/*
 * Exposes the shared profiling API under a desktop namespace by forwarding each property and call
 * unchanged, so behaviour and state stay in the forwarded-to class.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using MelraLin.Utils.Profiling;

namespace MelraLin.Utils.NetFx.Profiling
{
    /// <summary>
    /// The profiling entry point under its desktop namespace: every member hands on to
    /// <see cref="MelraLin.Utils.Profiling.DotNetProfiler"/>, so both share one set of profilers.
    /// </summary>
    public static class DotNetProfiler
    {
        /// <summary>
        /// Returns that class's bag itself, so profilers added through either class are seen by
        /// both.
        /// </summary>
        public static ConcurrentBag<IDotNetProfiler> Profilers => MelraLin.Utils.Profiling.DotNetProfiler.Profilers;

        public static bool IsEnabled
        {
            get => MelraLin.Utils.Profiling.DotNetProfiler.IsEnabled;
            set => MelraLin.Utils.Profiling.DotNetProfiler.IsEnabled = value;
        }

        /// <summary>
        /// Caller-info values are filled in where this wrapper is called, so passing them on
        /// explicitly keeps the real caller's member, file and line instead of this wrapper's.
        /// </summary>
        public static IDisposable SpanByCallerName(
            [CallerMemberName] string name = null,
            [CallerFilePath] string filePath = null,
            [CallerLineNumber] int lineNumber = default)
            => MelraLin.Utils.Profiling.DotNetProfiler.SpanByCallerName(name, filePath, lineNumber);

        public static IDisposable Span(string name, bool startSession = false)
            => MelraLin.Utils.Profiling.DotNetProfiler.Span(name, startSession);

        public static void Flag(string name) => MelraLin.Utils.Profiling.DotNetProfiler.Flag(name);

        public static void Start(string name) => MelraLin.Utils.Profiling.DotNetProfiler.Start(name);

        public static void Stop(bool discardResults = false) => MelraLin.Utils.Profiling.DotNetProfiler.Stop(discardResults);
    }
}
