/*
 * Forms the bottom level of the grouping tree: one node covering a contiguous run of positions in
 * a sorted item list that is held elsewhere and never stored here. Lookups call the injected
 * binary search over just this range. They compare each item's value for this level's sort
 * property against a probe that wraps the raw group value. Add and Remove only adjust the length,
 * while the parent container shifts the start index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  [DebuggerDisplay( "Length = {Length}" )]
  internal class ListDataItemIndexLeaf : ListDataItemIndexNode
  {
    #region CONSTRUCTORS

    internal ListDataItemIndexLeaf(
      ListDataItemIndexConfiguration configuration,
      IEqualityComparer<StatFunction> statFunctionComparer,
      int level,
      int indexStart,
      int length,
      Func<int, int, RawDataItem, IComparer<RawDataItem>, int> binarySearch )
      : base( configuration, statFunctionComparer, level, indexStart, length )
    {
      if( configuration == null )
        throw new ArgumentNullException( "configuration" );

      if( ( level < 0 ) || ( level >= configuration.SortOrder.Count ) )
        throw new ArgumentOutOfRangeException( "level" );

      if( binarySearch == null )
        throw new ArgumentNullException( "binarySearch" );

      // The level indexes both SortOrder and the base class's GroupValueComparers, so the member
      // name and ItemComparer refer to the same level.
      m_memberName = configuration.SortOrder[ level ].PropertyName;
      m_binarySearch = binarySearch;
    }

    #endregion

    #region INTERNAL METHODS

    /// <summary>
    /// The item itself goes into the external list elsewhere; the leaf only widens its range by
    /// one.
    /// </summary>
    internal override void Add( LinkedListNode<object> groupValue )
    {
      if( groupValue == null )
        throw new ArgumentNullException( "groupValue" );

      this.Grow();
    }

    /// <summary>
    /// A leaf with one item reports itself empty instead of shrinking, because SetLength rejects
    /// zero; the parent then drops it.
    /// </summary>
    internal override bool Remove( int index )
    {
      if( this.Length <= 1 )
        return true;

      this.Shrink();
      return false;
    }

    internal override int GetDataItemIndex( LinkedListNode<object> groupValue, bool reverseOrder, bool skipStartingItem )
    {
      int index;
      FindDataItemIndex( groupValue, reverseOrder, skipStartingItem, out index );
      return index;
    }

    /// <summary>
    /// Adds every item in the range and reports a match even when groupCount is null.
    /// </summary>
    internal override bool GetGroupCount( LinkedListNode<int> groupCount )
    {
      if( groupCount != null )
        groupCount.Value += this.Length;

      return true;
    }

    internal override bool GetGroupCount( LinkedListNode<int> groupCount, LinkedListNode<object> groupValue )
    {
      if( groupValue == null )
      {
        return this.GetGroupCount( groupCount );
      }

      int index;
      // An item matching the value counts once.
      bool valueFound = FindDataItemIndex( groupValue, false, false, out index );

      if( !valueFound )
        return false;

      if( groupCount != null )
        groupCount.Value += 1;

      return true;
    }

    internal override bool GetGroupCount(
      LinkedListNode<int> groupCount,
      LinkedListNode<object> groupValue,
      bool reverseOrder,
      bool skipStartingItem )
    {
      if( ( groupCount == null ) || ( groupValue == null ) )
      {
        return this.GetGroupCount( groupCount );
      }

      int index;

      FindDataItemIndex( groupValue, reverseOrder, skipStartingItem, out index );

      // A start position outside the range, such as one stepped past the last item by
      // skipStartingItem, counts nothing.
      if( ( index < this.IndexStart ) || ( index >= ( this.IndexStart + this.Length ) ) )
        return false;

      // For example, with start 10, length 5 and position 12, forward adds 3 (positions 12 to 14)
      // and reverse adds 3 (positions 10 to 12).
      groupCount.Value += ( reverseOrder ) ? ( index - this.IndexStart + 1 ) : ( this.IndexStart + this.Length - index );

      return true;
    }

    internal override bool GetGroupCount(
      LinkedListNode<int> groupCount,
      LinkedListNode<object> filterGroupValue,
      LinkedListNode<object> groupValue,
      bool reverseOrder,
      bool skipStartingItem )
    {
      if( filterGroupValue == null )
        return this.GetGroupCount( groupCount, groupValue, reverseOrder, skipStartingItem );

      if( groupCount == null )
        return this.GetGroupCount( groupCount );

      int filterGroupIndex;
      // The filter value must match an item here, and the start position must not lie beyond it in
      // the direction of travel; the match then counts as one.
      if( !FindDataItemIndex( filterGroupValue, reverseOrder, skipStartingItem, out filterGroupIndex ) )
        return false;

      int groupIndex;

      FindDataItemIndex( groupValue, reverseOrder, skipStartingItem, out groupIndex );

      if( ( !reverseOrder && ( groupIndex > filterGroupIndex ) )
        || ( reverseOrder && ( groupIndex < filterGroupIndex ) ) )
        return false;

      groupCount.Value += 1;
      return true;
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// A null value gives a range edge, and a match gives its position, or the next one in the
    /// travel direction when skipping. A miss gives the insertion point, one less in reverse. For
    /// example, items at 10 to 14 and a missing value that belongs at 12 give 12 forward and 11 in
    /// reverse.
    /// </summary>
    private bool FindDataItemIndex( LinkedListNode<object> groupValue, bool reverseOrder, bool skipStartingItem, out int index )
    {
      if( groupValue == null )
      {
        if( skipStartingItem )
        {
          index = ( reverseOrder ) ? ( this.IndexStart - 1 ) : ( this.IndexStart + this.Length );
        }
        else
        {
          index = ( reverseOrder ) ? ( this.IndexStart + this.Length - 1 ) : ( this.IndexStart );
        }

        return true;
      }

      object groupObjectValue = groupValue.Value;
      var targetValue = new TargetValue( groupObjectValue );
      var comparer = new MemberValueComparer( m_memberName, this.ItemComparer );

      // A negative result is decoded below as the complement of the insertion point.
      index = m_binarySearch( this.IndexStart, this.Length, targetValue, comparer );

      if( index >= 0 )
      {
        // The item was found.
        if( skipStartingItem )
          index += ( reverseOrder ) ? -1 : 1;

        return true;
      }

      // The item was not found.
      // The complement (~) of the index will be where the item should be inserted.
      index = ~index;

      if( reverseOrder )
        index--;

      return false;
    }

    #endregion

    #region PRIVATE FIELDS

    private string m_memberName;
    private Func<int, int, RawDataItem, IComparer<RawDataItem>, int> m_binarySearch;

    #endregion

    #region CLASS TargetValue

    /// <summary>
    /// Turns a raw group value into a search key: any member lookup returns the wrapped data, so
    /// the comparer sees the value itself.
    /// </summary>
    private class TargetValue : RawDataItem
    {
      internal TargetValue( object value )
        : base( value )
      {
      }

      protected override bool FindDataMemberValue( string memberName, out object value )
      {
        value = this.Data;
        return true;
      }
    }

    #endregion

    #region CLASS MemberValueComparer

    /// <summary>
    /// Compares two items by the named member's value using the level's comparer; a null item
    /// raises DataInternalException.
    /// </summary>
    private class MemberValueComparer : IComparer<RawDataItem>
    {
      internal MemberValueComparer( string memberName, IComparer comparer )
      {
        if( comparer == null )
          throw new ArgumentNullException( "comparer" );

        m_memberName = memberName;
        m_comparer = comparer;
      }

      public int Compare( RawDataItem x, RawDataItem y )
      {
        if( ( x == null ) || ( y == null ) )
          throw new DataInternalException();

        object l = x.GetDataMemberValue( m_memberName );
        object r = y.GetDataMemberValue( m_memberName );

        return m_comparer.Compare( l, r );
      }

      private string m_memberName;
      private IComparer m_comparer;
    }

    #endregion
  }
}
