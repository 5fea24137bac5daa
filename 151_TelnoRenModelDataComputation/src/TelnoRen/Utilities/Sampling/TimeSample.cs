using System;

namespace TelnoRen.Utilities.Sampling
{
    /// <summary>
    /// A data value and the time it was sampled at. A class, so sample types can derive from it
    /// (Vector3Sample, COGPathFrameSample). Lives here rather than in TelnoRen.Utilities so that
    /// parts importing TelnoRen.Utilities.Sampling together with MelraLin's TimeSample namespaces
    /// do not see two TimeSample types.
    /// </summary>
    public class TimeSample<T>
    {
        public TimeSample(TimeSpan time, T data)
        {
            Time = time;
            Data = data;
        }

        public TimeSpan Time { get; private set; }

        public T Data { get; private set; }

        public override string ToString()
        {
            return Time + ": " + Data;
        }
    }
}
