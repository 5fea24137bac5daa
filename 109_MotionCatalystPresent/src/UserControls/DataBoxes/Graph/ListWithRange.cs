/*
 * A read-only view of the half-open slice [Start, End) of a list. The range is checked once when
 * it is built, so Count, First and Last need no further checks. Start and End may each equal
 * list.Count, which gives an empty slice; First and Last then index out of range, so callers check
 * Count first, as GetPathGeometry does.
 */
using System;
using System.Collections.Generic;

namespace MotionCatalyst.Present.UserControls.DataBoxes.Graph
{
    internal readonly struct ListWithRange<T>
    {
        public readonly IReadOnlyList<T> List;
        public readonly int Start;
        public readonly int End;
        public readonly int Count;

        public ListWithRange(IReadOnlyList<T> list, int start, int end)
        {
            if (start < 0)
            {
                throw new ArgumentException("Start must be > 0", nameof(start));
            }
            if (end < 0)
            {
                throw new ArgumentException("End must be > 0", nameof(end));
            }
            if (start > list.Count)
            {
                throw new ArgumentException("Start must be < list.Count", nameof(start));
            }
            if (end > list.Count)
            {
                throw new ArgumentException("End must be < list.Count", nameof(end));
            }
            if (end < start)
            {
                throw new ArgumentException("End must be >= Start", nameof(end));
            }

            List = list;
            Start = start;
            End = end;
            Count = End - Start;
        }

        public T First => List[Start];

        public T Last => List[End - 1];
    }
}
