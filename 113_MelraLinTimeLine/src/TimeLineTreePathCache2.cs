/*
 * Keeps the chain of timelines from a root to a leaf as an observable property. When the root is a
 * group, the path is rebuilt once at the start and again on each ChildrenChanged event of the
 * root; otherwise it is built once in the constructor. Each rebuild creates a new TimeLineTreePath
 * with a fresh list, and Dispose releases the property when it is disposable.
 */
using MelraLin.Utils.Rx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace MelraLin.TimeLine
{
  public sealed class TimeLineTreePathCache2 : IDisposable
  {
    private bool _isDisposed = false;
    private readonly IObservableProperty<TimeLineTreePath> _path;
    
    public TimeLineTreePathCache2( ITimeLine rootNode, ITimeLine leafNode)
    {
      {
        ArgumentNullException.ThrowIfNull(leafNode);
        this.Root = rootNode ?? throw new ArgumentNullException(nameof(rootNode));


        if (this.Root is ITimeLineGroup rootGroup)
        {
          // StartWith puts one item ahead of the events, so a path is built as soon as the
          // sequence is subscribed. Only the root's own ChildrenChanged is watched, not that of
          // nested groups.
          var change = Observable.FromEvent<ITimeLine>(
            h => rootGroup.ChildrenChanged += h,
            h => rootGroup.ChildrenChanged -= h
            )
            .StartWith(rootGroup.Children)
          .Select(_ => Unit.Default);


          _path = new SubscribeObservableProperty<TimeLineTreePath>(default, change
            .Select(_ => new TimeLineTreePath(rootNode, leafNode)));
        }
        else
        {
          _path = new ObservableProperty<TimeLineTreePath>(new TimeLineTreePath(rootNode, leafNode));
        }
      }
    }

    public readonly struct TimeLineTreePath : IEquatable<TimeLineTreePath>
    {
      public TimeLineTreePath(ITimeLine root, ITimeLine leaf)
      {
        ArgumentNullException.ThrowIfNull(leaf);
        ArgumentNullException.ThrowIfNull(root);

        Path = root.GetPathTo(leaf).ToList();
      }

      public IReadOnlyList<ITimeLine> Path { get; }
        
      /// <summary>
      /// object.Equals compares List references, so two separately built paths are unequal even
      /// when they hold the same nodes; two default values, both with a null Path, are equal.
      /// </summary>
      public bool Equals(TimeLineTreePath other) => Equals(Path, other.Path);
      public override bool Equals(object? obj) => obj is TimeLineTreePath other && Equals(other);
      public override int GetHashCode() => Path?.GetHashCode() ?? 0;
      public static bool operator ==(TimeLineTreePath left, TimeLineTreePath right) => left.Equals(right);
      public static bool operator !=(TimeLineTreePath left, TimeLineTreePath right) => !left.Equals(right);
    }

    public ITimeLine Root { get; private set; }

    public IObservableProperty<TimeLineTreePath> Path => _path;

    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }
      try
      {
        if (_path is IDisposable disposable)
        {
          disposable.Dispose();
        }
      }
      finally
      {
        // Set in finally, so a later call returns at once even if disposing threw.
        _isDisposed = true;
      }
    }
  }

}
