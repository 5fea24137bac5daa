/*
 * Keeps one level of a grouping tree over a sorted list of data items as an ordered list of child
 * groups, each pairing a group value with a child node that covers a contiguous run of item
 * positions. Callers pass a linked list of group values, one per level. Each container uses the
 * head of that list to pick a child by binary search and hands the rest down, ending at leaf
 * nodes. Adding or removing an item grows or shrinks each node on the path and slides the start
 * index of each later sibling by one, so the ranges stay back to back. The same path walk finds
 * positions, counts groups from a start position, and reads or stores cached statistic results per
 * group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Add and Remove change this node's Length and the affected child's Length together and shift
  /// the later siblings, so the children's ranges stay adjacent inside this node's range.
  /// </summary>
  [DebuggerDisplay( "ChildrenCount = {ChildrenCount}, Length = {Length}" )]
  internal class ListDataItemIndexGroupContainer : ListDataItemIndexNode
  {
    #region CONSTRUCTORS

    internal ListDataItemIndexGroupContainer(
      ListDataItemIndexConfiguration configuration,
      IEqualityComparer<StatFunction> statFunctionComparer,
      int level,
      int startIndex,
      int length,
      IEnumerable<ListDataItemIndexGroup> childrenGroups,
      Func<LinkedListNode<object>, int, ListDataItemIndexNode> containerCreator )
      : base( configuration, statFunctionComparer, level, startIndex, length )
    {
      if( childrenGroups == null )
        throw new ArgumentNullException( "childrenGroups" );

      if( !childrenGroups.Any() )
        throw new ArgumentException( "At least one child group is required.", "childrenGroups" );

      if( containerCreator == null )
        throw new ArgumentNullException( "containerCreator" );

      if( statFunctionComparer == null )
        throw new ArgumentNullException( "statFunctionComparer" );

      // The children are copied into a new list but not sorted here, so they must already be in
      // ItemComparer order, because every later lookup binary-searches this list.
      m_childrenGroups = childrenGroups.ToList();
      // The read-only wrapper is built over the same list, so ChildrenGroups shows later inserts
      // and removals without being rebuilt.
      m_readOnlyChildrenGroups = new ReadOnlyCollection<ListDataItemIndexGroup>( m_childrenGroups );

      // Add calls this with the remaining group values and a start index whenever a new child
      // group is needed.
      m_containerCreator = containerCreator;
    }

    #endregion

    #region INTERNAL PROPERTIES

    internal IList<ListDataItemIndexGroup> ChildrenGroups
    {
      get
      {
        return m_readOnlyChildrenGroups;
      }
    }

    #endregion

    #region PRIVATE PROPERTIES

    private int ChildrenCount
    {
      get
      {
        return m_childrenGroups.Count;
      }
    }

    #endregion

    #region INTERNAL METHODS

    /// <summary>
    /// Shifting this container moves every descendant too, because each child's start index is an
    /// absolute item position and not an offset from its parent.
    /// </summary>
    internal override void SlideLeft()
    {
      base.SlideLeft();

      foreach( ListDataItemIndexGroup childGroup in m_childrenGroups )
      {
        childGroup.Container.SlideLeft();
      }
    }

    internal override void SlideRight()
    {
      base.SlideRight();

      foreach( ListDataItemIndexGroup childGroup in m_childrenGroups )
      {
        childGroup.Container.SlideRight();
      }
    }

    /// <summary>
    /// The head value selects or creates the child, and the rest of the path goes to that child.
    /// </summary>
    internal override void Add( LinkedListNode<object> groupValue )
    {
      if( groupValue == null )
        throw new ArgumentNullException( "memberInfo" );

      int index;

      //
      // Find the child group to add groupValue to.
      //
      if( this.FindGroupIndex( groupValue.Value, false, false, out index ) )
        m_childrenGroups[index].Container.Add( groupValue.Next );
      else
      {
        //
        // Create a new child group and insert it at the right spot.
        //

        //
        // Compute the IndexStart of the new child.
        //
        int indexStart;

        // Check if insertions must be before existing children.
        if( index < m_childrenGroups.Count )
          indexStart = m_childrenGroups[ index ].Container.IndexStart;
        // Check if insertions must after existing children.
        else
        {
          // A new last child starts right after the current last child; for example, a last child
          // at start 5 with length 3 puts the new child at 8.
          ListDataItemIndexNode lastChild = m_childrenGroups.Last().Container;
          indexStart = lastChild.IndexStart + lastChild.Length;
        }

        //
        // Create the child container.
        //
        ListDataItemIndexNode childContainer = m_containerCreator( groupValue.Next, indexStart );

        //
        // Insert the new child.
        //
        ListDataItemIndexGroup childGroup = new ListDataItemIndexGroup( groupValue.Value, childContainer );
        // Inserting at the binary search's insertion point keeps the list sorted by group value;
        // the child that held this index moves one place along and is shifted by the loop below.
        m_childrenGroups.Insert( index, childGroup );
      }

      // This node gains one item in both branches, whether an existing child grew or a new child
      // was made.
      this.Grow();

      //
      // All the children container at the right of the former child
      // container must now be considered at one extra index.
      //
      for( int childContainerIndex = index + 1; childContainerIndex < m_childrenGroups.Count; childContainerIndex++ )
      {
        m_childrenGroups[ childContainerIndex ].Container.SlideRight();
      }
    }

    /// <summary>
    /// Returns true when this container has lost its last child, which tells the parent to drop it
    /// instead of shrinking it.
    /// </summary>
    internal override bool Remove( int index )
    {
      //
      // Find the child container containing the data item identified by index.
      //
      int childGroupIndex = 0;
      // This is a linear scan over absolute ranges; for example, children at [0,3) and [3,5) with
      // index 4 stop at the second child, since 4 - 3 = 1 is below its length 2.
      for( ; childGroupIndex < m_childrenGroups.Count; childGroupIndex++ )
      {
        ListDataItemIndexNode childContainer = m_childrenGroups[ childGroupIndex ].Container;

        // Check if child container contains index.
        int childContainerIndex = index - childContainer.IndexStart;
        if( childContainerIndex >= 0 && childContainerIndex < childContainer.Length )
          break;
      }

      int nextChildIndex;

      // A true result means that child held only this item, so it is dropped rather than shrunk.
      if( m_childrenGroups[ childGroupIndex ].Container.Remove( index ) )
      {
        m_childrenGroups.RemoveAt( childGroupIndex );

        // Are all of the children removed?
        if( m_childrenGroups.Count <= 0 )
          return true;

        // After RemoveAt the next sibling has moved into childGroupIndex, so sliding starts there.
        nextChildIndex = childGroupIndex;
      }
      else
        nextChildIndex = childGroupIndex + 1;

      // This node loses the removed item in both branches.
      this.Shrink();

      // All the container chidren that were on the right of the
      // removed item must now skip that item at an index minus one.
      for( int childIndex = nextChildIndex; childIndex < m_childrenGroups.Count; childIndex++ )
      {
        m_childrenGroups[ childIndex ].Container.SlideLeft();
      }

      return false;
    }

    /// <summary>
    /// With no group values left, the answer is an edge of this node's range: its first or last
    /// index, or one step outside it when the starting item is skipped. For example, with start 10
    /// and length 5, forward gives 10 or 15 and reverse gives 14 or 9.
    /// </summary>
    internal override int GetDataItemIndex( LinkedListNode<object> groupValue, bool reverseOrder, bool skipStartingItem )
    {
      if( groupValue == null )
      {
        if( skipStartingItem )
        {
          if( !reverseOrder )
            return this.IndexStart + this.Length;
          else
            return this.IndexStart - 1;
        }
        else
        {
          if( !reverseOrder )
            return this.IndexStart;
          else
            return this.IndexStart + this.Length - 1;
        }
      }

      int groupIndex;

      // A matching child resolves the rest of the path itself.
      if( this.FindGroupIndex( groupValue.Value, reverseOrder, skipStartingItem, out groupIndex ) )
        return m_childrenGroups[ groupIndex ].Container.GetDataItemIndex( groupValue.Next, reverseOrder, skipStartingItem );

      int result;

      // Without a match the result is the insertion point: the start of the child that would
      // follow the value, or the end of this node. Reverse order steps one back to the last index
      // before it. For example, children at [0,3) and [3,5) and a value between them give 3
      // forward and 2 in reverse.
      if( groupIndex < m_childrenGroups.Count )
        result = m_childrenGroups[ groupIndex ].Container.IndexStart;
      else
        result = this.IndexStart + this.Length;

      if( reverseOrder )
        result--;

      return result;
    }

    /// <summary>
    /// groupCount holds one counter per level, starting with this node's. Each child that reports a
    /// count below it adds one to this counter, while the deeper counters collect from the child.
    /// When this is the last counter, all child groups are counted at once.
    /// </summary>
    internal override bool GetGroupCount( LinkedListNode<int> groupCount )
    {
      if( groupCount == null )
        return false;

      var groupCountTail = groupCount.Next;

      bool countFound = ( groupCountTail == null );

      if( !countFound )
      {
        foreach( ListDataItemIndexGroup currentChild in m_childrenGroups )
        {
          if( currentChild.Container.GetGroupCount( groupCountTail ) )
          {
            groupCount.Value++;
            countFound = true;
          }
        }
      }
      else
        groupCount.Value += m_childrenGroups.Count;

      return countFound;
    }

    /// <summary>
    /// Counts along the single path named by groupValue. This node's counter gains one when the
    /// path leads to a match or when no deeper counter remains. A null value with deeper counters
    /// falls back to counting everything below.
    /// </summary>
    internal override bool GetGroupCount( LinkedListNode<int> groupCount, LinkedListNode<object> groupValue )
    {
      if( groupCount == null )
        return false;

      var groupCountTail = groupCount.Next;

      bool countFound = ( groupCountTail == null );

      if( !countFound )
      {
        if( groupValue == null )
          return this.GetGroupCount( groupCount );

        int groupIndex;
        // An unknown group value leaves countFound false, so nothing is added at this level.
        if( this.FindGroupIndex( groupValue.Value, false, false, out groupIndex ) )
        {
          countFound = m_childrenGroups[ groupIndex ].Container.GetGroupCount( groupCountTail, groupValue.Next );
        }
      }

      if( countFound )
      {
        groupCount.Value++;
      }

      return countFound;
    }

    /// <summary>
    /// Counts the child groups from the one named by groupValue to the last, or back to the first
    /// in reverse order.
    /// </summary>
    internal override bool GetGroupCount(
      LinkedListNode<int> groupCount,
      LinkedListNode<object> groupValue,
      bool reverseOrder,
      bool skipStartingItem )
    {
      if( groupCount == null )
        return false;

      if( groupValue == null )
        return this.GetGroupCount( groupCount );

      int groupIndex;
      bool groupValueFound = this.FindGroupIndex( groupValue.Value, reverseOrder, skipStartingItem, out groupIndex );
      // In reverse, an unmatched value must start at the group before the insertion point, so the
      // index steps back one.
      if( !groupValueFound && reverseOrder )
        groupIndex--;

      var groupCountTail = groupCount.Next;
      bool countFound = false;

      // With four children and a value that falls between children 1 and 2, forward adds 2
      // (children 2 and 3), and reverse, starting at 1, adds 2 (children 0 and 1). An exact match
      // at 2 adds 2 forward and 3 in reverse.
      if( groupCountTail == null )
      {
        if( !reverseOrder )
          groupCount.Value += m_childrenGroups.Count - groupIndex;
        else
          groupCount.Value += groupIndex + 1;

        countFound = true;
      }
      else
      {
        int step = ( reverseOrder ? -1 : 1 );

        // Only a matched starting child continues along the rest of the path; every child passed
        // after it is counted whole, which is why the tail is reset to null after the first pass.
        LinkedListNode<object> currentGroupValueTail = ( groupValueFound ) ? groupValue.Next : null;

        for( int currentGroupIndex = groupIndex;
          ( currentGroupIndex >= 0 ) && ( currentGroupIndex < m_childrenGroups.Count );
          currentGroupIndex += step )
        {
          if( m_childrenGroups[ currentGroupIndex ].Container.GetGroupCount(
            groupCountTail, currentGroupValueTail, reverseOrder, skipStartingItem ) )
          {
            groupCount.Value++;
            countFound = true;
          }

          currentGroupValueTail = null;
        }
      }

      return countFound;
    }

    /// <summary>
    /// Counts within the single group named by filterGroupValue, from the start position named by
    /// groupValue. Returns false when the filter group is unknown or lies wholly before that start
    /// in the direction of travel.
    /// </summary>
    internal override bool GetGroupCount(
      LinkedListNode<int> groupCount,
      LinkedListNode<object> filterGroupValue,
      LinkedListNode<object> groupValue,
      bool reverseOrder,
      bool skipStartingItem )
    {
      if( groupCount == null )
        return false;

      if( filterGroupValue == null )
        return this.GetGroupCount( groupCount, groupValue, reverseOrder, skipStartingItem );

      int filterGroupIndex;
      if( !this.FindGroupIndex( filterGroupValue.Value, reverseOrder, skipStartingItem, out filterGroupIndex ) )
        return false;

      LinkedListNode<object> groupValueTail = ( groupValue != null ) ? groupValue.Next : null;
      if( groupValue != null )
      {
        int groupIndex;

        bool groupValueFound = this.FindGroupIndex(
          groupValue.Value, reverseOrder, false, out groupIndex ); //We don't want to skip the first match of itemIndex
        if( !groupValueFound && reverseOrder )
          groupIndex--;

        // For example, going forward with the start in child 3 and the filter at child 1 means the
        // filter group is already passed, so nothing is counted.
        if( ( !reverseOrder && ( groupIndex > filterGroupIndex ) )
          || ( reverseOrder && ( groupIndex < filterGroupIndex ) ) )
          return false;

        // When the start lies in a different group or matches none, the filter group is counted
        // from its first item, with no remaining path and nothing to skip.
        if( !groupValueFound || filterGroupIndex != groupIndex )
        {
          groupValueTail = null;
          skipStartingItem = false;
        }
      }

      if( ( filterGroupIndex >= 0 ) && ( filterGroupIndex < m_childrenGroups.Count ) )
      {
        // The filter group's child counts from the start position into the next counter, through
        // the four-argument overload.
        bool groupCountFound = m_childrenGroups[ filterGroupIndex ].Container.GetGroupCount(
          groupCount.Next, groupValueTail, reverseOrder, skipStartingItem );

        if( groupCountFound )
        {
          groupCount.Value++;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Children are cleared before this node's own cache.
    /// </summary>
    internal override void ClearStatResults()
    {
      foreach( ListDataItemIndexGroup childGroup in ChildrenGroups )
      {
        childGroup.Container.ClearStatResults();
      }

      base.ClearStatResults();
    }

    /// <summary>
    /// Follows the path to the node it names and returns that node's cached result, or null when a
    /// value on the path has no group.
    /// </summary>
    internal override StatResult GetStatValue( StatFunction statFunction, LinkedListNode<object> groupValue )
    {
      if( groupValue != null )
      {
        int groupIndex;

        if( !this.FindGroupIndex( groupValue.Value, false, false, out groupIndex ) )
          return null;

        return this.ChildrenGroups[ groupIndex ].Container.GetStatValue( statFunction, groupValue.Next );
      }
      else
      {
        return base.GetStatValue( statFunction, groupValue );
      }
    }

    /// <summary>
    /// Stores the result in the node where the path ends; a null path stores it on this container
    /// itself.
    /// </summary>
    internal override void SetStatValue( StatFunction statFunction, LinkedListNode<object> groupValue, StatResult statResult )
    {
      if( groupValue != null )
      {
        int groupIndex;

        this.FindGroupIndex( groupValue.Value, false, false, out groupIndex );

        this.ChildrenGroups[ groupIndex ].Container.SetStatValue( statFunction, groupValue.Next, statResult );
      }
      else
      {
        base.SetStatValue( statFunction, groupValue, statResult );
      }
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Searches with a probe group whose container is null, since GroupComparer reads only Value.
    /// Returns true with the matching index, or false with the index where the value would be
    /// inserted to keep the order.
    /// </summary>
    private bool FindGroupIndex( object groupValue, bool reverseOrder, bool skipStartingItem, out int index )
    {
      var newGroup = new ListDataItemIndexGroup( groupValue, null );
      IComparer<ListDataItemIndexGroup> groupComparer = new GroupComparer( this.ItemComparer );
      index = m_childrenGroups.BinarySearch( newGroup, groupComparer );

      if( index >= 0 )
        return true;

      // The item was not found.
      // The complement (~) of the index will be where the item should be inserted.
      index = ~index;
      return false;
    }

    #endregion

    #region PRIVATE FIELDS

    private ReadOnlyCollection<ListDataItemIndexGroup> m_readOnlyChildrenGroups;
    private List<ListDataItemIndexGroup> m_childrenGroups; // sorted by group value
    private Func<LinkedListNode<object>, int, ListDataItemIndexNode> m_containerCreator;

    #endregion

    #region CLASS GroupComparer

    /// <summary>
    /// Adapts the level's non-generic IComparer to ListDataItemIndexGroup by comparing only the
    /// group values, which is what BinarySearch over the children needs.
    /// </summary>
    private class GroupComparer : IComparer<ListDataItemIndexGroup>
    {
      internal GroupComparer( IComparer comparer )
      {
        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        m_comparer = comparer;
      }

      public int Compare( ListDataItemIndexGroup x, ListDataItemIndexGroup y )
      {
        object l = x.Value;
        object r = y.Value;
        return m_comparer.Compare( l, r );
      }

      private IComparer m_comparer;
    }

    #endregion
  }
}
