/*
 * Serves as the base for the nodes of the grouping tree. Each node covers Length item positions
 * from IndexStart, holds its level's comparer, and caches statistic results keyed by function.
 * Subclasses implement adding, removing, index lookup and the counting overloads, where each
 * counter in the groupCount list belongs to one level. Range changes go through SetIndexStart and
 * SetLength, which reject a negative start and a length below one.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal abstract class ListDataItemIndexNode
  {
    #region CONSTRUCTORS

    protected ListDataItemIndexNode( ListDataItemIndexConfiguration configuration, IEqualityComparer<StatFunction> statFunctionComparer, int level, int indexStart, int length )
    {
      if( configuration == null )
        throw new ArgumentNullException( "configuration" );

      if( statFunctionComparer == null )
        throw new ArgumentNullException( "statFunctionComparer" );

      if( ( level < 0 ) || ( level >= configuration.GroupValueComparers.Count ) )
        throw new ArgumentOutOfRangeException( "level" );

      this.SetIndexStart( indexStart );
      this.SetLength( length );

      // The level picks this node's comparer, so all nodes at one depth order values the same way.
      this.ItemComparer = configuration.GroupValueComparers[ level ];

      m_statResults = new Dictionary<StatFunction, StatResult>( statFunctionComparer );
    }

    #endregion

    #region INTERNAL PROPERTIES

    internal int IndexStart
    {
      get;
      private set;
    }

    protected void SetIndexStart( int value )
    {
      if( value < 0 )
        throw new ArgumentOutOfRangeException( "value", "value must be greater than or equal to zero." );

      this.IndexStart = value;
    }

    internal int Length
    {
      get;
      private set;
    }

    protected void SetLength( int value )
    {
      if( value <= 0 )
        throw new ArgumentOutOfRangeException( "value", "value must be greater than zero." );

      this.Length = value;
    }

    #endregion

    #region PROTECTED PROPERTIES

    protected IComparer ItemComparer
    {
      get;
      private set;
    }

    #endregion

    #region INTERNAL METHODS

    internal abstract void Add( LinkedListNode<object> groupValue );

    internal abstract bool Remove( int index );

    internal abstract int GetDataItemIndex( LinkedListNode<object> groupValue, bool reverseOrder, bool skipStartingItem );

    internal abstract bool GetGroupCount( LinkedListNode<int> groupCount );

    internal abstract bool GetGroupCount( LinkedListNode<int> groupCount, LinkedListNode<object> groupValue );

    internal abstract bool GetGroupCount(
      LinkedListNode<int> groupCount,
      LinkedListNode<object> groupValue,
      bool reverseOrder,
      bool skipStartingItem );

    internal abstract bool GetGroupCount(
      LinkedListNode<int> groupCount,
      LinkedListNode<object> filterGroupValue,
      LinkedListNode<object> groupValue,
      bool reverseOrder,
      bool skipStartingItem );

    /// <summary>
    /// Reading with a null or unknown function yields null. Assigning null removes the entry, and
    /// removing before adding keeps Add from throwing on a key already present.
    /// </summary>
    internal StatResult this[ StatFunction statFunction ]
    {
      get
      {
        StatResult currentResult = null;

        if( statFunction != null )
        {
          m_statResults.TryGetValue( statFunction, out currentResult );
        }

        return currentResult;
      }
      set
      {
        if( statFunction != null )
        {
          m_statResults.Remove( statFunction );

          if( value != null )
          {
            m_statResults.Add( statFunction, value );
          }
        }
      }
    }

    internal virtual void ClearStatResults()
    {
      m_statResults.Clear();
    }

    /// <summary>
    /// A base node has no child groups, so any remaining path value means there is no result.
    /// </summary>
    internal virtual StatResult GetStatValue( StatFunction statFunction, LinkedListNode<object> groupValue )
    {
      if( groupValue != null )
        return null;

      return this[ statFunction ];
    }

    /// <summary>
    /// A non-null path is ignored here, since there is no child to store into.
    /// </summary>
    internal virtual void SetStatValue( StatFunction statFunction, LinkedListNode<object> groupValue, StatResult statResult )
    {
      if( groupValue == null )
      {
        this[ statFunction ] = statResult;
      }
    }

    #endregion

    #region INTERNAL VIRTUAL METHODS

    /// <summary>
    /// Parents call this when an item is added or removed before this node's range; sliding below
    /// zero throws.
    /// </summary>
    internal virtual void SlideLeft()
    {
      this.SetIndexStart( this.IndexStart - 1 );
    }

    internal virtual void SlideRight()
    {
      this.SetIndexStart( this.IndexStart + 1 );
    }

    #endregion

    #region INTERNAL METHODS

    /// <summary>
    /// Grow and Shrink change only the length; a Shrink from one throws, so callers report an
    /// emptied node instead.
    /// </summary>
    internal void Grow()
    {
      this.SetLength( this.Length + 1 );
    }

    internal void Shrink()
    {
      this.SetLength( this.Length - 1 );
    }

    #endregion

    #region PRIVATE FIELDS

    /// <summary>
    /// The dictionary uses the comparer passed to the constructor, so StatFunction instances it
    /// treats as equal share one entry.
    /// </summary>
    Dictionary<StatFunction, StatResult> m_statResults;

    #endregion
  }
}
