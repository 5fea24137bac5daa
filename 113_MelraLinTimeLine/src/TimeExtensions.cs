/*
 * Extension methods convert time values between timeline domains: root time into a nested
 * timeline's own time, and self time into parent time. The overloads taking a group and a timeline
 * first get the path from that group to the timeline. They then pass the path and both clamp
 * settings to the shared nested-timeline calculation, naming the target domain, and rewrap the
 * resulting time as a typed value.
 */
using System;
using System.Collections.Generic;

namespace MelraLin.TimeLine
{
    public static class RootTimeExtensions
    {
        public static IDomainTime ToSelfTime(this RootTime time, ITimeLineGroup root, ITimeLine self, Clamp clampLocal = Clamp.None, Clamp clampGlobal = Clamp.None)
        {
            // The path is resolved from the given root group, so the same timeline can yield
            // different results under different groups.
            var path = root.GetPathTo(self);
            return time.ToSelfTime(path, clampLocal, clampGlobal);
        }

        public static IDomainTime ToSelfTime(this RootTime time, IEnumerable<ITimeLine> pathBetween, Clamp clampLocal = Clamp.None, Clamp clampGlobal = Clamp.None)
        {
            return TimeLineCalculations.CalculatePositionForNestedTimeline(pathBetween, TimeDomain.RelativeToSelf, time, clampLocal, clampGlobal).Time.AsSelfTime();
        }
    }

    public static class ParentTimeExtensions
    {
        public static ParentTime ToParentTime(this SelfTime time, ITimeLine self, ITimeLineGroup root, Clamp clampLocal = Clamp.None, Clamp clampGlobal = Clamp.None)
        {
            var path = root.GetPathTo(self);
            return time.ToParentTime(path, clampLocal, clampGlobal);
        }

        public static ParentTime ToParentTime(this SelfTime time, IEnumerable<ITimeLine> pathBetween, Clamp clampLocal = Clamp.None, Clamp clampGlobal = Clamp.None)
        {
            return TimeLineCalculations.CalculatePositionForNestedTimeline(pathBetween, TimeDomain.RelativeToParent, time, clampLocal, clampGlobal).Time.AsParentTime();
        }
    }

    public static class DomainTimeExtensions
    {
        public static RootTime AsRootTime(this IDomainTime time)
        {
            // Any other domain tag is rejected with an ArgumentException that has no message.
            if(time.Domain != TimeDomain.RelatieToRoot)
            {
                throw new ArgumentException();
            }

            return new RootTime() { Time = time.Time };
        }

        public static SelfTime AsSelfTime(this IDomainTime time)
        {
            // Root-domain values are accepted here too, and their Time is copied unchanged.
            if (time.Domain != TimeDomain.RelatieToRoot && time.Domain != TimeDomain.RelativeToSelf)
            {
                throw new ArgumentException();
            }

            return new SelfTime() { Time = time.Time };
        }
    }
}
