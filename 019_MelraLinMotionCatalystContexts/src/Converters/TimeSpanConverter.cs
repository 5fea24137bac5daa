/*
 * Stores TimeSpan values as 64-bit tick counts and reads them back. A stored count of zero becomes
 * TimeSpan.Zero, and a negative count is clamped to zero, so -5 reads back as TimeSpan.Zero.
 */
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace MelraLin.MotionCatalyst.Contexts.Converters;

public sealed class TimeSpanConverter : ValueConverter<TimeSpan, long>
{
    public TimeSpanConverter()
        : base(
            timeSpan => timeSpan.Ticks,
            ticks => ticks == 0
                ? TimeSpan.Zero
                : TimeSpan.FromTicks(Math.Max(0, Math.Min(ticks, TimeSpan.MaxValue.Ticks)))
            )
    { }
}

/// <summary>
/// The nullable form writes null as null. On read, a zero count gives TimeSpan.Zero and a negative
/// count is clamped to zero, as in the non-nullable converter.
/// </summary>
public sealed class NullableTimeSpanConverter : ValueConverter<TimeSpan?, long?>
{
    public NullableTimeSpanConverter()
        : base(
            timeSpan => timeSpan == null ? null : timeSpan.Value.Ticks,
            ticks => ticks == null || ticks == 0
                ? TimeSpan.Zero
                : TimeSpan.FromTicks(Math.Max(0, Math.Min(ticks.Value, TimeSpan.MaxValue.Ticks)))
            )
    { }
}
