/*
 * Holds the settings an index is built from: the sort descriptions, one comparer per sorted
 * property, a combined item comparer and an optional filter predicate, all fixed at construction.
 * Comparers of descending properties are wrapped to negate their result, so both the per-level
 * comparers and the item comparer already reflect sort direction. The item comparer chains one
 * property comparer per sort description and consults the next one only on a tie. The filter
 * delegate and the filter expression are merged into a single predicate, or null when neither is
 * given.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal class ListDataItemIndexConfiguration
  {
    /// <summary>
    /// At least one sort description is required, and the comparers must match the descriptions one
    /// to one; either violation throws DataInternalException.
    /// </summary>
    internal ListDataItemIndexConfiguration( IEnumerable<SortDescription> sortOrder, IEnumerable<IComparer> groupValueComparers, Predicate<object> filter, FilterExpressionBase filterExpression, Type elementType, Func<string, Type> getElementMemberType )
    {
      if( sortOrder == null )
        throw new ArgumentNullException( "sortOrder" );

      if( groupValueComparers == null )
        throw new ArgumentNullException( "groupValueComparers" );

      if( elementType == null )
        throw new ArgumentNullException( "elementType" );

      if( getElementMemberType == null )
        throw new ArgumentNullException( "getElementMemberType" );

      var sortOrderList = sortOrder.ToList();
      if( sortOrderList.Count <= 0 )
        throw new DataInternalException();

      // ToList forces the lazy comparer sequence, so its count check throws here rather than
      // later.
      var comparersList = CreateGroupValueComparers( sortOrderList, groupValueComparers ).ToList();

      m_sortOrder = new ReadOnlyCollection<SortDescription>( sortOrderList );
      m_groupValueComparers = new ReadOnlyCollection<IComparer>( comparersList );
      m_itemComparer = CreateItemComparer( sortOrderList, comparersList );
      m_filter = filter;
      m_filterExpression = filterExpression;
      m_predicate = CreateFilterPredicate( filter, filterExpression, elementType, getElementMemberType );
    }

    internal IList<SortDescription> SortOrder
    {
      get
      {
        return m_sortOrder;
      }
    }

    internal IList<IComparer> GroupValueComparers
    {
      get
      {
        return m_groupValueComparers;
      }
    }

    internal IComparer<RawDataItem> ItemComparer
    {
      get
      {
        return m_itemComparer;
      }
    }

    internal Predicate<object> Filter
    {
      get
      {
        return m_filter;
      }
    }

    internal FilterExpressionBase FilterExpression
    {
      get
      {
        return m_filterExpression;
      }
    }

    /// <summary>
    /// The predicate is built once in the constructor; null means every item passes.
    /// </summary>
    internal Func<RawDataItem, bool> CreatePredicate()
    {
      return m_predicate;
    }

    /// <summary>
    /// The filter delegate sees the item's Data. When both predicates exist they are joined with a
    /// short-circuit AND, so the expression runs only for items the delegate accepts.
    /// </summary>
    private static Func<RawDataItem, bool> CreateFilterPredicate( Predicate<object> filter, FilterExpressionBase filterExpression, Type elementType, Func<string, Type> getElementMemberType )
    {
      if( elementType == null )
        throw new ArgumentNullException( "elementType" );

      if( getElementMemberType == null )
        throw new ArgumentNullException( "getElementMemberType" );

      Func<RawDataItem, bool> filterPredicate = null;
      if( filter != null )
        filterPredicate = item => filter( item.Data );

      Func<RawDataItem, bool> filterExpressionPredicate = null;
      if( filterExpression != null )
      {
        var builder = new PredicateBuilder( filterExpression );
        // The expression is compiled once here, not on each call.
        Func<object, bool> newFilterExpressionPredicate = builder.ToPredicate<object>( elementType, getElementMemberType );

        filterExpressionPredicate = item => newFilterExpressionPredicate( item );
      }

      if( ( filterPredicate != null ) && ( filterExpressionPredicate != null ) )
        return item => filterPredicate( item ) && filterExpressionPredicate( item );

      if( filterPredicate != null )
        return filterPredicate;

      if( filterExpressionPredicate != null )
        return filterExpressionPredicate;

      return null;
    }

    /// <summary>
    /// Runs lazily as an iterator, so the count check and the wrapping happen only when it is
    /// enumerated.
    /// </summary>
    private static IEnumerable<IComparer> CreateGroupValueComparers( IList<SortDescription> sortOrder, IEnumerable<IComparer> comparers )
    {
      if( sortOrder.Count != comparers.Count() )
        throw new DataInternalException();

      int i = 0;
      foreach( var comparer in comparers )
      {
        var newComparer = comparer;

        // Descending properties get a negated comparer, so later code needs no special case for
        // direction.
        if( sortOrder[ i ].Direction == ListSortDirection.Descending )
          newComparer = new ReverseComparer( newComparer );

        yield return newComparer;

        i++;
      }

    }

    /// <summary>
    /// Comparers nest to the left: for properties A, B and C the result is Combine(Combine(A, B),
    /// C), which compares A first, then B on ties, then C.
    /// </summary>
    private static IComparer<RawDataItem> CreateItemComparer( IList<SortDescription> sortOrder, IList<IComparer> comparers )
    {
      if( comparers.Count <= 0 )
        throw new ArgumentException( "At least one comparer must be specified.", "comparers" );

      if( sortOrder.Count != comparers.Count )
        throw new ArgumentException( "One comparer is required per sorted property.", "comparers" );

      IComparer<RawDataItem> first = new RawDataItemComparer( comparers[ 0 ], sortOrder[ 0 ].PropertyName );

      for( int i = 1; i < comparers.Count; i++ )
      {
        IComparer<RawDataItem> second = new RawDataItemComparer( comparers[ i ], sortOrder[ i ].PropertyName );
        first = new CombineComparer( first, second );
      }

      return first;
    }

    private class ReverseComparer : IComparer
    {
      internal ReverseComparer( IComparer comparer )
      {
        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        m_comparer = comparer;
      }

      #region IComparer members

      /// <summary>
      /// Flips the sign: a result of 1 becomes -1, and 0 stays 0.
      /// </summary>
      public int Compare( object x, object y )
      {
        return ( -m_comparer.Compare( x, y ) );
      }

      #endregion

      private IComparer m_comparer;
    }

    private class CombineComparer : IComparer<RawDataItem>, IComparer
    {
      internal CombineComparer( IComparer<RawDataItem> first, IComparer<RawDataItem> second )
      {
        if( first == null )
          throw new ArgumentNullException( "first" );

        if( second == null )
          throw new ArgumentNullException( "second" );

        m_first = first;
        m_second = second;
      }

      #region IComparer<RawDataItem> members

      /// <summary>
      /// The first non-zero result wins; the second comparer is consulted only on a tie.
      /// </summary>
      public int Compare( RawDataItem x, RawDataItem y )
      {
        if( x == null )
          throw new ArgumentNullException( "x" );

        if( y == null )
          throw new ArgumentNullException( "y" );

        var result = m_first.Compare( x, y );
        if( result != 0 )
          return result;

        return m_second.Compare( x, y );
      }

      /// <summary>
      /// Arguments that are not RawDataItem become null and throw ArgumentNullException.
      /// </summary>
      public int Compare( object x, object y )
      {
        return this.Compare( x as RawDataItem, y as RawDataItem );
      }

      #endregion

      private IComparer<RawDataItem> m_first;
      private IComparer<RawDataItem> m_second;
    }

    private class RawDataItemComparer : IComparer<RawDataItem>, IComparer
    {
      internal RawDataItemComparer( IComparer comparer, string memberName )
      {
        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        m_comparer = comparer;
        m_memberName = memberName;
      }

      #region IComparer members

      /// <summary>
      /// Compares the two items by the named member's values using the supplied comparer, which may
      /// be a reversed one.
      /// </summary>
      public int Compare( RawDataItem x, RawDataItem y )
      {
        if( x == null )
          throw new ArgumentNullException( "x" );

        if( y == null )
          throw new ArgumentNullException( "y" );

        var xValue = x.GetDataMemberValue( m_memberName );
        var yValue = y.GetDataMemberValue( m_memberName );

        return m_comparer.Compare( xValue, yValue );
      }

      public int Compare( Object x, Object y )
      {
        return this.Compare( x as RawDataItem, y as RawDataItem );
      }

      #endregion


      private IComparer m_comparer;
      private string m_memberName;
    }

    private readonly ReadOnlyCollection<SortDescription> m_sortOrder;
    private readonly ReadOnlyCollection<IComparer> m_groupValueComparers;
    private readonly IComparer<RawDataItem> m_itemComparer;
    private readonly Predicate<object> m_filter;
    private readonly FilterExpressionBase m_filterExpression;
    private readonly Func<RawDataItem, bool> m_predicate;
  }
}
