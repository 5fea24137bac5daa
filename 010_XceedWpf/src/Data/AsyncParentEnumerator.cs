/*
 * Base for enumerators that sit on one child asynchronous enumerator and delegate to it. The
 * count, group-count, statistics, jump-move-fetch, group expand/collapse and change-transform
 * calls all go unchanged to the child, after a debug-only check that this enumerator is not
 * closed. Derived classes override only the calls they alter. The child's DataChanged event is
 * routed to ChildDataChanged, whose base behaviour re-raises it from this enumerator. Closing
 * disposes the child, so this object owns the child it is given.
 */
using System;

namespace Xceed.Wpf.Data
{
  /// <summary> Base class for asynchronous parent enumerators. </summary>
  /// <typeparam name="T"> The contained element type. </typeparam>
  internal abstract class AsyncParentEnumerator<T> : AsyncEnumerator<T>
  {
    /// <summary>
    /// Changed only through the ChildEnumerator setter, which keeps the DataChanged subscription in
    /// step with this field.
    /// </summary>
    private IAsyncEnumerator<T> m_childEnumerator;

    /// <summary>
    /// A null child is allowed when the derived class assigns ChildEnumerator once it has built it.
    /// </summary>
    internal AsyncParentEnumerator( IAsyncEnumerator<T> childEnumerator )
    {
      this.ChildEnumerator = childEnumerator;
    }

    /// <summary>
    /// The explicit cast throws InvalidCastException if a non-null child does not implement
    /// IAsyncEnumerator&lt;T&gt;; a null passes through to the other constructor.
    /// </summary>
    internal AsyncParentEnumerator( IAsyncEnumerator childEnumerator )
      : this( ( IAsyncEnumerator<T> )childEnumerator )
    {
    }

    internal IAsyncEnumerator<T> ChildEnumerator
    {
      get
      {
        // The assert exists only in DEBUG builds, so release builds return the child even after
        // Close.
        this.AssertOpenedOrAllowClosed();
        return m_childEnumerator;
      }
      set
      {
        // Returning early on the same reference keeps the handler from being attached twice, which
        // would relay each change twice.
        if( m_childEnumerator == value )
          return;

        // Detaching from the previous child first means it no longer forwards its changes here
        // once it is replaced.
        if( m_childEnumerator != null )
          m_childEnumerator.DataChanged -= this.OnChildEnumeratorDataChanged;

        m_childEnumerator = value;

        // The handler stays attached while this is the child, so the child keeps this parent
        // reachable while it is alive.
        if( m_childEnumerator != null )
          m_childEnumerator.DataChanged += this.OnChildEnumeratorDataChanged;
      }
    }

    internal IAsyncEnumerator<T> ChildEnumeratorTyped
    {
      get
      {
        return this.ChildEnumerator;
      }
    }

    /// <summary>
    /// Goes through the virtual ChildDataChanged so derived decorators can intercept or translate
    /// the change before it is re-raised.
    /// </summary>
    private void OnChildEnumeratorDataChanged( object sender, DataChangedEventArgs e )
    {
      this.ChildDataChanged( e );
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
      // The try/finally makes base.Close mark this enumerator closed even if disposing the child
      // throws.
      try
      {
        // Cleanup child enumerator.
        if( m_childEnumerator != null )
        {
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

    /// <summary>
    /// Translation of data-source changes is also delegated, so without an override the child
    /// decides how a change maps to this level.
    /// </summary>
    protected override System.Collections.Generic.IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      this.AssertOpenedOrAllowClosed();
      return this.ChildEnumerator.TransformDataSourceChangedEventArgs( context, e );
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
