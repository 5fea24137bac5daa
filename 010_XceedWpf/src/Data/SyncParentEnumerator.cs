/*
 * Base for enumerators that decorate another synchronous enumerator. Each operation is forwarded
 * to the child, and the child's DataChanged event is relayed as this enumerator's own through
 * ChildDataChanged. The parent owns its child: disposing the parent unhooks the event and disposes
 * the child. Group expansion and collapse use the child only when it also implements
 * IDataEnumerator<T>, and jump-and-fetch needs the child to be an ISyncEnumerator<T>.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Base implementation for <see cref="ISyncEnumerator{T}"/> which enumerates the elements of another enumerator.
  /// </summary>
  internal abstract class SyncParentEnumerator<T> : SyncEnumerator<T>
  {
    private bool m_disposed;
    private ISyncEnumerator m_childEnumerator;

    #region Constructors

    protected SyncParentEnumerator(ISyncEnumerator childEnumerator)
    {
      // Assigned through the property so the DataChanged subscription is made; a null child leaves
      // nothing hooked.
      this.ChildEnumerator = childEnumerator;
    }

    #endregion Constructors

    #region Protected Properties

    internal ISyncEnumerator ChildEnumerator
    {
      get
      {
        return this.m_childEnumerator;
      }

      set
      {
        // Assigning the current child again does nothing, which avoids subscribing the same
        // handler twice. Otherwise the handler moves from the old child to the new one.
        if (this.m_childEnumerator != value)
        {
          if (this.m_childEnumerator != null)
          {
            this.m_childEnumerator.DataChanged -= this.ChildDataChanged;
          }

          this.m_childEnumerator = value;

          if (this.m_childEnumerator != null)
          {
            this.m_childEnumerator.DataChanged += this.ChildDataChanged;
          }
        }
      }
    }

    internal ISyncEnumerator<T> ChildEnumeratorTyped
    {
      get
      {
        // Hard cast: a child that is not an ISyncEnumerator<T> makes this throw
        // InvalidCastException. Both jump-and-fetch overloads go through it.
        return (ISyncEnumerator<T>)this.m_childEnumerator;
      }
    }

    #endregion Protected Properties

    #region Protected Methods

    protected virtual void ChildDataChanged(object sender, DataChangedEventArgs args)
    {
      // Subclasses override this to observe child changes; the base re-raises the same arguments.
      this.RaiseDataChanged(args);
    }

    protected override void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls do nothing. It is set only after the child is
      // disposed, so if the child's Dispose throws, the flag stays false, base.Dispose still runs
      // from the finally block, and a later call tries again.
      if (!m_disposed)
      {
        try
        {
          // When disposing is false the child, a managed object, is left alone.
          if (disposing)
          {
            if (this.m_childEnumerator != null)
            {
              this.m_childEnumerator.DataChanged -= this.ChildDataChanged;
            }
            if (this.m_childEnumerator != null)
            {
              this.m_childEnumerator.Dispose();
            }
          }
          this.m_disposed = true;
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }
    #endregion Protected Methods

    public override bool ExpandGroups(DataSourceContext context)
    {
      // A child without IDataEnumerator<T> support gives false here, and default(T) from the
      // single-group methods.
      var lChildEnumerable = this.ChildEnumerator as IDataEnumerator<T>;
      if (lChildEnumerable == null)
        return false;

      return lChildEnumerable.ExpandGroups(context);
    }

    public override T ExpandGroup(DataSourceContext context, T group)
    {
      var lChildEnumerable = this.ChildEnumerator as IDataEnumerator<T>;
      if (lChildEnumerable == null)
        return default(T);

      return lChildEnumerable.ExpandGroup(context, group);
    }

    public override bool CollapseGroups(DataSourceContext context)
    {
      var lChildEnumerable = this.ChildEnumerator as IDataEnumerator<T>;
      if (lChildEnumerable == null)
        return false;

      return lChildEnumerable.CollapseGroups(context);
    }

    public override T CollapseGroup(DataSourceContext context, T group)
    {
      var lChildEnumerable = this.ChildEnumerator as IDataEnumerator<T>;
      if (lChildEnumerable == null)
        return default(T);

      return lChildEnumerable.CollapseGroup(context, group);
    }

    public override bool JumpMoveAndFetch(JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount)
    {
      return this.ChildEnumeratorTyped.JumpMoveAndFetch(parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount);
    }

    public override GroupCountResult GroupCount(CountParameters parameters)
    {
      // Counts and statistics go through the untyped child interface and need no cast to T.
      return this.ChildEnumerator.GroupCount(parameters);
    }

    public override CountResult Count(CountParameters parameters)
    {
      return this.ChildEnumerator.Count(parameters);
    }

    public override StatResults GetStatValues(StatParameters parameters)
    {
      return this.ChildEnumerator.GetStatValues(parameters);
    }

    public override bool JumpMoveAndFetch(JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount)
    {
      return this.ChildEnumeratorTyped.JumpMoveAndFetch(parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount);
    }
  }
}
