/*
 * Value-type pairing of a timestamp with a data item. Its Time can be replaced, and its Data can
 * be mapped to another type while the time is kept.
 */
using System.Diagnostics;

namespace MelraLin.MotionCatalyst.DomainModel.Types;

[DebuggerDisplay("{Time}: {Data}")]
public record struct TimeSample<TData>(TimeSpan Time, TData Data) : ITimeSample<TimeSample<TData>>
{
	public readonly TData Data = Data;
	public TimeSpan Time = Time;

	TimeSpan ITimeSample.Time => this.Time;
	public static TimeSample<TData> Default => new(default, default!);
	/// <summary>
	/// Also true for a real sample at time zero whose data equals default(TData), since only the
	/// values are compared.
	/// </summary>
	public bool IsDefault => Equals(Default);

	public TimeSample<TData> WithTime(TimeSpan t)
	{
		// Copies the struct, so the original sample keeps its time.
		var r = this;
		r.Time = t;
		return r;
	}

	public TimeSample<TT> TransformData<TT>(TT data) =>
		new(this.Time, data);

	public TimeSample<TT> TransformData<TT>(Func<TData, TT> func) =>
		new(this.Time, func(this.Data));
}
