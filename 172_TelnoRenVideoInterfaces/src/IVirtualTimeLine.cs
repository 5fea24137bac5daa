/*
 * A shared timeline with its own duration, a settable position and a Tick event carrying a
 * TimeSpan. Integer-id lookups give each member timeline's start, stop, full position, duration,
 * offset and position.
 */
using System;

namespace TelnoRen.Video.Interfaces
{
    public interface IVirtualTimeLine
    {
        event Action<TimeSpan> Tick;

        TimeSpan Duration { get; }

        TimeSpan Position { get; set; }

        TimeSpan GetFullStartPositionForTimeLine(int id);
                
        TimeSpan GetFullPositionForTimeLine(int id);

        TimeSpan GetFullStopPositionForTimeLine(int id);

        TimeSpan GetDurationOfTimeLine(int id);

        /// <summary>
        /// The parameter here is named i, while the other lookups name the same kind of timeline
        /// key id.
        /// </summary>
        TimeSpan GetPositionForTimeLine(int i);

        TimeSpan GetOffsetOfTimeLine(int id);
    }
}
