/*
 * Caches, for each observer in a live list, the path of time lines from a root to that observer's
 * time line. Entries are built as observers enter the list, and each one recomputes its path when
 * the root group reports changed children or Update is called. GetPath serves a cached path when
 * an observer watches the requested time line and otherwise computes one directly, with a single
 * lock guarding reads and recomputation.
 */
namespace MelraLin.TimeLine
{
    using System;
    using System.Collections.Generic;
    using DynamicData;
    using MelraLin.Utils.Attributes;

    [ObsoleteWarning("Use new TimeLineTreePathCache2")]
    public sealed class TimeLineTreePathCache : IDisposable
    {
        private readonly IObservableList<TimeLineTreePath> _pathsFromRoot;

        private readonly ITimeLineGroup _rootAsGroup;

        private readonly object _syncRoot = new object();

        private bool _isDisposed;

        public TimeLineTreePathCache(ITimeLine rootNode, IObservableList<ITimeLineStateObserver> timeLineStateObservers)
        {
            Root = rootNode;

            // Only a root that is a group can announce child changes, so paths under other roots
            // are never recomputed after construction.
            _rootAsGroup = Root as ITimeLineGroup;
            if (_rootAsGroup != null)
            {
                _rootAsGroup.ChildrenChanged += RootAsGroupOnChildrenChanged;
            }

            // Transform builds one path entry per observer as it enters the source list;
            // AsObservableList keeps the results readable through Items.
            _pathsFromRoot = timeLineStateObservers
                .Connect()
                .Transform(v => new TimeLineTreePath(v, Root))
                .AsObservableList();
        }

        public ITimeLine Root { get; private set; }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                _pathsFromRoot.Dispose();

                if (_rootAsGroup != null)
                {
                    _rootAsGroup.ChildrenChanged -= RootAsGroupOnChildrenChanged;
                }
            }
            finally
            {
                _isDisposed = true;
            }
        }

        public IEnumerable<ITimeLine> GetPath(ITimeLine timeLine)
        {
            // Returns the first entry whose observer's time line equals the argument; a miss
            // computes a fresh path from Root without storing it.
            lock (_syncRoot)
            {
                foreach (var treePath in _pathsFromRoot.Items)
                {
                    if (treePath.Observer.TimeLine.Equals(timeLine))
                    {
                        return treePath.Path;
                    }
                }

                return Root.GetPathTo(timeLine);
            }
        }

        public void Update()
        {
            lock (_syncRoot)
            {
                if (Root is ITimeLineGroup)
                {
                    // Calls the handler, which takes the same lock; C# locks are reentrant on one
                    // thread, so this does not block.
                    RootAsGroupOnChildrenChanged(Root);
                }
            }
        }

        private void RootAsGroupOnChildrenChanged(ITimeLine sourceTimeLine)
        {
            lock (_syncRoot)
            {
                foreach (var treePath in _pathsFromRoot.Items)
                {
                    treePath.Update();
                }
            }
        }

        private class TimeLineTreePath
        {
            private readonly ITimeLine _root;

            public TimeLineTreePath(ITimeLineStateObserver observer, ITimeLine root)
            {
                Observer = observer;
                _root = root;
                Path = _root.GetPathTo(Observer.TimeLine);

                Update();
            }

            public ITimeLineStateObserver Observer { get; }

            public IEnumerable<ITimeLine> Path { get; private set; }

            public void Update()
            {
                Path = _root.GetPathTo(Observer.TimeLine);
            }
        }
    }
}
