/*
 * Enumerates, one item at a time, the data paths that fall inside a set of data ranges. The
 * constructor turns the ranges into a filter predicate and a filter expression, pairs them with
 * the given group and sort descriptions, and asks the supplied factory for an asynchronous
 * enumerator over that grouped, sorted and filtered view. Each get-next step moves one position
 * from the last end position and fetches a single path. The filter expression unions inclusive
 * ranges and subtracts exclusive ones in range order, bounding each range by equality on the sort
 * values its two ends share and by start and end comparisons on the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class GroupDataRangeEnumerator : DataRangeEnumeratorBase
  {
    /// <summary>
    /// Throws ArgumentNullException for a null factory, user object type or member type accessor.
    /// </summary>
    internal GroupDataRangeEnumerator( IEnumerable<DataRange> ranges,
      IEnumerable<GroupDescription> groupDescriptions,
      IEnumerable<SortDescription> sortDescriptions,
      IEnumerable<SortDescription> primaryKeys,
      Type userObjectType,
      Func<string, Type> getUserObjectMemberType,
      Func<GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>> enumeratorCreator )
      : base()
    {
      if( enumeratorCreator == null )
        throw new ArgumentNullException( "enumeratorCreator" );
      if( userObjectType == null )
        throw new ArgumentNullException( "userObjectType" );
      if( getUserObjectMemberType == null )
        throw new ArgumentNullException( "getUserObjectMemberType" );

      // With null or empty ranges m_enumerator stays null, so HasMore is false and the enumeration
      // is empty.
      if( ranges != null && ranges.Any() )
      {
        var groupHandler = new GroupHandler();
        groupHandler.GroupCountPolicy = GroupCountPolicy.DoNotHandleCounts;
        GroupDataRangeEnumerator.AddRange( groupHandler.GroupDescriptions, groupDescriptions );
        var sortingHandler = new SortingHandler();
        GroupDataRangeEnumerator.AddRange( sortingHandler.SortDescriptions, sortDescriptions );
        var filteringHandler = new FilteringHandler();
        filteringHandler.Filter = CreateFilterPredicate( ranges );
        filteringHandler.FilterExpression = CreateFilter( ranges, primaryKeys );
        m_enumerator = enumeratorCreator( groupHandler, sortingHandler, filteringHandler );
      }
    }

    /// <summary>
    /// False once disposed, after the last item, or when no ranges were given.
    /// </summary>
    protected override bool HasMore
    {
      get
      {
        return !m_disposed && !m_currentPosition.IsAfterLast && m_enumerator != null;
      }
    }

    /// <summary>
    /// Rewinds to before the first item; the next get-next call then moves one step onto the first
    /// item.
    /// </summary>
    public override void Reset()
    {
      this.CheckState();

      m_currentPosition = SourcePosition.BeforeFirst;
    }

    /// <summary>
    /// The child is disposed and dropped and the position set after the last item, so HasMore stays
    /// false from then on.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      base.Dispose( disposing );

      if( m_enumerator != null )
      {
        m_enumerator.Dispose();
        m_enumerator = null;
      }

      m_currentPosition = SourcePosition.AfterLast;

      m_disposed = true;
    }

    /// <summary>
    /// Moves one item from the current position and fetches one: from BeforeFirst this lands on the
    /// first path, and from a fetched path on the one after it.
    /// </summary>
    protected override IAsyncResult BeginGetNextCore( AsyncCallback callback, object state )
    {
      var parameters = new JumpMoveAndFetchParameters( m_currentPosition, 1L, 1 );
      return m_enumerator.BeginJumpMoveAndFetch( parameters, callback, state );
    }

    /// <summary>
    /// After disposal an empty result is returned without ending the child call. The fetch's end
    /// position becomes the current position; if HasMore is then false, no item is returned and the
    /// position is pinned after the last item.
    /// </summary>
    protected override GetNextResult EndGetNextCore( IAsyncResult asyncResult )
    {
      if( m_disposed )
        return new GetNextResult();

      var result = m_enumerator.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )asyncResult );
      m_currentPosition = result.EndPositionObject;

      var hasMore = this.HasMore;
      DataPath item;
      if( hasMore )
      {
        item = GroupDataRangeEnumerator.GetFirst( result.FetchedItems );
      }
      else
      {
        item = null;
        m_currentPosition = SourcePosition.AfterLast;
      }

      return new GetNextResult( hasMore, item, true );
    }

    /// <summary>
    /// Folds ranges left to right, skipping those without a filter: the first gives its filter, or
    /// its negation if exclusive; later inclusive ranges are OR-ed in and exclusive ones
    /// AND-NOT-ed. For A inclusive, B exclusive, C inclusive the result is ((A AND NOT B) OR C), so
    /// order matters. Null when no range yields a filter.
    /// </summary>
    private static FilterExpressionBase CreateFilter( IEnumerable<DataRange> ranges, IEnumerable<SortDescription> primaryKeys )
    {
      FilterExpressionBase result = null;

      foreach( var range in ranges )
      {
        var rangeFilter = GroupDataRangeEnumerator.CreateRangeFilter( range, primaryKeys );
        if( rangeFilter != null )
        {
          if( result != null )
          {
            if( range.IsSelectionRangeInclusive )
            {
              result = new OrFilterExpression( result, rangeFilter );
            }
            else
            {
              result = new AndFilterExpression( result, new NotFilterExpression( rangeFilter ) );
            }
          }
          else
          {
            result = ( range.IsSelectionRangeInclusive ) ? rangeFilter : new NotFilterExpression( rangeFilter );
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Combines the distinct non-null filter predicates of the range contexts with OR; null when
    /// there are none.
    /// </summary>
    private static Predicate<object> CreateFilterPredicate( IEnumerable<DataRange> ranges )
    {
      Predicate<object> filter = null;

      foreach( var predicate in ranges.Select( range => new { range, filter = range.Context.Filter } ).Where( a => a.filter != null ).Select( a => a.filter ).Distinct() )
      {
        if( filter != null )
        {
          // Locals capture the current delegates; capturing filter itself would make the new
          // lambda call itself.
          var pred1 = filter;
          var pred2 = predicate;
          filter = item => pred1( item ) || pred2( item );
        }
        else
        {
          filter = predicate;
        }
      }

      return filter;
    }

    private static void AddRange<T>( ICollection<T> collection, IEnumerable<T> values )
    {
      foreach( var item in values )
      {
        collection.Add( item );
      }
    }

    /// <summary>
    /// Null and empty sequences both give default(T).
    /// </summary>
    private static T GetFirst<T>( IEnumerable<T> enumerable )
    {
      if( enumerable == null )
        return default( T );

      return enumerable.FirstOrDefault();
    }

    /// <summary>
    /// Tries the narrow equality-based filter first; otherwise bounds the range from each end
    /// separately.
    /// </summary>
    private static FilterExpressionBase CreateRangeFilter( DataRange range, IEnumerable<SortDescription> primaryKeys )
    {
      FilterExpressionBase result = GroupDataRangeEnumerator.CreateNarrowRangeFilter( range, primaryKeys );
      if( result == null )
      {
        IList<SortDescription> sortingReference = null;
        IList<object> values = null;
        bool startSortInclusive = true;
        // A sort position supplies its own sort reference and values and is inclusive when it lies
        // before them; an item position reads the item's values for the context's sort
        // descriptions and uses the range's inclusiveness flag. Any other position leaves that
        // side unbounded.
        if( range.StartPosition is SortPosition )
        {
          var startPosition = ( SortPosition )range.StartPosition;
          sortingReference = startPosition.SortingReference;
          values = startPosition.SortValues;
          startSortInclusive = ( startPosition.StartPosition == StartPosition.Before );
        }
        else if( range.StartPosition is ItemPosition )
        {
          var item = ( RawDataItem )( ( DataPath )( ( ItemPosition )range.StartPosition ).Item ).LastChild;
          sortingReference = range.Context.SortDescriptions;
          values = new List<object>();
          startSortInclusive = range.IsStartPositionInclusive;
          foreach( var sortDescription in sortingReference )
          {
            values.Add( item.GetDataMemberValue( sortDescription.PropertyName ) );
          }
        }

        FilterExpressionBase startFilter = null;
        if( values != null && ( values.Count > 0 ) )
        {
          startFilter = NavigationFilterUtils.CreateFilterExpression( sortingReference, values, false, startSortInclusive );
        }

        IList<SortDescription> sortingReference2 = null;
        IList<object> values2 = null;
        bool endSortInclusive = true;
        if( range.EndPosition is SortPosition )
        {
          var endPosition = ( SortPosition )range.EndPosition;
          sortingReference2 = endPosition.SortingReference;
          values2 = endPosition.SortValues;
          // The end bound is inclusive when the position lies after its values.
          endSortInclusive = ( endPosition.StartPosition == StartPosition.After );
        }
        else if( range.EndPosition is ItemPosition )
        {
          var item = ( RawDataItem )( ( DataPath )( ( ItemPosition )range.EndPosition ).Item ).LastChild;
          sortingReference2 = range.Context.SortDescriptions;
          values2 = new List<object>();
          endSortInclusive = range.IsEndPositionInclusive;
          foreach( var sortDescription in sortingReference2 )
          {
            values2.Add( item.GetDataMemberValue( sortDescription.PropertyName ) );
          }
        }

        FilterExpressionBase endFilter = null;
        if( values2 != null && values2.Count > 0 )
        {
          endFilter = NavigationFilterUtils.CreateFilterExpression( sortingReference2, values2, true, endSortInclusive );
        }

        if( startFilter != null && endFilter != null )
        {
          result = new AndFilterExpression( startFilter, endFilter );
        }
        else if( startFilter != null )
        {
          result = startFilter;
        }
        else
        {
          result = endFilter;
        }
      }

      // The range context's own filter expression is AND-ed in front of the bound filter, or used
      // alone when there is no bound.
      var dataRangeFilterExression = range.Context.FilterExpression;
      if( dataRangeFilterExression != null )
      {
        if( result != null )
        {
          result = new AndFilterExpression( dataRangeFilterExression, result );
        }
        else
        {
          result = dataRangeFilterExression;
        }
      }

      return result;
    }

    /// <summary>
    /// Applies only when both ends are sort positions over the same sort reference, otherwise
    /// returns null. Leading sort columns whose start and end values are equal become equality
    /// tests.
    /// </summary>
    private static FilterExpressionBase CreateNarrowRangeFilter( DataRange range, IEnumerable<SortDescription> primaryKeys )
    {
      var startPosition = range.StartPosition as SortPosition;
      var endPosition = range.EndPosition as SortPosition;
      if( ( startPosition == null ) || ( endPosition == null ) )
        return null;

      if( !startPosition.SortingReference.SequenceEqual( endPosition.SortingReference ) )
        return null;

      var keyPropertyName = new HashSet<string>( primaryKeys.Select( primaryKey => primaryKey.PropertyName ).Distinct() );
      // Zip truncates to the shortest of the sort reference and the two value lists.
      var fullRangeInfo = startPosition.SortingReference.Zip( startPosition.SortValues, ( sort, value ) => new
      {
        SortDescription = sort,
        Value1 = value,
        IsKey = keyPropertyName.Contains( sort.PropertyName )
      } ).Zip( endPosition.SortValues, ( info, value ) => new
      {
        info.SortDescription,
        info.Value1,
        Value2 = value,
        info.IsKey
      } ).ToList();
      // Only the leading run of equal values counts; a column that is equal after the first
      // difference is not in the prefix.
      var rangeInfo = fullRangeInfo.TakeWhile( info => object.Equals( info.Value1, info.Value2 ) ).Select( info => new
      {
        info.SortDescription,
        info.Value1,
        info.IsKey
      } ).ToList();

      if( !rangeInfo.Any() )
        return null;
      // Key-only means the prefix holds every distinct primary key column and no key column comes
      // after it; then only key equalities are kept. Example: sorted by Country, City, Id with key
      // Id, ends (CA, Ottawa, 5) and (CA, Ottawa, 5) give Id = 5; ends (CA, Ottawa, 5) and (CA,
      // Toronto, 9) give Country = CA plus bounds on City and Id.
      var isKeyRangeOnly = ( !fullRangeInfo.Skip( rangeInfo.Count ).Where( rangeItem => rangeItem.IsKey ).Any() && ( rangeInfo.Where( rangeItem => rangeItem.IsKey ).Select( rangeItem => rangeItem.SortDescription.PropertyName ).Distinct().Count() == keyPropertyName.Count ) );
      // With no primary keys the key-only test holds trivially, no equality is kept and null is
      // returned, so the caller falls back to plain start and end bounds.
      var filterPredicates = isKeyRangeOnly ? rangeInfo.Where( rangeItem => rangeItem.IsKey ) : rangeInfo;
      FilterExpressionBase result = null;
      foreach( var predicate in filterPredicates )
      {
        var expression = ( FilterExpressionBase )new FilterExpression( predicate.SortDescription.PropertyName, FilterOperator.Equal, predicate.Value1 );
        if( result != null )
        {
          result = new AndFilterExpression( result, expression );
        }
        else
        {
          result = expression;
        }
      }

      if( !isKeyRangeOnly )
      {
        // The sort columns after the equality prefix are bounded from each end with the same
        // inclusiveness rules as CreateRangeFilter.
        var startFilter = NavigationFilterUtils.CreateFilterExpression( startPosition.SortingReference.Skip( filterPredicates.Count() ).ToList(), startPosition.SortValues.Skip( filterPredicates.Count() ).ToList(), false, ( startPosition.StartPosition == StartPosition.Before ) );
        var endFilter = NavigationFilterUtils.CreateFilterExpression( endPosition.SortingReference.Skip( filterPredicates.Count() ).ToList(), endPosition.SortValues.Skip( filterPredicates.Count() ).ToList(), true, ( endPosition.StartPosition == StartPosition.After ) );
        if( ( startFilter != null ) && ( endFilter != null ) )
        {
          result = new AndFilterExpression( result, startFilter, endFilter );
        }
        else if( endFilter != null )
        {
          result = new AndFilterExpression( result, endFilter );
        }
        else if( startFilter != null )
        {
          result = new AndFilterExpression( result, startFilter );
        }
      }

      return result;
    }

    /// <summary>
    /// Null when no ranges were given.
    /// </summary>
    private IAsyncEnumerator<DataPath> m_enumerator;
    private bool m_disposed;
    private Xceed.Wpf.Data.SourcePosition m_currentPosition = Xceed.Wpf.Data.SourcePosition.BeforeFirst;
  }
}
