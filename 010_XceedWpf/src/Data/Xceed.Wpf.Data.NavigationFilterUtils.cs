/*
 * Builds filter expressions that select the rows matching, following or preceding a key in a sort
 * order, and checks whether a data source provider can evaluate them. IsSupported requires
 * filtering support, plus all five comparison operators for every distinct member type of the sort
 * properties. One CreateFilterExpression overload ANDs equality tests for every sort value. The
 * other builds a lexicographic beyond-this-key condition as an OR of AND terms.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal static class NavigationFilterUtils
  {
    internal static bool IsSupported( DataSourceProvider provider, IEnumerable<SortDescription> sortOrder )
    {
      if( sortOrder == null )
        throw new ArgumentNullException( "sortOrder" );

      // Only the property names are checked; the sort directions play no part.
      return NavigationFilterUtils.IsSupported( provider, sortOrder.Select( sd => sd.PropertyName ) );
    }

    internal static bool IsSupported( DataSourceProvider provider, IEnumerable<String> propertiesNames )
    {
      if( provider == null )
        throw new ArgumentNullException( "provider" );
      if( propertiesNames == null )
        throw new ArgumentNullException( "propertiesNames" );

      if( !provider.CanFilter )
        return false;

      // An empty property list is reported as unsupported.
      if( !propertiesNames.Any() )
        return false;

      IEnumerable<FilterOperator> navigationOperators = new[]{
        FilterOperator.Equal,
        FilterOperator.GreaterThan,
        FilterOperator.GreaterThanOrEqual,
        FilterOperator.LessThan,
        FilterOperator.LessThanOrEqual };

      // Intersect keeps navigationOperators' order and drops duplicates, so SequenceEqual holds
      // only when a member type supports all five operators. Member types are deduplicated first,
      // so each is queried once.
      return propertiesNames
        .Select( propertyName => provider.GetElementMemberType( propertyName ) )
        .Distinct()

        .Select( memberType => new
        {
          memberType,
          supportedOperators = provider.SupportedFilterOperators( memberType )
        } )

        .Select( a => new
        {
          a,
          matchingOperators = navigationOperators.Intersect( a.supportedOperators )
        } )

        .All( result => result.matchingOperators.SequenceEqual( navigationOperators ) );
    }

    /// <summary>
    /// Produces an AND of equality tests, one per sort property. For example, sorting [A, B] with
    /// values [1, 2] gives A == 1 AND B == 2. Empty lists give null.
    /// </summary>
    internal static FilterExpressionBase CreateFilterExpression( IList<SortDescription> sorting, IList<Object> sortValues )
    {
      if( sorting == null )
        throw new ArgumentNullException( "sorting" );
      if( sortValues == null )
        throw new ArgumentNullException( "sortValues" );

      if( sorting.Count != sortValues.Count )
        throw new ArgumentException( "The specified sort-description count must match the sort-value count.", "sorting" );

      FilterExpressionBase filterExpression = null;

      for( Int32 index = 0; index < sorting.Count; index++ )
      {
        var expression = NavigationFilterUtils.CreateFilterExpression( sorting[index].PropertyName,
              SortDirection.None, sortValues[index], true );

        if( filterExpression != null )
          filterExpression = new AndFilterExpression( filterExpression, expression );
        else
          filterExpression = expression;
      }

      return filterExpression;
    }

    /// <summary>
    /// Builds the condition for rows past the key in the given sort order, or before it when
    /// reverseDirection is set. Term i requires all earlier values to be equal and value i to be
    /// strictly beyond. For ascending A, B, C with values a, b, c and includeValue true: A &gt; a
    /// OR (A == a AND B &gt; b) OR (A == a AND B == b AND C &gt;= c). sorting must have at least
    /// sortValues.Count entries, or the indexing below throws.
    /// </summary>
    internal static FilterExpressionBase CreateFilterExpression( IList<SortDescription> sorting, IList<Object> sortValues, Boolean reverseDirection, Boolean includeValue )
    {
      if( sorting == null )
        throw new ArgumentNullException( "sorting" );
      if( sortValues == null )
        throw new ArgumentNullException( "sortValues" );

      sorting.Take( sortValues.Count() ).Zip( sortValues, ( x, y ) => new Tuple<SortDescription, Object>( x, y ) );

      FilterExpressionBase filterExpression = null;

      // An empty sortValues list returns null.
      if( sortValues.Count >= 1 )
      {
        Boolean lastSortValue = ( sortValues.Count == 1 );

        OrFilterExpression orExpression = new OrFilterExpression();

        FilterExpressionBase expression = null;
        for( Int32 i = 0; i < sortValues.Count; i++ )
        {
          if( i == 0 )
          {
            SortDescription sort = sorting[i];
            // The XOR flips the comparison when reverseDirection is set. For example, a descending
            // sort with reverseDirection true yields Ascending, which becomes GreaterThan.
            SortDirection sortDirection = ( ( sort.Direction == ListSortDirection.Ascending ) ^ reverseDirection ) ? SortDirection.Ascending : SortDirection.Descending;
            expression = NavigationFilterUtils.CreateFilterExpression( sort.PropertyName, sortDirection, sortValues[i], lastSortValue && includeValue );
          }
          else
          {
            AndFilterExpression andExpression = new AndFilterExpression();

            bool isLastSort = ( i == ( sortValues.Count - 1 ) );

            for( Int32 j = 0; j <= i; j++ )
            {
              bool isLastSortValue = ( j == i );

              //Make sure we return end/start values only if it's needed (included).
              bool returnLast = isLastSort && isLastSortValue;

              SortDescription sort = sorting[j];
              SortDirection sortDirection = SortDirection.None;

              //Default sort is always refined with reverse last-sort-value only.
              if( isLastSortValue )
              {
                sortDirection = ( ( sort.Direction == ListSortDirection.Ascending ) ^ reverseDirection ) ? SortDirection.Ascending : SortDirection.Descending;
              }

              FilterExpression subExpression = NavigationFilterUtils.CreateFilterExpression( sort.PropertyName, sortDirection, sortValues[j], returnLast && includeValue );
              andExpression.Add( subExpression );
            }

            expression = andExpression;
          }

          orExpression.Add( expression );
        }

        // With a single value, its lone comparison is returned instead of a one-term OR.
        filterExpression = lastSortValue ? expression : orExpression;
      }

      return filterExpression;
    }

    /// <summary>
    /// SortDirection.None maps to Equal. Ascending maps to &gt;= or &gt;, and Descending to &lt;=
    /// or &lt;, with includeValue choosing the inclusive form.
    /// </summary>
    private static FilterExpression CreateFilterExpression( String propertyName, SortDirection sortDirection, Object constantValue, Boolean includeValue )
    {
      FilterOperator operatorMode = FilterOperator.Equal;
      if( sortDirection != SortDirection.None )
        operatorMode = ( sortDirection == SortDirection.Ascending )
          ? ( includeValue ? FilterOperator.GreaterThanOrEqual : FilterOperator.GreaterThan )
          : ( includeValue ? FilterOperator.LessThanOrEqual : FilterOperator.LessThan );

      return new FilterExpression( propertyName, operatorMode, constantValue );
    }
  }
}
