using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal static class ListUtils
  {
    // From a Generic source (IList<T>) add, for each grouping level, the number of distinct groups containing those items.
    // ie. Grouping by Country and state, for 10 entries we have 7 states and 5 countries. This will add 5 to the first level and 7 to the second.
    public static void RecurseCountDistinctValues<T>( IList<T> sourceList, IList<string> fieldNames, Func<string, T, object> valueProvider, long[] returnValues )
    {
      if( sourceList == null )
        throw new ArgumentNullException( "sourceList" );

      if( fieldNames == null )
        throw new ArgumentNullException( "fieldNames" );

      if( valueProvider == null )
        throw new ArgumentNullException( "valueProvider" );

      if( returnValues == null )
        throw new ArgumentNullException( "returnValues" );

      // Each field name is one grouping level, and returnValues[i] collects the count for level i.
      if( fieldNames.Count != returnValues.Length )
        throw new ArgumentException( "fieldNames count must be equal to returnValues lenght" );

      if( fieldNames.Count == 0 )
      {
        return;
      }

      RecurseCountDistinctValues( 0, fieldNames, sourceList,
                         valueProvider, returnValues );
    }

    private static void RecurseCountDistinctValues<T>( int startingIndex, IList<string> fieldNames, IList<T> sourceList, Func<string, T, object> valueProvider, long[] returnValues )
    {
      // Distinct uses Equals and GetHashCode of the values, and a null value counts as one group.
      // This query is lazy and is run again by Count and by the foreach below.
      IEnumerable<object> distinctValuesAtCurrentIndex = sourceList.Select( new Func<T, object>( o => valueProvider( fieldNames[ startingIndex ], o ) ) ).
                                                  Distinct();

      // Add list of distinct groups to current level
      returnValues[ startingIndex ] += distinctValuesAtCurrentIndex.Count();

      if( startingIndex < fieldNames.Count - 1 )
      {
        foreach( object distinctValue in distinctValuesAtCurrentIndex )
        {
          // Groups at the next level are counted only within this value's items. For example, two
          // countries that each have a state named "North" add 2 to the state level, not 1.
          IList<T> truncatedList = sourceList.Where( o => Object.Equals( distinctValue, valueProvider( fieldNames[ startingIndex ], o ) ) ).ToList();

          // Look at next level
          RecurseCountDistinctValues( startingIndex + 1, fieldNames, truncatedList, valueProvider, returnValues );
        }
      }
    }
  }
}
