/*
 * Keeps an ordered window of DataPath items from a child async enumerator, so that jump, move and
 * fetch requests can be answered from memory when possible. Along with the window it tracks the
 * first item's distance from BeforeFirst or AfterLast and a total item count, and either value may
 * be exact or an estimate. BeginJumpMoveAndFetch first serves what it can from the window and asks
 * the child only for the rest. EndJumpMoveAndFetch merges the child's items back into the window,
 * trims it to CacheSize and joins both parts into one result. Stat results are memoized per
 * parameter set, and data-change events from the child reposition cached items and correct the
 * offset and count before being forwarded. All mutable state is guarded by SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xceed.Wpf.Data
{
  internal abstract class CacheEnumerator : AsyncParentEnumerator<DataPath>, ICachingEnumerator
  {
    /// <summary>
    /// Begin and End methods stamp and check these ids on their async results, so an IAsyncResult
    /// from one operation cannot be ended through the other.
    /// </summary>
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid GetStatValuesCallId = DataUtils.CreateCallId();

    private readonly IContextualCompareHelper m_compareHelper;
    private readonly IContextualItemHelper m_itemHelper;

    // Cached values
    private List<DataPath> m_cachedItems = new List<DataPath>();
    /// <summary>
    /// Keyed by StatParameters whose context is already resolved, so results computed under
    /// different contexts stay apart. Only ResetCache empties it.
    /// </summary>
    private Dictionary<StatParameters, StatResults> m_cachedStatResults = new Dictionary<StatParameters, StatResults>();

    /// <summary>
    /// Target upper bound for m_cachedItems. The list may exceed it between a merge and the
    /// following TrimCache call.
    /// </summary>
    private int m_cacheSize;
    /// <summary>
    /// Total item count of the source, or null when unknown. IsEstimate marks a value that cannot
    /// be relied on for limit tests.
    /// </summary>
    private EstimateInt64 m_totalItemCount;
    /// <summary>
    /// Distance of m_cachedItems[0] from its reference point. With BeforeFirst, a value of 1 means
    /// the first cached item is the first source item. With AfterLast, the value equals the cache
    /// count when the last cached item is the last source item. For example, with 10 items in
    /// total, the 8th item sits at BeforeFirst 8 or at AfterLast 10 - 8 + 1 = 3.
    /// </summary>
    private RelativeOffset m_firstItemOffset;

    /// <summary>
    /// Set by Dispose. The group operations, ChildDataChanged, TransformDataSourceChangedEventArgs
    /// and EndJumpMoveAndFetch then return early.
    /// </summary>
    private bool m_disposed;

    /// <summary>
    /// A cacheSize of zero is allowed, and it makes every later TrimCache empty the window.
    /// </summary>
    protected CacheEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IContextualCompareHelper compareHelper, IContextualItemHelper itemHelper, int cacheSize )
      : base( childEnumerator )
    {
      if( compareHelper == null )
        throw new ArgumentNullException( "compareHelper" );
      if( itemHelper == null )
        throw new ArgumentNullException( "itemHelper" );
      if( cacheSize < 0 )
        throw new ArgumentOutOfRangeException( "cacheSize", "cacheSize must be greater than or equal to zero." );

      m_compareHelper = compareHelper;
      m_itemHelper = itemHelper;
      m_cacheSize = cacheSize;
    }

    /// <summary>
    /// True only when the start limit is known exactly. A Maybe result, such as one from an
    /// estimated offset, reads as false.
    /// </summary>
    protected bool IsCacheAtStart
    {
      get
      {
        lock( this.SyncRoot )
        {
          return ( this.CalculateCacheLimitPosition( true ) == CachePositionState.Yes );
        }
      }
    }

    /// <summary>
    /// True only when the last cached item is proven to be the last source item.
    /// </summary>
    protected bool IsCacheAtEnd
    {
      get
      {
        lock( this.SyncRoot )
        {
          return ( this.CalculateCacheLimitPosition( false ) == CachePositionState.Yes );
        }
      }
    }

    protected IContextualCompareHelper CompareHelper
    {
      get
      {
        return m_compareHelper;
      }
    }

    protected IContextualItemHelper ItemHelper
    {
      get
      {
        return m_itemHelper;
      }
    }

    internal int CacheSize
    {
      get
      {
        lock( this.SyncRoot )
        {
          return m_cacheSize;
        }
      }

      private set
      {
        lock( this.SyncRoot )
        {
          m_cacheSize = value;
        }
      }
    }

    /// <summary>
    /// Returns the live list without locking, so callers must hold SyncRoot while reading or
    /// changing it.
    /// </summary>
    internal List<DataPath> CachedItems
    {
      get
      {
        return m_cachedItems;
      }
    }

    internal EstimateInt64 TotalItemCount
    {
      get
      {
        lock( this.SyncRoot )
        {
          return m_totalItemCount;
        }
      }
      set
      {
        lock( this.SyncRoot )
        {
          m_totalItemCount = value;
        }
      }
    }

    internal IDictionary<StatParameters, StatResults> CachedStatResults
    {
      get
      {
        return m_cachedStatResults;
      }
    }

    internal RelativeOffset FirstItemOffset
    {
      get
      {
        return m_firstItemOffset;
      }
    }

    /// <summary>
    /// Both limits known means the window holds the whole source. CacheJumpMoveAndFetch uses this
    /// so that an empty window can still answer for an empty source.
    /// </summary>
    private bool IsCacheComplete
    {
      get
      {
        lock( this.SyncRoot )
        {
          return ( this.IsCacheAtStart && this.IsCacheAtEnd );
        }
      }
    }

    /// <summary>
    /// A null context stands for the current one, and a mismatched context is refused. The subclass
    /// hook runs only after the base operation succeeds, and it runs inside the lock so the window
    /// changes together with the grouping state.
    /// </summary>
    public sealed override bool ExpandGroups( DataSourceContext context )
    {
      lock( this.SyncRoot )
      {
        if( m_disposed )
          return false;

        if( context == null )
        {
          context = this.GetCurrentContext();
        }
        else if( !this.MatchCurrentContext( context ) )
        {
          return false;
        }

        bool result = base.ExpandGroups( context );

        if( result )
        {
          this.ExpandGroups();
        }

        return result;
      }
    }

    /// <summary>
    /// Same pattern as ExpandGroups. The hook receives the group returned by the base call, not the
    /// one passed in.
    /// </summary>
    public sealed override DataPath ExpandGroup( DataSourceContext context, DataPath group )
    {
      lock( this.SyncRoot )
      {
        if( m_disposed )
          return null;

        if( context == null )
        {
          context = this.GetCurrentContext();
        }
        else if( !this.MatchCurrentContext( context ) )
        {
          return null;
        }

        DataPath expandedGroup = base.ExpandGroup( context, group );

        if( expandedGroup != null )
        {
          this.ExpandGroup( expandedGroup );
        }

        return expandedGroup;
      }
    }

    /// <summary>
    /// Same pattern as ExpandGroups. The hook runs only when the base collapse reports success.
    /// </summary>
    public sealed override bool CollapseGroups( DataSourceContext context )
    {
      lock( this.SyncRoot )
      {
        if( m_disposed )
          return false;

        if( context == null )
        {
          context = this.GetCurrentContext();
        }
        else if( !this.MatchCurrentContext( context ) )
        {
          return false;
        }

        bool result = base.CollapseGroups( context );

        if( result )
        {
          this.CollapseGroups();
        }

        return result;
      }
    }

    /// <summary>
    /// Same pattern as ExpandGroup, with a null result meaning nothing was collapsed and the hook
    /// is skipped.
    /// </summary>
    public sealed override DataPath CollapseGroup( DataSourceContext context, DataPath group )
    {
      lock( this.SyncRoot )
      {
        if( m_disposed )
          return null;

        if( context == null )
        {
          context = this.GetCurrentContext();
        }
        else if( !this.MatchCurrentContext( context ) )
        {
          return null;
        }

        DataPath collapsedGroup = base.CollapseGroup( context, group );

        if( collapsedGroup != null )
        {
          this.CollapseGroup( collapsedGroup );
        }

        return collapsedGroup;
      }
    }

    /// <summary>
    /// Empty hooks for subclasses. The public group methods always call them while holding
    /// SyncRoot.
    /// </summary>
    protected virtual void ExpandGroups()
    {
    }

    protected virtual void ExpandGroup( DataPath group )
    {
    }

    protected virtual void CollapseGroups()
    {
    }

    protected virtual void CollapseGroup( DataPath group )
    {
    }

    /// <summary>
    /// Parameters without a context fall back to the current one, so cache lookups and stat keys
    /// always carry a concrete context.
    /// </summary>
    protected DataSourceContext GetContext( JumpMoveAndFetchParameters parameters )
    {
      DataSourceContext context = parameters.Context;
      if( context == null )
      {
        context = this.GetCurrentContext();
      }
      return context;
    }

    protected DataSourceContext GetContext( StatParameters parameters )
    {
      DataSourceContext context = parameters.Context;
      if( context == null )
      {
        context = this.GetCurrentContext();
      }
      return context;
    }

    protected abstract DataSourceContext GetCurrentContext();

    protected bool MatchCurrentContext( DataSourceContext context )
    {
      return object.Equals( context, this.GetCurrentContext() );
    }

    /// <summary>
    /// Called before a request goes to the child. An argument set to true means that side of the
    /// cache is still a proven limit. When either side is not proven, the total becomes an
    /// estimate. An exact offset measured from an unproven side is re-expressed from the other side
    /// with an exact total, or marked estimate when no exact total exists.
    /// </summary>
    internal void InvalidateCountInformation( bool beforeFirstToFirstItemReliable = false, bool afterLastToLastItemReliable = false )
    {
      lock( this.SyncRoot )
      {
        if( !beforeFirstToFirstItemReliable || !afterLastToLastItemReliable )
        {
          if( ( m_firstItemOffset != null ) && !m_firstItemOffset.IsEstimate )
          {
            bool offsetToBeforeFirst = ( m_firstItemOffset.ReferencePosition == ReferencePoint.BeforeFirst );
            // The offset is kept as it is when its own reference side is still reliable.
            if( !( ( beforeFirstToFirstItemReliable && offsetToBeforeFirst )
              || ( afterLastToLastItemReliable && !offsetToBeforeFirst ) ) )
            {
              if( ( m_totalItemCount != null ) && !m_totalItemCount.IsEstimate )
              {
                // Flips the reference point, for example BeforeFirst 8 with a total of 10 becomes
                // AfterLast 10 - 8 + 1 = 3.
                RelativeOffset newFirstItemOffset = new RelativeOffset( m_totalItemCount.Value - m_firstItemOffset.Value + 1L, offsetToBeforeFirst ? ReferencePoint.AfterLast : ReferencePoint.BeforeFirst );

                m_firstItemOffset = newFirstItemOffset;

                // If the side now used as reference is also unproven, the flipped value is kept
                // but marked as an estimate.
                if( ( !beforeFirstToFirstItemReliable && ( m_firstItemOffset.ReferencePosition == ReferencePoint.BeforeFirst ) )
                  || ( !afterLastToLastItemReliable && ( m_firstItemOffset.ReferencePosition == ReferencePoint.AfterLast ) ) )
                {
                  m_firstItemOffset = m_firstItemOffset.ToEstimate();
                }
              }
              else
              {
                m_firstItemOffset = m_firstItemOffset.ToEstimate();
              }
            }
          }

          m_totalItemCount = m_totalItemCount.ToEstimate();
        }

        // Passing the adjusted values through UpdateCountInformation stores them, estimates
        // included, by way of its final assignments, and rechecks the cache limits against them.
        this.UpdateCountInformation( m_firstItemOffset, m_totalItemCount );
      }
    }

    /// <summary>
    /// Merges a new offset and total into the stored ones and keeps the window consistent with
    /// them. Exact values are stored at once. Cached items that the new offset places before the
    /// source start or past its end are dropped. Incoming values that would turn a known cache
    /// limit into an unknown one are discarded. Null arguments leave the matching field unchanged.
    /// </summary>
    internal void UpdateCountInformation( RelativeOffset firstItemOffset, EstimateInt64 totalCount )
    {
      lock( this.SyncRoot )
      {
        //If we received a new firstItemOffset with new reference point, we need to discard the totalCount because the new one is more reliable.
        // Except if the new totalCount is exact
        if( ( firstItemOffset != null ) && ( m_firstItemOffset != null ) && ( firstItemOffset.ReferencePosition != m_firstItemOffset.ReferencePosition ) )
        {
          // Old BeforeFirst 8 plus new AfterLast 3 gives a total of 8 + 3 - 1 = 10, because both
          // measure the same first item.
          if( ( totalCount == null ) || ( totalCount.IsEstimate && !firstItemOffset.IsEstimate && !m_firstItemOffset.IsEstimate ) )
          {
            // We know the new first item Offset and the old totalCount that can be both useful to calculate the totalCount since both are exact.

            // Both offsets are expressing the distance toward the point of reference they have, thus, taking the total will always be the addition of them
            // minus the duplicated item.
            totalCount = firstItemOffset.EstimateValue + m_firstItemOffset.EstimateValue;
            totalCount -= 1;
          }
        }

        //When receiving to those kind of data, we need to make a copy to avoid affecting the Offsets that we received.
        //Note that if we refresh the total count, the caching the item in this iteration might fail
        bool isOffsetPreciseEnough = ( firstItemOffset != null ) && ( !firstItemOffset.IsEstimate );
        // Only exact values are stored at this point. Estimates can still be stored by the final
        // assignments below if they survive the limit checks.
        bool isTotalPreciseEnough = ( totalCount != null ) && ( !totalCount.IsEstimate );

        if( isTotalPreciseEnough )
        {
          m_totalItemCount = totalCount;
        }

        if( isOffsetPreciseEnough )
        {
          m_firstItemOffset = firstItemOffset;
        }

        // Adjust the count and number of cached item that that were calculated when the previous values were not yet updated.
        if( isOffsetPreciseEnough )
        {
          // Converts the exact offset to the opposite reference using the exact total. The result
          // is null when no exact total exists, and then only the offset's own side can be
          // checked.
          EstimateInt64 calculatedTotal = ( ( m_totalItemCount != null ) && !m_totalItemCount.IsEstimate )
                                            ? (EstimateInt64)( m_totalItemCount.Value - m_firstItemOffset.Value + 1 )
                                            : null;

          EstimateInt64 currentItemBeforeFirstItem = ( m_firstItemOffset.ReferencePosition == ReferencePoint.BeforeFirst )
                                                      ? m_firstItemOffset.EstimateValue
                                                      : calculatedTotal;

          EstimateInt64 currentItemAfterLastItem = ( m_firstItemOffset.ReferencePosition == ReferencePoint.AfterLast )
                                                    ? m_firstItemOffset.EstimateValue
                                                    : calculatedTotal;


          //Now convert the offset adjustment in number of elements and determine if any of caches needs to be adjusted.
          if( ( currentItemBeforeFirstItem != null ) && ( currentItemBeforeFirstItem.Value <= 0 ) )
          {
            // A distance from BeforeFirst of 0 or less means the leading items lie at or before
            // the start. A value of 0 drops 1 item and a value of -2 drops 3, and both offsets
            // then move by that count.
            int numberOfCacheItemToRemove = Convert.ToInt32( -currentItemBeforeFirstItem.Value + 1 );

            m_cachedItems.RemoveRange( 0, numberOfCacheItemToRemove );

            //Update the offset according to the items removed.
            m_firstItemOffset = DataUtils.CalculateRelativeOffset( m_firstItemOffset, numberOfCacheItemToRemove );
            firstItemOffset = DataUtils.CalculateRelativeOffset( firstItemOffset, numberOfCacheItemToRemove );
          }

          if( ( currentItemAfterLastItem != null ) && ( currentItemAfterLastItem.Value < m_cachedItems.Count ) )
          {
            // A distance from AfterLast below the cache count means trailing items lie past the
            // end. With 5 cached items and a distance of 3, the last 2 items are removed.
            int numberOfCacheItemToRemove = Convert.ToInt32( m_cachedItems.Count - currentItemAfterLastItem.Value );

            m_cachedItems.RemoveRange( Convert.ToInt32( m_cachedItems.Count - numberOfCacheItemToRemove ), numberOfCacheItemToRemove );
          }
        }

        if( firstItemOffset != null )
        {
          //The countAfter requested will have to be adjusted if we are not at the last cached Item.
          //If we are not adjustedFirstItemOffset the one of Cache if exact or the calculation done when we were at the last items.
          if( ( ( firstItemOffset.ReferencePosition == ReferencePoint.BeforeFirst ) && ( firstItemOffset.Value <= 0 ) )
            || ( ( firstItemOffset.ReferencePosition == ReferencePoint.AfterLast ) && ( firstItemOffset.Value < m_cachedItems.Count ) ) )
          {
            // An incoming offset that would still place the window outside the source is replaced
            // by the stored offset, which was just corrected above.
            firstItemOffset = m_firstItemOffset;
          }
        }

        if( ( totalCount != null ) && ( totalCount.Value < m_cachedItems.Count ) )
        {
          // A total below the number of cached items is replaced by the stored total.
          totalCount = m_totalItemCount;
        }

        //Now ensure the cache state will remain accurate, otherwise set the state to a Maybe state..
        bool previousIsCacheStart = this.IsCacheAtStart;
        bool previousIsCacheEnd = this.IsCacheAtEnd;

        // The static overload evaluates the limits with the candidate values, without storing
        // them.
        bool newIsCacheStart = ( CalculateCacheLimitPosition( true, m_cachedItems.Count, firstItemOffset, totalCount ) == CachePositionState.Yes );
        bool newIsCacheEnd = ( CalculateCacheLimitPosition( false, m_cachedItems.Count, firstItemOffset, totalCount ) == CachePositionState.Yes );

        //If we were at the first Item of the Cache and the information is not preciseEnough to confirm that the Start of the cache is still known, revert the change.
        if( ( previousIsCacheStart ) && ( !newIsCacheStart ) )
        {
          // Losing a proven start drops the new offset. The total is also dropped when the stored
          // offset is measured from AfterLast, because the start limit is then derived through
          // that total.
          firstItemOffset = null;
          if( m_firstItemOffset.ReferencePosition == ReferencePoint.AfterLast )
          {
            totalCount = null;
          }
        }

        //If we were at the last Item of the Cache and the information is not preciseEnough to confirm that the End of the cache is still known, revert the change.
        if( ( previousIsCacheEnd ) && ( !newIsCacheEnd ) )
        {
          // This is the mirror case for the end limit. The total is dropped when the stored offset
          // is measured from BeforeFirst, because the end limit is then derived through that
          // total.
          firstItemOffset = null;
          if( m_firstItemOffset.ReferencePosition == ReferencePoint.BeforeFirst )
          {
            totalCount = null;
          }
        }

        if( firstItemOffset != null )
        {
          m_firstItemOffset = firstItemOffset;
        }

        if( totalCount != null )
        {
          m_totalItemCount = totalCount;
        }
      }
    }


    /// <summary>
    /// Evaluates one limit against the stored count, offset and total.
    /// </summary>
    private CachePositionState CalculateCacheLimitPosition( bool atStartPosition )
    {
      lock( this.SyncRoot )
      {
        return CalculateCacheLimitPosition( atStartPosition, m_cachedItems.Count, m_firstItemOffset, m_totalItemCount );
      }
    }

    private enum CachePositionState
    {
      /// <summary>
      /// Maybe is returned when the offset or the derived distance is missing or estimated.
      /// </summary>
      Maybe, Yes, No,
    }


    /// <summary>
    /// At the start, Yes means the first item is at distance 1 or less from BeforeFirst. At the
    /// end, Yes means the first item's distance from AfterLast is no more than the cache count. For
    /// example, 3 cached items at AfterLast 3 reach the end, while AfterLast 4 leaves one item
    /// beyond.
    /// </summary>
    private static CachePositionState CalculateCacheLimitPosition( bool atStartPosition, int cacheCount, RelativeOffset offset, EstimateInt64 totalCount )
    {
      EstimateInt64 offsetValue = CalculateLimitOffset( atStartPosition, offset, totalCount );

      CachePositionState result = CachePositionState.Maybe;

      if( ( offsetValue != null ) && !offsetValue.IsEstimate )
      {
        if( atStartPosition )
        {
          result = ( offsetValue.Value <= 1 ) ? CachePositionState.Yes : CachePositionState.No;
        }
        else
        {
          result = ( offsetValue.Value <= cacheCount ) ? CachePositionState.Yes : CachePositionState.No;
        }
      }
      else if( ( cacheCount == 0 ) && ( totalCount == 0 ) )
      {
        // An empty window over a total of zero is at both limits even when no offset is known.
        result = CachePositionState.Yes;
      }

      return result;
    }


    /// <summary>
    /// Returns the first item's distance from the requested side. When the offset uses the other
    /// side, the distance is derived as total - value + 1. It is null when the offset is null, or
    /// when it uses the other side and no total is known.
    /// </summary>
    private static EstimateInt64 CalculateLimitOffset( bool beforeFirstOffset, RelativeOffset providedOffset, EstimateInt64 totalCount )
    {
      EstimateInt64 result = null;
      if( providedOffset != null )
      {
        if( ( providedOffset.ReferencePosition == ReferencePoint.BeforeFirst && beforeFirstOffset )
          || ( providedOffset.ReferencePosition != ReferencePoint.BeforeFirst && !beforeFirstOffset ) )
        {
          result = providedOffset.EstimateValue;
        }
        else if( totalCount != null )
        {
          result = totalCount - providedOffset.EstimateValue + 1;
        }
      }

      return result;
    }

    /// <summary>
    /// The key is rebuilt with the resolved context so it matches entries stored by
    /// EndGetStatValues. A cache hit completes synchronously with the stored result, and a miss
    /// starts the base stat call.
    /// </summary>
    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      DataSourceContext effectiveContext = this.GetContext( parameters );
      parameters = new StatParameters( parameters.StatFunctions, parameters.TargetPath, effectiveContext );

      ContextAsyncResult parentAr = new ContextAsyncResult( GetStatValuesCallId, userCallback, asyncState );
      parentAr.CallContext = parameters;

      StatResults cachedResults;

      bool result;
      lock( this.SyncRoot )
      {
        result = m_cachedStatResults.TryGetValue( parameters, out cachedResults );
      }

      if( result )
      {
        parentAr.StartSync( cachedResults );
      }
      else
      {
        parentAr.Start(
          ( callback, state ) => base.BeginGetStatValues( parameters, callback, state ),
          ( pAr, childAr ) => new DependentCallResult( base.EndGetStatValues( childAr ) ) );
      }


      return parentAr;
    }


    /// <summary>
    /// The call context carries the resolved parameters as the cache key. When two misses with
    /// equal keys run at once, the first to end stores its result and the later one is only
    /// returned, not stored.
    /// </summary>
    public override StatResults EndGetStatValues( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetStatValuesCallId );

      StatResults result = asyncResult.GetCallResult<StatResults>();

      StatParameters parameters = (StatParameters)( (ContextAsyncResult)asyncResult ).CallContext;

      lock( this.SyncRoot )
      {
        if( !m_cachedStatResults.ContainsKey( parameters ) )
        {
          m_cachedStatResults.Add( parameters, result );
        }
      }

      return result;
    }

    /// <summary>
    /// Tries the cache under the lock first. If the cache cannot satisfy the request, what it
    /// produced is kept on the async result and the child is asked only for the rest.
    /// </summary>
    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      CheckMoveAndFetchParameters( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );
      DataSourceContext context = GetContext( parameters );
      parameters = parameters.CreateWithNewContext( context );

      CacheJumpAsyncResult parentAr = new CacheJumpAsyncResult( JumpMoveAndFetchCallId, userCallback, asyncState, parameters );

      long actualMoveCount;
      IList<DataPath> fetchedItems;
      SourcePosition cacheEndPosition;
      bool haveAllDataFromCache;
      int? sourcePositionIndex;
      RelativeOffset cacheEndPositionOffset;
      EstimateInt64 cacheTotalCount;
      bool providedDataComplete;

      lock( this.SyncRoot )
      {
        providedDataComplete = this.CacheJumpMoveAndFetch( parameters, out actualMoveCount, out fetchedItems, out cacheEndPosition, out sourcePositionIndex, out haveAllDataFromCache, out cacheEndPositionOffset, out cacheTotalCount );
      }

      // Since the results could be obtained entirely from cache, don't call the child
      if( haveAllDataFromCache )
      {
        // Synchronous completion, so EndJumpMoveAndFetch finds a ready result and never contacts
        // the child.
        parentAr.StartSync( new JumpMoveAndFetchResult<DataPath>( parentAr, actualMoveCount, fetchedItems, providedDataComplete, cacheEndPosition, cacheEndPositionOffset, cacheTotalCount ) );
        return parentAr;
      }
      else
      {
        // Count information is loosened before asking the child, because the source may have
        // changed at the sides whose limits are not proven.
        this.InvalidateCountInformation( this.IsCacheAtStart, this.IsCacheAtEnd );

        // Adjust parameters
        long childMove = parameters.ExpectedMoveCount;
        int childFetch = parameters.ExpectedFetchCount;
        bool childApproximateMove = parameters.ApproximateMove;
        SourcePosition childFetchStart = parameters.SourcePosition;

        // When the cache returned items, the child continues from the last cached item returned,
        // moves one fetch unit past it and fetches what is still missing. With a unit of 1, a
        // forward fetch of 10 that the cache served with 4 items leaves a child move of 1 and a
        // fetch of 6.
        if( fetchedItems != null )
        {
          int unit = DataUtils.GetUnit( parentAr.ExpectedFetchCount );
          childMove = unit;
          childFetch -= fetchedItems.Count * unit;
          childFetchStart = cacheEndPosition;
        }
        else if( actualMoveCount != 0 )
        {
          // When the cache only moved, the child finishes the move from where the cache stopped. A
          // move of 20 with 7 done in cache leaves a child move of 13.
          childMove -= actualMoveCount;
          childFetchStart = cacheEndPosition;
        }

        // CombineResults reads these values later to put the cached part in front of the child's
        // result.
        parentAr.CacheData = fetchedItems;
        parentAr.CacheMove = actualMoveCount;
        parentAr.CacheEndPositionOffset = cacheEndPositionOffset;
        parentAr.CacheTotalCount = cacheTotalCount;

        // No completion function is passed here. EndJumpMoveAndFetch ends the child call itself
        // through LastIAsyncResult.
        parentAr.Start(
          ( callback, state ) => this.BeginChildJumpMoveAndFetch( new JumpMoveAndFetchParameters( childFetchStart, childMove, childFetch, childApproximateMove, context ), callback, state ),
          null );

        return parentAr;
      }
    }


    /// <summary>
    /// Subclasses can override this to route the remaining request differently. By default it goes
    /// straight to the child enumerator.
    /// </summary>
    protected virtual JumpMoveAndFetchAsyncResult BeginChildJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return this.ChildEnumeratorTyped.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }


    /// <summary>
    /// Joins the cached part and the child's part of one request into a single result.
    /// </summary>
    private JumpMoveAndFetchResult<DataPath> CombineResults( CacheJumpAsyncResult cacheAsyncResult, JumpMoveAndFetchResult<DataPath> childResult )
    {
      List<DataPath> cacheData = cacheAsyncResult.CacheData as List<DataPath>;

      // If cache data isn't a List<DataPath>, clone it into one so we can use AddRange on it later
      if( ( cacheData == null ) && ( cacheAsyncResult.CacheData != null ) )
      {
        // This won't really happen since when we have data in the cache
        // we return the actual List
        cacheData = new List<DataPath>( cacheAsyncResult.CacheData );
      }

      long? actualMoveCount = null;

      // When the cache already made the whole move, its count is final. Otherwise the child's
      // actual move is added to it, and the total move stays null when the child's move is
      // unknown.
      if( cacheAsyncResult.CacheMove != cacheAsyncResult.ExpectedMoveCount )
      {
        if( childResult.ActualMoveCount.HasValue )
        {
          actualMoveCount = cacheAsyncResult.CacheMove + childResult.ActualMoveCount.Value;
        }
      }
      else
      {
        actualMoveCount = cacheAsyncResult.CacheMove;
      }

      // Combine fetched data
      ICollection<DataPath> fetchedItems = null;

      // Cached items come first because they precede the child's items in fetch direction. The
      // child's items are appended to the cached list itself.
      if( cacheData != null )
      {
        if( childResult.FetchedItems != null )
        {
          cacheData.AddRange( childResult.FetchedItems );
        }

        fetchedItems = cacheData;
      }
      else
      {
        fetchedItems = childResult.FetchedItems;
      }

      // Either returns the position of the last item fetched + 1 unit
      // either the endOffsetPosition of the child with the data of cached added since.
      RelativeOffset endPositionOffset = null;
      EstimateInt64 totalCount = null;
      if( childResult.EndPositionOffset == null )
      {
        // Without an end offset from the child, the end offset is derived from the cache's end
        // offset. The distance added is the child's fetch displacement plus either the child's
        // actual move, or one fetch unit when the cache move equals the child's move.
        long distance = childResult.GetFetchDisplacement();
        distance += cacheAsyncResult.CacheMove != childResult.ActualMoveCount.Value ? childResult.ActualMoveCount.Value : childResult.GetFetchUnit();
        endPositionOffset = DataUtils.CalculateRelativeOffset( cacheAsyncResult.CacheEndPositionOffset, distance );
      }
      else
      {
        endPositionOffset = childResult.EndPositionOffset;
      }

      if( childResult.TotalCount != null )
      {
        totalCount = childResult.TotalCount;
      }
      else
      {
        // The cache's exact total is kept only while the combined move and fetch stay within it.
        // For example, with a total of 10, a move of 8 and a fetch displacement of 5 reach 13, so
        // the total is marked as an estimate.
        totalCount = cacheAsyncResult.CacheTotalCount;

        //Now if we have a total Count, that we know is filled with exact value, we want to show an acurrate estimate (we want to enforce the estimate state of the number).
        if( ( totalCount != null ) && !totalCount.IsEstimate && actualMoveCount.HasValue )
        {
          //We know for a fact that if the actualMoveCount is bigger than the cached count, it will go out of bound.
          if( Math.Abs( actualMoveCount.Value ) > totalCount.Value )
          {
            totalCount = totalCount.ToEstimate();
          }
          else
          {
            //We do not know yet if the fetch count will exceed the total Count
            int fetchDistance = childResult.GetFetchDisplacement();

            if( Math.Abs( actualMoveCount.Value + fetchDistance ) > totalCount.Value )
            {
              totalCount = totalCount.ToEstimate();
            }
          }
        }
      }

      return new JumpMoveAndFetchResult<DataPath>( cacheAsyncResult, actualMoveCount, fetchedItems, childResult.Result, childResult.EndPositionObject, endPositionOffset, totalCount );
    }


    /// <summary>
    /// Returns null after disposal. A request completed synchronously from cache already holds its
    /// result. Otherwise the child call is ended, merged into the window and trimmed, and then
    /// combined with the cached part.
    /// </summary>
    public override JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      if( m_disposed )
        return null;

      jumpMoveAndFetchAsyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );

      CacheJumpAsyncResult parentAr = (CacheJumpAsyncResult)jumpMoveAndFetchAsyncResult;

      // Handle parent AR previously completed sync
      var result = parentAr.GetCallResult<JumpMoveAndFetchResult<DataPath>>();

      if( result != null )
        return result;

      // Get back our results, diplacing them by cacheDataCount
      JumpMoveAndFetchResult<DataPath> childResult = this.ChildEnumeratorTyped.EndJumpMoveAndFetch( (JumpMoveAndFetchAsyncResult)parentAr.LastIAsyncResult );

      lock( this.SyncRoot )
      {
        // Merge results with Cache
        if( this.MergeResult( parentAr.Context, childResult ) )
        {
          if( ( childResult.FetchedItems != null ) && ( childResult.FetchedItems.Count > 0 ) )
          {
            // For a forward fetch, the trim limit lets up to Count - 1 items be removed from the
            // start, keeping the newest items at the end. For a backward fetch, the limit of 0
            // makes all removals come from the end.
            int topLimitIndex = jumpMoveAndFetchAsyncResult.IsFetchingForward() ? m_cachedItems.Count - 1 : 0;
            this.TrimCache( topLimitIndex );
          }
        }
      }

      try
      {
        return this.CombineResults( parentAr, childResult );
      }
      catch
      {
        throw;
      }
    }


    /// <summary>
    /// Serves a request from the window alone. The out parameter complete is true only when the
    /// cached data fully answers the request. The return value passes on FetchCacheData's
    /// completeness, or true when the cache could not be used at all.
    /// </summary>
    protected bool CacheJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, out long actualMoveCount, out IList<DataPath> fetchedItems, out SourcePosition endPosition, out int? sourcePositionIndex, out bool complete, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      SourcePosition sourcePosition = parameters.SourcePosition;
      long expectedMoveCount = parameters.ExpectedMoveCount;
      int expectedFetchCount = parameters.ExpectedFetchCount;
      DataSourceContext contextUsed = this.GetContext( parameters );

      bool resultComplete;

      sourcePositionIndex = null;

      lock( this.SyncRoot )
      {
        if( this.MatchCurrentContext( contextUsed ) )
        {
          // The source position is looked up only when the request's context matches the current
          // one. Otherwise the index stays null and the cache is bypassed.
          sourcePositionIndex = this.FindIndex( contextUsed, sourcePosition, expectedMoveCount, expectedFetchCount );
        }

        // An unlocatable start, or an empty window that is not known to be the whole source,
        // yields no move and no items. The original position is returned so the child starts from
        // it.
        if( !sourcePositionIndex.HasValue || ( ( m_cachedItems.Count == 0 ) && ( !this.IsCacheComplete ) ) )
        {
          actualMoveCount = 0;
          fetchedItems = null;
          endPosition = sourcePosition;

          resultComplete = true;
          complete = false;
          endPositionOffset = null;
          totalCount = m_totalItemCount;
        }
        else
        {
          resultComplete = this.FetchCacheData( sourcePositionIndex.Value, expectedMoveCount, expectedFetchCount, out actualMoveCount, out fetchedItems, out endPosition, out endPositionOffset, out totalCount );

          // A null end position from FetchCacheData means the cache could not step at all from the
          // start index.
          if( endPosition == null )
          {
            endPosition = sourcePosition;
            complete = false;
          }
          else
          {
            // The cache has answered everything when a source boundary was reached or exactly
            // |fetch| items came back. A fetch of 0 with an empty list also counts.
            complete = ( endPosition.IsOutOfBound || ( ( fetchedItems != null ) && ( fetchedItems.Count == Math.Abs( expectedFetchCount ) ) ) );
          }
        }

      }

      return resultComplete;
    }


    /// <summary>
    /// Updates the window under the lock and raises the forwarded events only after releasing it.
    /// Add and Remove events without an item are dropped, and unknown actions throw.
    /// </summary>
    protected sealed override void ChildDataChanged( DataChangedEventArgs e )
    {
      IEnumerable<DataChangedEventArgs> transformedEventArgs;

      lock( this.SyncRoot )
      {
        if( m_disposed )
          return;

        switch( e.Action )
        {
          case DataChangedAction.Add:
            if( e.NewItem == null )
              return;

            transformedEventArgs = this.ChildDataAdded( e );

            break;
          case DataChangedAction.Remove:
            if( e.OldItem == null )
              return;

            transformedEventArgs = this.ChildDataRemoved( e );

            break;
          case DataChangedAction.Replace:
            transformedEventArgs = this.ChildDataReplaced( e );

            break;
          case DataChangedAction.ItemChanged:
            transformedEventArgs = this.ChildDataItemChanged( e );

            break;
          case DataChangedAction.Reset:
            transformedEventArgs = this.ChildDataReseted( e );
            break;
          default:
            throw new NotSupportedException();
        }
      }

      foreach( DataChangedEventArgs transformedEventArg in transformedEventArgs )
      {
        base.ChildDataChanged( transformedEventArg );
      }
    }

    private IEnumerable<DataChangedEventArgs> ChildDataAdded( DataChangedEventArgs e )
    {
      List<DataPath> newItems = new List<DataPath>() { (DataPath)e.NewItem };

      // AddItems builds its list eagerly, so the cache changes while the lock is still held, not
      // later when the events are enumerated outside it.
      return this.AddItems( this.GetCurrentContext(), newItems ).ToList().Select( newItem => new DataChangedEventArgs( DataChangedAction.Add, newItem ) ).ToList();
    }

    private IEnumerable<DataChangedEventArgs> ChildDataRemoved( DataChangedEventArgs e )
    {
      List<DataPath> oldItems = new List<DataPath>() { (DataPath)e.OldItem };

      return this.RemoveItems( this.GetCurrentContext(), oldItems ).ToList().Select( newItem => new DataChangedEventArgs( DataChangedAction.Remove, newItem, e.RemovePosition, e.NewCurrentPosition ) ).ToList();
    }

    private IEnumerable<DataChangedEventArgs> ChildDataReplaced( DataChangedEventArgs e )
    {
      // A null from an overridden ReplaceItem suppresses the event entirely.
      ReplacedItem replaceItems = this.ReplaceItem( this.GetCurrentContext(), new ReplacedItem( (DataPath)e.OldItem, (DataPath)e.NewItem ) );

      if( replaceItems == null )
        return Enumerable.Empty<DataChangedEventArgs>();

      List<DataChangedEventArgs> transformedChanges = new List<DataChangedEventArgs>();

      // A pair with both items becomes a Replace event. A pair with only one side is reported as
      // an Add or a Remove.
      if( ( replaceItems.OldItem != null ) && ( replaceItems.NewItem != null ) )
      {
        transformedChanges.Add( new DataChangedEventArgs( DataChangedAction.Replace, replaceItems.NewItem, replaceItems.OldItem ) );
      }
      else
      {
        if( replaceItems.NewItem != null )
        {
          transformedChanges.Add( new DataChangedEventArgs( DataChangedAction.Add, replaceItems.NewItem ) );
        }

        if( replaceItems.OldItem != null )
        {
          transformedChanges.Add( new DataChangedEventArgs( DataChangedAction.Remove, replaceItems.OldItem ) );
        }
      }


      return transformedChanges;
    }

    /// <summary>
    /// Only changes to a property in the current sort order can move an item, so all other changes
    /// are forwarded unchanged. The item is removed at its old index and reinserted at its new
    /// sorted position. With an empty window both indexes stay null, and HandleItemChangeCore then
    /// treats the location as unknown.
    /// </summary>
    protected virtual IEnumerable<DataChangedEventArgs> ChildDataItemChanged( DataChangedEventArgs e )
    {
      ItemChangedInfo itemChangedInfo = e.ItemChangedInfo;

      var context = this.GetCurrentContext();

      // Only consider re-indexing if there is potentialy a modification that affect the Sorting.
      if( context.GetCurrentCompleteSortOrder().Any( sortDescription => itemChangedInfo.GetIsValueChanged( sortDescription ) ) )
      {
        int? modifiedItemIndex = null;
        int? insertIndex = null;

        var modifiedEntry = (DataPath)itemChangedInfo.Target;

        if( m_cachedItems.Count > 0 )
        {
          modifiedItemIndex = this.GetModifiedItemIndexInfo( context, itemChangedInfo );
          insertIndex = this.GetInsertIndex( context, modifiedEntry );
        }

        this.HandleItemChangeCore( true, modifiedItemIndex, true, insertIndex, modifiedEntry );
      }

      return new DataChangedEventArgs[] { e };
    }

    /// <summary>
    /// A reset discards all cached items and stat results, and the original event is forwarded.
    /// </summary>
    private IEnumerable<DataChangedEventArgs> ChildDataReseted( DataChangedEventArgs e )
    {
      this.ResetCache();

      return new DataChangedEventArgs[] { e };
    }


    /// <summary>
    /// Items for which AddItem returns null are left out of the result, which lets subclasses
    /// suppress additions. The list is built eagerly, so each AddItem runs before this method
    /// returns.
    /// </summary>
    private IEnumerable<DataPath> AddItems( DataSourceContext context, IEnumerable<DataPath> items )
    {
      return items.Select( item => new { oldItem = item, newItem = AddItem( context, item ) } ).Where( a => a.newItem != null ).Select( a => a.newItem ).ToList();
    }

    /// <summary>
    /// With an empty window the item becomes its only entry at index 0. Otherwise GetInsertIndex
    /// finds its sorted slot or an outside-the-window sentinel.
    /// </summary>
    protected virtual DataPath AddItem( DataSourceContext context, DataPath item )
    {
      int? insertIndex;

      if( m_cachedItems.Count > 0 )
      {
        insertIndex = this.GetInsertIndex( context, item );
      }
      else
      {
        insertIndex = 0;
      }

      this.HandleItemChangeCore( false, null, true, insertIndex, item );

      return item;
    }

    private IEnumerable<DataPath> RemoveItems( DataSourceContext context, IEnumerable<DataPath> items )
    {
      return items.Select( item => new { oldItem = item, newItem = RemoveItem( context, item ) } ).Where( a => a.newItem != null ).Select( a => a.newItem ).ToList();
    }

    /// <summary>
    /// With an empty window the removal index stays null. HandleItemChangeCore then marks the
    /// offset as an estimate but still reduces the total by one.
    /// </summary>
    protected virtual DataPath RemoveItem( DataSourceContext context, DataPath item )
    {
      int? removeIndex = null;

      if( m_cachedItems.Count > 0 )
      {
        removeIndex = this.GetRemoveIndex( context, item );
      }

      this.HandleItemChangeCore( true, removeIndex, false, null, null );

      return item;
    }

    private IEnumerable<ReplacedItem> ReplaceItems( DataSourceContext context, IEnumerable<ReplacedItem> items )
    {
      return items.Select( item => new { oldItem = item, newItem = ReplaceItem( context, item ) } ).Where( a => a.newItem != null ).Select( a => a.newItem ).ToList();
    }

    /// <summary>
    /// Removal and insertion happen in one HandleItemChangeCore call, so the total is unchanged and
    /// only the offset may move.
    /// </summary>
    protected virtual ReplacedItem ReplaceItem( DataSourceContext context, ReplacedItem item )
    {
      int? oldItemIndex = null;
      int? newItemIndex = null;

      if( m_cachedItems.Count > 0 )
      {
        oldItemIndex = this.GetRemoveIndex( context, item.OldItem );
        newItemIndex = this.GetInsertIndex( context, item.NewItem );
      }

      this.HandleItemChangeCore( true, oldItemIndex, true, newItemIndex, item.NewItem );

      return item;
    }

    /// <summary>
    /// The base transform runs outside the lock. Its events are then applied to the window under
    /// the lock and rewritten. Events for a stale context, or arriving after disposal, are dropped
    /// entirely.
    /// </summary>
    protected sealed override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      var transformedEventArgsListOfLists = base.TransformDataSourceChangedEventArgs( context, e );

      List<DataSourceChangedEventArgs> finalTransformedEventArgs;

      lock( this.SyncRoot )
      {
        // Ignore "child" events if disposed,
        // or if context doesn't match (this would be due to a race condition
        // but it is possible)
        if( m_disposed || !this.MatchCurrentContext( context ) )
          return Enumerable.Empty<DataSourceChangedEventArgs>();

        finalTransformedEventArgs = new List<DataSourceChangedEventArgs>();

        foreach( DataSourceChangedEventArgs transformedEventArgs in transformedEventArgsListOfLists )
        {
          switch( transformedEventArgs.Action )
          {
            case DataSourceChangedAction.Add:
              {
                // The emptiness check reads the incoming event e, not the base-transformed event.
                if( ( e.NewItems != null ) && ( e.NewItems.Count > 0 ) )
                {
                  finalTransformedEventArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsAdded( context, transformedEventArgs ) );
                }

                break;
              }

            case DataSourceChangedAction.Remove:
              {
                if( ( e.OldItems != null ) && ( e.OldItems.Count > 0 ) )
                {
                  finalTransformedEventArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsRemoved( context, transformedEventArgs ) );
                }

                break;
              }

            case DataSourceChangedAction.ItemChanged:
              finalTransformedEventArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsChanged( context, transformedEventArgs ) );
              break;

            case DataSourceChangedAction.Replace:
              {
                // A Replace is applied only when both the old and new item lists are non-empty.
                if( ( e.NewItems != null ) && ( e.OldItems != null ) && ( e.NewItems.Count > 0 ) && ( e.OldItems.Count > 0 ) )
                {
                  finalTransformedEventArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsReplaced( context, transformedEventArgs ) );
                }

                break;
              }

            case DataSourceChangedAction.Reset:
              finalTransformedEventArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsReseted( context, transformedEventArgs ) );

              break;

            default:
              throw new NotSupportedException();
          }
        }
      }

      return finalTransformedEventArgs;
    }

    /// <summary>
    /// The item list is replaced by the items that AddItem kept, and nothing is raised when none
    /// remain.
    /// </summary>
    protected virtual IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsAdded( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      var newItemsResult = this.AddItems( context, e.NewItems.Cast<DataPath>() );

      if( !newItemsResult.Any() )
        return Enumerable.Empty<DataSourceChangedEventArgs>();


      return new DataSourceChangedEventArgs[] { new DataSourceChangedEventArgs( DataSourceChangedAction.Add, newItemsResult.Cast<object>(), null ) };
    }

    /// <summary>
    /// Mirrors the added case, using RemoveItem and the old items.
    /// </summary>
    protected virtual IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsRemoved( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      var oldItemsResult = this.RemoveItems( context, e.OldItems.Cast<DataPath>() );

      if( !oldItemsResult.Any() )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      return new DataSourceChangedEventArgs[] { new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, oldItemsResult.Cast<object>() ) };
    }

    protected virtual IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsChanged( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      var transformedChanges = new DataSourceChangedEventArgs[] { e };

      // Holds the property names in the current sort order. Each changed item whose changed
      // properties include one of these names is repositioned in the window.
      var hasOutdatedSorts = context.GetCurrentCompleteSortOrder().Select( item => item.PropertyName ).ToList();

      foreach( var itemChangedInfo in e.ItemsChanged )
      {
        // Since the re-indexing is only done on sorting properties, ignore any changes done to non-sorting properties.
        if( hasOutdatedSorts.Intersect( itemChangedInfo.ChangedProperties.Select( item => item.PropertyName ) ).Any() )
        {
          var modifiedEntry = (DataPath)itemChangedInfo.Item;

          int? modifiedItemIndex = null;
          int? insertIndex = null;

          if( m_cachedItems.Count > 0 )
          {
            modifiedItemIndex = this.GetModifiedItemIndexInfo( context, itemChangedInfo );
            insertIndex = this.GetInsertIndex( context, modifiedEntry );
          }

          this.HandleItemChangeCore( true, modifiedItemIndex, true, insertIndex, modifiedEntry );
        }
      }

      return transformedChanges;
    }

    protected virtual IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsReplaced( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      // Zip pairs old and new items by position, so extra items in the longer list are ignored.
      var oldItemsAndNewItems = e.OldItems.Cast<DataPath>().Zip( e.NewItems.Cast<DataPath>(), ( oldItem, newItem ) => new ReplacedItem( oldItem, newItem ) ).ToList();

      var newItemsResult = this.ReplaceItems( context, oldItemsAndNewItems );

      var transformedChanges = new List<DataSourceChangedEventArgs>();

      var itemsRemoved = new List<object>();
      var itemsAdded = new List<object>();
      var actualItemsReplaced = new List<ReplacedItem>();

      // Results are split into pure additions, pure removals and true replacements, and are raised
      // in that order as separate events.
      foreach( var newItem in newItemsResult )
      {
        if( ( newItem.OldItem != null ) && ( newItem.NewItem != null ) )
        {
          actualItemsReplaced.Add( newItem );
        }
        else if( newItem.OldItem != null )
        {
          itemsRemoved.Add( newItem.OldItem );
        }
        else if( newItem.NewItem != null )
        {
          itemsAdded.Add( newItem.NewItem );
        }
      }

      if( itemsAdded.Count > 0 )
      {
        transformedChanges.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, itemsAdded, null ) );
      }

      if( itemsRemoved.Count > 0 )
      {
        transformedChanges.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, itemsRemoved ) );
      }

      if( actualItemsReplaced.Count > 0 )
      {
        var itemsRemovedLater = new List<object>();
        var itemsAddedLater = new List<object>();

        foreach( var item in actualItemsReplaced )
        {
          itemsRemovedLater.Add( item.OldItem );
          itemsAddedLater.Add( item.NewItem );
        }

        transformedChanges.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Replace, itemsAddedLater, itemsRemovedLater ) );
      }


      return transformedChanges;
    }

    protected virtual IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsReseted( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      this.ResetCache();

      return new DataSourceChangedEventArgs[] { e };
    }


    /// <summary>
    /// Applies one change to the window and corrects the offset and total. haveOldItem and
    /// haveNewItem are true or false when the existence of that item is known and null when it is
    /// unknown. An index may be a real position, int.MinValue for before the window, int.MaxValue
    /// for after it, or null when the position is unknown.
    /// </summary>
    internal void HandleItemChangeCore( bool? haveOldItem, int? oldIndex, bool? haveNewItem, int? newIndex, DataPath newItem )
    {
      if( haveOldItem == false )
      {
        oldIndex = null;
      }

      if( haveNewItem == false )
      {
        newIndex = null;
      }

      // An actual index confirms the presence of the item.
      if( oldIndex.HasValue && ( oldIndex != int.MinValue ) && ( oldIndex != int.MaxValue ) )
      {
        // A real index proves the item exists even when the caller passed null.
        haveOldItem = true;
      }

      if( newIndex.HasValue && ( newIndex != int.MinValue ) && ( newIndex != int.MaxValue ) )
      {
        haveNewItem = true;
      }

      lock( this.SyncRoot )
      {
        // Update the cache contents
        if( newIndex.HasValue )
        {
          // The sentinels fail this range test, so an item outside the window is not inserted.
          if( ( newIndex >= 0 ) && ( newIndex <= m_cachedItems.Count ) )
          {
            m_cachedItems.Insert( newIndex.Value, newItem );

            if( oldIndex.HasValue && ( oldIndex != int.MinValue ) && ( oldIndex != int.MaxValue ) )
            {
              if( oldIndex >= newIndex )
              {
                // Inserting first moves the old item one slot later. For example, old index 5 and
                // new index 2 leave the old item at 6 after the insert.
                oldIndex = oldIndex + 1;
              }
            }
          }
        }

        if( oldIndex.HasValue )
        {
          if( ( oldIndex >= 0 ) && ( oldIndex < m_cachedItems.Count ) )
          {
            m_cachedItems.RemoveAt( oldIndex.Value );
          }
        }

        // Perform caching calculations
        RelativeOffset provisionalFirstItemOffset = null;
        EstimateInt64 provisionalTotalCount = null;

        // An emptied window has no first item, so its offset is discarded. The total is still
        // adjusted below.
        if( m_cachedItems.Count == 0 )
        {
          this.ClearItemCountEstimates();
        }
        else if( m_firstItemOffset != null )
        {
          // If the location of a change is unknown, the offset can only be estimated
          if( !haveOldItem.HasValue || !haveNewItem.HasValue
            || ( ( haveOldItem == true ) && !oldIndex.HasValue )
            || ( ( haveNewItem == true ) && !newIndex.HasValue ) )
          {
            // When existence or position is unknown, the first item's distance can no longer be
            // trusted, so it is kept only as an estimate.
            provisionalFirstItemOffset = m_firstItemOffset.ToEstimate();
          }
          else
          {
            // Something changed outside of the cache that can have an effect on the Offset
            int offsetCorrection = 0;

            var positionOffsetIsToBeforeFirst = m_firstItemOffset.ReferencePosition == ReferencePoint.BeforeFirst;

            if( haveOldItem == true )
            {
              //If the item was at a boundary of the cache, assume the count has changed while the new item has not been inserted (so we are not at the cache boundary anymore)
              if( ( oldIndex < 0 && this.IsCacheAtStart ) || ( oldIndex >= m_cachedItems.Count && this.IsCacheAtEnd ) )
              {
                // This path returns before UpdateCountInformation, so the cache, offset and total
                // all stay as they were.
                return;
              }

              // A removal on the reference side of the first item shortens its distance by one.
              // For BeforeFirst that side is before the window, and for AfterLast it is anywhere
              // from the window's first item onward.
              if( ( oldIndex < 0 ) == positionOffsetIsToBeforeFirst )
              {
                --offsetCorrection;
              }
            }


            // An insertion on the reference side lengthens the distance by one. For example,
            // BeforeFirst 8 becomes 9 when an item is inserted before the window.
            if( ( haveNewItem == true ) && ( ( newIndex < 0 ) == positionOffsetIsToBeforeFirst ) )
            {
              ++offsetCorrection;
            }


            if( offsetCorrection != 0 )
            {
              provisionalFirstItemOffset = m_firstItemOffset + offsetCorrection;
            }
          }
        }

        // calculate first index count
        if( m_totalItemCount != null )
        {
          // If it is unknown whether the old or the new item exists, the count can only be estimated
          if( ( haveOldItem == null ) || ( haveNewItem == null ) )
          {
            provisionalTotalCount = m_totalItemCount.ToEstimate();
          }
          // The count only changes when an item was only removed or only added
          else
          {
            if( haveOldItem != haveNewItem )
            {
              // Only a pure removal or a pure insertion changes the total. A move or replace,
              // where both items are present, leaves it as it is.
              provisionalTotalCount = haveOldItem.Value ? m_totalItemCount - 1 : m_totalItemCount + 1;
            }
          }
        }

        this.UpdateCountInformation( provisionalFirstItemOffset, provisionalTotalCount );
      }
    }

    /// <summary>
    /// Scans for the first cached item that sorts after the new one, so the new item goes after any
    /// equal items. Landing at an edge whose limit is not proven yields int.MinValue or
    /// int.MaxValue, since the item may belong outside the window. An empty window throws.
    /// </summary>
    internal int GetInsertIndex( DataSourceContext context, DataPath item )
    {
      lock( this.SyncRoot )
      {
        if( m_cachedItems.Count == 0 )
        {
          throw new DataInternalException();
        }

        int insertIndex;

        for( insertIndex = 0; insertIndex < m_cachedItems.Count; insertIndex++ )
        {
          if( ( (IContextualCompareHelper<DataPath>)m_compareHelper ).Compare( context, item, m_cachedItems[ insertIndex ] ) < 0 )
            break;
        }

        if( ( insertIndex == 0 ) && !this.IsCacheAtStart )
        {
          insertIndex = int.MinValue;
        }
        else if( ( insertIndex == m_cachedItems.Count ) && !this.IsCacheAtEnd )
        {
          insertIndex = int.MaxValue;
        }

        return insertIndex;
      }
    }

    /// <summary>
    /// Matches by IndexOf first. If the item is absent, it is placed before the window when it
    /// sorts before the first cached item, and after the window in every other case. An empty
    /// window throws.
    /// </summary>
    internal int GetRemoveIndex( DataSourceContext context, DataPath item )
    {
      lock( this.SyncRoot )
      {
        if( m_cachedItems.Count == 0 )
        {
          throw new DataInternalException();
        }

        int index = m_cachedItems.IndexOf( item );

        if( index == -1 )
        {
          index = ( ( (IContextualCompareHelper<DataPath>)m_compareHelper ).Compare( context, item, m_cachedItems[ 0 ] ) < 0 ) ? int.MinValue : int.MaxValue;
        }

        return index;
      }
    }

    /// <summary>
    /// Adapts ItemChangedInfo so the shared overload can ask whether a property changed and read
    /// its old value.
    /// </summary>
    private int? GetModifiedItemIndexInfo( DataSourceContext context, ItemChangedInfo itemChangedInfo )
    {
      return this.GetModifiedItemIndexInfo(
              context,
              (DataPath)itemChangedInfo.Target,
              ( item, propertyName ) => itemChangedInfo.GetIsValueChanged( new System.ComponentModel.SortDescription( propertyName, System.ComponentModel.ListSortDirection.Ascending ) ),
              ( item, propertyName ) => new Tuple<bool, object>( itemChangedInfo.TryGetOldValue( new System.ComponentModel.SortDescription( propertyName, System.ComponentModel.ListSortDirection.Ascending ), out object previousObject ), previousObject ) );
    }

    /// <summary>
    /// Adapts an ItemChangedDescription. Single requires exactly one changed-property entry with
    /// the given name, and UnsetValue means no old value is available.
    /// </summary>
    private int? GetModifiedItemIndexInfo( DataSourceContext context, ItemChangedDescription itemChangedInfo )
    {
      return this.GetModifiedItemIndexInfo(
              context,
              (DataPath)itemChangedInfo.Item,
              ( item, propertyName ) => itemChangedInfo.ChangedProperties.Where( prop => prop.PropertyName == propertyName ).Any(),
              ( item, propertyName ) =>
                itemChangedInfo.ChangedProperties
                  .Where( prop => prop.PropertyName == propertyName )
                  .Select( prop => new Tuple<bool, object>( prop.OldValue != PropertyChangedDescription.UnsetValue, prop.OldValue ) )
                  .Single() );
    }

    /// <summary>
    /// Finds where a changed item was before the change. A cached item returns its index. An item
    /// absent from a window at the start must lie after it, and one absent from a window at the end
    /// must lie before it. Otherwise its old sort values are compared, key by key, with the first
    /// cached item.
    /// </summary>
    private int? GetModifiedItemIndexInfo( DataSourceContext context, DataPath item, Func<DataPath, string, bool> isPropertyChanged, Func<DataPath, string, Tuple<bool, object>> getOldValue )
    {
      lock( this.SyncRoot )
      {
        if( m_cachedItems.Count == 0 )
        {
          throw new DataInternalException();
        }

        int index = this.GetModifiedItemIndex( item );

        if( index == -1 )
        {
          // Determined by order comparison
          if( this.IsCacheAtStart )
          {
            return int.MaxValue;
          }
          else if( this.IsCacheAtEnd )
          {
            return int.MinValue;
          }

          foreach( var currentSort in context.GetCurrentCompleteSortOrder() )
          {
            string propertyName = currentSort.PropertyName;
            bool isDescending = ( currentSort.Direction == System.ComponentModel.ListSortDirection.Descending );

            var elementValue = m_itemHelper.GetMemberValue( context, propertyName, m_cachedItems[ 0 ] );

            int compare;
            if( !isPropertyChanged( item, propertyName ) )
            {
              var itemValue = m_itemHelper.GetMemberValue( context, propertyName, item );

              compare = ( (IContextualCompareHelper<DataPath>)m_compareHelper ).Compare( context, propertyName, itemValue, elementValue );
            }
            else
            {
              var oldPropertyValue = getOldValue( item, propertyName );

              // Without an old value for a changed sort key, the item's previous position relative
              // to the window cannot be decided.
              if( !oldPropertyValue.Item1 )
              {
                // Old value can't be found.
                // Break and cannot compare (index will be null because otherwise _cachedItems[0] should be changed.
                break;
              }
              else
              {
                compare = ( (IContextualCompareHelper<DataPath>)m_compareHelper ).Compare( context, propertyName, oldPropertyValue.Item2, elementValue );
              }
            }

            if( compare != 0 )
            {
              if( isDescending )
              {
                compare = -compare;
              }

              // The first differing key decides the side, with the comparison inverted for
              // descending keys.
              return ( compare < 0 ) ? int.MinValue : int.MaxValue;
            }
          }

          // We cannot compare, unless we can we do no know the old date
          return null;
        }

        return index;
      }
    }


    /// <summary>
    /// Matches by IndexOf. Subclasses can override this to identify the modified item differently.
    /// </summary>
    internal virtual int GetModifiedItemIndex( DataPath item )
    {
      lock( this.SyncRoot )
      {
        return m_cachedItems.IndexOf( item );
      }
    }


    /// <summary>
    /// Maps a source position to a cache index, or to null when the window cannot place it.
    /// BeforeFirst maps to -1 and AfterLast maps to Count, but only when that limit is proven.
    /// </summary>
    protected virtual int? FindIndex( DataSourceContext context, SourcePosition sourcePosition, long moveCount, int fetchCount )
    {
      if( sourcePosition == null )
        throw new ArgumentNullException( "sourcePosition" );

      if( sourcePosition.IsBeforeFirst )
      {
        if( this.IsCacheAtStart )
        {
          // Start
          return -1;
        }
      }
      else if( sourcePosition.IsAfterLast )
      {
        lock( this.SyncRoot )
        {
          if( this.IsCacheAtEnd )
          {
            // End
            return m_cachedItems.Count;
          }
        }
      }
      else
      {
        if( sourcePosition is ItemPosition )
          return this.FindIndex( context,
                                 (DataPath)( (ItemPosition)sourcePosition ).Item,
                                 moveCount,
                                 fetchCount );

        if( sourcePosition is SortPosition )
          return this.FindIndex( context,
                                 (SortPosition)sourcePosition,
                                 moveCount,
                                 fetchCount );
      }

      return null;
    }


    /// <summary>
    /// Checks identity through IndexOf before the binary search, so duplicates that compare equal
    /// do not resolve to the wrong entry. A miss passes the insertion point to AdjustFindIndex as a
    /// precise position.
    /// </summary>
    protected virtual int? FindIndex( DataSourceContext context, DataPath targetItem, long moveCount, int fetchCount )
    {
      int index;

      lock( this.SyncRoot )
      {
        if( ( m_cachedItems.Count == 0 ) || !this.MatchCurrentContext( context ) )
          return null;

        // Try first for the quickest.

        // Try checking the exact same instance, otherwise the duplicate are going to be accounted
        index = m_cachedItems.IndexOf( targetItem );
        if( index >= 0 )
        {
          return index;
        }

        // BinarySearch relies on m_cachedItems being ordered by the same compare helper.
        index = m_cachedItems.BinarySearch( targetItem, new ItemComparer( context, m_compareHelper ) );
        if( index >= 0 )
        {
          return index;
        }

        index = ~index;

        return this.AdjustFindIndex( index, moveCount, fetchCount, true );
      }
    }


    protected virtual int? FindIndex( DataSourceContext context, SortPosition sortPosition, long moveCount, int fetchCount )
    {
      lock( this.SyncRoot )
      {
        if( ( m_cachedItems.Count == 0 ) || !this.MatchCurrentContext( context ) )
          return null;

        SortPositionComparer comparer = new SortPositionComparer( context, m_compareHelper, sortPosition );

        var findIndex = m_cachedItems.BinarySearch( comparer.Target, comparer );

        // Since the sorting position's list could be smaller (all value not provided) that the context sorting order (could exist more sorting)
        // we need to confirm that the sortPosition values are complete to avoid missing an item and not returning exactly the desired item.
        // (this could occurs if a source was sorted on a Date and Name while the position is only in a Group)
        // Probably an equal result should be consider corresponding in that situation.
        var isFullSort = ( context.GetCurrentCompleteSortOrder().Count() == sortPosition.SortValues.Count );

        if( findIndex < 0 )
        {
          return this.AdjustFindIndex( ~findIndex, moveCount, fetchCount, isFullSort );
        }
        else if( isFullSort )
        {
          return findIndex;
        }
        else
        {
          // For a partial match, a Before position moving backward starts one slot later, and with
          // no move and a backward fetch it starts one slot earlier. Any other position moving
          // forward starts one slot earlier. All remaining cases keep the match.
          if( sortPosition.StartPosition == StartPosition.Before )
          {
            if( moveCount < 0 )
            {
              return findIndex + 1;
            }
            else if( ( moveCount == 0 ) && ( fetchCount < 0 ) )
            {
              return findIndex - 1;
            }
          }
          else if( moveCount > 0 )
          {
            return findIndex - 1;
          }

          return findIndex;
        }
      }
    }


    /// <summary>
    /// Carries the cache's partial answer from BeginJumpMoveAndFetch to EndJumpMoveAndFetch, where
    /// CombineResults merges it with the child's result.
    /// </summary>
    private class CacheJumpAsyncResult : JumpMoveAndFetchAsyncResult
    {
      internal CacheJumpAsyncResult( Guid callId, AsyncCallback userCallback, object asyncState, JumpMoveAndFetchParameters parameters )
        : base( callId, userCallback, asyncState, parameters )
      {
      }

      internal IList<DataPath> CacheData
      {
        get;
        set;
      }

      internal long CacheMove
      {
        get;
        set;
      }

      internal RelativeOffset CacheEndPositionOffset
      {
        get;
        set;
      }

      internal EstimateInt64 CacheTotalCount
      {
        get;
        set;
      }
    }


    /// <summary>
    /// Lets List.BinarySearch use the contextual compare helper.
    /// </summary>
    private class ItemComparer : IComparer<DataPath>
    {
      private readonly DataSourceContext m_context;
      private readonly IContextualCompareHelper m_comparer;

      internal ItemComparer( DataSourceContext context, IContextualCompareHelper comparer )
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
        return ( (IContextualCompareHelper<DataPath>)m_comparer ).Compare( m_context, x, y );
      }
    }


    /// <summary>
    /// A placeholder target, recognised by reference, stands in for the sort position during
    /// BinarySearch. Whichever argument it appears as is compared as the position, and the sign of
    /// the result follows the argument order.
    /// </summary>
    private class SortPositionComparer : IComparer<DataPath>
    {
      private static readonly DataPath FakeTarget = new DataPath( new DataItem[] { } );

      private readonly DataSourceContext m_context;
      private readonly IContextualCompareHelper m_comparer;
      private readonly SortPosition m_position;

      internal SortPositionComparer( DataSourceContext context, IContextualCompareHelper comparer, SortPosition position )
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

      public DataPath Target
      {
        get
        {
          return FakeTarget;
        }
      }

      public int Compare( DataPath x, DataPath y )
      {
        if( System.Object.ReferenceEquals( x, this.Target ) )
        {
          return ( (IContextualCompareHelper<DataPath>)m_comparer ).Compare( m_context, (SourcePosition)m_position, y );
        }
        else if( System.Object.ReferenceEquals( y, this.Target ) )
        {
          return ( (IContextualCompareHelper<DataPath>)m_comparer ).Compare( m_context, x, (SourcePosition)m_position );
        }
        else
        {
          return ( (IContextualCompareHelper<DataPath>)m_comparer ).Compare( m_context, x, y );
        }
      }
    }

    /// <summary>
    /// Overrides of ReplaceItem may return pairs with only one side set, and those are reported as
    /// an Add or a Remove.
    /// </summary>
    protected sealed class ReplacedItem
    {
      public readonly DataPath OldItem;
      public readonly DataPath NewItem;

      internal ReplacedItem( DataPath oldItem, DataPath newItem )
      {
        this.OldItem = oldItem;
        this.NewItem = newItem;
      }
    }


    /// <summary>
    /// index is an insertion point, the slot of the first item that sorts after the target. Moving
    /// forward, or fetching backward with no move, starts from the item before that slot, and every
    /// other request starts at the slot itself. For example, a target of 25 in [10, 20, 30] gives
    /// slot 2, and a forward move starts from 20 at index 1.
    /// </summary>
    protected int? AdjustFindIndex( int index, long moveCount, int fetchCount, bool isItemPrecise )
    {
      if( index == 0 )
      {
        // Slot 0 may lie before items that are not cached, so without a proven start the position
        // is unknown.
        if( !this.IsCacheAtStart )
        {
          return null;
        }

        // A position that is not precise at the start edge resolves by direction. A move of 0 with
        // a forward fetch starts at item 0, and any other fetch with a move of 0 starts at
        // BeforeFirst (-1). A backward move starts at item 0, and a forward move cannot be
        // resolved.
        if( !isItemPrecise )
        {
          if( moveCount == 0 )
          {
            if( fetchCount > 0 )
            {
              return 0;
            }
            else
            {
              return -1;
            }
          }
          else if( moveCount < 0 )
          {
            return 0;
          }
          else
          {
            return null;
          }
        }
      }

      int cachedItemCount = m_cachedItems.Count;

      if( index == cachedItemCount )
      {
        if( !this.IsCacheAtEnd )
        {
          return null;
        }

        // Mirrors the start edge. Resolved requests start at AfterLast (Count) or at the last
        // item, and a backward move cannot be resolved.
        if( !isItemPrecise )
        {
          if( moveCount == 0 )
          {
            if( fetchCount >= 0 )
            {
              return cachedItemCount;
            }
            else
            {
              return cachedItemCount - 1;
            }
          }
          else if( moveCount > 0 )
          {
            return cachedItemCount - 1;
          }
          else
          {
            return null;
          }
        }
      }

      if( ( moveCount > 0 ) || ( ( moveCount == 0 ) && ( fetchCount < 0 ) ) )
        return index - 1;
      else
        return index;
    }


    /// <summary>
    /// The flag is set before flushing, so the guarded methods start returning early right away.
    /// Flushing from index 0 empties the window and clears the offset.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      m_disposed = true;

      if( disposing )
      {
        this.FlushCache( 0, false );
      }

      base.Dispose( disposing );
    }


    /// <summary>
    /// Default split of a trim: up to topLimitIndex items come off the start and the rest come off
    /// the end. For example, removing 5 with a limit of 3 takes 3 from the start and 2 from the
    /// end.
    /// </summary>
    protected virtual void TrimCache( int removeCount, int topLimitIndex, out int removeFromStart, out int removeFromEnd )
    {
      removeFromStart = 0;
      removeFromEnd = 0;

      removeFromStart = Math.Min( topLimitIndex, removeCount );
      removeFromEnd = removeCount - removeFromStart;
    }

    /// <summary>
    /// Steps through the window from startIndex, which may be -1 or Count for a proven limit. It
    /// moves first and then fetches, clamping at the limits. It returns false when a source
    /// boundary ended the move or cut the fetch short. A null endPosition means the cache could not
    /// even start.
    /// </summary>
    private bool FetchCacheData( int startIndex, long moveCount, int fetchCount, out long actualMove, out IList<DataPath> data, out SourcePosition endPosition, out RelativeOffset endPositionOffset, out EstimateInt64 totalCount )
    {
      data = null;

      endPositionOffset = null;

      totalCount = m_totalItemCount;

      endPosition = null;

      bool currentIsCacheStart = this.IsCacheAtStart;
      bool currentIsCacheEnd = this.IsCacheAtEnd;
      bool isComplete = true;

      if( currentIsCacheEnd && currentIsCacheStart )
      {
        // When both limits are proven, the window is the whole source and its size is the exact
        // total.
        totalCount = new EstimateInt64( m_cachedItems.Count, false );
      }

      if( ( startIndex < 0 ) && ( moveCount <= 0 ) && !currentIsCacheStart )
      {
        actualMove = 0;
        endPosition = null;
        return true;
      }

      if( ( startIndex >= m_cachedItems.Count ) && ( moveCount >= 0 ) && !currentIsCacheEnd )
      {
        actualMove = 0;
        endPosition = null;
        return true;
      }

      // Move as much as the position allows
      int min = currentIsCacheStart ? -1 : 0;
      int max = currentIsCacheEnd ? m_cachedItems.Count : m_cachedItems.Count - 1;
      int finalIndex = Convert.ToInt32( Math.Max( min, Math.Min( max, startIndex + moveCount ) ) );

      actualMove = finalIndex - startIndex;

      // For example, with 5 items and a proven start, index 2 with a move of -10 clamps to -1,
      // giving an actual move of -3 and BeforeFirst.
      if( finalIndex == -1 )
      {
        endPosition = SourcePosition.BeforeFirst;
        isComplete = false;
      }
      else if( finalIndex == m_cachedItems.Count )
      {
        endPosition = SourcePosition.AfterLast;
        isComplete = false;
      }

      if( isComplete )
      {
        if( actualMove == moveCount )
        {
          // Fetch as much as possible
          if( fetchCount == 0 )
          {
            data = new List<DataPath>();
            endPosition = new ItemPosition( m_cachedItems[ finalIndex ] );
          }
          else
          {
            int moveStart = finalIndex;
            int unit = DataUtils.GetUnit( fetchCount );

            // The fetch range runs from the move target toward fetchCount - unit and is clamped to
            // the window. With 5 items, index 3, a fetch of 4 and a unit of 1, the range is 3..4,
            // which is 2 items.
            finalIndex = Math.Max( 0, Math.Min( m_cachedItems.Count - 1, moveStart + fetchCount - unit ) );

            // This will generate an invalid argument for negative numbers, but this case will never happen because we checked
            // that we are not outside the Cache bounda a little above.
            List<DataPath> rawData = m_cachedItems.GetRange( Math.Min( finalIndex, moveStart ), Math.Abs( finalIndex - moveStart ) + 1 );

            if( unit > 0 )
            {
              // A short fetch counts as complete only when the edge it stopped at is not proven,
              // which leaves the child to fetch more. At a proven edge the end position becomes
              // the boundary and finalIndex moves past the last item.
              isComplete = ( rawData.Count == Math.Abs( fetchCount ) ) || !currentIsCacheEnd;
            }
            else
            {
              isComplete = ( rawData.Count == Math.Abs( fetchCount ) ) || !currentIsCacheStart;
              // Items for a backward fetch are returned in fetch order, starting with the highest
              // index.
              rawData.Reverse();
            }

            if( !isComplete )
            {
              endPosition = ( unit > 0 ) ? SourcePosition.AfterLast : SourcePosition.BeforeFirst;

              finalIndex += unit;
            }
            else
            {
              endPosition = new ItemPosition( rawData[ rawData.Count - 1 ] );
            }

            data = rawData;
          }
        }
        else
        {
          endPosition = new ItemPosition( m_cachedItems[ finalIndex ] );
        }
      }

      // The end offset is the first item's offset shifted by finalIndex.
      endPositionOffset = DataUtils.CalculateRelativeOffset( m_firstItemOffset, finalIndex );

      return isComplete;
    }


    /// <summary>
    /// Folds a child result into the window. A fetched run that cannot be placed exactly replaces
    /// the whole window. Otherwise the counts are updated and the run is merged at its index. A
    /// mismatched context leaves the cache untouched and returns false.
    /// </summary>
    private bool MergeResult( DataSourceContext context, JumpMoveAndFetchResult<DataPath> result )
    {
      if( !this.MatchCurrentContext( context ) )
        return false;

      EstimateInt64 fetchedItemStartIndex;
      RelativeOffset firstItemOffset;


      this.ExtractIndexes( context, result, out fetchedItemStartIndex, out firstItemOffset );

      if( ( fetchedItemStartIndex == null ) || fetchedItemStartIndex.IsEstimate )
      {
        // Unable to determine or unreliable, it resets the cached entries
        if( ( result.FetchedItems != null ) && ( result.FetchedItems.Count > 0 ) )
        {
          this.ReplaceCache( result );
          return true;
        }
      }

      this.UpdateCountInformation( firstItemOffset, result.TotalCount );

      if( ( result.FetchedItems != null ) && ( result.FetchedItems.Count > 0 ) )
      {
        List<DataPath> transformedItems = result.FetchedItems.ToList();

        int start = Convert.ToInt32( fetchedItemStartIndex.Value );
        if( !result.IsFetchingForward() )
        {
          // A backward result lists its items from the highest index down. For example, 3 items
          // whose first returned item is at index 7 occupy 5..7 once reversed.
          start -= ( result.FetchedItems.Count - 1 );
          transformedItems.Reverse();
        }

        this.MergeItems( start, transformedItems );
      }

      return true;
    }


    /// <summary>
    /// Works out where a child result sits relative to cached item 0, trying in turn its first
    /// item, its last item, its end position and its source position. fetchedItemStartIndex is the
    /// index for the first fetched item. firstItemOffset converts the child's end offset into an
    /// offset for cached item 0, using the index of the end position in the window.
    /// </summary>
    protected void ExtractIndexes( DataSourceContext context, JumpMoveAndFetchResult<DataPath> result, out EstimateInt64 fetchedItemStartIndex, out RelativeOffset firstItemOffset )
    {
      fetchedItemStartIndex = null;
      firstItemOffset = null;

      lock( this.SyncRoot )
      {
        if( ( m_cachedItems.Count == 0 ) || !this.MatchCurrentContext( context ) )
        {
          return;
        }

        bool isFetchedItemsProvided = ( result.FetchedItems != null ) && ( result.FetchedItems.Count > 0 );

        int? cacheProvidedItemIndex = null;

        EstimateInt64 indexUnit = null;

        if( isFetchedItemsProvided )
        {
          // It could be any items in the collection so, we have to enumerate anyway
          int index = m_cachedItems.IndexOf( result.FetchedItems.First() );

          if( index >= 0 )
          {
            cacheProvidedItemIndex = index;
            indexUnit = result.GetFetchDisplacement();

            fetchedItemStartIndex = index;
          }
        }

        if( !cacheProvidedItemIndex.HasValue && isFetchedItemsProvided && ( result.FetchedItems.Count > 1 ) )
        {
          int index = m_cachedItems.IndexOf( result.FetchedItems.Last() );

          if( index >= 0 )
          {
            cacheProvidedItemIndex = index;
            indexUnit = result.Result ? 0 : result.GetFetchUnit();

            // With 4 items fetched forward at a unit of 1 and the last found at index 10, the
            // first belongs at 10 - 3 = 7.
            fetchedItemStartIndex = -( ( result.FetchedItems.Count - 1 ) * result.GetFetchUnit() ) + index;
          }
        }

        if( !cacheProvidedItemIndex.HasValue && ( result.EndPositionObject is ItemPosition ) )
        {
          // The end item is searched as if fetching one unit back, so an end position that is not
          // itself cached resolves to the neighbour on the side of the fetched data.
          int countAdjustment = ( result.ExpectedFetchCount == 0 ) ? -result.GetMoveUnit() : -result.GetFetchUnit();

          cacheProvidedItemIndex = this.FindIndex( context, result.EndPositionObject, 0, countAdjustment );

          if( cacheProvidedItemIndex.HasValue )
          {
            indexUnit = 0;

            if( isFetchedItemsProvided && ( fetchedItemStartIndex != null ) )
            {
              int distanceFetched = result.GetFetchDisplacement();

              fetchedItemStartIndex = cacheProvidedItemIndex.HasValue ? cacheProvidedItemIndex.Value - distanceFetched : default( EstimateInt64 );
            }
          }
        }

        if( !cacheProvidedItemIndex.HasValue )
        {
          if( result.ActualMoveCount.HasValue || ( Math.Abs( result.ExpectedMoveCount ) == 1 ) )
          {
            cacheProvidedItemIndex = this.FindIndex( context, result.SourcePosition, result.ExpectedMoveCount, result.ExpectedFetchCount );

            if( cacheProvidedItemIndex.HasValue )
            {
              long? actualMoveCount = result.ActualMoveCount;

              if( !actualMoveCount.HasValue && ( Math.Abs( result.ExpectedMoveCount ) == 1 ) )
              {
                // We can "simulate" actualMove in cases when entire fetch was fetched and it was only desired to move 1 item.
                actualMoveCount = result.ExpectedMoveCount;
              }

              if( actualMoveCount.HasValue )
              {
                bool isEstimate = ( result.ExpectedMoveCount != 0 ) && result.ApproximateMove;

                indexUnit = new EstimateInt64( actualMoveCount.Value + result.GetFetchDisplacement(), isEstimate );

                if( !isEstimate && ( result.FetchedItems != null ) )
                {
                  fetchedItemStartIndex = cacheProvidedItemIndex.Value + actualMoveCount.Value;
                }
              }
            }
          }
        }

        if( cacheProvidedItemIndex.HasValue && ( indexUnit != null ) && ( result.EndPositionOffset != null ) )
        {
          // difference is the end position's index in the window. An end at BeforeFirst 50 and
          // index 12 gives a first offset of 38, while an end at AfterLast 5 and index 12 gives
          // 17.
          long difference = cacheProvidedItemIndex.Value + indexUnit.Value;

          bool isDistanceAnEstimate = indexUnit.IsEstimate || result.EndPositionOffset.IsEstimate;

          if( result.EndPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst )
          {
            difference = -difference;
          }

          firstItemOffset = new RelativeOffset( new EstimateInt64( result.EndPositionOffset.Value + difference, isDistanceAnEstimate ), result.EndPositionOffset.ReferencePosition );
        }
      }
    }

    /// <summary>
    /// Rebuilds the window from a single child result. The offset is cleared, and the total is
    /// replaced only when the result carries one. The items are stored in ascending index order.
    /// </summary>
    private void ReplaceCache( JumpMoveAndFetchResult<DataPath> result )
    {
      bool isValidFetchedResult = ( result.FetchedItems != null ) && ( result.FetchedItems.Count > 0 );

      m_cachedItems.Clear();
      this.ClearItemCountEstimates();

      if( result.TotalCount != null )
      {
        m_totalItemCount = result.TotalCount;
      }

      if( !isValidFetchedResult )
      {
        return;
      }

      if( result.IsFetchingForward() )
      {
        m_cachedItems.AddRange( result.FetchedItems );
        // For a forward fetch, the end offset is walked back by the fetch displacement to reach
        // the first fetched item.
        m_firstItemOffset = DataUtils.CalculateRelativeOffset( result.EndPositionOffset, -result.GetFetchDisplacement() );
      }
      else
      {
        // Reversed so the last item fetched backward becomes cached item 0, and the end offset
        // then applies to it.
        m_cachedItems.AddRange( result.FetchedItems.Reverse() );

        m_firstItemOffset = result.EndPositionOffset;

        if( !result.Result )
        {
          this.AdjustFirstItemOffset( 1 );
        }
      }
    }


    /// <summary>
    /// Writes data so that data[0] lands at startInsertionIndex, relative to the current item 0.
    /// Overlapping items are replaced, items before and after are prepended and appended, and a run
    /// with a gap replaces the window. The first item offset shifts by the number of items
    /// prepended.
    /// </summary>
    private void MergeItems( int startInsertionIndex, List<DataPath> data )
    {
      if( data == null )
        throw new ArgumentNullException( "data" );

      if( data.Count == 0 )
        return;

      int finalInsertionIndex = startInsertionIndex + data.Count;

      int cacheStart = 0;

      int discrepancy;

      // A run ending at index -2 or earlier, or starting past Count, leaves a hole between it and
      // the window, so it becomes the new window and the offset moves by startInsertionIndex.
      if( ( finalInsertionIndex <= -1 ) || ( startInsertionIndex > m_cachedItems.Count ) )
      {
        // Case where there is no overlap
        m_cachedItems.Clear();
        m_cachedItems.AddRange( data );

        discrepancy = startInsertionIndex;
      }
      else
      {
        // For example, 5 cached items and 4 new ones at -2 overwrite indexes 0 and 1 with data[2]
        // and data[3], prepend data[0] and data[1], and shift the offset by -2.
        discrepancy = Math.Min( startInsertionIndex, 0 );

        // Replace the cached items that overlap the result
        for( int i = Math.Max( startInsertionIndex, 0 ), endLoop = Math.Min( finalInsertionIndex, m_cachedItems.Count ); i < endLoop; i++ )
        {
          m_cachedItems[ i ] = data[ i - startInsertionIndex ];
        }

        // Add result after cached Items ending
        if( finalInsertionIndex > m_cachedItems.Count )
        {
          int dataFromIndex = m_cachedItems.Count - startInsertionIndex;
          int dataFromCount = finalInsertionIndex - m_cachedItems.Count;

          m_cachedItems.AddRange( data.GetRange( dataFromIndex, dataFromCount ) );
        }

        // Add Result before cached Items starting
        if( startInsertionIndex < 0 )
        {
          m_cachedItems.InsertRange( 0, data.GetRange( 0, -startInsertionIndex ) );
        }
      }

      this.AdjustFirstItemOffset( discrepancy - cacheStart );
    }

    /// <summary>
    /// Shrinks the window to CacheSize. Removals from the start shift the first item offset, and an
    /// emptied window loses it. TrimExcess then frees the list's extra capacity.
    /// </summary>
    private void TrimCache( int topLimitIndex )
    {
      if( m_cachedItems.Count <= this.CacheSize )
        return;

      int removeCount = m_cachedItems.Count - this.CacheSize;

      int removeFromStart;
      int removeFromEnd;

      this.TrimCache( removeCount, topLimitIndex, out removeFromStart, out removeFromEnd );

      if( removeFromStart > 0 )
      {
        m_cachedItems.RemoveRange( 0, removeFromStart );

        this.AdjustFirstItemOffset( removeFromStart );
      }

      if( removeFromEnd > 0 )
      {
        m_cachedItems.RemoveRange( m_cachedItems.Count - removeFromEnd, removeFromEnd );
      }

      if( m_cachedItems.Count == 0 )
      {
        this.ClearItemCountEstimates();
      }

      m_cachedItems.TrimExcess();
    }

    int ICachingEnumerator.CacheSize
    {
      get
      {
        return this.CacheSize;
      }
    }

    /// <summary>
    /// A ratio of 0 makes every removal come from the end of the window.
    /// </summary>
    void ICachingEnumerator.SetCacheSize( int size )
    {
      this.SetCacheSize( size, 0D );
    }

    /// <summary>
    /// The ratio applies to the excess over the current size, not the new one. For example, 100
    /// items over a size of 80 with a ratio of 0.5 allow 10 removals from the start, and the rest
    /// of any trim comes off the end.
    /// </summary>
    public void SetCacheSize( int size, double topTrimRatio )
    {
      if( topTrimRatio < 0D || topTrimRatio > 1D )
        throw new ArgumentOutOfRangeException( "topTrimRatio", "topTrimRation must be greater than or equal to zero and less than or equal to one." );

      lock( this.SyncRoot )
      {
        int topTrim = (int)( Math.Max( 0, m_cachedItems.Count - this.CacheSize ) * topTrimRatio );

        this.SetCacheSize( size, topTrim );
      }
    }

    /// <summary>
    /// The position is turned into an index by a forward one-item lookup. If it cannot be placed,
    /// the limit is 0 and the whole trim comes off the end.
    /// </summary>
    public void SetCacheSize( int size, SourcePosition topLimitTrim )
    {
      lock( this.SyncRoot )
      {
        int? adjustedTopLimitTrim = null;

        if( topLimitTrim != null )
        {
          DataSourceContext context = this.GetCurrentContext();

          adjustedTopLimitTrim = this.FindIndex( context, topLimitTrim, 0, 1 );
        }

        this.SetCacheSize( size, adjustedTopLimitTrim.GetValueOrDefault( 0 ) );
      }
    }

    /// <summary>
    /// Only a smaller size triggers a trim, and a larger one keeps the current items.
    /// </summary>
    private void SetCacheSize( int size, int topLimitTrim )
    {
      if( size < 0 )
        throw new ArgumentOutOfRangeException( "size", "size must be greater than or equal to zero." );

      lock( this.SyncRoot )
      {
        int sizePrevious = this.CacheSize;
        if( sizePrevious != size )
        {
          this.CacheSize = size;

          if( sizePrevious > size )
          {
            this.TrimCache( topLimitTrim );
          }
        }
      }
    }

    protected void AdjustFirstItemOffset( long referenceOffset )
    {
      lock( this.SyncRoot )
      {
        m_firstItemOffset = DataUtils.CalculateRelativeOffset( m_firstItemOffset, referenceOffset );
      }
    }

    /// <summary>
    /// Only the offset is cleared, and the total count is kept.
    /// </summary>
    private void ClearItemCountEstimates()
    {
      m_firstItemOffset = null;
    }


    /// <summary>
    /// Toward the end, the method removes everything from startingIndex on, and flushing from 0
    /// also clears the offset. Toward the start, it removes items 0 through startingIndex, so an
    /// index of 3 drops 4 items, and then shifts the offset or clears it when nothing is left.
    /// </summary>
    internal void FlushCache( int startingIndex, bool towardStart )
    {
      if( startingIndex < 0 )
        throw new ArgumentOutOfRangeException( "startingIndex", "startingIndex must be greater than or equal to zero." );

      lock( this.SyncRoot )
      {
        if( !towardStart )
        {
          if( m_cachedItems.Count > startingIndex )
          {
            int cacheRemoveCount = m_cachedItems.Count - startingIndex;

            m_cachedItems.RemoveRange( startingIndex, cacheRemoveCount );

            if( startingIndex == 0 )
            {
              this.ClearItemCountEstimates();
            }
          }
        }
        else
        {
          int cacheRemoveCount = Math.Min( m_cachedItems.Count, startingIndex + 1 );

          m_cachedItems.RemoveRange( 0, cacheRemoveCount );

          if( m_cachedItems.Count == 0 )
          {
            this.ClearItemCountEstimates();
          }
          else
          {
            this.AdjustFirstItemOffset( cacheRemoveCount );
          }
        }
      }
    }

    internal void FlushCache()
    {
      this.FlushCache( 0, false );
    }

    /// <summary>
    /// The total is kept only as an estimate, since the source may have changed. ResetCache takes
    /// no lock itself, and both callers here run it while holding SyncRoot.
    /// </summary>
    protected void ResetCache()
    {
      m_cachedItems.Clear();
      m_cachedStatResults.Clear();
      m_firstItemOffset = null;
      m_totalItemCount = m_totalItemCount.ToEstimate();
    }
  }
}
