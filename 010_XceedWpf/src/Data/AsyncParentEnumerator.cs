using System;

namespace Xceed.Wpf.Data
{
  /// <summary> Base class for asynchronous parent enumerators. </summary>
  /// <typeparam name="T"> The contained element type. </typeparam>
  internal abstract class AsyncParentEnumerator<T> : AsyncEnumerator<T>
  {
    /// <summary>
    /// Owned: disposed in Close, and its DataChanged events are forwarded to ChildDataChanged.
    /// </summary>
    private IAsyncEnumerator<T> m_childEnumerator;

    internal AsyncParentEnumerator( IAsyncEnumerator<T> childEnumerator )
    {
      if( childEnumerator == null )
      {
        throw new ArgumentNullException( "childEnumerator" );
      }

      m_childEnumerator = childEnumerator;
      // The handler is never detached, so the child keeps this parent reachable while it is alive.
      m_childEnumerator.DataChanged +=new DataChangedEventHandler( ChildDataChanged );
    }

    internal IAsyncEnumerator<T> ChildEnumerator
    {
      get
      {
        this.AssertOpenedOrAllowClosed();
        return m_childEnumerator;
      }
    }

    public override bool IsFullySynchronized
    {
      get
      {
        this.AssertOpenedOrAllowClosed();
        return ChildEnumerator.IsFullySynchronized;
      }
    }

    protected override void Close()
    {
      try
      {
        // Cleanup child enumerator.
        if( m_childEnumerator != null )
        {
          // Dispose can throw. The finally block still closes this enumerator.
          m_childEnumerator.Dispose();

          // The reference is kept so the child enumerator can still be reached through the
          // AllowClosed flag once disposed. Such is the case when another DataEnumerator
          // takes the ownership of a child that has been closed.
        }
      }
      finally
      {
        base.Close();
      }
    }

    #region Explicitly Invoked Implementation

    #region Count

    /// <summary>
    /// Every call delegates to the child after checking that this enumerator is open, or that
    /// access while closed is allowed.
    /// </summary>
    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      this.AssertOpenedOrAllowClosed();
      return this.ChildEnumerator.BeginCount( parameters, userCallback, asyncState );
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      this.AssertOpenedOrAllowClosed();

      return this.ChildEnumerator.EndCount( asyncResult );
    }
    #endregion

    #region GroupCount

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      this.AssertOpenedOrAllowClosed();
      return this.ChildEnumerator.BeginGroupCount( parameters, userCallback, asyncState );
    }

    public override GroupCountResult EndGroupCount( IAsyncResult asyncResult )
    {
      this.AssertOpenedOrAllowClosed();

      return this.ChildEnumerator.EndGroupCount( asyncResult );
    }
    #endregion

    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      this.AssertOpenedOrAllowClosed();

      return this.ChildEnumerator.BeginGetStatValues( parameters, userCallback, asyncState );
    }

    public override StatResults EndGetStatValues( IAsyncResult asyncResult )
    {
      this.AssertOpenedOrAllowClosed();

      return this.ChildEnumerator.EndGetStatValues( asyncResult );
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      this.AssertOpenedOrAllowClosed();

      return this.ChildEnumerator.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      this.AssertOpenedOrAllowClosed();
      return this.ChildEnumerator.EndJumpMoveAndFetch( jumpMoveAndFetchAsyncResult );
    }

    public override bool ExpandGroups( DataSourceContext context )
    {
      this.AssertOpenedOrAllowClosed();
      return ChildEnumerator.ExpandGroups(context);
    }

    public override T ExpandGroup(DataSourceContext context, T group)
    {
      this.AssertOpenedOrAllowClosed();
      return ChildEnumerator.ExpandGroup(context, group);
    }

    public override bool CollapseGroups(DataSourceContext context)
    {
      this.AssertOpenedOrAllowClosed();
      return ChildEnumerator.CollapseGroups( context );
    }

    public override T CollapseGroup(DataSourceContext context, T group)
    {
      this.AssertOpenedOrAllowClosed();
      return ChildEnumerator.CollapseGroup( context, group );
    }
    #endregion Explicitly Invoked Implementation
  }
}
