/*
 * Stores a query's group counts as a read-only list copied from the input. It rejects null input
 * or any negative count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// The number of groups at each sort level, outermost level first.
  /// </summary>
  public sealed class GroupCountQueryResult
  {
    public GroupCountQueryResult( IEnumerable<long> groupCounts )
    {
      if( groupCounts == null )
        throw new ArgumentNullException( "groupCounts" );

      var counts = groupCounts.ToList();
      // The input is copied to a list first, so it is enumerated once. For example, {3, -1} throws
      // before anything is stored.
      if( counts.Any( count => count < 0 ) )
        throw new ArgumentOutOfRangeException( "groupCounts", "Every count must be greater than or equal to zero." );

      this.GroupCounts = new ReadOnlyCollection<long>( counts );
    }

    public IList<long> GroupCounts
    {
      get;
      private set;
    }
  }
}
