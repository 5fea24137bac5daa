/*
 * Turns the flat data paths of a child asynchronous enumerator into a grouped view. Group header
 * and footer paths are inserted around each group's items, and each collapsed group appears as its
 * single group path. A grouped fetch chains dependent asynchronous steps: a child fetch, then for
 * each child item the footers closing the previous item's groups, the headers opening the current
 * item's groups, and the item itself. These accumulate in a GroupAsyncResult until the count is
 * met, and CompleteOperation then resolves offsets and totals. Counts add header and footer
 * occurrences per level and subtract what collapsed groups hide. Two caches keyed by group path
 * hold sub counts and are kept current as change notifications are translated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Sits between a child enumerator whose positions map one-to-one onto data items and callers
  /// that expect the grouped sequence. When the group context has neither headers/footers nor
  /// collapsed groups, fetches go straight to the base conversion.
  /// </summary>
  internal sealed class GroupLevelEnumerator : ConversionEnumerator<DataPath, DataPath>, IGroupEnumerator
  {
    /// <summary>
    /// Supplies the group-aware operations used here: converting paths in both directions,
    /// recognising group paths, comparing paths, building sort positions at a group boundary and
    /// reading a grouping member's value from a path.
    /// </summary>
    private readonly IContextualGroupDataHelper m_groupHelper;
    /// <summary>
    /// Set by Dispose. The asynchronous callbacks test it and return a null result, which ends an
    /// in-flight chain without reading further child results.
    /// </summary>
    private bool m_disposed;
    /// <summary>
    /// Item count per group path. EndSubCall writes it only under the Cache or CacheAsEstimates
    /// policies, and TryGetSubCount reads it. Change notifications adjust entries by one or drop
    /// them, and a Reset clears it.
    /// </summary>
    private Dictionary<DataPath, EstimateInt64> m_subCountCache = new Dictionary<DataPath, EstimateInt64>();
    /// <summary>
    /// Per-level subgroup counts per group path, written the same way as m_subCountCache but never
    /// adjusted. Any change that may touch a cached group removes its entry, so the next count
    /// queries again.
    /// </summary>
    private Dictionary<DataPath, IList<EstimateInt64>> m_subGroupCountsCache = new Dictionary<DataPath, IList<EstimateInt64>>();

    internal GroupLevelEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IContextualGroupDataHelper groupHelper )
      : base( childEnumerator )
    {
      if( groupHelper == null )
        throw new ArgumentNullException( "groupHelper" );

      m_groupHelper = groupHelper;
    }

    /// <summary>
    /// Optional lookup consulted by ReCreateOldPath when a grouping property changed. Its answer is
    /// used only when non-null and of a different depth than the item's current path; otherwise the
    /// old path is rebuilt from the changed property values.
    /// </summary>
    internal Func<DataSourceContext, DataPath, DataPath> CachedPathProvider
    {
      get;
      set;
    }

    #region JumpMoveAndFetch

    /// <summary>
    /// Each Begin method stamps its async result with its own id, and the matching End method
    /// passes that id to ValidateCallEnd, which ties every result to the operation that created it.
    /// </summary>
    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private static readonly Guid JumpMoveAndFetchCoreCallId = DataUtils.CreateCallId();
    private static readonly Guid GetCurrentItemHeadersAndContentCallId = DataUtils.CreateCallId();
    private static readonly Guid GetPreviousItemFootersCallId = DataUtils.CreateCallId();
    private static readonly Guid GetHeadersFootersForItemsCallId = DataUtils.CreateCallId();

    /// <summary>
    /// When the group context neither adds nor removes items, the base call is forwarded unchanged.
    /// Otherwise the work runs through BeginJumpMoveAndFetchCore. It is split into a move phase and
    /// a fetch phase whenever there is a move and the fetch is empty or goes the other way.
    /// </summary>
    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var outerResult = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, userCallback, asyncState, parameters );

      if( !AddOrRemoveItems( parameters.Context.GroupContext ) )
      {
        // No collapsed groups nor header/footer, simply pass the call.
        outerResult.Start( ( cb, st ) => this.BaseBeginJumpMoveAndFetch( parameters, cb, st ), ( par, iar ) => new DependentCallResult( this.BaseEndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) ) );
      }
      else
      {
        // We start with the move to ensure we have a valid source position, then call the configured jump.
        if( ( parameters.ExpectedMoveCount != 0L ) && ( ( parameters.ExpectedFetchCount == 0 ) || ( parameters.GetMoveUnit() != parameters.GetFetchUnit() ) ) )
        {
          // We always move with a fetch unit-sized count.
          JumpMoveAndFetchParameters moveParameters = parameters.CreateWithNewFetchCount( parameters.GetMoveUnit() );
          // Two-phase case. The move phase fetches one unit in the move direction so it lands on
          // an item, and TwoWayMoveCallback then fetches from there. For ExpectedMoveCount 5 and
          // ExpectedFetchCount -3, the first call moves 5 and fetches 1 forward. The second call
          // fetches -3 from the landing item with no move.
          outerResult.Start( ( cb, st ) => this.BeginJumpMoveAndFetchCore( moveParameters, cb, st ), this.TwoWayMoveCallback );
        }
        else
        {
          // Move and fetch share a direction, or there is no move, so one grouped call does both.
          outerResult.Start( ( cb, st ) => this.BeginJumpMoveAndFetchCore( parameters, cb, st ), ( par, iar ) => new DependentCallResult( this.EndJumpMoveAndFetchCore( ( JumpMoveAndFetchAsyncResult )iar ) ) );
        }
      }

      return outerResult;
    }

    public override JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );

      return asyncResult.GetCallResult<JumpMoveAndFetchResult<DataPath>>();
    }

    /// <summary>
    /// Completes the move phase of a two-phase call. A failed move, or a request with a zero fetch
    /// count, ends here, re-wrapped so the result belongs to the outer async result. Otherwise the
    /// fetch phase is chained from the move's end position with no further move.
    /// </summary>
    private DependentCallResult TwoWayMoveCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult )
    {
      JumpMoveAndFetchAsyncResult asyncResultImpl = ( JumpMoveAndFetchAsyncResult )parentAsyncResult;
      JumpMoveAndFetchParameters parameters = asyncResultImpl.GetParameters();
      JumpMoveAndFetchResult<DataPath> jumpResult = this.EndJumpMoveAndFetchCore( ( JumpMoveAndFetchAsyncResult )asyncResult );

      if( this.m_disposed || ( jumpResult == null ) )
        return new DependentCallResult( null );

      // The move fell short: report its counts and end position as they are, without fetching.
      if( !jumpResult.Result )
        return new DependentCallResult( new JumpMoveAndFetchResult<DataPath>( asyncResultImpl, jumpResult.ActualMoveCount, jumpResult.FetchedItems, jumpResult.Result, jumpResult.EndPositionObject, jumpResult.EndPositionOffset, jumpResult.TotalCount ) );

      // No fetch was requested, so the unit-sized fetch used to land the move is not returned to
      // the caller.
      if( parameters.ExpectedFetchCount == 0 )
        return new DependentCallResult( new JumpMoveAndFetchResult<DataPath>( asyncResultImpl, jumpResult.ActualMoveCount, new DataPath[ 0 ], jumpResult.Result, jumpResult.EndPositionObject, jumpResult.EndPositionOffset, jumpResult.TotalCount ) );

      JumpMoveAndFetchParameters fetchParameters = new JumpMoveAndFetchParameters( jumpResult.EndPositionObject, 0L, parameters.ExpectedFetchCount, false, parameters.Context );

      // A null result with a next call keeps the outer async result running; TwoWayFetchCallback
      // produces its final value.
      return new DependentCallResult( null, ( cb, st ) => this.BeginJumpMoveAndFetchCore( fetchParameters, cb, st ), this.TwoWayFetchCallback );
    }

    private DependentCallResult TwoWayFetchCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult )
    {
      JumpMoveAndFetchAsyncResult asyncResultImpl = ( JumpMoveAndFetchAsyncResult )parentAsyncResult;
      JumpMoveAndFetchResult<DataPath> jumpResult = this.EndJumpMoveAndFetchCore( ( JumpMoveAndFetchAsyncResult )asyncResult );

      if( this.m_disposed || ( jumpResult == null ) )
        return new DependentCallResult( null );

      // The move phase already succeeded, so the expected move count is reported as the actual
      // one. Items, result flag, end position and counts come from the fetch phase.
      return new DependentCallResult( new JumpMoveAndFetchResult<DataPath>( asyncResultImpl, asyncResultImpl.ExpectedMoveCount, jumpResult.FetchedItems, jumpResult.Result, jumpResult.EndPositionObject, jumpResult.EndPositionOffset, jumpResult.TotalCount ) );
    }

    /// <summary>
    /// Runs one grouped jump-move-and-fetch. OptimizeParameters first rewrites a source position on
    /// a group, a header/footer or a collapsed group into a sort position. The child result then
    /// goes to InitialFetchCallback, which drives the rest of the chain into the GroupAsyncResult
    /// created here.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetchCore( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var jumpMoveAndFetchAsyncResult = new GroupAsyncResult( JumpMoveAndFetchCoreCallId, userCallback, asyncState, parameters );
      JumpMoveAndFetchParameters newParameters = OptimizeParameters( parameters );

      jumpMoveAndFetchAsyncResult.Start( ( cb, st ) => this.BaseBeginJumpMoveAndFetch( newParameters, cb, st ), this.InitialFetchCallback );

      return jumpMoveAndFetchAsyncResult;
    }

    private JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetchCore( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      jumpMoveAndFetchAsyncResult.ValidateCallEnd( JumpMoveAndFetchCoreCallId );

      return jumpMoveAndFetchAsyncResult.GetCallResult<JumpMoveAndFetchResult<DataPath>>();
    }

    /// <summary>
    /// Expose the ConversionEnumerator implementation. Its items are child items converted by
    /// Convert, with no inserted headers, footers or collapsed groups; the lambdas and
    /// BeginGetBaseItems go through these wrappers.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BaseBeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    private JumpMoveAndFetchResult<DataPath> BaseEndJumpMoveAndFetch( IAsyncResult childAr )
    {
      return base.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )childAr );
    }

    /// <summary>
    /// Returns ungrouped base items for the same parameters, bypassing the header, footer and
    /// collapse handling of BeginJumpMoveAndFetch. End it with EndGetBaseItems.
    /// </summary>
    public IAsyncResult BeginGetBaseItems( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return this.BaseBeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    public JumpMoveAndFetchResult<DataPath> EndGetBaseItems( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      return this.BaseEndJumpMoveAndFetch( jumpMoveAndFetchAsyncResult );
    }

    /// <summary>
    /// Handles the first child batch. An empty batch completes at once. Otherwise previousPath is
    /// chosen to tell the header builder which groups count as already open before the first child
    /// item, and the chain continues with that item's headers and content.
    /// </summary>
    private DependentCallResult InitialFetchCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult )
    {
      GroupAsyncResult groupAsyncResult = ( GroupAsyncResult )parentAsyncResult;
      JumpMoveAndFetchResult<DataPath> jumpResult = this.BaseEndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )asyncResult );

      if( this.m_disposed || ( jumpResult == null ) )
        return new DependentCallResult( null );

      var childResult = new ChildResultEnumerator( jumpResult );

      if( !childResult.HasCurrent )
        return this.CompleteOperation( groupAsyncResult, childResult );

      DataSourceContext context = groupAsyncResult.Context;
      DataPath previousPath = null;
      // If we start in a group, we must go one level up first
      DataPath startingPath;
      DataPath completeHeaderPath;
      StartPosition? startPosition;

      // Splits the source position into three parts: a header/footer path, kept only when the
      // fetch starts on one without moving; the group path to start from; and the side of that
      // group to start on.
      ExtractFetchSourcePath( groupAsyncResult.GetParameters(), out completeHeaderPath, out startingPath, out startPosition );

      // Starting on a header or footer item without moving: the group is already open at that
      // point, so that header/footer path becomes the previous path.
      if( completeHeaderPath != null )
      {
        DataPath headerPath = GetHeaderPath( completeHeaderPath );
        var headerItem = ( HeaderFooterDataItem )headerPath.LastChild;

        previousPath = completeHeaderPath;

        // Make sure the group header is complete.
        if( ( groupAsyncResult.ExpectedFetchCount < 0 ) == headerItem.IsHeader )
        {
          // Complete the header path to indicate the beginning of the group.
          DataPath groupPath = headerPath.ParentPath;
          // Reached when the fetch leaves the group's content behind: headers fetched backward, or
          // footers fetched forward. The remaining headers or footers of this group are fetched
          // from the start item, and HeadersStartPositionFetchCallback then resumes past the group
          // boundary.
          DataPath currentitem = childResult.Current;

          // Only if the first child item is still inside that group; otherwise the general path
          // below builds the sequence from the child item.
          if( groupPath.IsAncestorOf( currentitem ) )
          {
            return new DependentCallResult( null, ( cb, st ) => this.BeginGetHeadersFootersForItem( cb, st, context, previousPath, Math.Abs( groupAsyncResult.ExpectedFetchCount ), groupAsyncResult.GetFetchUnit(), headerItem.IsHeader ), ( par, iar ) => this.HeadersStartPositionFetchCallback( par, iar, headerPath ) );
          }
        }
      }
      else if( ( groupAsyncResult.ExpectedMoveCount == 0L ) && ( startingPath != null ) )
      {
        // Starting on a group boundary without moving. Using the group's parent as the previous
        // path makes ancestor levels compare equal, so no ancestor headers are emitted, while
        // deeper levels differ and the starting group's headers are emitted. Without a start
        // position, previousPath stays null and no headers are prepended.
        if( startPosition != null )
          previousPath = startingPath.ParentPath;
      }
      else if( ( Math.Abs( groupAsyncResult.ExpectedMoveCount ) == 1L ) && groupAsyncResult.SourcePosition.IsOutOfBound )
      {
        // Moving one step from before the first or after the last item: an empty previous path
        // differs from every level, so all headers of the first item's groups are emitted.
        previousPath = new DataPath( new DataItem[ 0 ] );
      }

      // Builds headers and content for the first child item starting at grouping level 1, with the
      // absolute fetch count as budget and the fetch unit as direction.
      return new DependentCallResult( null, ( cb, st ) => this.BeginGetCurrentItemHeadersAndContent( cb, st, context, 1, previousPath, childResult.Current, Math.Abs( groupAsyncResult.ExpectedFetchCount ), groupAsyncResult.GetFetchUnit() ), ( par, iar ) => this.CurrentItemHeadersAndContentFetchCallback( par, iar, childResult ) );
    }

    /// <summary>
    /// Continues after a follow-up child fetch, and the footers closing previousPath's groups come
    /// first. When the new batch is empty, Current is null and every level of previousPath counts
    /// as closed; PreviousItemFootersCallback then completes.
    /// </summary>
    private DependentCallResult SubsequentFetchCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult, DataPath previousPath )
    {
      var groupAsyncResult = ( GroupAsyncResult )parentAsyncResult;
      JumpMoveAndFetchResult<DataPath> jumpResult = this.BaseEndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )asyncResult );

      if( this.m_disposed || ( jumpResult == null ) )
        return new DependentCallResult( null );

      var childResult = new ChildResultEnumerator( jumpResult );

      return new DependentCallResult( null, ( cb, st ) => this.BeginGetPreviousItemFooters( cb, st, groupAsyncResult.Context, 1, previousPath, childResult.Current, Math.Abs( groupAsyncResult.RemainingFetchCount ), groupAsyncResult.GetFetchUnit() ), ( par, iar ) => this.PreviousItemFootersCallback( par, iar, previousPath, childResult ) );
    }

    /// <summary>
    /// Runs after the start group's remaining headers or footers are added. It jumps to the group's
    /// boundary as a sort position, After when fetching forward and Before when backward, and
    /// fetches the rest of the count from there.
    /// </summary>
    private DependentCallResult HeadersStartPositionFetchCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult, DataPath headerPath )
    {
      var asyncResultImpl = ( GroupAsyncResult )parentAsyncResult;
      SimpleFetchResult fetchResult = this.EndGetHeadersFootersForItem( asyncResult );

      if( this.m_disposed || ( fetchResult == null ) )
        return new DependentCallResult( null );

      asyncResultImpl.AddFetchResult( fetchResult );

      DataPath groupPath = headerPath.ParentPath;
      StartPosition startPosition = asyncResultImpl.GetFetchUnit() > 0 ? StartPosition.After : StartPosition.Before;
      int remainingFetchCount = asyncResultImpl.RemainingFetchCount;

      // A zero remaining count is replaced by one fetch unit so the child call still yields a
      // result for the chain to continue and complete from. The zero budget then keeps the later
      // steps from adding items.
      if( remainingFetchCount == 0 )
        remainingFetchCount = asyncResultImpl.GetFetchUnit();

      DataSourceContext context = asyncResultImpl.Context;
      JumpMoveAndFetchParameters newFetch = new JumpMoveAndFetchParameters( ( SourcePosition )this.m_groupHelper.CreateSortPosition( context, groupPath, startPosition ), 0L, remainingFetchCount, false, context );

      // Passing the group path as the previous path means only ancestor levels can be closed next.
      // BeginGetPreviousItemFooters never closes a path's own last level, and this group's own
      // headers or footers were already fetched.
      return new DependentCallResult( null, ( cb, st ) => this.BaseBeginJumpMoveAndFetch( newFetch, cb, st ), ( par, iar ) => this.SubsequentFetchCallback( par, iar, groupPath ) );
    }

    /// <summary>
    /// Adds the footers of the previous item's closed groups. It then completes if the child batch
    /// is exhausted, or builds headers and content for the current child item.
    /// </summary>
    private DependentCallResult PreviousItemFootersCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult, DataPath previousItem, ChildResultEnumerator childResult )
    {
      var asyncResultImpl = ( GroupAsyncResult )parentAsyncResult;
      SimpleFetchResult fetchResult = this.EndGetPreviousItemFooters( asyncResult );

      if( this.m_disposed || ( fetchResult == null ) )
        return new DependentCallResult( null );

      asyncResultImpl.AddFetchResult( fetchResult );

      if( !childResult.HasCurrent )
        return this.CompleteOperation( asyncResultImpl, childResult );

      return new DependentCallResult( null, ( cb, st ) => this.BeginGetCurrentItemHeadersAndContent( cb, st, asyncResultImpl.Context, 1, previousItem, childResult.Current, Math.Abs( asyncResultImpl.RemainingFetchCount ), asyncResultImpl.GetFetchUnit() ), ( par, iar ) => this.CurrentItemHeadersAndContentFetchCallback( par, iar, childResult ) );
    }

    /// <summary>
    /// Adds one item's headers and content and completes when the count is met. Otherwise it
    /// continues from the last path emitted so far: with the next item of the current child batch,
    /// or, when the batch is exhausted, with a new child fetch starting there.
    /// </summary>
    private DependentCallResult CurrentItemHeadersAndContentFetchCallback( AsyncResult parentAsyncResult, IAsyncResult asyncResult, ChildResultEnumerator childResult )
    {
      var groupAsyncResult = ( GroupAsyncResult )parentAsyncResult;
      SimpleFetchResult fetchResult = this.EndGetCurrentItemHeadersAndContent( asyncResult );

      if( this.m_disposed || ( fetchResult == null ) )
        return new DependentCallResult( null );

      groupAsyncResult.AddFetchResult( fetchResult );

      if( groupAsyncResult.RemainingFetchCount == 0 )
        return this.CompleteOperation( groupAsyncResult, childResult );

      DependentCallResult nextCallDescription;
      // The last emitted path may be an item, a header, a footer or a collapsed group path. It is
      // both the next previous path and, for a new child fetch, the position to move from.
      DataPath previousIndex = groupAsyncResult.CumulativeFetch.Last();

      if( !childResult.MoveNext() )
      {
        // Moves one fetch unit past the last emitted path and fetches the remaining signed count.
        // OptimizeParameters turns a group, header/footer or collapsed starting path into a sort
        // position for the child call.
        JumpMoveAndFetchParameters moveAndFetch = new JumpMoveAndFetchParameters( new ItemPosition( previousIndex ), groupAsyncResult.GetFetchUnit(), groupAsyncResult.RemainingFetchCount, false, groupAsyncResult.Context );

        nextCallDescription = new DependentCallResult( null, ( cb, st ) => this.BaseBeginJumpMoveAndFetch( OptimizeParameters( moveAndFetch ), cb, st ), ( par, iar ) => this.SubsequentFetchCallback( par, iar, previousIndex ) );
      }
      else
      {
        // Items remain in this batch, so the footers between the last emitted path and the next
        // child item come first.
        nextCallDescription = new DependentCallResult( null, ( cb, st ) => this.BeginGetPreviousItemFooters( cb, st, groupAsyncResult.Context, 1, previousIndex, childResult.Current, Math.Abs( groupAsyncResult.RemainingFetchCount ), groupAsyncResult.GetFetchUnit() ), ( par, iar ) => this.PreviousItemFootersCallback( par, iar, previousIndex, childResult ) );
      }

      return nextCallDescription;
    }
    /// <summary>
    /// Begin an async operation that will calculate current item headers and content for the specified depth.
    /// </summary>
    /// <param name="userCallback">The delegate that is called when the asynchronous operation completes.</param>
    /// <param name="asyncState">A user-warranted object that distinguish this particular call from others.</param>
    /// <param name="context">The DataSourceContext related to the asynchronous operation.</param>
    /// <param name="depth">The depth of grouping at which to fetch.</param>
    /// <param name="previousItem">The item/path preceding childItem.</param>
    /// <param name="currentItem">The item/path from which to fetch.</param>
    /// <param name="absoluteFetchCount">The number of items to fetch.</param>
    /// <param name="fetchDirection">The direction (1 or -1) of the fetch.</param>
    /// <returns>An IAsyncResult describing the call.</returns>
    private IAsyncResult BeginGetCurrentItemHeadersAndContent( AsyncCallback userCallback, object asyncState, DataSourceContext context, int depth, DataPath previousItem, DataPath currentItem, int absoluteFetchCount, int fetchDirection )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( currentItem == null )
        throw new ArgumentNullException( "currentItem" );

      DataSourceGroupContext groupContext = context.GroupContext;

      // A group path has at most one element per group description, so only a deeper path, an
      // actual item, is accepted as the current item.
      if( currentItem.Depth <= groupContext.GroupDescriptions.Count )
        throw new ArgumentException( "The specified current item must be an expanded item.", "currentItem" );

      if( absoluteFetchCount < 0 )
        throw new ArgumentOutOfRangeException( "absoluteFetchCount", "absoluteFetchCount must be greater than or equal to zero." );

      if( Math.Abs( fetchDirection ) != 1 )
        throw new ArgumentException( "fetchDirection must be 1 or -1.", "fetchDirection" );

      var asyncResult = new AsyncResult( GetCurrentItemHeadersAndContentCallId, userCallback, asyncState );

      // A shallower previous path is cut at its own depth, so a group or empty previous path
      // differs from the current item at every deeper level.
      DataPath previousLevel = previousItem != null ? previousItem.CreateAncestorOrSamePath( Math.Min( depth, previousItem.Depth ) ) : null;
      DataPath currentLevel = currentItem.CreateAncestorOrSamePath( depth );

      // If the current level is a collapsed group, we simply return the group path.
      if( groupContext.GroupCollections.IsCollapsedAtTargetLevel( currentLevel, currentLevel.Depth ) )
      {
        IEnumerable<DataPath> itemS;
        EstimateInt64 count;

        // The current level is collapsed, so its group path stands in for everything under it. The
        // path is emitted only when first reached. Its inline count is 1 even when a zero budget
        // keeps it out of the items, so the cumulative extent still counts it.
        if( ( previousLevel == null )
         || !object.Equals( previousLevel, currentLevel ) )
        {
          itemS = ( absoluteFetchCount == 0 ) ? ( new DataPath[]
          {
                    }
          ) : ( new DataPath[]
          {
                        currentLevel
                    }
          );
          count = 1L;
        }
        else
        {
          // Same collapsed group as the previous item, so nothing new is emitted and the count is
          // zero.
          itemS = new DataPath[ 0 ];
          count = 0L;
        }

        asyncResult.StartSync( new SimpleFetchResult( itemS, count ) );
      }
      else
      {
        // Accumulates this level's result in order: headers opening the current level, then the
        // deeper levels' results, then the item itself. Each begin lambda computes its budget from
        // fetchResult when invoked, so a step gets what the earlier steps left of
        // absoluteFetchCount.
        SimpleFetchResult fetchResult = new SimpleFetchResult();

        if( previousLevel != null )
        {
          // Prepend group header path, if any, then actual index.
          DataPath getHeaderPath = null;

          // If the group index has changed, we need to complete the previously opened group/subgroup header
          if( !object.Equals( previousLevel, currentLevel ) )
          {
            // Entering a different group at this level, so its opening headers are needed.
            getHeaderPath = currentLevel;
          }
          else if( ( previousItem.Depth == ( depth + 1 ) ) && ( previousItem.LastChild is HeaderFooterDataItem ) )
          {
            // Same group, and the previous item is one of this group's header/footer items:
            // fetching resumes from that item so headers already returned are not repeated.
            getHeaderPath = previousItem;
          }

          if( getHeaderPath != null )
          {
            asyncResult.AddDependentCall( ( cb, st ) =>
            {
              int currentAbsoluteFetchCount = absoluteFetchCount - fetchResult.FetchedItems.Count;

              // Forward, a group is entered through its headers; backward, through its footers.
              // Hence the headers flag is fetchDirection > 0.
              return this.BeginGetHeadersFootersForItem( cb, st, context, getHeaderPath, currentAbsoluteFetchCount, fetchDirection, fetchDirection > 0 );
            }
            , ( par, iar ) =>
            {
              SimpleFetchResult callResult = this.EndGetHeadersFootersForItem( iar );

              if( callResult == null )
                return new DependentCallResult( null );

              fetchResult.Add( callResult );

              return new DependentCallResult( fetchResult );
            }
            );
          }
        }

        // More grouping levels below: recurse one level deeper with the same previous and current
        // items.
        if( depth < groupContext.GroupDescriptions.Count )
        {
          asyncResult.AddDependentCall( ( cb, st ) =>
          {
            int currentAbsoluteFetchCount = absoluteFetchCount - fetchResult.FetchedItems.Count;

            return this.BeginGetCurrentItemHeadersAndContent( cb, st, context, depth + 1, previousItem, currentItem, currentAbsoluteFetchCount, fetchDirection );
          }
          , ( par, iar ) =>
          {
            SimpleFetchResult callResult = this.EndGetCurrentItemHeadersAndContent( iar );

            if( callResult == null )
              return new DependentCallResult( null );

            fetchResult.Add( callResult );

            return new DependentCallResult( fetchResult );
          }
          );
        }
        else
        {
          // we're at the current item's depth or higher
          asyncResult.AddDependentCall( ( cb, st ) =>
          {
            // A synchronous no-op step, so that adding the item in its callback places it after
            // the results of the steps queued before it.
            var dependentAR = new AsyncResult( Guid.Empty, cb, st );
            dependentAR.StartSync( null );

            return dependentAR;
          }
          , ( par, iar ) =>
          {
            // The item itself is returned only if budget remains. Its inline count is 1 either
            // way, so the extent still covers it.
            if( absoluteFetchCount > fetchResult.FetchedItems.Count )
            {
              fetchResult.Add( new DataPath[]
              {
                        currentItem
                      }
              , 1L );
            }
            else
            {
              fetchResult.Add( new DataPath[]
              {
                            
                      }
              , 1L );
            }

            return new DependentCallResult( fetchResult );
          }
          );
        }

        asyncResult.Start();
      }

      return asyncResult;
    }

    private SimpleFetchResult EndGetCurrentItemHeadersAndContent( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetCurrentItemHeadersAndContentCallId );

      return asyncResult.GetCallResult<SimpleFetchResult>();
    }

    /// <summary>
    /// Collects what closes the previous item's groups on the way to currentItem: footers forward,
    /// headers backward. Deeper levels recurse first, so the innermost group's entries lead. With
    /// previous groups [A, X], current [B, Y] and a forward fetch, the result is the footers of [A,
    /// X], then those of [A].
    /// </summary>
    private IAsyncResult BeginGetPreviousItemFooters( AsyncCallback userCallback, object asyncState, DataSourceContext context, int depth, DataPath previousItem, DataPath currentItem, int absoluteFetchCount, int fetchDirection )
    {
      var asyncResult = new AsyncResult( GetPreviousItemFootersCallId, userCallback, asyncState );
      SimpleFetchResult fetchResult = new SimpleFetchResult();

      // No group level of previousItem remains at this depth; for a path of depth 1, the result is
      // empty at once.
      if( depth > ( previousItem.Depth - 1 ) )
      {
        asyncResult.StartSync( fetchResult );
        return asyncResult;
      }

      // A null current item, when the child ran out, differs from every level, so every group of
      // the previous item is closed.
      DataPath currentLevel = ( currentItem != null ) ? currentItem.CreateAncestorPath( depth ) : null;
      DataPath previousLevel = previousItem.CreateAncestorPath( depth );

      if( depth < ( previousItem.Depth - 1 ) ) // not just the group index, which we deal with below
      {
        asyncResult.AddDependentCall( ( cb, st ) => this.BeginGetPreviousItemFooters( cb, st, context, depth + 1, previousItem, currentItem, absoluteFetchCount, fetchDirection ), ( par, iar ) =>
        {
          SimpleFetchResult callResult = this.EndGetPreviousItemFooters( iar );

          if( callResult == null )
            return new DependentCallResult( null );

          fetchResult.Add( callResult );

          return new DependentCallResult( fetchResult );
        } );
      }

      // If we have moved to a new group index, we need to close the previous group/subgroup with a footer.
      if( !object.Equals( previousLevel, currentLevel ) )
      {
        // The budget is what is left after the deeper levels' entries.
        asyncResult.AddDependentCall( ( cb, st ) =>
        {
          int currentAbsoluteFetchCount = absoluteFetchCount - fetchResult.FetchedItems.Count;

          // fetchDirection < 0 selects headers, because moving backward leaves a group through its
          // headers.
          return this.BeginGetHeadersFootersForItem( cb, st, context, previousLevel, currentAbsoluteFetchCount, fetchDirection, fetchDirection < 0 );
        }
        , ( par, iar ) =>
        {
          SimpleFetchResult callResult = this.EndGetHeadersFootersForItem( iar );

          if( callResult == null )
            return new DependentCallResult( null );

          fetchResult.Add( callResult );

          return new DependentCallResult( fetchResult );
        }
        );
      }

      // Nothing to close at or below this depth, so the call completes synchronously with the
      // empty result.
      if( asyncResult.HasDependentCalls )
      {
        asyncResult.Start();
      }
      else
      {
        asyncResult.StartSync( fetchResult );
      }

      return asyncResult;
    }

    private SimpleFetchResult EndGetPreviousItemFooters( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetPreviousItemFootersCallId );

      return asyncResult.GetCallResult<SimpleFetchResult>();
    }

    /// <summary>
    /// Fetches at most absoluteFetchCount headers or footers of one group from the group context's
    /// enumerators. A group path is read from its start (BeforeFirst, moving one forward) or its
    /// end (AfterLast, moving one backward), following the fetch direction. A header/footer path is
    /// read from that item with no move; a kind that mismatches the headers flag throws
    /// DataInternalException.
    /// </summary>
    private IAsyncResult BeginGetHeadersFootersForItem( AsyncCallback userCallbak, object asyncState, DataSourceContext context, DataPath path, int absoluteFetchCount, int fetchDirection, bool headers )
    {
      if( ( fetchDirection != 1 ) && ( fetchDirection != -1 ) )
        throw new ArgumentException( "fetchDirection must be 1 or -1.", "fetchDirection" );

      var asyncResult = new AsyncResult( GetHeadersFootersForItemsCallId, userCallbak, asyncState );

      bool isHeaderFooterItem = path.LastChild is HeaderFooterDataItem;
      DataPath actualPath = path;

      if( isHeaderFooterItem )
      {
        // Get rid of the header footer item
        actualPath = actualPath.ParentPath;

        // Sanity check
        if( headers != ( ( HeaderFooterDataItem )path.LastChild ).IsHeader )
          throw new DataInternalException();
      }

      IAsyncEnumerator<DataPath> headersFootersEnum = headers ?
                                                              context.GroupContext.GetHeadersEnumerator( actualPath ) :
                                                              context.GroupContext.GetFootersEnumerator( actualPath );

      // A zero budget still fetches one unit so count information comes back, and Take then keeps
      // no items. For absoluteFetchCount 3 and direction -1 the call fetches -3; for 0 it fetches
      // -1 and returns none.
      int callCount = ( absoluteFetchCount == 0 ) ? fetchDirection : absoluteFetchCount * fetchDirection;
      long offset;
      SourcePosition sourcePosition;

      if( isHeaderFooterItem )
      {
        // We place ourselves on the item header/footer
        sourcePosition = new ItemPosition( path );
        offset = 0L;
      }
      else
      {
        offset = fetchDirection;
        sourcePosition = ( fetchDirection > 0 ) ? SourcePosition.BeforeFirst : SourcePosition.AfterLast;
      }

      JumpMoveAndFetchParameters callParam = new JumpMoveAndFetchParameters( sourcePosition, offset, callCount, context );

      asyncResult.Start( ( cb, st ) => headersFootersEnum.BeginJumpMoveAndFetch( callParam, cb, st ), ( par, iar ) =>
      {
        JumpMoveAndFetchResult<DataPath> jumpResult = headersFootersEnum.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );

        if( this.m_disposed || ( jumpResult == null ) )
          return new DependentCallResult( null );

        SimpleFetchResult fetchResult;

        if( jumpResult.FetchedItems != null )
        {
          // The inline count reports the headers/footers in reach, not how many are kept: the
          // result's maximum fetch count times its fetch unit when known, otherwise the total
          // count.
          EstimateInt64 countMaximum = jumpResult.GetMaximumFetchCount();

          if( countMaximum != null )
            countMaximum *= jumpResult.GetFetchUnit();
          else
            countMaximum = jumpResult.TotalCount;

          fetchResult = new SimpleFetchResult( jumpResult.FetchedItems.Take( absoluteFetchCount ), countMaximum );
        }
        else
        {
          fetchResult = new SimpleFetchResult( new DataPath[ 0 ], 0L );
        }

        return new DependentCallResult( fetchResult );
      } );

      return asyncResult;
    }

    private SimpleFetchResult EndGetHeadersFootersForItem( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( GetHeadersFootersForItemsCallId );

      return asyncResult.GetCallResult<SimpleFetchResult>();
    }

    #endregion

    #region Count

    private static readonly Guid CountCallId = DataUtils.CreateCallId();
    private static readonly Guid ResolveCountCallId = DataUtils.CreateCallId();
    private static readonly Guid SubCountCallId = DataUtils.CreateCallId();
    private static readonly Guid SubGroupCountsCallId = DataUtils.CreateCallId();
    private static readonly Guid RangeCountCallId = DataUtils.CreateCallId();
    private static readonly Guid HeadersFootersCountCallId = DataUtils.CreateCallId();
    
    /// <summary>
    /// Chains five count steps through shared locals: the child count, header counts per level,
    /// footer counts per level, group counts per level, and the count hidden in collapsed groups.
    /// CalculateTotalCount then combines them. Each callback names the next step, so the locals are
    /// filled before the last callback reads them.
    /// </summary>
    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var calls = new AsyncResult( CountCallId, userCallback, asyncState );

      var context = parameters.Context;
      var groupContext = context.GroupContext;

      EstimateInt64 totalCount = null;
      EstimateInt64 collapsedCount = null;
      IList<EstimateInt64> groupCount = null;
      IList<EstimateInt64> defaultHeadersCounts = null;
      IList<EstimateInt64> defaultFootersCounts = null;

      DependentCall baseCountCall = null, countHeadersCall = null, countFootersCall = null, countGroupsCalls = null, collapsedCountCall = null;

      baseCountCall = new DependentCall( ( cb, st ) => this.ChildEnumerator.BeginCount( parameters, cb, st ), ( par, iar ) =>
      {
        CountResult countResult = this.ChildEnumerator.EndCount( iar );

        if( this.m_disposed || ( countResult == null ) )
          return new DependentCallResult( null );

        // Collapsed-by-default groups, or a start position with items added or removed, end the
        // chain here, skipping the header/footer and collapse adjustments below.
        if( groupContext.GroupCollections.Any( collection => collection.IsCollapsedByDefault ) || ( ( parameters.StartPosition != null ) && AddOrRemoveItems( groupContext ) ) )
        {
          return new DependentCallResult( new CountResult( totalCount.ToEstimate() ) );
        }

        totalCount = countResult.Count;

        // An unknown child count cannot be adjusted, so the count is reported as null.
        if( totalCount == null )
          return new DependentCallResult( null );

        // Without grouping, the child count already is the grouped count.
        if( !groupContext.AnyGroup )
          return new DependentCallResult( new CountResult( totalCount ) );

        return new DependentCallResult( null, countHeadersCall );
      } );

      countHeadersCall = new DependentCall( ( cb, st ) =>
      {
        // A wildcard path counts the headers one group has at each level; see
        // BeginHeadersFootersCount.
        Func<DataPath, IAsyncEnumerator> headerEnumFactory = dataPath => groupContext.GetHeadersEnumerator( dataPath );

        return this.BeginHeadersFootersCount( context, headerEnumFactory, 1, cb, st );
      }, ( par, iar ) =>
      {
        defaultHeadersCounts = this.EndHeadersFootersCountForDepth( iar );

        if( this.m_disposed )
          return new DependentCallResult( null );

        return new DependentCallResult( null, countFootersCall );
      } );

      countFootersCall = new DependentCall( ( cb, st ) =>
      {
        Func<DataPath, IAsyncEnumerator> footerEnumFactory = dataPath => groupContext.GetFootersEnumerator( dataPath );

        return this.BeginHeadersFootersCount( context, footerEnumFactory, 1, cb, st );
      }, ( par, iar ) =>
      {
        defaultFootersCounts = this.EndHeadersFootersCountForDepth( iar );

        if( this.m_disposed )
          return new DependentCallResult( null );

        return new DependentCallResult( null, countGroupsCalls );
      } );

      countGroupsCalls = new DependentCall( ( cb, st ) =>
      {
        SortPosition sortPosition = parameters.StartPosition;
        int groupLevelCount = groupContext.GroupCollections.Count;

        if( sortPosition == null )
        {
          // We need to supply the CountGroups with a group position that won't be null
          sortPosition = new SortPosition( context.GetCurrentSortOrder().Take( groupLevelCount ).ToList(), new List<object>( 0 ), StartPosition.Before );
        }

        // Counts groups per level from the start position, restricted to the target group given in
        // the parameters.
        var currentParameters = new CountParameters( sortPosition, parameters.TargetGroup, parameters.Context );

        return this.BeginGroupCount( currentParameters, cb, st );
      }, ( par, iar ) =>
      {
        GroupCountResult countResult = this.EndGroupCount( iar );

        if( this.m_disposed )
          return new DependentCallResult( null );

        // Group counts may stay null. CalculateGroupCount then adds each level's header and footer
        // counts unmultiplied, as estimates.
        groupCount = ( countResult != null ) ? countResult.GroupCounts : null;

        return new DependentCallResult( null, collapsedCountCall );
      } );

      collapsedCountCall = new DependentCall( ( cb, st ) =>
      {
        // No limit, so every qualifying collapsed group in the data set is counted.
        return this.BeginCollapsedGroupCount( context, null, false, false, defaultHeadersCounts, defaultFootersCounts, cb, st );
      }, ( par, iar ) =>
      {
        collapsedCount = this.EndCollapsedGroupCount( iar );

        if( this.m_disposed )
          return new DependentCallResult( null );

        return new DependentCallResult( new CountResult( this.CalculateTotalCount( groupContext, totalCount, collapsedCount, groupCount, defaultHeadersCounts, defaultFootersCounts ) ) );
      } );

      calls.Start( baseCountCall );

      return calls;
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( CountCallId );

      return asyncResult.GetCallResult<CountResult>();
    }

    /// <summary>
    /// Calculates a correct total count, taking in account the presence of footer and headers, as well as the collapsed groups.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext.</param>
    /// <param name="totalCount">The OriginalTotalCount reported by the base count.</param>
    /// <param name="collapsedCount">The Number of items that we have to subtract, due to the collapsed groups.</param>
    /// <returns>The correct total count.</returns>
    private EstimateInt64 CalculateTotalCount( DataSourceGroupContext context, EstimateInt64 totalCount, EstimateInt64 collapsedCount, IList<EstimateInt64> groupCounts, IList<EstimateInt64> defaultHeadersCounts, IList<EstimateInt64> defaultFootersCounts )
    {
      if( totalCount == null )
        throw new ArgumentNullException( "totalCount" );

      EstimateInt64 correctTotal = totalCount;
      // Headers and footers are added from the root path, covering every grouping level.
      correctTotal = this.CalculateGroupCount( context, DataPath.Empty, totalCount, groupCounts, defaultHeadersCounts, defaultFootersCounts );

      if( collapsedCount != null )
      {
        correctTotal -= collapsedCount;

        // A result below zero is stored as its absolute value flagged as an estimate: 10 minus a
        // collapsed count of 12 gives an estimated 2.
        if( correctTotal.Value < 0L )
          correctTotal = new EstimateInt64( -correctTotal.Value, true );
      }
      else
      {
        // An unknown collapsed count means the total cannot be exact.
        correctTotal = correctTotal.ToEstimate();
      }

      return correctTotal;
    }

    /// <summary>
    /// Turns the child's end-position offset and total count into grouped-view values. When nothing
    /// needs adjusting, the values return synchronously as a tuple. Otherwise the statistics needed
    /// are gathered into a ResolveCountData kept as call context, and EndResolveCountValues
    /// computes the adjusted values from it.
    /// </summary>
    private IAsyncResult BeginResolveCountValues( DataSourceContext context, int endPositionDirection, EstimateInt64 remainingFetchCount, DataPath endPositionItem, RelativeOffset endPositionOffset,
                                                  EstimateInt64 totalCount, AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new ContextAsyncResult( ResolveCountCallId, userCallback, asyncState );

      bool hasEndPositionOffset = endPositionOffset != null;
      bool hasTotalCount = totalCount != null;
      DataSourceGroupContext groupContext = context.GroupContext;

      if( ( !hasEndPositionOffset && !hasTotalCount ) || !AddOrRemoveItems( groupContext ) )
      {
        asyncResult.StartSync( new Tuple<RelativeOffset, EstimateInt64>( endPositionOffset, totalCount ) );
        return asyncResult;
      }

      // Under GroupCountPolicy.None no per-group counts are queried; both values are kept but
      // marked as estimates.
      if( groupContext.GroupCountPolicy == GroupCountPolicy.None )
      {
        asyncResult.StartSync( new Tuple<RelativeOffset, EstimateInt64>( endPositionOffset.ToEstimate(), totalCount.ToEstimate() ) );
        return asyncResult;
      }

      var countData = new ResolveCountData();
      countData.EndPositionOffset = endPositionOffset;
      countData.TotalCount = totalCount;
      countData.Context = groupContext;

      asyncResult.CallContext = countData;

      DependentCall getDefaultHeadersCall = null;
      DependentCall getDefaultFootersCall = null;
      DependentCall getUnfilteredGroupCountsCall = null;
      DependentCall getUnfilteredCollapsedCountCall = null;

      // The callbacks below read this only when they run after Start, by which time the
      // end-position branch has set it.
      bool filteredCountsEqualUnfilteredCounts = false;
      bool anyHeaderFooter = groupContext.AnyHeaderFooter;

      getDefaultHeadersCall = new DependentCall( ( cb, st ) =>
      {
        Func<DataPath, IAsyncEnumerator> headerEnumFactory = dataPath => groupContext.GetHeadersEnumerator( dataPath );

        return this.BeginHeadersFootersCount( context, headerEnumFactory, 1, cb, st );
      }, ( par, iar ) =>
      {
        countData.DefaultHeadersCounts = this.EndHeadersFootersCountForDepth( iar );

        // Results are stored in countData rather than returned; EndResolveCountValues reads them.
        return null;
      } );

      getDefaultFootersCall = new DependentCall( ( cb, st ) =>
      {
        Func<DataPath, IAsyncEnumerator> footerEnumFactory = dataPath => groupContext.GetFootersEnumerator( dataPath );

        return this.BeginHeadersFootersCount( context, footerEnumFactory, 1, cb, st );
      }, ( par, iar ) =>
      {
        countData.DefaultFootersCounts = this.EndHeadersFootersCountForDepth( iar );

        return null;
      } );

      getUnfilteredGroupCountsCall = new DependentCall( ( cb, st ) =>
      {
        return this.BeginSubGroupCounts( context, DataPath.Empty, cb, st );
      }, ( par, iar ) =>
      {
        countData.UnfilteredGroupCounts = this.EndSubGroupCounts( iar );

        if( filteredCountsEqualUnfilteredCounts )
          countData.FilteredGroupCounts = countData.UnfilteredGroupCounts;

        return null;
      } );

      getUnfilteredCollapsedCountCall = new DependentCall( ( cb, st ) =>
      {
        return this.BeginCollapsedGroupCount( context, null, false, false, countData.DefaultHeadersCounts, countData.DefaultFootersCounts, cb, st );
      }, ( par, iar ) =>
      {
        countData.UnfilteredCollapsedGroupCount = this.EndCollapsedGroupCount( iar );

        if( filteredCountsEqualUnfilteredCounts )
          countData.FilteredCollapsedGroupCount = countData.UnfilteredCollapsedGroupCount;

        return null;
      } );

      // Default header and footer counts are queued first because the collapsed-count calls queued
      // later read them from countData.
      if( anyHeaderFooter )
      {
        asyncResult.AddDependentCall( getDefaultHeadersCall );
        asyncResult.AddDependentCall( getDefaultFootersCall );
      }

      // Get Unfiltered count stats
      if( hasEndPositionOffset )
      {
        // True when the offset is measured from the end the fetch was heading to: AfterLast when
        // going forward, BeforeFirst when going backward.
        bool isPositionAfterlastRef = ( endPositionDirection > 0 ) == ( endPositionOffset.ReferencePosition == ReferencePoint.AfterLast );

        // No end item means the child ran out. Measured from the end it was heading to, nothing
        // lies in between, so the filtered counts are zero. Measured from the other end, the range
        // is the whole set, so the unfiltered counts are reused.
        if( endPositionItem == null )
        {
          if( isPositionAfterlastRef )
          {
            countData.FilteredCollapsedGroupCount = ( EstimateInt64 )0L;
            countData.FilteredGroupCounts = Enumerable.Repeat( new EstimateInt64( 0L, false ), groupContext.GroupDescriptions.Count ).ToList();
          }
          else
          {
            filteredCountsEqualUnfilteredCounts = true;
          }
        }
        else
        {
          countData.FilteredCollapsedGroupCountIncludeEndPosition = isPositionAfterlastRef;
          // Depth at which the end item's path is collapsed, or 0 when it is not.
          // EndResolveCountValues uses it to decide, per level, how the end item's own group is
          // counted.
          countData.EndPositionItemCollapsedDepth = groupContext.GroupCollections.GetCollapsedDepth( endPositionItem );

          DependentCall getCollapsedCountCall = new DependentCall( ( cb, st ) =>
          {
            return this.BeginCollapsedGroupCount( context, endPositionItem, countData.FilteredCollapsedGroupCountIncludeEndPosition, countData.EndPositionOffset.ReferencePosition == ReferencePoint.AfterLast, countData.DefaultHeadersCounts, countData.DefaultFootersCounts, cb, st );
          }, ( par, iar ) =>
          {
            countData.FilteredCollapsedGroupCount = this.EndCollapsedGroupCount( iar );

            return null;
          } );

          // Group position of the end item, with the group sort directions reversed when the
          // offset is measured from BeforeFirst.
          SortPosition groupPosition = GetGroupPosition( context, this.m_groupHelper, endPositionItem, countData.EndPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst );
          DependentCall getFilteredGroupCountsCall = new DependentCall( ( cb, st ) =>
          {
            return this.BeginGroupCount( new CountParameters( groupPosition, context ), cb, st );
          }, ( par, iar ) =>
          {
            GroupCountResult countResult = this.EndGroupCount( iar );
            countData.FilteredGroupCounts = ( countResult != null ) ? countResult.GroupCounts : null;

            return null;
          } );

          // Group counts only feed the header/footer adjustment, so they are skipped when there
          // are no headers or footers.
          if( anyHeaderFooter )
            asyncResult.AddDependentCall( getFilteredGroupCountsCall );

          asyncResult.AddDependentCall( getCollapsedCountCall );
        }

        // Moves the reference offset back by the remaining fetch count, the part of the fetch
        // extent lying past the returned items; an estimated remaining count makes the offset an
        // estimate.
        countData.EndPositionOffset = DataUtils.CalculateRelativeOffset( countData.EndPositionOffset, -remainingFetchCount.Value, maxToZero: false );

        if( remainingFetchCount.IsEstimate )
          countData.EndPositionOffset = countData.EndPositionOffset.ToEstimate();
      }

      // The total count, and an end offset that reuses unfiltered counts, need statistics over the
      // whole set.
      if( hasTotalCount || filteredCountsEqualUnfilteredCounts )
      {
        if( anyHeaderFooter )
          asyncResult.AddDependentCall( getUnfilteredGroupCountsCall );

        asyncResult.AddDependentCall( getUnfilteredCollapsedCountCall );
      }

      // With no asynchronous work queued, the call completes at once; EndResolveCountValues still
      // reads countData because the call context is set.
      if( asyncResult.HasDependentCalls )
        asyncResult.Start();
      else
        asyncResult.StartSync( null );

      return asyncResult;
    }

    private Tuple<RelativeOffset, EstimateInt64> EndResolveCountValues( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( ResolveCountCallId );

      ContextAsyncResult ctxAsyncResult = ( ContextAsyncResult )asyncResult;

      // A null call context marks the synchronous early exits, which stored the final tuple as the
      // result.
      if( ctxAsyncResult.CallContext == null )
        return ctxAsyncResult.GetCallResult<Tuple<RelativeOffset, EstimateInt64>>();

      ResolveCountData countData = ( ResolveCountData )ctxAsyncResult.CallContext;

      RelativeOffset adjustedOffset = countData.EndPositionOffset;
      EstimateInt64 adjustedCount = countData.TotalCount;
      DataSourceGroupContext context = countData.Context;

      if( adjustedOffset != null )
      {
        EstimateInt64 communOffset = adjustedOffset.EstimateValue;

        // Each header and footer lying before the end position moves the offset.
        if( context.AnyHeaderFooter )
        {
          if( countData.FilteredGroupCounts != null )
          {
            IList<EstimateInt64> headersCounts = countData.DefaultHeadersCounts;
            IList<EstimateInt64> footersCounts = countData.DefaultFootersCounts;

            // Put headers/footers in the correct order.
            if( adjustedOffset.ReferencePosition == ReferencePoint.AfterLast )
            {
              // Measured from AfterLast, a group is met footers first, so the two lists swap
              // roles.
              IList<EstimateInt64> temp = headersCounts;
              headersCounts = footersCounts;
              footersCounts = temp;
            }

            int endPositionItemCollapsedDepth = countData.EndPositionItemCollapsedDepth;
            bool filteredCollapsedGroupCountIncludeEndPosition = countData.FilteredCollapsedGroupCountIncludeEndPosition;

            // Per level, headers count for every group and footers for one group fewer, since the
            // end item's group is still open. With 3 groups of one header and one footer, the
            // offset grows by 3 + 2 = 5. For an end item collapsed at or above a level, both count
            // for every group if included, one fewer if not.
            for( int depthIndex = 0; depthIndex < countData.FilteredGroupCounts.Count; depthIndex++ )
            {
              EstimateInt64 groupCount = countData.FilteredGroupCounts[ depthIndex ];
              EstimateInt64 inferiorHeaderOccurence = headersCounts[ depthIndex ];
              EstimateInt64 inferiorfooterOccurence = footersCounts[ depthIndex ];

              // Levels shallower than the collapsed level are open as usual; depthIndex is 0-based
              // while the collapsed depth is 1-based, hence the minus one.
              bool isNotCollapsed = ( endPositionItemCollapsedDepth == 0 ) || depthIndex < ( endPositionItemCollapsedDepth - 1 );

              if( !filteredCollapsedGroupCountIncludeEndPosition || isNotCollapsed )
              {
                if( groupCount.Value > 0L )
                  communOffset = this.AddEstimates( communOffset, this.MultiplyEstimates( inferiorfooterOccurence, groupCount - 1L ) );
              }
              else
                communOffset = this.AddEstimates( communOffset, this.MultiplyEstimates( inferiorfooterOccurence, groupCount ) );

              if( !filteredCollapsedGroupCountIncludeEndPosition && !isNotCollapsed )
              {
                if( groupCount.Value > 0L )
                  communOffset = this.AddEstimates( communOffset, this.MultiplyEstimates( inferiorHeaderOccurence, groupCount - 1L ) );
              }
              else
                communOffset = this.AddEstimates( communOffset, this.MultiplyEstimates( inferiorHeaderOccurence, groupCount ) );
            }
          }
          // We have the original count but don't have its value, so we return it as an estimate.
          else
          {
            communOffset = communOffset.ToEstimate();
          }
        }

        if( context.AnyCollapsedGroup )
        {
          if( countData.FilteredCollapsedGroupCount != null )
          {
            // Items hidden in collapsed groups before the end position are removed from the
            // offset.
            communOffset -= countData.FilteredCollapsedGroupCount;
          }
          else
          {
            communOffset = communOffset.ToEstimate();
          }
        }

        adjustedOffset = new RelativeOffset( communOffset, adjustedOffset.ReferencePosition );
      }

      if( adjustedCount != null )
      {
        // The total count uses the unfiltered statistics.
        adjustedCount = this.CalculateTotalCount( context, adjustedCount, countData.UnfilteredCollapsedGroupCount, countData.UnfilteredGroupCounts, countData.DefaultHeadersCounts, countData.DefaultFootersCounts );
      }

      return new Tuple<RelativeOffset, EstimateInt64>( adjustedOffset, adjustedCount );
    }

    /// <summary>
    /// Counts the headers or footers one group has at each level, from depth down to the deepest
    /// grouping level. A path of depth wildcard items, such as [Any, Any] for depth 2, stands for
    /// any group at that level. The own level's count goes first and deeper levels are appended by
    /// recursion; an unknown count is stored as null.
    /// </summary>
    private IAsyncResult BeginHeadersFootersCount( DataSourceContext context, Func<DataPath, IAsyncEnumerator> headerOrFooterEnumFactory, int depth, AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new AsyncResult( HeadersFootersCountCallId, userCallback, asyncState );

      DataPath path;

      {
        DataItem[] items = Enumerable.Repeat( GroupDataItem.Any, depth ).ToArray();

        path = new DataPath( items );
      }

      IAsyncEnumerator headersOrFootersEnumerator = headerOrFooterEnumFactory( path );
      List<EstimateInt64> result = new List<EstimateInt64>();

      asyncResult.AddDependentCall( ( cb, st ) => headersOrFootersEnumerator.BeginCount( new CountParameters( context ), cb, st ), ( par, iar ) =>
       {
         CountResult countResult = headersOrFootersEnumerator.EndCount( iar );
         result.Add( ( countResult != null ) ? countResult.Count : null );

         return new DependentCallResult( result );
       } );

      if( depth < context.GroupContext.GroupDescriptions.Count )
      {
        asyncResult.AddDependentCall( ( cb, st ) => this.BeginHeadersFootersCount( context, headerOrFooterEnumFactory, depth + 1, cb, st ), ( par, iar ) =>
        {
          List<EstimateInt64> callResult = this.EndHeadersFootersCountForDepth( iar );

          if( this.m_disposed || ( callResult == null ) )
            return new DependentCallResult( null );

          result.AddRange( callResult );

          return new DependentCallResult( result );
        } );
      }

      asyncResult.Start();

      return asyncResult;
    }

    private List<EstimateInt64> EndHeadersFootersCountForDepth( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( HeadersFootersCountCallId );

      return asyncResult.GetCallResult<List<EstimateInt64>>();
    }

    /// <summary>
    /// Begins an async count of the items contained within the range specified by limit.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext.</param>
    /// <param name="limit">The comparison value to seek.</param>
    /// <param name="isLimitIncluded">Whether the limit itself should also be included in the count.</param>
    /// <param name="isLowerLimit">Whether the range to count is below or above limit.</param>
    /// <param name="defaultHeadersCount">The number of headers for each group. Can be null.</param>
    /// <param name="defaultFootersCount">The number of footers for each group. Can be null.</param>
    /// <param name="userCallback">The delegate that is called when the asynchronous operation completes.</param>
    /// <param name="asyncState">A user-warranted object that distinguish this particular call from others.</param>
    /// <returns>An IAsyncResult for the async operation.</returns>
    /// <remarks>
    /// This method retrieves the collapsed count for a specified tree range. It uses two possible group positions
    /// to delimit the range. The IsLowerLimit flag specifies whether the range to count is above or under
    /// the LowerPosition. The range always starts or ends at the next leaf right to the group position.
    /// </remarks>
    private IAsyncResult BeginCollapsedGroupCount( DataSourceContext context, DataPath limit, bool isLimitIncluded, bool isLowerLimit,
                                                   IList<EstimateInt64> defaultHeadersCount, IList<EstimateInt64> defaultFootersCount,
                                                   AsyncCallback userCallback, object asyncState )
    {
      DataSourceGroupContext groupContext = context.GroupContext;
      int dataDepth = groupContext.GroupDescriptions.Count;

      // Header and footer lists must hold one entry per grouping level, because
      // CalculateGroupCount indexes them by level.
      if( ( defaultHeadersCount != null ) && ( defaultHeadersCount.Count != dataDepth ) )
        throw new ArgumentException( "The specified defaultHeadersCount must be equal to the size of the GroupDescriptions collection.", "defaultHeadersCount" );

      if( ( defaultFootersCount != null ) && ( defaultFootersCount.Count != dataDepth ) )
        throw new ArgumentException( "The specified defaultFootersCount must be equal to the size of the GroupDescriptions collection.", "defaultFootersCount" );

      var resultAr = new AsyncResult( RangeCountCallId, userCallback, asyncState );

      // This is what we add to the actual count. It will be positive if the amount of collapsed items
      // fit within the limit of the comparison position, negative otherwise. 
      EstimateInt64 collapsedCountDiff = ( EstimateInt64 )0L;

      // Get all the collapsed groupItems from top
      IEnumerator<GroupExpansionState> collapsedGroups = groupContext.GroupCollections.GetGroupExpansionStateEnumerator();
      // getNextCall, subCountCall and subGroupCountsCall refer to each other, so they are declared
      // before being assigned. collapsedGroups is a shared cursor that only getNextCall advances.
      Func<EstimateInt64, DependentCallResult> getNextCall = null;
      DependentCall subCountCall = null;
      DependentCall subGroupCountsCall = null;

      bool anyHeaderOrFooter = groupContext.AnyHeaderFooter;

      subCountCall = new DependentCall( ( cb, st ) =>
        {
          return this.BeginGroupItemCount( context, collapsedGroups.Current.Path, cb, st );
        }, ( par, iar ) =>
        {
          EstimateInt64 currentGroupCount = this.EndGroupItemCount( iar );

          if( this.m_disposed )
            return new DependentCallResult( null );

          // With headers or footers, a non-empty group also needs its subgroup counts; its item
          // count travels with the chained call.
          if( anyHeaderOrFooter && ( currentGroupCount != null ) && ( currentGroupCount.Value != 0L ) )
            return new DependentCallResult( currentGroupCount, subGroupCountsCall );
          else
            return getNextCall( currentGroupCount );
        } );

      subGroupCountsCall = new DependentCall( ( cb, st ) =>
      {
        return this.BeginSubGroupCounts( context, collapsedGroups.Current.Path, cb, st );
      }, ( par, iar ) =>
      {
        // The count returned with the chained call arrives here as the async state.
        EstimateInt64 currentGroupCount = ( EstimateInt64 )iar.AsyncState;
        IList<EstimateInt64> subGroupCounts = this.EndSubGroupCounts( iar );

        if( this.m_disposed )
          return new DependentCallResult( null );

        // Full size of the collapsed group including its headers and footers. A single-level group
        // of 4 items with one header, one footer and a subgroup count of 1 gives 4 + 1 + 1 = 6.
        EstimateInt64 fullGroupCount = this.CalculateGroupCount( groupContext, collapsedGroups.Current.Path, currentGroupCount, subGroupCounts, defaultHeadersCount, defaultFootersCount );

        return getNextCall( fullGroupCount );
      } );

      // Folds the last group's count into the difference. It then advances the cursor to the next
      // qualifying collapsed group, and returns the running difference with that group's count
      // call, or with none when the groups are exhausted.
      getNextCall = ( currentGroupCount ) =>
      {
        if( currentGroupCount == null )
        {
          collapsedCountDiff = collapsedCountDiff.ToEstimate();
        }
        else
        {
          // The collapsed group path stays visible, so the hidden part is one less than the
          // group's size: the 6 above hides 5, and an empty group hides nothing.
          if( currentGroupCount.Value != 0L )
            currentGroupCount -= 1; // Remove the group item

          collapsedCountDiff += currentGroupCount;
        }

        DependentCall callDescription = null;

        while( ( callDescription == null ) && collapsedGroups.MoveNext() )
        {
          GroupExpansionState group = collapsedGroups.Current;

          // A group with no expansion state makes the total uncertain and is skipped.
          if( group.State == GroupState.None )
          {
            collapsedCountDiff = collapsedCountDiff.ToEstimate();

            continue;
          }

          DataPath collapsedGroup = group.Path;

          // Skips groups below a collapsed ancestor, whose contents that ancestor already counts.
          if( groupContext.GroupCollections.GetCollapsedDepth( collapsedGroup ) < collapsedGroup.Depth )
            continue;

          if( limit != null )
          {
            bool assumeCompleteGroup = false;

            Func<bool> isLimitBefore = isLowerLimit ?
                                       ( Func<bool> )( () => this.m_groupHelper.Compare( context, limit, collapsedGroup ) > 0 ) :
                                       () => this.m_groupHelper.Compare( context, limit, collapsedGroup ) < 0;

            // A group on the same branch as the limit counts only when the limit is included; any
            // other group counts only when m_groupHelper.Compare does not place it on the excluded
            // side of the limit.
            assumeCompleteGroup = collapsedGroup.IsAncestorOf( limit ) || collapsedGroup.IsDescendantOf( limit ) || collapsedGroup.Equals( limit );

            if( ( assumeCompleteGroup && !isLimitIncluded )
             || ( !assumeCompleteGroup && isLimitBefore() ) )
              continue;
          }

          callDescription = subCountCall;
        }

        return new DependentCallResult( collapsedCountDiff, callDescription );
      };

      // Seeding with 0 adds nothing and finds the first qualifying group.
      DependentCallResult firstCallDescription = getNextCall( 0L );

      DependentCall nextCallDescription = firstCallDescription.NextCall;

      // Finishes synchronously with 0 when there is no collapsed group to count.
      if( nextCallDescription != null )
        resultAr.Start( nextCallDescription.AsyncCall, nextCallDescription.IntermediateCallback );
      else
        resultAr.StartSync( firstCallDescription.ResultData );

      return resultAr;
    }

    private EstimateInt64 EndCollapsedGroupCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( RangeCountCallId );

      return asyncResult.GetCallResult<EstimateInt64>();
    }

    #region SubCount method/members

    /// <summary>
    /// Begins an async count of the group item.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext.</param>
    /// <param name="groupPath">The group path to count.</param>
    /// <param name="userCallback">The delegate that is called when the asynchronous operation completes.</param>
    /// <param name="asyncState">A user-warranted object that distinguish this particular call from others.</param>
    /// <returns>An IAsyncResult for the async operation.</returns>
    public IAsyncResult BeginGroupItemCount( DataSourceContext context, DataPath groupPath, AsyncCallback userCallback, object asyncState )
    {
      // Served from m_subCountCache when the policy allows; otherwise the child enumerator counts
      // over the group's sort position.
      return this.BeginSubCall( SubCountCallId, ( CountParameters param, AsyncCallback cb, object st ) =>
      {
        return this.ChildEnumerator.BeginCount( param, cb, st );
      }, iar =>
      {
        CountResult countResult = this.ChildEnumerator.EndCount( iar );

        if( countResult == null )
          return null;

        return countResult.Count;
      }, ( ctx, dataPath ) => this.TryGetSubCount( ctx.GroupContext, dataPath )
      , context, groupPath, userCallback, asyncState );
    }

    /// <summary>
    /// Ends an async count of the group item.
    /// </summary>
    /// <param name="asyncResult">A IAsyncResult that represents an asynchronous call described by calling BeginGroupItemCount.</param>
    /// <returns>The number of items contained in the group item.</returns>
    public EstimateInt64 EndGroupItemCount( IAsyncResult asyncResult )
    {
      return ( EstimateInt64 )this.EndSubCall( asyncResult, SubCountCallId, this.m_subCountCache );
    }

    #endregion

    #region SubGroupCount method/members

    /// <summary>
    /// Begins an async count for subgroups.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext.</param>
    /// <param name="groupPath">The group path to count.</param>
    /// <param name="userCallback">The delegate that is called when the asynchronous operation completes.</param>
    /// <param name="asyncState">A user-warranted object that distinguish this particular call from others.</param>
    /// <returns>An IAsyncResult for the async operation.</returns>
    private IAsyncResult BeginSubGroupCounts( DataSourceContext context, DataPath groupPath, AsyncCallback userCallback, object asyncState )
    {
      // Served from m_subGroupCountsCache when the policy allows; otherwise BeginGroupCount counts
      // the subgroups over the group's sort position.
      return this.BeginSubCall( SubGroupCountsCallId, ( CountParameters param, AsyncCallback cb, object st ) =>
      {
        return this.BeginGroupCount( param, cb, st );
      }, iar =>
      {
        GroupCountResult countResult = this.EndGroupCount( iar );

        if( countResult == null )
          return null;

        return countResult.GroupCounts;
      }, ( ctx, dataPath ) => this.TryGetSubGroupCounts( ctx.GroupContext, dataPath )
      , context, groupPath, userCallback, asyncState );
    }

    /// <summary>
    /// Ends an async count for subgroups.
    /// </summary>
    /// <param name="asyncResult">A IAsyncResult that represents an asynchronous call described by calling BeginSubGroupCounts.</param>
    /// <returns>A list containing the AsyncCount for subgroups.</returns>
    private IList<EstimateInt64> EndSubGroupCounts( IAsyncResult asyncResult )
    {
      return ( IList<EstimateInt64> )this.EndSubCall( asyncResult, SubGroupCountsCallId, this.m_subGroupCountsCache );
    }

    /// <summary>
    /// Begins a sub count call (either sub group counts or sub group item counts).
    /// </summary>
    /// <typeparam name="T">The type of the returned result. Used for cache access.</typeparam>
    /// <param name="callId">The id assembled to the async result to efectivelly describe the operation.</param>
    /// <param name="beginCall">The delegate to be called for non-cached subCounts.</param>
    /// <param name="endCall">The delegate to be called for non-cached subCounts.</param>
    /// <param name="cacheAccess">The delegate to be called to access the cache for a sub count.</param>
    /// <param name="context">The DataSourceContext.</param>
    /// <param name="groupPath">The group path to count.</param>
    /// <param name="userCallback">The delegate that is called when the asynchronous operation completes.</param>
    /// <param name="asyncState">A user-warranted object that distinguish this particular call from others.</param>
    /// <returns>An IAsyncResult for the async operation.</returns>
    private IAsyncResult BeginSubCall<T>( Guid callId, Func<CountParameters, AsyncCallback, object, IAsyncResult> beginCall, Func<IAsyncResult, object> endCall, Func<DataSourceContext, DataPath, T> cacheAccess,
                                          DataSourceContext context, DataPath groupPath, AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new ContextAsyncResult( callId, userCallback, asyncState );

      // Context and path are kept on the async result so EndSubCall can store the count under the
      // group path.
      asyncResult.CallContext = new Tuple<DataSourceContext, DataPath>( context, groupPath );

      // cacheAccess returns null when caching is off or the path is not cached, and the call then
      // queries.
      T cachedResult = cacheAccess( context, groupPath );

      if( cachedResult != null )
      {
        asyncResult.StartSync( cachedResult );
        return asyncResult;
      }

      // The count starts from a position built from the path's grouping values.
      SortPosition sortPos = GetGroupPosition( context, this.m_groupHelper, groupPath, false );
      CountParameters subCountParameters = new CountParameters( sortPos, true, context );

      asyncResult.Start( ( cb, st ) => beginCall( subCountParameters, cb, st ), ( par, iar ) => new DependentCallResult( endCall( iar ) ) );

      return asyncResult;
    }

    /// <summary>
    /// Ends a sub count call (either sub group counts or sub group item counts).
    /// </summary>
    /// <param name="asyncResult">The IAsyncResult in use.</param>
    /// <param name="callId">The id assembled to the async result to efectivelly describe the operation.</param>
    /// <param name="cache">The cache of the specific subCount.</param>
    /// <returns>The retrieved count value.</returns>
    private object EndSubCall( IAsyncResult asyncResult, Guid callId, IDictionary cache )
    {
      asyncResult.ValidateCallEnd( callId );

      Tuple<DataSourceContext, DataPath> ctxAndGroupPath = asyncResult.GetCallContext<Tuple<DataSourceContext, DataPath>>();

      DataSourceGroupContext context = ctxAndGroupPath.Item1.GroupContext;
      DataPath groupPath = ctxAndGroupPath.Item2;
      object count = asyncResult.GetCallResult<object>();

      // A cache hit also passes through here and is written back. Under CacheAsEstimates it was
      // turned into an estimate on the way, so the entry then holds an estimate.
      if( count != null )
      {
        // if the count is Cache or CacheAsEstimates, update the cache.
        if( ( context.GroupCountPolicy == GroupCountPolicy.Cache )
         || ( context.GroupCountPolicy == GroupCountPolicy.CacheAsEstimates ) )
        {
          if( cache.Contains( groupPath ) )
            cache[ groupPath ] = count;
          else
            cache.Add( groupPath, count );
        }
      }

      return count;
    }

    #endregion

    /// <summary>
    ///  Calculates the part of the total count that is tied to the group structure, meaning the group header and footer.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext</param>
    /// <param name="groupPath">The group on which to calculate the count</param>
    /// <param name="basicCount">The base count of the group. Is the contiguous item count on the same level for simple groups. Is the sum of total count of its sub groups for intermediate groups</param>
    /// <param name="subLevelGroupCount">The total count for its subgroups.</param>
    /// <param name="defaultHeadersCount">The number of headers for each group. Can be null.</param>
    /// <param name="defaultFootersCount">The number of footers for each group. Can be null.</param>
    /// <returns>The full count taking in consideration the subgroups and headers/footers</returns>
    private EstimateInt64 CalculateGroupCount( DataSourceGroupContext context, DataPath groupPath, EstimateInt64 basicCount, IList<EstimateInt64> subLevelGroupCount, IList<EstimateInt64> defaultHeadersCount, IList<EstimateInt64> defaultFootersCount )
    {
      if( basicCount == null )
        throw new ArgumentNullException( "basicCount" );

      // Empty groups get no headers or footers added.
      if( basicCount.Value > 0L )
      {
        // The root path has depth 0, so adding starts at level 1.
        int currentDepth = Math.Max( groupPath.Depth, 1 );

        if( context.AnyHeaderFooter )
        {
          if( ( defaultHeadersCount != null ) || ( defaultFootersCount != null ) )
          {
            Action<int, IList<EstimateInt64>> CalculateHeaderFooterCount = ( index, headersFootersCounts ) =>
            {
              EstimateInt64 headerFooterCount = null;
              EstimateInt64 subGroupCount = null;

              if( headersFootersCounts != null )
                headerFooterCount = headersFootersCounts[ index - 1 ];

              if( subLevelGroupCount != null )
                subGroupCount = subLevelGroupCount[ index - 1 ];

              EstimateInt64 count = this.MultiplyEstimates( headerFooterCount, subGroupCount );

              basicCount = this.AddEstimates( basicCount, count );
            };

            // For each level from the group's own downward, adds header count times subgroup count
            // and footer count times subgroup count. From the root with 100 items, subgroup counts
            // [3, 8], headers [1, 1] and footers [0, 1], the result is 100 + 3 + 0 + 8 + 8 = 119.
            for( int i = currentDepth; i <= context.GroupDescriptions.Count; i++ )
            {
              CalculateHeaderFooterCount( i, defaultHeadersCount );
              CalculateHeaderFooterCount( i, defaultFootersCount );
            }
          }

          // Without both lists the result is an estimate.
          if( ( defaultHeadersCount == null ) || ( defaultFootersCount == null ) )
            basicCount = basicCount.ToEstimate();
        }
      }

      return basicCount;
    }

    private EstimateInt64 AddEstimates( EstimateInt64 first, EstimateInt64 second )
    {
      return this.EstimatesOperation( first, second, ( a, b ) => a + b );
    }

    private EstimateInt64 MultiplyEstimates( EstimateInt64 first, EstimateInt64 second )
    {
      return this.EstimatesOperation( first, second, ( a, b ) => a * b );
    }

    /// <summary>
    /// Applies operation to two nullable estimates. Both null give null. One null gives the other's
    /// value flagged as an estimate, so null + 5 and null * 5 both give an estimated 5. Otherwise
    /// the result is an estimate if either input is.
    /// </summary>
    private EstimateInt64 EstimatesOperation( EstimateInt64 first, EstimateInt64 second, Func<long, long, long> operation )
    {
      if( ( first == null ) && ( second == null ) )
        return null;

      EstimateInt64 newValue = null;

      if( first == null )
      {
        newValue = second.ToEstimate();
      }
      else if( second == null )
      {
        newValue = first.ToEstimate();
      }
      else
      {
        newValue = new EstimateInt64( operation( first.Value, second.Value ), first.IsEstimate || second.IsEstimate );
      }

      return newValue;
    }

    /// <summary>
    /// Builds an equality filter on each grouping property for the path's values, in level order:
    /// none for the root, a single expression for one level, and an AND of all levels otherwise.
    /// </summary>
    private FilterExpressionBase CreateFilterForGroup( DataSourceGroupContext context, DataPath groupPath )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( groupPath == null )
        throw new ArgumentNullException( "groupPath" );

      if( groupPath.Depth == 0 )
        return null;

      var filterExpressions = new List<FilterExpressionBase>();

      for( int i = 0; i < groupPath.Depth; i++ )
      {
        GroupDescription description = context.GroupDescriptions[ i ];
        DataItem item = groupPath[ i ];

        filterExpressions.Add( new FilterExpression( description.GetPropertyName(), FilterOperator.Equal, item.Data ) );
      }

      if( filterExpressions.Count == 1 )
        return filterExpressions[ 0 ];

      return new AndFilterExpression( filterExpressions );
    }

    private IList<EstimateInt64> TryGetSubGroupCounts( DataSourceGroupContext context, DataPath groupPath )
    {
      // Under CacheAsEstimates the cached list is copied with every element flagged as an
      // estimate.
      var toEstimate = new Func<object, object>( counts =>
      {
        return ( ( IList<EstimateInt64> )counts ).Select( value => value.ToEstimate() ).ToList();
      } );

      return ( IList<EstimateInt64> )this.TryGetCachedCountValue( this.m_subGroupCountsCache, context, toEstimate, groupPath );
    }

    private EstimateInt64 TryGetSubCount( DataSourceGroupContext context, DataPath groupPath )
    {
      var toEstimate = new Func<object, object>( count =>
      {
        return ( ( EstimateInt64 )count ).ToEstimate();
      } );

      return ( EstimateInt64 )this.TryGetCachedCountValue( this.m_subCountCache, context, toEstimate, groupPath );
    }

    /// <summary>
    /// Returns a cached count only under Cache or CacheAsEstimates, the latter converting it
    /// through toEstimate; null tells the caller to query.
    /// </summary>
    private object TryGetCachedCountValue( IDictionary cache, DataSourceGroupContext context, Func<object, object> toEstimate, DataPath groupPath )
    {
      if( cache == null )
        throw new ArgumentNullException( "cache" );

      if( context == null )
        throw new ArgumentNullException( "context" );

      object cachedCount = null;

      if( ( context.GroupCountPolicy == GroupCountPolicy.Cache )
       || ( context.GroupCountPolicy == GroupCountPolicy.CacheAsEstimates ) )
      {
        if( cache.Contains( groupPath ) )
        {
          cachedCount = cache[ groupPath ];

          if( context.GroupCountPolicy == GroupCountPolicy.CacheAsEstimates )
            cachedCount = toEstimate( cachedCount );
        }
      }

      return cachedCount;
    }

    #endregion

    #region OnDataSourceChanged

    /// <summary>
    /// Rewrites each notification from the base conversion into grouped-view terms while holding
    /// SyncRoot, so cache updates and the disposal check share the same lock. Without grouping, the
    /// base result is returned as is; an unknown action throws NotSupportedException.
    /// </summary>
    protected override IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgs( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      IEnumerable<DataSourceChangedEventArgs> baseTransformedArgs = base.TransformDataSourceChangedEventArgs( context, e );

      if( !context.GroupContext.AnyGroup )
        return baseTransformedArgs;

      var transformedArgs = new List<DataSourceChangedEventArgs>();

      lock( this.SyncRoot )
      {
        // A disposed enumerator reports no changes.
        if( this.m_disposed )
          return Enumerable.Empty<DataSourceChangedEventArgs>();

        foreach( DataSourceChangedEventArgs args in baseTransformedArgs )
        {
          switch( args.Action )
          {
            case DataSourceChangedAction.Add:
              {
                transformedArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsAdded( context, args ) );
                break;
              }
            case DataSourceChangedAction.Remove:
              {
                transformedArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsRemoved( context, args ) );
                break;
              }
            case DataSourceChangedAction.ItemChanged:
              {
                transformedArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsChanged( context, args ) );
                break;
              }
            case DataSourceChangedAction.Replace:
              {
                transformedArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsReplaced( context, args ) );
                break;
              }
            case DataSourceChangedAction.Reset:
              {
                transformedArgs.AddRange( this.TransformDataSourceChangedEventArgsItemsReset( context, args ) );
                break;
              }
            default:
              throw new NotSupportedException();
          }
        }
      }

      return transformedArgs;
    }

    /// <summary>
    /// Updates all sub counts cache that may be affected to allow a coherent raise of DataSourceChanged events.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext related to current data.</param>
    /// <param name="newPath">The path of the new element. Can be null.</param>
    /// <param name="oldPath">The path of the old element. Can be null.</param>
    private void UpdateCounts( DataSourceContext context, DataPath newPath, DataPath oldPath )
    {
      // Item counts are adjusted first, then subgroup count entries are invalidated; both use the
      // same reference test.
      this.UpdateSubCounts( context, newPath, oldPath );
      this.UpdateSubGroupCounts( context, newPath, oldPath );
    }

    /// <summary>
    /// Parses every sub count item from this.m_subCountCache to find if it refers the specified new item and/or may refer the specified old item, incrementing or decrementing the count.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext related to current data.</param>
    /// <param name="newPath">The path of the new element. Can be null.</param>
    /// <param name="oldPath">The path of the old element. Can be null.</param>
    private void UpdateSubCounts( DataSourceContext context, DataPath newPath, DataPath oldPath )
    {
      // Iterates over a copy of the keys because entries are removed or replaced inside the loop.
      foreach( DataPath path in new List<DataPath>( this.m_subCountCache.Keys ) )
      {
        // An old path shallower than the cached group refers to a group rather than an item. Its
        // effect on the count is unknown, so the entry is dropped instead of decremented.
        bool pathMayReferOldPathOffset = ( oldPath != null ) && ( oldPath.Depth < path.Depth );

        bool pathReferNewPath;
        bool pathMayReferOldPath;

        GetReferedPaths( context, path, newPath, oldPath, out pathReferNewPath, out pathMayReferOldPath );

        // A new item inside this group adds one.
        if( pathReferNewPath )
          this.m_subCountCache[ path ] += 1;

        if( pathMayReferOldPath )
        {
          if( pathMayReferOldPathOffset )
          {
            this.m_subCountCache.Remove( path );
          }
          else
          {
            // One item left: a count of 3 becomes 2, and reaching zero removes the entry so the
            // next count queries again.
            EstimateInt64 newCount = this.m_subCountCache[ path ] - 1;

            if( newCount.Value <= 0 )
              this.m_subCountCache.Remove( path );
            else
              this.m_subCountCache[ path ] = newCount;
          }
        }
      }
    }

    /// <summary>
    /// Parses every sub group count item from this.m_subGroupCountsCache to find if it refers the specified new item and/or may refer the specified old item, removing the entry if it does.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext related to current data.</param>
    /// <param name="newPath">The path of the new element. Can be null.</param>
    /// <param name="oldPath">The path of the old element. Can be null.</param>
    private void UpdateSubGroupCounts( DataSourceContext context, DataPath newPath, DataPath oldPath )
    {
      foreach( DataPath path in new List<DataPath>( this.m_subGroupCountsCache.Keys ) )
      {
        bool pathReferNewPath;
        bool pathMayReferOldPath;

        GetReferedPaths( context, path, newPath, oldPath, out pathReferNewPath, out pathMayReferOldPath );

        if( pathReferNewPath || pathMayReferOldPath )
          this.m_subGroupCountsCache.Remove( path );
      }
    }

    /// <summary>
    /// Determines whether the specified new or old items are refered by the specified path.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext related to current data.</param>
    /// <param name="path">The path to be investigated. Must not be null.</param>
    /// <param name="newPath">The path of the new element. Can be null.</param>
    /// <param name="oldPath">The path of the old element. Can be null.</param>
    /// <param name="pathReferNewPath">Indicates if the specified path refers the specified new path.</param>
    /// <param name="pathMayReferOldPath">Indicates if the specified path may have referred the specified old path.</param>
    private void GetReferedPaths( DataSourceContext context, DataPath path, DataPath newPath, DataPath oldPath, out bool pathReferNewPath, out bool pathMayReferOldPath )
    {
      if( context == null )
        throw new ArgumentNullException( "null" );

      // Both flags start true for a non-null path and narrow level by level: the grouping member
      // value read from the new or old path must equal the cached path's value at that level. The
      // root path, of depth 0, refers to any item. The old path is compared only on levels it has,
      // so a shallower old path may still match.
      pathReferNewPath = ( newPath != null );
      pathMayReferOldPath = ( oldPath != null );

      IList<string> groupNames = context.GroupContext.GroupNames.ToList();

      // Cache keys are group paths, holding at most one element per grouping level.
      if( groupNames.Count < path.Depth )
        throw new DataInternalException();

      for( int i = 0; i < path.Depth; i++ )
      {
        string groupName = groupNames[ i ];
        object groupValue = path[ i ].Data;

        if( pathReferNewPath )
        {
          object newPathValue = this.m_groupHelper.GetMemberValue( context, groupName, newPath );
          pathReferNewPath = object.Equals( newPathValue, groupValue );
        }

        if( pathMayReferOldPath && ( i < oldPath.Depth ) )
        {
          object oldPathValue = this.m_groupHelper.GetMemberValue( context, groupName, oldPath );
          pathMayReferOldPath = object.Equals( oldPathValue, groupValue );
        }
      }
    }

    /// <summary>
    /// Each added item updates the caches first, so the count read next already includes it. An
    /// item in a collapsed group is reported as that group path only when the group's count is now
    /// exactly 1. Any other count, including unknown (-1), reports nothing.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsAdded( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( ( e.NewItems == null ) || ( e.NewItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      List<object> newItems = new List<object>();

      foreach( DataPath item in e.NewItems.Cast<DataPath>() )
      {
        this.UpdateCounts( context, item, null );

        DataPath collapsedPath;
        long collapsedCount;

        if( !this.TryGetCollapsedPathWithRealCount( context, item, out collapsedPath, out collapsedCount ) )
        {
          newItems.Add( item );
        }
        else if( collapsedCount == 1L )
        {
          newItems.Add( collapsedPath );
        }
      }

      if( newItems.Count == 0 )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      DataSourceChangedEventArgs eventArgs = new DataSourceChangedEventArgs( DataSourceChangedAction.Add, newItems, null );

      return new DataSourceChangedEventArgs[] { eventArgs };
    }

    /// <summary>
    /// Mirror of the add case: a removed item in a collapsed group is reported as the group path
    /// only when the group's count reaches 0.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsRemoved( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( ( e.OldItems == null ) || ( e.OldItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      List<object> oldItems = new List<object>();

      foreach( DataPath item in e.OldItems.Cast<DataPath>() )
      {
        this.UpdateCounts( context, null, item );

        DataPath collapsedPath;
        long collapsedCount;

        if( !this.TryGetCollapsedPathWithRealCount( context, item, out collapsedPath, out collapsedCount ) )
        {
          oldItems.Add( item );
        }
        else if( collapsedCount == 0L )
        {
          oldItems.Add( collapsedPath );
        }
      }

      if( oldItems.Count == 0 )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      DataSourceChangedEventArgs eventArgs = new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, oldItems );

      return new DataSourceChangedEventArgs[] { eventArgs };
    }

    /// <summary>
    /// Pairs old and new items by index and translates each pair separately.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsReplaced( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( ( e.OldItems.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      var rearrangedArgs = new List<DataSourceChangedEventArgs>();

      int count = e.OldItems.Count;

      for( int index = 0; index < count; index++ )
      {
        DataPath oldItem = ( DataPath )e.OldItems[ index ];
        DataPath newItem = ( DataPath )e.NewItems[ index ];

        rearrangedArgs.AddRange( this.TransformItemReplaced( context, oldItem, newItem ) );
      }

      return rearrangedArgs;
    }

    /// <summary>
    /// A reset invalidates every cached count; the notification passes through unchanged.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsReset( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      // Clear the cache
      this.m_subCountCache.Clear();
      this.m_subGroupCountsCache.Clear();

      return new DataSourceChangedEventArgs[] { e };
    }

    /// <summary>
    /// Rebuilds each item's old path from the changed properties. An unchanged path keeps its
    /// notice unless hidden in a collapsed group. A same-depth path goes through
    /// TransformItemChanged. A depth change goes through TryTransformIncompleteItemChanged when the
    /// old path was collapsed, and otherwise keeps its notice. Kept notices are sent together in
    /// one item-changed notification.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformDataSourceChangedEventArgsItemsChanged( DataSourceContext context, DataSourceChangedEventArgs e )
    {
      if( ( e.ItemsChanged == null ) || ( e.ItemsChanged.Count == 0 ) )
        return Enumerable.Empty<DataSourceChangedEventArgs>();

      DataSourceGroupContext groupContext = context.GroupContext;
      GroupLevelCollection groupLevels = groupContext.GroupCollections;

      var unchanedItems = new List<ItemChangedDescription>();
      var rearrangedArgs = new List<DataSourceChangedEventArgs>();

      foreach( ItemChangedDescription itemChangedInfo in e.ItemsChanged )
      {
        DataPath newPath = ( DataPath )itemChangedInfo.Item;
        DataPath oldPath = this.ReCreateOldPath( context, itemChangedInfo );

        if( Object.Equals( oldPath, newPath ) )
        {
          // News if the ItemChangedDescription is still of use. For collapsed groups, we don't want this kind of information
          if( !groupLevels.IsCollapsed( newPath ) )
            unchanedItems.Add( itemChangedInfo );

          continue;
        }

        if( oldPath.Depth == newPath.Depth )
        {
          // AddRange enumerates the iterator here, inside the SyncRoot lock taken by the caller,
          // and that is when TransformItemReplaced updates the caches.
          rearrangedArgs.AddRange( this.TransformItemChanged( context, oldPath, newPath ) );
          continue;
        }
        else
        {
          IEnumerable<DataSourceChangedEventArgs> partialTransformation;

          if( this.TryTransformIncompleteItemChanged( context, oldPath, newPath, out partialTransformation ) )
          {
            rearrangedArgs.AddRange( partialTransformation );
            continue;
          }
        }

        unchanedItems.Add( itemChangedInfo );
      }

      if( unchanedItems.Count > 0 )
        rearrangedArgs.Add( new DataSourceChangedEventArgs( unchanedItems ) );

      return rearrangedArgs;
    }

    /// <summary>
    /// An iterator: nothing, including the cache update, runs until it is enumerated. Neither path
    /// collapsed gives a replace. Leaving a collapsed group removes its path if now empty and adds
    /// the new item. Entering one adds its path if its count is now 1 and removes the old item.
    /// Moving between two collapsed groups combines these; the same collapsed group gives nothing.
    /// </summary>
    private IEnumerable<DataSourceChangedEventArgs> TransformItemReplaced( DataSourceContext context, DataPath oldItem, DataPath newItem )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( oldItem == null )
        throw new ArgumentNullException( "oldItem" );

      if( newItem == null )
        throw new ArgumentNullException( "newItem" );

      this.UpdateCounts( context, newItem, oldItem );

      DataPath oldCollapsedPath;
      long oldCollapsedGroupCount;
      bool oldIsCollapsedPath = this.TryGetCollapsedPathWithRealCount( context, oldItem, out oldCollapsedPath, out oldCollapsedGroupCount );

      DataPath newCollapsedPath;
      long newCollapsedGroupCount;
      bool newIsCollapsedPath = this.TryGetCollapsedPathWithRealCount( context, newItem, out newCollapsedPath, out newCollapsedGroupCount );

      if( !newIsCollapsedPath && !oldIsCollapsedPath )
      {
        yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Replace, new DataPath[] { newItem }, new DataPath[] { oldItem } );
      }
      else if( !newIsCollapsedPath && oldIsCollapsedPath )
      {
        if( oldCollapsedGroupCount == 0L )
          yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, new DataPath[] { oldCollapsedPath } );

        yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Add, new DataPath[] { newItem }, null );
      }
      else if( newIsCollapsedPath && !oldIsCollapsedPath )
      {
        if( newCollapsedGroupCount == 1L )
          yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Add, new DataPath[] { newCollapsedPath }, null );

        yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, new DataPath[] { oldItem } );
      }
      else if( !object.Equals( oldCollapsedPath, newCollapsedPath ) )
      {
        if( oldCollapsedGroupCount == 0L )
          yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, new DataPath[] { oldCollapsedPath } );

        if( newCollapsedGroupCount == 1L )
          yield return new DataSourceChangedEventArgs( DataSourceChangedAction.Add, new DataPath[] { newCollapsedPath }, null );
      }
    }

    private IEnumerable<DataSourceChangedEventArgs> TransformItemChanged( DataSourceContext context, DataPath oldItem, DataPath newItem )
    {
      return this.TransformItemReplaced( context, oldItem, newItem );
    }

    /// <summary>
    /// Handles a change that altered the path's depth; the caches are updated either way. Returns
    /// false when the old path was not in a collapsed group, so the caller keeps the original
    /// notice. Otherwise it adds the new item if visible, or the new collapsed group if its count
    /// is now 1, and removes the old group path if its count reached 0.
    /// </summary>
    private bool TryTransformIncompleteItemChanged( DataSourceContext context, DataPath oldItem, DataPath newItem, out IEnumerable<DataSourceChangedEventArgs> eventArgs )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( oldItem == null )
        throw new ArgumentNullException( "oldItem" );

      if( newItem == null )
        throw new ArgumentNullException( "newItem" );

      eventArgs = null;

      this.UpdateCounts( context, newItem, oldItem );

      DataPath collapsedPath;
      long collapsedCount;
      bool oldIsCollapsedPath = this.TryGetCollapsedPathWithRealCount( context, oldItem, out collapsedPath, out collapsedCount );

      if( !oldIsCollapsedPath )
        return false;

      var partialTransformation = new List<DataSourceChangedEventArgs>();
      eventArgs = partialTransformation;

      DataPath newCollapsedPath;
      long newCollapsedGroupCount;
      bool newIsCollapsedPath = this.TryGetCollapsedPathWithRealCount( context, newItem, out newCollapsedPath, out newCollapsedGroupCount );

      DataPath newItemToAdd = null;
      DataPath oldItemToRemove = null;

      if( !newIsCollapsedPath )
      {
        if( collapsedCount == 0 )
          oldItemToRemove = collapsedPath;

        newItemToAdd = newItem;
      }
      else if( !object.Equals( collapsedPath, newCollapsedPath ) )
      {
        if( collapsedCount == 0 )
          oldItemToRemove = collapsedPath;

        if( newCollapsedGroupCount == 1 )
          newItemToAdd = newCollapsedPath;
      }

      if( newItemToAdd != null )
        partialTransformation.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, new DataPath[] { newItemToAdd }, null ) );

      if( oldItemToRemove != null )
        partialTransformation.Add( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, new DataPath[] { oldItemToRemove } ) );

      return true;
    }

    /// <summary>
    /// Rebuilds the path an item had before the change. With no grouping property among the changed
    /// ones, the current path is the old one. Otherwise each changed grouping property's old value
    /// replaces that level's value, and rebuilding stops at the first level with no known value.
    /// With groups Country and City, path [France, Paris, item] and a City change from Lyon, the
    /// result is [France, Lyon, item].
    /// </summary>
    private DataPath ReCreateOldPath( DataSourceContext context, ItemChangedDescription itemChangedInfo )
    {
      string[] groupNames = context.GroupContext.GroupNames.ToArray();
      bool groupPropertyChanged = false;

      foreach( PropertyChangedDescription changedProperty in itemChangedInfo.ChangedProperties )
      {
        if( groupNames.Contains( changedProperty.PropertyName ) )
        {
          groupPropertyChanged = true;
          break;
        }
      }

      DataPath path = ( DataPath )itemChangedInfo.Item;

      if( !groupPropertyChanged )
        return path;

      var pathProvider = this.CachedPathProvider;

      if( pathProvider != null )
      {
        DataPath cachedPath = pathProvider( context, path );

        if( ( cachedPath != null ) && ( cachedPath.Depth != path.Depth ) )
          return cachedPath;
      }

      var oldItems = new DataItem[ path.Depth ];
      int oldDepth = 0;

      // A level's value is known from the current path when the path has that level, or from the
      // changed property's old value unless that is UnsetValue.
      for( int i = 0; i < groupNames.Length; i++ )
      {
        string groupName = groupNames[ i ];
        bool foundValue = ( i < path.Depth );
        object oldValue = foundValue ? path[ i ].Data : null;

        foreach( PropertyChangedDescription changedProperty in itemChangedInfo.ChangedProperties )
        {
          if( changedProperty.PropertyName == groupName )
          {
            oldValue = changedProperty.OldValue;
            foundValue = ( oldValue != PropertyChangedDescription.UnsetValue );

            break;
          }
        }

        if( !foundValue )
          break;

        oldItems[ i ] = new GroupDataItem( oldValue );
        oldDepth = i + 1;
      }

      // recompose the group if the old item is a header/footer item
      if( ( oldDepth == groupNames.Length )
       && ( ( oldDepth + 1 ) == path.Depth ) )
      {
        // All grouping levels were rebuilt and exactly one element remains below them, so it is
        // carried over unchanged.
        oldItems[ oldDepth ] = path[ oldDepth ];
        oldDepth++;
      }

      return new DataPath( oldItems, length: oldDepth );
    }

    /// <summary>
    /// Checks if a DataPath in a certain context has an incomplete depth (at least one of its members is collapsed) and updates values associated to the path and its real count.
    /// </summary>
    /// <param name="context">The DataSourceContext to use to determine an incomplete path.</param>
    /// <param name="dataPath">The DataPath to test.</param>
    /// <param name="collapsedPath">If path is incomplete, this value is that of path at its current depth. Otherwise, it is null.</param>
    /// <param name="collapsedCount">If path is incomplete, this value is its last known real count. Otherwise, it is -1L.</param>
    /// <returns>Whether or not path is incomplete.</returns>
    private bool TryGetCollapsedPathWithRealCount( DataSourceContext context, DataPath dataPath, out DataPath collapsedPath, out long collapsedCount )
    {
      collapsedPath = null;
      collapsedCount = -1L;

      DataSourceGroupContext groupContext = context.GroupContext;
      // 0 means no level of the path is collapsed.
      int collapsedDepth = groupContext.GroupCollections.GetCollapsedDepth( dataPath );

      if( collapsedDepth > 0 )
      {
        // The collapsed ancestor of the path, or the path itself when it is collapsed at its own
        // depth.
        collapsedPath = ( collapsedDepth < dataPath.Depth ) ? dataPath.CreateAncestorPath( collapsedDepth ) : dataPath;
        EstimateInt64 collapsedItemCount = this.TryGetSubCount( groupContext, collapsedPath );

        // Without a cached count, under the Query policy and when fully synchronized, the count is
        // obtained by ending the call right after beginning it.
        if( ( collapsedItemCount == null ) && ( groupContext.GroupCountPolicy == GroupCountPolicy.Query ) && this.IsFullySynchronized )
        {
          collapsedItemCount = this.EndGroupItemCount( this.BeginGroupItemCount( context, collapsedPath, null, null ) );
        }

        // An estimated or unknown count leaves -1, so callers comparing with 0 or 1 emit nothing.
        if( ( collapsedItemCount != null ) && !collapsedItemCount.IsEstimate )
          collapsedCount = collapsedItemCount.Value;
      }

      return ( collapsedPath != null );
    }

    #endregion

    #region HierarchyEnumerator Members

    public override bool ExpandGroups( DataSourceContext context )
    {
      return context.GroupContext.AnyGroup;
    }

    /// <summary>
    /// Validates that the path targets a group and returns a path of the same depth; CollapseGroup
    /// does the same.
    /// </summary>
    public override DataPath ExpandGroup( DataSourceContext context, DataPath group )
    {
      if( !this.m_groupHelper.IsGroupPath( context, group ) )
        throw new ArgumentException( "The path must target a group.", "group" );

      int groupingDepth = group.Depth;

      return group.CreateAncestorOrSamePath( groupingDepth );
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      return context.GroupContext.AnyGroup;
    }

    public override DataPath CollapseGroup( DataSourceContext context, DataPath group )
    {
      if( !this.m_groupHelper.IsGroupPath( context, group ) )
        throw new ArgumentException( "The path must target a group.", "group" );

      int groupingDepth = group.Depth;

      return group.CreateAncestorOrSamePath( groupingDepth );
    }

    #endregion

    #region Utility Methods

    /// <summary>
    /// True when the grouped view can differ in length from the child sequence: collapsed groups
    /// hide items and headers/footers add them.
    /// </summary>
    internal static bool AddOrRemoveItems( DataSourceGroupContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return context.AnyCollapsedGroup || context.AnyHeaderFooter;
    }

    #endregion

    #region Dispose

    protected override void Dispose( bool disposing )
    {
      // Set first, so callbacks that check the flag afterwards abandon their chains.
      this.m_disposed = true;
      base.Dispose( disposing );
    }

    #endregion

    #region Overrides

    /// <summary>
    /// A position on a group path becomes a sort position at that group's boundary, with the side
    /// chosen by CreateSortPosition from the move and fetch directions; other positions use the
    /// base conversion.
    /// </summary>
    protected override SourcePosition ConvertSourcePosition( DataSourceContext context, SourcePosition sourcePosition, long expectedMoveCount, int expectedFetchCount )
    {
      var itemPosition = sourcePosition as ItemPosition;

      if( itemPosition != null )
      {
        var path = ( DataPath )itemPosition.Item;

        if( this.m_groupHelper.IsGroupPath( context, path ) )
        {
          return this.CreateSortPosition( context, path, expectedMoveCount, expectedFetchCount );
        }
      }

      return base.ConvertSourcePosition( context, sourcePosition, expectedMoveCount, expectedFetchCount );
    }

    protected override DataPath Convert( DataSourceContext context, DataPath value )
    {
      // Path conversion in both directions is delegated to m_groupHelper.
      return this.m_groupHelper.Convert( context, value );
    }

    protected override DataPath ConvertBack( DataSourceContext context, DataPath value )
    {
      return this.m_groupHelper.ConvertBack( context, value );
    }

    #endregion

    #region Private Helpers

    /// <summary>
    /// Retrieve the group header path, if there is one
    /// </summary>
    /// <param name="path">Path to extract the group header path from</param>
    /// <returns>The group header path, or null</returns>
    private static DataPath GetHeaderPath( DataPath path )
    {
      // Finds the first header/footer element and cuts the path just after it: [G1, G2, header, x]
      // gives [G1, G2, header], and a path without one gives null.
      DataPath headerPath = null;

      for( int i = 0; i < path.Depth; i++ )
      {
        if( path[ i ] is HeaderFooterDataItem )
        {
          headerPath = path.CreateAncestorOrSamePath( i + 1 );

          break;
        }
      }

      return headerPath;
    }

    /// <summary>
    /// Derives where a grouped fetch starts: a complete header/footer path, kept only when starting
    /// on one without moving; the group path to start from; and the side of that group
    /// (Before/After) when starting at a group boundary. A null start position means the path is
    /// treated as an item.
    /// </summary>
    private static void ExtractFetchSourcePath( JumpMoveAndFetchParameters parameters, out DataPath completeHeaderPath, out DataPath startingPath, out StartPosition? startPosition )
    {
      DataSourceGroupContext context = parameters.Context.GroupContext;
      SourcePosition position = parameters.SourcePosition;

      startingPath = null;
      startPosition = null;

      completeHeaderPath = null;
      if( position is ItemPosition )
      {
        startingPath = ( DataPath )( ( ItemPosition )position ).Item;

        DataPath headerPath = GetHeaderPath( startingPath );

        if( headerPath != null )
        {
          var headerItem = ( HeaderFooterDataItem )headerPath.LastChild;

          completeHeaderPath = startingPath;
          startingPath = headerPath.ParentPath;

          // Moving off a header/footer. When the move leaves the group's content behind (backward
          // from a header, forward from a footer), the fetch starts at the group boundary on the
          // move's side. Otherwise the side is chosen below.
          if( parameters.ExpectedMoveCount != 0L )
          {
            completeHeaderPath = null;

            if( ( parameters.ExpectedMoveCount < 0L ) == headerItem.IsHeader )
              startPosition = parameters.ExpectedMoveCount > 0L ? StartPosition.After : StartPosition.Before;
          }
        }

        // A group path without a side starts Before the group when querying forward and After it
        // when querying backward.
        if( ( startPosition == null ) && ( startingPath.Depth <= context.GroupDescriptions.Count ) )
        {
          startPosition = DataUtils.IsQueryingForward( parameters.ExpectedMoveCount, parameters.ExpectedFetchCount ) ?
                            StartPosition.Before : StartPosition.After;
        }
      }
      else if( position is SortPosition )
      {
        CreatePathFromSortPosition( context, ( SortPosition )position, out startingPath, out startPosition );
      }

      // Moving from inside a collapsed group starts at the collapsed group's boundary on the
      // move's side, so the move steps over the group as one element. [A, B, item] with A
      // collapsed becomes [A], After, for a forward move.
      if( ( startingPath != null ) && ( parameters.ExpectedMoveCount != 0L ) )
      {
        int collapsedDepth = context.GroupCollections.GetCollapsedDepth( startingPath );

        if( collapsedDepth > 0 )
        {
          completeHeaderPath = null;
          startingPath = startingPath.CreateAncestorOrSamePath( collapsedDepth );
          startPosition = ( parameters.ExpectedMoveCount > 0L ) ? StartPosition.After : StartPosition.Before;
        }
      }
    }

    /// <summary>
    /// Converts a JumpMoveAndFetchParameters to a proper SortPosition on collapsed group, if necessary
    /// </summary>
    /// <param name="parameters">Parameters to potentially convert</param>
    /// <returns>Original parameters or an optimized version of them</returns>
    private static JumpMoveAndFetchParameters OptimizeParameters( JumpMoveAndFetchParameters parameters )
    {
      DataPath startingPath;
      DataPath completeHeaderPath;
      StartPosition? startPosition = null;

      ExtractFetchSourcePath( parameters, out completeHeaderPath, out startingPath, out startPosition );

      // If we ended up with a sort position and a group path, use it instead
      if( startPosition != null )
      {
        // The sort position uses the complete sort order, with the group path's values as its
        // leading sort values.
        var optimizedSortPosition = new SortPosition( parameters.Context.GetCurrentCompleteSortOrder().ToList(),
                                                      startingPath.Path.Select( item => item.Data ).ToList(), startPosition.Value );

        parameters = parameters.CreateWithNewSourcePosition( optimizedSortPosition );
      }

      return parameters;
    }

    /// <summary>
    /// Builds a Before sort position over the first sort descriptions, one per grouping level,
    /// holding the path's grouping values in level order until the helper cannot read one. With
    /// reverse, every direction is flipped. An empty path gives no values.
    /// </summary>
    private static SortPosition GetGroupPosition( DataSourceContext context, IContextualGroupDataHelper groupHelper, DataPath dataPath, bool reverse )
    {
      if( groupHelper == null )
        throw new ArgumentNullException( "groupHelper" );

      string[] groupNames = context.GroupContext.GroupNames.ToArray();
      int count = groupNames.Length;
      IEnumerable<SortDescription> sortDescriptions = context.GetCurrentSortOrder().Take( count );

      if( reverse )
      {
        sortDescriptions = sortDescriptions.Select(
          so => new SortDescription( so.PropertyName, so.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending ) );
      }

      var retainedDescriptions = sortDescriptions.ToList();
      var sortValues = new List<object>( count );

      if( dataPath.Depth > 0 )
      {
        foreach( string groupName in groupNames )
        {
          object propertyValue;

          if( !groupHelper.TryGetMemberValue( context, groupName, dataPath, out propertyValue ) )
            break;

          sortValues.Add( propertyValue );
        }
      }

      return new SortPosition( retainedDescriptions, sortValues, StartPosition.Before );
    }

    /// <summary>
    /// Creates a group path out of the set of sort values of a SortPosition.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext to use.</param>
    /// <param name="sortPosition">The SortPosition from which to retrieve the sort values.</param>
    /// <param name="path">Resulting path from the sort values. Must be of size equal or lesser than the group nesting.</param>
    /// <param name="startPosition">Resulting position in the group</param>
    private static void CreatePathFromSortPosition( DataSourceGroupContext context, SortPosition sortPosition, out DataPath path, out StartPosition? startPosition )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( sortPosition == null )
        throw new ArgumentNullException( "sortPosition" );

      // Uses at most one sort value per grouping level. A sort position with more values than
      // grouping levels targets an item inside the group, so no start position is returned. With 2
      // levels and 3 values, the path holds the first 2 and startPosition is null.
      int sortPartsCount = sortPosition.SortValues.Count;
      int dataItemCount = Math.Min( sortPartsCount, context.GroupDescriptions.Count );

      var dataItems = new DataItem[ dataItemCount ];

      for( int i = 0; i < dataItemCount; i++ )
      {
        dataItems[ i ] = new GroupDataItem( sortPosition.SortValues[ i ] );
      }

      startPosition = ( dataItemCount != sortPartsCount ) ? ( StartPosition? )null : sortPosition.StartPosition;
      path = new DataPath( dataItems );
    }

    /// <summary>
    /// Builds the final result once the count is met or the child ran out, then resolves the end
    /// offset and total count asynchronously.
    /// </summary>
    private DependentCallResult CompleteOperation( GroupAsyncResult groupAsyncResult, ChildResultEnumerator childResultEnumerator )
    {
      // Child items may remain only when the count was met.
      if( childResultEnumerator.HasCurrent && ( groupAsyncResult.RemainingFetchCount != 0 ) )
        throw new DataInternalException();

      RelativeOffset endPositionOffset = childResultEnumerator.CurrentItemPositionOffset;
      EstimateInt64 totalCount = childResultEnumerator.ChildResult.TotalCount;
      DataPath endPositionItem = ( !childResultEnumerator.HasCurrent ) ? null : childResultEnumerator.Current;

      int endPositionDirection;
      EstimateInt64 remainingFetchCount;
      DataPath endPositionItemToUse = endPositionItem;
      long? actualMoveCount;
      ICollection<DataPath> fetchedItems;
      bool result;
      SourcePosition endPosition;

      // When grouped items were produced, the move is reported as done in full; otherwise the
      // child's actual move count is reported, with no items.
      if( groupAsyncResult.CumulativeFetch.Count > 0 )
      {
        actualMoveCount = groupAsyncResult.ExpectedMoveCount;
        fetchedItems = groupAsyncResult.CumulativeFetch;
      }
      else
      {
        actualMoveCount = childResultEnumerator.ChildResult.ActualMoveCount;
        fetchedItems = null;
      }

      if( groupAsyncResult.RemainingFetchCount == 0 )
      {
        result = true;
        endPosition = new ItemPosition( groupAsyncResult.CumulativeFetch.Last() );
        // Items counted in the extent but not returned, such as a collapsed group or an item kept
        // out by a spent budget: an extent of 7 with 5 returned gives 2. Without an end item one
        // more unit is added.
        remainingFetchCount = groupAsyncResult.CumulativeFetchExtent - groupAsyncResult.CumulativeFetchCount;

        if( endPositionItemToUse == null )
          remainingFetchCount += ( long )groupAsyncResult.GetFetchUnit();
      }
      else
      {
        result = false;
        endPosition = childResultEnumerator.ChildResult.EndPositionObject;
        remainingFetchCount = 0L;
      }

      // The direction the end position faces: the fetch unit when items came back; otherwise the
      // side of an out-of-bound start with no move; otherwise the move direction; else the fetch
      // direction.
      if( fetchedItems != null )
        endPositionDirection = groupAsyncResult.GetFetchUnit();
      else if( groupAsyncResult.SourcePosition.IsOutOfBound && ( groupAsyncResult.ExpectedMoveCount == 0L ) )
        endPositionDirection = groupAsyncResult.SourcePosition.IsBeforeFirst ? -1 : 1;
      else if( groupAsyncResult.ExpectedMoveCount != 0L )
        endPositionDirection = groupAsyncResult.GetMoveUnit();
      else
        endPositionDirection = groupAsyncResult.GetFetchUnit();

      DataSourceContext context = groupAsyncResult.Context;

      return new DependentCallResult( null, ( cb, st ) =>
      {
        return this.BeginResolveCountValues( context, endPositionDirection, remainingFetchCount, endPositionItemToUse, endPositionOffset, totalCount, cb, st );
      }, ( par, iar ) =>
      {
        Tuple<RelativeOffset, EstimateInt64> countStatistics = this.EndResolveCountValues( iar );

        if( this.m_disposed || ( countStatistics == null ) )
          return new DependentCallResult( null );

        return new DependentCallResult( new JumpMoveAndFetchResult<DataPath>( groupAsyncResult, actualMoveCount, fetchedItems, result, endPosition, countStatistics.Item1, countStatistics.Item2 ) );
      } );
    }

    /// <summary>
    /// Creates a resulting sort position from the specified group path. If the expectidMoveCount and/or expectedFetchCount are positive, the startpos is set to Before. If the expectedMoveCount >= 0 and the fetch count is<=0, the start pos is After.
    /// </summary>
    /// <param name="context">The DataSourceGroupContext.</param>
    /// <param name="dataPath">The groupPath whose extremity will be represented by the SortPosition.</param>
    /// <param name="expectedMoveCount">The number expected to move.</param>
    /// <param name="expectedFetchCount">The number expectex to fetch.</param>
    /// <returns>A SortPosition representing the extremity of the groups (before or after) depending on the move and fetch count.</returns>
    private SourcePosition CreateSortPosition( DataSourceContext context, DataPath dataPath, long expectedMoveCount, int expectedFetchCount )
    {
      // If we are scrolling forward, we want to go at the beginning of the next items; if backward, at the end of the previous items.
      StartPosition startPosition;
      if( expectedMoveCount > 0 )
        startPosition = StartPosition.Before;
      else if( ( expectedMoveCount < 0 ) || ( expectedFetchCount < 0 ) )
        startPosition = StartPosition.After;
      else
        startPosition = StartPosition.Before;

      return this.m_groupHelper.CreateSortPosition( context, dataPath, startPosition );
    }

    #endregion

    #region Inner Classes

    /// <summary>
    /// Accumulates the grouped items of one call. RemainingFetchCount keeps the sign of the fetch:
    /// for ExpectedFetchCount -5 with 2 items fetched backward it is -5 - (2 × -1) = -3.
    /// </summary>
    private class GroupAsyncResult : JumpMoveAndFetchAsyncResult
    {
      internal GroupAsyncResult( Guid callId, AsyncCallback asyncCallback, object asyncState, JumpMoveAndFetchParameters parameters )
        : base( callId, asyncCallback, asyncState, parameters )
      {
        this.CumulativeFetch = new List<DataPath>();
        this.CumulativeFetchExtent = 0L;
      }

      public long CumulativeFetchCount
      {
        get
        {
          return this.CumulativeFetch.Count * this.GetFetchUnit();
        }
      }

      public EstimateInt64 CumulativeFetchExtent
      {
        get;
        private set;
      }

      public List<DataPath> CumulativeFetch
      {
        get;
        private set;
      }

      public int RemainingFetchCount
      {
        get
        {
          return this.ExpectedFetchCount - ( this.CumulativeFetch.Count * this.GetFetchUnit() );
        }
      }

      public void AddFetchResult( SimpleFetchResult fetchResult )
      {
        this.CumulativeFetch.AddRange( fetchResult.FetchedItems );

        // The builders must never exceed the requested absolute count.
        if( this.CumulativeFetch.Count > Math.Abs( this.ExpectedFetchCount ) )
          throw new DataInternalException();

        // The extent grows by each result's inline count in the fetch direction; an unknown inline
        // count turns it into an estimate.
        if( fetchResult.InlineCount != null )
        {
          this.CumulativeFetchExtent = new EstimateInt64( this.CumulativeFetchExtent.Value + ( fetchResult.InlineCount.Value * this.GetFetchUnit() ), this.CumulativeFetchExtent.IsEstimate || fetchResult.InlineCount.IsEstimate );
        }
        else
        {
          this.CumulativeFetchExtent = this.CumulativeFetchExtent.ToEstimate();
        }
      }
    }

    /// <summary>
    /// Cursor over a child fetch's items. HasCurrent is primed in the constructor and is false when
    /// the child returned no collection.
    /// </summary>
    private class ChildResultEnumerator
    {
      private JumpMoveAndFetchResult<DataPath> m_childResult;
      private IEnumerator<DataPath> m_childEnumerator;

      internal ChildResultEnumerator( JumpMoveAndFetchResult<DataPath> childResult )
      {
        if( childResult == null )
          throw new ArgumentNullException( "childResult" );

        this.m_childResult = childResult;

        if( this.m_childResult.FetchedItems != null )
        {
          this.m_childEnumerator = this.m_childResult.FetchedItems.GetEnumerator();
          this.HasCurrent = this.m_childEnumerator.MoveNext();

        }
        else
        {
          this.m_childEnumerator = null;
          this.HasCurrent = false;
        }
      }

      public JumpMoveAndFetchResult<DataPath> ChildResult
      {
        get
        {
          return this.m_childResult;
        }
      }

      public bool HasCurrent
      {
        get;
        private set;
      }

      public DataPath Current
      {
        get
        {
          if( !this.HasCurrent )
            return null;

          return this.m_childEnumerator.Current;
        }
      }

      public RelativeOffset CurrentItemPositionOffset
      {
        get
        {
          if( ( this.m_childResult == null )
           || ( this.m_childResult.EndPositionOffset == null ) )
            return null;

          if( !this.HasCurrent )
            return this.m_childResult.EndPositionOffset;

          // Offset of the current item: the end offset moved back by the items fetched after it,
          // plus one more when the child fetch did not succeed. With 5 items, the current one at
          // index 1 and a successful fetch, it moves back 3 units.
          int i = -1;

          foreach( var item in this.m_childResult.FetchedItems )
          {
            i++;

            if( Object.Equals( item, this.Current ) )
              break;
          }

          int lastIndex = this.m_childResult.FetchedItems.Count - 1 - i;

          if( !this.m_childResult.Result )
            lastIndex++;

          return DataUtils.CalculateRelativeOffset( this.m_childResult.EndPositionOffset, -( lastIndex * this.m_childResult.GetFetchUnit() ) );
        }
      }

      public bool MoveNext()
      {
        // Once false, HasCurrent stays false, so Current keeps returning null.
        if( this.HasCurrent )
          this.HasCurrent = this.m_childEnumerator.MoveNext();

        return this.HasCurrent;
      }
    }

    /// <summary>
    /// Items with an inline count that may exceed them: a collapsed group or an item kept out by
    /// the budget still adds 1. FetchedItems is a read-only view over the live list, so later Add
    /// calls show through it.
    /// </summary>
    private class SimpleFetchResult
    {
      private static readonly ICollection<DataPath> EmptyCollection = ( new ReadOnlyCollection<DataPath>( new List<DataPath>() ) );

      private List<DataPath> m_result;
      private ReadOnlyCollection<DataPath> m_resultReadOnly;
      private EstimateInt64 m_count;

      internal SimpleFetchResult()
      {
        this.m_result = new List<DataPath>();
        this.m_resultReadOnly = new ReadOnlyCollection<DataPath>( this.m_result );
        this.m_count = 0L;
      }

      public SimpleFetchResult( IEnumerable<DataPath> items, EstimateInt64 count )
      {
        if( items == null )
          throw new ArgumentNullException( "items" );

        this.m_result = items.ToList();
        this.m_resultReadOnly = new ReadOnlyCollection<DataPath>( this.m_result );
        this.m_count = count;
      }


      public void Add( SimpleFetchResult otherResult )
      {
        this.Add( otherResult.m_result, otherResult.m_count );
      }

      public void Add( IEnumerable<DataPath> items, EstimateInt64 count )
      {
        if( items == null )
          throw new ArgumentNullException( "items" );

        this.m_result.AddRange( items );

        // A null running count adopts the added count as an estimate, and a null added count makes
        // the running one an estimate.
        if( this.m_count == null )
        {
          this.m_count = count.ToEstimate();
        }
        else
        {
          if( count == null )
          {
            this.m_count = this.m_count.ToEstimate();
          }
          else
            this.m_count += count;
        }
      }

      public ICollection<DataPath> FetchedItems
      {
        get
        {
          return this.m_resultReadOnly;
        }
      }

      public EstimateInt64 InlineCount
      {
        get
        {
          return this.m_count;
        }
      }
    }

    /// <summary>
    /// State of one BeginResolveCountValues call, filled by its dependent calls and read by
    /// EndResolveCountValues. Filtered values cover the range up to the end position, and
    /// unfiltered ones cover the whole set.
    /// </summary>
    private class ResolveCountData
    {
      public IList<EstimateInt64> DefaultHeadersCounts;
      public IList<EstimateInt64> DefaultFootersCounts;
      public EstimateInt64 FilteredCollapsedGroupCount;
      public IList<EstimateInt64> FilteredGroupCounts;
      public EstimateInt64 UnfilteredCollapsedGroupCount;
      public IList<EstimateInt64> UnfilteredGroupCounts;

      public bool FilteredCollapsedGroupCountIncludeEndPosition;
      public int EndPositionItemCollapsedDepth;

      public RelativeOffset EndPositionOffset;
      public EstimateInt64 TotalCount;

      public DataSourceGroupContext Context;
    }

    #endregion
  }
}
