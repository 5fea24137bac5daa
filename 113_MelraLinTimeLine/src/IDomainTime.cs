/*
 * Pairs a time span with its time domain, comparable to spans.
 */
namespace MelraLin.TimeLine
{
    using System;

    public interface IDomainTime : IEquatable<IDomainTime>, IEquatable<TimeSpan>
    {
        TimeDomain Domain { get; set; }

        TimeSpan Time { get; set; }
    }
}
