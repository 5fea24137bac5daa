// Stand-in for NanoProfiler (EF.Diagnostics.Profiling): a profiling session per async flow, with
// nested steps timed until they are disposed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using EF.Diagnostics.Profiling.Storages;
using EF.Diagnostics.Profiling.Timings;

namespace EF.Diagnostics.Profiling
{
    /// <summary>Keeps the last Capacity items added; older ones drop out.</summary>
    public class CircularBuffer<T>
    {
        readonly Queue<T> _items = new Queue<T>();
        readonly object _sync = new object();

        public int Capacity { get; }

        public CircularBuffer(int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            Capacity = capacity;
        }

        public void Add(T item)
        {
            lock (_sync)
            {
                _items.Enqueue(item);
                while (_items.Count > Capacity)
                    _items.Dequeue();
            }
        }

        public T[] ToArray()
        {
            lock (_sync) return _items.ToArray();
        }
    }

    public sealed class ProfilingSession
    {
        static readonly AsyncLocal<ProfilingSession> CurrentSession = new AsyncLocal<ProfilingSession>();

        public static CircularBuffer<ITimingSession> CircularBuffer { get; set; }
        public static IProfilingStorage ProfilingStorage { get; set; }

        /// <summary>The session started in this async flow, or null.</summary>
        public static ProfilingSession Current => CurrentSession.Value;

        readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        readonly AsyncLocal<Timing> _currentStep = new AsyncLocal<Timing>();

        public TimingSession TimingSession { get; }

        ProfilingSession(string name)
        {
            TimingSession = new TimingSession(name);
        }

        public static void Start(string name)
        {
            CurrentSession.Value = new ProfilingSession(name);
        }

        /// <summary>Ends the current session and hands it to the buffer and the storage.</summary>
        public static void Stop()
        {
            var session = CurrentSession.Value;
            if (session == null)
                return;
            CurrentSession.Value = null;
            session.TimingSession.DurationMilliseconds = session._stopwatch.ElapsedMilliseconds;
            CircularBuffer?.Add(session.TimingSession);
            ProfilingStorage?.SaveSession(session.TimingSession);
        }

        /// <summary>Starts a step inside the innermost open step; it ends when disposed.</summary>
        public IDisposable Step(string name)
        {
            var parent = _currentStep.Value;
            var timing = new Timing(name, parent?.Id ?? TimingSession.Id);
            TimingSession.Add(timing);
            _currentStep.Value = timing;
            return new StepScope(this, timing, parent, _stopwatch.ElapsedMilliseconds);
        }

        sealed class StepScope : IDisposable
        {
            readonly ProfilingSession _session;
            readonly Timing _timing;
            readonly Timing _parent;
            readonly long _startedMs;
            bool _disposed;

            public StepScope(ProfilingSession session, Timing timing, Timing parent, long startedMs)
            {
                _session = session;
                _timing = timing;
                _parent = parent;
                _startedMs = startedMs;
            }

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                _timing.DurationMilliseconds = _session._stopwatch.ElapsedMilliseconds - _startedMs;
                _session._currentStep.Value = _parent;
            }
        }
    }
}
