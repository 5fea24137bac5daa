using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Cache enumerator over a reactive data path enumerator. Dummy items are swapped for real ones
  /// as fetches complete, and lookups by item or sort position stay within the non-dummy span of
  /// the cache.
  /// </summary>
  internal class ReactiveCacheEnumerator : GroupCacheEnumeratorBase
  {
    internal ReactiveCacheEnumerator( ReactiveDataPathEnumerator reactiveDataPathEnumerator, ReactiveDataHelper dataHelper, int cacheSize )
      : base( new SyncToAsyncEnumerator<DataPath>( reactiveDataPathEnumerator ), dataHelper, dataHelper, dataHelper, cacheSize )
    {
      if( dataHelper == null )
        throw new ArgumentNullException( "dataHelper" );

      m_dataHelper = dataHelper;

      // A fetch is performed only for items still present in this cache. Dispose removes this
      // delegate only if it is still the one set here.
      reactiveDataPathEnumerator.ShouldPerformFetchDelegate = this.CachedItems.Contains;
      reactiveDataPathEnumerator.OperationCompleted += OnOperationCompleted;
    }

    private ReactiveDataPathEnumerator ReactiveEnumerator
    {
      get
      {
        // Relies on the constructor's wrapping: the base child is a SyncToAsyncEnumerator around
        // the reactive enumerator. Changing that wrapping breaks this cast.
        return ( ReactiveDataPathEnumerator )( ( SyncToAsyncEnumerator<DataPath> )this.ChildEnumerator ).ChildEnumerator;
      }
    }

    internal event EventHandler<OperationCompletedEventArgs<DataPath>> OperationCompleted;

    private void OnOperationCompleted( object sender, OperationCompletedEventArgs<DataPath> e )
    {
      // This method can be invoked after this object has been disposed.
      if( e == null )
        return;

      lock( this.SyncRoot )
      {
        // Results from a stale context are ignored for the cache, but subscribers are still
        // notified below, outside the lock.
        if( MatchCurrentContext( e.Context ) )
        {
          if( e.Action == OperationCompletedAction.Fetch )
          {
            OnItemsOperationCompleted( e );
          }
          else
          {
            OnStatResultOperationCompleted( e );
          }
        }
      }

      if( this.OperationCompleted != null )
        this.OperationCompleted( this, e );
    }

    private void OnStatResultOperationCompleted( OperationCompletedEventArgs<DataPath> e )
    {
      // The keys are copied first because assigning through the indexer while enumerating the live
      // key collection would invalidate the enumeration.
      foreach( var statParameters in CachedStatResults.Keys.ToList() )
      {
        var statResults = CachedStatResults[ statParameters ];
        // Only an entry holding the very dummy instance handed out for this operation is replaced.
        // Reference equality keeps an equal-looking result from being overwritten.
        if( object.ReferenceEquals( e.DummyStatResults, statResults ) )
        {
          CachedStatResults[ statParameters ] = e.RealStatResults;
        }
      }
    }

    private void OnItemsOperationCompleted( OperationCompletedEventArgs<DataPath> e )
    {
      if( e.Replacements != null )
      {
        foreach( Tuple<DataPath, DataPath> replacementForItem in e.Replacements )
        {
          // Each dummy is replaced at its own index so positions stay stable. Items already
          // evicted from the cache are skipped.
          int currentIndex = CachedItems.IndexOf( replacementForItem.Item1 );
          if( currentIndex != -1 )
          {
            CachedItems.RemoveAt( currentIndex );
            CachedItems.Insert( currentIndex, replacementForItem.Item2 );
          }
        }
      }

      if( ( e.Deletions != null ) && ( e.Deletions.Count > 0 ) )
      {
        // The min and max start outside any valid index, so if no deleted item is cached, neither
        // branch below removes anything.
        int minDeletedIndex = CachedItems.Count;
        int maxDeletedIndex = -1;

        foreach( DataPath deletedItem in e.Deletions )
        {
          int index = CachedItems.IndexOf( deletedItem );
          if( index >= 0 )
          {
            minDeletedIndex = Math.Min( minDeletedIndex, index );
            maxDeletedIndex = Math.Max( maxDeletedIndex, index );
          }
        }

        // When the operation ended before the first item, everything up to the last deleted index
        // is dropped from the front. Otherwise everything from the first deleted index to the end
        // is dropped. For example, with 10 cached items and deletions at 3 and 6, a forward trim
        // keeps items 0 to 2.
        if( e.Operation.EndPositionObject.IsBeforeFirst )
        {
          if( maxDeletedIndex >= 0 )
            CachedItems.RemoveRange( 0, maxDeletedIndex + 1 );

          // Starting position is a lower bound relative to the beginning of the source.
          UpdateCountInformation( new RelativeOffset( 1, ReferencePoint.BeginningOfSource ), e.Operation.TotalCount );
        }
        else if( minDeletedIndex < CachedItems.Count )
        {
          CachedItems.RemoveRange( minDeletedIndex, CachedItems.Count - minDeletedIndex );

          // Ending position is a lower bound relative to the end of the source.
          UpdateCountInformation( new RelativeOffset( minDeletedIndex, ReferencePoint.EndOfSource ), e.Operation.TotalCount );
        }
      }
      else
      {
        // Without deletions, only the upper bound of the fetched range is needed to refresh the
        // count. The lower bound is discarded.
        EstimateInt64 lowerBound;
        RelativeOffset upperBound;
        ExtractIndexes( e.Context, e.Operation, out lowerBound, out upperBound );

        UpdateCountInformation( upperBound, e.Operation.TotalCount );
      }

      // This runs after the deletions so that spreading only reaches neighbours still in the
      // cache.
      if( e.Replacements != null )
      {
        foreach( Tuple<DataPath, DataPath> replacementForItem in e.Replacements )
        {
          SpreadNewValuesIntoCache( replacementForItem.Item1, replacementForItem.Item2 );
        }
      }
    }

    /// <summary>
    /// Copies the loaded ancestor groups of a newly real item into adjacent cached items, walking
    /// outward in both directions. Each walk stops at the first neighbour that is already fully
    /// loaded.
    /// </summary>
    private void SpreadNewValuesIntoCache( DataPath oldItem, DataPath newItem )
    {
      int newIndex = CachedItems.IndexOf( newItem );
      if( newIndex < 0 )
        return;

      int count = CachedItems.Count;

      // A separate instance is created for each direction because InitializeParentFrom may write
      // into the source's shared ancestors through the target. A fresh copy keeps the second walk
      // from inheriting the first one's state.
      DataPath intializedAncestor = this.ReactiveEnumerator.DataItemFactory.CreateInstance( newItem );
      for( int i = newIndex - 1; i >= 0; --i )
      {
        var item = CachedItems[ i ];
        // A false result means the neighbour is fully loaded, so the walk stops there and items
        // further out are left untouched.
        if( !InitializeParentFrom( item, intializedAncestor ) )
          break;
      }

      intializedAncestor = this.ReactiveEnumerator.DataItemFactory.CreateInstance( newItem );
      for( int i = newIndex + 1; i < count; ++i )
      {
        var item = CachedItems[ i ];
        if( !InitializeParentFrom( item, intializedAncestor ) )
          break;
      }
    }

    private bool InitializeParentFrom( DataPath target, DataPath source )
    {
      if( IsCompletelyInitialized( target ) )
        return false;

      // The last level, which is the leaf item itself, is never copied, only the group levels. A
      // level is overwritten when the source has it loaded or the target does not, so a loaded
      // target level is never replaced by an unloaded one.
      int minDepth = Math.Min( target.Depth, source.Depth ) - 1;
      for( int i = 0; i < minDepth; ++i )
      {
        if( source[ i ].IsLoaded || !target[ i ].IsLoaded )
        {
          target[ i ] = source[ i ];
        }
      }

      return true;
    }

    private bool IsCompletelyInitialized( DataPath item )
    {
      for( int i = item.Depth - 1; i > -1; --i )
      {
        if( !item[i].IsLoaded )
          return false;
      }
      return true;
    }

    /// <summary>
    /// This is a one-shot template consumed by the next BeginChildJumpMoveAndFetch, which then
    /// clears it.
    /// </summary>
    public void SetNextItemTemplate( DataPath template )
    {
      m_useCacheNextItemTemplate = true;
      m_cacheNextItemTemplate = template;
    }

    public void SetPreviousItemTemplate( DataPath template )
    {
      m_useCachePreviousItemTemplate = true;
      m_cachePreviousItemTemplate = template;
    }

    protected override JumpMoveAndFetchAsyncResult BeginChildJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      // The direction is taken from the move count, or from the fetch count when there is no move.
      // The sign gives forward (+1) or backward (-1).
      long expectedMoveOffset = ( parameters.ExpectedMoveCount > 0 ) ? DataUtils.GetUnit( parameters.ExpectedMoveCount ) : DataUtils.GetUnit( parameters.ExpectedFetchCount );
      bool nextItemTemplateShouldBeUsed = false;
      bool previousItemTemplateShouldBeUsed = false;

      if( CachedItems.Count == 0 )
      {
        nextItemTemplateShouldBeUsed = ( expectedMoveOffset > 0 );
        previousItemTemplateShouldBeUsed = ( expectedMoveOffset < 0 );
      }
      else
      {
        // The new range is checked against the cache edges. For example, with 5 cached items,
        // index 2, move 3 and fetch 4, the range runs from 5 to 8, which touches the end, so the
        // next-item template applies.
        int? sourcePositionIndexerIndex = FindIndex( GetContext( parameters ), parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

        if( sourcePositionIndexerIndex.HasValue )
        {
          long firstNewItemIndex = ( long )sourcePositionIndexerIndex + parameters.ExpectedMoveCount;
          long lastNewItemIndex = firstNewItemIndex + ( parameters.ExpectedFetchCount - DataUtils.GetUnit( parameters.ExpectedFetchCount ) );

          // A range starting inside the cache should have been served from it, so reaching a child
          // fetch here is an inconsistent state.
          if( ( firstNewItemIndex >= 0 ) && ( firstNewItemIndex < CachedItems.Count ) )
          {
            throw new DataInternalException();
          }

          nextItemTemplateShouldBeUsed = ( ( firstNewItemIndex <= CachedItems.Count ) && ( lastNewItemIndex >= CachedItems.Count ) )
                                        || ( ( firstNewItemIndex >= CachedItems.Count ) && !( lastNewItemIndex > CachedItems.Count ) );
          previousItemTemplateShouldBeUsed = ( ( firstNewItemIndex <= 0 ) && ( lastNewItemIndex >= 0 ) )
                                        || ( ( firstNewItemIndex >= 0 ) && !( lastNewItemIndex > 0 ) );
        }
      }

      if( nextItemTemplateShouldBeUsed && m_useCacheNextItemTemplate )
      {
        this.ReactiveEnumerator.SetItemTemplateOverride( m_cacheNextItemTemplate );
      }
      else if( previousItemTemplateShouldBeUsed && m_useCachePreviousItemTemplate )
      {
        this.ReactiveEnumerator.SetItemTemplateOverride( m_cachePreviousItemTemplate );
      }

      // Note that if neither the first nor the last item are outside the cache, it will be an entirely cache-based
      // operation, but even them we need to use the call function below to update our ref count information.
      JumpMoveAndFetchAsyncResult asyncResult = base.BeginChildJumpMoveAndFetch( parameters, userCallback, asyncState );

      // The templates and the override are cleared after the begin call, so they affect only the
      // dummies created during this call.
      m_useCacheNextItemTemplate = false;
      m_useCachePreviousItemTemplate = false;
      m_cacheNextItemTemplate = null;
      m_cachePreviousItemTemplate = null;

      this.ReactiveEnumerator.ClearItemTemplateOverride();


      return asyncResult;
    }

    protected override void ExpandGroup( DataPath group )
    {
      // Make sure group will be retrieved again with its sub items.
      if( CachedItems.IndexOf( group ) >= 0 )
      {
        SetNextItemTemplate( group );
      }

      base.ExpandGroup( group );
    }

    protected override int? FindIndex( DataSourceContext context, SourcePosition sourcePosition, long moveCount, int fetchCount )
    {
      if( sourcePosition is DummyPosition<DataPath> )
      {
        DataPath targetItem;
        long incrementToTarget;
        SourcePosition newSourcePosition;
        bool reachEndOfSource;
        Func<DataPath, SourcePosition> sourcePositionFactory;

        // Resolve the dummy position before continuing.
        if( DataUtils.ResolvePosition<DataPath>( ( DummyPosition<DataPath> )sourcePosition, false, out newSourcePosition, out targetItem, out incrementToTarget, out reachEndOfSource, out sourcePositionFactory ) )
        {
          // The index stays -1 when the context no longer matches, so the method then returns null
          // instead of using a stale cache.
          int targetItemIndex = -1;

          // Find the index of the target item.
          lock( this.SyncRoot )
          {
            if( MatchCurrentContext(context) )
            {
              targetItemIndex = CachedItems.IndexOf( targetItem );
            }
          }

          // The target item must exist, or there is a bug somewhere else.
          // If we can't find the target item correct the position, we return null.
          // It means that we don't know the exact position, but it is better to not throw an exception.
          if( targetItemIndex >= 0 )
            return Convert.ToInt32( targetItemIndex + incrementToTarget );
          else
            return null;
        }
        else
        {
          // In this case, resolving the dummy position has resulted in discovering that the target item is a dummy that
          // can't be resolved even after fetching it. Since this situation can happen when fetching group that are above
          // the current TopGroup level, we can't throw an exception here and we must return null to indicate that the
          // index could not be found for this position.
          int? targetItemIndex = base.FindIndex( context, newSourcePosition, moveCount, fetchCount );

          // We must make sure that an unresolved dummy is never returned.
          if( targetItemIndex.HasValue )
            return Convert.ToInt32( targetItemIndex.Value + incrementToTarget );
          else
            return null;
        }
      }
      else if( sourcePosition is DependentPosition<DataPath> )
      {
        // If we are dealing with a dependent position and have already been unable to resolve it since the targetItem
        // would be a dummy, we must not continue with the delegation, otherwise it might be resolved to a valid
        // source position.
        return null;
      }

      return base.FindIndex( context, sourcePosition, moveCount, fetchCount );
    }

    protected override int? FindIndex( DataSourceContext context, DataPath targetItem, long moveCount, int fetchCount )
    {
      // Enter lock immediately if a call to MatchCurrentContext is needed to protect cache.
      lock( this.SyncRoot )
      {
        // Verify no item to perform BinarySearch on.
        var lCachedItems = CachedItems;
        // The cache is read under the lock. A context mismatch means the cache belongs to another
        // sort or group state, so its indexes would mean nothing.
        if( lCachedItems.Count == 0 || !MatchCurrentContext( context ) )
          return null;

        int itemIndex = lCachedItems.IndexOf( targetItem );
        if( itemIndex >= 0 )
          return itemIndex; // Found item don't have to do a binary search.

        // A dummy that is not cached cannot be ordered against real items, since ItemComparer
        // throws on dummies.
        if( m_dataHelper.IsDummy( targetItem ) )
          return null;

        int lowerBound, upperBound;

        // The binary search only covers the contiguous run of non-dummy items found here.
        FindComparableItemsBounds( lCachedItems, out lowerBound, out upperBound );

        if( lowerBound >= upperBound )
          return null;

        itemIndex = lCachedItems.BinarySearch( lowerBound, upperBound - lowerBound, targetItem, new ItemComparer( context, m_dataHelper ) );

        if( itemIndex >= 0 )
          return itemIndex;
        else
          itemIndex = ~itemIndex;

        return AdjustFindIndex( itemIndex, moveCount, fetchCount, true );
      }
    }

    protected override int? FindIndex( DataSourceContext context, SortPosition sortPosition, long moveCount, int fetchCount )
    {
      // Enter lock immediately if a call to MatchCurrentContext is needed to protect cache.
      lock( this.SyncRoot )
      {
        // Verify no item to perform BinarySearch on.
        // Note, we're bypassing the IList indexer since its overriden and will attempt to fetch items.
        var lCachedItems = CachedItems;
        if( lCachedItems.Count == 0 || !MatchCurrentContext( context ) )
          return null;

        int lowerBound, upperBound;

        FindComparableItemsBounds( lCachedItems, out lowerBound, out upperBound );

        if( lowerBound >= upperBound )
          return null;

        // Do a binary search on the cached items.
        SortPositionComparer comparer = new SortPositionComparer( context, m_dataHelper, sortPosition );
        int itemIndex = lCachedItems.BinarySearch( lowerBound, upperBound - lowerBound, comparer.Target, comparer );

        // We are only interested in cached items so don't take the search boundary into consideration.
        bool isOnSortBoundary = ( context.GetCurrentCompleteSortOrder().Count() == sortPosition.SortValues.Count );

        if( itemIndex < 0 )
        {
          itemIndex = ~itemIndex;
          return AdjustFindIndex( itemIndex, moveCount, fetchCount, isOnSortBoundary );
        }
        else
        {
          if( isOnSortBoundary )
            return itemIndex;
          else // Not on sort boundary anymore interpret the position using Start/Next item.
          {
            // On an exact hit with partial keys, the index moves one step toward the matched block
            // so the move or fetch starts beside it instead of inside it.
            switch( sortPosition.StartPosition )
            {
              case StartPosition.Before:
                if( moveCount < 0 )
                  return itemIndex + 1;
                else if( moveCount == 0 && fetchCount < 0 )
                  return itemIndex - 1;
                break;
              default:
                if( moveCount > 0 )
                  return itemIndex - 1;
                break;
            }

            return itemIndex;
          }
        }
      }
    }

    protected sealed override DataSourceContext GetCurrentContext()
    {
      return m_dataHelper.GetContext();
    }

    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        // The delegate is cleared only if it is still ours, so one set by another owner is left in
        // place.
        if( this.ReactiveEnumerator.ShouldPerformFetchDelegate == this.CachedItems.Contains )
        {
          this.ReactiveEnumerator.ShouldPerformFetchDelegate = null;
        }

        this.ReactiveEnumerator.OperationCompleted -= OnOperationCompleted;
      }

      base.Dispose( disposing );
    }

    #region Nested Types

    private class ItemComparer : IComparer<DataPath>
    {
      private readonly DataSourceContext m_context;
      private readonly ReactiveDataHelper m_comparer;

      internal ItemComparer( DataSourceContext context, ReactiveDataHelper comparer )
      {
        if( context == null )
          throw new ArgumentNullException( "context" );

        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        m_context = context;
        m_comparer = comparer;
      }

      public int Compare( DataPath x, DataPath y )
      {
        if( m_comparer.IsDummy( x ) || m_comparer.IsDummy( y ) )
          throw new NotSupportedException();

        return m_comparer.Compare( m_context, x, y );
      }
    }

    /// <summary>
    /// Lets BinarySearch look for something that is not a DataPath by searching for a sentinel
    /// instance. The comparer recognises the sentinel by reference and compares it through
    /// CompareTarget.
    /// </summary>
    private abstract class FakeTargetComparer : IComparer<DataPath>
    {
      /// <summary>
      /// This must be its own instance, because any path that equals it by reference would be taken
      /// for the target.
      /// </summary>
      private static readonly DataPath FakeTarget = new DataPath( new DataItem[ 0 ] ); // Do not use DataUtils.EmptyPath since we are using reference comparison to find the fake target.

      protected FakeTargetComparer()
      { }

      public DataPath Target
      {
        get
        {
          return FakeTarget;
        }
      }

      public int Compare( DataPath x, DataPath y )
      {
        if( object.ReferenceEquals( x, Target ) )
          return CompareTarget( y );
        if( object.ReferenceEquals( y, Target ) )
          return -CompareTarget( x );

        return CompareItems( x, y );
      }

      protected abstract int CompareTarget( DataPath item );
      protected abstract int CompareItems( DataPath x, DataPath y );
    }

    private class SortPositionComparer : ReactiveCacheEnumerator.FakeTargetComparer
    {
      private readonly DataSourceContext m_context;
      private readonly ReactiveDataHelper m_comparer;
      private readonly SortPosition m_position;

      internal SortPositionComparer( DataSourceContext context, ReactiveDataHelper comparer, SortPosition position )
      {
        if( context == null )
          throw new ArgumentNullException( "context" );

        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        if( position == null )
          throw new ArgumentNullException( "position" );

        m_context = context;
        m_comparer = comparer;
        m_position = position;
      }

      protected override int CompareTarget( DataPath item )
      {
        // Dummies compare as less than the target. They are normally kept outside the search range
        // by FindComparableItemsBounds.
        if( m_comparer.IsDummy( item ) )
          return -1;

        return m_comparer.Compare( m_context, m_position, item );
      }

      protected override int CompareItems( DataPath x, DataPath y )
      {
        if( m_comparer.IsDummy( x ) || m_comparer.IsDummy( y ) )
          return -1;

        return m_comparer.Compare( m_context, x, y );
      }
    }

    private class DummyDelimiter : ReactiveCacheEnumerator.FakeTargetComparer
    {
      private readonly ReactiveDataHelper m_comparer;
      private readonly bool m_isFirstItemADummy;

      internal DummyDelimiter( ReactiveDataHelper comparer, bool isFirstItemADummy )
      {
        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

         m_comparer = comparer;
         m_isFirstItemADummy = isFirstItemADummy;
      }

      protected override int CompareTarget( DataPath item )
      {
        // The target sorts after every item on the same side as the first item and before the
        // rest. The search therefore never matches, and its complement is the first index past the
        // boundary between dummies and real items.
        return ( m_comparer.IsDummy( item ) != m_isFirstItemADummy ) ? -1 : 1;
      }

      protected override int CompareItems( DataPath x, DataPath y )
      {
        // Searching with this sentinel never compares two items, so reaching this is a misuse.
        throw new InvalidOperationException();
      }
    }

    #endregion

    #region Private Fields

    private readonly ReactiveDataHelper m_dataHelper;

    private DataPath m_cacheNextItemTemplate;
    private DataPath m_cachePreviousItemTemplate;
    private bool m_useCacheNextItemTemplate;
    private bool m_useCachePreviousItemTemplate;

    #endregion

    #region Private Methode

    private void FindComparableItemsBounds( List<DataPath> items, out int lowerBound, out int upperBound )
    {
      if( items == null )
        throw new ArgumentNullException( "items" );

      // The inverted bounds signal "nothing searchable". Callers check lowerBound >= upperBound.
      lowerBound = Int32.MaxValue;
      upperBound = Int32.MinValue;

      if( items.Count == 0 )
        return;

      bool firstItemIsADummy = m_dataHelper.IsDummy( items.First() );
      bool lastItemIsADummy = m_dataHelper.IsDummy( items.Last() );

      // All cached items are dummies, no point in performing a binary search.
      if( firstItemIsADummy && lastItemIsADummy )
        return;

      lowerBound = 0;
      upperBound = items.Count;

      if( firstItemIsADummy || lastItemIsADummy )
      {
        var target = new DummyDelimiter( m_dataHelper, firstItemIsADummy );

        int itemIndex = items.BinarySearch( target.Target, target );
        // The search never finds the sentinel, so the complement is the boundary index. For
        // example, in [D, D, R, R] the boundary is 2, which becomes the lower bound.
        itemIndex = ~itemIndex;

        if( firstItemIsADummy )
          lowerBound = itemIndex;
        else
          upperBound = itemIndex;
      }
    }

    #endregion
  }
}
