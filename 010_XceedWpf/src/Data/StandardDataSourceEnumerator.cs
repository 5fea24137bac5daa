/*
 * Extends the base data source enumerator with a reactive cache by handling the cache enumerator's
 * OperationCompleted event. Item operations apply replacements and deletions to the current
 * position, then try to recompute the current offset from the operation's end offset or from the
 * cache's first offset. The result goes to SetCountValues, followed by a data-removed or
 * DataChanged notification. Jump-move-and-fetch calls with a fetch count of zero are widened
 * before reaching the base, and their fetched items are dropped on the way back. Dispose detaches
 * the handler once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class StandardDataSourceEnumerator : DataSourceEnumeratorBase, ICachingEnumerator
  {
    // Members

    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();

    private const int BufferSizeRatio = 6;
    private bool m_disposed;

    // Constructors

    internal StandardDataSourceEnumerator(
      ReactiveCacheEnumerator childEnumerator,
      ReactiveDataPathEnumerator reactiveEnumerator,
      IGroupDataHelper dataSourceHelper,
      GroupHandler groupHandler )
      : base( childEnumerator, reactiveEnumerator, dataSourceHelper, groupHandler )
    {
      // Kept alongside the base's copy because CreateGroupFetchSourcePosition and
      // RaiseHasPendingRequestsChanged query it directly.
      this.ReactiveEnumerator = reactiveEnumerator;

      // Detached in Dispose; until then the cache enumerator holds a reference to this instance
      // through the handler.
      childEnumerator.OperationCompleted += this.OnOperationCompleted;
    }

    // Properties

    public int CacheSize
    {
      get
      {
        return CacheEnumerator.CacheSize;
      }
    }

    private ReactiveCacheEnumerator CacheEnumerator
    {
      get
      {
        return ( ReactiveCacheEnumerator )ChildEnumeratorTyped;
      }
    }

    private ReactiveDataPathEnumerator ReactiveEnumerator { get; set; }

    public override SourcePosition CreateGroupFetchSourcePosition( DataPath groupPath, StartPosition fetchStartPosition )
    {
      // For a dummy group path the fetch start is deferred: a DependentPosition resolves it later
      // from the path it is given, normalized to the group's depth.
      bool isDummy = ReactiveEnumerator.DataItemFactory.IsDummy( groupPath );
      if( !isDummy )
      {
        return base.CreateGroupFetchSourcePosition( groupPath, fetchStartPosition );
      }

      int groupDepth = groupPath.Depth;

      Func<DataPath, SourcePosition> fetchStartPositionFunc = delegate( DataPath path )
      {
        // A path shallower than the group cannot be mapped to it, while a deeper one is cut back;
        // for example, with group depth 2, a path of depth 4 is replaced by its depth-2 ancestor.
        if( path.Depth < groupDepth )
          throw new DataInternalException();

        if( path.Depth > groupDepth )
          path = path.CreateAncestorPath( groupDepth );

        return base.CreateGroupFetchSourcePosition( path, fetchStartPosition );
      };

      return new DependentPosition<DataPath>( groupPath, fetchStartPositionFunc );
    }

    protected override void RaiseHasPendingRequestsChanged()
    {
      // Let's clean up the accumulated offset aggregation if there are no more pending requests.
      if( !ReactiveEnumerator.HasPendingRequests )
      {
        // Runs only once the reactive enumerator reports no pending requests, and before the base
        // raises its notification.
        AdjustIndexRelativePosition();
      }
      
      base.RaiseHasPendingRequestsChanged();
    }

    protected override void AdjustIndexRelativePosition()
    {
      // Skipped while this enumerator reports pending requests.
      if( !HasPendingRequests )
        base.AdjustIndexRelativePosition();
    }

    protected override void HandleInconsistentCountData( ref RelativeOffset currentOffset, ref EstimateItemCount itemCount )
    {
      // Inconsistent count data is absorbed by downgrading the offset to an estimate; the item
      // count is left as passed in.
      currentOffset = currentOffset.ToEstimate();
    }

    private int FindDataPath( DataPath path, IEnumerable<DataPath> collection )
    {
      if( collection != null )
      {
        // Uses IndexOf when the sequence is a list and otherwise scans with object.Equals. It
        // returns -1 for a null or empty sequence or when the path is absent.
        IList<DataPath> list = collection as IList<DataPath>;
        if( list != null )
        {
          return list.IndexOf( path );
        }

        int i = 0;
        foreach( DataPath item in collection )
        {
          if( object.Equals( item, path ) )
            return i;

          i++;
        }
      }

      return -1;
    }

    private void OnOperationCompleted( object sender, OperationCompletedEventArgs<DataPath> e )
    {
      if( e.Action == OperationCompletedAction.Items )
      {
        OnItemsOperationCompleted( e );
      }
      else
      {
        OnStatResultOperationCompleted( e );
      }
    }

    private void OnStatResultOperationCompleted( OperationCompletedEventArgs<DataPath> e )
    {
      RaiseDataChanged( new DataChangedEventArgs( DataChangedAction.StatLoaded, e.StatParameters, e.RealStatResults, e.DummyStatResults ) );
    }

    private void OnItemsOperationCompleted( OperationCompletedEventArgs<DataPath> e )
    {
      RelativeOffset topOffsetChanged = null;
      DataPath removedPath = null;
      bool hasDataPathInsert = false;
      var replacedPaths = new List<Tuple<object, object>>();

      if( e.Replacements != null )
      {
        foreach( var pair in e.Replacements )
        {
          this.HandleCurrentReplace( pair.Item1, pair.Item2 );

          // Every replacement updates the current position first, but it is reported only when the
          // new item is in the cache.
          if( this.CacheEnumerator.CachedItems.Contains( pair.Item2 ) )
          {
            replacedPaths.Add( new Tuple<object, object>( pair.Item1, pair.Item2 ) );
          }
        }
      }

      if( e.Deletions != null )
      {
        // Any deletion sets this flag, which later leads to an ItemsLoaded DataChanged
        // notification when no removal is raised.
        hasDataPathInsert = hasDataPathInsert || e.Deletions.Count > 0;
        foreach( DataPath path in e.Deletions )
        {
          SourcePosition replacedPosition;
          // Stops at the first deletion that HandleCurrentRemove reports as hitting the current
          // position, and that path is announced in RaiseDataRemoved. topOffsetChanged holds the
          // value from the last call made.
          if( this.HandleCurrentRemove( path, e.Operation.EndPositionObject, out replacedPosition, out topOffsetChanged ) )
          {
            removedPath = path;
            break;
          }
        }
      }

      // Only an item position can be located in the fetched items or the cache; other positions
      // keep whatever the deletions set.
      var currentPositionPath = CurrentPosition as ItemPosition;
      if( currentPositionPath != null )
      {
        // We determine whether the cache has moved
        CacheEnumerator cacheEnumerator = this.CacheEnumerator;
        var currentPath = ( DataPath )currentPositionPath.Item;

        RelativeOffset endOffset = HandleUnsupportedEstimateIndex( e.Operation.EndPositionOffset );
        if( endOffset != null )
        {
          int fetchedIndex = FindDataPath( currentPath, e.Operation.FetchedItems );
          if( fetchedIndex >= 0 )
          {
            // Turns the position within the fetched batch into an index relative to the
            // operation's end position. For example, fetched index 3 with fetch unit 1 and
            // displacement 1 gives 2, which is then combined with the end offset.
            long endIndex = fetchedIndex * e.Operation.GetFetchUnit() - e.Operation.GetFetchDisplacement();
            topOffsetChanged = DataUtils.CalculateRelativeOffset( endOffset, endIndex );
          }
        }

        // Fallback: the current path's index in the cached items, taken relative to the cache's
        // first offset.
        if( topOffsetChanged == null )
        {
          RelativeOffset cacheFirstOffset = HandleUnsupportedEstimateIndex( cacheEnumerator.FirstItemOffset );
          if( cacheFirstOffset != null )
          {
            int tmpCacheIndex = FindDataPath( currentPath, cacheEnumerator.CachedItems );
            if( tmpCacheIndex >= 0 )
              topOffsetChanged = DataUtils.CalculateRelativeOffset( cacheFirstOffset, tmpCacheIndex );
          }
        }
      }

      EstimateItemCount newCountEstimate = null;
      // An exact total from the operation wins; otherwise an offset-based estimate is recomputed
      // from the old and new current offsets.
      if( e.Operation.TotalCount != null )
      {
        newCountEstimate = new EstimateItemCount( e.Operation.TotalCount, false );
      }
      if( topOffsetChanged != null && newCountEstimate == null && ItemCountEstimate.IsBasedOnOffset )
      {
        newCountEstimate = ItemCountEstimate;
        newCountEstimate = CalculateNewCountBasedOnOffsets( CurrentOffset, topOffsetChanged, newCountEstimate );
      }

      SetCountValues( topOffsetChanged, newCountEstimate );
      if( removedPath != null )
      {
        // A removal takes precedence, so replacements and the deletion flag are not then reported
        // as an ItemsLoaded change.
        RaiseDataRemoved( removedPath, e.Operation.EndPositionObject, e.Operation.EndPositionObject );
      }
      else if( replacedPaths.Count > 0 | hasDataPathInsert )
      {
        RaiseDataChanged( new DataChangedEventArgs( DataChangedAction.ItemsLoaded, replacedPaths, hasDataPathInsert ) );
      }
    }

    public void SetCacheSize( int size )
    {
      // This overload trims around the current position; the others take an explicit trim ratio or
      // trim limit.
      this.CacheEnumerator.SetCacheSize( size, this.CurrentPosition );
    }

    public void SetCacheSize( int size, double topTrimRatio )
    {
      this.CacheEnumerator.SetCacheSize( size, topTrimRatio );
    }

    public void SetCacheSize( int size, SourcePosition topTrimLimit )
    {
      this.CacheEnumerator.SetCacheSize( size, topTrimLimit );
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      // The async result is created with the caller's parameters before they may be replaced, so
      // EndJumpMoveAndFetch still sees the original fetch count of zero.
      JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, userCallback, asyncState, parameters );

      // A zero fetch count is replaced by a count derived from the move count through
      // DataUtils.GetUnit, and EndJumpMoveAndFetch discards whatever that fetch returns.
      if( parameters.ExpectedFetchCount == 0 )
      {
        // This code makes the DataSourceEnumerator block the whole items when it tries to fetch an item
        // among the block.

        parameters = parameters.CreateWithNewFetchCount( DataUtils.GetUnit( parameters.ExpectedMoveCount ) );
      }

      jumpMoveAndFetchAsyncResult.Start( delegate ( AsyncCallback callback, object state )
      {
        return BaseBeginJumpMoveAndFetch( parameters, callback, state );
      }, null );

      return jumpMoveAndFetchAsyncResult;
    }

    public override JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      jumpMoveAndFetchAsyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );

      // The base result is read from the inner async result started by BaseBeginJumpMoveAndFetch,
      // not from the outer one.
      JumpMoveAndFetchResult<DataPath> result = base.EndJumpMoveAndFetch( jumpMoveAndFetchAsyncResult.GetLastAsyncResult<JumpMoveAndFetchAsyncResult>() );

      // We need to remove the result if the fetch count is 0.
      // This code makes the DataSourceEnumerator block the whole items when it tries to fetch an item
      // among the block.

      if( ( jumpMoveAndFetchAsyncResult.ExpectedFetchCount == 0 ) && ( result.FetchedItems != null ) && ( result.FetchedItems.Count > 0 ) )
      {
        // Both branches rebuild the result around the outer async result, so the caller gets its
        // own object back; only the fetched items differ.
        result = new JumpMoveAndFetchResult<DataPath>( jumpMoveAndFetchAsyncResult, result.ActualMoveCount, new List<DataPath>(), result.Result, result.EndPositionObject, result.EndPositionOffset, result.TotalCount );
      }
      else
      {
        result = new JumpMoveAndFetchResult<DataPath>( jumpMoveAndFetchAsyncResult, result.ActualMoveCount, result.FetchedItems, result.Result, result.EndPositionObject, result.EndPositionOffset, result.TotalCount );
      }

      return result;
    }

    private IAsyncResult BaseBeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    protected override void Dispose( bool disposing )
    {
      if( !m_disposed )
      {
        // The flag makes repeated calls a no-op, so the handler is detached and the base disposed
        // at most once.
        this.CacheEnumerator.OperationCompleted -= this.OnOperationCompleted;

        m_disposed = true;

        base.Dispose( disposing );
      }
    }
  }
}
