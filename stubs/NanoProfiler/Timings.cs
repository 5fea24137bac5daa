// Stand-in for NanoProfiler (EF.Diagnostics.Profiling): the timing records of a profiling session.
using System;
using System.Collections.Generic;

namespace EF.Diagnostics.Profiling.Timings
{
    /// <summary>One measured step: its id, the id of the step (or session) it ran in, its length.</summary>
    public interface ITiming
    {
        Guid Id { get; }
        Guid? ParentId { get; }
        string Name { get; }
        DateTime Started { get; }
        long DurationMilliseconds { get; }
        IDictionary<string, string> Data { get; set; }
    }

    /// <summary>A whole profiling session; it is the root timing of its steps.</summary>
    public interface ITimingSession : ITiming
    {
        IEnumerable<ITiming> Timings { get; }
    }

    public class Timing : ITiming
    {
        public Guid Id { get; } = Guid.NewGuid();
        public Guid? ParentId { get; }
        public string Name { get; }
        public DateTime Started { get; } = DateTime.UtcNow;
        public long DurationMilliseconds { get; internal set; }
        public IDictionary<string, string> Data { get; set; }

        public Timing(string name, Guid? parentId)
        {
            Name = name;
            ParentId = parentId;
        }
    }

    public class TimingSession : Timing, ITimingSession
    {
        readonly List<ITiming> _timings = new List<ITiming>();
        readonly object _sync = new object();

        public TimingSession(string name) : base(name, null)
        {
        }

        public IEnumerable<ITiming> Timings
        {
            get { lock (_sync) return _timings.ToArray(); }
        }

        internal void Add(ITiming timing)
        {
            lock (_sync) _timings.Add(timing);
        }
    }
}
