/*
 * Turns index-based data requests (item counts, item pages, group counts and statistics) into
 * chains of dependent asynchronous steps over a few backend queries that a subclass supplies. Each
 * entry point first normalizes its parameters. It decides whether the requested sort can run as
 * given or only reversed, flips sort directions and jump positions for the reversed case, and
 * expands the index-key marker into the default sort order. It then builds an AsyncResult whose
 * steps share one mutable QueryContext: earlier steps store the data source size, start index and
 * group bounds, and later steps read them when they run. Each End method checks the call id before
 * returning the typed result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Subclasses supply the count, data, group count and stat queries and say which sort orders they
  /// can run; every public request here is reduced to those queries plus, when CanFind is true,
  /// find queries.
  /// </summary>
  internal abstract class IndexDataSourceProviderHelper
  {
    /// <summary>
    /// False by default. Jumps that carry no IndexKey and group counts with a filter group throw
    /// DataInternalException unless a subclass returns true here and overrides the two find
    /// methods.
    /// </summary>
    protected virtual bool CanFind
    {
      get
      {
        return false;
      }
    }

    private ICollection<SortDescription> DefaultSortOrder
    {
      get
      {
        return m_defaultSortOrder;
      }
    }

    /// <summary>
    /// Shared step that does nothing and ends with a null result; chains use it where a position is
    /// already known, for example a forward start index of zero.
    /// </summary>
    private DependentCall EmptyDependentCall
    {
      get
      {
        return m_emptyDependentCall;
      }
    }

    /// <summary>
    /// The default find hooks throw NotSupportedException. FindGroupStartIndex and
    /// FindGroupCountGroupStartIndex call them only after checking CanFind.
    /// </summary>
    protected virtual IAsyncResult BeginFindQuery( FindQueryParameters queryParameters, AsyncCallback callback, object state )
    {
      throw new NotSupportedException();
    }

    protected virtual FindQueryResult EndFindQuery( IAsyncResult asyncResult )
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// ToList copies the default sort order, so later changes to the caller's sequence have no
    /// effect here. A null argument gives an empty list, and then the index-key marker in a sort
    /// expands to nothing.
    /// </summary>
    internal IndexDataSourceProviderHelper( IEnumerable<SortDescription> defaultSortOrder )
    {
      m_defaultSortOrder = ( defaultSortOrder != null ) ? defaultSortOrder.ToList<SortDescription>() : new List<SortDescription>( 0 );
      // The no-op step completes synchronously with a null payload under its own call id, and its
      // end validates that id before passing the null on.
      m_emptyDependentCall = new DependentCall( ( cb, st ) =>
      {
        AsyncResult emptyResult = new AsyncResult( IndexDataSourceProviderHelper.EmptyCallId, cb, st );
        emptyResult.StartSync( null );
        return emptyResult;
      }, ( par, iar ) =>
      {
        iar.ValidateCallEnd( IndexDataSourceProviderHelper.EmptyCallId );
        return new DependentCallResult( iar.GetCallResult<object>() );
      } );
    }

    /// <summary>
    /// Counts the items from the start position to the end of the sequence in query direction. The
    /// steps run in this order: data source size, start index (from the jump or the sequence edge),
    /// then the count, which reads both values from the context.
    /// </summary>
    internal IAsyncResult BeginGetItemsCount(
      CountQueryParameters queryParameters,
      AsyncCallback callback,
      object state )
    {
      // Direction comes from the unconverted sort. The converted sort no longer holds the marker
      // and already has servable directions, so it would always test as forward.
      var context = new QueryContext()
      {
        IsQueryingForward = this.IsQueryingForward( queryParameters.Sort )
      };

      CountQueryParameters newQueryParameters = this.ConvertQueryParameters( queryParameters );

      SortRequest sortRequest = newQueryParameters.Sort;
      FilterRequest filterRequest = newQueryParameters.Filter;
      FilterGroupRequest filterGroupRequest = newQueryParameters.FilterGroup;
      JumpRequest jumpRequest = newQueryParameters.Jump;

      AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetItemsCountCallId, callback, state );

      // A backward count is the start index plus one and needs no size, so the size step is
      // skipped only when running backward from a jump.
      if( context.IsQueryingForward || ( jumpRequest == null ) )
      {
        queryResult.AddDependentCall( this.GetDataSourceSize( sortRequest, filterRequest, filterGroupRequest, context ) );
      }

      if( jumpRequest != null )
      {
        queryResult.AddDependentCall( this.FindGroupStartIndex( jumpRequest, sortRequest, filterRequest, context ) );
      }
      else
      {
        queryResult.AddDependentCall( this.GetStartIndex( sortRequest, filterRequest, context ) );
      }

      // This step must come last because it reads StartIndex and DataSourceSize, which the earlier
      // steps wrote.
      queryResult.AddDependentCall( IndexDataSourceProviderHelper.GetItemsCount( context ) );

      queryResult.Start();

      return queryResult;
    }

    /// <summary>
    /// The call id check rejects an IAsyncResult that BeginGetItemsCount did not produce, before
    /// the CountQueryResult is read.
    /// </summary>
    internal CountQueryResult EndGetItemsCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( IndexDataSourceProviderHelper.GetItemsCountCallId );
      return asyncResult.GetCallResult<CountQueryResult>();
    }

    /// <summary>
    /// Loads one page of items. The start position is chosen first, and the data step reads it from
    /// the context when it runs.
    /// </summary>
    internal IAsyncResult BeginGetItems(
      DataQueryParameters queryParameters,
      AsyncCallback callback,
      object state )
    {
      var context = new QueryContext()
      {
        IsQueryingForward = this.IsQueryingForward( queryParameters.Sort )
      };

      DataQueryParameters newQueryParameters = this.ConvertQueryParameters( queryParameters );

      AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetItemsCallId, callback, state );

      SortRequest sortRequest = newQueryParameters.Sort;
      FilterRequest filterRequest = newQueryParameters.Filter;
      ItemJumpRequest itemJumpRequest = newQueryParameters.ItemJump;
      JumpRequest jumpRequest = newQueryParameters.Jump;
      SkipRequest skipRequest = newQueryParameters.Skip;
      TakeRequest takeRequest = newQueryParameters.Take;

      // The start sources are tried in priority order: a specific item, then a jump to group
      // values, then the edge of the sequence.
      if( itemJumpRequest != null )
      {
        queryResult.AddDependentCall( this.GetItemStartIndex( itemJumpRequest, sortRequest, filterRequest, context ) );
      }
      else if( jumpRequest != null )
      {
        queryResult.AddDependentCall( this.FindGroupStartIndex( jumpRequest, sortRequest, filterRequest, context ) );
      }
      else
      {
        queryResult.AddDependentCall( this.GetStartIndex( sortRequest, filterRequest, context ) );
      }

      queryResult.AddDependentCall( this.GetData( newQueryParameters, context ) );

      queryResult.Start();

      return queryResult;
    }

    internal DataQueryResult EndGetItems( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( IndexDataSourceProviderHelper.GetItemsCallId );
      return asyncResult.GetCallResult<DataQueryResult>();
    }

    /// <summary>
    /// Produces per-level group counts for the items that lie after the start position and, when a
    /// filter group is given, inside that group.
    /// </summary>
    internal IAsyncResult BeginGetGroupCount(
      GroupCountQueryParameters queryParameters,
      AsyncCallback callback,
      object state )
    {
      var context = new GroupCountQueryContext()
      {
        IsQueryingForward = this.IsQueryingForward( queryParameters.Sort )
      };

      GroupCountQueryParameters newQueryParameters = this.ConvertQueryParameters( queryParameters );

      AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetGroupCountCallId, callback, state );

      SortRequest sortRequest = newQueryParameters.Sort;
      FilterRequest filterRequest = newQueryParameters.Filter;
      FilterGroupRequest filterGroupRequest = newQueryParameters.FilterGroup;
      JumpRequest jumpRequest = newQueryParameters.Jump;

      // The size here is of the filtered source without the group filter. The group is then
      // measured separately, and the find locates where the group starts in the full sorted order.
      if( context.IsQueryingForward || ( jumpRequest == null ) )
      {
        queryResult.AddDependentCall( this.GetDataSourceSize( sortRequest, filterRequest, null, context ) );
      }

      // GetGroupSize is added before the group start find because the find step reads GroupExists,
      // which the size step sets to false for an empty group.
      if( filterGroupRequest != null )
      {
        queryResult.AddDependentCall( this.GetGroupSize( sortRequest, filterRequest, filterGroupRequest, context ) );
        queryResult.AddDependentCall( this.FindGroupCountGroupStartIndex( filterGroupRequest, sortRequest, filterRequest, context ) );
      }

      if( jumpRequest != null )
      {
        queryResult.AddDependentCall( this.FindGroupStartIndex( jumpRequest, sortRequest, filterRequest, context ) );
      }
      else
      {
        queryResult.AddDependentCall( this.GetStartIndex( sortRequest, filterRequest, context ) );
      }

      // Added last because it reads StartIndex, GroupSize, GroupStartIndex and GroupExists from
      // the context.
      queryResult.AddDependentCall( this.GetGroupCount( sortRequest, filterRequest, context ) );

      queryResult.Start();

      return queryResult;
    }

    internal GroupCountQueryResult EndGetGroupCount( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( IndexDataSourceProviderHelper.GetGroupCountCallId );
      return asyncResult.GetCallResult<GroupCountQueryResult>();
    }

    /// <summary>
    /// A statistic needs no position, so one step wraps the subclass stat query with converted
    /// parameters and no context.
    /// </summary>
    internal IAsyncResult BeginGetStatValue(
      StatQueryParameters queryParameters,
      AsyncCallback callback,
      object state )
    {
      StatQueryParameters newQueryParameters = this.ConvertQueryParameters( queryParameters );

      AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetStatValueCallId, callback, state );
      queryResult.AddDependentCall( ( cb, st ) => this.BeginStatQuery( newQueryParameters, cb, st ),
                                    ( par, iar ) => new DependentCallResult( this.EndStatQuery( iar ) ) );
      queryResult.Start();

      return queryResult;
    }

    internal StatQueryResult EndGetStatValue( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( IndexDataSourceProviderHelper.GetStatValueCallId );
      return asyncResult.GetCallResult<StatQueryResult>();
    }

    /// <summary>
    /// Builds the page step. Its body runs only when the chain reaches it, so it sees the start
    /// index and deleted flag that earlier steps stored.
    /// </summary>
    private DependentCall GetData( DataQueryParameters queryParameters, QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return new DependentCall(
        ( cb, st ) =>
        {
          long skipCount = ( queryParameters.Skip != null ) ? queryParameters.Skip.Count : 0;

          // When the start refers to an item flagged as deleted or unmatched, one skip is
          // consumed, so a skip of 3 becomes 2. A skip of zero stays zero.
          if( context.TargetDeleted && ( skipCount > 0 ) )
          {
            skipCount--;
          }

          int? takeCount = null;
          if( queryParameters.Take != null )
          {
            takeCount = queryParameters.Take.Count;
          }

          long targetIndex = context.StartIndex;
          long startIndex;
          int? length;
          // Converts target, skip and take into an absolute range in the converted sort. For
          // example, backward from 9 with skip 2 and take 3 gives start 5 and length 3.
          GetIndexRange( targetIndex, skipCount, takeCount, context.IsQueryingForward, out startIndex, out length );

          AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetDataCallId, cb, st );

          // A negative start or an empty length leaves nothing in range, so no backend data query
          // is made and only the edge information is reported.
          if( ( startIndex < 0 ) || ( length == 0 ) )
          {
            queryResult.AddDependentCall( this.GetDataOutOfBound( context ) );
          }
          else
          {
            SortRequest sortRequest = queryParameters.Sort;
            FilterRequest filterRequest = queryParameters.Filter;

            // The size step runs before the data step because the data step falls back to
            // context.DataSourceSize.Value when the backend gives no TotalCount.
            queryResult.AddDependentCall( this.GetDataSourceSize( sortRequest, filterRequest, null, context ) );
            queryResult.AddDependentCall( this.GetData( sortRequest, filterRequest, targetIndex, startIndex, length, context ) );
          }

          queryResult.Start();

          return queryResult;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetDataCallId );
          return new DependentCallResult( iar.GetCallResult<DataQueryResult>() );
        } );
    }

    /// <summary>
    /// Runs the backend data query for the absolute range that begins at startIndex. Each returned
    /// item becomes an IndexDataObject numbered by its absolute position and tagged with a
    /// DataQueryContext for this sort, filter and size.
    /// </summary>
    private DependentCall GetData( SortRequest sortRequest, FilterRequest filterRequest, long targetIndex, long startIndex, int? length, QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return new DependentCall(
        ( cb, st ) =>
        {
          // Skip is left out when it is zero, and take is left out when the length is unbounded,
          // so the backend reads to the end.
          SkipRequest skipRequest = ( startIndex > 0 ) ? new SkipRequest( startIndex ) : null;
          TakeRequest takeRequest = ( length != null ) ? new TakeRequest( length.Value ) : null;

          DataQueryParameters dataQueryParameters = new DataQueryParameters( takeRequest, skipRequest, sortRequest, filterRequest, null, null );
          return this.BeginDataQuery( dataQueryParameters, cb, st );
        },
        ( par, iar ) =>
        {
          var dataResult = this.EndDataQuery( iar );

          // The backend's TotalCount wins. Otherwise the size that the preceding step stored is
          // used, which throws if that step never set it.
          var dataSourceSize = dataResult.TotalCount.GetValueOrDefault( context.DataSourceSize.Value );
          var queryContext = GetCurrentContext( sortRequest, filterRequest, dataSourceSize );
          List<IndexDataObject> data = ( dataResult.Data != null ) ?
                                             dataResult.Data.Cast<object>().Select( ( item, offset ) => new IndexDataObject( item, startIndex + offset, queryContext ) ).ToList() :
                                             new List<IndexDataObject>( 0 );

          bool forward = context.IsQueryingForward;

          // Backward pages are fetched in ascending converted order, so reversing them gives query
          // order; rows 5, 6, 7 come back as 7, 6, 5.
          if( !forward )
          {
            data.Reverse();
          }

          // A backward page shorter than the requested length is returned empty, with no
          // first-item index, but still carries the size.
          if( ( !forward ) && ( data.Count != length ) )
          {
            return new DependentCallResult( new DataQueryResult( Enumerable.Empty<IndexDataObject>(), null, dataSourceSize ) );
          }

          // Forward: the value is InlineCount minus target when the backend supplies InlineCount,
          // otherwise size minus target. It becomes null when that result is negative or when
          // adding the page count passes the size. Example: size 100, target 90 and 10 items give
          // 10.
          long? isFirstItemLoadedIndex = null;
          if( forward )
          {
            if( dataResult.InlineCount.HasValue )
            {
              isFirstItemLoadedIndex = dataResult.InlineCount.Value - targetIndex;
            }
            else
            {
              isFirstItemLoadedIndex = dataSourceSize - targetIndex;
              long value = isFirstItemLoadedIndex.Value;
              if( value < 0 || ( ( isFirstItemLoadedIndex.Value + data.Count ) > dataSourceSize ) )
              {
                isFirstItemLoadedIndex = null;
              }
            }
          }
          else
          {
            // Backward: the value is the target plus one, the number of items from the target back
            // to the first; target 9 gives 10.
            isFirstItemLoadedIndex = targetIndex + 1;
          }

          return new DependentCallResult( new DataQueryResult( data, isFirstItemLoadedIndex, dataSourceSize ) );
        } );
    }

    /// <summary>
    /// Completes synchronously with no items and reports the same position value as a real page.
    /// Forward, it is the items left after the start, never below zero, or null when the size is
    /// unknown. Backward, it is the start index plus one.
    /// </summary>
    private DependentCall GetDataOutOfBound( QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return new DependentCall(
        ( cb, st ) =>
        {
          long? isFirstItemLoadedIndex = null;

          long? size = context.DataSourceSize;
          if( context.IsQueryingForward )
          {
            if( size.HasValue )
            {
              isFirstItemLoadedIndex = Math.Max( size.Value - context.StartIndex, 0 );
            }
          }
          else
          {
            isFirstItemLoadedIndex = context.StartIndex + 1;
          }

          IEnumerable<IndexDataObject> data = Enumerable.Empty<IndexDataObject>();

          AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetDataCallId, cb, st );
          queryResult.StartSync( new DataQueryResult( data, isFirstItemLoadedIndex, size ) );
          return queryResult;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetDataCallId );
          return new DependentCallResult( iar.GetCallResult<DataQueryResult>() );
        } );
    }

    /// <summary>
    /// Works out the slice, skip items in and take items long, that lies after the start position
    /// and inside the filter group, then counts the groups in it. It reads StartIndex, GroupSize,
    /// GroupStartIndex, GroupExists and DataSourceSize, which earlier steps set.
    /// </summary>
    private DependentCall GetGroupCount( SortRequest sortRequest, FilterRequest filterRequest, GroupCountQueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return new DependentCall(
        ( cb, st ) =>
        {
          AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetGroupCountsCallId, cb, st );

          long skipCount;
          long takeCount;
          if( context.GroupExists )
          {
            bool forward = context.IsQueryingForward;
            if( context.GroupSize != null )
            {
              long groupSize = context.GroupSize.Value;
              long startIndex = context.StartIndex;
              long groupStartIndex = context.GroupStartIndex;
              // Forward example: group start 10, group size 5 and start 12 give skip 12 and take 5
              // - 2 = 3. A start before the group begins at the group start instead.
              if( forward )
              {
                skipCount = Math.Max( startIndex, groupStartIndex );
                takeCount = Math.Max( 0, ( groupSize - ( skipCount - groupStartIndex ) ) );
              }
              else
              {
                // Backward example: start 12 and group start 10 give skip 10 and take 3. A start
                // of 8 gives take max(0, -1) = 0.
                skipCount = Math.Min( startIndex, groupStartIndex );
                takeCount = Math.Max( 0, ( startIndex - groupStartIndex + 1 ) );
              }
            }
            else
            {
              // Without a filter group the slice runs from the start to the end going forward, or
              // from 0 through the start going backward.
              if( forward )
              {
                skipCount = context.StartIndex;
                takeCount = Math.Max( 0, context.DataSourceSize.Value - skipCount );
              }
              else
              {
                skipCount = 0;
                takeCount = context.StartIndex + 1;
              }
            }
          }
          else
          {
            skipCount = 0;
            takeCount = 0;
          }

          // Slices of zero or one item are answered without a backend query: every level then has
          // exactly zero or exactly one group.
          if( ( takeCount <= 0 ) || ( skipCount < 0 ) )
          {
            queryResult.AddDependentCall( this.GetEmptyGroupCount( sortRequest ) );
          }
          else if( takeCount == 1 )
          {
            queryResult.AddDependentCall( this.GetUniqueGroupCount( sortRequest ) );
          }
          else
          {
            SkipRequest skipRequest = ( skipCount > 0 ) ? new SkipRequest( skipCount ) : null;
            // Convert.ToInt32 throws OverflowException if take exceeds the int range.
            TakeRequest takeRequest = new TakeRequest( Convert.ToInt32( takeCount ) );

            queryResult.AddDependentCall( this.GetGroupCount( sortRequest, filterRequest, skipRequest, takeRequest ) );
          }

          queryResult.Start();

          return queryResult;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetGroupCountsCallId );
          return new DependentCallResult( iar.GetCallResult<GroupCountQueryResult>() );
        } );
    }

    /// <summary>
    /// Runs the backend group count over an explicit slice. A skip that is absent or not positive
    /// is sent as null.
    /// </summary>
    private DependentCall GetGroupCount( SortRequest sortRequest, FilterRequest filterRequest, SkipRequest skipRequest, TakeRequest takeRequest )
    {
      if( sortRequest == null )
        throw new ArgumentNullException( "sortRequest" );
      if( takeRequest == null )
        throw new ArgumentNullException( "takeRequest" );

      return new DependentCall(
        ( cb, st ) =>
        {
          SkipRequest newSkipRequest = ( ( ( skipRequest != null ) && ( skipRequest.Count > 0 ) ) ? skipRequest : null );

          var queryParameters = new GroupCountQueryParameters( sortRequest, filterRequest, null, null, newSkipRequest, takeRequest );
          return this.BeginGroupCountQuery( queryParameters, cb, st );
        },
        ( par, iar ) =>
        {
          return new DependentCallResult( this.EndGroupCountQuery( iar ) );
        } );
    }

    private DependentCall GetEmptyGroupCount( SortRequest sortRequest )
    {
      return this.GetFixedGroupCount( sortRequest, 0 );
    }

    private DependentCall GetUniqueGroupCount( SortRequest sortRequest )
    {
      return this.GetFixedGroupCount( sortRequest, 1 );
    }

    /// <summary>
    /// Completes synchronously with the same count for every sort level; three sort descriptions
    /// and count 1 give [1, 1, 1]. sortRequest is required because the number of levels comes from
    /// it.
    /// </summary>
    private DependentCall GetFixedGroupCount( SortRequest sortRequest, long count )
    {
      if( sortRequest == null )
        throw new ArgumentNullException( "sortRequest" );

      return new DependentCall(
        ( cb, st ) =>
        {
          var queryResult = new GroupCountQueryResult( Enumerable.Repeat( count, sortRequest.SortDescriptions.Count ).ToList() );

          AsyncResult result = new AsyncResult( IndexDataSourceProviderHelper.GetFixedGroupCountCallId, cb, st );
          result.StartSync( queryResult );
          return result;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetFixedGroupCountCallId );
          return new DependentCallResult( iar.GetCallResult<GroupCountQueryResult>() );
        } );
    }

    /// <summary>
    /// Only an IndexDataItem records a position, so any other jump item throws
    /// DataInternalException. The item's deleted flag is copied so GetData can adjust the skip.
    /// </summary>
    private DependentCall GetItemStartIndex( ItemJumpRequest jumpRequest, SortRequest sortRequest, FilterRequest filterRequest, QueryContext context )
    {
      if( jumpRequest == null )
        throw new ArgumentNullException( "jumpRequest" );
      if( context == null )
        throw new ArgumentNullException( "context" );

      var indexDataItem = jumpRequest.Item as IndexDataItem;
      if( indexDataItem == null )
        throw new DataInternalException();

      return this.GetItemStartIndex( sortRequest, filterRequest, indexDataItem.Index, indexDataItem.IsDeleted, context );
    }

    /// <summary>
    /// Uses the first jump value that holds an IndexKey. It returns null when no value does, and
    /// FindGroupStartIndex then falls back to a find query.
    /// </summary>
    private DependentCall GetItemStartIndex( JumpRequest jumpRequest, SortRequest sortRequest, FilterRequest filterRequest, QueryContext context )
    {
      if( jumpRequest == null )
        throw new ArgumentNullException( "jumpRequest" );
      if( context == null )
        throw new ArgumentNullException( "context" );

      IndexKey key = jumpRequest.Values.Select( v => new
      {
        v,
        key = v.Value as IndexKey
      } ).Where( p => p.key != null ).Select( p => p.key ).FirstOrDefault();

      return ( key != null ) ? this.GetItemStartIndex( sortRequest, filterRequest, key, false, context ) : null;
    }

    /// <summary>
    /// Throws through ValidateIndexKey when the key was recorded under another sort or filter. The
    /// key's value is stored as the start index at once, while the chain is still being built.
    /// </summary>
    private DependentCall GetItemStartIndex( SortRequest sortRequest, FilterRequest filterRequest, IndexKey key, bool targetItemDeleted, QueryContext context )
    {
      bool reverse = ValidateIndexKey( key, sortRequest, filterRequest );

      long value = key.Value.Value;
      context.StartIndex = value;
      context.TargetDeleted = targetItemDeleted;

      return this.GetItemStartIndex( filterRequest, context, reverse );
    }

    /// <summary>
    /// When the key's recorded sort is the exact reverse of the current one, the position is
    /// mirrored once the size is known: index becomes size - index - 1, never below zero, so size
    /// 100 and key 10 give 89. Otherwise the stored index stands and the no-op step is returned.
    /// </summary>
    private DependentCall GetItemStartIndex( FilterRequest filterRequest, QueryContext context, bool isStartIndexReversed )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( !isStartIndexReversed )
      {
        return this.EmptyDependentCall;
      }

      DependentCall calculateIndex = new DependentCall(
        ( cb, st ) =>
        {
          AsyncResult result = new AsyncResult( IndexDataSourceProviderHelper.GetStartIndexCallId, cb, st );

          long index = Math.Max( 0, ( context.DataSourceSize.Value - context.StartIndex - 1 ) );

          context.StartIndex = index;

          result.StartSync( index );

          return result;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetStartIndexCallId );
          return new DependentCallResult( null );
        } );

      return new DependentCall(
        ( cb, st ) =>
        {
          AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetStartIndexCallId, cb, st );

          // The size is counted with the filter only. GetSize sends the sort only together with a
          // filter group, so passing null here changes nothing.
          queryResult.AddDependentCall( this.GetDataSourceSize( null, filterRequest, null, context ) );
          queryResult.AddDependentCall( calculateIndex );
          queryResult.Start();

          return queryResult;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetStartIndexCallId );
          return new DependentCallResult( null );
        } );
    }

    /// <summary>
    /// Clears the deleted flag and puts the start at the edge of the sequence in query order: 0
    /// going forward, or size minus one going backward once the size is known. An empty source
    /// gives -1, which later steps treat as out of range.
    /// </summary>
    private DependentCall GetStartIndex( SortRequest sortRequest, FilterRequest filterRequest, QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      context.TargetDeleted = false;

      if( context.IsQueryingForward )
      {
        context.StartIndex = 0;

        return this.EmptyDependentCall;
      }

      return new DependentCall(
        ( cb, st ) =>
        {
          AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetStartIndexCallId, cb, st );

          queryResult.AddDependentCall( this.GetDataSourceSize( sortRequest, filterRequest, null, context ) );
          queryResult.Start();

          return queryResult;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetStartIndexCallId );

          context.StartIndex = context.DataSourceSize.Value - 1;

          return new DependentCallResult( null );
        } );
    }

    /// <summary>
    /// Prefers an IndexKey carried by the jump values. Otherwise it runs a find query on the jump
    /// values, which requires CanFind and throws DataInternalException without it.
    /// </summary>
    private DependentCall FindGroupStartIndex( JumpRequest jumpRequest, SortRequest sortRequest, FilterRequest filterRequest, QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );
      if( jumpRequest == null )
        throw new ArgumentNullException( "jumpRequest" );
      if( sortRequest == null )
        throw new ArgumentNullException( "sortRequest" );

      DependentCall getItemStartIndex = this.GetItemStartIndex( jumpRequest, sortRequest, filterRequest, context );
      if( getItemStartIndex != null )
      {
        return getItemStartIndex;
      }

      if( !this.CanFind )
        throw new DataInternalException();

      return new DependentCall(
        ( cb, st ) =>
        {
          // Only as many jump values as there are sort descriptions are sent, one FindValue per
          // sort level in order.
          IEnumerable<FindValue> findValues =
            jumpRequest.Values.Take( sortRequest.SortDescriptions.Count ).Select( jumpValue => new FindValue( jumpValue.Value ) );

          // A Before jump looks for the first matching position and an After jump for the last.
          // For backward queries these positions were already swapped by
          // ConvertToDefaultJumpRequest.
          FindPosition findPosition = ( jumpRequest.StartPosition == JumpStartPosition.Before ) ? FindPosition.First : FindPosition.Last;
          var request = new FindRequest( findValues, findPosition );

          var queryParameters = new FindQueryParameters( sortRequest, filterRequest, request );
          return this.BeginFindQuery( queryParameters, cb, st );
        },
        ( par, iar ) =>
        {
          var result = this.EndFindQuery( iar ).Result;
          long startIndex = result.Index;
          // After a match for an After jump, the start moves one item past the match in query
          // direction; a match at 20 becomes 21 forward or 19 backward. With no match the returned
          // index is kept, and the target is flagged as deleted.
          if( result.IsMatch && ( jumpRequest.StartPosition == JumpStartPosition.After ) )
          {
            if( context.IsQueryingForward )
            {
              startIndex++;
            }
            else
            {
              startIndex--;
            }
          }

          context.StartIndex = startIndex;
          context.TargetDeleted = !result.IsMatch;

          return new DependentCallResult( startIndex );
        } );
    }

    /// <summary>
    /// Finds the first position of the filter group in the sorted order. CanFind is checked while
    /// the chain is built, so missing find support fails at once even if the group later proves
    /// empty.
    /// </summary>
    private DependentCall FindGroupCountGroupStartIndex( FilterGroupRequest filterGroupRequest, SortRequest sortRequest, FilterRequest filterRequest, GroupCountQueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );
      if( filterGroupRequest == null )
        throw new ArgumentNullException( "filterGroupRequest" );
      if( sortRequest == null )
        throw new ArgumentNullException( "sortRequest" );

      if( !this.CanFind )
        throw new DataInternalException();

      return new DependentCall(
        ( cb, st ) =>
        {
          // GroupExists is read when the step starts, after GetGroupSize has run. An empty group
          // skips the find and runs the no-op step under this step's id, and the end repeats the
          // same test to know which kind of result it is ending.
          if( !context.GroupExists )
          {
            AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetGroupCountGroupStartIndexCallId, cb, st );
            queryResult.AddDependentCall( this.EmptyDependentCall );
            queryResult.Start();

            return queryResult;
          }

          IEnumerable<FindValue> findValues =
            filterGroupRequest.Values.Take( sortRequest.SortDescriptions.Count ).Select( filterValue => new FindValue( filterValue.Value ) );

          var request = new FindRequest( findValues, FindPosition.First );

          var queryParameters = new FindQueryParameters( sortRequest, filterRequest, request );
          return this.BeginFindQuery( queryParameters, cb, st );
        },
        ( par, iar ) =>
        {
          if( !context.GroupExists )
          {
            iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetGroupCountGroupStartIndexCallId );
          }
          else
          {
            var result = this.EndFindQuery( iar ).Result;
            // A failed match also marks the group as absent, and GetGroupCount then returns zero
            // counts.
            context.GroupExists = result.IsMatch;
            context.GroupStartIndex = result.Index;
          }

          return new DependentCallResult( null );
        } );
    }

    /// <summary>
    /// Size of the filtered source, narrowed by the filter group when one is given, stored in
    /// context.DataSourceSize.
    /// </summary>
    private DependentCall GetDataSourceSize( SortRequest sortRequest, FilterRequest filterRequest, FilterGroupRequest filterGroupRequest, QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      Func<long?> sizeGetter = ( () => context.DataSourceSize );
      Action<long> sizeSetter = ( size => context.DataSourceSize = size );

      return this.GetSize( sortRequest, filterRequest, filterGroupRequest, sizeGetter, sizeSetter );
    }

    /// <summary>
    /// Stores the filter group's size and sets GroupExists to whether that size is above zero.
    /// </summary>
    private DependentCall GetGroupSize( SortRequest sortRequest, FilterRequest filterRequest, FilterGroupRequest filterGroupRequest, GroupCountQueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      Func<long?> sizeGetter = ( () => context.GroupSize );
      Action<long> sizeSetter = ( size =>
                                  {
                                    context.GroupSize = size;
                                    context.GroupExists = ( size > 0 );
                                  } );

      return this.GetSize( sortRequest, filterRequest, filterGroupRequest, sizeGetter, sizeSetter );
    }

    /// <summary>
    /// The cache is checked when the step is built, not when it runs. A size already in the context
    /// gives a synchronous step that changes nothing. Otherwise a count query runs and its result
    /// goes through sizeSetter, so steps built before the size is known always query.
    /// </summary>
    private DependentCall GetSize( SortRequest sortRequest, FilterRequest filterRequest, FilterGroupRequest filterGroupRequest, Func<long?> sizeGetter, Action<long> sizeSetter )
    {
      if( sizeGetter == null )
        throw new ArgumentNullException( "sizeGetter" );
      if( sizeSetter == null )
        throw new ArgumentNullException( "sizeSetter" );

      long? currentSize = sizeGetter();
      if( currentSize != null )
      {
        return new DependentCall(
          ( cb, st ) =>
          {
            AsyncResult result = new AsyncResult( IndexDataSourceProviderHelper.GetSizeCallId, cb, st );
            result.StartSync( currentSize.Value );
            return result;
          },
          ( par, iar ) =>
          {
            iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetSizeCallId );

            return new DependentCallResult( null );
          } );

      }
      else
      {
        return new DependentCall(
          ( cb, st ) =>
          {
            // The sort is sent only with a filter group; a plain count is requested with the
            // filter alone.
            var queryParameters = ( filterGroupRequest == null ) ?
              new CountQueryParameters( null, filterRequest, null, null ) :
              new CountQueryParameters( sortRequest, filterRequest, null, filterGroupRequest );
            return this.BeginCountQuery( queryParameters, cb, st );
          },
          ( par, iar ) =>
          {
            var result = this.EndCountQuery( iar );
            long size = result.Count;

            sizeSetter( size );
            return new DependentCallResult( null );
          } );
      }
    }

    /// <summary>
    /// Each overload rejects a filter that refers to the index-key marker by throwing
    /// DataInternalException, then rewrites the sort, and the jump where the parameters have one,
    /// for the query direction.
    /// </summary>
    private CountQueryParameters ConvertQueryParameters( CountQueryParameters queryParameters )
    {
      if( IsUsingIndexKey( queryParameters.Filter ) )
        throw new DataInternalException();

      bool isQueryingForward = this.IsQueryingForward( queryParameters.Sort );

      return new CountQueryParameters(
        this.ConvertToDefaultSortRequest( queryParameters.Sort, isQueryingForward ),
        queryParameters.Filter,
        this.ConvertToDefaultJumpRequest( queryParameters.Jump, isQueryingForward ),
        queryParameters.FilterGroup );
    }

    private DataQueryParameters ConvertQueryParameters( DataQueryParameters queryParameters )
    {
      if( IsUsingIndexKey( queryParameters.Filter ) )
        throw new DataInternalException();

      bool isQueryingForward = this.IsQueryingForward( queryParameters.Sort );

      return new DataQueryParameters(
        queryParameters.Take,
        queryParameters.Skip,
        this.ConvertToDefaultSortRequest( queryParameters.Sort, isQueryingForward ),
        queryParameters.Filter,
        queryParameters.ItemJump,
        this.ConvertToDefaultJumpRequest( queryParameters.Jump, isQueryingForward ) );
    }

    private GroupCountQueryParameters ConvertQueryParameters( GroupCountQueryParameters queryParameters )
    {
      if( IsUsingIndexKey( queryParameters.Filter ) )
        throw new DataInternalException();

      bool isQueryingForward = this.IsQueryingForward( queryParameters.Sort );

      // Skip and take are dropped because GetGroupCount builds its own slice from the context.
      return new GroupCountQueryParameters(
        this.ConvertToDefaultSortRequest( queryParameters.Sort, isQueryingForward ),
        queryParameters.Filter,
        this.ConvertToDefaultJumpRequest( queryParameters.Jump, isQueryingForward ),
        queryParameters.FilterGroup,
        null,
        null );
    }

    private StatQueryParameters ConvertQueryParameters( StatQueryParameters queryParameters )
    {
      if( IsUsingIndexKey( queryParameters.Filter ) )
        throw new DataInternalException();

      bool isQueryingForward = this.IsQueryingForward( queryParameters.Sort );

      return new StatQueryParameters(
        queryParameters.Function,
        this.ConvertToDefaultSortRequest( queryParameters.Sort, isQueryingForward ),
        queryParameters.Filter,
        queryParameters.FilterGroup );
    }

    /// <summary>
    /// Builds the sort that is actually sent to the backend. A request with no descriptions, or one
    /// holding only the marker while the default order is empty, yields null.
    /// </summary>
    private SortRequest ConvertToDefaultSortRequest( SortRequest sortRequest, bool isQueryingForward )
    {
      List<SortDescription> convertedSortDescriptions = new List<SortDescription>();

      if( sortRequest != null )
      {
        foreach( SortDescription sortDescription in sortRequest.SortDescriptions )
        {
          if( sortDescription.PropertyName == "#@@_INDEX_KEY_@@#" )
          {
            // Add the default sortDescriptions instead.
            convertedSortDescriptions.AddRange( m_defaultSortOrder );
          }
          else
          {
            // Other descriptions are flipped when querying backward, so Name ascending becomes
            // Name descending. The default order inserted for the marker is never flipped.
            if( isQueryingForward )
            {
              convertedSortDescriptions.Add( sortDescription );
            }
            else
            {
              convertedSortDescriptions.Add( new SortDescription( sortDescription.PropertyName, sortDescription.Direction == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending ) );
            }
          }
        }
      }

      return ( convertedSortDescriptions.Count > 0 ) ? new SortRequest( convertedSortDescriptions ) : null;
    }

    /// <summary>
    /// For backward queries Before and After are swapped and the values are kept; forward and null
    /// jumps are returned unchanged.
    /// </summary>
    private JumpRequest ConvertToDefaultJumpRequest( JumpRequest jumpRequest, bool isQueryingForward )
    {
      if( ( jumpRequest == null ) || ( isQueryingForward ) )
      {
        return jumpRequest;
      }

      JumpStartPosition newStartPosition = ( jumpRequest.StartPosition == JumpStartPosition.After ) ? JumpStartPosition.Before : JumpStartPosition.After;

      return new JumpRequest( jumpRequest.Values, newStartPosition );
    }

    /// <summary>
    /// Decides the query direction. A missing or empty sort is forward, and a marker description
    /// decides by its own direction. Otherwise the sort is forward if the backend can run it as
    /// given, and backward if it can run only the fully reversed order.
    /// </summary>
    private bool IsQueryingForward( SortRequest sortRequest )
    {
      if( ( sortRequest == null ) || ( sortRequest.SortDescriptions.Count <= 0 ) )
        return true;

      var sortDescriptions = sortRequest.SortDescriptions;

      // Force index direction.
      foreach( SortDescription sortDescription in sortDescriptions )
      {
        if( sortDescription.PropertyName == "#@@_INDEX_KEY_@@#" )
        {
          return ( sortDescription.Direction == ListSortDirection.Ascending );
        }
      }

      bool forwardQuery;

      // If the backend can run neither the sort nor its full reversal, DataInternalException is
      // thrown; mixed reversals are not tried.
      if( !this.CanSortBy( sortDescriptions ) )
      {
        var reversedSortDescriptions =
          sortDescriptions.Select( sort => new
          {
            sort,
            direction = ( sort.Direction == ListSortDirection.Ascending ) ? ListSortDirection.Descending : ListSortDirection.Ascending
          } )
          .Select( a => new SortDescription( a.sort.PropertyName, a.direction ) ).ToList();

        if( this.CanSortBy( reversedSortDescriptions ) )
        {
          forwardQuery = false;
        }
        else
        {
          throw new DataInternalException();
        }
      }
      else
      {
        forwardQuery = true;
      }

      return forwardQuery;
    }

    /// <summary>
    /// These are the backend primitives. Every query they receive has already been converted, so
    /// its sort is one that CanSortBy accepts and it has no index-key marker.
    /// </summary>
    protected abstract bool CanSortBy( IEnumerable<SortDescription> sortOrder );
    protected abstract IAsyncResult BeginCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state );
    protected abstract CountQueryResult EndCountQuery( IAsyncResult asyncResult );
    protected abstract IAsyncResult BeginDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state );
    protected abstract DataQueryResult EndDataQuery( IAsyncResult asyncResult );
    protected abstract IAsyncResult BeginGroupCountQuery( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state );
    protected abstract GroupCountQueryResult EndGroupCountQuery( IAsyncResult asyncResult );
    protected abstract IAsyncResult BeginStatQuery( StatQueryParameters queryParameters, AsyncCallback callback, object state );
    protected abstract StatQueryResult EndStatQuery( IAsyncResult asyncResult );

    /// <summary>
    /// Forward count is size minus start, never below zero: size 100 and start 40 give 60. Backward
    /// count is start plus one, also never below zero: start 40 gives 41, and start -1 on an empty
    /// source gives 0.
    /// </summary>
    private static DependentCall GetItemsCount( QueryContext context )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      return new DependentCall(
        ( cb, st ) =>
        {
          AsyncResult queryResult = new AsyncResult( IndexDataSourceProviderHelper.GetItemsCountCallId, cb, st );

          long startIndex = context.StartIndex;
          long count;

          if (context.IsQueryingForward)
          {
            long size = context.DataSourceSize.Value;
            count = Math.Max(0, size - startIndex);
          }
          else
          {
            count = Math.Max(0, startIndex + 1);
          }

          queryResult.StartSync(new CountQueryResult(count));

          return queryResult;
        },
        ( par, iar ) =>
        {
          iar.ValidateCallEnd( IndexDataSourceProviderHelper.GetItemsCountCallId );
          return new DependentCallResult( iar.GetCallResult<CountQueryResult>() );
        } );
    }

    /// <summary>
    /// Forward: start is target plus skip and length is take; target 10, skip 5, take 20 give start
    /// 15 and length 20. A negative start forces length 0. Backward with take: the range ends at
    /// target minus skip and is widened downward to take items, clamped at 0. Target 9, skip 2,
    /// take 3 give start 5 and length 3. Without take the range is 0 to 7, length 8.
    /// </summary>
    private static void GetIndexRange( long targetIndex, long skipCount, int? takeCount, bool forward, out long startIndex, out int? length )
    {
      startIndex = targetIndex + ( forward ? skipCount : -skipCount );
      length = takeCount;

      if( startIndex < 0 )
      {
        length = 0;
      }

      if( forward || ( length == 0 ) || ( startIndex < 0 ) )
      {
        return;
      }

      long startIndexBeforeReverse = startIndex;

      if( takeCount != null )
      {
        startIndex = Math.Max( ( startIndex - takeCount.Value + 1 ), 0 );
      }
      else
      {
        startIndex = 0;
      }

      length = Convert.ToInt32( ( startIndexBeforeReverse - startIndex ) + 1 );
    }

    /// <summary>
    /// Records the sort, filter predicate, filter expression and size under which items were
    /// loaded; IsIndexKeyValid later compares an IndexKey's context against the current request.
    /// </summary>
    private static DataQueryContext GetCurrentContext( SortRequest sortRequest, FilterRequest filterRequest, long dataSourceSize )
    {
      IEnumerable<SortDescription> sortDescriptions = (sortRequest != null) ?
                                            sortRequest.SortDescriptions : Enumerable.Empty<SortDescription>();

      Predicate<object> predicate = null;
      FilterExpressionBase expressionBase = null;
      if (filterRequest != null)
      {
        predicate = filterRequest.Filter;
        expressionBase = filterRequest.Expression;
      }
      return new DataQueryContext( sortDescriptions, predicate, expressionBase, dataSourceSize );
    }

    /// <summary>
    /// Throws DataInternalException when the key does not fit the current sort and filter. It
    /// returns whether the key's sort is the exact reverse of the current one.
    /// </summary>
    private static bool ValidateIndexKey( IndexKey key, SortRequest sortRequest, FilterRequest filterRequest )
    {
      bool reverse;
      if( !IsIndexKeyValid( key, sortRequest, filterRequest, out reverse ) )
        throw new DataInternalException();

      return reverse;
    }

    /// <summary>
    /// A key matches when it has a context other than DataQueryContext.None and a value. Its
    /// predicate and expression must equal the request's (both absent when there is no filter), and
    /// it must hold the same number of sort descriptions with the same property names in the same
    /// order.
    /// </summary>
    private static bool IsIndexKeyValid( IndexKey key, SortRequest sortRequest, FilterRequest filterRequest, out bool reverse )
    {
      reverse = false;

      if( ( key == null ) || ( key.Context == null ) || ( key.Value == null ) )
        return false;

      DataQueryContext context = key.Context;

      bool result = !object.ReferenceEquals( context, DataQueryContext.None );
      result = result && ( ( ( filterRequest == null ) && ( context.FilterPredicate == null ) && ( context.FilterExpression == null ) ) ||
                           ( ( filterRequest != null ) && ( context.FilterPredicate == filterRequest.Filter ) && ( context.FilterExpression == filterRequest.Expression ) ) );
      result = result && ( ( ( sortRequest == null ) && ( context.SortDescriptions.Count <= 0 ) ) ||
                           ( ( sortRequest != null ) && ( context.SortDescriptions.Count == sortRequest.SortDescriptions.Count ) ) );
      if( result && ( sortRequest != null ) )
      {
        int count = sortRequest.SortDescriptions.Count;

        bool? isReversed = null;
        // Directions must differ either at every level or at none. For a key sorted [A asc, B
        // desc], the request [A desc, B asc] is reversed, while [A desc, B desc] does not match.
        for( int i = 0; ( result && ( i < count ) ); i++ )
        {
          if( sortRequest.SortDescriptions[ i ].PropertyName == context.SortDescriptions[ i ].PropertyName )
          {
            bool reversedSort = ( sortRequest.SortDescriptions[ i ].Direction != context.SortDescriptions[ i ].Direction );
            if( isReversed == null )
            {
              isReversed = reversedSort;
            }
            else
            {
              result = ( isReversed.Value == reversedSort );
            }
          }
          else
          {
            result = false;
          }
        }
        if( result )
        {
          // No descriptions at all means no reversal.
          reverse = isReversed.GetValueOrDefault( false );
        }
      }

      return result;
    }

    /// <summary>
    /// Only filter expressions are inspected; a predicate-only filter or no filter counts as not
    /// using the marker.
    /// </summary>
    private static bool IsUsingIndexKey( FilterRequest filterRequest )
    {
      if( ( filterRequest == null ) || ( filterRequest.Expression == null ) )
        return false;

      var visitor = new IndexKeyUsageVisitor( filterRequest.Expression );

      return visitor.Result;
    }

    /// <summary>
    /// Per-query state written and read by the steps of one chain. Each Begin call creates a new
    /// context, and direction defaults to forward.
    /// </summary>
    private class QueryContext
    {
      internal QueryContext()
      {
        IsQueryingForward = true;
      }

      internal long? DataSourceSize { get; set; }
      internal long StartIndex { get; set; }
      internal bool TargetDeleted { get; set; }
      internal bool IsQueryingForward { get; set; }
    }

    /// <summary>
    /// GroupExists starts true and becomes false when the group size step counts zero or when the
    /// group find has no match.
    /// </summary>
    private class GroupCountQueryContext : QueryContext
    {
      internal GroupCountQueryContext()
      {
        GroupExists = true;
      }

      internal long? GroupSize { get; set; }
      internal long GroupStartIndex { get; set; }
      internal bool GroupExists { get; set; }
    }

    /// <summary>
    /// Walks a filter expression and reports whether any leaf names the index-key marker. Once a
    /// match is found it stops descending into further operands.
    /// </summary>
    private class IndexKeyUsageVisitor : FilterExpressionVisitor
    {
      private bool m_result;
      private bool m_hasRun;

      internal IndexKeyUsageVisitor( FilterExpressionBase expression )
        : base( expression )
      {
      }

      /// <summary>
      /// The tree is visited on the first read only, and later reads return the stored answer.
      /// </summary>
      internal bool Result
      {
        get
        {
          if( !m_hasRun )
          {
            this.Visit();
            m_hasRun = true;
          }

          return m_result;
        }
      }

      protected override void Initialize()
      {
        m_result = false;

        base.Initialize();
      }

      protected internal override void Visit( FilterExpression expression )
      {
        // The result is OR-ed so one matching leaf keeps it true across later siblings.
        m_result |= ( expression.MemberName == "#@@_INDEX_KEY_@@#" );
      }

      protected internal override void Visit( AndFilterExpression expression )
      {
        this.Visit( ( FilterExpressionOperator )expression );
      }

      protected internal override void Visit( OrFilterExpression expression )
      {
        this.Visit( ( FilterExpressionOperator )expression );
      }

      protected internal override void Visit( NotFilterExpression expression )
      {
        if( m_result )
          return;

        base.Visit( expression.ChildExpression );
      }

      /// <summary>
      /// And and Or operators share this loop, which returns as soon as a child sets the result.
      /// </summary>
      private void Visit( FilterExpressionOperator expression )
      {
        if( m_result )
          return;

        foreach( var childExpression in expression.ChildExpressions )
        {
          if( m_result )
            return;

          base.Visit( childExpression );
        }
      }
    }

    /// <summary>
    /// Each id tags the AsyncResult of one kind of step, so ValidateCallEnd can check that a result
    /// is ended by the matching step.
    /// </summary>
    private static readonly Guid EmptyCallId = DataUtils.CreateCallId();
    private static readonly Guid GetDataCallId = DataUtils.CreateCallId();
    private static readonly Guid GetFixedGroupCountCallId = DataUtils.CreateCallId();
    private static readonly Guid GetGroupCountCallId = DataUtils.CreateCallId();
    private static readonly Guid GetGroupCountsCallId = DataUtils.CreateCallId();
    private static readonly Guid GetGroupCountGroupStartIndexCallId = DataUtils.CreateCallId();
    private static readonly Guid GetGroupSizeCallId = DataUtils.CreateCallId();
    private static readonly Guid GetItemsCallId = DataUtils.CreateCallId();
    private static readonly Guid GetItemsCountCallId = DataUtils.CreateCallId();
    private static readonly Guid GetSizeCallId = DataUtils.CreateCallId();
    private static readonly Guid GetStartIndexCallId = DataUtils.CreateCallId();
    private static readonly Guid GetStatValueCallId = DataUtils.CreateCallId();
    private ICollection<SortDescription> m_defaultSortOrder;
    private DependentCall m_emptyDependentCall;
  }
}
