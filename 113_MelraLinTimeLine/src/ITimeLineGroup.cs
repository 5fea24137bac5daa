/*
 * A timeline that holds child timelines, each placed at an offset that can be set and read per
 * child, with a read-only observable view of the children and an event when they change.
 */
using System;
using System.Collections.ObjectModel;

namespace MelraLin.TimeLine
{
    public interface ITimeLineGroup : ITimeLine, IDisposable
    {
        ReadOnlyObservableCollection<ITimeLine> Children { get; }
        void Add(ITimeLine timeLine);
        TimeSpan GetTimeLineOffset(ITimeLine child);
        void Remove(ITimeLine timeLine);
        void SetTimeLineOffset(ITimeLine child, TimeSpan offset);
        event Action<ITimeLine>? ChildrenChanged;
    }
}
