/*
 * Subclasses supply Convert and ConvertBack. BeginJumpMoveAndFetch uses ConvertSourcePosition to
 * turn the caller's start position into a position the child understands, then starts the child's
 * call inside an async result tagged with JumpMoveAndFetchCallId. When the child finishes,
 * ConvertResult rewrites the fetched items and the end position as TTarget. EndJumpMoveAndFetch
 * checks the tag and reads that converted result. Group expand and collapse are forwarded only
 * when the child is an IDataEnumerator<TSource>. Close disposes the child.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Enumerates the items of a child enumerator of TSource items as TTarget items: positions given
  /// to the child are converted back, fetched items and end positions are converted. Counts and
  /// statistics pass through unchanged.
  /// </summary>
  internal abstract class ConversionEnumerator<TSource, TTarget> : AsyncEnumerator<TTarget>
  {
    /// <summary>
    /// As a static field of a generic type, there is one id for each TSource and TTarget pair.
    /// EndJumpMoveAndFetch validates the async result against it.
    /// </summary>
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    private readonly IAsyncEnumerator m_childEnumerator;

    protected ConversionEnumerator( IAsyncEnumerator childEnumerator )
    {
      if( childEnumerator == null )
        throw new ArgumentNullException( "childEnumerator" );

      m_childEnumerator = childEnumerator;
      // The lambda is never unsubscribed. Close disposes the child instead.
      m_childEnumerator.DataChanged += ( sender, e ) => this.ChildDataChanged( e );
    }

    internal IAsyncEnumerator ChildEnumerator
    {
      get
      {
        // The state is checked through AssertOpenedOrAllowClosed before the child is handed out.
        // Close reads the field directly rather than this property.
        this.AssertOpenedOrAllowClosed();
        return m_childEnumerator;
      }
    }

    public override bool IsFullySynchronized
    {
      get
      {
        return this.ChildEnumerator.IsFullySynchronized;
      }
    }

    protected abstract TTarget Convert( DataSourceContext context, TSource value );
    protected abstract TSource ConvertBack( DataSourceContext context, TTarget value );

    /// <summary>
    /// The position handed to the child: a position on a TTarget item becomes a position on the
    /// child's item; any other position is kept.
    /// </summary>
    protected virtual SourcePosition ConvertSourcePosition( DataSourceContext context, SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount )
    {
      // Example: an ItemPosition holding a TTarget becomes a new ItemPosition holding ConvertBack
      // of that item. An ItemPosition whose Item is null fails the is-test and is passed on
      // unchanged, as are all other position kinds. The expected counts are not used here.
      ItemPosition itemPosition = sourcePosition as ItemPosition;

      if( ( itemPosition != null ) && ( itemPosition.Item is TTarget ) )
        return new ItemPosition( this.ConvertBack( context, ( TTarget )itemPosition.Item ) );

      return sourcePosition;
    }

    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      // The child's own IAsyncResult is returned, so EndCount hands that same object back to the
      // child.
      return this.ChildEnumerator.BeginCount( parameters, userCallback, asyncState );
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      return this.ChildEnumerator.EndCount( asyncResult );
    }

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return this.ChildEnumerator.BeginGroupCount( parameters, userCallback, asyncState );
    }

    public override GroupCountResult EndGroupCount( IAsyncResult asyncResult )
    {
      return this.ChildEnumerator.EndGroupCount( asyncResult );
    }

    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return this.ChildEnumerator.BeginGetStatValues( parameters, userCallback, asyncState );
    }

    public override StatResults EndGetStatValues( IAsyncResult asyncResult )
    {
      return this.ChildEnumerator.EndGetStatValues( asyncResult );
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      this.AssertOpenedOrAllowClosed();

      // The async result keeps the caller's original parameters. The child gets a copy that
      // differs only in the converted source position.
      var asyncResult = new JumpMoveAndFetchAsyncResult( ConversionEnumerator<TSource, TTarget>.JumpMoveAndFetchCallId, userCallback, asyncState, parameters );
      var context = parameters.Context;
      var childParameters = parameters.CreateWithNewSourcePosition(
        this.ConvertSourcePosition( context, parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount ) );

      // The first delegate starts the child's call with the callback and state that the async
      // result supplies. The second delegate runs once the child has finished: it ends the child's
      // call and wraps the converted result as a DependentCallResult.
      asyncResult.Start(
        ( cb, st ) => this.ChildEnumerator.BeginJumpMoveAndFetch( childParameters, cb, st ),
        ( par, iar ) =>
        {
          JumpMoveAndFetchResult childResult = this.ChildEnumerator.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

          return new DependentCallResult( this.ConvertResult( parameters, childResult ) );
        } );

      return asyncResult;
    }

    public override JumpMoveAndFetchResult<TTarget> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      jumpMoveAndFetchAsyncResult.ValidateCallEnd( ConversionEnumerator<TSource, TTarget>.JumpMoveAndFetchCallId );

      return jumpMoveAndFetchAsyncResult.GetCallResult<JumpMoveAndFetchResult<TTarget>>();
    }

    public override bool ExpandGroups( DataSourceContext context )
    {
      var child = this.ChildEnumerator as IDataEnumerator<TSource>;

      // A child that is not an IDataEnumerator<TSource> makes ExpandGroups return false, and makes
      // ExpandGroup and CollapseGroup return the given group unchanged.
      return ( child != null ) && child.ExpandGroups( context );
    }

    public override TTarget ExpandGroup( DataSourceContext context, TTarget group )
    {
      var child = this.ChildEnumerator as IDataEnumerator<TSource>;
      if( child == null )
        return group;

      // Round trip: the group is converted back to TSource, expanded by the child, and the child's
      // group is converted to TTarget.
      return this.Convert( context, child.ExpandGroup( context, this.ConvertBack( context, group ) ) );
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      var child = this.ChildEnumerator as IDataEnumerator<TSource>;

      return ( child != null ) && child.CollapseGroups( context );
    }

    public override TTarget CollapseGroup( DataSourceContext context, TTarget group )
    {
      var child = this.ChildEnumerator as IDataEnumerator<TSource>;
      if( child == null )
        return group;

      return this.Convert( context, child.CollapseGroup( context, this.ConvertBack( context, group ) ) );
    }

    protected override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      // Change events are transformed by the child alone; no item in them is converted.
      return this.ChildEnumerator.TransformDataSourceChangedEventArgs( context, e );
    }

    protected override void Close()
    {
      // The finally block makes base.Close run even when disposing the child throws.
      try
      {
        m_childEnumerator.Dispose();
      }
      finally
      {
        base.Close();
      }
    }

    /// <summary>
    /// The child's result in TTarget terms, for the caller's own parameters.
    /// </summary>
    private JumpMoveAndFetchResult<TTarget> ConvertResult( JumpMoveAndFetchParameters parameters, JumpMoveAndFetchResult childResult )
    {
      // A null child result stays null.
      if( childResult == null )
        return null;

      var context = parameters.Context;
      List<TTarget> fetchedItems = null;

      // When FetchedObjects is null, fetchedItems stays null. Otherwise each item is cast to
      // TSource, which throws InvalidCastException for any other type, then converted, keeping the
      // child's order.
      if( childResult.FetchedObjects != null )
      {
        fetchedItems = new List<TTarget>( childResult.FetchedObjects.Count );

        foreach( object item in childResult.FetchedObjects )
        {
          fetchedItems.Add( this.Convert( context, ( TSource )item ) );
        }
      }

      SourcePosition endPosition = childResult.EndPositionObject;
      ItemPosition endItemPosition = endPosition as ItemPosition;

      // Only an end position on a TSource item is converted; any other end position is returned as
      // the child gave it.
      if( ( endItemPosition != null ) && ( endItemPosition.Item is TSource ) )
      {
        endPosition = new ItemPosition( this.Convert( context, ( TSource )endItemPosition.Item ) );
      }

      // The start position, ApproximateMove and expected counts come from the caller's parameters,
      // so the result describes the caller's own request. The actual move count, result flag,
      // offset and total count come from the child.
      return new JumpMoveAndFetchResult<TTarget>(
        parameters.SourcePosition,
        parameters.ApproximateMove,
        parameters.ExpectedMoveCount,
        parameters.ExpectedFetchCount,
        childResult.ActualMoveCount,
        fetchedItems,
        childResult.Result,
        endPosition,
        childResult.EndPositionOffset,
        childResult.TotalCount );
    }
  }
}
