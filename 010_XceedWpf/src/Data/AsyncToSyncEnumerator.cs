/*
 * Each count, statistic and fetch call is forwarded to the matching Sync method of the child, and
 * each group expand or collapse call goes to the child's own method. The constructor subscribes to
 * the child's DataChanged and re-raises those events as this enumerator's own. Dispose removes
 * that subscription.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Synchronous view of an asynchronous enumerator whose requests complete synchronously: every
  /// request is started on the child and its result read at once. A child that would complete
  /// later makes the request fail. The child is not disposed with this enumerator.
  /// </summary>
  internal class AsyncToSyncEnumerator<T> : SyncEnumerator<T>
  {
    private readonly IAsyncEnumerator<T> m_childEnumerator;
    private bool m_disposed;

    internal AsyncToSyncEnumerator( IAsyncEnumerator<T> childEnumerator )
    {
      if( childEnumerator == null )
        throw new ArgumentNullException( "childEnumerator" );

      m_childEnumerator = childEnumerator;
      // This subscription lets the child reach this enumerator until Dispose removes the handler.
      m_childEnumerator.DataChanged += this.OnChildDataChanged;
    }

    internal IAsyncEnumerator<T> ChildEnumerator
    {
      get
      {
        return m_childEnumerator;
      }
    }

    public override CountResult Count( CountParameters parameters )
    {
      return m_childEnumerator.SyncCount( parameters );
    }

    public override GroupCountResult GroupCount( CountParameters parameters )
    {
      return m_childEnumerator.SyncGroupCount( parameters );
    }

    public override StatResults GetStatValues( StatParameters parameters )
    {
      return m_childEnumerator.SyncGetStatValues( parameters );
    }

    /// <summary>
    /// Every out value and the return value come straight from the child's synchronous call.
    /// </summary>
    public override bool JumpMoveAndFetch( JumpMoveAndFetchParameters parameters, out long? actualMoveCount, out ICollection<T> fetchedItems, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      return m_childEnumerator.SyncJumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount );
    }

    /// <summary>
    /// Group expand and collapse are already synchronous on the child, so they are called directly
    /// and not through a Sync wrapper.
    /// </summary>
    public override bool ExpandGroups( DataSourceContext context )
    {
      return m_childEnumerator.ExpandGroups( context );
    }

    public override T ExpandGroup( DataSourceContext context, T group )
    {
      return m_childEnumerator.ExpandGroup( context, group );
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      return m_childEnumerator.CollapseGroups( context );
    }

    public override T CollapseGroup( DataSourceContext context, T group )
    {
      return m_childEnumerator.CollapseGroup( context, group );
    }

    protected override void Dispose( bool disposing )
    {
      // Only the first disposing call removes the handler. A call with disposing false leaves it
      // attached. base.Dispose runs in every case.
      if( disposing && !m_disposed )
      {
        m_disposed = true;
        m_childEnumerator.DataChanged -= this.OnChildDataChanged;
      }

      base.Dispose( disposing );
    }

    /// <summary>
    /// The child's event arguments are passed on unchanged through RaiseDataChanged.
    /// </summary>
    private void OnChildDataChanged( object sender, DataChangedEventArgs e )
    {
      this.RaiseDataChanged( e );
    }
  }
}
