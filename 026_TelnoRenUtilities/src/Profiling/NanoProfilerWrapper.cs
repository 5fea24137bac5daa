/*
 * Adapts NanoProfiler to the IDotNetProfiler interface: Start opens or reuses the current
 * profiling session, Span opens a timed step in it, and Stop ends it. Ended sessions go to an
 * in-memory storage that passes each one to a callback, which by default prints a text report to
 * the console. GetReport lays out a session's timings as an indented tree. It walks parent links
 * from the session root and tags each timing with its depth.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EF.Diagnostics.Profiling;
using EF.Diagnostics.Profiling.Storages;
using EF.Diagnostics.Profiling.Timings;
using MelraLin.Utils.Profiling;
using JetBrains.Annotations;

namespace TelnoRen.Utilities.Profiling
{
    /// <summary>
    /// A NanoProfiler wrapper for our IDotNetProfiler interface.
    /// </summary>
    public class NanoProfilerWrapper : IDotNetProfiler
    {
        private ProfilingSession _session;
        public NanoProfilerWrapper(Action<ITimingSession> onSessionEnded = null)
        {
            // These are static NanoProfiler settings, so each new wrapper replaces the buffer and
            // storage for the whole process; the buffer keeps up to 200 sessions.
            ProfilingSession.CircularBuffer = new CircularBuffer<ITimingSession>(200);
            ProfilingSession.ProfilingStorage = new NanoProfilerStorageInMemory(onSessionEnded ?? OnNanoProfilerSessionEnded);
        }
        public static string GetReport(ITimingSession timingSession)
        {
            var durationMs = timingSession.DurationMilliseconds;
            StringBuilder reportBuilder = new StringBuilder();
            reportBuilder.AppendLine($"Profiling session: [{timingSession.Name}], {durationMs} ms total)");

            var postOrderTimings = TraverseTimingsPreOrder(timingSession, timingSession.Timings.ToList());
            foreach (var timing in postOrderTimings)
            {
                // Depth was stored by the traversal above. The root session is depth 0 and gets no
                // '>' marks, a step under it gets ">", and that step's child gets ">>".
                var depth = GetDepth(timing);
                var indent = new string('>', depth);
                reportBuilder.AppendLine($"{indent} {timing.Name} = {timing.DurationMilliseconds} ms");
            }

            reportBuilder.AppendLine();
            return reportBuilder.ToString();
        }

        public void Flag(string name)
        {
            // nothing to do here.
        }

        public IDisposable Span([NotNull] string name)
        {
            // Requires a current session, so Start must be called first.
            return ProfilingSession.Current.Step(name);
        }

        public void Start(string name)
        {
            // An existing current session is reused rather than replaced, so nested Start calls
            // share one session.
            var newSession = ProfilingSession.Current;
            if (newSession is null)
            {
                ProfilingSession.Start(name);
                newSession = ProfilingSession.Current;
            }

            _session = newSession;
        }

        public void Stop(bool discardResults = false)
        {
            ProfilingSession.Stop();
            _session = null!;
        }

        private static int GetDepth(ITiming timing)
        {
            return int.Parse(timing.Data["depth"]);
        }

        private static void OnNanoProfilerSessionEnded(ITimingSession session)
        {
            var sessionReport = GetReport(session);
            Console.WriteLine($"NanoProfiler session [{session.Name}] ended after [{session.DurationMilliseconds} ms]\n{sessionReport}");
        }

        private static void SetDepth(ITiming timing, int depth)
        {
            if (timing.Data is null)
            {
                timing.Data = new ConcurrentDictionary<string, string>();
            }

            timing.Data["depth"] = depth.ToString();
        }

        /// <summary>
        /// Emits the parent, then each child's subtree in list order, recording depth along the
        /// way. Every level scans the whole list for children, so n timings cost about n²
        /// comparisons.
        /// </summary>
        private static IEnumerable<ITiming> TraverseTimingsPreOrder(ITiming parent, IList<ITiming> allTimings, int depth = 0)
        {
            SetDepth(parent, depth);
            return allTimings.Where(x => x.ParentId == parent.Id)
                .SelectMany(child => TraverseTimingsPreOrder(child, allTimings, depth + 1))
                .Prepend(parent);
        }

        private class NanoProfilerStorageInMemory : IProfilingStorage
        {
            private readonly Action<ITimingSession> _onReport;
            public NanoProfilerStorageInMemory(Action<ITimingSession> onReport)
            {
                _onReport = onReport;
            }

            public void SaveSession(ITimingSession session)
            {
                _onReport?.Invoke(session);
            }
        }
    }
}
