/*
 * A timestamped sample; the generic form's WithTime returns its own type TSelf carrying a given
 * time.
 */
using System;

namespace MelraLin.MotionCatalyst.DomainModel.Types
{
    public interface ITimeSample
    {
        public TimeSpan Time { get; }
    }

    public interface ITimeSample<out TSelf> : ITimeSample
        where TSelf : ITimeSample
    {
        TSelf WithTime(TimeSpan t);
    }
}
