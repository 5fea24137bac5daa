/*
 * Presents a synchronous enumerator through the asynchronous enumerator contract. Each Begin
 * method runs the matching synchronous call on the caller's thread and stores its outcome in an
 * async result tagged with a call id for that operation. The End method checks that id before
 * handing the stored result back. Data change notifications from the child are re-raised as this
 * enumerator's own, and disposing unsubscribes from the child and disposes it. Group expand and
 * collapse requests reach the child only when it also implements IDataEnumerator<T>.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Allows asynchronous consumption from a synchronous caller.
  /// </summary>
  /// <typeparam name="T">The type of items in the enumerated collection.</typeparam>
  /// <remarks>This enumerator is created internally to support legacy data sources.</remarks>
  internal class SyncToAsyncEnumerator<T> : AsyncEnumerator<T>
  {
    #region Constructors

    /// <summary>
    /// The child is required. Subscribing here is what makes DataChanged flow upward, and Dispose
    /// undoes it.
    /// </summary>
    public SyncToAsyncEnumerator( ISyncEnumerator<T> synchronizedChild )
      : base()
    {
      if( synchronizedChild == null )
        throw new ArgumentNullException( "synchronizedChild" );

      m_child = synchronizedChild;
      m_child.DataChanged += new EventHandler<DataChangedEventArgs>( this.ChildDataChanged );
    }

    #endregion Constructors

    #region Public properties

    /// <summary>
    /// Always true, since every result is already produced during the Begin call.
    /// </summary>
    public override bool IsFullySynchronized
    {
      get
      {
        return true;
      }
    }

    public ISyncEnumerator<T> ChildEnumerator
    {
      get
      {
        return m_child;
      }
    }

    #endregion

    #region Private methods

    private void ChildDataChanged( object sender, DataChangedEventArgs args )
    {
      this.RaiseDataChanged( args );
    }

    #endregion

    #region Public methods

    /// <summary>
    /// The count is computed synchronously before the async result is created, so the returned
    /// result already holds it.
    /// </summary>
    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = m_child.Count( parameters );
      var output = new AsyncResult( SyncToAsyncEnumerator<T>.CountCallId, null, null );

      output.StartSync( result );

      return output;
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      // The call id check pairs this End with BeginCount; async results from the other operations
      // carry different ids.
      asyncResult.ValidateCallEnd( SyncToAsyncEnumerator<T>.CountCallId );
      return asyncResult.GetCallResult<CountResult>();
    }

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = m_child.GroupCount( parameters );
      var output = new AsyncResult( SyncToAsyncEnumerator<T>.GroupCountCallId, null, null );

      output.StartSync( result );

      return output;
    }

    public override GroupCountResult EndGroupCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncToAsyncEnumerator<T>.GroupCountCallId );
      return asyncResult.GetCallResult<GroupCountResult>();
    }

    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var result = m_child.GetStatValues( parameters );
      var output = new AsyncResult( SyncToAsyncEnumerator<T>.GetStatValueCallId, null, null );

      output.StartSync( result );

      return output;
    }

    public override StatResults EndGetStatValues( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( SyncToAsyncEnumerator<T>.GetStatValueCallId );
      return asyncResult.GetCallResult<StatResults>();
    }

    /// <summary>
    /// Besides its return value, the child fills five out values. All of them, together with the
    /// new async result, are packed into one JumpMoveAndFetchResult so that EndJumpMoveAndFetch can
    /// return them as a unit.
    /// </summary>
    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      long? approximateMove;
      ICollection<T> fetchedData;
      SourcePosition sourcePosition;
      RelativeOffset endPositionOffset;
      EstimateInt64 totalCount;

      var result = m_child.JumpMoveAndFetch( parameters,
                                             out approximateMove,
                                             out fetchedData,
                                             out sourcePosition,
                                             out endPositionOffset,
                                             out totalCount );

      var asyncResult = new JumpMoveAndFetchAsyncResult( SyncToAsyncEnumerator<T>.JumpMoveAndFetchCallId,
                                                       userCallback,
                                                       asyncState,
                                                       parameters );

      asyncResult.StartSync
      (
        new JumpMoveAndFetchResult<T>
        (
          asyncResult,
          approximateMove,
          fetchedData,
          result,
          sourcePosition,
          endPositionOffset,
          totalCount
        )
      );

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      jumpMoveAndFetchAsyncResult.ValidateCallEnd( SyncToAsyncEnumerator<T>.JumpMoveAndFetchCallId );
      return jumpMoveAndFetchAsyncResult.GetCallResult<JumpMoveAndFetchResult<T>>();
    }

    /// <summary>
    /// When the child is not an IDataEnumerator&lt;T&gt;, nothing is expanded and false is
    /// returned. The single-group methods return default(T) in that case.
    /// </summary>
    public override bool ExpandGroups( DataSourceContext context )
    {
      var enumerator = this.ChildEnumerator as IDataEnumerator<T>;

      if( enumerator == null )
        return false;

      return enumerator.ExpandGroups( context );
    }

    public override T ExpandGroup( DataSourceContext context, T group )
    {
      var enumerator = this.ChildEnumerator as IDataEnumerator<T>;

      if( enumerator == null )
        return default( T );

      return enumerator.ExpandGroup( context, group );
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      var enumerator = this.ChildEnumerator as IDataEnumerator<T>;

      if( enumerator == null )
        return false;

      return enumerator.CollapseGroups( context );
    }

    public override T CollapseGroup( DataSourceContext context, T group )
    {
      var enumerator = this.ChildEnumerator as IDataEnumerator<T>;

      if( enumerator == null )
        return default( T );

      return enumerator.CollapseGroup( context, group );
    }

    /// <summary>
    /// Not needed, as the actor is updated differently.
    /// </summary>
    protected override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Removal uses a new delegate to the same method on this instance, which delegate equality
    /// matches to the one added in the constructor. The child is disposed only when disposing is
    /// true.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      base.Dispose( disposing );

      if( disposing )
      {
        if( m_child != null )
        {
          m_child.DataChanged -= new EventHandler<DataChangedEventArgs>( ChildDataChanged );
          m_child.Dispose();
        }
      }
    }

    #endregion Public methods

    #region Private fields

    /// <summary>
    /// The call ids are static, so each closed generic type has its own set, and each Begin and End
    /// pair shares one id.
    /// </summary>
    private ISyncEnumerator<T> m_child;
    private static readonly Guid CountCallId = DataUtils.CreateCallId();
    private static readonly Guid GroupCountCallId = DataUtils.CreateCallId();
    private static readonly Guid GetStatValueCallId = DataUtils.CreateCallId();
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    #endregion Private fields
  }
}
