using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace MelraLin.Utils.Types
{
    /// <summary>
    /// Represents a data sample with an associated time offset.
    /// </summary>
    /// <typeparam name="TData">The type of the data sample</typeparam>
    [DebuggerDisplay("{" + nameof(Time) + "}: {" + nameof(Data) + "}")]
    public readonly struct TimeSample<TData> : ITimeSample<TimeSample<TData>>, IEquatable<TimeSample<TData>>
    {
        /// <summary>
        /// The time in epoch ticks relative to an arbitrary start time
        /// </summary>
        public TimeSpan Time { get; }

        /// <summary>
        /// The data sample which correlates to the timestamp
        /// </summary>
        public TData Data { get; }

        public static TimeSample<TData> Default => new TimeSample<TData>(default, default);

        /// <summary>
        /// A sample whose time is zero and whose data equals default(TData) counts as default, so a
        /// real sample at time zero with default data cannot be told apart from a missing one.
        /// </summary>
        public bool IsDefault => Equals(Default);

        public TimeSample(TimeSpan time, TData data)
        {
            Time = time;
            Data = data;
        }

        /// <summary>
        /// Cast to a <see cref="TimeSample{TU}"/> passing the input through a transformation function
        /// </summary>
        /// <param name="func">The transformation function</param>
        /// <typeparam name="TT">The type of the data in the new struct</typeparam>
        public TimeSample<TT> TransformData<TT>(Func<TData, TT> func) => new(Time, func(Data));

        /// <summary>
        /// The given value replaces the data outright, while the time is kept.
        /// </summary>
        public TimeSample<TT> TransformData<TT>(TT data) => new(Time, data);

        public TimeSample<TData> WithTime(TimeSpan t) => new(t, Data);


        /// <summary>
        /// Data and time must both match. Data is compared with the default equality comparer of
        /// TData, so reference types without overridden equality compare by identity.
        /// </summary>
        public bool Equals(TimeSample<TData> other) => EqualityComparer<TData>.Default.Equals(Data, other.Data) && Time.Equals(other.Time);

        public override bool Equals(object? obj) => obj is TimeSample<TData> sample && Equals(sample);

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR keeps equal data and time hash codes from
                // cancelling each other out. Wraparound is allowed here.
                return (EqualityComparer<TData>.Default.GetHashCode(Data) * 397) ^ Time.GetHashCode();
            }
        }
    }
}
