/*
 * Keeps a filtered, sorted list of data items together with a tree of group nodes that follows the
 * sort order. Callers use it to enumerate items from a key position, to count groups per level and
 * to cache stat results per group. The constructor filters with the configuration's predicate,
 * sorts by the sort descriptions and builds the tree. Add and Remove keep the list and tree in
 * step, and Add rebuilds the tree when there is none. Each change bumps a version counter, so any
 * enumeration created before the change throws on its next step.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class ListDataItemIndex
  {
    internal ListDataItemIndex( ListDataItemCollection dataSource, ListDataItemIndexConfiguration configuration )
    {
      if( dataSource == null )
        throw new ArgumentNullException( "dataSource" );

      if( configuration == null )
        throw new ArgumentNullException( "configuration" );

      m_configuration = configuration;

      // Filtering runs before sorting so rejected items are never ordered; ToList materializes the
      // deferred LINQ chain so the list can be indexed and changed in place.
      var filteredItems = Filter( dataSource, configuration.CreatePredicate() );
      var filteredAndSortedItems = Sort( filteredItems, configuration.SortOrder );
      m_dataSource = filteredAndSortedItems.ToList();

      // One comparer instance is created per tree build and handed to every node that build
      // creates.
      var statFunctionComparer = new StatFunctionEqualityComparer();
      m_root = CreateIndex( m_dataSource, configuration, statFunctionComparer );
    }

    internal ListDataItemIndexConfiguration Configuration
    {
      get
      {
        return m_configuration;
      }
    }

    /// <summary>
    /// Counts only the items that passed the filter.
    /// </summary>
    internal int ItemsCount
    {
      get
      {
        return m_dataSource.Count;
      }
    }

    internal void Add( RawDataItem dataItem )
    {
      if( dataItem == null )
        return;

      // Items rejected by the configured filter are dropped silently; a null predicate accepts
      // everything.
      var predicate = m_configuration.CreatePredicate();
      if( ( predicate != null ) && ( !predicate( dataItem ) ) )
        return;

      // BinarySearch returns the index of an equal item or the bitwise complement of the insertion
      // point, e.g. -3 becomes 2. Either way the item goes where ItemComparer places it, and an
      // item equal to existing ones lands at whichever equal index the search found.
      int insertionIndex = m_dataSource.BinarySearch( dataItem, m_configuration.ItemComparer );

      if( insertionIndex < 0 )
        insertionIndex = ~insertionIndex;

      m_dataSource.Insert( insertionIndex, dataItem );

      if( m_root != null )
      {
        // The tree receives one value per sort property, in sort order, as a linked list so each
        // level can read its own value and pass the next node down.
        var values = new LinkedList<object>( m_configuration.SortOrder.Select( sort => dataItem.GetDataMemberValue( sort.PropertyName ) ) );
        m_root.Add( values.First );
      }
      else
      {
        // With no tree, the whole tree is rebuilt from the list, which now holds this item.
        var statFunctionComparer = new StatFunctionEqualityComparer();
        m_root = CreateIndex( m_dataSource, m_configuration, statFunctionComparer );
      }

      // Bumping the version makes any enumeration created earlier throw on its next step.
      m_version++;
    }

    internal void Remove( RawDataItem dataItem )
    {
      if( dataItem == null )
        return;

      // Equal sort keys may match a different item than the one given, so a failed or mismatched
      // search falls back to a linear IndexOf scan.
      int itemIndex = m_dataSource.BinarySearch( dataItem, m_configuration.ItemComparer );

      if( ( itemIndex < 0 ) || ( !object.Equals( m_dataSource[ itemIndex ], dataItem ) ) )
      {
        itemIndex = m_dataSource.IndexOf( dataItem );

        if( itemIndex < 0 )
          return;
      }

      // The tree is told the position rather than the item, so it must receive the same index just
      // removed from the list.
      m_dataSource.RemoveAt( itemIndex );

      // A true result drops the tree; the next Add rebuilds it from the list.
      if( m_root.Remove( itemIndex ) )
        m_root = null;

      m_version++;
    }

    /// <summary>
    /// Reverse order walks from the last index with a negative length: for 5 items it starts at 4
    /// with length -5 and yields indexes 4, 3, 2, 1, 0. The full count is passed for both sizes
    /// because the whole list is returned.
    /// </summary>
    internal ListDataItemEnumerable GetDataItems( bool reverseOrder )
    {
      int start = 0;
      int length = m_dataSource.Count;
      int itemLength = length;

      if( reverseOrder )
      {
        start = length - 1;
        length = -length;
      }

      return new ListDataItemEnumerable( GetDataItems( start, length ), itemLength, itemLength );
    }

    internal ListDataItemEnumerable GetDataItems( IEnumerable<object> startingValues, bool reverseOrder )
    {
      return this.GetDataItems( startingValues, reverseOrder, false );
    }

    internal ListDataItemEnumerable GetDataItems( IEnumerable<object> startingValues, bool reverseOrder, bool skipStartingItem )
    {
      // No tree means no items, so the result is empty; no starting values means the whole list in
      // the requested direction.
      if( m_root == null )
        return ListDataItemEnumerable.Empty();

      if( !startingValues.Any() )
        return this.GetDataItems( reverseOrder );


      var values = new LinkedList<object>( startingValues );

      // NOTE: The starting value can be outside the range of data items.
      int startIndex = m_root.GetDataItemIndex( values.First, reverseOrder, skipStartingItem );

      // An index outside the list gives an empty result that still reports the total count.
      int itemsCount = m_dataSource.Count;
      if( ( startIndex < 0 ) || ( startIndex >= itemsCount ) )
        return ListDataItemEnumerable.Empty( itemsCount );

      // Reverse runs from startIndex back to 0 and forward runs from startIndex to the end. With
      // 10 items and startIndex 3, reverse gives length -4 (indexes 3 to 0) and forward gives 7
      // (indexes 3 to 9).
      int length = reverseOrder ? -( startIndex + 1 ) : ( itemsCount - startIndex );
      return new ListDataItemEnumerable( GetDataItems( startIndex, length ), Math.Abs( length ), itemsCount );
    }

    internal IEnumerable<int> GetGroupCount( int levelCount )
    {
      if( levelCount < 0 )
        throw new ArgumentOutOfRangeException( "levelCount", "levelCount must be greater than or equal to zero." );

      // One counter per level, starting at zero; the tree writes into these counters in place
      // through the first node, and with no tree they stay zero.
      var values = new LinkedList<int>( Enumerable.Repeat<int>( 0, levelCount ) );

      if( m_root != null )
        m_root.GetGroupCount( values.First );

      return values;
    }

    internal IEnumerable<int> GetGroupCount( int levelCount, IEnumerable<object> startingValues )
    {
      if( levelCount < 0 )
        throw new ArgumentOutOfRangeException( "levelCount", "levelCount must be greater than or equal to zero." );

      var values = new LinkedList<int>( Enumerable.Repeat<int>( 0, levelCount ) );

      if( m_root != null )
      {
        var starts = new LinkedList<object>( startingValues );
        m_root.GetGroupCount( values.First, starts.First );
      }

      return values;
    }

    internal IEnumerable<int> GetGroupCount( int levelCount, IEnumerable<object> startingValues, bool reverseOrder )
    {
      return this.GetGroupCount( levelCount, startingValues, reverseOrder, false );
    }

    internal IEnumerable<int> GetGroupCount( int levelCount, IEnumerable<object> startingValues, bool reverseOrder, bool skipStartingItem )
    {
      if( levelCount < 0 )
        throw new ArgumentOutOfRangeException( "levelCount", "levelCount must be greater than or equal to zero." );

      var values = new LinkedList<int>( Enumerable.Repeat<int>( 0, levelCount ) );

      if( m_root != null )
      {
        var starts = new LinkedList<object>( startingValues );
        m_root.GetGroupCount( values.First, starts.First, reverseOrder, skipStartingItem );
      }

      return values;
    }

    internal IEnumerable<int> GetGroupCount( int levelCount, IEnumerable<object> groupValues, IEnumerable<object> startingValues, bool reverseOrder, bool skipStartingItem )
    {
      if( levelCount < 0 )
        throw new ArgumentOutOfRangeException( "levelCount", "levelCount must be greater than or equal to zero." );

      var values = new LinkedList<int>( Enumerable.Repeat<int>( 0, levelCount ) );

      // Both value sequences are passed to the tree by their first linked-list node; an empty
      // sequence passes a null node.
      if( m_root != null )
      {
        var groups = new LinkedList<object>( groupValues );
        var starts = new LinkedList<object>( startingValues );
        m_root.GetGroupCount( values.First, groups.First, starts.First, reverseOrder, skipStartingItem );
      }

      return values;
    }

    internal void ClearStatResults()
    {
      if( m_root != null )
        m_root.ClearStatResults();
    }

    internal Xceed.Wpf.Data.Stats.StatResult GetStatValue( Xceed.Wpf.Data.Stats.StatFunction statFunction, IEnumerable<object> groupValues )
    {
      if( ( m_root == null ) || ( statFunction == null ) )
        return null;

      // A null or empty groupValues passes a null node, so the root is addressed rather than a
      // group; with no tree or no function the result is null.
      LinkedListNode<object> groupValuesStart = null;
      if( ( groupValues != null ) && ( groupValues.Any() ) )
      {
        var values = new LinkedList<object>( groupValues );
        groupValuesStart = values.First;
      }

      return m_root.GetStatValue( statFunction, groupValuesStart );
    }

    internal void SetStatValue( Xceed.Wpf.Data.Stats.StatFunction statFunction, IEnumerable<object> groupValues, Xceed.Wpf.Data.Stats.StatResult statResult )
    {
      // As in GetStatValue, nothing is stored when there is no tree or no function.
      if( ( m_root == null ) || ( statFunction == null ) )
        return;

      LinkedListNode<object> groupValuesStart = null;
      if( ( groupValues != null ) && ( groupValues.Any() ) )
      {
        var values = new LinkedList<object>( groupValues );
        groupValuesStart = values.First;
      }

      m_root.SetStatValue( statFunction, groupValuesStart, statResult );
    }

    private IEnumerable<RawDataItem> GetDataItems( int startIndex, int length )
    {
      // m_version is read here, when the sequence is created, because this method is not an
      // iterator; the iterator overload compares against it on every step.
      return this.GetDataItems( startIndex, length, m_version );
    }

    private IEnumerable<RawDataItem> GetDataItems( int startIndex, int length, int version )
    {
      if( length == 0 )
        yield break;

      int dataItemIndex = startIndex;
      // The sign of length sets the direction and its magnitude sets the number of items; start 4
      // with length -2 yields indexes 4 and 3.
      int dataItemIndexStep = Math.Sign( length );
      int dataItemsCount = Math.Abs( length );

      while( true )
      {
        // The version check runs before the bounds check, so even the final MoveNext after a
        // change throws.
        if( version != m_version )
          throw new InvalidOperationException( "An attempt was made to retrieve the data items from a data source that has changed." );

        // Bounds are checked on each step, so a walk reaching either end stops instead of indexing
        // outside the list.
        if( ( dataItemsCount <= 0 ) || ( dataItemIndex < 0 ) || ( dataItemIndex >= m_dataSource.Count ) )
          break;

        yield return m_dataSource[ dataItemIndex ];

        dataItemIndex += dataItemIndexStep;
        dataItemsCount--;
      }
    }

    /// <summary>
    /// Builds a recursive factory for a one-item branch from a given level down to a leaf. The
    /// factory is handed to every container. The level is the sort-property count minus the number
    /// of remaining value nodes: with 3 sort properties and 3 nodes, the branch starts at level 0,
    /// adds a container at level 1 and ends in a leaf at level 2.
    /// </summary>
    private static Func<LinkedListNode<object>, int, ListDataItemIndexNode> GetBranchCreator( List<RawDataItem> dataSource, ListDataItemIndexConfiguration configuration, IEqualityComparer<Xceed.Wpf.Data.Stats.StatFunction> statFunctionComparer )
    {
      int levelCount = configuration.SortOrder.Count;

      // Declared as null first so the lambda can call itself through this variable.
      Func<LinkedListNode<object>, int, ListDataItemIndexNode> branchCreator = null;
      branchCreator = ( groupValues, indexStart ) =>
      {
        int level = levelCount;
        for( LinkedListNode<object> temp = groupValues; temp != null; temp = temp.Next )
        {
          level--;
        }

        // The last sort property gets a leaf covering one item at indexStart, matching
        // CreateLevel, where the final level is a leaf and not split into groups.
        if( level >= configuration.SortOrder.Count - 1 )
        {
          // This is an end node and does not have any child nodes.
          return new ListDataItemIndexLeaf( configuration, statFunctionComparer, level, indexStart, 1, dataSource.BinarySearch );
        }
        else
        {
          ListDataItemIndexNode itemsIndex = branchCreator( groupValues.Next, indexStart );
          var groupItem = new ListDataItemIndexGroup( groupValues.Value, itemsIndex );

          // Each container made here holds exactly one group and has length 1.
          return new ListDataItemIndexGroupContainer( configuration, statFunctionComparer, level, indexStart, 1, new ListDataItemIndexGroup[] { groupItem }, branchCreator );
        }
      };

      return branchCreator;
    }

    private static ListDataItemIndexNode CreateIndex( List<RawDataItem> dataSource, ListDataItemIndexConfiguration configuration, IEqualityComparer<Xceed.Wpf.Data.Stats.StatFunction> statFunctionComparer )
    {
      // An empty list produces no tree, which is why the other methods check m_root for null.
      if( dataSource.Count <= 0 )
        return null;

      var branchCreator = GetBranchCreator( dataSource, configuration, statFunctionComparer );
      return ListDataItemIndex.CreateLevel( dataSource, configuration, statFunctionComparer, 0, 0, dataSource.Count, branchCreator );
    }

    /// <summary>
    /// Splits the range starting at startIndex into runs of equal values of this level's sort
    /// property and recurses into each run. Values A, A, B at indexes 0 to 2 give group A at 0 with
    /// length 2 and group B at 2 with length 1.
    /// </summary>
    private static ListDataItemIndexNode CreateLevel( List<RawDataItem> dataSource, ListDataItemIndexConfiguration configuration, IEqualityComparer<Xceed.Wpf.Data.Stats.StatFunction> statFunctionComparer, int level, int startIndex, int length, Func<LinkedListNode<object>, int, ListDataItemIndexNode> branchCreator )
    {
      if( level >= configuration.SortOrder.Count - 1 )
      {
        // This is an end node and does not have any child nodes.
        return new ListDataItemIndexLeaf( configuration, statFunctionComparer, level, startIndex, length, dataSource.BinarySearch );
      }

      string propertyName = configuration.SortOrder[ level ].PropertyName;
      var groups = new System.Collections.Generic.List<ListDataItemIndexGroup>();

      // The end is clamped to the list size, so a range running past it is cut short.
      int n = Math.Min( startIndex + length, dataSource.Count );
      int i = startIndex;

      while( i < n )
      {
        RawDataItem dataItem = dataSource[ i ];
        object groupValue = dataItem.GetDataMemberValue( propertyName );

        // Look at the next items to see how many within the range contain the value for the same group.
        int groupLength = 0;
        for( int j = i; j < n; j++ )
        {
          if( !object.Equals( dataSource[ j ].GetDataMemberValue( propertyName ), groupValue ) )
            break;

          groupLength++;
        }

        // Recurse to the next level to create the sub-tree items.
        ListDataItemIndexNode child = CreateLevel( dataSource, configuration, statFunctionComparer, level + 1, i, groupLength, branchCreator );
        if( child != null )
        {
          var subGroup = new ListDataItemIndexGroup( groupValue, child );
          groups.Add( subGroup );
        }

        // The next group starts at the first differing value; runs are found only between adjacent
        // items, so equal values separated by other values become separate groups.
        i += groupLength;
      }

      return new ListDataItemIndexGroupContainer( configuration, statFunctionComparer, level, startIndex, length, groups, branchCreator );
    }

    private static IEnumerable<TElement> Filter<TElement>( IEnumerable<TElement> source, Func<TElement, bool> predicate )
    {
      // A null predicate returns the source unchanged, accepting every item.
      if( predicate == null )
        return source;

      return source.Where( predicate );
    }

    private static IEnumerable<TElement> Sort<TElement>( IEnumerable<TElement> source, IEnumerable<SortDescription> sortOrder )
      where TElement : RawDataItem
    {
      // The first description uses OrderBy and the rest use ThenBy, so later properties only order
      // items tied on earlier ones. Values are compared with LINQ's default comparer, not the
      // configuration's comparers.
      if( !sortOrder.Any() )
        return source;

      bool first = true;
      IOrderedEnumerable<TElement> result = null;
      foreach( var sort in sortOrder )
      {
        string memberName = sort.PropertyName;
        bool isAscending = ( sort.Direction == ListSortDirection.Ascending );

        var selector = new Func<TElement, object>( item => item.GetDataMemberValue( memberName ) );
        if( first )
        {
          first = false;
          result = ( isAscending ) ? source.OrderBy( selector ) : source.OrderByDescending( selector );
        }
        else
        {
          result = ( isAscending ) ? result.ThenBy( selector ) : result.ThenByDescending( selector );
        }
      }

      return result;
    }

    /// <summary>
    /// Treats stat functions as equal when AreEquivalents says so and hashes them by their
    /// equivalence key; null hashes to 0.
    /// </summary>
    private class StatFunctionEqualityComparer : IEqualityComparer<Xceed.Wpf.Data.Stats.StatFunction>
    {
      #region IEqualityComparer<StatFunction> members

      public int GetHashCode( Xceed.Wpf.Data.Stats.StatFunction obj )
      {
        if( obj == null )
          return 0;

        return obj.GetEquivalenceKey();
      }

      public bool Equals( Xceed.Wpf.Data.Stats.StatFunction x, Xceed.Wpf.Data.Stats.StatFunction y )
      {
        return Xceed.Wpf.Data.Stats.StatFunction.AreEquivalents( x, y );
      }

      #endregion
    }

    private ListDataItemIndexConfiguration m_configuration;
    private ListDataItemIndexNode m_root;
    /// <summary>
    /// Filtered items in index order; the tree is given positions in this list, as Remove shows.
    /// </summary>
    private System.Collections.Generic.List<RawDataItem> m_dataSource;
    /// <summary>
    /// Incremented on each Add and Remove.
    /// </summary>
    private int m_version;
  }
}
