/*
 * Serves an in-memory enumerable as a synchronous data source, answering count, data, group-count
 * and statistics queries from sorted, filtered indexes built over a wrapped item collection. Each
 * query first tries a shortcut that recognizes a filter pinning exactly one primary key and
 * answers it with two one-row data queries sorted by that key; otherwise the regular path picks or
 * builds an index while holding m_syncRoot. Built indexes are kept in a most-recently-used linked
 * list capped at MaximumIndexCount entries and reused when filter and sort order match. After
 * Initialize subscribes to the wrapped collection, its change notifications are replayed into
 * every cached index as removals and additions, then forwarded as data-source-changed events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DSS = Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Every capability flag reports true because counting, skipping, jumping, group filtering and
  /// statistics are all computed in-process from the cached indexes rather than delegated
  /// elsewhere.
  /// </summary>
  [SuppressMessage( "Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
  [SuppressMessage( "Maintainability", "CA1502:AvoidExcessiveComplexity" )]
  public sealed class ListDataSourceProvider : SyncDataSourceProvider
  {
    // Constructors

    public ListDataSourceProvider( IEnumerable dataSource )
    {
      // A null source is rejected up front; every other member assumes m_collection exists.
      if( dataSource == null )
        throw new ArgumentNullException( "dataSource" );

      // The caller's enumerable is kept untouched so DataSource can hand back exactly what was
      // passed in, while all querying goes through the wrapped collection built next.
      m_originalDataSource = dataSource;
      DataSourceCollection dataSourceCollection = new DataSourceCollection( dataSource );
      // The item collection is what indexes, TryGetItem and the change handlers operate on; its
      // events are not subscribed until Initialize runs.
      m_collection = new ListDataItemCollection( dataSourceCollection );
    }


    // Properties

    public override bool CanSkip
    {
      // Returning true unconditionally here and in the flags below means callers may send skip,
      // filter, jump, group-filter, count, group-count and stat requests without fallbacks.
      get
      {
        return true;
      }
    }

    public override bool CanFilter
    {
      get
      {
        return true;
      }
    }

    public override bool CanJumpToItem
    {
      get
      {
        return true;
      }
    }

    public override bool CanJump
    {
      get
      {
        return true;
      }
    }

    public override bool CanFilterGroup
    {
      get
      {
        return true;
      }
    }

    public override bool CanCount
    {
      get
      {
        return true;
      }
    }

    public override bool CanGroupCount
    {
      get
      {
        return true;
      }
    }

    public override bool CanCalculateStats
    {
      get
      {
        return true;
      }
    }

    protected internal override Type ElementType
    {
      get
      {
        // The element type comes from the wrapped collection; TryGetItem uses it to reject user
        // objects of an unrelated type before scanning.
        return m_collection.ElementType;
      }
    }

    internal override bool CanFilterPredicate
    {
      get
      {
        // Predicate filters are accepted because GetFilter hands the delegate straight into the
        // index configuration, where it takes part in index matching.
        return true;
      }
    }

    internal IEnumerable DataSource
    {
      get
      {
        // Returns the original enumerable, not the wrapped item collection.
        return m_originalDataSource;
      }
    }


    // Member overrides

    protected override void Initialize()
    {
      // The base initialization runs before the handlers are attached, so change notifications are
      // only processed once the provider is set up.
      base.Initialize();

      // From here on, structural changes to the collection flow through OnNotifyCollectionChanged
      // and per-item changes through OnNotifyItemChanged into the cached indexes.
      m_collection.CollectionChanged += OnNotifyCollectionChanged;
      m_collection.ItemChanged += OnNotifyItemChanged;
    }

    protected override IEnumerable<SortDescription> GetPrimaryKeyInfo()
    {
      // Yields exactly one sort description, the single key field reported by the wrapped
      // collection.
      yield return m_collection.PrimaryKeyInfo.Field;
    }

    protected override CountQueryResult ExecuteCountQuery( CountQueryParameters queryParameters )
    {
      CountQueryResult result;
      // The single-item shortcut is tried first; when the filter does not pin one primary key it
      // declines and the index-based path runs.
      if( TryHandleSingleItemCountQuery( queryParameters, out result ) )
        return result;

      return HandleRegularCountQuery( queryParameters );
    }

    protected override DataQueryResult ExecuteDataQuery( DataQueryParameters queryParameters )
    {
      DataQueryResult result;
      // Same two-stage dispatch as the count query: shortcut for a single-key equality filter,
      // otherwise the regular index path.
      if( TryHandleSingleItemDataQuery( queryParameters, out result ) )
        return result;

      return HandleRegularDataQuery( queryParameters );
    }

    protected override GroupCountQueryResult ExecuteGroupCountQuery( GroupCountQueryParameters queryParameters )
    {
      GroupCountQueryResult result;
      // Same two-stage dispatch, here producing one count per sort level.
      if( TryHandleSingleItemGroupCountQuery( queryParameters, out result ) )
        return result;

      return HandleRegularGroupCountQuery( queryParameters );
    }

    protected override StatQueryResult ExecuteStatQuery( StatQueryParameters queryParameters )
    {
      StatQueryResult result;
      // Same two-stage dispatch; the shortcut rewrites the request into a filter-group stat query
      // and re-enters this method.
      if( TryHandleSingleItemStatQuery( queryParameters, out result ) )
        return result;

      return HandleRegularStatQuery( queryParameters );
    }

    protected override IEnumerable<Type> GetSupportedStatFunctions( Type dataType )
    {
      // With no data type nothing is offered; otherwise only the base StatFunction type is
      // yielded.
      if( dataType == null )
        yield break;

      yield return typeof( DSS.StatFunction );
    }

    protected override void OnInvalidateData()
    {
      // Only the wrapped collection is reset here; cached indexes are cleared in OnItemsReset when
      // a Reset collection-changed notification arrives.
      m_collection.Reset();
    }

    protected override void OnInvalidateDataObjects( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      // Invalidated data objects take the same remove-and-re-add path as ItemChanged events from
      // the collection.
      OnItemsChanged( itemsChanged );
    }

    protected override void OnDataObjectsAdded( IEnumerable<object> itemsAdded )
    {
      // Detect items having the same primary key already in the collection, and resynchronize
      // the collection to replace any old versions of those items with the new ones.
      m_collection.Synchronize();
    }

    protected override void OnDataObjectsRemoved( IEnumerable<object> itemsRemoved )
    {
      // Some of the removed items could have been replaced by pre-existing items with the same
      // primary keys. Therefore, we must resynchronize the collection to replace any missing
      // items with matching ones.
      m_collection.Synchronize();
    }

    internal override bool IsStatFunctionSupportedNatively( DSS.StatFunction statFunction )
    {
      // Only functions that accumulate item by item and have no prerequisite functions count as
      // native, because GetStatResult feeds items to one function and never computes
      // prerequisites. A null function or one with any prerequisites yields false.
      if( ( statFunction == null ) || ( statFunction.RequiresAccumulation == false ) )
        return false;

      DSS.StatFunction[] prerequisiteFunctions = statFunction.PrerequisiteFunctions;
      return ( prerequisiteFunctions == null ) || ( prerequisiteFunctions.Length == 0 );
    }

    internal override bool FindElementMemberType( string memberName, out Type type )
    {
      ListDataItemPrimaryKeyDescription pkInfo = m_collection.PrimaryKeyInfo;
      // The primary key member's type is answered from the key description directly; every other
      // member name is resolved by the base class.
      if( memberName == pkInfo.Field.PropertyName )
      {
        type = pkInfo.Type;
        return true;
      }

      return base.FindElementMemberType( memberName, out type );
    }

    internal override bool TryWrapDataObject( object item, out RawDataItem dataItem )
    {
      // Objects that are already data items pass through unchanged; anything else must be found in
      // the wrapped collection by TryGetItem's linear scan.
      dataItem = item as RawDataItem;
      if( dataItem != null )
        return true;

      return TryGetItem( item, out dataItem );
    }

    internal override bool TryUnwrapLayer( RawDataItem dataItem, out object item )
    {
      // The data item is handed back as the unwrapped object itself, so this only fails for null.
      item = dataItem;
      return ( dataItem != null );
    }


    // Private methods

    private ListDataItemEnumerable GetDataItems( DataQueryParameters queryParameters, ListDataItemIndex index, IEnumerable<SortDescription> sortOrder, bool reverseOrder )
    {
      // Chooses where enumeration starts in the index: at a specific item, at a set of jump
      // values, or at the beginning; reverseOrder flips direction when the index is sorted
      // opposite to the request.
      if( index == null )
        throw new ArgumentNullException( "index" );

      if( sortOrder == null )
        throw new ArgumentNullException( "sortOrder" );

      ListDataItemEnumerable dataItems;
      if( queryParameters.ItemJump != null )
      {
        // An item jump must carry a data item produced by this provider; anything else cannot be
        // located in the index.
        RawDataItem startingItem = queryParameters.ItemJump.Item as RawDataItem;
        if( startingItem == null )
          throw new DataInternalException( "An attempt was made to jump to an unknown item." );

        // The starting item's values for each requested sort level serve as the seek key, so the
        // index positions itself at that item.
        IEnumerable<object> values = GetMemberValues( startingItem, sortOrder );
        dataItems = index.GetDataItems( values, reverseOrder );
      }
      else if( queryParameters.Jump != null )
      {
        JumpRequest jumpRequest = queryParameters.Jump;
        JumpStartPosition startPosition = jumpRequest.StartPosition;
        IEnumerable<object> values = GetJumpValues( jumpRequest.Values );
        // The last argument to GetDataItems excludes items equal to the jump values; with
        // StartPosition Before they are included (argument false), with After they are skipped
        // (argument true).
        bool includeValues = ( startPosition == JumpStartPosition.Before );

        dataItems = index.GetDataItems( values, reverseOrder, !includeValues );
      }
      else
      {
        dataItems = index.GetDataItems( reverseOrder );
      }

      return dataItems;
    }

    [SuppressMessage( "Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
    private IEnumerable<long> GetGroupCount( JumpRequest jumpRequest, FilterGroupRequest filterGroupRequest, ListDataItemIndex index, int levelCount, bool reverseOrder )
    {
      // Counts items per sort level, narrowed by an optional jump position and an optional
      // filter-group prefix; the four branches cover each combination of the two requests.
      if( index == null )
        throw new ArgumentNullException( "index" );

      IEnumerable<int> counts;
      if( ( jumpRequest != null ) && ( filterGroupRequest != null ) )
      {
        JumpStartPosition jumpStartPosition = jumpRequest.StartPosition;
        IEnumerable<object> jumpValues = GetJumpValues( jumpRequest.Values );
        // Before includes items equal to the jump values, After excludes them, mirroring
        // GetDataItems.
        bool includeJumpValues = ( jumpStartPosition == JumpStartPosition.Before );
        IEnumerable<object> groupValues = GetFilterGroupValues( filterGroupRequest.Values );

        counts = index.GetGroupCount( levelCount, groupValues, jumpValues, reverseOrder, !includeJumpValues );
      }
      else if( jumpRequest != null )
      {
        JumpStartPosition jumpStartPosition = jumpRequest.StartPosition;
        IEnumerable<object> jumpValues = GetJumpValues( jumpRequest.Values );
        bool includeJumpValues = ( jumpStartPosition == JumpStartPosition.Before );

        counts = index.GetGroupCount( levelCount, jumpValues, reverseOrder, !includeJumpValues );
      }
      else if( filterGroupRequest != null )
      {
        IEnumerable<object> groupValues = GetFilterGroupValues( filterGroupRequest.Values );

        counts = index.GetGroupCount( levelCount, groupValues );
      }
      else
      {
        counts = index.GetGroupCount( levelCount );
      }

      // The index reports int counts; they are widened to long lazily, as the result type
      // requires.
      return counts.Select( count => Convert.ToInt64( count ) );
    }

    private ListDataItemIndex GetIndex( FilterRequest filterRequest )
    {
      // A filter-only lookup passes no sort order, so any cached index with the same filter
      // qualifies; a new one would be sorted by the primary key alone.
      Predicate<object> filter;
      FilterExpressionBase filterExpression;
      GetFilter( filterRequest, out filter, out filterExpression );

      return GetIndex( null, null, filter, filterExpression, true );
    }

    private ListDataItemIndex GetIndex( SortRequest sortRequest, FilterRequest filterRequest, bool allowSubset, out bool reversedOrder )
    {
      // Reset first so every early return leaves a defined value; a missing sort request always
      // reports false.
      reversedOrder = false;

      if( sortRequest == null )
        return GetIndex( filterRequest );

      IList<SortDescription> sortOrder = sortRequest.SortDescriptions;
      // One comparer per requested sort level; each orders nulls before non-null values and
      // compares the rest through IComparable.
      IEnumerable<IComparer> groupValueComparers = Enumerable.Repeat<IComparer>( new NullComparer( new DefaultComparer() ), sortOrder.Count );
      Predicate<object> filter;
      FilterExpressionBase filterExpression;
      GetFilter( filterRequest, out filter, out filterExpression );
      ListDataItemIndex index = GetIndex( sortOrder, groupValueComparers, filter, filterExpression, allowSubset );
      // An index sorted in the opposite direction is reused and enumerated backwards. Example:
      // index on Name ascending, request Name descending gives true.
      reversedOrder = IsSortOrderReversed( index, sortOrder );

      return index;
    }

    private ListDataItemIndex GetIndex( IEnumerable<SortDescription> sortOrder, IEnumerable<IComparer> groupValueComparers, Predicate<object> filter, FilterExpressionBase filterExpression, bool allowSubset )
    {
      // Return an index which matches the specified sort order and filter object (if appropriate).

      // Try to find an existing matching index first. Start with the most recently used indexes
      // since they are most likely to match.
      LinkedListNode<ListDataItemIndex> currentNode;
      // Walks the cache from most to least recently used; the first index whose filter, expression
      // and sort order all qualify is reused.
      for( currentNode = m_indexes.First ; currentNode != null ; currentNode = currentNode.Next )
      {
        // Filter delegate and filter expression are both compared with the == operator, so an
        // equivalent but distinct expression instance can still force a new index.
        ListDataItemIndex index = currentNode.Value;
        ListDataItemIndexConfiguration indexConfiguration = index.Configuration;

        // See if index filter objects match?
        if( ( indexConfiguration.Filter == filter ) && ( indexConfiguration.FilterExpression == filterExpression ) )
        {
          // See if the sort order matches?
          if( ( sortOrder == null ) || ( ( allowSubset == true ) && IsSubsetSortOrder( index, sortOrder ) ) || ( ( allowSubset == false ) && IsExactSortOrder( index, sortOrder ) ) )
          {
            // Have an index which matches requirements, move it one step closer to the front of the list
            // (the most recently used location) so that we don't delete it.
            if( currentNode.Previous != null )
            {
              // The match moves only one step toward the front, not all the way. Example: cache
              // [A, B, C], C matches, cache becomes [A, C, B]; an index has to keep being used to
              // stay out of the last slot.
              LinkedListNode<ListDataItemIndex> previousNode = currentNode.Previous;
              m_indexes.Remove( index );
              m_indexes.AddBefore( previousNode, index );
            }

            // Found it, just return it.
            return index;
          }
        }
      }

      // Haven't found the index.
      // Free a few indexes first, if necessary, to make the upcoming memory allocation a bit less critical.
      while( ( m_indexes.Count >= MaximumIndexCount ) && ( m_indexes.Count > 0 ) )
        m_indexes.RemoveLast();

      // Gather the sort description
      List<IComparer> groupComparers = new List<IComparer>();
      if( groupValueComparers != null )
        groupComparers.AddRange( groupValueComparers );

      List<SortDescription> sortDescriptions = new List<SortDescription>();
      if( sortOrder != null )
        sortDescriptions.AddRange( sortOrder );

      // The primary key is appended only for subset-tolerant lookups or when no sort was
      // requested; an index built for an exact match keeps exactly the requested levels, which
      // lets a later exact lookup with the same levels match it by count.
      if( ( allowSubset == true ) || ( sortDescriptions.Count <= 0 ) )
      {
        // Add the primary key as the last required sort level to ensure that we get a unique, fully determined ordering.
        foreach( SortDescription primaryKeyField in this.PrimaryKeyInfo )
        {
          // A key field already present as a sort level is not repeated, and each appended level
          // gets its own comparer so comparers and sort descriptions stay aligned one to one.
          if( !sortDescriptions.Select( item => item.PropertyName ).Contains( primaryKeyField.PropertyName ) )
          {
            sortDescriptions.Add( primaryKeyField );
            groupComparers.Add( new NullComparer( new DefaultComparer() ) );
          }
        }
      }

      // Create the index
      ListDataItemIndexConfiguration configuration = new ListDataItemIndexConfiguration( sortDescriptions, groupComparers, filter, filterExpression, m_collection.ElementType, GetElementMemberType );
      ListDataItemIndex newIndex = new ListDataItemIndex( m_collection, configuration );
      // The new index goes to the front of the cache as the most recently used entry.
      m_indexes.AddFirst( newIndex );

      return newIndex;
    }

    private static IEnumerable<RawDataItem> Skip( IEnumerable<RawDataItem> dataItems, SkipRequest request, ItemJumpRequest startPosition )
    {
      // Skip one item less when the item jump object doesn't match the first item in the list.
      long skipCount = ( request != null ) ? request.Count : 0;
      if( ( startPosition != null ) && ( skipCount > 0 ) )
      {
        IEnumerator<RawDataItem> enumerator = dataItems.GetEnumerator();
        // This probes the first item with a separate enumerator; dataItems is enumerated again
        // afterwards, so the sequence must be re-enumerable.
        if( enumerator.MoveNext() && !Object.Equals( enumerator.Current, startPosition.Item ) )
          skipCount--;
      }

      // Make sure we can still skip the desired amount of items
      while( skipCount > 0 )
      {
        // Enumerable.Skip takes an int, so larger counts are applied in chunks. Example:
        // 3,000,000,000 becomes Skip(2,147,483,647) then Skip(852,516,353). Nothing is enumerated
        // here; the skips are deferred.
        int partialSkipCount = ( skipCount > Int32.MaxValue ) ? Int32.MaxValue : Convert.ToInt32( skipCount );
        dataItems = dataItems.Skip( partialSkipCount );
        skipCount -= partialSkipCount;
      }

      return dataItems;
    }

    private static IEnumerable<RawDataItem> Take( IEnumerable<RawDataItem> dataItems, TakeRequest request )
    {
      // Without a take request the sequence is returned unlimited.
      if( request != null )
        dataItems = dataItems.Take( request.Count );

      return dataItems;
    }

    private static void GetFilter( FilterRequest request, out Predicate<object> filter, out FilterExpressionBase filterExpression )
    {
      // A null request yields a null predicate and null expression, which GetIndex treats as the
      // unfiltered configuration.
      if( request != null )
      {
        filter = request.Filter;
        filterExpression = request.Expression;
      }
      else
      {
        filter = null;
        filterExpression = null;
      }
    }

    private static bool IsExactSortOrder( ListDataItemIndex index, IEnumerable<SortDescription> sortOrder )
    {
      bool reversed;
      // Convenience form that discards the direction result.
      return IsExactSortOrder( index, sortOrder, out reversed );
    }

    private static bool IsSubsetSortOrder( ListDataItemIndex index, IEnumerable<SortDescription> sortOrder )
    {
      bool reversed;
      return IsSubsetSortOrder( index, sortOrder, out reversed );
    }

    private static bool IsExactSortOrder( ListDataItemIndex index, IEnumerable<SortDescription> sortOrder, out bool reversed )
    {
      reversed = false;
      // Exact means a direction-consistent prefix whose length equals the index's full sort order.
      // Example: index [Name asc, Id asc] against request [Name desc] is a reversed subset but not
      // exact.
      return ( IsSubsetSortOrder( index, sortOrder, out reversed ) ) && ( index.Configuration.SortOrder.Count == sortOrder.Count() );
    }

    private static bool IsSubsetSortOrder( ListDataItemIndex index, IEnumerable<SortDescription> sortOrder, out bool reversed )
    {
      reversed = false;

      IList<SortDescription> indexSortOrder = index.Configuration.SortOrder;
      // An unsorted index matches only an empty request.
      if( indexSortOrder.Count <= 0 )
        return ( sortOrder.Any() == false );

      bool? orderReversed = null;
      int sortIndex = 0;
      // Each requested level must name the same property as the index level at the same position,
      // and every level must be either all same-direction or all flipped. Example: index [A asc, B
      // asc], request [A desc, B asc] fails because the reversal is mixed.
      foreach( SortDescription sortDescription in sortOrder )
      {
        if( sortIndex >= indexSortOrder.Count )
          return false;

        SortDescription indexDescription = indexSortOrder[ sortIndex ];
        if( sortDescription.PropertyName != indexDescription.PropertyName )
          return false;

        bool newReversed = ( sortDescription.Direction != indexDescription.Direction );
        if( orderReversed.HasValue )
        {
          if( newReversed != orderReversed.Value )
            return false;
        }
        else
          orderReversed = newReversed;

        sortIndex++;
      }

      // An empty request on a sorted index succeeds with reversed false.
      reversed = orderReversed.GetValueOrDefault( false );
      return true;
    }

    private static bool IsSortOrderReversed( ListDataItemIndex index, IEnumerable<SortDescription> sortOrder )
    {
      bool reversed;
      // The match result is ignored; when the orders don't match, reversed stays false from its
      // initial assignment.
      IsSubsetSortOrder( index, sortOrder, out reversed );
      return reversed;
    }

    private static IEnumerable<object> GetMemberValues( RawDataItem dataItem, IEnumerable<SortDescription> sortOrder )
    {
      // Lazily reads one value per sort level from the item, in sort order, producing the seek key
      // for GetDataItems.
      return sortOrder.Select( sort => dataItem.GetDataMemberValue( sort.PropertyName ) );
    }

    private static IEnumerable<object> GetJumpValues( IEnumerable<JumpValue> values )
    {
      foreach( JumpValue jumpValue in values )
      {
        // Strips the wrappers so the index receives raw jump values.
        yield return jumpValue.Value;
      }
    }

    private static IEnumerable<JumpValue> CreateJumpValues( IEnumerable<object> values )
    {
      foreach( object value in values )
      {
        // Wraps raw key values so they can be compared against a request's jump values and used in
        // new jump requests.
        yield return new JumpValue( value );
      }
    }

    private static DSS.StatResult GetStatResult( DSS.StatFunction statFunction, IEnumerable<RawDataItem> dataItems, long count )
    {
      IEnumerator<RawDataItem> enumerator = dataItems.GetEnumerator();
      try
      {
        // Stops at whichever comes first, the end of the items or count items. Each item's source
        // properties are read in the order the function reports them.
        for( long i = 0; ( enumerator.MoveNext() ) && ( i < count ); i++ )
        {
          RawDataItem dataItem = enumerator.Current;

          statFunction.Accumulate( statFunction
            .GetSourcePropertyNames()
            .Select( spn => dataItem.GetDataMemberValue( spn ) )
            .ToArray() );
        }

        return statFunction.GetResult();
      }
      catch( Exception ex )
      {
        // Any failure, whether reading a member or accumulating, is returned as an error result
        // instead of propagating.
        return new DSS.StatResult( ex );
      }
    }

    /// <summary>
    /// Strips the wrappers so the index receives raw group values.
    /// </summary>
    private static IEnumerable<object> GetFilterGroupValues( IEnumerable<FilterGroupValue> values )
    {
      foreach( FilterGroupValue groupValue in values )
      {
        yield return groupValue.Value;
      }
    }

    private static IEnumerable<FilterGroupValue> CreateFilterGroupValues( IEnumerable<object> values )
    {
      foreach( object value in values )
      {
        // Wraps raw key values as filter-group values for the rewritten stat query.
        yield return new FilterGroupValue( value );
      }
    }

    private CountQueryResult HandleRegularCountQuery( CountQueryParameters queryParameters )
    {
      lock( m_syncRoot )
      {
        bool reversedOrder;
        // A subset match is enough for counting since extra trailing sort levels don't change how
        // many items there are.
        ListDataItemIndex index = GetIndex( queryParameters.Sort, queryParameters.Filter, true, out reversedOrder );

        long totalCount = index.ItemsCount;
        long filterGroupItems = 0;

        // First part: get the result based the filter-group values, if specified
        if( queryParameters.FilterGroup != null )
        {
          IEnumerable<object> groupValues = GetFilterGroupValues( queryParameters.FilterGroup.Values );

          // The two calls differ only in whether items equal to the group values are included, so
          // totalCount minus filterGroupItems is the count attributable to the group.
          totalCount = index.GetDataItems( groupValues, reversedOrder, false ).InlineCount;
          filterGroupItems = index.GetDataItems( groupValues, reversedOrder, true ).InlineCount;
        }

        // Second part: apply the jump request for the first ItemCount value, if specified
        if( queryParameters.Jump != null )
        {
          JumpRequest jumpRequest = queryParameters.Jump;
          bool includeJumpValues = ( jumpRequest.StartPosition == JumpStartPosition.Before );
          IEnumerable<object> values = GetJumpValues( jumpRequest.Values );

          // Items counted from the jump position, with equal items included for Before and
          // excluded for After.
          int count = index.GetDataItems( values, reversedOrder, !includeJumpValues ).InlineCount;

          // Example: totalCount 7, filterGroupItems 4. A jump count of 5 gives min(5, 7) = 5 and a
          // result of 1; a jump count of 3 is not greater than 4, so the result is 0.
          if( count > filterGroupItems )
          {
            // Only apply the jump-request row-count to the total-count when it is
            // greater than the group-filter row-count.
            totalCount = Math.Min( count, totalCount );
          }
          else
          {
            totalCount = filterGroupItems;
          }
        }

        // Last part: return a simple count query result containing the computed total-count
        return new CountQueryResult( totalCount - filterGroupItems );
      }
    }

    private bool TryHandleSingleItemCountQuery( CountQueryParameters queryParameters, out CountQueryResult result )
    {
      result = null;

      Predicate<object> filter;
      FilterExpressionBase filterExpression;
      GetFilter( queryParameters.Filter, out filter, out filterExpression );

      // The shortcut applies only to expression filters with no predicate, because a predicate's
      // meaning cannot be inspected.
      if( ( filter != null ) || ( filterExpression == null ) )
        return false;

      IEnumerable<object> primaryKeyValues;
      if( TryGetSingleItemPrimaryKeyValues( filterExpression, out primaryKeyValues ) == false )
        return false;

      // Materialized so the sequence can be compared and reused in two jump requests without
      // re-running the iterator.
      IEnumerable<JumpValue> jumpValues = CreateJumpValues( primaryKeyValues ).ToArray();
      bool after = false;

      if( queryParameters.FilterGroup != null )
      {
        // Assumes a sort request accompanies any filter-group request.
        IList<SortDescription> sortOrder = queryParameters.Sort.SortDescriptions;
        IList<FilterGroupValue> groupValues = queryParameters.FilterGroup.Values.ToArray();

        // Make sure that the primary keys don't appear in the sort order before the expected pivots
        List<object> expectedPivots = new List<object>();
        // Each primary key field must appear among the sort levels at a position covered by the
        // group values; the group values at those positions must equal the filter's key values in
        // key order.
        foreach( SortDescription primaryKeyField in this.PrimaryKeyInfo )
        {
          bool found = false;
          for( int i = 0; ( found == false ) && ( i < sortOrder.Count ); i++ )
          {
            if( sortOrder[ i ].PropertyName == primaryKeyField.PropertyName )
            {
              found = true;

              if( i >= groupValues.Count )
                return false;

              expectedPivots.Add( groupValues[ i ] );
            }
          }

          if( found == false )
            return false;
        }

        if( primaryKeyValues.SequenceEqual( expectedPivots ) == false )
          return false;
      }
      else if( queryParameters.Jump != null )
      {
        // A jump is honored only when it targets the filtered key itself; then After means the
        // single item is excluded.
        if( jumpValues.SequenceEqual( queryParameters.Jump.Values ) == false )
          return false;

        after = ( queryParameters.Jump.StartPosition == JumpStartPosition.After );
      }

      // Both probes sort by primary key, take one row and carry no filter, so they fall through
      // the shortcut to the regular data path. The key exists exactly when the Before probe (key
      // included) and After probe (key excluded) return different rows.
      SortRequest sortRequest = new SortRequest( this.PrimaryKeyInfo );
      JumpRequest beforeJump = new JumpRequest( jumpValues, JumpStartPosition.Before );
      TakeRequest take = new TakeRequest( 1 );
      DataQueryParameters beforeQueryParameters = new DataQueryParameters( take, null, sortRequest, null, null, beforeJump );
      object beforeRow = ExecuteDataQuery( beforeQueryParameters ).Data.Cast<object>().SingleOrDefault();

      object afterRow = null;
      if( beforeRow != null )
      {
        JumpRequest afterJump = new JumpRequest( jumpValues, JumpStartPosition.After );
        DataQueryParameters afterQueryParameters = new DataQueryParameters( take, null, sortRequest, null, null, afterJump );
        afterRow = ExecuteDataQuery( afterQueryParameters ).Data.Cast<object>().SingleOrDefault();
      }

      // Example: keys [1, 3], filter Id = 2: both probes return row 3, so the count is 0. Filter
      // Id = 3: Before returns row 3, After returns nothing, so the count is 1 unless the jump was
      // After.
      if( ( after == true ) || ( beforeRow == null ) || Object.Equals( beforeRow, afterRow ) )
        result = new CountQueryResult( 0 );
      else
        result = new CountQueryResult( 1 );

      return true;
    }

    private DataQueryResult HandleRegularDataQuery( DataQueryParameters queryParameters )
    {
      SortRequest sortRequest = queryParameters.Sort;
      IEnumerable<SortDescription> sortOrder;
      // An unsorted data query is ordered by the primary key so paging is deterministic.
      if( sortRequest == null )
      {
        sortOrder = PrimaryKeyInfo;
        sortRequest = new SortRequest( sortOrder );
      }
      else
      {
        sortOrder = sortRequest.SortDescriptions;
      }

      lock( m_syncRoot )
      {
        bool reversedOrder;
        // Data queries require an exact sort match since extra sort levels would change item
        // order.
        ListDataItemIndex index = GetIndex( sortRequest, queryParameters.Filter, false, out reversedOrder );
        ListDataItemEnumerable dataItems = GetDataItems( queryParameters, index, sortOrder, reversedOrder );

        // Both counts are taken from the positioned sequence before skip and take are applied.
        long inlineCount = dataItems.InlineCount;
        long totalCount = dataItems.TotalCount;

        // ToArray forces the deferred skip and take to enumerate while m_syncRoot is still held,
        // so index changes cannot interleave with reading.
        return new DataQueryResult( Take( Skip( dataItems, queryParameters.Skip, queryParameters.ItemJump ), queryParameters.Take ).ToArray(), inlineCount, totalCount );
      }
    }

    private bool TryHandleSingleItemDataQuery( DataQueryParameters queryParameters, out DataQueryResult result )
    {
      result = null;

      Predicate<object> filter;
      FilterExpressionBase filterExpression;
      GetFilter( queryParameters.Filter, out filter, out filterExpression );

      if( ( filter != null ) || ( filterExpression == null ) )
        return false;

      IEnumerable<object> primaryKeyValues;
      if( TryGetSingleItemPrimaryKeyValues( filterExpression, out primaryKeyValues ) == false )
        return false;

      IEnumerable<JumpValue> jumpValues = CreateJumpValues( primaryKeyValues ).ToArray();
      bool after = false;

      // An item jump is honored only when its item carries the same primary key values as the
      // filter.
      if( queryParameters.ItemJump != null )
      {
        RawDataItem startingItem = ( RawDataItem )queryParameters.ItemJump.Item;

        IEnumerable<object> itemPrimaryKey = PrimaryKeyInfo.Select( pk => startingItem.GetDataMemberValue( pk.PropertyName ) );
        if( primaryKeyValues.SequenceEqual( itemPrimaryKey ) == false )
          return false;
      }
      else if( queryParameters.Jump != null )
      {
        if( jumpValues.SequenceEqual( queryParameters.Jump.Values ) == false )
          return false;

        after = ( queryParameters.Jump.StartPosition == JumpStartPosition.After );
      }

      SortRequest sortRequest = new SortRequest( this.PrimaryKeyInfo );
      JumpRequest beforeJump = new JumpRequest( jumpValues, JumpStartPosition.Before );
      TakeRequest take = new TakeRequest( 1 );
      DataQueryParameters beforeQueryParameters = new DataQueryParameters( take, null, sortRequest, null, null, beforeJump );
      object beforeRow = ExecuteDataQuery( beforeQueryParameters ).Data.Cast<object>().SingleOrDefault();

      object afterRow = null;
      if( beforeRow != null )
      {
        JumpRequest afterJump = new JumpRequest( jumpValues, JumpStartPosition.After );
        DataQueryParameters afterQueryParameters = new DataQueryParameters( take, null, sortRequest, null, null, afterJump );
        afterRow = ExecuteDataQuery( afterQueryParameters ).Data.Cast<object>().SingleOrDefault();
      }

      // A missing key gives an empty page with zero counts. An existing key still reports counts
      // of 1 when the jump is After, any skip is requested, or take is zero, but returns no row;
      // otherwise the single row is returned.
      if( ( beforeRow == null ) || Object.Equals( beforeRow, afterRow ) )
        result = new DataQueryResult( Enumerable.Empty<object>(), 0, 0 );
      else if( ( after == true ) || ( ( queryParameters.Skip != null ) && ( queryParameters.Skip.Count > 0 ) ) || ( ( queryParameters.Take != null ) && ( queryParameters.Take.Count == 0 ) ) )
        result = new DataQueryResult( Enumerable.Empty<object>(), 1, 1 );
      else
        result = new DataQueryResult( new object[] { beforeRow }, 1, 1 );

      return true;
    }

    private GroupCountQueryResult HandleRegularGroupCountQuery( GroupCountQueryParameters queryParameters )
    {
      // A group count is only meaningful when a groupable sort order is specified.
      if( ( queryParameters.Sort == null ) || ( queryParameters.Sort.SortDescriptions.Count <= 0 ) )
        return new GroupCountQueryResult( Enumerable.Empty<long>() );

      lock( m_syncRoot )
      {
        bool reversedOrder;
        // Subset matching suffices because counts per level only need the requested prefix.
        ListDataItemIndex index = GetIndex( queryParameters.Sort, queryParameters.Filter, true, out reversedOrder );

        // The level count is the number of requested sort levels, so one count comes back per
        // level.
        return new GroupCountQueryResult( this.GetGroupCount( queryParameters.Jump, queryParameters.FilterGroup, index, queryParameters.Sort.SortDescriptions.Count, reversedOrder ) );
      }
    }

    private bool TryHandleSingleItemGroupCountQuery( GroupCountQueryParameters queryParameters, out GroupCountQueryResult result )
    {
      result = null;

      Predicate<object> filter;
      FilterExpressionBase filterExpression;
      GetFilter( queryParameters.Filter, out filter, out filterExpression );

      if( ( filter != null ) || ( filterExpression == null ) )
        return false;

      IEnumerable<object> primaryKeyValues;
      if( TryGetSingleItemPrimaryKeyValues( filterExpression, out primaryKeyValues ) == false )
        return false;

      IEnumerable<JumpValue> jumpValues = CreateJumpValues( primaryKeyValues ).ToArray();
      bool after = false;

      if( queryParameters.FilterGroup != null )
      {
        IList<SortDescription> sortOrder = queryParameters.Sort.SortDescriptions;
        IList<FilterGroupValue> groupValues = queryParameters.FilterGroup.Values.ToArray();

        // Make sure that the primary keys don't appear in the sort order before the expected pivots
        List<object> expectedPivots = new List<object>();
        // Same pivot check as the count shortcut: the group values at the positions of the key
        // fields in the sort order must equal the filter's key values.
        foreach( SortDescription primaryKeyField in this.PrimaryKeyInfo )
        {
          bool found = false;
          for( int i = 0; ( found == false ) && ( i < sortOrder.Count ); i++ )
          {
            if( sortOrder[ i ].PropertyName == primaryKeyField.PropertyName )
            {
              found = true;

              if( i >= groupValues.Count )
                return false;

              expectedPivots.Add( groupValues[ i ] );
            }
          }

          if( found == false )
            return false;
        }

        if( primaryKeyValues.SequenceEqual( expectedPivots ) == false )
          return false;
      }
      else if( queryParameters.Jump != null )
      {
        if( jumpValues.SequenceEqual( queryParameters.Jump.Values ) == false )
          return false;

        after = ( queryParameters.Jump.StartPosition == JumpStartPosition.After );
      }

      SortRequest sortRequest = new SortRequest( this.PrimaryKeyInfo );
      JumpRequest beforeJump = new JumpRequest( jumpValues, JumpStartPosition.Before );
      TakeRequest take = new TakeRequest( 1 );
      DataQueryParameters beforeQueryParameters = new DataQueryParameters( take, null, sortRequest, null, null, beforeJump );
      object beforeRow = ExecuteDataQuery( beforeQueryParameters ).Data.Cast<object>().SingleOrDefault();

      object afterRow = null;
      if( beforeRow != null )
      {
        JumpRequest afterJump = new JumpRequest( jumpValues, JumpStartPosition.After );
        DataQueryParameters afterQueryParameters = new DataQueryParameters( take, null, sortRequest, null, null, afterJump );
        afterRow = ExecuteDataQuery( afterQueryParameters ).Data.Cast<object>().SingleOrDefault();
      }

      // Sort levels are read without a null check, so this shortcut expects a sort request.
      int levelCount = queryParameters.Sort.SortDescriptions.Count;
      // A zero vector is returned for a missing key, an After jump, a positive skip or a zero
      // take; otherwise every level counts the one item.
      if( ( after == true ) || ( beforeRow == null ) || Object.Equals( beforeRow, afterRow ) || ( ( queryParameters.Skip != null ) && ( queryParameters.Skip.Count > 0 ) ) || ( ( queryParameters.Take != null ) && ( queryParameters.Take.Count == 0 ) ) )
        result = new GroupCountQueryResult( Enumerable.Repeat( 0L, levelCount ) );
      else
        result = new GroupCountQueryResult( Enumerable.Repeat( 1L, levelCount ) );

      return true;
    }

    private StatQueryResult HandleRegularStatQuery( StatQueryParameters queryParameters )
    {
      DSS.StatFunction statFunction = queryParameters.Function.StatFunction;

      // Works around the parent/child SimpleStatFunction limitation:
      // CountFunction has to be calculated based on the result of another count-query 
      // instead of enumerating the RawDataItems collection.
      DSS.StatResult statResult;
      // Only a count function that includes nulls takes this route; other count functions fall
      // through to the regular accumulation below.
      DSS.CountFunction statCountFunction = statFunction as DSS.CountFunction;
      if( ( statCountFunction != null ) && ( statCountFunction.IncludeNullValues == true ) )
      {
        // The nested count query is issued before m_syncRoot is taken here; a null result falls
        // through to the regular accumulation.
        CountQueryResult countResult = ExecuteCountQuery( new CountQueryParameters( queryParameters.Sort, queryParameters.Filter, null, queryParameters.FilterGroup ) );

        if( countResult != null )
        {
          try
          {
            statResult = new DSS.StatResult( countResult.Count );
            statCountFunction.AccumulateChildResult( statResult );
          }
          catch( Exception ex )
          {
            statResult = new DSS.StatResult( ex );
          }

          return new StatQueryResult( statResult );
        }
      }

      IList<object> filterGroupValues = null;
      if( queryParameters.FilterGroup != null )
        filterGroupValues = GetFilterGroupValues( queryParameters.FilterGroup.Values ).ToList();

      lock( m_syncRoot )
      {
        bool reversedOrder;
        ListDataItemIndex index = GetIndex( queryParameters.Sort, queryParameters.Filter, true, out reversedOrder );

        // Results are cached per index, keyed by function and group values; ManageDataItems clears
        // the cache whenever items change.
        statResult = index.GetStatValue( statFunction, filterGroupValues );
        if( statResult == null )
        {
          ListDataItemEnumerable dataItems;
          long count;

          if( filterGroupValues != null )
          {
            dataItems = index.GetDataItems( filterGroupValues, reversedOrder, false );
            // The item count for the group comes from a nested count query; Monitor locks are
            // reentrant, so re-entering m_syncRoot on this thread does not block.
            count = ExecuteCountQuery( new CountQueryParameters( queryParameters.Sort, queryParameters.Filter, null, queryParameters.FilterGroup ) ).Count;
          }
          else
          {
            dataItems = index.GetDataItems( reversedOrder );
            count = dataItems.TotalCount;
          }

          statResult = GetStatResult( statFunction, dataItems, count );
          // Error results from GetStatResult are cached too, until the next item change clears the
          // cache.
          index.SetStatValue( statFunction, filterGroupValues, statResult );
        }

        return new StatQueryResult( statResult );
      }
    }

    private bool TryHandleSingleItemStatQuery( StatQueryParameters queryParameters, out StatQueryResult result )
    {
      result = null;

      Predicate<object> filter;
      FilterExpressionBase filterExpression;
      GetFilter( queryParameters.Filter, out filter, out filterExpression );

      if( ( filter != null ) || ( filterExpression == null ) )
        return false;

      IEnumerable<object> primaryKeyValues;
      if( TryGetSingleItemPrimaryKeyValues( filterExpression, out primaryKeyValues ) == false )
        return false;

      // A filter-group request is allowed only when its values are exactly the filter's key values
      // in key order.
      if( ( queryParameters.FilterGroup != null ) && ( GetFilterGroupValues( queryParameters.FilterGroup.Values ).SequenceEqual( primaryKeyValues ) == false ) )
        return false;

      FilterGroupValue[] filteredGroupValues = CreateFilterGroupValues( primaryKeyValues ).ToArray();
      SortRequest sortRequest = new SortRequest( PrimaryKeyInfo );
      FilterGroupRequest groupRequest = new FilterGroupRequest( filteredGroupValues );
      // The request is rewritten as a filter-group stat query sorted by the primary key with no
      // filter, so re-entering ExecuteStatQuery skips the shortcut and reaches the regular path.
      StatQueryParameters statQueryParameters = new StatQueryParameters( queryParameters.Function, sortRequest, null, groupRequest );
      result = ExecuteStatQuery( statQueryParameters );
      return true;
    }

    private bool TryGetSingleItemPrimaryKeyValues( FilterExpressionBase filterExpression, out IEnumerable<object> values )
    {
      // Starts empty so a false return never leaves a caller with a partial key.
      values = Enumerable.Empty<object>();

      SortDescription[] primaryKeyInfo = PrimaryKeyInfo.ToArray();
      if( primaryKeyInfo.Length == 0 )
        return false;

      if( primaryKeyInfo.Length == 1 )
      {
        // With a single key field the expression must be one Equal comparison on that field.
        SortDescription pk = primaryKeyInfo.Single();

        FilterExpression singleExp = filterExpression as FilterExpression;
        if( ( singleExp == null ) || ( singleExp.FilterOperator != FilterOperator.Equal ) || ( singleExp.MemberName != pk.PropertyName ) )
          return false;

        values = new object[] { singleExp.Value };
      }
      else
      {
        // For composite keys the expression is pre-processed and must reduce to an AND with
        // exactly one Equal term per key field.
        FilterExpressionPreProcessor preProcessor = new FilterExpressionPreProcessor( filterExpression, this );
        FilterExpressionPreProcessorResult result = preProcessor.GetResult();
        if( result.Target != PreProcessResult.TargetSome )
          return false;

        AndFilterExpression andExp = result.Expression as AndFilterExpression;
        if( ( andExp == null ) || ( andExp.ChildExpressions.Count != primaryKeyInfo.Length ) )
          return false;

        Dictionary<string, object> primaryKeyValues = new Dictionary<string, object>( primaryKeyInfo.Length );
        foreach( FilterExpressionBase childExp in andExp.ChildExpressions )
        {
          FilterExpression singleExp = childExp as FilterExpression;
          // Rejects non-Equal terms, a field repeated twice, and fields outside the key, so the
          // dictionary ends up holding every key field exactly once.
          if( ( singleExp == null ) || ( singleExp.FilterOperator != FilterOperator.Equal ) || ( primaryKeyValues.ContainsKey( singleExp.MemberName ) ) || ( !primaryKeyInfo.Select( sd => sd.PropertyName ).Contains( singleExp.MemberName ) ) )
            return false;

          primaryKeyValues.Add( singleExp.MemberName, singleExp.Value );
        }

        // Values are returned in key order, whatever order the terms appeared in. Example: key [A,
        // B], expression B = 2 AND A = 1 gives [1, 2].
        values = primaryKeyInfo.Select( pk => primaryKeyValues[ pk.PropertyName ] ).ToArray();
      }

      return true;
    }

    private bool TryGetItem( object userObject, out RawDataItem dataItem )
    {
      dataItem = null;

      // Find the data-item matching the user object passed as parameter.
      if( ( userObject == null ) || ( this.ElementType.IsAssignableFrom( userObject.GetType() ) == true ) )
      {
        lock( m_collection.SyncRoot )
        {
          // A linear scan comparing each item's underlying object with Equals, performed under the
          // collection's own lock rather than m_syncRoot.
          dataItem = m_collection.FirstOrDefault( item => item.Data.Equals( userObject ) );
        }
      }

      // If a matching object is found, dataItem will contain the wrapper data item.
      // If not, dataItem will be null.
      return ( dataItem != null );
    }

    private void ClearIndexes()
    {
      // All cached indexes are dropped; the next query rebuilds one on demand through GetIndex.
      m_indexes.Clear();
    }

    private void AddDataItems( IEnumerable<RawDataItem> dataItems )
    {
      Action<ListDataItemIndex, RawDataItem> addItem = ( index, dataItem ) =>
      {
        index.Add( dataItem );
      };

      // Applies the item to every cached index so each stays consistent with the collection.
      ManageDataItems( dataItems, addItem );
    }

    private void RemoveDataItems( IEnumerable<RawDataItem> dataItems )
    {
      Action<ListDataItemIndex, RawDataItem> removeItem = ( index, dataItem ) =>
      {
        index.Remove( dataItem );
      };

      // Removes the item from every cached index.
      this.ManageDataItems( dataItems, removeItem );
    }

    private void ManageDataItems( IEnumerable<RawDataItem> dataItems, Action<ListDataItemIndex, RawDataItem> action )
    {
      if( ( dataItems == null ) || ( action == null ) )
        return;

      // Each index's cached stats are cleared before the items are applied since any added or
      // removed item can change an aggregate; the item sequence is enumerated once per index.
      foreach( ListDataItemIndex index in m_indexes )
      {
        index.ClearStatResults();

        foreach( RawDataItem dataItem in dataItems )
        {
          action.Invoke( index, dataItem );
        }
      }
    }

    private void OnItemsAdded( IEnumerable<RawDataItem> dataItems )
    {
      lock( m_syncRoot )
      {
        // Indexes are updated under m_syncRoot, and the event is raised after the lock is
        // released, so handlers run without holding it.
        AddDataItems( dataItems );
      }

      DataSourceChangedEventArgs e = new DataSourceChangedEventArgs( DataSourceChangedAction.Add, dataItems.Cast<object>(), null );
      OnDataSourceChanged( e );
    }

    private void OnItemsRemoved( IEnumerable<RawDataItem> dataItems )
    {
      lock( m_syncRoot )
      {
        // Same pattern as additions: indexes are updated under the lock, then the event is raised
        // outside it.
        RemoveDataItems( dataItems );
      }

      DataSourceChangedEventArgs e = new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, dataItems.Cast<object>() );
      OnDataSourceChanged( e );
    }

    private void OnItemsReplaced( IEnumerable<RawDataItem> newDataItems, IEnumerable<RawDataItem> oldDataItems )
    {
      lock( m_syncRoot )
      {
        // Old items are removed from each index before the new ones are inserted.
        this.RemoveDataItems( oldDataItems );
        this.AddDataItems( newDataItems );
      }

      DataSourceChangedEventArgs e = new DataSourceChangedEventArgs( DataSourceChangedAction.Replace, newDataItems.Cast<object>(), oldDataItems.Cast<object>() );
      OnDataSourceChanged( e );
    }

    private void OnItemsMoved( IEnumerable<RawDataItem> dataItems )
    {
      lock( m_syncRoot )
      {
        // Removing and re-adding places each item where its current values sort; listeners receive
        // a Remove followed by an Add rather than a Move.
        RemoveDataItems( dataItems );
        AddDataItems( dataItems );
      }

      IEnumerable<object> dataObjects = dataItems.Cast<object>();
      OnDataSourceChanged( new DataSourceChangedEventArgs( DataSourceChangedAction.Remove, null, dataObjects ) );
      OnDataSourceChanged( new DataSourceChangedEventArgs( DataSourceChangedAction.Add, dataObjects, null ) );
    }

    private void OnItemsReset()
    {
      lock( m_syncRoot )
      {
        // Cached indexes are cleared rather than updated because a reset gives no item details;
        // they are rebuilt lazily on the next query.
        ClearIndexes();
      }

      DataSourceChangedEventArgs e = new DataSourceChangedEventArgs( DataSourceChangedAction.Reset );
      OnDataSourceChanged( e );
    }

    private void OnItemsChanged( IEnumerable<ItemChangedDescription> itemsChanged )
    {
      // Return iteration if there are no items to proceed
      if( ( itemsChanged == null ) || !itemsChanged.Any() )
        return;

      // Invalidate indexes for items which have changed
      lock( m_syncRoot )
      {
        foreach( ItemChangedDescription itemDescription in itemsChanged )
        {
          // Each changed item is removed and re-inserted individually so every index re-sorts it
          // by its new values; the item must be a data item of this provider.
          RawDataItem item = ( RawDataItem )itemDescription.Item;
          RawDataItem[] items = new RawDataItem[] { item };

          RemoveDataItems( items );
          AddDataItems( items );
        }
      }

      // Notify the view about data changes
      DataSourceChangedEventArgs e = new DataSourceChangedEventArgs( itemsChanged );
      OnDataSourceChanged( e );
    }

    private void OnNotifyCollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
    {
      // New items added
      if( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add )
      {
        if( e.NewItems != null )
        {
          OnItemsAdded( e.NewItems.Cast<RawDataItem>() );
        }
      }

      // Items removed
      else if( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove )
      {
        if( e.OldItems.Count > 0 )
        {
          OnItemsRemoved( e.OldItems.Cast<RawDataItem>() );
        }
      }

      // New items replaced
      else if( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace )
      {
        // A replace is processed only when both lists are non-empty and of equal size; other
        // replace notifications are ignored.
        if( ( e.NewItems.Count > 0 ) && ( e.NewItems.Count == e.OldItems.Count ) )
        {
          OnItemsReplaced( e.NewItems.Cast<RawDataItem>(), e.OldItems.Cast<RawDataItem>() );
        }
      }

      // Data item(s) moved
      else if( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move )
      {
        // For a move only NewItems is used; those items are removed and re-added in every index.
        if( e.NewItems.Count > 0 )
        {
          OnItemsMoved( e.NewItems.Cast<RawDataItem>() );
        }
      }

      // Items list reset
      else if( e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset )
      {
        OnItemsReset();
      }

      // Safeguard code
      else
      {
        // NotifyCollectionChangedAction defines only the five handled actions, so this is reached
        // only for an out-of-range value.
        throw new InvalidOperationException( "The received collection-changed action is not supported." );
      }
    }

    private void OnNotifyItemChanged( object sender, ItemChangedEventArgs e )
    {
      OnItemsChanged( e.ItemsChanged );
    }

    /// <summary>
    /// Orders through IComparable, placing null before any non-null value; a non-null value that is
    /// not IComparable throws InvalidCastException at the cast.
    /// </summary>
    private class DefaultComparer : IComparer
    {
      public int Compare( object x, object y )
      {
        IComparable cx = ( IComparable )x;
        IComparable cy = ( IComparable )y;

        // Example: Compare(null, 5) returns -1 and Compare(5, null) returns 1.
        if( ( cx != null ) && ( cy != null ) )
          return cx.CompareTo( cy );

        if( cx != null )
          return 1;

        if( cy != null )
          return -1;

        return 0;
      }
    }

    /// <summary>
    /// Handles nulls itself, null before non-null, so the wrapped comparer only ever sees two
    /// non-null values.
    /// </summary>
    private class NullComparer : IComparer
    {
      internal NullComparer( IComparer comparer )
      {
        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        m_comparer = comparer;
      }

      public int Compare( object x, object y )
      {
        // Both non-null, so the inner comparer decides.
        if( ( x != null ) && ( y != null ) )
          return m_comparer.Compare( x, y );

        if( x != null )
          return 1;

        if( y != null )
          return -1;

        return 0;
      }


      // Fields

      private IComparer m_comparer;
    }


    // Fields

    private const int MaximumIndexCount = 3;
    /// <summary>
    /// The original enumerable, exposed only through DataSource.
    /// </summary>
    private readonly IEnumerable m_originalDataSource;
    /// <summary>
    /// The wrapped data items that every index is built over and whose events drive index
    /// maintenance.
    /// </summary>
    private readonly ListDataItemCollection m_collection;
    /// <summary>
    /// Cached indexes, most recently used first; capped at MaximumIndexCount by evicting from the
    /// end.
    /// </summary>
    private readonly LinkedList<ListDataItemIndex> m_indexes = new LinkedList<ListDataItemIndex>();
    /// <summary>
    /// Guards the index cache and the contents of each index across queries and change handlers.
    /// </summary>
    private readonly object m_syncRoot = new object();
  }
}
